using UnityEngine;

/// <summary>
/// On the walking enemy: targetPosition is the patrol point it heads for, and moves on to the next
/// point, round the loop, once the enemy is within reachDistance of it on the ground plane.
/// </summary>
public class PatrolMoveController : MonoBehaviour {
	public Transform[] points;
	public float reachDistance = 1.0f;
	[HideInInspector]
	public Vector3 targetPosition;
	int index;

	void Start() {
		targetPosition = points[0].position;
	}

	void Update() {
		Vector3 delta = targetPosition - transform.position;
		delta.y = 0.0f;
		if(delta.magnitude <= reachDistance) {
			index = (index + 1) % points.Length;
			targetPosition = points[index].position;
		}
	}
}
