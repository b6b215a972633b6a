using UnityEngine;

///////\\\\\\\
// ENEMYHITBOX
// Hit another object if it is within the trigger collider, or forward attack when triggered
///////\\\\\\\

public class EnemyHitbox : MonoBehaviour {
	public bool oneHit;	//by default enemy can hit multiple times
	public float damage = 1;
	
	public enum Type {
		TRIGGERED,	//use to on attack if triggered from enemy
		ATTACKING,	//always attack while awake and attacking
		ALWAYS		//always attack regardless of what awake state the enemy is
	};
	public Type type = Type.TRIGGERED;
	
	public Enemy enemyBase;	//looked up in start if not set
	public float force;	//push player back from hit
	public AudioClip[] sfxImpact;	//play random clip from hit
	
	[HideInInspector]
	public bool targetInRange;
	[HideInInspector]
	public GameObject target;
	
	private Transform myTransform;
	
	
	void OnDisable() {
		//cannot hit if disabled
		targetInRange = false;
	}
	
	void Start() {
		if ( enemyBase == null ) {
			// Lookup order is the parent's Enemy, then the parent's EnemyBase, then the root's
			// EnemyBase.
			enemyBase = transform.parent.GetComponent<Enemy>();
		}
		if ( enemyBase == null ) {
			enemyBase = transform.parent.GetComponent<EnemyBase>();
		}
		if ( enemyBase == null ) {
			enemyBase = transform.root.GetComponent<EnemyBase>();
		}
		
		myTransform = transform;
	}
	
	void Update() {
		// Being in range is dropped when the enemy switches target, so a hit can only land on the
		// current one.
		if ( target != enemyBase.target.gameObject ) {
			targetInRange = false;
		}
		
		if ( type == Type.ALWAYS ) {
			OnAttack();
		}
		else if ( type == Type.ATTACKING && enemyBase.stateCurrent == Enemy.State.ATTACK ) {
			OnAttack();
		}
	}
	
	
	public void OnAttack() {
		if ( targetInRange ) {
			// A collider in children is the fallback when the target has none on its root; the
			// target must have one somewhere.
			Collider targetCollider = enemyBase.target.collider;
			if ( targetCollider == null ) {
				targetCollider = enemyBase.target.GetComponentInChildren<Collider>();
			}
			
			Vector3 origin = myTransform.position;
			// The ray starts half the target's height up so it begins at body level rather than at
			// the feet.
			origin.y += targetCollider.bounds.size.y / 2; // outside trigger, like front of slime.
			Ray ray = new Ray( origin, myTransform.forward );
			
			RaycastHit hit = new RaycastHit();
			Vector3 hitPoint = enemyBase.target.transform.position;
			hitPoint.y += targetCollider.bounds.size.y / 2; //can hit sphere colliders
			// Only the point is filled in; the receiver gets the target's mid-height as the hit
			// location.
			hit.point = hitPoint; //set this so we know where to draw the blood from    
			
			enemyBase.target.SendMessage("OnHit", new RayAndHit(ray, hit, damage, force), SendMessageOptions.DontRequireReceiver);
			
			if ( sfxImpact.Length > 0 ) {
				AudioManager.Instance.PlaySnd(sfxImpact[Random.Range(0, sfxImpact.Length)], myTransform);
			}
			
			if ( oneHit ) {
				// Only this component is removed, so a one-hit hitbox deals damage once and then
				// stops.
				Destroy (this);
			}
		}
	}
	
	
	void OnTriggerEnter( Collider other ) {
		// Other colliders are ignored; only the enemy's current target counts.
		if ( other.gameObject == enemyBase.target.gameObject ) {	//only hit player
			targetInRange = true;
			target = enemyBase.target.gameObject;
		}
	}
	void OnTriggerExit( Collider other ) {
		if ( other.gameObject == enemyBase.target.gameObject ) {	//only hit player
			targetInRange = false;
		}
	}
	
	public void OnTriggered() {	//can be used for other stuff... maybe
		if ( type == Type.TRIGGERED ) {
			OnAttack();
		}
	}
}
