/*
 * Bobs an object above a root height each frame, leaving x and z alone.
 */
using UnityEngine;

public class Hover:MonoBehaviour {
	public Transform rootTransform;
	public Transform moveTransform;
	public float hoverSpeed = 2.0f;
	public float hoverDistance = 2.0f;
	
	void Start () {
		if(moveTransform == null) {
			moveTransform = transform;
		}
	}
	
	void Update () {
		// The absolute sine keeps the height between the root's y and the root's y plus
		// hoverDistance, never below. At hoverSpeed 2 one bounce takes about 1.57 seconds.
		moveTransform.position = new Vector3(	moveTransform.position.x,
												rootTransform.position.y + Mathf.Abs(hoverDistance * Mathf.Sin(Time.time * hoverSpeed)),
												moveTransform.position.z);
	}
}
