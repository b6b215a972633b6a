/*
 * Each LateUpdate eases the camera toward the hero's position plus offsetFollow and looks at the
 * hero. When targetsLook is set, it moves through those targets instead. It holds each one for
 * targetsTime seconds, counted only once the camera has settled. LookNext ends the sequence by
 * clearing the arrays. Shake adds random jitter for a set time.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour {
	private static PlayerCamera _instance;
	public static PlayerCamera Instance { get { if(_instance == null) _instance = (PlayerCamera)FindObjectOfType(typeof(PlayerCamera)); return _instance; } }

	public Vector3 offsetFollow = new Vector3(0f, 8f, -8f);
	public Vector3 offsetLook;
	public float speed = 4f;

	[HideInInspector] public GameObject[] targetsFollow;
	[HideInInspector] public GameObject[] targetsLook;
	[HideInInspector] public float[] targetsTime;
	[HideInInspector] public Transform targetLook;
	[HideInInspector] public bool isLooking;
	[HideInInspector] public bool moveInstantly;

	GameObject[] sequence;
	int index;
	float timer;
	bool settled;
	Vector3 position;
	Vector3 lookPoint;
	float shakeIntensity;
	float shakeTimer;

	void Start() {
		moveInstantly = true;
	}

	void LateUpdate() {
		// This is a reference comparison: assigning a new array restarts at index -1, and LookNext
		// moves that to 0 and loads its hold time.
		if(targetsLook != sequence) {
			sequence = targetsLook;
			index = -1;
			LookNext();
		} else if(targetsLook != null && settled && timer > 0f && (timer -= Time.deltaTime) <= 0f) {
			LookNext();
		}
		isLooking = targetsLook != null;

		Transform follow = LevelManager.Instance.playerTransform;
		targetLook = follow;
		if(isLooking) {
			targetLook = targetsLook[index].transform;
			// A look target with no matching follow entry keeps the camera following the hero.
			follow = targetsFollow != null && index < targetsFollow.Length ? targetsFollow[index].transform : follow;
		}

		Vector3 followTo = follow.position + offsetFollow;
		Vector3 lookTo = targetLook.position + offsetLook;
		// The first frame after Start jumps straight to the target. After that, at speed 4 and 60
		// fps, t is about 0.067, closing roughly 7% of the gap each frame.
		float t = moveInstantly ? 1f : Time.deltaTime * speed;
		moveInstantly = false;
		position = Vector3.Lerp(position, followTo, t);
		lookPoint = Vector3.Lerp(lookPoint, lookTo, t);
		// Settled means both points are within 0.1 units, a squared distance below 0.01.
		settled = (position - followTo).sqrMagnitude < 0.01f && (lookPoint - lookTo).sqrMagnitude < 0.01f;

		transform.position = position;
		transform.LookAt(lookPoint);
		if(shakeTimer > 0f) {
			shakeTimer -= Time.deltaTime;
			transform.position += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeIntensity;
		}
	}

	public bool IsLooking() {
		return isLooking;
	}

	public bool IsSettled() {
		return settled;
	}

	public void LookNext() {
		if(targetsLook == null) return;
		if(++index < targetsLook.Length) {
			timer = targetsTime[index];
		} else {
			targetsLook = null;
			targetsFollow = null;
			sequence = null;
		}
	}

	public void Shake(float intensity, float time) {
		shakeIntensity = intensity;
		shakeTimer = time;
	}
}
