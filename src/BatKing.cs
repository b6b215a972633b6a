using UnityEngine;

public class BatKing : EnemyBase
{
  public string animSpecial = "fire_breath_radial";
  public AudioClip introMusic;

  public Vector3 cameraOffsetFollow;
  public Vector3 cameraOffsetLook;
  private Vector3 saveOffsetFollow;
  private Vector3 saveOffsetLook;

  public string animStunnedStart;
  public string animStunnedIdle;
  public string animStunnedGethit;
  public string animStunnedEnd;

  private float specialTimer;
  public float specialTime = 5.0f;

  private float specialAttackTimer;
  public float specialAttackDelay = 3.0f;

  public GameObject specialAttackPrefab;
  private GameObject specialAttackObj;

  public GameObject prefabInvicibileEffect;
  private GameObject invincibleEffectObject;

  public GameObject bubblesNormal;
  public GameObject bubblesNightmare;

  private bool introDialogDone;

  public float stunDamage;
  public float stunDamageRequired = 100.0f;

  private float restoreHealthValue;

  private bool stunned;
  public float stunTime;
  private float stunTimer;

  void OnDestroy()
  {
    if(PlayerCamera.Instance != null)
    {
      // The camera offsets saved in Start go back here, so the boss's framing is undone when it is
      // destroyed.
      PlayerCamera.Instance.offsetFollow = saveOffsetFollow;
      PlayerCamera.Instance.offsetLook = saveOffsetLook;
    }
  }

  void Awake ()
  {
    base.Awake();
    Show (false);
  }
  
  void Start ()
  {
    base.Start();

    // Nightmare check.
    bubblesNormal.SetActive(!gameManager.nightmareModeActive);
    bubblesNightmare.SetActive(gameManager.nightmareModeActive);

    // Setup camera.
    saveOffsetFollow = PlayerCamera.Instance.offsetFollow;
    saveOffsetLook = PlayerCamera.Instance.offsetLook;

    PlayerCamera.Instance.offsetFollow = cameraOffsetFollow;
    PlayerCamera.Instance.offsetLook = cameraOffsetLook;

    // Fix.
    myAnimation[animSpecial].wrapMode = WrapMode.Once;
    myAnimation[animStunnedStart].wrapMode = WrapMode.Once;
    myAnimation[animStunnedIdle].wrapMode = WrapMode.Loop;
    myAnimation[animStunnedGethit].wrapMode = WrapMode.Once;
    myAnimation[animStunnedEnd].wrapMode = WrapMode.Once;

    // Special.
    specialTimer = specialTime;
    // This is the health value that non-stunned hits fall back to. It is only raised or lowered
    // during a stun.
    restoreHealthValue = healthController.health;

    // Starts with the entrance.
    stateCurrent = State.ENTER;

    // Fade music out.
    levelManager.FadeMusicOut();
  }

  void InitState()
  {
    // Remove old attack.
    if(invincibleEffectObject != null) Destroy(invincibleEffectObject);
    if(specialAttackObj != null) Destroy(specialAttackObj);

    switch(stateCurrent)
    {
      case State.ENTER:
        // Replay.
        PlayAnim(animEnter);

        // Change the music.
        levelManager.PlayMinibossMusic(introMusic);
      break;

      case State.DIALOG:        
        PlayAnim(animIdle);
      break;

      case State.CHASE:
        // Force the door to be enabled if we havent fought him before.
        if(!introDialogDone)
        {
          // This runs once, on the first entry into CHASE. Later returns to CHASE from specials or
          // stuns leave doNotDisable unchanged.
          doNotDisable = false;
          introDialogDone = true;
        }
      break;

      case State.SPECIAL:
        // Reset.
        specialAttackTimer = specialAttackDelay;

        // Anim.
        PlayAnim(animSpecial);

        // Invincible.
        healthController.invincible = true;

        if(prefabInvicibileEffect != null)
          invincibleEffectObject = Instantiate(prefabInvicibileEffect, myTransform.position, myTransform.rotation) as GameObject;

        if(invincibleEffectObject != null)
          invincibleEffectObject.transform.parent = myTransform;
      break;

      case State.STUNNED_START:
        // Freeze.
        moveController.stationary = true;

        // Play the anim.
        PlayAnim(animStunnedStart);
      break;

      case State.STUNNED_IDLE:
        // No invincible.
        healthController.invincible = false;
        PlayAnim(animStunnedIdle);
      break;

      case State.STUNNED_GETHIT:
        PlayAnim(animStunnedGethit);
      break;

      case State.STUNNED_END:
        PlayAnim(animStunnedEnd);
      break;

      case State.DEATH:
        // Not work if freezed.
        moveController.stationary = false;
      break;

      case State.DEAD:
        // Not work if freezed.
        moveController.stationary = false;
      break;
    }
  }

