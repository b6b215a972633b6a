/*
 * Runs a boss as a timed state machine that alternates a charged three-projectile magic attack
 * with a single thrown projectile, reacts to hits, and on death plays an explosion sequence that
 * completes the game. ChangeState only queues a state and delay, Update counts the delay down and
 * applies it, and the first Update after a switch calls InitState to start that state's animation,
 * timers and effects. HealthController feeds in through the OnGotHit message and the health value
 * CheckDeath polls.
 */
using UnityEngine;

public class FlyingBoss : Enemy
{
    public string levelName = "Final Boss";
    public string levelNamePrev = "The Wicked End";

    public string animIdle = "flying_idle";
    public string animGethit = "flying_gethit";

    public string animAttack = "flying_attack";
    public AudioClip sfxChargingAttack;

    public string animShoot = "flying_axethrow";

    public string animDeath = "flying_death";
    public AudioClip sfxGethit;
    public AudioClip sfxDeath;

    /// <summary>
    /// Seconds from start during which a queued delay does not count down; zero-delay changes, and
    /// the initial stateNext on the first frame, still apply at once.
    /// </summary>
    public float waitTime = 4.0f;
    public float idleTimeMin = 0.5f;
    public float idleTimeMax = 3.0f;

    public float attackTime;
    float attackTimer;
    public float attackDamage = 20f;
    public GameObject prefabMagicCharge;
    public GameObject prefabMagic;
    public Transform magicTransform;
    /// <summary>
    /// The attack reads indices 0 to 2, so at least three offsets are needed.
    /// </summary>
    public Vector3[] magicOffsets;
    public Color magicBaseColor;
    GameObject magicChargeObject;

    public float shootFreqMin = 0.5f;
    public float shootFreqMax = 5.0f;
    float shootFreqTimer;
    public float shootTime;
    float shootTimer;
    public float shootDamage = 30f;
    public GameObject shootEffect;
    public Transform shootEffectTransform;

    public float explosionDelay = 0.25f;
    float explosionTimer;
    public Vector3 explosionDist;
    Vector3 explosionDistTemp;
    public Vector3 explosionOffset;
    public GameObject deathExplosion;
    float deathTimer = 4f;

    bool gothit;
    bool dead;
    float timerChangeState;

    string currentAnim;

    Animation myAnimation;
    Transform myTransform;
    HealthController healthController;

    LevelManager levelManager;
    UniPathNavigator navigator;
    FlyingController playerController;

    void Start()
    {
        // Destroy takes effect after this frame, so the rest of Start still runs.
        if (Application.loadedLevelName != levelName)
        {
            Destroy(gameObject);
        }

        levelManager = LevelManager.Instance;
        playerController = FlyingController.Instance;

        healthController = GetComponent<HealthController>();
        navigator = GetComponent<UniPathNavigator>();

        myTransform = transform;
        myAnimation = GetComponentInChildren<Animation>();
        // One-shot clips use WrapMode.Once so IsPlaying turns false at their end, which is how
        // Update leaves ATTACK, SHOOT, GETHIT and DEATH.
        myAnimation[animIdle].wrapMode = WrapMode.Loop;
        myAnimation[animGethit].wrapMode = WrapMode.Once;
        myAnimation[animAttack].wrapMode = WrapMode.Once;
        myAnimation[animShoot].wrapMode = WrapMode.Once;
        myAnimation[animDeath].wrapMode = WrapMode.Once;
    }

    /// <summary>
    /// Asking for the current state leaves any queued state untouched; otherwise a later call
    /// overwrites an earlier one, so the last request before Update applies it wins.
    /// </summary>
    void ChangeState(State state, float time)
    {
        if (stateCurrent != state)
        {
            stateNext = state;
            timerChangeState = time;
        }
    }

    void PlayAnim(string animName)
    {
        currentAnim = animName;
        myAnimation.CrossFade(currentAnim);
    }

