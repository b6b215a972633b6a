/*
 * Whenever enabled, sets the default animation's time from real time plus an offset, so traps with
 * equal offsets stay in step. It also starts an optional looping sound at a transform.
 */
using UnityEngine;

public class TrapSync : MonoBehaviour {
	public float timingOffset;
	public AudioClip loopSfx;
	public Transform loopSfxTransform;
	Animation myAnimation;
	string animName;

	void Awake() {
		myAnimation = GetComponent<Animation>();
		if (myAnimation==null)
			myAnimation = GetComponentInChildren<Animation>();
		
		animName = myAnimation.clip.name;
	}
	
	void OnEnable () {
		myAnimation[animName].time = Time.realtimeSinceStartup + timingOffset;
	}
	
	void Start () {
		if (loopSfx!=null)
			AudioManager.Instance.PlaySnd(loopSfx, loopSfxTransform, true);
	}
}
