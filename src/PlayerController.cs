/*
 * Drives the player character as a timed state machine covering spawn, entry, active play, charged
 * attack, hit, death and hidden. ChangeState only queues a target state and a delay; Update counts
 * the delay down, swaps the state in, runs InitState once on each change, and then runs the
 * per-state logic. In the active state, Update reads melee and magic input through
 * CheckMeleeMagic, blends the idle, walk and fall clips from the physics velocity, and times magic
 * casts that CastMagic fires. Pickup, hit and enemy handlers change shared counters on the game
 * and level managers. On death the player either respawns at the nearest activated checkpoint or
 * ends the run with a tally.
 */
using UnityEngine;
using System.Collections.Generic;


public class PlayerController : MonoBehaviour 
{
    /// <summary>
    /// NONE is the default enum value, so the current and previous states start as NONE until Start
    /// queues the first real state.
    /// </summary>
    public enum State
    {
        NONE,
        ENTER_START,
        ENTER,
        ACTIVE,
        CHARGED,
        GETHIT,
        DEATH,
        HIDDEN
    }

    /// <summary>
    /// Cached singleton that the Instance getter fills lazily.
    /// </summary>
    private static PlayerController _instance;

    private State stateCurrent;
    private State statePrevious;
    /// <summary>
    /// Queued target state; it becomes current once timerChangeState reaches zero in Update.
    /// </summary>
    public State stateNext = State.ACTIVE;

    public static PlayerController Instance 
    {
        // Finds the scene's controller on first access and caches it, so later reads skip the
        // scene search.
        get 
        {
            if (_instance == null)
                _instance = (PlayerController)FindObjectOfType(typeof(PlayerController));

            return _instance;
        }
    }

    public Transform upperBodyBone;
    public Transform lowerBodyBone;
    public Transform wingsParent;
    public Transform weaponParent;
    GameObject weaponObject;
    /// <summary>
    /// Live charge-up effect; it exists only while the charge level is at least 0.5 and is
    /// destroyed when the charge drops or the player dies.
    /// </summary>
    GameObject magicChargeObject;

    [HideInInspector]
    public Animation myAnimation;
    public string animIdle;
    public string animWalk;
    public string animEnter;
    public string animDeath;
    public string animFall;
    public string[] animGethits;
    public string[] animMeleeAttacks;
    public string animMagicAttackStart;
    public string animMagicAttackIdle;
    public string animMagicAttackShot;
    public string animMagicAttackDone;
    public string animMagicCharging;
    public string animMagicChargedAttack;

    public AudioClip sfxSpawn;
    public AudioClip sfxRespawn;
    public AudioClip sfxChargeStart;
    public AudioClip sfxChargeLoop;
    /// <summary>
    /// Handle to the looping charge sound, kept so it can be stopped when the charge effect is
    /// removed.
    /// </summary>
    AudioSource sfxChargeLoopPtr;
    public AudioClip[] sfxMeleeAttack;
    public AudioClip[] sfxStepDirt;
    public AudioClip[] sfxDeath;
    public AudioClip[] voAttack;
    /// <summary>
    /// Chance per trigger out of Random.Range(0, 100); rolls 0 through 5 pass a value of 5, so six
    /// of the hundred possible rolls play the line.
    /// </summary>
    public float voAttackPercent = 5;
    public AudioClip[] voEnemyHit;
    public float voEnemyHitPercent = 5;
    public AudioClip[] voEnemyKilled;
    public float voEnemyKilledPercent = 25;
    public AudioClip[] voRandom;
    public float voRandomIntervalMin = 15;
    public float voRandomIntervalMax = 30;
    /// <summary>
    /// Seconds left until the next random voice line; melee, hit and kill lines also reset it.
    /// </summary>
    float timerVoRandom;
    /// <summary>
    /// Handle to the last voice clip, used so a new voice line never starts over one that is still
    /// playing.
    /// </summary>
    AudioSource voPtr;

    public GameObject magicFlash;
    public Transform magicTransform;
    public GameObject magicPortal;
    public GameObject shieldPrefab;
    GameObject shieldObj;
    GameObject chargedMagicObj;

    AnimationState animStateIdle;
    AnimationState animStateWalk;
    AnimationState animStateFall;

    [HideInInspector]
    public bool inMeleeAttack;

    [HideInInspector]
    public bool inMagicAttack;

    bool meleePressed;
    bool magicPressed;
    bool magicCasting;
    public float magicChargeRate;
    /// <summary>
    /// Charge fraction from 0 to 1; 0.5 shows the charging effect and 1 enables the charged attack
    /// on release.
    /// </summary>
    float magicChargeLevel;
    public float magicChargedReleaseDelay;
    /// <summary>
    /// Ensures the charged projectile spawns only once per CHARGED state.
    /// </summary>
    bool magicChargedReleased;

    public float inMagicIdleTime = 2.0f;
    float inMagicIdleTimer;

    public float deathTime = 2.0f;
    float deathTimer;

