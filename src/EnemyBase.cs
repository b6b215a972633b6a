/*
 * Drives one enemy through a timed state machine. ChangeState queues stateNext with a delay, and
 * Update counts that delay down and copies stateNext into stateCurrent. On the following Update
 * the change shows against statePrevious, so InitState runs the one-time setup before the
 * per-frame switch. Start wires up movement, renderers and animations and enforces the level's cap
 * on limited enemies. CheckDeath moves a dead enemy into DEATH, whose iTween fade calls
 * SelfDestruct; that either destroys the object or parks it hidden until OnReset revives it.
 * Friendly enemies target the nearest other enemy and fall back to the player.
 */
using UnityEngine;
using System.Collections;

public class EnemyBase : Enemy
{
	/// <summary>
	/// Gap between the pivot and the bottom of the capsule that Start builds when none is assigned;
	/// it is also taken off that capsule's height.
	/// </summary>
	public float capsuleOffset = 0.1f;
	public float chaseSpeed = 1.0f;
	public float patrolSpeed = 1.0f;
	public float alertRange = 7.0f;
	public float visualRange = 15.0f;
	public float chaseRange = 15.0f;
	public float attackRange = 3.0f;
	public float shootRange = 9.0f;
	/// <summary>
	/// Bounds of the random wait before a SHOOT may start. The wait counts down only while in CHASE
	/// and is redrawn at Start and each time SHOOT begins.
	/// </summary>
	public float shootFreqMin = 0.5f;
	public float shootFreqMax = 5.0f;
	public float idleTimeMin = 0.5f;
	public float idleTimeMax = 3.0f;
	/// <summary>
	/// Bounds of how long one random patrol point is kept before a new one is picked.
	/// </summary>
	public float patrolTimeMin = 0.5f;
	public float patrolTimeMax = 3.0f;
	public bool checkTextureSwap;
	public string deathMessage;
	public bool hideDuringDialog;
	public bool limitedEnemy;
	public bool limitedEnemyParent;
	public bool resurrectOnReset;
	/// <summary>
	/// Set by SelfDestruct when resurrectOnReset is on. While it is set, Update stops right after
	/// refreshing targetDistance, so the hidden enemy does nothing until OnReset clears it.
	/// </summary>
	protected bool waitForResurrection;
	public bool summoned;
	public bool isFriendly;
	public bool isTheBoss;
	public bool isTaskTarget;
	public bool isLevelCompleteTask;
	public bool doNotDisable;
	public bool doShoot;
	public bool shootLockRotation;
	protected float shootFreqTimer;
	public string animHide = "hide";
	public string animEnter = "enter";
	public string animIdle = "idle";
	public string animChase = "chase";
	public string[] animAttacks = new string[] { "attack" };
	public string animShoot = "shoot";
	public string animGethit = "gethit";
	public string animDeath = "death";
	public float enterAnimSpeed = 1.0f;
	public float chaseAnimSpeed = 1.0f;
	/// <summary>
	/// Optional move speed for each entry of animAttacks, matched by index; an attack with no
	/// matching entry stops the enemy instead.
	/// </summary>
	public float[] attackSpeed;
	public float deathAnimSpeed = 1.0f;
	protected string currentAnim;
	public AudioClip[] sfxEnter;
	public AudioClip[] sfxAlert;
	public AudioClip[] sfxAttack;
	public AudioClip[] sfxShoot;
	public AudioClip[] sfxGethit;
	public AudioClip[] sfxDeath;
	/// <summary>
	/// Delay from the start of an attack until the hitboxes and attackEffect fire; values under
	/// 0.01 are raised to 0.01.
	/// </summary>
	public float attackTime;
	[HideInInspector]
	public float attackTimer;
	public GameObject attackEffect;
	public Transform attackEffectTransform;
	public float shootDamage = 10.0f;
	protected EnemyHitbox[] hitBoxes;
	public bool shootEffectAttach;
	public bool shootAimAt;
	/// <summary>
	/// Delay from the start of SHOOT until Shoot runs; the countdown runs only when this is above
	/// zero.
	/// </summary>
	public float shootTime;
	protected float shootTimer;
	public GameObject shootEffect;
	public Transform shootEffectTransform;
	public float summonedTime = 30.0f;				
	public GameObject summonedEndEffect;
	/// <summary>
	/// items, itemsMin and itemsMax are read by the same index, so both count arrays need at least
	/// as many entries as items.
	/// </summary>
	public GameObject[] items;
	public int[] itemsMin;
	public int[] itemsMax;
	public bool itemOnDestroy;
	public string chestItemName;
	public Transform playerMoveToEnter;
	public GameObject[] followTargetsEnter;
	public GameObject[] lookTargetsEnter;
	/// <summary>
	/// Camera targets and times handed to PlayerCamera when ENTER begins, but only when
	/// followTargetsEnter is non-empty.
	/// </summary>
	public float[] lookTimesEnter;
	public CapsuleCollider capsule;
	
	protected bool showing;
	/// <summary>
	/// When either flag is set, the matching switch in InitState or Update is skipped once and the
	/// flag is cleared.
	/// </summary>
	protected bool stateInitHandled;
	protected bool stateUpdateHandled;
	
