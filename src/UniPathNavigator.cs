using UnityEngine;

/// <summary>
/// Moves its transform along a path at velocity units per second, passing cue points on the way.
/// Sends "OnCuePoint" and "OnNavigationEnd" to its own object; disabling it stops the movement.
/// A path set in the scene is flown from its start without a call to Play.
/// </summary>
public class UniPathNavigator : MonoBehaviour {
	public float velocity = 10f;
	public ORLookMode lookMode = ORLookMode.OrientToPath;
	public UniPath lookPath;
	public Vector3 lookPoint;
	public Transform lookTarget;
	public UniPath path;
	float t;
	
	public void Play(UniPath movePath) {
		path = movePath;
		t = 0f;
		transform.position = path.PointOnPath(0f);
	}
	
	void Update() {
		if (path == null) {
			return;
		}
		UniPath current = path;
		float from = t;
		t = Mathf.Min(1f, t + velocity * Time.deltaTime / current.PathLength());
		transform.position = current.PointOnPath(t);
		Vector3 up = current.GetRotationAt(t) * Vector3.up;
		switch (lookMode) {
			case ORLookMode.OrientToPath:
				transform.rotation = current.GetRotationAt(t);
				break;
			case ORLookMode.Path:
				transform.LookAt(lookPath.PointOnPath(t), up);
				break;
			case ORLookMode.Point:
				transform.LookAt(lookPoint, up);
				break;
			case ORLookMode.Target:
				if (lookTarget != null) {
					transform.LookAt(lookTarget.position, up);
				}
				break;
		}
		// A cue point fires once, in the step whose range [from, t) holds it; the last step also
		// takes t = 1.
		for (int i = 0; i < current.cuePoints.Count; i++) {
			ORCuePoint cuePoint = current.cuePoints[i];
			if (cuePoint.t >= from && (cuePoint.t < t || t >= 1f)) {
				SendMessage("OnCuePoint", new ORCuePointParams(this, cuePoint, i, t), SendMessageOptions.DontRequireReceiver);
			}
		}
		if (t >= 1f && path == current) {
			path = null;
			SendMessage("OnNavigationEnd", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
