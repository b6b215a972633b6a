/*
 * On an OnHit message, plays the child Animation's default clip unless it is already playing.
 */
using UnityEngine;

public class AnimateOnHit : MonoBehaviour {
	Animation myAnimation;
	// Use this for initialization
	void Start () {
		this.myAnimation = (Animation)this.GetComponentInChildren(typeof(Animation));
	}
	
	void OnHit(RayAndHit rayAndHit) {
		if (!this.myAnimation.isPlaying)
			this.myAnimation.Play();
	}
}