	/// <summary>
	/// Seconds left before stateNext becomes stateCurrent; it stops counting while enemies are
	/// disabled.
	/// </summary>
	protected float timerChangeState;
	protected Transform myTransform;
	protected Animation myAnimation;
	
	protected Vector3 spawnPosition;
	protected Vector3 spawnRotation;
	protected LayerMask myLayer;
	protected string myTag;
	protected Renderer[] renderers;
	/// <summary>
	/// Shader of each renderer's first material, by renderer index, so Show can put it back after
	/// the death fade swaps in a transparent one.
	/// </summary>
	protected Shader[] shaders;
	
	protected EnemyMoveController moveController;
	protected NavMeshAgent navMeshAgent;
	[HideInInspector]
	public HealthController healthController;
	protected LevelManager levelManager;
	protected GameManager gameManager;
	protected FS_ShadowSimple shadow;
	
	protected LayerMask raycastMask;
	protected Vector3 currentLook = Vector3.zero;
	
	public SphereCollider patrolSphere;
	protected Vector3 patrolCenter;
	/// <summary>
	/// Half width of the square around patrolCenter from which patrol points are drawn; zero means
	/// the enemy never patrols and falls back to IDLE.
	/// </summary>
	protected float patrolRadius;
	protected float patrolTimer;
	
	protected bool dead;
	
	/// <summary>
	/// Set by OnReset so that Update waits one frame before taking the key locks again.
	/// </summary>
	protected bool waitOneUpdate;
    
	protected void Awake()
	{
		myTransform = transform;
		// The spawn pose is kept as a world position plus local Euler angles; OnReset and
		// SelfDestruct restore both the same way.
		spawnPosition = myTransform.position;
		spawnRotation = transform.localEulerAngles;
		myAnimation = GetComponentInChildren<Animation>();
		healthController = GetComponent<HealthController>();
	}
	protected void OnDestroy()
	{
		if(levelManager != null)
		{
			// The count > 0 check keeps the shared counter from going below zero.
			if(limitedEnemy && levelManager.limitedEnemyCount > 0)
			{
				// Clearing the flag first means neither a second pass here nor OnDestroyLimited
				// can uncount this enemy twice.
				limitedEnemy = false;
				levelManager.limitedEnemyCount--;
			}
			// Clearing the flag means DestroyLimitedEnemies is called once, whether DEATH or
			// destruction comes first.
			if(limitedEnemyParent)
			{
				limitedEnemyParent = false;
				levelManager.DestroyLimitedEnemies();
			}
		}
	}
	protected void Start () 
	{
		levelManager = LevelManager.Instance;
		gameManager = GameManager.Instance;
		// An enemy whose task is already done in the current level is removed at once.
		// limitedEnemy is cleared first so OnDestroy does not decrement a count this enemy never
		// added to.
		if(taskNum >= 0 && levelManager.currentLevel.tasks[taskNum])
		{
			limitedEnemy = false;
			Destroy(gameObject);
			return;	
		}
		if(limitedEnemy)
		{
			// Limited enemies past the cap are removed uncounted; with limitedEnemyMax 3 and three
			// already counted, a fourth is destroyed here.
			if(levelManager.limitedEnemyCount >= levelManager.limitedEnemyMax)
			{
				limitedEnemy = false;
				Destroy(gameObject);
				return;
			}
			levelManager.limitedEnemyCount++;
		}
		if(checkTextureSwap)
		{
			Renderer[] rens = GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rens)
			{
				if(r.material != null)
				{
					gameManager.CheckTextureSwap(r.sharedMaterial);
				}
			}
		}
		
		myTransform = transform;
		myAnimation = GetComponentInChildren<Animation>();
		healthController = GetComponent<HealthController>();
		if(gameManager.nightmareModeActive)
		{
			// Example: maxHealth 100 with multiplier 1.5 becomes 150, and health starts full at
			// 150.
			healthController.maxHealth *= gameManager.nightmareModeMultiplier;
			healthController.health = healthController.maxHealth;
		}
		
		stateSpawn = stateNext;
		
		myLayer = gameObject.layer;
		myTag = gameObject.tag;
        if(healthController.flashRoot != null)
		{
			renderers = healthController.flashRoot.GetComponentsInChildren<Renderer>();
		}
		else
		{
			renderers = GetComponentsInChildren<Renderer>();
		}
		// Every material is tinted opaque mid grey, and the first material's shader of each
		// renderer is stored for Show.
		shaders = new Shader[renderers.Length];
		for(int r = 0; r < renderers.Length; r ++)
		{
			foreach(Material mat in renderers[r].materials)
			{
				mat.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			}
			shaders[r] = renderers[r].material.shader;
		}
		