    /// <summary>
    /// Name of the clip whose playback ends melee, cast, hit, entry and death phases in Update.
    /// </summary>
    string animPlayingCurrent;

    /// <summary>
    /// Delay before stateNext becomes current; zero means the swap happens on the next Update.
    /// </summary>
    float timerChangeState;
    float footstepTimer;
    float magicTimer;
    float magicReleaseTimer;

    Transform myTransform;
    PhysicsController physController;
	Renderer[] renderers;
    Renderer[] renderersSword;
    GameManager gameManager;
    LevelManager levelManager;
    AudioManager audioManager;
    HealthController healthController;
    CharacterController characterController;
    MeleeWeaponTrail meleeWeaponTrail;

    public List<GameObject> checkpoints;

    /// <summary>
    /// Seconds until the next sample of lastValidPos; resampled once per second.
    /// </summary>
    float lastValidTimer;
    /// <summary>
    /// Caches components and configures the Animation layers: layer 1 holds the looping locomotion
    /// clips blended by weight, and layer 3 holds one-shot actions that override it.
    /// </summary>
    void Awake()
    {
        myTransform = transform;

        if (myAnimation == null)
            myAnimation = GetComponentInChildren<Animation>();

        physController = GetComponent<PhysicsController>();
        healthController = GetComponent<HealthController>();
        characterController = GetComponent<CharacterController>();
        renderers = GetComponentsInChildren<Renderer>();

        // Replaces any list set in the Inspector, so only checkpoints activated at runtime are
        // used for respawn.
        checkpoints = new List<GameObject>();

        animStateIdle = myAnimation[animIdle];
        animStateWalk = myAnimation[animWalk];
        animStateFall = myAnimation[animFall];

        myAnimation.Stop();

        myAnimation[animIdle].layer = 1;
        myAnimation[animIdle].wrapMode = WrapMode.Loop;
        myAnimation[animIdle].enabled = true;

        myAnimation[animWalk].layer = 1;
        myAnimation[animWalk].wrapMode = WrapMode.Loop;
        myAnimation[animWalk].enabled = true;

        myAnimation[animFall].layer = 1;
        myAnimation[animFall].wrapMode = WrapMode.Loop;
        myAnimation[animFall].enabled = true;
        // Keeps the idle, walk and fall clips time-aligned so that changing their weights does not
        // make the feet jump.
        myAnimation.SyncLayer(1);

        myAnimation[animEnter].layer = 3;
        myAnimation[animEnter].wrapMode = WrapMode.Once;

        myAnimation[animDeath].layer = 3;
        myAnimation[animDeath].wrapMode = WrapMode.Once;

        foreach (string anim in animGethits)
        {
            myAnimation[anim].layer = 3;
            myAnimation[anim].wrapMode = WrapMode.Once;
        }

        // Melee clips are masked to the upper body bone, so the legs keep playing the layer 1 walk
        // or idle clips underneath.
        foreach (string atk in animMeleeAttacks)
        {
            myAnimation[atk].layer = 3;
            myAnimation[atk].wrapMode = WrapMode.Once;
            myAnimation[atk].AddMixingTransform(upperBodyBone);
        }

        myAnimation[animMagicAttackStart].layer = 3;
        myAnimation[animMagicAttackStart].wrapMode = WrapMode.Once;
        myAnimation[animMagicAttackStart].AddMixingTransform(upperBodyBone);

        myAnimation[animMagicAttackIdle].layer = 3;
        myAnimation[animMagicAttackIdle].wrapMode = WrapMode.Loop;
        myAnimation[animMagicAttackIdle].AddMixingTransform(upperBodyBone);

        myAnimation[animMagicAttackShot].layer = 3;
        myAnimation[animMagicAttackShot].wrapMode = WrapMode.Once;
        myAnimation[animMagicAttackShot].AddMixingTransform(upperBodyBone);

        myAnimation[animMagicAttackDone].layer = 3;
        myAnimation[animMagicAttackDone].wrapMode = WrapMode.Once;
        myAnimation[animMagicAttackDone].AddMixingTransform(upperBodyBone);

        myAnimation[animMagicCharging].layer = 3;
        myAnimation[animMagicCharging].wrapMode = WrapMode.PingPong;
        myAnimation[animMagicCharging].AddMixingTransform(upperBodyBone);

        // The charged attack has no mixing transform, so it drives the whole body; SetActiveState
        // also turns off locomotion while it plays.
        myAnimation[animMagicChargedAttack].layer = 3;
        myAnimation[animMagicChargedAttack].wrapMode= WrapMode.Once;
    }

    /// <summary>
    /// Managers are fetched here instead of in Awake because they are read through their own
    /// Instance accessors once the scene has woken.
    /// </summary>
    void Start()
    {
        gameManager = GameManager.Instance;
        levelManager = LevelManager.Instance;
        audioManager = AudioManager.Instance;

        // Seeds the respawn path origin before the first once-per-second NavMesh sample.
        lastValidPos = myTransform.position;

        wingsParent.gameObject.SetActive(false);

        timerVoRandom = Random.Range(voRandomIntervalMin, voRandomIntervalMax);

        // Queues the Inspector-chosen starting state after 0.25 seconds; it stays NONE until then.
        ChangeState(stateNext,0.25f);
    }

