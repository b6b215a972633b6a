/*
 * A switch that plays its animation when hit. If it has a lock index, it decrements that lock's
 * required count once the animation finishes. If that lock needs nothing at start, it animates at
 * once.
 */
using UnityEngine;

public class Switch : MonoBehaviour {
	public AudioClip sfxSwitch;
	public int keyForLock = -1;
	bool playAnimation;
	bool playedAnimation;
	Animation myAnimation;
	HealthController healthController;
	KeyLock keyLock;
	
	void Start () {
		// keyForLock is an index into the level's keyLocks, or -1 for a switch tied to no lock.
		if (keyForLock>=0) keyLock = LevelManager.Instance.currentLevel.keyLocks[keyForLock];
		myAnimation = GetComponentInChildren<Animation>();
		if (keyForLock>=0 && keyLock.required<=0) {
			playAnimation = true;
			myAnimation.Play();
			gameObject.layer = 0;
			Destroy(GetComponentInChildren<ActivateIt>().gameObject);
		}
	}
	
	void Update () {
		if (!playedAnimation && playAnimation && !myAnimation.isPlaying) {
			playedAnimation = true;
			// It only decrements while the count is above zero, so the count never goes negative.
			if (keyForLock>=0 && keyLock.required > 0) keyLock.required--;
		}
	}
	
	void OnHit(RayAndHit rayAndHit) {
		if (!playAnimation) {
			playAnimation = true;
			myAnimation.Play();
			
			if (sfxSwitch!=null) {
				AudioManager.Instance.PlaySnd(sfxSwitch);
			}
			gameObject.layer = 0;
			Destroy(GetComponentInChildren<ActivateIt>().gameObject);
		}
	}
}
