/*
 * Holds one path point that is either a fixed Vector3 or a Transform, and its value property reads
 * whichever one the point type selects.
 */
using UnityEngine;
using System;

[Serializable]
/// This is used in ORPath, it can specify a fixed point, or point to a transform/object's position. 
public class ORPoint {
	
	#region Private Variables
	[SerializeField]
	private ORPointType _pointType;
	
	[SerializeField]
	private Vector3 _vector3Point;
	
	[SerializeField]
	private Transform _transformPoint;
	#endregion
	
	#region Constructors
	public ORPoint() {
		_pointType = ORPointType.Vector3;
		_vector3Point = Vector3.zero;
	}
	
	public ORPoint(Vector3 point) {
		_pointType = ORPointType.Vector3;
		_vector3Point = point;
	}
	
	public ORPoint(Transform transform) {
		_pointType = ORPointType.Transform;
		_transformPoint = transform;
	}
	
	/// <summary>
	/// Sets only the type and clears both sources, so value gives Vector3.zero until one is
	/// assigned.
	/// </summary>
	public ORPoint(ORPointType type) {
		_pointType = type;
		_vector3Point = Vector3.zero;
		_transformPoint = null;
	}
	#endregion
	
	#region Public Properties
	public ORPointType pointType {
		get { return _pointType; }
		set { _pointType = value; }
	}
	
	public Vector3 vector3Point {
		get { return _vector3Point; }
		set { _vector3Point = value; }
	}
	
	public Transform transformPoint {
		get { return _transformPoint; }
		set { _transformPoint = value; }
	}
	
	/// <summary>
	/// Any type other than Vector3 reads the transform, so a missing transform yields Vector3.zero
	/// instead of throwing; the position is read fresh on each call.
	/// </summary>
	public Vector3 value {
		get {
			if (_pointType == ORPointType.Vector3)
				return _vector3Point;
			if( _transformPoint == null )
				return Vector3.zero;
			
			return _transformPoint.position;
		}
	}
	#endregion
}