    /// <summary>
    /// Rebuilds the held weapon from the game manager's active weapon: loads its magic, charge and
    /// projectile prefabs by name, then swaps in a new weapon object under weaponParent.
    /// </summary>
    public void ActiveWeaponSet()
    {
        if (weaponObject != null)
            Destroy(weaponObject);

        _prefabMagic = Resources.Load(GameManager.Instance.activeWeapon._prefabMagicName) as GameObject;
        _prefabMagicCharge = Resources.Load(GameManager.Instance.activeWeapon._prefabMagicChargeName) as GameObject;
        _prefabProjectile = Resources.Load(GameManager.Instance.activeWeapon._prefabProjectileName) as GameObject;

        weaponObject = (GameObject)Instantiate(Resources.Load(GameManager.Instance.activeWeapon._prefabName), weaponParent.position, weaponParent.rotation);
        weaponObject.transform.parent = weaponParent;
        // The trail and sword renderers are cached so melee can toggle the trail and
        // EnableRenderers can hide the weapon along with the body.
        meleeWeaponTrail = weaponObject.GetComponentInChildren<MeleeWeaponTrail>();
        renderersSword = weaponObject.GetComponentsInChildren<Renderer>();
	}

	/// <summary>
	/// Hides or shows the body and the weapon; it expects ActiveWeaponSet to have run so that
	/// renderersSword is filled.
	/// </summary>
	void EnableRenderers(bool state)
	{
		foreach(Renderer r in renderers)
			r.enabled = state;

        foreach (Renderer r in renderersSword)
            r.enabled = state;
    }

    /// <summary>
    /// Takes effect only after Update's countdown reaches zero, so a call with time 0 made inside
    /// Update switches state on the next frame.
    /// </summary>
    void ChangeState(State state, float time)
    {
        stateNext = state;
        timerChangeState = time;
    }

    /// <summary>
    /// Turns movement and locomotion clips on or off together, and makes the player invincible
    /// while inactive so that entry, hit and death animations cannot be interrupted by more damage.
    /// </summary>
    void SetActiveState(bool state)
    {
        physController.enabled = state;
        myAnimation[animIdle].enabled = state;
        myAnimation[animWalk].enabled = state;
        myAnimation[animFall].enabled = state;

        healthController.invincible = !state;
    }

    /// <summary>
    /// Both play helpers clear every attack flag, so callers that need a flag set must set it after
    /// calling them.
    /// </summary>
    void PlayAnim(string animName)
    {
        inMagicIdleTimer = 0;
        inMeleeAttack = false;
        inMagicAttack = false;
        magicCasting = false;
        animPlayingCurrent = animName;
        myAnimation.Play(animName);
    }

    void CrossFadeAnim(string animName, float time)
    {
        inMagicIdleTimer = 0;
        inMeleeAttack = false;
        inMagicAttack = false;
        magicCasting = false;
        animPlayingCurrent = animName;
        myAnimation.CrossFade(animName, time);
    }

    /// <summary>
    /// Runs once on the frame stateCurrent changes, setting up the state entered; the ongoing
    /// per-frame logic lives in Update's switch.
    /// </summary>
    void InitState()
    {
        switch (stateCurrent)
        {
            case State.HIDDEN:
                levelManager.disableInput = true;
                UIManager.instance.blockInput = true;
                EnableRenderers(false);
                SetActiveState(false);
                break;
            // Starts the portal entry: the body is hidden and input is blocked for 2 seconds while
            // the wings and portal show, then ENTER plays the entry clip.
            case State.ENTER_START:
                levelManager.portalActive = true;
                levelManager.disableInput = true;
                UIManager.instance.blockInput = true;
                EnableRenderers(false);
                SetActiveState(false);
                ChangeState(State.ENTER, 2.0f);
                wingsParent.gameObject.SetActive(true);
                Instantiate(magicPortal, myTransform.position, myTransform.rotation);
                // Coming from HIDDEN means a first spawn; any other previous state, such as DEATH,
                // counts as a respawn.
                if (statePrevious == State.HIDDEN)
                {
                    audioManager.PlaySnd(sfxSpawn);
                }
                else
                {
                    audioManager.PlaySnd(sfxRespawn);
                }
                break;
            case State.ENTER:
                EnableRenderers(true);
                PlayAnim(animEnter);
                break;
            case State.ACTIVE:
                EnableRenderers(true);
                SetActiveState(true);
                break;
            // Resets the charge bookkeeping and arms magicReleaseTimer so the charged projectile
            // spawns magicChargedReleaseDelay seconds into the clip.
            case State.CHARGED:
                magicTimer = 0;
                magicChargeLevel = 0;
                magicChargedReleased = false;
                magicReleaseTimer = magicChargedReleaseDelay;
                SetActiveState(false);
                // Stops every clip, including locomotion and any cast, before the full-body
                // charged attack plays.
                myAnimation.Stop();
                PlayAnim(animMagicChargedAttack);
                break;
            // Clearing magicTimer cancels a pending cast, so a hit during the cast wind-up fires
            // no projectile.
            case State.GETHIT:
                magicTimer = 0;
                SetActiveState(false);
                PlayAnim(animGethits[Random.Range(0, animGethits.Length)]);
                break;
            // Tears down the shield, charge effect and charge sound before the death clip, since
            // CheckMeleeMagic no longer runs to clean them up.
            case State.DEATH:
                if (shieldObj != null)
                {
                    Destroy(shieldObj);
                    shieldObj = null;
                }
                if (magicChargeObject != null)
                {
                    Destroy(magicChargeObject);
                    magicChargeObject = null;
                }
                if (sfxChargeLoopPtr != null && sfxChargeLoopPtr.isPlaying)
                {
                    sfxChargeLoopPtr.Stop();
                    sfxChargeLoopPtr = null;
                }

                magicTimer = 0;
                magicChargeLevel = 0;
                deathTimer = deathTime;
                SetActiveState(false);
                PlayAnim(animDeath);

                if (sfxDeath.Length > 0)
                    audioManager.PlaySnd(sfxDeath[Random.Range(0, sfxDeath.Length)]);

                levelManager.RestartMusic();
                levelManager.disableInput = true;
                UIManager.instance.blockInput = true;
                gameManager.PlayerDied();
                break;
        }
    }