    /// <summary>
    /// Called once, on the first Update after stateCurrent changes.
    /// </summary>
    void InitState()
    {
        switch (stateCurrent)
        {
            case State.IDLE:
                PlayAnim(animIdle);
                // With the player at zero health nothing is queued and the boss stays idle.
                // Otherwise Range(0, 2) returns 0 or 1, an even pick between ATTACK and SHOOT
                // after an idle of idleTimeMin to idleTimeMax seconds.
                if (playerController.healthController.health > 0)
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        ChangeState(State.ATTACK, UnityEngine.Random.Range(idleTimeMin, idleTimeMax));
                    }
                    else
                    {
                        ChangeState(State.SHOOT, UnityEngine.Random.Range(idleTimeMin, idleTimeMax));
                    }
                }
                break;
            case State.ATTACK:
                {
                    PlayAnim(animAttack);

                    // attackTimer is the charge time before release; the charge effect is parented
                    // to magicTransform so it follows the boss.
                    attackTimer = attackTime;
                    magicChargeObject = Instantiate(prefabMagicCharge, magicTransform.position, myTransform.rotation) as GameObject;
                    if (magicChargeObject != null)
                    {
                        magicChargeObject.transform.parent = magicTransform;
                        ParticleSystem[] magicChargeParts = magicChargeObject.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem magicChargePart in magicChargeParts)
                        {
                            magicChargePart.startColor = magicBaseColor;
                        }
                    }

