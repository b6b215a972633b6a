/*
 * Runs one boss clone as a state machine. It attacks with one timed shot and then goes idle; it
 * teleports after idling, after a get-hit and after death, and each teleport disables the object.
 * OnEnable resets the layer, tag, invincibility and real flag each time the clone reappears, and
 * SetIsReal marks the clone that can take damage. A hit on a fake clone only teleports it, while a
 * hit on the real one goes through HarlotController.GotHit into the get-hit or death state.
 */
using UnityEngine;

public class HarlotClone : MonoBehaviour
{
	public bool isReal;

	public bool isTheBoss = true;
	public float idleTime = 3;
	private float idleTimer;

	public AudioClip sfxGethit;
	public AudioClip sfxNohit;

	public string animAttack = "attack";
	public string animIdle = "idle";
	public string animGethit = "gethit";
	public string animDeath = "falldown";
	private string currentAnim;

    public GameObject attractEffect;
    public GameObject teleportEffect;

	public float shootTime = 1;
	protected float shootTimer;
	public float shootDamage = 20;
	public GameObject shootEffect;
	public Transform shootEffectTransform;

	private bool dead;

	private Transform target;
	private Transform myTransform;
	private Animation myAnimation;

	[HideInInspector]
	public HealthController healthController;

	private AudioManager audioManager;
	private HarlotController controller;

	public enum State 
	{
		NONE,
		ATTACK,
		IDLE,
		GETHIT,
		DEATH
	}

	/// <summary>
	/// stateNext is copied into stateCurrent at the end of each Update, and a change in
	/// stateCurrent makes the next Update run InitState once.
	/// </summary>
	private State stateCurrent = State.NONE;
	private State stateNext = State.NONE;
	private State statePrevious = State.NONE;

	private string myTag = string.Empty;
	private LayerMask myLayer;

	private Vector3 currentLook = Vector3.zero;

	void Awake () 
	{
		myLayer = (LayerMask)gameObject.layer;
		myTag = gameObject.tag;
		myTransform = transform;
		myAnimation = GetComponentInChildren<Animation>();
		healthController = GetComponent<HealthController>();
	}

	void Start () 
	{
		stateCurrent = State.ATTACK;
		stateNext = State.ATTACK;
		audioManager = AudioManager.Instance;
		controller = HarlotController.Instance;
		myAnimation[animAttack].wrapMode = WrapMode.Once;
		myAnimation[animIdle].wrapMode = WrapMode.Loop;
		myAnimation[animGethit].wrapMode = WrapMode.Once;
		myAnimation[animDeath].wrapMode = WrapMode.Once;	
	}

	void OnEnable () 
	{
		isReal = false;
        attractEffect.SetActive(false);
        gameObject.layer = (int) myLayer;
        gameObject.tag = myTag;
		healthController.invincible = false;
		target = LevelManager.Instance.playerTransform;
		// With damping 100 the lerp factor deltaTime*100 reaches 1 at 100 frames per second or
		// slower, so the look point jumps straight to the player.
		FaceTarget(100);
		Instantiate (teleportEffect, transform.position, transform.rotation);
	}

	void PlayAnim (string animName)
	{
		currentAnim = animName;
		myAnimation.CrossFade(currentAnim);
	}

	void InitState ()
	{
		switch (stateCurrent) 
		{
			case State.ATTACK:
			{
				shootTimer = shootTime;
				PlayAnim(animAttack);
				break;
			}
			case State.IDLE:
			{
				idleTimer = idleTime;
				PlayAnim(animIdle);
				break;
			}
			case State.GETHIT:
			{
				PlayAnim(animGethit);
				break;
			}
			case State.DEATH:
			{
				PlayAnim(animDeath);
				break;
			}
		}
	}

	void Update () 
	{
		if (statePrevious != stateCurrent) 
		{
			InitState();
		}

		switch (stateCurrent) 
		{
			case State.ATTACK:
			{
				FaceTarget(5);
				// The shot fires once, on the frame the timer crosses zero, and the timer stays
				// non-positive until InitState refills it.
				if (shootTimer > 0) 
				{
					shootTimer -= Time.deltaTime;
					if (shootTimer <= 0) 
					{
						Shoot();
					}
				}
				if (!myAnimation.IsPlaying(currentAnim)) 
				{
					stateNext = State.IDLE;
				}
				break;
			}
			case State.IDLE:
			{
				FaceTarget(5);
				if (idleTimer > 0) 
				{
					idleTimer -= Time.deltaTime;
				}
				else
				{
					Teleport();
				}
				break;
			}
			case State.GETHIT:
			{
				if (!myAnimation.IsPlaying(currentAnim)) 
				{
					Teleport();
				}
				break;
			}
			case State.DEATH:
			{
				if (!myAnimation.IsPlaying(currentAnim)) 
				{
					if (isTheBoss) 
					{
						LevelManager.Instance.BossDefeated();
					}
					Teleport();
				}
				break;
			}
		}

		statePrevious = stateCurrent;
		stateCurrent = stateNext;
	}

	void FaceTarget (float dampingLook)
	{
		// The look point trails the player by covering deltaTime*damping of the remaining gap each
		// frame, for example about 8% at damping 5 and 60 fps.
		currentLook = Vector3.Lerp(currentLook, target.position, Time.deltaTime * dampingLook);
		myTransform.LookAt(currentLook);
	}

	void Teleport ()
	{
		gameObject.layer = 0;
		gameObject.tag = "Untagged";
		// Leaving stateCurrent NONE with stateNext ATTACK makes the clone rerun InitState and
		// start a fresh attack once it is enabled again.
		stateCurrent = State.NONE;
		stateNext = State.ATTACK;
        Instantiate (teleportEffect, transform.position, transform.rotation);
		gameObject.SetActive(false);
	}

	void Shoot ()
	{
		// Every Projectile under the spawned effect gets this clone as owner and shootDamage as
		// damage.
		GameObject shootEffectClone = Instantiate(shootEffect, shootEffectTransform.position, myTransform.rotation) as GameObject;
		if (shootEffectClone != null) 
		{
			Projectile[] shootProjectiles = shootEffectClone.GetComponentsInChildren<Projectile>();
			for (int i = 0; i < shootProjectiles.Length ; i++) 
			{
				shootProjectiles[i].Owner = gameObject;
				shootProjectiles[i].damage = shootDamage;
			}
		}
	}

	void OnGotHit (RayAndHit rayAndHit)
	{
		if (!healthController.invincible) 
		{
			// The first hit sets invincibility, so later hits are ignored until it is cleared
			// again; in this class only OnEnable clears it.
			healthController.invincible = true;
			 if (!isReal)
			 {
			 	audioManager.PlaySnd(sfxNohit, 1);
                Teleport();
            }
			else if (!dead && healthController != null) 
			{
				audioManager.PlaySnd(sfxGethit, 1);
				controller.GotHit(this, rayAndHit.damage);
				// Death is chosen only when GotHit has left health at exactly 0; otherwise the
				// get-hit clip plays and the clone teleports when it ends.
				if (!dead && healthController.health == 0) 
				{
					dead = true;
					stateNext = State.DEATH;
				}
				else
				{
					stateNext = State.GETHIT;
				}
			}
		}
	}

	public void SetIsReal (bool value)
	{
		isReal = value;
		attractEffect.SetActive(value);
	}
}