    /// <summary>
    /// Order matters each frame: the state swap and InitState run before the timers and before the
    /// per-state switch, and statePrevious is recorded last.
    /// </summary>
    void Update()
    {
        // Returning early freezes every timer, including the state delay, while the level is
        // paused.
        if (levelManager.paused)
            return;

        timerChangeState = Mathf.Max(0, timerChangeState - Time.deltaTime);
        if (timerChangeState == 0.0f)
            stateCurrent = stateNext;

        if (voRandom.Length > 0)
        {
            timerVoRandom -= Time.deltaTime;
            if (timerVoRandom <= 0)
            {
                timerVoRandom = Random.Range(voRandomIntervalMin, voRandomIntervalMax);
                if (voPtr == null || !voPtr.isPlaying)
                {
                    if (voRandom.Length > 0)
                    {
                        voPtr = audioManager.PlaySnd(voRandom[Random.Range(0, voRandom.Length)], 1);
                    }
                }
            }
        }

        if (statePrevious != stateCurrent)
            InitState();

        if (inMeleeAttack && !myAnimation.IsPlaying(animPlayingCurrent))
        {
            inMeleeAttack = false;
        }

        // Ends the cast once the clip is within 0.1 seconds of its end or has stopped, then holds
        // the magic idle pose for inMagicIdleTime so a quick follow-up cast can skip the wind-up.
        if (magicCasting)
        {
            if (myAnimation[animPlayingCurrent].time >= myAnimation[animPlayingCurrent].length - 0.1f || !myAnimation.IsPlaying(animPlayingCurrent))
            {
                magicCasting = false;
                // Flags are set after PlayAnim because PlayAnim clears them.
                PlayAnim(animMagicAttackIdle);
                inMagicIdleTimer = inMagicIdleTime;
                inMagicAttack = true;
            }
        }

        if (inMagicIdleTimer > 0)
        {
            inMagicIdleTimer -= Time.deltaTime;
            if(inMagicIdleTimer <= 0)
            {
                CrossFadeAnim(animMagicAttackDone, 0.1f);
                inMagicAttack = false;
                magicCasting = false;
            }
        }

        // Counts down the wind-up queued by OnMagicAttack; the projectile spawns on the frame it
        // crosses zero.
        if (magicTimer > 0)
        {
            magicTimer -= Time.deltaTime;
            if (magicTimer <= 0)
                CastMagic();
        }

        if (!inMeleeAttack)
        {
            if(meleeWeaponTrail != null)
                meleeWeaponTrail.Emit = false;
        }

        // Once a second, stores the nearest NavMesh edge point, all areas included, as the start
        // point for respawn path searches.
        if (lastValidTimer > 0)
        {
            lastValidTimer -= Time.deltaTime;
        }
        else
        {
            lastValidTimer = 1.0f;

            NavMeshHit hit;
            if (NavMesh.FindClosestEdge(myTransform.position, out hit, -1))
            {
                lastValidPos = hit.position;
            }
        }

        switch (stateCurrent)
        {
            case State.HIDDEN:
                // Stays hidden while the level's camera navigation is active, and starts the
                // portal entry once it is missing, disabled or inactive.
                if ((levelManager.cameraPosNav == null || !levelManager.cameraPosNav.enabled || !levelManager.cameraPosNav.gameObject.activeInHierarchy) )
                    ChangeState(State.ENTER_START, 0);
                break;
            case State.ENTER:
                // Entry ends when its clip finishes; input, movement and vulnerability come back
                // and the wings are hidden.
                if (!myAnimation.IsPlaying(animPlayingCurrent))
                {
                    levelManager.disableInput = false;
                    UIManager.instance.blockInput = false;
                    wingsParent.gameObject.SetActive(false);
                    SetActiveState(true);
                    ChangeState(State.ACTIVE, 0);
                }
                break;
            case State.ACTIVE:
                CheckMeleeMagic();

                // Projects the horizontal velocity onto the facing axes; the sideways magnitude is
                // folded into the forward one, so strafing plays the walk clip as well.
                Vector3 charVelocity = new Vector3(physController.myVelocity.x, 0, physController.myVelocity.z);

                float forward = Vector3.Dot(myTransform.forward, charVelocity);
                float right = Vector3.Dot(myTransform.right, charVelocity);

                float forwardSign = Mathf.Sign(forward);
                forward = Mathf.Abs(forward);
                right = Mathf.Abs(right);
                forward += right;
                right = 0;

                float walkSpeed = physController.walkSpeed;
                // Used only to gate footsteps, e.g. a forward part of 4 plus a sideways part of 3
                // with walkSpeed 5 clamps to 5.
                float overallVelocity = Mathf.Clamp(forward + right, 0f, walkSpeed);

                if (characterController.isGrounded)
                {
                    animStateFall.weight = 0;
                    ccSpeed = 0;
                    // Clamping to 1 before scaling makes the walk blend follow the physics current
                    // speed, e.g. currentSpeed 2.5 and walkSpeed 5 give walk weight 0.5, idle
                    // weight 0.5 and half-speed playback.
                    forward = Mathf.Clamp01(forward);
                    forward *= physController.currentSpeed;

                    float val = Mathf.Clamp01(forward / walkSpeed);
                    float speed = forward / walkSpeed;

                    animStateWalk.weight = val;
                    // A negative forward sign plays the walk clip backwards when moving away from
                    // the facing direction.
                    animStateWalk.speed = speed * forwardSign;
                    animStateIdle.weight = Mathf.Clamp01(1 - val);

                    // A footstep plays every 0.3 seconds of movement above 0.5, and the timer
                    // restarts when movement slows so the next step waits a full interval.
                    if (overallVelocity > 0.5f)
                    {
                        footstepTimer += Time.deltaTime;

                        if (footstepTimer >= 0.3f)
                        {
                            audioManager.PlaySnd(sfxStepDirt[Random.Range(0, sfxStepDirt.Length)]);
                            footstepTimer = 0;
                        }
                    }
                    else
                    {
                        footstepTimer = 0;
                    }
                }
                else
                {
                    animStateWalk.weight = 0;
                    animStateIdle.weight = 0;
                    animStateFall.weight = 1;

                    // Airborne fall gathers 9 units per second squared of downward speed; only
                    // ccVel.y is written, so the fall is straight down, and landing resets ccSpeed
                    // so each fall starts from rest.
                    ccSpeed -= 9.0f * Time.deltaTime;
                    ccVel.y = ccSpeed;
                    characterController.Move(ccVel * Time.deltaTime);
                }

                break;
            case State.CHARGED:
                magicReleaseTimer -= Time.deltaTime;

                // The charged projectile costs magicChargedUsageRate once it actually spawns,
                // floored at zero.
                if (magicReleaseTimer <= 0 && !magicChargedReleased && _prefabMagic != null)
                {
                    magicChargedReleased = true;
                    chargedMagicObj = Instantiate(_prefabMagic, myTransform.position, myTransform.rotation) as GameObject;
                    if (chargedMagicObj != null)
                    {
                        gameManager.magic = Mathf.Max(0, gameManager.magic - gameManager.activeWeapon.magicChargedUsageRate);
                    }
                }

                if (!myAnimation.IsPlaying(animPlayingCurrent))
                    ChangeState(State.ACTIVE, 0);
                break;
            case State.GETHIT:
                if (!myAnimation.IsPlaying(animPlayingCurrent))
                    ChangeState(State.ACTIVE, 0);
                break;
            case State.DEATH:
                // The death sequence waits for the clip to finish and then for deathTime more
                // seconds before deciding between respawn and game over.
                if (!myAnimation.IsPlaying(animPlayingCurrent))
                {
                    if (deathTimer > 0)
                    {
                        deathTimer -= Time.deltaTime;
                    }
                    else
                    {
                        // With a flying level manager present, death always goes straight to the
                        // tally with no respawn.
                        if (FlyingLevelManager.Instance != null)
                        {
                            levelManager.DoTally();
                            ChangeState(State.NONE, 0);
                        }
                        else if (gameManager.lives > 1)
                        {
                            if (chargedMagicObj != null)
                            {
                                Destroy(chargedMagicObj);
                            }
                            gameManager.lives--;
                            MoveToClosestCheckpoint();
                            levelManager.ResetObjects();
                            levelManager.ResetPlayer();
                            // Re-enters through ENTER_START, which blocks input again, so enabling
                            // input here does not let the player act during the portal sequence.
                            ChangeState(State.ENTER_START, 0);
                            levelManager.disableInput = false;
                            UIManager.instance.blockInput = false;
                        }
                        else
                        {
                            gameManager.lives = 0;
                            levelManager.DoTally();
                            ChangeState(State.NONE, 0);
                        }
                    }
                }
                break;
        }

        // Publishes the charge level to the level's charge display once a frame, after all state
        // logic has run.
        levelManager.chargeMagic.Value = magicChargeLevel;

        // Recording the state last makes InitState fire exactly once per change on the next frame.
        statePrevious = stateCurrent;
    }