  void Update ()
  {
    // Init state if state changed.
    if(statePrevious != stateCurrent) InitState();

    // Stun.
    if(!dead && stunned)
    {
      // The stun timer is only checked while stunned. The special timer is paused during a stun,
      // so a special attack cannot start mid-stun.
      if(stunTimer > 0)
      {
        // Countdown.
        stunTimer -= Time.deltaTime;
      }
      else
      {
        // Invincible until the stun ends.
        healthController.invincible = true;

        // Force change the state.
        ChangeState(State.STUNNED_END);
      }
    }
    else
    {
      // Countdown.
      if(specialTimer > 0) specialTimer -= Time.deltaTime;
    }

    // The states.
    switch(stateCurrent)
    {
      case State.ENTER:
        // Entrance control waits for the enter clip. With stateUpdateHandled set, the base
        // behaviours stay skipped until DIALOG.
        if(!myAnimation.IsPlaying(currentAnim))
        {
          ChangeState(State.DIALOG);
        }

        // Update handled, cancel the behaviors.
        stateUpdateHandled = true;
      break;

      case State.DIALOG:
        // Get out of here when dialogs ends.
        if(!levelManager.disableEnemies)
        {
          // Turn off invinicble mode.
          healthController.invincible = false;

          // Strong.
          chaseRange = 30;

          // Lets start.
          ChangeState(State.CHASE);
        }
      break;

      case State.CHASE:
        // Start the special stuff.
        if(specialTimer <= 0) ChangeState(State.SPECIAL);
      break;

      case State.SPECIAL:        
        // Countdown before the attack launch.
        if(specialAttackTimer > 0)
        {
          // Countdown.
          specialAttackTimer -= Time.deltaTime;

          // Attack.
          if(specialAttackTimer <= 0 && specialAttackPrefab != null)
          {
            // Spawn.
            specialAttackObj = Instantiate(specialAttackPrefab, shootEffectTransform.position, shootEffectTransform.rotation) as GameObject;
            // It is parented to the shoot point so the breath follows the head while the boss
            // turns.
            specialAttackObj.transform.parent = shootEffectTransform;

            // Find the hitbox.
            EnemyHitbox hitbox = specialAttackObj.GetComponentInChildren<EnemyHitbox>();

            // Set base.
            if(hitbox != null) hitbox.enemyBase = this;
          }
        }

        // Anim end.
        if(!myAnimation.IsPlaying(animSpecial))
        {
          // Turn off invinicble mode.
          healthController.invincible = false;

          // Remove effect.
          if(invincibleEffectObject != null) Destroy(invincibleEffectObject);

          // Remove old attack.
          if(specialAttackObj != null) Destroy(specialAttackObj);

          // Reset timer.
          specialTimer = specialTime;

          // Return to chase.
          ChangeState(State.CHASE);
        }

        // No moving.
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.velocity = Vector3.zero;

        // Always face the target.
        FaceTarget(10.0f);
      break;

      case State.GETHIT:
        // Update handled, cancel the behaviors.
        stateUpdateHandled = true;

        // Anim ends.
        if(!myAnimation.IsPlaying(currentAnim))
        {
          // Stay invincible until stunned idle.
          healthController.invincible = true;
          // The GETHIT animation finishes before the freeze begins. Invincibility lasts until
          // STUNNED_IDLE turns it off.
          ChangeState(State.STUNNED_START);
        }
      break;

      case State.STUNNED_START:
        if(!myAnimation.IsPlaying(currentAnim))
        {
          ChangeState(State.STUNNED_IDLE);
        }
      break;

      // Moving on from here happens only in OnGotHit or through the stun timeout in the block
      // above.
      case State.STUNNED_IDLE:
        // GetHit handle this.
      break;

      case State.STUNNED_GETHIT:
        if(!myAnimation.IsPlaying(currentAnim))
        {
          ChangeState(State.STUNNED_IDLE);
        }
      break;

      case State.STUNNED_END:
        if(!myAnimation.IsPlaying(currentAnim))
        {
          // Not work if freezed.
          stunned = false;
          moveController.stationary = false;
          healthController.invincible = false;
          ChangeState(State.CHASE);
        }
      break;
    }    

    // Do the rest.
    base.Update();
  }

  void OnGotHit(RayAndHit rayAndHit)
  {
    if(!dead)
    {
      if(!stunned)
      {
        // Apply bonus damage.
        stunDamage += rayAndHit.damage;

        // Restore health.
        if(restoreHealthValue > 0) healthController.health = restoreHealthValue - 1;

        // Wait for the counter to reach the value.
        if(stunDamage >= stunDamageRequired)
        {
          // Bang.
          stunned = true;
          stunTimer = stunTime;

          // Reset.
          stunDamage = 0;

          // He can't be damaged.
          healthController.invincible = true;

          // Change anim.
          ChangeState(State.GETHIT);
        }
      }
      else
      {
        // Damage taken while stunned is kept as the new baseline, so later restores start from the
        // reduced health.
        restoreHealthValue = healthController.health;
        ChangeState(State.STUNNED_GETHIT);
      }

      // Health bar.
      levelManager.ShowEnemyHealth(enemyName, healthController.health / healthController.maxHealth);
    }
  }
}
