/*
 * Boss enemy built on EnemyBase with its own state handling. After the ENTER intro it chases the
 * player. Once it has spent chargeTime seconds in CHASE, it charges magic while invincible and
 * then releases a magic projectile. While chasing it may also summon one helper at a time. Update
 * runs InitState when the state changes, advances the current state, ticks a delayed lightning
 * sound, and calls base.Update last. OnReset sends it back to ENTER and destroys any charge or
 * invincibility effect still in the scene.
 */
using UnityEngine;

public class EvilKing : EnemyBase {

	bool didDialog = false;
	
	public AudioClip introMusic;
	public string animMagicCharging = "charge";
	public string animMagicChargedAttack = "charge_release";
	
	float chargeTimer;
	public float chargeTime = 5;
	
	public AudioClip sfxLaugh;
	public AudioClip[] sfxChargingAttack;

	public GameObject prefabMagicCharge;
	public GameObject prefabMagic;
	
	public Transform magicTransform;
	
	public Color magicBaseColor;
	
	GameObject magicChargeObject;
	
	float lightningTimer;
	public float lightningTime = 3;
	public AudioClip sfxLighnting;
	
	public float magicChargeRate;
	float magicChargeLevel;
	
	public float magicChargedReleaseDelay;
	bool magicChargedReleased;
	float magicReleaseTimer;
	
	public GameObject prefabInvicibileEffect;
	GameObject invincibleEffectObject;
	
	public string animSummon = "summonEnemies";
	
	public float summonFrequency = 500;
	float summonEnemyTimer;
	public float summonEnemyDelay = 3;
	
	public GameObject summonSigilPrefab;
	public GameObject summonEnemyPrefab;
	
	GameObject enemyObj;
	
	public GameObject lightningEffectPrefab;
	public GameObject dialogIntroPrefab;
	public GameObject bossIntroPrefab;
	
	public GameObject wings;
	
	// Use this for initialization
	void Awake () {
		base.Awake();
	}
	
	// Start is called before the first frame update:
	void Start () {
		base.Start();
		
		// Start:
		wings.SetActive(false);
		
		myAnimation[animSummon].wrapMode = WrapMode.Once;
		// ClampForever holds the charging pose on its last frame for as long as CHARGING lasts,
		// because that state ends on the charge level and not on the clip.
		myAnimation[animMagicCharging].wrapMode = WrapMode.ClampForever;
		myAnimation[animMagicChargedAttack].wrapMode = WrapMode.Once;
		
		chargeTimer = chargeTime;
		
		stateCurrent = State.ENTER;
	}
	