		// A sphere collider child marks the patrol area: its position becomes patrolCenter and its
		// radius patrolRadius, then it is destroyed. Without one, the radius is zero and the enemy
		// stays home.
		if(patrolSphere == null)
		{
			patrolSphere = GetComponentInChildren<SphereCollider>();
		}
		if(patrolSphere != null)
		{
			patrolSphere.transform.parent = transform.parent;
			patrolCenter = patrolSphere.transform.position;
			patrolRadius = patrolSphere.radius;
			Destroy(patrolSphere.gameObject);
		}
		else
		{
			patrolCenter = myTransform.position;
			patrolRadius = 0.0f;
		}
		
		if(isFriendly)
		{
			GetEnemyTarget();
			if(target == null)
			{
				target = LevelManager.Instance.playerTransform;
			}
		}
		else
		{
			target = LevelManager.Instance.playerTransform;
		}
		moveController = GetComponent<EnemyMoveController>();
		moveController.target = target;
		moveController.patrolCenter = patrolCenter;
		
		navMeshAgent = GetComponent<NavMeshAgent>();
		// An enemy that starts in FALL has path following turned off so its rigidbody can drop;
		// the FALL update turns both back on once the body sleeps.
		if(stateNext == State.FALL)
		{
			moveController.enabled = false;
			navMeshAgent.enabled = false;
		}
		
		// Raised to at least visualRange so a target spotted during PATROL is not dropped at once
		// by the CHASE range check; visualRange 15 with chaseRange 10 gives 15.
		if(chaseRange < visualRange)
		{
			chaseRange = visualRange;
		}
		
		hitBoxes = GetComponentsInChildren<EnemyHitbox>();
		shootFreqTimer = Random.Range(shootFreqMin, shootFreqMax);
		
		// Example: pathfinder height 2 and capsuleOffset 0.1 give a capsule 1.9 tall centred at
		// 1.05, spanning 0.1 to 2.0 above the pivot.
		if(capsule == null)
		{
			capsule = gameObject.AddComponent(typeof(CapsuleCollider)) as CapsuleCollider;
			capsule.radius = moveController.pathfinder.radius;
			capsule.height = moveController.pathfinder.height - capsuleOffset;
			capsule.center = new Vector3(0, capsule.height / 2.0f + capsuleOffset, 0);
		}
		
		
		
