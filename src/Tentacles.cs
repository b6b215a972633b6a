/*
 * Runs a timed tentacle through a state machine advanced in Update: hidden until the enter clip
 * starts, it idles until an object tagged targetsTag comes within attackRange, then attacks and
 * returns to idle until attackCount runs out, and finally plays the emerge clip backwards and
 * destroys itself. Reaching the end of lifetime forces that exit from any state. Trigger callbacks
 * keep a list of nearby colliders on the layer named by targetsTag. Each attack raycasts toward
 * every listed collider and sends it OnHit with damage and force.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tentacles : MonoBehaviour
{
    /// <summary>
    /// NONE is the default of both state fields, so the first Update after Start sees a change and
    /// runs InitState for ENTER.
    /// </summary>
    public enum State
    {
        NONE,
        ENTER,
        IDLE,
        ATTACK,
        EXIT
    }

    public string animEnter = "emerge";
    public string animIdle = "idle";
    public string animAttack = "attack";
    public string animExit = "emerge";

    /// <summary>
    /// Seconds left, counted down in Update and clamped at zero.
    /// </summary>
    public float lifetime = 10.0f;
    
    /// <summary>
    /// Decremented on each entry into ATTACK; a start value of zero or below never returns to zero,
    /// so only lifetime ends the tentacle.
    /// </summary>
    public int attackCount = 4;
    /// <summary>
    /// Seconds between the start of the attack clip and the damage from DoAttack.
    /// </summary>
    public float attackDelay = 0.25f;
    public float attackRange = 5.0f;
    /// <summary>
    /// Used both as a tag for the range search and as a layer name for the trigger filter.
    /// </summary>
    public string targetsTag = "Enemy";
    public float damage = 35.0f;
    
    public float force = 0.0f;
    
    private Transform myTransform;
    private Animation myAnimation;
    private Renderer[] renderers;
    private Transform target;
    private GameObject[] targets;

    private float attackDelayTimer;

    public AudioClip[] sfxImpact;
    public GameObject impactObject;

    private List<Collider> colliders;
    private LayerMask mask;
    private LayerMask enemyLayer;
    private AudioManager audioManager;

    private State stateCurrent;
    private State statePrevious;

    private void Awake()
    {
        // Renderers are hidden before the first frame and shown again when ENTER begins.
        renderers = GetComponentsInChildren<Renderer>();

        EnableRenderers(false);
    }

    private void EnableRenderers(bool state)
    {
        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = state;
        }
    }

    private void Start()
    {
        audioManager = AudioManager.Instance;

        // Setup
        myTransform = transform;
        myAnimation = GetComponentInChildren<Animation>();

        // Once lets IsPlaying turn false when a clip ends, which is what advances ENTER, ATTACK
        // and EXIT.
        myAnimation[animEnter].wrapMode = WrapMode.Once;
        myAnimation[animIdle].wrapMode = WrapMode.Loop;
        myAnimation[animAttack].wrapMode = WrapMode.Once;
        myAnimation[animExit].wrapMode = WrapMode.Once;

        colliders = new List<Collider>();

        // With this object on layer 8, the mask is 1<<8 = 256, and inverting it keeps every layer
        // but 8, so attack rays pass through the tentacle's own colliders.
        mask = 1 << this.gameObject.layer;
        mask = ~mask;

        // NameToLayer gives -1 for an unknown name, and no collider then passes the trigger
        // filter.
        enemyLayer = LayerMask.NameToLayer(targetsTag);

        // Statemachine
        stateCurrent = State.ENTER;
    }

    private void InitState()
    {
        switch (stateCurrent)
        {
            case State.ENTER:
                myAnimation.Play(animEnter);
                
                EnableRenderers(true);
                break;
            case State.IDLE:
                myAnimation.Play(animIdle);
                break;
            case State.ATTACK:
                attackCount--;
                attackDelayTimer = attackDelay;
                myAnimation.Play(animAttack);
                break;
            case State.EXIT:
                myAnimation.Play(animExit);
                // Starting at one second with speed -1 plays the emerge clip in reverse.
                myAnimation[animExit].time = 1.0f;
                myAnimation[animExit].speed = -1.0f;
                break;
        }

        // Recording the state makes each state's setup run only once per change.
        statePrevious = stateCurrent;
    }

    private void Update()
    {
        // Life-time is reached
        lifetime = Mathf.Max(0.0f, lifetime - Time.deltaTime);

        // Once lifetime is zero, EXIT is set every frame, but InitState still runs only once
        // because statePrevious already matches.
        if (lifetime == 0.0f)
            stateCurrent = State.EXIT;

        // A state chosen in the switch below is set up on the next frame.
        if (statePrevious != stateCurrent)
            InitState();

        switch (stateCurrent)
        {
            case State.ENTER:
                if (!myAnimation.IsPlaying(animEnter))
                    stateCurrent = State.IDLE;

                break;
            case State.IDLE:
                targets = GameObject.FindGameObjectsWithTag(targetsTag);

                foreach (GameObject target in targets)
                {
                    // The loop does not stop at the first match, so the last in-range object in
                    // array order becomes the target.
                    if ((target.transform.position - myTransform.position).magnitude <= attackRange)
                    {
                        this.target = target.transform;
                        myTransform.LookAt(this.target);

                        stateCurrent = State.ATTACK;
                    }
                }

                break;
            case State.ATTACK:
                // Attack delay
                if (attackDelayTimer > 0.0f)
                {
                    // DoAttack fires once, on the frame the timer crosses zero; with 0.25 and
                    // 0.1-second frames it fires on the third frame.
                    attackDelayTimer -= Time.deltaTime;

                    if (attackDelayTimer <= 0.0f)
                        DoAttack();
                }

                if (!myAnimation.IsPlaying(animAttack))
                {
                    if (attackCount != 0)
                    {
                        stateCurrent = State.IDLE;
                    }
                    else
                    {
                        stateCurrent = State.EXIT;
                    }
                }
                break;
            case State.EXIT:
                if (!myAnimation.IsPlaying(animExit))
                {
                    Destroy(gameObject);
                }
                break;
        }
    }

    public void DoAttack()
    {
        Vector3 origin = myTransform.position;
        origin.y += 1.0f;

        foreach (Collider collider in colliders)
        {
            // Destroyed colliders stay in the list and compare equal to null, so they are skipped.
            if (collider != null)
            {
                Vector3 direction = collider.transform.position - origin;

                Ray ray = new Ray(origin, direction);
                RaycastHit hit;
                // Rays reach 30 units; the hit data passed on describe whatever the ray struck
                // first.
                if (Physics.Raycast(ray, out hit, 30.0f, mask.value))
                {
                    collider.SendMessage("OnHit", new RayAndHit(ray, hit, damage, force), SendMessageOptions.DontRequireReceiver);

                    if (sfxImpact.Length > 0)
                        audioManager.PlaySnd(sfxImpact[Random.Range(0, sfxImpact.Length)]);

                    if (impactObject)
                        Instantiate(impactObject, hit.point, Quaternion.LookRotation(-ray.direction));
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The Contains check keeps each collider in the list only once.
        if (other.gameObject.layer == enemyLayer)
            if (!colliders.Contains(other))
                colliders.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == enemyLayer)
            if (colliders.Contains(other))
                colliders.Remove(other);
    }
}
