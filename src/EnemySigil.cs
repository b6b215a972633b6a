/*
 * Plays a rise, active and disappear animation cycle, can spawn an enemy as it rises, and then
 * deactivates itself until it is enabled again. Update counts timerChangeState down and, when it
 * reaches zero, makes stateNext the current state. It runs InitState once per state change, then
 * waits for the current clip to finish before queueing the next state. Enabling the object queues
 * RISE, so each activation restarts the cycle. When enemyGO is set, Start hides the object, so the
 * cycle waits for something to enable it.
 */
using UnityEngine;

public class EnemySigil : MonoBehaviour {
	public enum State {
		NONE,
		HIDE,
		RISE,
		ACTIVE,
		DISAPPEAR,
	}

	public AudioClip[] sfxRise;
	public AudioClip[] sfxDisappear;

	public string animRise = "rise";
	public string animActive = "active";
	public string animDisappear = "disappear";
	
	State stateNext = State.HIDE;
	
	public GameObject enemyGO;
	
	[HideInInspector]
	public LivingCurse owner;
	
	GameObject enemyObj;
	
	State stateCurrent;
	State statePrevious;
	
	float timerChangeState;
	
	Animation myAnimation;
	
	void Start () {
		myAnimation = GetComponentInChildren<Animation>();
		// Once mode lets IsPlaying turn false when each clip ends, and the transitions in Update
		// depend on that.
		myAnimation[animRise].wrapMode = WrapMode.Once;
		myAnimation[animActive].wrapMode = WrapMode.Once;
		myAnimation[animDisappear].wrapMode = WrapMode.Once;
		
		if (enemyGO != null) { 
			gameObject.SetActive(false);
		}
	}
	
	void OnEnable() {
		stateNext = State.RISE;
	}
	
	void ChangeState(State state, float time) { 
		stateNext = state;
		timerChangeState = time;
	}
	
	void InitState() { 
		switch (stateCurrent) {
			case State.RISE:
				myAnimation.Play(animRise);
				
				if (sfxRise.Length > 0) { 
					AudioManager.Instance.PlaySnd(sfxRise[Random.Range(0, sfxRise.Length)]);
				}
				
				if (enemyGO != null) { 
					// The spawned enemy starts in CHASE with double its chase range. Any
					// DisableOutsideRadius under its hierarchy root is destroyed. If an owner is
					// set, the enemy is registered with it.
					enemyObj = Instantiate(enemyGO, transform.position, transform.rotation) as GameObject;
					if (enemyObj != null) { 
						EnemyBase enemyBase = enemyObj.GetComponent<EnemyBase>();
						enemyBase.spawned = true;
						enemyBase.stateNext = Enemy.State.CHASE;
						
						enemyBase.chaseRange = enemyBase.chaseRange*2;
						
						DisableOutsideRadius disableCloud = enemyObj.transform.root.GetComponentInChildren<DisableOutsideRadius>();
						if (disableCloud != null) { 
							Destroy(disableCloud.gameObject);
						}
						
						if (owner != null) { 
							owner.AddEnemy(enemyObj);
						}
					}
				}
				break;
			case State.ACTIVE:
				myAnimation.Play(animActive);
				break;
			case State.DISAPPEAR:
				myAnimation.Play(animDisappear);
				
				if (sfxDisappear.Length > 0) { 
					AudioManager.Instance.PlaySnd(sfxDisappear[Random.Range(0, sfxDisappear.Length)]);
				}
				break;
		}
	}
	
	void Update () {		
		// Update time:
		timerChangeState = Mathf.Max(0, timerChangeState - Time.deltaTime);
		
		// State switch:
		if (timerChangeState == 0) {
			// ChangeState always passes a time of 0 here, so the queued state takes over on the
			// next frame.
			stateCurrent = stateNext;
		}
		
		// Init:
		if (statePrevious != stateCurrent) { 
			statePrevious = stateCurrent;
			InitState();
		}
		
		// Update:
		switch (stateCurrent) { 
			case State.RISE:
				if (!myAnimation.IsPlaying(animRise)) { 
					ChangeState(State.ACTIVE, 0);
				}
				break;
			case State.ACTIVE:
				if (!myAnimation.IsPlaying(animActive)) { 
					ChangeState(State.DISAPPEAR, 0);
				}
				break;
			case State.DISAPPEAR:
				if (!myAnimation.IsPlaying(animDisappear)) { 
					ChangeState(State.RISE, 0);
					// When the object is re-enabled, the timer is already zero, so the first
					// Update switches to RISE, replays the rise and spawns another enemy.
					gameObject.SetActive(false);
				}
				break;
		}
	}
}
