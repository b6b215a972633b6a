using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A polyline through its points, measured by length: t = 0 is the first point, t = 1 the last.
/// Vector3 points are local to this transform, so the path moves with its block.
/// </summary>
public class UniPath : MonoBehaviour {
	public List<ORPoint> points = new List<ORPoint>();
	public List<ORUpVector> upVectors = new List<ORUpVector>();
	public List<ORCuePoint> cuePoints = new List<ORCuePoint>();
	
	Vector3 PointAt(int i) {
		return points[i].pointType == ORPointType.Vector3 ? transform.TransformPoint(points[i].value) : points[i].value;
	}
	
	public float PathLength() {
		float length = 0f;
		for (int i = 1; i < points.Count; i++) {
			length += Vector3.Distance(PointAt(i - 1), PointAt(i));
		}
		return length;
	}
	
	public Vector3 PointOnPath(float t) {
		float d = Mathf.Clamp01(t) * PathLength();
		for (int i = 1; i < points.Count; i++) {
			Vector3 a = PointAt(i - 1);
			Vector3 b = PointAt(i);
			float length = Vector3.Distance(a, b);
			if (d <= length || i == points.Count - 1) {
				return length > 0f ? Vector3.Lerp(a, b, d / length) : b;
			}
			d -= length;
		}
		return PointAt(0);
	}
	
	/// <summary>
	/// Faces along the path with this transform's up, rolled by the angle of the up vector keys
	/// (sorted by t), interpolated between the keys around t.
	/// </summary>
	public Quaternion GetRotationAt(float t) {
		Vector3 forward = PointOnPath(t + 0.01f) - PointOnPath(t - 0.01f);
		float angle = 0f;
		ORUpVector prev = null;
		foreach (ORUpVector key in upVectors) {
			if (key.t > t) {
				angle = prev == null ? key.angle : Mathf.Lerp(prev.angle, key.angle, (t - prev.t) / (key.t - prev.t));
				break;
			}
			angle = key.angle;
			prev = key;
		}
		return Quaternion.AngleAxis(angle, forward) * Quaternion.LookRotation(forward, transform.up);
	}
}
