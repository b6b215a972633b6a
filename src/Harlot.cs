/*
 * Enemy that, while chasing, may summon one helper at a time through a sigil. When isTheBoss is
 * set, it locks key doors while enabled, ends the level on death, and on reset unlocks the doors,
 * clears its task and destroys itself. Update runs InitState on a state change, advances SUMMON,
 * DEATH and DEAD, and calls base.Update last.
 */
using UnityEngine;

public class Harlot : EnemyBase {

	public string animSummon = "summonEnemies";
	
	public float summonFrequency = 500;
	float summonEnemyTimer;
	public float summonEnemyDelay = 3;
	
	public GameObject summonSigilPrefab;
	public GameObject summonEnemyPrefab;
	
	GameObject enemyObj;
	
	void Awake () {
		base.Awake();
		
		// The player is taken as the target as soon as the object wakes.
		target = LevelManager.Instance.playerTransform;
	}
	
	void Start () {
		base.Start();
		
		// Start:
		myAnimation[animSummon].wrapMode = WrapMode.Once;
	}
	
	void OnEnable() {
		// Lock the boss key doors:
		if (!isTheBoss) return;
		keysLocked = true;
		// Each entry of keyForLocks indexes the current level's keyLocks, and each lock is set to
		// require 1.
		for (int i = 0; i < keyForLocks.Length; i++) { 
			LevelManager.Instance.currentLevel.keyLocks[keyForLocks[i]].required = 1;
		}
	}
	
	void InitState() { 
		switch (stateCurrent) {
			case State.SUMMON:
				summonEnemyTimer = summonEnemyDelay;
				
				StopVelocity();
				PlayAnim(animSummon);
				break;
			case State.DEATH:
				if (isTheBoss) { 
					
					if (enemyObj != null) {
						HealthController healthCtrl = enemyObj.GetComponent<HealthController>();
						if (healthCtrl != null) { 
							healthCtrl.health = 0;
						}
					}
					
					// DEATH kills any living helper and queues DEAD with a 1-second timer, and the
					// DEAD branch then reports the win.
					ChangeState(State.DEAD, 1);
				}
				break;
		}
	}
	
	void Update () {
		
		if (statePrevious != stateCurrent) {
			InitState();
		}
		
		switch (stateCurrent) {
			case State.CHASE:
				// There is a 1-in-summonFrequency chance per frame, and only while no helper is
				// alive; 500 at 60 frames per second averages a summon about every 8 seconds.
				if (enemyObj == null && (int)Random.Range(0, summonFrequency) == 0) { 
					ChangeState(State.SUMMON, 0);
				}
				break;
			case State.SUMMON:
				
				if (summonEnemyTimer > 0) { 
					summonEnemyTimer -= Time.deltaTime;
					if (summonEnemyTimer <= 0) {
						// Instantiate sigil:
						Instantiate(summonSigilPrefab, transform.position + transform.forward*3, transform.rotation);
						
						// enemyObj blocks further summons until the helper is destroyed, and DEATH
						// uses it to zero the helper's health.
						enemyObj = Instantiate(summonEnemyPrefab, transform.position + transform.forward*3, transform.rotation) as GameObject;
						if (enemyObj != null) { 
							enemyObj.GetComponent<Enemy>().spawned = true;
						}
					}
				}
				
				healthController.invincibleTimer = 0.5f;
				
				if (!myAnimation.IsPlaying(animSummon)) { 
					ChangeState(State.CHASE, 0);	
				}
				break;
			case State.DEATH:
				if (isTheBoss) { 			
					// Don't change anything after the boss is dead:
					stateUpdateHandled = true;
				}
				break;
			case State.DEAD:
				if (isTheBoss) { 			
					// Win after 1 second:
					levelManager.BossDefeated();
					
					// Don't change anything after the boss is dead:
					stateUpdateHandled = true;
				}
				break;
		}
		base.Update();
	}
	
	void OnReset() {
		// Unlock key doors:
		if (isTheBoss) { 
			for (int i = 0; i < keyForLocks.Length; i++) { 
				levelManager.currentLevel.keyLocks[keyForLocks[i]].required = 0;
			}
			
			// Out-of-range taskNum values, negatives included, leave the task list untouched.
			if (taskNum >= 0 && taskNum < levelManager.currentLevel.tasks.Length) { 
				levelManager.currentLevel.tasks[taskNum] = false;
			}
		
			// Only the boss destroys itself on reset; for a non-boss Harlot this handler does
			// nothing.
			Destroy(gameObject);
		}
	}
}