    /// <summary>
    /// Reads the held melee and magic inputs each active frame: melee repeats while held, magic
    /// fires once per press and charges while held.
    /// </summary>
    void CheckMeleeMagic()
    {
        // While the button is held, the attack that just ended clears meleePressed here, and the
        // next frame starts a new attack, so holding repeats attacks with a one-frame gap.
        if(meleePressed && !inMeleeAttack)
        {
            meleePressed = false;
        }
        else if (levelManager.inputMelee)
        {
            if (!meleePressed || !inMeleeAttack)
            {
                meleePressed = true;
                OnMeleeAttack();
            }
        }
        else
        {
            meleePressed = false;
        }

        if (levelManager.inputMagic)
        {
            // Charging grows only when enough magic remains for a charged attack and no earlier
            // charged projectile still exists, e.g. magicChargeRate 1 reaches 0.5 after half a
            // second and full after one.
            if (gameManager.magic >= gameManager.activeWeapon.magicChargedUsageRate && chargedMagicObj == null)
            {
                magicChargeLevel += Time.deltaTime * magicChargeRate;
                magicChargeLevel = Mathf.Min(1, magicChargeLevel);
            }
     
            if (magicChargeLevel >= 0.5f)
            {
                // Called every frame above half charge, which keeps the charging clip playing and
                // clears the attack flags so the normal cast cycle stops.
                CrossFadeAnim(animMagicCharging, 0.1f);
                if (magicChargeObject == null)
                {
                    magicChargeObject = Instantiate(_prefabMagicCharge, magicTransform.position, myTransform.rotation) as GameObject;
                    if (magicChargeObject != null)
                    {
                        magicChargeObject.transform.parent = magicTransform;
                        ParticleSystem[] particleSystems = magicChargeObject.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem ps in particleSystems)
                        {
                            ps.startColor = gameManager.activeWeapon.magicBaseColor;
                        }
                        audioManager.PlaySnd(sfxChargeStart);
                        sfxChargeLoopPtr = audioManager.PlaySnd(sfxChargeLoop, true);
                    }
                }
            }

            // A tap fires one normal cast per press when magic covers magicUsageRate; magicPressed
            // blocks repeats until release.
            if (!magicPressed && gameManager.magic >= gameManager.activeWeapon.magicUsageRate)
            {
                magicPressed = true;
                OnMagicAttack();
            }
        }
        else
        {
            magicPressed = false;
            // Releasing at full charge queues the charged attack unless input is disabled; a
            // partial charge of at least 0.5 falls back to the magic idle pose.
            if (magicChargeLevel == 1 && !levelManager.disableInput)
            {
                ChangeState(State.CHARGED, 0);
            }
            else if (magicChargeLevel >= 0.5f)
            {
                myAnimation.Stop(animMagicCharging);
                magicCasting = false;
                CrossFadeAnim(animMagicAttackIdle, 0.1f);
                inMagicIdleTimer = inMagicIdleTime;
                inMagicAttack = true;
            }

            magicChargeLevel = 0.0f;
        }

