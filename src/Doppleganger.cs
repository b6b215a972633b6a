using UnityEngine;

public class Doppleganger : EnemyBase {
	/// <summary>
	/// Counts down only while in CHASE; when it reaches zero the boss starts charging. With
	/// chargeTime 5 it charges after five seconds of chasing.
	/// </summary>
	private float chargeTimer;

	public AudioClip[] sfxChargingAttack;

	public AudioClip introMusic;
	
	public string animMagicCharging = "charge";
	public string animMagicChargedAttack = "charge_release";

	public GameObject prefabMagicCharge;
	public GameObject prefabMagic;

	public Transform magicTransform;
	public Color magicBaseColor;

	private GameObject magicChargeObject;

	public float chargeTime = 5.0f;

	public float magicChargeRate;
	/// <summary>
	/// Runs from 0 to 1 during CHARGING. It is reset to 0 on entering CHARGED, so the next charge
	/// starts empty.
	/// </summary>
	private float magicChargeLevel;
	public float magicChargedReleaseDelay;
	private bool magicChargedReleased;
	private float magicReleaseTimer;

	public GameObject prefabInvicibileEffect;
	private GameObject invincibleEffectObject;

	/// <summary>
	/// Marks the first CHASE entry, which plays the intro music instead of the boss music and does
	/// not re-enable control.
	/// </summary>
	private bool introDialogDone = false;

	void OnDestroy() {
		// The fire sword is unlocked only if the object is destroyed after reaching DEAD.
		if ( stateCurrent == Enemy.State.DEAD ) {
			// Unlock fire.
			GameManager.Instance.UnlockWeapon("Fire Sword");
			GameManager.Instance.SetActiveWeapon("Fire Sword");
		}
	}

	void Start() {
		base.Start();

		// ClampForever holds the last charging frame. Once lets IsPlaying turn false when the
		// release ends, which drives the return to CHASE.
		myAnimation[animMagicCharging].wrapMode = WrapMode.ClampForever;
		myAnimation[animMagicChargedAttack].wrapMode = WrapMode.Once;

		// Start disables player control. It is enabled again only on a CHASE entry after the intro
		// one.
		chargeTimer = chargeTime;
		stateCurrent = State.ENTER;

		// Fade out the background music.
		levelManager.FadeMusicOut();

		// Disable player controllers
		levelManager.DisableControl();

	}

	/// <summary>
	/// Runs once per state change, when statePrevious differs from stateCurrent. It first tears
	/// down the charge and invincibility effects left by the previous state.
	/// </summary>
	void	InitState() {
		if ( magicChargeObject != null ) {
			Destroy( magicChargeObject );
			magicChargeObject = null;
		}

		if ( invincibleEffectObject != null ) {
			Destroy( invincibleEffectObject );
			invincibleEffectObject = null;
		}

		// Invincibility set on entering CHARGING carries into CHARGED. It lasts until Update
		// clears it when the release animation ends.
		if ( stateCurrent != State.CHARGED ) {
			healthController.invincible = false;
		}

		switch( stateCurrent ) {
			case State.CHASE:
				if ( introDialogDone == false ) {
					doNotDisable = false;
					introDialogDone = true;
					levelManager.PlayMinibossMusic( introMusic );
				} else {
					// Play the boss music
					levelManager.PlayBossMusic();
					
					// Enable player controllers
					levelManager.EnableControl();
				}
				break;
			case State.CHARGING:
				chargeTimer = chargeTime;
				StopVelocity();
				PlayAnim(animMagicCharging);

				magicChargeObject = Instantiate( prefabMagicCharge, magicTransform.position, myTransform.rotation ) as GameObject;
				if ( magicChargeObject != null ) {
					magicChargeObject.transform.parent = magicTransform;

					// Every particle system under the charge prefab is tinted with magicBaseColor.
					ParticleSystem[] psList = magicChargeObject.GetComponentsInChildren<ParticleSystem>();
					foreach( ParticleSystem ps in psList ) {
						ps.startColor = magicBaseColor;
					}
				}

				// Play the charging SFX.
				if ( sfxChargingAttack.Length > 0 ) {
					// The integer Random.Range excludes its upper bound, so the index stays valid.
					// The Length check avoids Range(0, 0).
					AudioSource.PlayClipAtPoint(sfxChargingAttack[Random.Range(0, sfxChargingAttack.Length)], myTransform.position);
				}

				healthController.invincible = true;
				invincibleEffectObject = Instantiate( prefabInvicibileEffect, myTransform.position, myTransform.rotation ) as GameObject;
				if ( invincibleEffectObject != null ) {
					invincibleEffectObject.transform.parent = myTransform;
				}
				break;
			case State.CHARGED:
				magicChargeLevel = 0.0f;
				magicChargedReleased = false;
				// The magic spawns once, after this delay, while the release animation keeps
				// playing.
				magicReleaseTimer = magicChargedReleaseDelay;

				myAnimation.Stop();
				PlayAnim(animMagicChargedAttack);
				break;
			case State.DEATH:
				ChangeState( State.DEAD, 1.0f );
				break;
			case State.DEAD:
				// mapSceneName holds "The Crypt" only during the BossDefeated call and is restored
				// afterwards.
				string currentScene = GameManager.Instance.mapSceneName;
			
				GameManager.Instance.mapSceneName = "The Crypt";
				GameManager.Instance.checkReturn = true;
				levelManager.BossDefeated();

				GameManager.Instance.mapSceneName = currentScene;
				break;
		}
	}

	// Update is called once per frame
	void Update () {
		if ( statePrevious != stateCurrent ) {
			InitState();
		}

		// The countdown runs only while chasing, and is reset to chargeTime on entering CHARGING.
		if ( chargeTimer > 0.0f && stateCurrent == State.CHASE ) {
			chargeTimer -= Time.deltaTime;
		}

		switch( stateCurrent ) {
			case State.CHASE:
				if ( chargeTimer <= 0.0f ) {
					ChangeState( State.CHARGING, 0.0f );
				}
				break;
			case State.CHARGING:
				// Clamping makes the equality test below reachable. For example, a rate of 0.5
				// fills the charge in two seconds.
				magicChargeLevel = Mathf.Min(1.0f, magicChargeLevel + Time.deltaTime * magicChargeRate);

				if ( magicChargeLevel == 1.0f ) {
					ChangeState( State.CHARGED, 0.0f );
				}
				break;
			case State.CHARGED:
				magicReleaseTimer -= Time.deltaTime;
				// magicChargedReleased keeps the magic from spawning again on later frames while
				// the timer stays negative.
				if ( magicReleaseTimer <= 0.0f && magicChargedReleased == false ) {
					magicChargedReleased = true;
					Instantiate( prefabMagic, myTransform.position, myTransform.rotation );
				}

				// Leaves CHARGED only when the release animation has finished, regardless of the
				// release timer.
				if ( myAnimation.IsPlaying(animMagicChargedAttack) == false ) {
					healthController.invincible = false;
					if ( invincibleEffectObject != null ) {
						Destroy( invincibleEffectObject );
						invincibleEffectObject = null;
					}

					ChangeState( State.CHASE, 0.0f );
				}
				break;
			case State.DEATH:
				stateUpdateHandled = true;
				break;
			case State.DEAD:
				stateUpdateHandled = true;
				break;
		}

		base.Update();
	}

	public void DialogEnd() {
		PlayerCamera.Instance.LookNext();
	}
}
