/*
 * Spins the object about axis each frame, choosing a fresh random speed each frame when random is
 * positive.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	public float speed;
	public float random;
	public Vector3 axis;

	void OnEnable() {
		Update ();
	}

	void Update () {
		if (random>0) speed = Random.Range(0f,random);
		transform.Rotate (axis, Time.deltaTime*speed);
	}
}
