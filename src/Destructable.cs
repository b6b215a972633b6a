/*
 * Handles hits on a breakable object. At zero health it plays an optional death clip and sound,
 * then removes itself. With resurrectOnReset set it hides instead of being destroyed, and OnReset
 * restores its health and visibility. Start caches the original layer and tag so that Show can put
 * them back.
 */
using UnityEngine;

public class Destructable:MonoBehaviour {
	public bool resurrectOnReset;
	private bool waitForResurrection;

	private LayerMask myLayer;
	private string myTag;
	private Renderer[] renderers;

	public AudioClip sfxDeath;
	public string animGethit;
	public string animDeath;
	private bool dead;
	
	private Animation myAnimation;
	private HealthController healthController;
	
	void Start() {
		myAnimation = GetComponentInChildren<Animation>();
		healthController = GetComponentInChildren<HealthController>();
		renderers = GetComponentsInChildren<Renderer>();
		myLayer = gameObject.layer;
		myTag = gameObject.tag;
	}
	
	void Update() {
		// Once dead, it waits here for the death clip to stop before self-destructing.
		if(dead && !myAnimation.isPlaying) {
			SelfDestruct();
		}
	}
	
	void OnGotHit(RayAndHit rayAndHit) {
		// Only exactly zero health counts as a kill. dead makes the kill run once, and layer 0 is
		// set straight away.
		if(healthController.health == 0) {
			if(!dead) {
				dead = true;
				gameObject.layer = 0;
				
				if(myAnimation[animDeath] != null) {
					myAnimation.Play(animDeath);
					if(sfxDeath != null) {
						AudioManager.Instance.PlaySnd(sfxDeath);
					}
				} else {
					SelfDestruct();
				}
			}
		} else if(myAnimation[animGethit] != null) {
			myAnimation.Play(animGethit);
		} else {
			// With no get-hit clip named, the default clip is played.
			myAnimation.Play();
		}
	}

	protected void Show(bool state) {
		if(state) {
			gameObject.layer = myLayer;
			gameObject.tag = myTag;
		} else {
			gameObject.layer = 0;
			gameObject.tag = "Untagged";
		}

		foreach(Renderer r in renderers) {
			r.enabled = state;
		}
	}

	private void SelfDestruct() {
		// A hidden object keeps its components, so OnReset can bring it back.
		if(resurrectOnReset) {
			waitForResurrection = true;
			Show(false);
		} else {
			Destroy(gameObject);
		}
	}

	void OnReset() {
		// Only an object hidden by SelfDestruct is revived. Living objects ignore the reset.
		if(waitForResurrection) {
			waitForResurrection = false;
			dead = false;
			healthController.health = healthController.maxHealth;
			Show(true);
		}
	}
}
