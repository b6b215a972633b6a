/*
 * A barrier tied to one key lock of the current level. Each player touch spends an owned key and
 * lowers required. Once required reaches zero, the barrier plays its open animation, an optional
 * sound, a launch velocity and a delayed effect. It then waits killTimer seconds after the
 * animation ends, fades out with iTween and destroys itself. Locks with a negative number, or
 * already open at Start, are removed at once.
 */
using UnityEngine;

public class Lock : MonoBehaviour
{
	public int lockNumber;
	public AudioClip[] sfxOpen;
	public float openEffectDelay;
	public float killTimer = 2f;
	public GameObject openEffect;
	public Transform openEffectTransform;
	public Vector3 openVelocity;
	
	bool played;
	bool fading;
	Animation myAnimation;
	KeyLock keyLock;
	
	void Start() 
	{
		if(lockNumber >= 0)
			keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		myAnimation = (Animation)GetComponentInChildren(typeof(Animation));
		
		if(lockNumber < 0 || keyLock.required <= 0)
		{
			Destroy(this.gameObject);
			return;
		}
		
		// The body stays frozen while locked and is only released when opening with a nonzero
		// openVelocity.
		if(rigidbody != null)
		{
			rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		}
    }
    
    void Update() 
	{
		if(lockNumber < 0 || keyLock.required <= 0)
		{
	        if(!played)
			{
				played = true;
				myAnimation.Play();
				
				if(openVelocity.magnitude != 0f && rigidbody != null)
				{
					rigidbody.constraints = RigidbodyConstraints.None;
					rigidbody.velocity = openVelocity;
				}
				
				if(sfxOpen.Length > 0 && lockNumber >= 0)
				{
					// The int overload of Random.Range excludes its upper bound, so any clip index
					// from 0 to Length-1 can play.
					AudioManager.Instance.PlaySnd(sfxOpen[Random.Range(0, sfxOpen.Length)]);
				}
			} 
			else
			{
				if(openEffect != null && openEffectDelay >= 0f)
				{
					// The countdown starts the frame after opening. The effect spawns once, on the
					// frame the delay goes below zero, because the guard then fails.
					openEffectDelay -= Time.deltaTime;
					
					if(openEffectDelay < 0f)
					{
						Instantiate(openEffect, openEffectTransform.position, Quaternion.identity);
					}
				}
	
				if(!myAnimation.isPlaying && !fading)
				{
					if(killTimer > 0f)
					{
						killTimer -= Time.deltaTime;
					}
					else
					{
						fading = true;
						
						// Each renderer gets the Transparent/Diffuse shader with mid-grey
						// full-alpha colour, so the alpha tween that follows can fade it.
						Shader diffuse = Shader.Find("Transparent/Diffuse");
						Renderer[] rs = gameObject.GetComponentsInChildren<Renderer>();
						foreach (Renderer r in rs)
						{
							r.material.shader = diffuse;
							r.material.color = new Color(0.5f, 0.5f, 0.5f, 1f);
						}
						
						// iTween calls SelfDestruct by name when the fade completes.
						iTween.FadeTo(this.gameObject, iTween.Hash("alpha", 0, "onComplete", "SelfDestruct"));
					}
				}
			}
		}
    }
	
	void OnTriggerEnter (Collider other) 
	{
		// Range guard on the level's keyLocks array before touching keyLock.
		if(lockNumber >= 0 && lockNumber < LevelManager.Instance.currentLevel.keyLocks.Length)
		{
	        // Each contact by the player spends one key and lowers required by one, while the lock
	        // still needs keys.
	        if(keyLock.owned > 0 && keyLock.required > 0 && other.transform.tag == "Player")
	        {
	            LevelManager.Instance.ActiveKeySet("");
				keyLock.owned -= 1;
				keyLock.required -= 1;
	        }
		}
	}
	
	public void SelfDestruct()
	{
		Destroy(this.gameObject);
	}
}
