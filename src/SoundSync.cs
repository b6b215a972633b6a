/*
 * Plays a sound once when a named animation passes playAtTime. For looping clips, the time
 * wrapping back below the previous frame's value re-arms it for each cycle.
 */
using UnityEngine;

public class SoundSync : MonoBehaviour {
	public string animName;
	public float playAtTime;
	public AudioClip sfxSound;
	
	Animation myAnimation;
	bool looping;
	bool played;
	float prevTime;
	Transform myTransform;
	
	void Awake() {
		myTransform = transform;
		myAnimation = GetComponent<Animation>();
		if (myAnimation==null)
			myAnimation = GetComponentInChildren<Animation>();
	
		looping = myAnimation[animName].wrapMode == WrapMode.Loop;
	}
	void Update() {
		// Taking the modulo of the length maps the running time into a single cycle.
		float currTime = myAnimation[animName].time % myAnimation[animName].length;
		if (looping == true && currTime < prevTime)
			played = false;
		if (!played && currTime >= playAtTime) {
			played = true;
			AudioSource.PlayClipAtPoint(sfxSound, myTransform.position, 1);
		}
		prevTime = currTime;
	}
}
