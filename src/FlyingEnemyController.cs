/*
 * Drives one enemy through enter, attack and exit paths, firing at the player during the attack
 * phase. Each time its path navigator finishes a path, OnNavigationEnd moves the state on and
 * picks the next path from the owning EnemyBlock. Named cue points on the paths start and stop the
 * weapon timer, which Update counts down to fire bursts. Deaths, destruction and fired projectiles
 * are reported back so the block can tell when the group is finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlyingEnemyController : MonoBehaviour {
	private enum State {ENTER, ATTACK, EXIT};
	private State state;
	[HideInInspector]
	public int objectNum;
	[HideInInspector]
	public EnemyBlock blockCurrent;
	public GameObject weapon;
	public GameObject muzzleFlash;
	public Transform myWeaponTransform;
	public AudioClip startupSound;
	private float weaponTimer;
	private int firingQuantity;
	private int attackCount;
	private Transform myTransform;
	private HealthController healthController;
	private GameObject playerObject;
	private Transform playerTransform;
	private UniPath pathCurrent;
	private UniPathNavigator navigator;
	[HideInInspector]
	public EnemyBlock owner;
	
	void Start() {
		myTransform = transform;
		healthController = GetComponent<HealthController>();
		playerObject = LevelManager.Instance.playerObject;
		if (playerObject != null) {
			playerTransform = playerObject.transform;
		}
		
		navigator = GetComponent<UniPathNavigator>();
		// Without a navigator the enemy has no paths to follow and starts directly in the attack
		// state.
		if (navigator == null) {
			state = State.ATTACK;
		}
		else {
			if (blockCurrent != null) {
				SetPath(blockCurrent.pathEnter, objectNum);
			}
			state = State.ENTER;
		}
		
		if (startupSound) {
			AudioManager.Instance.PlaySnd(startupSound);
		}
	}
	
	void Update() {
		// The enemy is also removed once it has no child objects left.
		if (healthController != null && healthController.health == 0f) {
			Destroy(gameObject);
		}
		else if (myTransform.childCount == 0) {
			Destroy(gameObject);
		}
		else if (weaponTimer > 0f) {
			weaponTimer -= Time.deltaTime;
			if (weaponTimer <= 0f) {
				FireWeapon();
			}
		}
	}
	
	private void AttackStart() {
		if (weapon != null) {
			firingQuantity = blockCurrent.firingQuantity;
			weaponTimer = blockCurrent.attackDelay;
			// With no delay it fires at once; otherwise Update fires once the delay has run out.
			if (weaponTimer <= 0f) FireWeapon();
		}
	}
	
	private void AttackEnd() {
		weaponTimer = 0f;
	}
	
	public void OnCuePoint(ORCuePointParams cueParams) {
		if (cueParams.cuePoint.name == "AttackStart") {
			AttackStart();
		}
		else if (cueParams.cuePoint.name == "AttackEnd") {
			AttackEnd();
		}
	}
	
	public void OnNavigationEnd(UniPathNavigator navigation) {
		if (blockCurrent == null) {
			return;
		}
		
		if (state == State.ENTER) {
			if (blockCurrent.pathAttack.Count == 0) {
				Destroy(gameObject);
			}
			else {
				SetPath(blockCurrent.pathAttack, objectNum);
				// The integer Random.Range excludes its upper bound, hence the +1; min 4 and max 6
				// gives 4, 5 or 6.
				attackCount = Random.Range(blockCurrent.attackLoopMin, blockCurrent.attackLoopMax+1);
				state = State.ATTACK;
				AttackStart();
			}
		}
		else if (state == State.ATTACK) {
			// attackCount counts repeats after the first pass: with 4, the attack path plays once,
			// then four more times, and only then does the exit path start.
			if (attackCount == 0) {
				SetPath(blockCurrent.pathExit, objectNum);
				state = State.EXIT;
				AttackEnd();
			}
			else if(attackCount > 0) {
				attackCount--;
				SetPath(blockCurrent.pathAttack, objectNum);
			}
		}
		else if (state == State.EXIT) {
			Destroy(gameObject);
		}
	}
	
	//weapon firing
	private void FireWeapon() {
		if (playerObject != null) {
			Vector3 delta = playerTransform.position - myTransform.position;
			// Shots are only spawned within the distance band, but the burst counter below still
			// advances when out of range.
			if (delta.magnitude >= blockCurrent.firingRangeMin && delta.magnitude <= blockCurrent.firingRangeMax) {
				myWeaponTransform.LookAt(playerObject.transform, myTransform.up);
				GameObject proj = Instantiate(weapon, myWeaponTransform.position, myWeaponTransform.rotation) as GameObject;
				if (proj != null) {
					proj.transform.parent = gameObject.transform.root;
					Projectile projectile = proj.GetComponent<Projectile>();
					projectile.Owner = gameObject;
					//if projectile is going the opposite direction, reverse speed
					delta.Normalize();
					float dot = Vector3.Dot(delta, myWeaponTransform.forward);
					// A negative dot product means the muzzle faces away from the player, so the
					// speed is negated to send the projectile toward them.
					projectile.speed *= (dot < 0f) ? -1 : 1;
					if (muzzleFlash != null) {
						proj = Instantiate(muzzleFlash, myWeaponTransform.position, myWeaponTransform.rotation) as GameObject;
						proj.transform.parent = transform;
						proj.transform.localScale = Vector3.one;
					}
					// The message goes to the root object without requiring a receiver.
					gameObject.transform.root.SendMessage("AddProjectile", null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		// Bursts: with quantity 3, rate 1 and delay 4, shots come one second apart, then a
		// four-second pause before the counter resets for the next burst.
		firingQuantity--;
		if (firingQuantity > 0) {
			weaponTimer = blockCurrent.firingRate;
		}
		else {
			firingQuantity = blockCurrent.firingQuantity;
			weaponTimer = blockCurrent.firingDelay;
		}
	}
	
	//send OnHit message to self for obstacles
	private void OnTriggerEnter(Collider info) {
		if (info.gameObject.layer == LayerMask.NameToLayer("Obstacles")) {
			// A hit at the enemy's own position is built and sent as OnHit, so touching an
			// obstacle goes through the same hit handling as weapon hits.
			Ray r = new Ray(myTransform.position, Vector3.zero);
			RaycastHit h = new RaycastHit();
			h.point = myTransform.position;
			RayAndHit rah = new RayAndHit(r, h, 10000f, 0f);
			myTransform.SendMessage("OnHit", rah, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	//called when health controller receives the OnDeath message from internal object
	private void OnDeath() {
		if (owner != null) {
			owner.EnemyKilled();
		}
	}
	
	//called when enemy is destroyed, tell owner about destruction
	private void OnDestroy() {
		if (owner != null) {
			owner.EnemyDestroyed();
		}
	}
	
	//called in navigation end, which includes initial start, moving across paths, and exit end
	private void SetPath(List<EnemyPath> enemyPath, int pathNum) {
		// A negative number, used when the block has only one child, chooses a random path index.
		if (pathNum < 0) {
			pathNum = Random.Range(0, enemyPath.Count);
		}
		pathCurrent = enemyPath[pathNum].movePath;
		navigator.velocity = enemyPath[pathNum].velocity;
		navigator.lookMode = enemyPath[pathNum].lookMode;
		// A Path look mode without a look path falls back to None, and a Target mode with no
		// target falls back to the player.
		if (navigator.lookMode == ORLookMode.Path) {
			if (enemyPath[pathNum].lookPath != null) {
				navigator.lookPath = enemyPath[pathNum].lookPath;
			}
			else {
				navigator.lookMode = ORLookMode.None;
			}
		}
		else if (navigator.lookMode == ORLookMode.Point) {
			navigator.lookPoint = enemyPath[pathNum].lookPoint;
		}
		else if (navigator.lookMode == ORLookMode.Target) {
			navigator.lookTarget = enemyPath[pathNum].lookTarget;
			if (navigator.lookTarget == null) {
				navigator.lookTarget = playerTransform;
			}
		}
		navigator.Play(pathCurrent);
	}
}
