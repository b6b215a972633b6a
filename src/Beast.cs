/*
 * Runs a boss enemy that chases and, at random moments, switches to summoning: it stops, plays a
 * summon animation, and after a delay places a sigil and a group of limited enemies three units
 * ahead. Update runs InitState on a state change, handles the current state, calls base.Update and
 * only then shows the model that Awake hid. Self-destructing in the level named Babylon clears key
 * lock 10's requirement.
 */
using UnityEngine;

///////\\\\\\\
// BEAST ( CAIN's first enforcer ) 
///////\\\\\\\

public class Beast : EnemyBase {
	public float attackAnimSpeed = 2.0f;
	public string animSummon = "summonEnemies";
	public float summonFrequency = 500;
	public float summonEnemyDelay = 3.0f;
	public int summonEnemyAmount = 5;
	public GameObject summonSigilPrefab;
	public GameObject summonEnemyPrefab;
	private GameObject enemyObj;
	
	public AudioClip sfxPound;
	public bool introDialogDone;
	private float summonEnemyTimer;
	
	
	void Awake() {
		base.Awake();
		Show(false);
	}
	
	void Start() {
		base.Start();
		
		myAnimation[ animAttacks[ 0 ] ].speed = attackAnimSpeed;
		myAnimation[ animSummon ].wrapMode = WrapMode.Once;
	}

	void InitState() {
		switch( stateCurrent ) {	
		case State.CHASE:
			if (!introDialogDone) { 
				introDialogDone = true;
			}
			break;
		case State.SUMMON:
			summonEnemyTimer = summonEnemyDelay;
			
			StopVelocity();
			
			PlayAnim(animSummon);
			break;
		case State.DEATH:
			break;
		}
	}
	
	void Update() {
		//change animation
		if ( statePrevious != stateCurrent ) {
			InitState();
		}
		
		switch( stateCurrent ) {
		
		case State.CHASE:
			// Summons only when a whole group fits under the cap, e.g. max 20 with amount 5 needs
			// a count below 15. The int cast of Random.Range(0, 500) is 0 only for draws under 1,
			// so this fires about once in 500 frames.
			if ( levelManager.limitedEnemyCount < levelManager.limitedEnemyMax-summonEnemyAmount && (int) Random.Range(0, summonFrequency) == 0 ) {
				stateUpdateHandled = true;
				statePrevious = stateCurrent;
				ChangeState( State.SUMMON, 0 );
			}
			break;
			
		case State.SUMMON:
			// The delay set in InitState counts down once, and spawning runs only on the frame it
			// crosses zero.
			if ( summonEnemyTimer > 0 ) {
				summonEnemyTimer -= Time.deltaTime;
				//perform actions
				if ( summonEnemyTimer <= 0 ) {
					Instantiate( summonSigilPrefab, transform.position + transform.forward * 3, transform.rotation );
					
					for ( int i = 0; i < summonEnemyAmount && levelManager.limitedEnemyCount < levelManager.limitedEnemyMax; i++ ) {
						enemyObj = Instantiate( summonEnemyPrefab, transform.position + transform.forward * 3, transform.rotation ) as GameObject;
						if ( enemyObj != null ) {
							EnemyBase enemyBase = enemyObj.GetComponent<EnemyBase>();
							if ( enemyBase != null ) {
								enemyBase.spawned = true;
								enemyBase.limitedEnemy = true;
							}
						}
					}
				}
			}
			// Renewed on every summon frame, so the beast stays invincible through the summon and
			// briefly after it.
			healthController.invincibleTimer = .5f;
			
			//leave state if animation is finished watching
			if ( !myAnimation.IsPlaying( animSummon ) ) {
				ChangeState( State.CHASE , 0 );
			}				
			break;
		}
		
		base.Update();
		
		Show(true);
	}
	
	new void SelfDestruct() {
		base.SelfDestruct();
		
		if ( levelManager.currentLevel.name == "Babylon" ) {
			levelManager.currentLevel.keyLocks[10].required = 0;
		}
	}
}