        // Below half charge, which includes right after a release since the level was just reset,
        // the charge effect and its loop sound are removed.
        if (magicChargeLevel < 0.5f)
        {
            if (magicChargeObject != null)
            {
                Destroy(magicChargeObject);
                magicChargeObject = null;

                if (sfxChargeLoopPtr != null && sfxChargeLoopPtr.isPlaying)
                {
                    sfxChargeLoopPtr.Stop();
                    sfxChargeLoopPtr = null;
                }
            }
        }
    }

    /// <summary>
    /// Starts a random melee clip with its sound and trail, and maybe a voice line; returns false
    /// and does nothing while an attack is already running.
    /// </summary>
    bool OnMeleeAttack()
    {
        if (!inMeleeAttack)
        {
            animPlayingCurrent = animMeleeAttacks[Random.Range(0, animMeleeAttacks.Length)];
            CrossFadeAnim(animPlayingCurrent, 0.1f);
            audioManager.PlaySnd(sfxMeleeAttack[Random.Range(0, sfxMeleeAttack.Length)]);

            if (voPtr == null || !voPtr.isPlaying)
            {
                if (voAttack.Length > 0)
                {
                    if (Random.Range(0, 100) <= voAttackPercent)
                    {
                        timerVoRandom = Random.Range(voRandomIntervalMin, voRandomIntervalMax);
                        voPtr = audioManager.PlaySnd(voAttack[Random.Range(0, voAttack.Length)], 1);
                    }
                }
            }

            inMeleeAttack = true;
            if(meleeWeaponTrail != null)
                meleeWeaponTrail.Emit = true;

            return true;
        }
        return false;
    }

    /// <summary>
    /// From the magic idle pose the shot clip fires almost at once (0.01 s); otherwise the start
    /// clip plays and the projectile waits 0.25 seconds.
    /// </summary>
    bool OnMagicAttack()
    {
        if (!magicCasting)
        {
            if (inMagicAttack)
            {
                animPlayingCurrent = animMagicAttackShot;
                myAnimation.Stop(animMagicAttackIdle);
                PlayAnim(animPlayingCurrent);

                magicTimer = 0.01f;
            }
            else
            {
                animPlayingCurrent = animMagicAttackStart;
                CrossFadeAnim(animPlayingCurrent, 0.1f);

                magicTimer = 0.25f;
            }

            inMagicAttack = true;
            magicCasting = true;
            inMagicIdleTimer = 0;
            return true;
        }

        return false;
    }
    GameObject _prefabMagic;
    GameObject _prefabMagicCharge;
    GameObject _prefabProjectile;

    /// <summary>
    /// Spawns the muzzle flash under magicTransform and a projectile owned by the player; magic is
    /// deducted only if the projectile has a Projectile component, floored at zero.
    /// </summary>
    void CastMagic()
    {
        GameObject flashObj = Instantiate(magicFlash, magicTransform.position, myTransform.rotation) as GameObject;
        if (flashObj != null)
        {
            flashObj.transform.parent = magicTransform;

            GameObject projectileObj = Instantiate(_prefabProjectile, magicTransform.position, myTransform.rotation) as GameObject;

            Projectile projectile = projectileObj.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.Owner = gameObject;

                gameManager.magic = Mathf.Max(0, gameManager.magic - gameManager.activeWeapon.magicUsageRate);
            }
        }
    }

    /// <summary>
    /// Pickup handlers each receive their amount as a float and clamp the result to the matching
    /// maximum on the game manager.
    /// </summary>
    void OnCollectMagic(float amount)
    {
        gameManager.magic = Mathf.Min(gameManager.magicMax, gameManager.magic + amount);
    }

    void OnCollectCoin(float amount)
    {
        // The collected-coin tally always grows, but the spendable coin total changes only outside
        // flying levels and is capped at coinsMax.
        levelManager.coinsCollected += (int)amount;
        if (FlyingLevelManager.Instance == null)
        {
            levelManager.coins = (int)Mathf.Min(gameManager.coinsMax, levelManager.coins + amount);
        }
    }

    void OnCollectHealth(float amount)
    {
        healthController.health = (int)Mathf.Min(gameManager.healthMax, healthController.health + amount);
    }

    void OnCollectLife(float amount)
    {
        gameManager.lives = (int)Mathf.Min(gameManager.livesMaxMax, gameManager.lives + amount);
        gameManager.SetSpecialConsumables();
    }

    /// <summary>
    /// Raises maximum health up to healthMaxMax and refills health to the new maximum on both the
    /// game manager and the health controller.
    /// </summary>
    void OnExtendHealth(float amount)
    {
        gameManager.healthMax = (int)Mathf.Min(gameManager.healthMaxMax, gameManager.healthMax + amount);
        healthController.maxHealth = gameManager.healthMax;
        gameManager.health = gameManager.healthMax;
        healthController.health = gameManager.healthMax;
        gameManager.SetSpecialConsumables();
    }

    void OnExtendMagic(float amount)
    {
        gameManager.magicMax = (int)Mathf.Min(gameManager.magicMaxMax, gameManager.magicMax + amount);
        gameManager.magic = gameManager.magicMax;
        gameManager.SetSpecialConsumables();
    }

    /// <summary>
    /// The amount is used as an index into the current level's key locks, truncated to an int.
    /// </summary>
    void OnCollectGateKey(float amount)
    {
        levelManager.currentLevel.keyLocks[(int)amount].owned++;
    }

    /// <summary>
    /// Enemy hit and kill handlers share the voice rule: they only speak when no voice line is
    /// playing, and they postpone the next random line.
    /// </summary>
    public void OnEnemyHit()
    {
        if (voPtr == null || !voPtr.isPlaying)
        {
            if (voEnemyHit.Length > 0)
            {
                if (Random.Range(0, 100) <= voEnemyHitPercent)
                {
                    timerVoRandom = Random.Range(voRandomIntervalMin, voRandomIntervalMax);
                    voPtr = audioManager.PlaySnd(voEnemyHit[Random.Range(0, voEnemyHit.Length)], 1);
                }
            }
        }
    }

    public void OnEnemyKilled(int points)
    {
        levelManager.enemiesKilled++;
        levelManager.enemiesKilledPoints += points;

        if (voPtr == null || !voPtr.isPlaying)
        {
            if (voEnemyKilled.Length > 0)
            {
                if (Random.Range(0, 100) <= voEnemyKilledPercent)
                {
                    timerVoRandom = Random.Range(voRandomIntervalMin, voRandomIntervalMax);
                    voPtr = audioManager.PlaySnd(voEnemyKilled[Random.Range(0, voEnemyKilled.Length)], 1);
                }
            }
        }
    }

    /// <summary>
    /// A new shield makes the player invincible for 8.0 on the health timer and follows the player
    /// as a child; using one while a shield is already up returns the item to the inventory
    /// instead.
    /// </summary>
    void OnUseShield()
    {
        if (shieldObj == null)
        {
            healthController.invincibleTimer = 8.0f;
            shieldObj = Instantiate(shieldPrefab, myTransform.position, myTransform.rotation) as GameObject;
            if (shieldObj != null)
            {
                shieldObj.transform.parent = gameObject.transform;
            }
        }
        else
        {
            ConsumableItem item = gameManager.GetConsumableItem("Shield");
            if (item != null)
            {
                item.quantity++;
            }
        }
    }

    /// <summary>
    /// The hit data is not read; zero health queues death, and any other value queues the hit
    /// reaction.
    /// </summary>
    void OnGotHit(RayAndHit rayAndHit)
    {
        if (healthController.health == 0)
        {
            ChangeState(PlayerController.State.DEATH, 0);
        }
        else
        {
            ChangeState(PlayerController.State.GETHIT, 0);
        }
    }

    /// <summary>
    /// Vertical fall speed and move vector used only while airborne in the active state.
    /// </summary>
    float ccSpeed;
    Vector3 ccVel;


    /// <summary>
    /// Checkpoints are appended in activation order and duplicates are kept; each entry is scored
    /// again on respawn.
    /// </summary>
    public void ActivateCheckpoint(GameObject checkpoint)
    {
        checkpoints.Add(checkpoint);
    }

    /// <summary>
    /// Respawn placement expects at least one activated checkpoint, because checkpoints[0] is read
    /// as the default before any scoring.
    /// </summary>
    void MoveToClosestCheckpoint()
    {
        float distSum = 0;
        float minDist = float.MaxValue;

        Vector3 closestCheckPos = checkpoints[0].transform.position;
        GameObject closestCheck = checkpoints[0];
        
        NavMeshPath path = new NavMeshPath();
        
        foreach (GameObject check in checkpoints)
        {
            path.ClearCorners();
            // Scores each checkpoint by NavMesh path length from the last valid position plus the
            // straight-line distance; partial paths count, and on a tie the later checkpoint wins
            // because of the <= test.
            NavMesh.CalculatePath(lastValidPos, check.transform.position, -1, path);
            if (path.status != NavMeshPathStatus.PathInvalid)
            {
                distSum = 0;
                for (int a = 1; a < path.corners.Length; a++)
                {
                    distSum += (path.corners[a] - path.corners[a - 1]).magnitude;
                }
                distSum += (lastValidPos - check.transform.position).magnitude;
                if (distSum <= minDist)
                {
                    minDist = distSum;
                    closestCheckPos = check.transform.position;
                    closestCheck = check;
                }
            }
        }

        // If no checkpoint had a usable path, minDist is still MaxValue, and the choice falls back
        // to straight-line distance alone.
        if (minDist == float.MaxValue)
        {
            foreach (GameObject check in checkpoints)
            {
                distSum = (lastValidPos - check.transform.position).magnitude;
                if (distSum <= minDist)
                {
                    minDist = distSum;
                    closestCheckPos = check.transform.position;
                    closestCheck = check;
                }
            }
        }

        // Rotation is reset before Translate, which moves in local space, so the offset lands in
        // world space; the 0.2 lift keeps the player from spawning inside the ground.
        myTransform.rotation = Quaternion.identity;
        closestCheckPos.y += 0.2f;
        myTransform.Translate(closestCheckPos - myTransform.position);

        lastValidPos = closestCheckPos;

        LevelTeleport ppPtr = closestCheck.GetComponentInChildren<LevelTeleport>();
        if (ppPtr != null)
        {
            // Tells a teleport or portal at the checkpoint to skip the player once, so respawning
            // on it does not set it off.
            ppPtr.ignorePlayerOnce = true;
        }

        PortalEntrance pePtr = closestCheck.GetComponentInChildren<PortalEntrance>();
        if (pePtr != null)
        {
            pePtr.ignorePlayerOnce = true;
        }

        // Tells every damage source and this object's children to drop their tracked colliders, so
        // contacts from before the respawn do not persist.
        DamageOther[] otherAllPtr = (DamageOther[])FindObjectsOfType(typeof(DamageOther));        
        foreach (DamageOther other in otherAllPtr)
        {
            other.SendMessage("ClearAllColliders", SendMessageOptions.DontRequireReceiver);
        }
        gameObject.BroadcastMessage("ClearAllColliders", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Last known point on the NavMesh, used as the start of respawn path searches and updated to
    /// the chosen checkpoint after a move.
    /// </summary>
    Vector3 lastValidPos;
}
