/*
 * A Unity projectile that flies forward at a set speed and finds hits two ways: through trigger
 * and collision callbacks, and by raycasting along each fixed step's movement so fast shots don't
 * pass through thin colliders. Every hit goes through OnCollided, which sends an "OnHit" message
 * with damage and then explodes. Explode runs at most once: it plays a sound, spawns an optional
 * explosion that inherits owner, damage and tag, and destroys the object. FixedUpdate relies on
 * the transform, rigidbody and extents cached in Start.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	[HideInInspector]
	public bool playerWeapon = false;
	
	[HideInInspector]
	public float damage = 0;
	
	public float speed = 1500f;
	public float force = 0;
	
	private float lifetime = 0;
	public float lifetimeMax = 4f;
	
	public LayerMask layerMask;
	public string explosionDamageTag;
	public GameObject explosion;
	public AudioClip[] sfxShoot;
	public AudioClip[] sfxImpact;
	public float sfxVolume = 1f;
	
	private float minimumExtent;
	private float partialExtent;
	private float sqrMinimumExtent;
	
	private Vector3 previousPosition;
	private Rigidbody myRigidbody;
	private Transform myTransform;
	private float skinWidth = .1f;
	
	private bool stopped = false;
	private bool exploded = false;
	
	private GameObject owner;
	public GameObject Owner { get { return owner; } set { owner = value; } }
	
	// Use this for initialization
	void Start ()
	{
		// damage
		if(playerWeapon)
		{
			// Player shots take their damage from the active weapon, replacing whatever value the
			// prefab or spawner set.
			damage = GameManager.Instance.activeWeapon.damageMagic;
		}
		
		// get transform
		myTransform = transform;
		
		// rigidbody?
		myRigidbody = rigidbody;
		if(myRigidbody != null) previousPosition = myRigidbody.position;
		
		// raycast-ish stuff
		minimumExtent = Mathf.Min(Mathf.Min(collider.bounds.extents.x, collider.bounds.extents.y), collider.bounds.extents.z);
		// Used to back the body off a hit point, e.g. smallest extent 0.2 with skinWidth 0.1 gives
		// 0.18, so it rests just short of the surface.
		partialExtent = minimumExtent * (1.0f - skinWidth);
		// Squared so FixedUpdate can compare against sqrMagnitude without a square root; with
		// extent 0.2 a step must move more than 0.2 (0.04 squared) to be raycast.
		sqrMinimumExtent = minimumExtent * minimumExtent;
		// end raycast-ish
		
		// sound
		if(sfxShoot.Length > 0)
		{
			AudioManager.Instance.PlaySnd(sfxShoot[Random.Range(0, sfxShoot.Length)], sfxVolume);
		}
	}
	
	// use fixed update
	void FixedUpdate ()
	{
		// lifetime
		lifetime += Time.deltaTime;
		// Destroy takes effect at the end of the frame, so the rest of this step still runs after
		// Explode.
		if(lifetime >= lifetimeMax || stopped) // if its out dated, or stopped, destroy & explode
		{
			Explode(myTransform.position, myTransform.rotation);
		}
		
		// collisions "through" using rigidbody, raycast style
		if(myRigidbody != null)
		{
			Vector3 movementThisStep = myRigidbody.position - previousPosition;
			float movementSqrMagnitude = movementThisStep.sqrMagnitude;

			if(movementSqrMagnitude > sqrMinimumExtent)
			{
				float movementMagnitude = Mathf.Sqrt(movementSqrMagnitude);
				RaycastHit hitInfo;

				if(Physics.Raycast(previousPosition, movementThisStep, out hitInfo, movementMagnitude, layerMask.value))
				{
					// Pulls the body back along the movement direction so it sits partialExtent
					// before the hit point.
					myRigidbody.position = hitInfo.point - (movementThisStep/movementMagnitude) * partialExtent;
					
					// stopped
					stopped = true;
					
					// trigger the collision function
					OnCollided(hitInfo.collider.gameObject, hitInfo.point, myTransform.rotation);
					
					// just in case...
					myRigidbody.velocity = Vector3.zero;
		        }
			}
			
			// reduce rigidbody speed to speed
			if(!stopped)
			{
				// Target velocity in world space along the projectile's facing, e.g. speed 1500
				// with a 0.02 fixed step gives 30 units per second.
				Vector3 targetVelocity = myTransform.TransformDirection(Vector3.forward * speed * Time.deltaTime);
				// A VelocityChange by the difference sets the velocity to the target exactly each
				// step, whatever the mass.
				myRigidbody.AddForce(targetVelocity - myRigidbody.velocity, ForceMode.VelocityChange);
			}
			
			previousPosition = myRigidbody.position;
		}
	}
	
	// collisions
	void OnTriggerEnter (Collider other)
	{
		// Without an Owner, trigger hits are ignored entirely.
		if(owner == null)
		{
			return;
		}
		
		// don't collide w/ owner
		if(other.gameObject == owner.gameObject)
		{
			return;
		}
		
		// The hit point is approximated by the closest point on the other collider's bounds.
		Vector3 hitPosition = other.ClosestPointOnBounds(myTransform.position);		
		Vector3 fromOtherObject = myTransform.position - other.transform.position;
		fromOtherObject.Normalize();
			
		Quaternion rotation;
		if(myRigidbody != null)
		{
			rotation = Quaternion.LookRotation(myRigidbody.velocity, fromOtherObject);
		}
		else
		{
			rotation = myTransform.rotation;
		}
		
		OnCollided(other.gameObject, hitPosition, rotation);
	}
	
	void OnCollisionEnter(Collision info)
	{
		if(owner == null)
		{
			return;
		}
		
		// don't collide w/ owner
		if(info.gameObject == owner.gameObject)
		{
			return;
		}
		
		// Only the first contact point is used.
		Vector3 hitPosition = info.contacts[0].point;
		
		Quaternion rotation;
		if(myRigidbody != null)
		{
			rotation = Quaternion.LookRotation(myRigidbody.velocity, info.contacts[0].normal);
		}
		else
		{
			rotation = myTransform.rotation;
		}
		
		OnCollided(info.gameObject, hitPosition, rotation);
	}
	
	void OnCollided (GameObject go, Vector3 position, Quaternion rotation)
	{
		// A shot that has exploded hits nothing more before it is gone.
		if(exploded) return;
		
		if(damage > 0)
		{
			// create a ray and raycast
			Vector3 hitDirection;
			if(myRigidbody != null)
			{
				hitDirection = myRigidbody.velocity.normalized;
			}
			else
			{
				hitDirection = myTransform.forward;
			}
			
			Ray ray = new Ray(myTransform.position, hitDirection);
			
			RaycastHit hit = new RaycastHit();
			// Only the point is filled in; every other field of the hit keeps its default.
			hit.point = position; // just pass through the hit position, we may know it.
			
			// DontRequireReceiver lets objects without an OnHit handler be hit silently.
			go.SendMessage("OnHit", new RayAndHit(ray, hit, damage, force), SendMessageOptions.DontRequireReceiver);
		}
		
		// With speed zero or below a hit doesn't explode here; the raycast path still ends it next
		// step through stopped.
		if(speed > 0)
			Explode(position, rotation);
	}
	
	void Explode (Vector3 position, Quaternion rotation)
	{
		// Guards against several hits in one step spawning several explosions.
		if(exploded) return;
		exploded = true;
		
		if(sfxImpact.Length > 0)
		{
			AudioManager.Instance.PlaySnd(sfxImpact[Random.Range(0, sfxImpact.Length)], sfxVolume);
		}
		
		if(explosion != null)
		{
			GameObject go = Instantiate(explosion, position, rotation) as GameObject;
			if(go != null)
			{
				// setup the DamageRadius
				DamageRadius dr = go.GetComponent<DamageRadius>();
				if(dr != null)
				{
					dr.Owner = owner;
					dr.damage = damage;
					dr.damageTag = explosionDamageTag;
				}
				
			}
		}
			
		Destroy(gameObject);
	}
	
	void OnDestroy ()
	{
		// Tells the root of the hierarchy the projectile is gone; an unparented projectile is its
		// own root.
		transform.root.SendMessage("RemoveProjectile", SendMessageOptions.DontRequireReceiver);
	}
}
