/*
 * Starts a fall when something enters the trigger and reacts to the impact. When the falling
 * transform reaches this object's height, it plays a random impact sound, shakes the screen,
 * spawns the impact object and destroys itself.
 */
using UnityEngine;

public class FallingDamage:MonoBehaviour {
	public Transform fallingObject;
	public GameObject impactObject;
	public AudioClip[] sfxImpact;
	private Transform myTransform;
	private Rigidbody fallingRigidbody;
	
	void Start() {
		myTransform = transform;
		fallingRigidbody = GetComponentInChildren<Rigidbody>();
	}
	
	void Update() {
		// Only the height is compared, so reaching this y level counts as the impact wherever the
		// object lands horizontally.
		if(fallingObject.position.y <= myTransform.position.y) {
			if(sfxImpact.Length > 0) {
				AudioManager.Instance.PlaySnd(sfxImpact[Random.Range(0, sfxImpact.Length)]);
			}
			
			LevelManager.Instance.ShakeScreen(0.25f, 0.5f);
			Instantiate(impactObject, myTransform.position, myTransform.rotation);
			Destroy(gameObject);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		// Any collider entering the trigger releases the fall, not only the player.
		fallingRigidbody.useGravity = true;
	}
	
}