                    if (sfxChargingAttack != null)
                    {
                        AudioSource.PlayClipAtPoint(sfxChargingAttack, myTransform.position, 1f);
                    }
                }
                break;
            case State.SHOOT:
                PlayAnim(animShoot);

                shootTimer = shootTime;
                break;
            case State.GETHIT:
                PlayAnim(animGethit);
                if (sfxGethit != null)
                {
                    AudioSource.PlayClipAtPoint(sfxGethit, myTransform.position, 1f);
                }
                break;
            case State.DEATH:
                explosionTimer = explosionDelay;
                navigator.enabled = false;
                PlayAnim(animDeath);
                if (sfxDeath != null)
                {
                    AudioSource.PlayClipAtPoint(sfxDeath, myTransform.position, 1f);
                }
                break;
        }
    }

    void Update()
    {
        // statePrevious is set only at the end of Update, so this fires once per change, on the
        // frame after the state was applied.
        if (statePrevious != stateCurrent)
        {
            InitState();
        }

        switch (stateCurrent)
        {
            case State.ATTACK:
                {
                    if (attackTimer > 0f)
                    {
                        attackTimer -= Time.deltaTime;

                        // Release happens on the single frame the timer crosses zero; afterwards
                        // the timer stays at or below zero until InitState rearms it.
                        if (attackTimer <= 0f)
                        {
                            if (magicChargeObject != null)
                            {
                                Destroy(magicChargeObject);
                                magicChargeObject = null;
                            }

                            if (prefabMagic != null)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    GameObject magicObject = Instantiate(prefabMagic, magicTransform.position + magicOffsets[i], myTransform.rotation) as GameObject;
                                    if (magicObject != null)
                                    {
                                        magicObject.transform.LookAt(playerController.moveParent);
                                        Projectile projectile = magicObject.GetComponent<Projectile>();
                                        if (projectile != null)
                                        {
                                            projectile.Owner = gameObject;
                                            projectile.damage = attackDamage;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The attack ends when its clip stops, so attackTime must be shorter than
                    // animAttack for the projectiles to be released.
                    if (!myAnimation.IsPlaying(currentAnim))
                    {
                        ChangeState(State.IDLE, 0);
                    }
                }
                break;
            case State.SHOOT:
                if (shootTimer > 0f)
                {
                    shootTimer -= Time.deltaTime;

                    if (shootTimer <= 0f)
                    {
                        if (shootEffect != null)
                        {
                            GameObject shootObject = Instantiate(shootEffect, shootEffectTransform.position, myTransform.rotation) as GameObject;
                            if (shootObject != null)
                            {
                                shootObject.transform.LookAt(playerController.moveParent);
                                Projectile projectile = shootObject.GetComponent<Projectile>();
                                if (projectile != null)
                                {
                                    projectile.Owner = gameObject;
                                    projectile.damage = shootDamage;
                                }
                            }
                        }
                    }
                }

                if (!myAnimation.IsPlaying(currentAnim))
                {
                    ChangeState(State.IDLE, 0);
                }
                break;
            case State.GETHIT:
                if (!myAnimation.IsPlaying(currentAnim))
                {
                    ChangeState(State.IDLE, 0);
                }
                break;
            case State.DEATH:
                if (explosionTimer > 0f)
                {
                    explosionTimer -= Time.deltaTime;
                }
                else
                {
                    // Explosions spawn every explosionDelay seconds; x and y of explosionDist are
                    // scaled by a random factor in [-1, 1] while z is kept. For example (2, 3, 1)
                    // with factors 0.5 and -1 gives (1, -3, 1), plus explosionOffset.
                    explosionTimer = explosionDelay;

                    explosionDistTemp = explosionDist;
                    explosionDistTemp.x *= UnityEngine.Random.Range(-1f, 1f);
                    explosionDistTemp.y *= UnityEngine.Random.Range(-1f, 1f);
                    GameObject explosionObj = GameObject.Instantiate(deathExplosion, shootEffectTransform.position + explosionOffset + explosionDistTemp, Quaternion.identity) as GameObject;
                    explosionObj.transform.parent = gameObject.transform;
                }

                // Completion runs when the death clip ends or deathTimer's four seconds expire,
                // whichever comes first.
                if (deathTimer > 0f)
                {
                    deathTimer -= Time.deltaTime;
                }

                if (!myAnimation.IsPlaying(currentAnim) || deathTimer <= 0f)
                {
                    // Runs once: the zero-delay change to DEAD is applied at the end of this
                    // Update, and DEAD has no case here.
                    GameManager.Instance.GetLevelItem(levelNamePrev).completed = true;
                    GameManager.Instance.GameCompleted();
                    levelManager.FadeMusicOutStop();
                    levelManager.BossDefeated();

                    ChangeState(State.DEAD, 0);
                }
                break;
        }

        // CheckDeath runs before the queued state is applied, so a fatal hit's GETHIT request is
        // replaced by DEATH before it becomes current.
        statePrevious = stateCurrent;
        CheckDeath();

        if (waitTime > 0f)
        {
            waitTime -= Time.deltaTime;
        }
        else
        {
            // Clamped at zero so the exact test below matches.
            timerChangeState = Mathf.Max(0f, timerChangeState - Time.deltaTime);
        }
        if (timerChangeState == 0f)
        {
            stateCurrent = stateNext;
        }
    }

    /// <summary>
    /// Any charging magic is removed and the state leaves ATTACK, so an interrupted attack releases
    /// nothing; the health bar gets the normalised health, e.g. 40 of 100 gives 0.4.
    /// </summary>
    void OnGotHit(RayAndHit rayAndHit)
    {
        if (!dead && healthController != null)
        {
            if (magicChargeObject != null)
            {
                Destroy(magicChargeObject);
                magicChargeObject = null;
            }

            levelManager.ShowEnemyHealth(enemyName, healthController.health / healthController.maxHealth);

            ChangeState(State.GETHIT, 0);
        }
    }

    void CheckDeath()
    {
        // The exact test holds because HealthController never subtracts more than remains, so a
        // fatal hit leaves exactly zero; the dead flag makes this run once.
        if (!dead && healthController.health == 0)
        {
            dead = true;
            gameObject.layer = 0;
            gameObject.tag = "Untagged";

            ChangeState(State.DEATH, 0);
        }
    }

    void OnReset()
    {
        // Sets the previous level's completed flag to whether the whole game is complete.
        GameManager.Instance.GetLevelItem(levelNamePrev).completed = GameManager.Instance.gameComplete;
    }
}