	// Init the new state:
	void InitState() { 
		switch (stateCurrent) {
			case State.ENTER:
				// ENTER takes control away from the player and spawns the intro dialog, the boss
				// intro and a lightning effect, all at the boss's position.
				levelManager.DisableControl();
				
				levelManager.PlayMinibossMusic(introMusic);
				
				Instantiate(dialogIntroPrefab, transform.position, transform.rotation);
			
				Instantiate(bossIntroPrefab, transform.position, transform.rotation);
				
				Instantiate(lightningEffectPrefab, transform.position, transform.rotation);
				break;
			case State.CHASE:
				healthController.invincible = false;
				break;
			case State.CHARGING:
				// Restarting the countdown means the next charge again needs a full chargeTime of
				// chasing.
				chargeTimer = chargeTime;
				
				StopVelocity();
				
				PlayAnim(animMagicCharging);
				
				magicChargeObject = Instantiate(prefabMagicCharge, magicTransform.position, myTransform.rotation) as GameObject;
				if (magicChargeObject != null) {
					// Parenting to magicTransform keeps the charge effect on the casting point
					// while it plays. Every child particle system is tinted magicBaseColor.
					magicChargeObject.transform.parent = magicTransform;
					
					ParticleSystem[] particleSystems = magicChargeObject.GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem particle in particleSystems) {
						particle.startColor = magicBaseColor;
					}
				}

				if (sfxChargingAttack.Length > 0) { 
					AudioSource.PlayClipAtPoint(sfxChargingAttack[Random.Range(0, sfxChargingAttack.Length)], myTransform.position, 1);
				}
				
				// The boss stays invincible through the charge-up and the release. The flag and
				// its effect are cleared only when the release animation ends in CHARGED.
				healthController.invincible = true;
				
				invincibleEffectObject = Instantiate(prefabInvicibileEffect, myTransform.position, myTransform.rotation) as GameObject;
				if (invincibleEffectObject != null) {
					invincibleEffectObject.transform.parent = myTransform;
				}
				break;
			case State.CHARGED:
				Destroy(magicChargeObject);
				magicChargeObject = null;
				
				// Resetting the level prepares the next charge. magicReleaseTimer fires the
				// projectile magicChargedReleaseDelay seconds into the release animation.
				magicChargeLevel = 0;
				magicChargedReleased = false;
				
				magicReleaseTimer = magicChargedReleaseDelay;
				
				myAnimation.Stop();
				PlayAnim(animMagicChargedAttack);
				
				break;
			case State.SUMMON:
				summonEnemyTimer = summonEnemyDelay;
				
				StopVelocity();
				PlayAnim(animSummon);
				break;
			case State.DEATH:
				// DEATH moves the boss back to spawnPosition. When enter follow targets exist, it
				// stages the camera and player with them. It also shows the wings, laughs, and
				// zeroes the health of a summoned helper that is still alive.
				myTransform.position = spawnPosition;
				// Turns toward playerMoveToEnter, when one is set.
				if (playerMoveToEnter != null) myTransform.LookAt(playerMoveToEnter.position);
				
				if (followTargetsEnter.Length > 0) { 
					PlayerCamera.Instance.targetsFollow = followTargetsEnter;
					PlayerCamera.Instance.targetsLook = lookTargetsEnter;
					PlayerCamera.Instance.targetsTime = lookTimesEnter;
					
					if (playerMoveToEnter != null) { 
						LevelManager.Instance.playerTransform.position = playerMoveToEnter.position;
						playerMoveToEnter.LookAt(transform);	
						
						// Only the y and w components of the look rotation are kept for the
						// player's rotation.
						Quaternion rotation = playerMoveToEnter.rotation;
						rotation.x = 0;
						rotation.z = 0;
						
						LevelManager.Instance.playerTransform.rotation = rotation;
					}
				}
				
				wings.SetActive(true);
				
				AudioSource.PlayClipAtPoint(sfxLaugh, myTransform.position, 1);
				
				if (enemyObj != null) {
					HealthController healthCtrl = enemyObj.GetComponent<HealthController>();
					if (healthCtrl != null) { 
						healthCtrl.health = 0;
					}
				}
				break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// The boss stops rotating while the level manager has enemies disabled.
		moveController.rotate = !levelManager.disableEnemies;
		
		if (statePrevious != stateCurrent) {
			InitState();
		}
		
		// Only chasing counts toward the next charge.
		if (chargeTimer > 0 && stateCurrent == State.CHASE) {
			chargeTimer -= Time.deltaTime;
		}
		
		switch (stateCurrent) {
			case State.IDLE:
				FaceTarget(100f);
				break;
			case State.CHASE:
				if (chargeTimer <= 0) { 
					ChangeState(State.CHARGING, 0);
				}
				
				// Summoning needs no living helper and a roll of 0 on the truncated Random.Range,
				// a 1-in-summonFrequency chance each frame. With the default of 500 at 60 frames
				// per second, that averages about one summon per 8 seconds of chasing.
				if (enemyObj == null && (int)Random.Range(0, summonFrequency) == 0) { 
					ChangeState(State.SUMMON, 0);
				}
				break;
			case State.CHARGING:
				// Example: with magicChargeRate 0.5 the level goes from 0 to 1 in 2 seconds.
				// Mathf.Min caps it at exactly 1, so the equality test is reached.
				magicChargeLevel = Mathf.Min(1, magicChargeLevel + Time.deltaTime*magicChargeRate);
				if (magicChargeLevel == 1) {
					ChangeState(State.CHARGED, 0);
				}
				break;
			case State.CHARGED:
				magicReleaseTimer -= Time.deltaTime;
				// magicChargedReleased makes the projectile fire only once per release, even as
				// the timer keeps going below zero.
				if (magicReleaseTimer <= 0 && !magicChargedReleased) {
					// The lightning sound follows lightningTime seconds after the projectile (3 by
					// default).
					lightningTimer = lightningTime;
					
					magicChargedReleased = true;
					Instantiate(prefabMagic, myTransform.position, myTransform.rotation);
				}
				
				// The end of the release animation, not the projectile, ends invincibility and
				// returns the boss to CHASE.
				if (!myAnimation.IsPlaying(animMagicChargedAttack)) {
					healthController.invincible = false;
					if (invincibleEffectObject != null) {
						Destroy(invincibleEffectObject);
					}
					ChangeState(State.CHASE, 0);	
				}
				break;
			case State.SUMMON:
				
				if (summonEnemyTimer > 0) { 
					summonEnemyTimer -= Time.deltaTime;
					// The sigil and the helper appear 3 units in front of the boss,
					// summonEnemyDelay seconds into the summon. enemyObj keeps the helper, which
					// blocks further summons and is killed in DEATH.
					if (summonEnemyTimer <= 0) {
						// Instantiate sigil:
						Instantiate(summonSigilPrefab, transform.position + transform.forward*3, transform.rotation);
						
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
		}
		
		// This countdown runs in every state, so the sound still plays after the boss has left
		// CHARGED.
		if (lightningTimer > 0) { 
			lightningTimer -= Time.deltaTime;
			if (lightningTimer <= 0) { 
				AudioManager.Instance.PlaySnd(sfxLighnting);
			}
		}
		
		base.Update();
	}
	
	void OnReset() {
		base.OnReset();
		
		// Returning to ENTER replays the intro. The parented effects are destroyed here so they do
		// not linger after the reset.
		ChangeState(State.ENTER, 0);
		
		if (magicChargeObject != null) {
			Destroy(magicChargeObject);
			magicChargeObject = null;
		}
		
		if (invincibleEffectObject != null) {
			Destroy(invincibleEffectObject);
			invincibleEffectObject = null;
		}
	}
}