		shadow = GetComponent<FS_ShadowSimple>();
		// Clips for enter, attacks, gethit and shoot may be missing and are checked, but idle,
		// chase and death are indexed directly and must exist.
		if(myAnimation[animEnter] != null)
		{
			myAnimation[animEnter].wrapMode = WrapMode.Once;
		}
		myAnimation[animIdle].wrapMode = WrapMode.Loop;
		myAnimation[animChase].wrapMode = WrapMode.Loop;
		foreach(string animAttack in animAttacks)
		{
			if(myAnimation[animAttack] != null)
			{
				myAnimation[animAttack].wrapMode = WrapMode.Once;
			}
		}
		if(myAnimation[animGethit] != null)
		{
			myAnimation[animGethit].wrapMode = WrapMode.Once;
		}
		myAnimation[animDeath].wrapMode = WrapMode.Once;
		if(myAnimation[animShoot] != null)
		{
			myAnimation[animShoot].wrapMode = WrapMode.Once;
		}
	}
	
	/// <summary>
	/// A request for the state that is already current is ignored and leaves any pending stateNext
	/// alone. A request for another state replaces stateNext and restarts the delay.
	/// </summary>
	protected void ChangeState(State state, float time = 0.0f)
	{
		if(stateCurrent != state)
		{
			stateNext = state;
			timerChangeState = time;
		}
	}
	protected void StopVelocity()
	{
		if(moveController != null)
		{
			moveController.moveSpeed = 0.0f;
		}
		if(rigidbody != null && !rigidbody.isKinematic)
		{
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;
		}
	}
	private void OnEnable()
	{
		// Replays the last requested clip when the object is enabled again.
		PlayAnim(currentAnim);
	}
	protected void PlayAnim(string animName)
	{
		// currentAnim is stored even when the clip is missing. States that wait on
		// IsPlaying(currentAnim) then treat it as finished and move on.
		currentAnim = animName;
		if(myAnimation[animName] != null)
		{
			myAnimation.CrossFade(currentAnim);
		}
	}
	protected void InitState()
	{
		// Update calls this on the first frame after stateCurrent changes, before that state's
		// per-frame step.
		if(!stateInitHandled)
		{
			switch(stateCurrent)
			{
			case State.FALL:
				StopVelocity();
				navMeshAgent.enabled = false;
				moveController.enabled = false;
				rigidbody.useGravity = true;
				break;
			case State.HIDE:
				StopVelocity();
				PlayAnim(animHide);
				break;
			case State.ENTER:
				// The enemy cannot be hurt until the enter clip ends, when the ENTER update clears
				// invincible again.
				healthController.invincible = true;
				StopVelocity();
				if(myAnimation[animEnter] != null)
				{
					myAnimation[animEnter].speed = enterAnimSpeed;
					PlayAnim(animEnter);
				}
				if (sfxEnter.Length > 0)
                {
                    AudioSource.PlayClipAtPoint(sfxEnter[Random.Range(0, sfxEnter.Length)], myTransform.position, 1);
                }
				if(followTargetsEnter.Length > 0)
				{
					PlayerCamera.Instance.targetsFollow = followTargetsEnter;
					PlayerCamera.Instance.targetsLook = lookTargetsEnter;
					PlayerCamera.Instance.targetsTime = lookTimesEnter;
				
					// Puts the player at playerMoveToEnter and copies that marker's rotation
					// toward this enemy, with the x and z quaternion parts zeroed.
					if(playerMoveToEnter != null)
					{
						LevelManager.Instance.playerTransform.position = playerMoveToEnter.position;
						playerMoveToEnter.LookAt(transform);
						Quaternion playerRot = playerMoveToEnter.rotation;
						playerRot.x = 0.0f;
						playerRot.z = 0.0f;
						LevelManager.Instance.playerTransform.rotation = playerRot;
					}
				}
				break;
			case State.IDLE:
				StopVelocity();
				PlayAnim(animIdle);
				// IDLE only queues its exit after a random delay: CHASE when already chasing or
				// friendly, otherwise PATROL.
				if(chasing || isFriendly)
				{
					ChangeState(State.CHASE, Random.Range(idleTimeMin, idleTimeMax));
				}
				else
				{
					ChangeState(State.PATROL, Random.Range(idleTimeMin, idleTimeMax));
				}
				break;
			case State.PATROL:
				chasing = false;
				patrolTimer = 0.0f;
				moveController.moveSpeed = patrolSpeed;
				// Walk speed reuses the chase clip, slowed in proportion; patrolSpeed 1,
				// chaseSpeed 2 and chaseAnimSpeed 1 play it at 0.5.
				myAnimation[animChase].speed = (patrolSpeed / chaseSpeed) * chaseAnimSpeed;
				PlayAnim(animChase);
				break;
			case State.CHASE:
				// Already within attackRange, the enemy skips running and attacks; a friendly
				// standing next to the player idles instead.
				if(targetDistance <= attackRange)
				{
					if(isFriendly && target == levelManager.playerTransform)
					{
						ChangeState(State.IDLE, 0.0f);
					}
					else
					{
						ChangeState(State.ATTACK, 0.0f);
					}
				}
				else
				{
					chasing = true;
					moveController.moveSpeed = chaseSpeed;
					myAnimation[animChase].speed = chaseAnimSpeed;
					PlayAnim(animChase);
				}
				break;
			case State.ATTACK:
				// The attack is picked at random. With two clips and attackSpeed holding only one
				// value, attack 1 has no speed entry and the enemy stands still.
				int attack = Random.Range(0, animAttacks.Length);
				if(attack > attackSpeed.Length - 1) {
					StopVelocity();
				} else {
					moveController.moveSpeed = attackSpeed[attack];
				}
				attackTimer = attackTime;
				// The ATTACK update counts down only while attackTimer is above zero, so a zero
				// attackTime would never fire the hitboxes.
				if(attackTimer < 0.01f)
				{
					attackTimer = 0.01f;	
				}
				PlayAnim(animAttacks[attack]);
				if(sfxAttack.Length > 0)
				{
					// With one sound per attack clip, the sound at the chosen index plays;
					// otherwise a random one does.
					if(sfxAttack.Length == animAttacks.Length)
					{
						AudioSource.PlayClipAtPoint(sfxAttack[attack], myTransform.position, 1);
					}
					else
					{
						AudioSource.PlayClipAtPoint(sfxAttack[Random.Range(0, sfxAttack.Length)], myTransform.position, 1);
					}
				}
				break;
			case State.SHOOT:
				StopVelocity();
				if(myAnimation[animShoot] != null)
				{
					PlayAnim(animShoot);
				}
				shootTimer = shootTime;
				// Redrawn here so that another SHOOT needs a fresh wait in CHASE.
				shootFreqTimer = Random.Range(shootFreqMin, shootFreqMax);
				if(sfxShoot.Length > 0)
				{
					AudioSource.PlayClipAtPoint(sfxShoot[Random.Range(0, sfxShoot.Length)], myTransform.position, 1);
				}
				break;
			case State.GETHIT:
				PlayAnim(animGethit);
				if(sfxGethit.Length > 0)
				{
					AudioSource.PlayClipAtPoint(sfxGethit[Random.Range(0, sfxGethit.Length)], myTransform.position, 1);
				}
				break;
			case State.DEATH:
				StopVelocity();
				moveController.enabled = false;
				navMeshAgent.enabled = false;
				myAnimation[animDeath].speed = deathAnimSpeed;
				PlayAnim(animDeath);
				if(sfxDeath.Length > 0)
				{
					AudioSource.PlayClipAtPoint(sfxDeath[Random.Range(0, sfxDeath.Length)], myTransform.position, 1);
				}
				if(limitedEnemyParent)
				{
					limitedEnemyParent = false;
					levelManager.DestroyLimitedEnemies();
				}
				break;
			}
		}
		else
		{
			stateInitHandled = false;	
		}
		// substate is cleared on every call, whether or not setup ran.
		substate = State.NONE;
	}
	protected void Update()
	{
		// Keys are locked once per life. After OnReset, waitOneUpdate defers this by a frame.
		if(keysLockOnStart && !keysLocked && !waitOneUpdate)
		{
			keysLocked = true;
			for(int i = 0; i < keyForLocks.Length; i ++)
			{
				levelManager.currentLevel.keyLocks[keyForLocks[i]].required ++;
			}
		}
		if(summoned)
		{
			// A summoned enemy removes its whole root object once its time runs out, leaving the
			// end effect behind.
			if(summonedTime > 0.0f)
			{
				summonedTime -= Time.deltaTime;
			}
			else
			{
				if(summonedEndEffect != null)
				{
					Instantiate(summonedEndEffect, myTransform.position, myTransform.rotation);
				}
				Destroy(gameObject.transform.root.gameObject);
				return;
			}
		}
		// Friendly targets are re-chosen every frame, so the nearest enemy can change mid-chase.
		if(isFriendly)
		{
			GetEnemyTarget();
			if(target == null)
			{
				target = levelManager.playerTransform;
			}
		}
		else
		{
			target = levelManager.playerTransform;
		}
		moveController.target = target;
		// targetDistance is refreshed before the resurrection check, so it stays current even
		// while the enemy waits hidden.
		Vector3 distance = myTransform.position - target.position;
		targetDistance = distance.magnitude;
		if(waitForResurrection)
		{
			return;	
		}
		// statePrevious is only updated after the switch below, so a state that became current at
		// the end of the last Update is set up here first.
		if(statePrevious != stateCurrent)
		{
			InitState();	
		}
		if(!stateUpdateHandled)
		{
			switch(stateCurrent)
			{
			case State.FALL:
				// Landing is taken to be when the rigidbody sleeps; gravity is then handed back to
				// path following.
				if(rigidbody.IsSleeping())
				{
					navMeshAgent.enabled = true;
					moveController.enabled = true;
					rigidbody.useGravity = false;
					ChangeState(State.IDLE, 0.0f);
				}
				break;
			case State.ENTER:
				if(myAnimation[animEnter] == null || !myAnimation.IsPlaying(currentAnim))
				{
					healthController.invincible = false;
					// After its entrance the enemy keeps chasing up to 30 units away.
					chaseRange = 30.0f;
					ChangeState(State.CHASE, 0.0f);	
				}
				break;
			case State.IDLE:
				StopVelocity();
				break;
			case State.PATROL:
				if(CanSeeTarget())
				{
					if (sfxAlert.Length > 0)
                    {
                        AudioSource.PlayClipAtPoint(sfxAlert[Random.Range(0, sfxAlert.Length)], myTransform.position, 1);
                    }
					ChangeState(State.CHASE, 0.0f);
				}
				else
				{
					// A patrol point is drawn within plus or minus patrolRadius on x and z; a
					// centre at the origin with radius 4 gives x and z in -4..4. The enemy idles
					// once within 0.1 of the path end, or picks a new point when patrolTimer runs
					// out.
					if(patrolRadius != 0.0f)
					{
						if(patrolTimer > 0.0f)
						{
							patrolTimer -= Time.deltaTime;
							if(moveController.pathfinder.hasPath)
							{
								if(moveController.pathfinder.remainingDistance <= 0.1f)
								{
									ChangeState(State.IDLE, 0.0f);
								}
							}
						}
						else
						{
							patrolTimer = Random.Range(patrolTimeMin, patrolTimeMax);
							Vector3 patrolPosition = patrolCenter;
							patrolPosition.x += Random.Range(-patrolRadius, patrolRadius);
							patrolPosition.z += Random.Range(-patrolRadius, patrolRadius);
							
							moveController.patrolPosition = patrolPosition;
							
							moveController.moveSpeed = patrolSpeed;
						}
					}
					else
					{
						ChangeState(State.IDLE, 0.0f);
					}
				}
				break;
			case State.CHASE:
				if(shootFreqTimer > 0.0f)
				{
					shootFreqTimer -= Time.deltaTime;	
				}
				// Checks run in order. A non-friendly target beyond chaseRange ends the chase. A
				// friendly with a non-player target shoots before it melees. Next comes melee in
				// range, and a non-friendly shoots only from outside attackRange.
				if(!isFriendly && targetDistance > chaseRange)
				{
					chasing = false;
					ChangeState(State.IDLE, 0.0f);
				}
				else if(isFriendly && doShoot && target != levelManager.playerTransform && targetDistance <= shootRange && shootFreqTimer <= 0.0f)
				{
					ChangeState(State.SHOOT, 0.0f);
				}
				else if(targetDistance <= attackRange)
				{
					if(isFriendly && target == levelManager.playerTransform)
					{
						ChangeState(State.IDLE, 0.0f);
					}
					else
					{
						ChangeState(State.ATTACK, 0.0f);
					}
				}
				else if(!isFriendly && doShoot && targetDistance <= shootRange && shootFreqTimer <= 0.0f)
				{
					ChangeState(State.SHOOT, 0.0f);
				}
				break;
			case State.ATTACK:
				if(attackTimer > 0.0f)
				{
					attackTimer -= Time.deltaTime;
					// Hitboxes and attackEffect fire once, on the frame the timer crosses zero.
					if(attackTimer <= 0.0f)
					{
						foreach(EnemyHitbox hitBox in hitBoxes)
						{
							hitBox.OnTriggered();	
						}
						if(attackEffect != null)
						{
							GameObject effect = Instantiate(attackEffect, attackEffectTransform.position, myTransform.rotation) as GameObject;
							Projectile projectile = effect.GetComponent<Projectile>();
							if(projectile != null)
							{
								projectile.Owner = gameObject;
							}
						}
					}
				}
				// When the clip ends, an out-of-range target means CHASE again. In range, a coin
				// flip either idles or starts another random attack with the timer re-armed,
				// keeping the move speed set at entry.
				if(!myAnimation.IsPlaying(currentAnim))
				{
					if(targetDistance > attackRange)
					{
						ChangeState(State.CHASE, 0.0f);	
					}
					else
					{
						if (Random.Range(0, 2) == 0)
						{
							ChangeState(State.IDLE, 0.0f);
						}
						else
						{
							attackTimer = Mathf.Max(attackTime, 0.01f);
							PlayAnim(animAttacks[Random.Range(0, animAttacks.Length)]);
						}
					}
				}
				break;
			case State.SHOOT:
				if(shootTimer > 0.0f)
				{
					shootTimer -= Time.deltaTime;
					if(shootTimer <= 0.0f)
					{
						Shoot();
					}
				}
				// Rotation is always turned back on when the shoot clip ends; shootLockRotation
				// holds it only while the clip plays.
				if(!myAnimation.IsPlaying(currentAnim))
				{
					moveController.rotate = true;
					if(targetDistance > shootRange)
					{
						ChangeState(State.CHASE, 0.0f);	
					}
					else
					{
						ChangeState(State.IDLE, 0.0f);	
					}
				}
				else if(shootLockRotation)
				{
					moveController.rotate = false;
				}
				break;
			case State.GETHIT:
				moveController.moveSpeed = 0.0f;
				if(!myAnimation.IsPlaying(currentAnim))
				{
					StopVelocity();
					ChangeState(State.CHASE, 0.0f);
				}
				break;
			case State.DEATH:
				if(!myAnimation.IsPlaying(currentAnim))
				{
					// The transparent shader lets the iTween fade lower alpha, and its onComplete
					// calls SelfDestruct when the fade ends.
					Shader shader = Shader.Find("Transparent/Diffuse");
					foreach(Renderer ren in renderers)
					{
						if(ren != null)
						{
							foreach(Material mat in ren.materials)
							{
								mat.shader = shader;
							}
						}
					}
					Hashtable tweenArgs = new Hashtable();
					tweenArgs.Add("alpha", 0);
					tweenArgs.Add("onComplete", "SelfDestruct");
					iTween.FadeTo(gameObject, tweenArgs);
					ChangeState(State.DEAD, 0.0f);
				}
				break;
			}
		}
		else
		{
			stateUpdateHandled = false;	
		}
		statePrevious = stateCurrent;
		
		// Runs after the switch, so a death found here takes effect through the state timer below.
		CheckDeath();
		
		bool enemiesDisabled = false;
		if(!doNotDisable)
		{
			// While the level disables enemies or input, live enemies are pushed to IDLE and the
			// delay is frozen, so queued changes wait; doNotDisable opts out.
			if(levelManager.disableEnemies || levelManager.disableInput)
			{
				if(!dead)
				{
					ChangeState(State.IDLE, 0.0f);
				}
				enemiesDisabled = true;
			}
		}
		
		if(!enemiesDisabled)
		{
			timerChangeState = Mathf.Max(0.0f, timerChangeState - Time.deltaTime);
		}
		if(hideDuringDialog && !dead)
		{
			// Called every frame. Layer, tag and shader swaps happen only when visibility changes,
			// but renderers are set on each call.
			Show(!levelManager.dialogActive);
		}
		// The queued state becomes current when the delay reaches zero; InitState runs for it on
		// the next Update.
		if(timerChangeState == 0.0f)
		{
			stateCurrent = stateNext;
		}
		waitOneUpdate = false;
	}
	private void OnGotHit(RayAndHit rayAndHit)
	{
        if (!dead && healthController != null)
        {
            // Example: 30 health of 120 shows 0.25. With a gethit clip the enemy stops and plays
            // it; without one, an enemy not yet chasing starts to chase.
            levelManager.ShowEnemyHealth(enemyName, healthController.health / healthController.maxHealth);
		    if(myAnimation[animGethit] != null)
		    {
                moveController.moveSpeed = 0.0f;
			    ChangeState(State.GETHIT, 0.0f);
		    }
		    else if(!chasing)
		    {
                ChangeState(State.CHASE, 0.0f);
		    }
			PlayerController.Instance.OnEnemyHit();
        }
	}
	private void ShowHit(RayAndHit rayAndHit)
	{
        if (!dead && healthController != null)
        {
            // Same health display and player notice as OnGotHit, without any state change.
            levelManager.ShowEnemyHealth(enemyName, healthController.health / healthController.maxHealth);
            PlayerController.Instance.OnEnemyHit();
        }
	}
	private void CheckDeath()
	{
		// Health must equal exactly 0.0, and dead makes this run once. Layer 0 and Untagged take
		// the body out of lookups by its own layer and tag.
		if (!dead && healthController.health == 0.0f)
		{
			dead = true;
			PlayerController.Instance.OnEnemyKilled(points);
			gameObject.layer = 0;
			gameObject.tag = "Untagged";
			if(rigidbody != null)
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.isKinematic = true;
			}
			if(collider != null)
			{
				collider.enabled = false;
			}
			if(shadow != null)
			{
				shadow.enabled = false;
			}
			// Drops come now unless itemOnDestroy defers them to SelfDestruct, after the fade.
			if(!itemOnDestroy)
			{
				GiveItems();
			}
			ChangeState(State.DEATH, 0.0f);
		}
	}
	protected void Show(bool show)
	{
		if(show && !showing)
		{
			gameObject.layer = myLayer;
			gameObject.tag = myTag;
			for(int r = 0; r < renderers.Length; r ++)
			{
				foreach(Material mat in renderers[r].materials)
				{
					// Restores the stored shaders and opaque grey, undoing the transparent shader
					// and zero alpha left by the death fade.
					mat.shader = shaders[r];
					mat.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				}
			}
		}
		else if(!show && showing)
		{
			gameObject.layer = 0;
			gameObject.tag = "Untagged";
		}
		if(renderers != null)
		{
			foreach(Renderer ren in renderers)
			{
				if(ren != null)
				{
					ren.enabled = show;
				}
			}
		}
		showing = show;
	}
	protected void FaceTarget(float dampingLook)
	{
		// currentLook closes a fraction of the gap each frame; dampingLook 5 at a 0.02 s frame
		// moves it 10% of the way.
		currentLook = Vector3.Lerp(currentLook, target.position, Time.deltaTime * dampingLook);
		myTransform.LookAt(currentLook);
	}
	protected void GetEnemyTarget()
	{
		// Picks the nearest active EnemyBase other than itself, friendly or not. If none is found,
		// target keeps its old value and Update's null check decides the fallback.
		float nearest = float.MaxValue;
		EnemyBase[] enemies = FindObjectsOfType(typeof(EnemyBase)) as EnemyBase[];
		foreach(EnemyBase enemy in enemies)
		{
			if(enemy != this)
			{
				if(enemy.gameObject.activeSelf)
				{
					float distance = (enemy.transform.position - myTransform.position).magnitude;
					if(distance < nearest && enemy.gameObject != gameObject)
					{
						target = enemy.gameObject.transform;
						nearest = distance;
					}
				}
			}
		}
	}
	
	protected bool CanSeeTarget () 
	{
     	float distance = Vector3.Distance(target.position, myTransform.position);
		GameObject targetObject = target.gameObject;
     	// Beyond visualRange the target is never seen, and within alertRange it is always seen,
     	// regardless of walls or facing.
     	if(distance > visualRange)
		{
         	return false;
		}
     	if(distance <= alertRange)
		{
			return true;
		}
		if(targetObject.collider != null)
		{
			RaycastHit hit;
			Vector3 targetEye = targetObject.transform.position;
			targetEye.y += targetObject.collider.bounds.size.y / 2.0f;
			Vector3 myEye = myTransform.position;
			Vector3 direction = targetEye - myEye;
			
			// Only colliders on the target's own layer can be hit, so objects on other layers do
			// not block the line of sight.
			raycastMask = 1 << targetObject.layer;
			
			if(Physics.Raycast(myEye, direction, out hit, 100.0f, raycastMask))
			{
				if(hit.transform == targetObject.transform)
				{
					// Under 90 degrees means the target lies in the front half-space of the enemy.
					if(Vector3.Angle(direction, myTransform.forward) < 90.0f)
					{
						return true;
					}
				}
			}
		}
     	return false;
	}
	protected void Shoot()
	{
		if(shootEffect != null)
		{
			GameObject bullet = Instantiate(shootEffect, shootEffectTransform.position, myTransform.rotation) as GameObject;
			if(bullet != null)
			{
				if(shootEffectAttach)
				{
					bullet.transform.parent = shootEffectTransform;
				}
				if(shootAimAt)
				{
					// Aims at the player's position raised 1.5 units, not at target.
					Vector3 aimAtTarget = levelManager.playerTransform.position;
					aimAtTarget.y += 1.5f;
					bullet.transform.LookAt(aimAtTarget);
				}
				Projectile[] projectiles = bullet.GetComponentsInChildren<Projectile>();
				foreach(Projectile projectile in projectiles)
				{
					projectile.Owner = gameObject;
					// Every projectile in the spawned object gets this enemy as owner and
					// shootDamage as its damage.
					projectile.damage = shootDamage;
				}
			}
		}
	}
	protected void SelfDestruct()
	{
		if(itemOnDestroy)
		{
			GiveItems();	
		}
		// Each lock listed in keyForLocks or unlocks loses one requirement, never going below
		// zero.
		for(int i = 0; i < keyForLocks.Length; i ++)
		{
			if(levelManager.currentLevel.keyLocks[keyForLocks[i]].required > 0)
			{
				levelManager.currentLevel.keyLocks[keyForLocks[i]].required --;
			}
		}
		for(int i = 0; i < unlocks.Length; i ++)
		{
			if(levelManager.currentLevel.keyLocks[unlocks[i]].required > 0)
			{
				levelManager.currentLevel.keyLocks[unlocks[i]].required --;
			}
		}
		if(taskNum >= 0 && taskNum < levelManager.currentLevel.tasks.Length)
		{
			levelManager.currentLevel.tasks[taskNum] = true;
		}
		if(isTheBoss)
		{
			levelManager.BossDefeated();
		}
		if(isLevelCompleteTask)
		{
			levelManager.LevelCompleted();
		}
		if(isTaskTarget)
		{
			levelManager.TaskComplete();
		}
		if(deathMessage != string.Empty)
		{
			levelManager.BroadcastMessageAll(deathMessage);
		}
		if(resurrectOnReset)
		{
			// A resurrecting enemy goes back to its spawn pose and is hidden; Update then idles
			// until OnReset.
			waitForResurrection = true;
			myTransform.position = spawnPosition;
			myTransform.localEulerAngles = spawnRotation;
			moveController.enabled = true;
			Show(false);
		}
		else
		{
			Destroy(gameObject);
		}
	}
	protected void GiveItems()
	{
		for(int i = 0; i < items.Length; i ++)
		{
			// Unity's integer Random.Range excludes the maximum, so itemsMin 1 and itemsMax 3 drop
			// 1 or 2 copies.
			int count = Random.Range(itemsMin[i], itemsMax[i]);
			while(count--> 0)
			{
				Vector3 spawnPoint = myTransform.position;
				// Integer Random.Range(0, 2) gives 0 or 1, so each offset is -1 or 0.
				spawnPoint.x += Random.Range(0, 2) - 1;
				spawnPoint.z += Random.Range(0, 2) - 1;
				GameObject item = Instantiate(items[i], 
										spawnPoint, 
										Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up)) as GameObject;
				item.rigidbody.AddForce(new Vector3(Random.Range(-75, 75), Random.Range(200, 400), Random.Range(-75, 75)));
			}
		}
		// The chest is unlocked even when items is empty.
		gameManager.UnlockChest(chestItemName);
	}
	protected void OnDestroyLimited()
	{
		// Clearing limitedEnemy before Destroy keeps OnDestroy from decrementing the count a
		// second time.
		if(limitedEnemy)
		{
			limitedEnemy = false;
			levelManager.limitedEnemyCount --;
			if(summonedEndEffect != null)
			{
				Instantiate(summonedEndEffect, myTransform.position, myTransform.rotation);
			}
			Destroy(gameObject);
		}
	}
	public void OnReset()
	{
		if(spawned && healthController.health > 0.0f)
		{
			Destroy(gameObject);	
		}
		chasing = false;
		// Makes Update wait a frame before taking the key locks again.
		waitOneUpdate = true;
		myTransform.localEulerAngles = spawnRotation;
		myTransform.position = spawnPosition;
		healthController.health = healthController.maxHealth;
		StopVelocity();
		
		// Gives back the locks taken in Update so that they can be taken again cleanly.
		if(keysLocked)
		{
			keysLocked = false;
			for(int i = 0; i < keyForLocks.Length; i ++)
			{
				if(levelManager.currentLevel.keyLocks[keyForLocks[i]].required > 0)
				{
					levelManager.currentLevel.keyLocks[keyForLocks[i]].required --;
				}
			}
		}
		if(taskNum >= 0 && taskNum < levelManager.currentLevel.tasks.Length)
		{
			levelManager.currentLevel.tasks[taskNum] = false;
		}
		if(hitBoxes != null)
		{
			foreach(EnemyHitbox hitBox in hitBoxes)
			{
				// Clears hitbox range flags so that an attack right after reset does not use stale
				// state.
				hitBox.targetInRange = false;
			}
		}
		
		if(waitForResurrection)
		{
			// Reverses SelfDestruct: locks and unlocks are raised again, and physics, collider,
			// shadow and visibility come back before the enemy idles.
			waitForResurrection = false;
			
			//re-lock keys
			
			for(int i = 0; i < keyForLocks.Length; i ++)
			{
				levelManager.currentLevel.keyLocks[keyForLocks[i]].required ++;
			}
			// With keysLockOnStart these are the locks Update takes, so Update does not take them again.
			keysLocked = keysLockOnStart;
			for(int i = 0; i < unlocks.Length; i ++)
			{
				levelManager.currentLevel.keyLocks[unlocks[i]].required ++;
			}
			dead = false;
			healthController.health = healthController.maxHealth;
			moveController.enabled = true;
			navMeshAgent.enabled = true;
			if(rigidbody != null)
			{
				rigidbody.isKinematic = false;
			}
			if(collider != null)
			{
				collider.enabled = true;
			}
			if(shadow != null)
			{
				shadow.enabled = true;
			}
			Show(true);
			ChangeState(State.IDLE, 0.0f);
		}
	}
}
