/*
 * A serializable key point keeping its t value in a serialized private field.
 */
using UnityEngine;

[System.Serializable]
public class ORKeyPoint {
	[SerializeField]
	private float _t;
	
	public ORKeyPoint(float t) {
		_t = t;
	}
	
	public float t {
		get { return _t; }
		set { _t = value; }
	}
}
