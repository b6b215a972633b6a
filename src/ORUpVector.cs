using UnityEngine;
using System;

[Serializable]
/// Rotation key frame, or up vector along the spline. 
public class ORUpVector : ORKeyPoint {
	
	#region Private Variables 
	[SerializeField]
	private float _angle;
	#endregion
	
	#region Constructor 
	public ORUpVector(float t) : base(t) {}
	#endregion 
	
	#region Public Properties 
	public float angle {
		get { return _angle; }
		set { _angle=value; }
	}
	#endregion 
}
