/*
 * Keeps a health value for its object and turns hits, received as the OnHit message, into damage,
 * feedback and an OnGotHit or ShowHit message to the object's other components. Start caches
 * renderers and their materials so a hit can swap in flashMaterial and Update can restore the
 * originals after a short flash. Update also counts down hit timers, heals living objects and
 * fades a billboarded life bar that each hit makes opaque again.
 */
using UnityEngine;

public class HealthController : MonoBehaviour
{
    public enum PopupValuePosition
    {
        COLLIDER_TOP,
        COLLISION_POINT,
        OFFSET,
    }

    public bool invincible;
    public float maxHealth = 100;
    public float health;
    public float healingSpeed;
    public float invincibleTimer;
    public float delayBetweenGethits = 1.0f;
    public bool takeDamageBetweenHits = true;
    public float addForce;
    public PopupValuePosition popupValuePosition;
    public Vector3 popupValueOffset;
    public Color popupColor = Color.white;
    public GameObject popupValue;
    public GameObject hitParticles;
    public GameObject deathParticles;
    public AudioClip[] sfxImpact;

    [HideInInspector]
    public float damage;
    float gethitDelay;
    public UIProgressBar lifeBar;
    Transform lifeBarTransform;
    public bool lifeBarBillboarded = true;

    PlayerCamera playerCamera;
    LevelManager levelManager;
    AudioManager audioManager;

    public GameObject flashRoot;
    public Material flashMaterial;
    Material[] savedMaterials;
    Renderer[] renderers;
    float flashTimer;

    float renderHeight;

    public float normalizedHealth
    {
        get
        {
            return health / maxHealth;
        }
    }

    void Awake()
    {
        // Filled in Awake so health is full before any Start reads it.
        health = maxHealth;
    }

    void Start()
    {
        playerCamera = PlayerCamera.Instance;
        levelManager = LevelManager.Instance;
        audioManager = AudioManager.Instance;

        // A billboarded bar starts transparent and appears only after a hit.
        if (lifeBar != null && lifeBarBillboarded)
        {
            lifeBarTransform = lifeBar.transform;
            Color color = lifeBar.Color;
            color.a = 0;
            lifeBar.SetColor(color);
        }

        if (flashRoot == null)
        {
            renderers = GetComponentsInChildren<Renderer>();
        }
        else
        {
            renderers = flashRoot.GetComponentsInChildren<Renderer>();
        }

        if (renderers != null)
        {
            int numRenderers = 0;
            foreach (Renderer renderer in renderers)
            {
                // renderHeight becomes the largest half-height among the renderers and lifts
                // COLLIDER_TOP popups above the pivot.
                if (renderer.bounds.extents.y > renderHeight)
                {
                    renderHeight = renderer.bounds.extents.y;
                }
                numRenderers++;
            }
            // savedMaterials matches renderers by index, which RestoreColor relies on.
            savedMaterials = new Material[numRenderers];

            int index = 0;
            foreach (Renderer renderer in renderers)
            {
                savedMaterials[index++] = renderer.material;
            }
        }
    }

    void Update()
    {
        if (flashTimer > 0)
        {
            flashTimer -= Time.deltaTime;
            if (flashTimer <= 0)
            {
                RestoreColor();
            }
        }

        invincibleTimer = Mathf.Max(0, invincibleTimer - Time.deltaTime);
        gethitDelay = Mathf.Max(0, gethitDelay - Time.deltaTime);
        // Timers tick before this check; healing and the bar are skipped while paused.
        if (Time.deltaTime == 0 || Time.timeScale == 0)
        {
            return;
        }

        // Only living objects heal, so health that reached zero stays there; the clamp keeps it
        // within 0 to maxHealth.
        if (health > 0)
        {
            health += Time.deltaTime * healingSpeed;
        }
        health = Mathf.Clamp(health, 0, maxHealth);

        if (lifeBar != null)
        {
            lifeBar.Value = health / maxHealth;
            if (lifeBarBillboarded)
            {
                lifeBarTransform.LookAt(lifeBarTransform.position + playerCamera.transform.rotation * Vector3.forward, playerCamera.transform.rotation * Vector3.up);
                Color color = lifeBar.Color;
                if (health > 0)
                {
                    // Alpha drops 0.5 per second, so a bar set to 1 by a hit fades out in two
                    // seconds.
                    color.a = Mathf.Max(color.a - Time.deltaTime * 0.5f, 0);
                    lifeBar.SetColor(color);
                }
                else if (color.a != 0f)
                {
                    color.a = 0;
                    lifeBar.SetColor(color);
                }
            }
        }
    }

    void RestoreColor()
    {
        if (renderers != null)
        {
            int index = 0;
            foreach (Renderer renderer in renderers)
            {
                renderer.material = savedMaterials[index++];
            }
        }
    }

    void OnHit(RayAndHit rayAndHit)
    {
        if (invincible || levelManager.disableInput)
        {
            return;
        }

        // Negative damage means a kill: it becomes the current health and skips the zero-health,
        // invincibility-timer and between-hits checks, though invincible and disabled input still
        // block it. For example health 40 with damage -1 deals 40.
        if (rayAndHit.damage < 0f)
        {
            rayAndHit.damage = health;
        }
        else
        {
            if (health == 0 || invincibleTimer > 0 || (!takeDamageBetweenHits && gethitDelay > 0))
            {
                return;
            }
        }

        if (sfxImpact.Length > 0)
        {
            audioManager.PlaySnd(sfxImpact[Random.Range(0, sfxImpact.Length)]);
        }

        float healthBefore = health;
        // Capped at remaining health: health 30 hit for 50 takes 30, ends at exactly 0 and shows
        // -30.
        damage = Mathf.Min(health, rayAndHit.damage);
        health -= damage;

        if (renderers != null && flashMaterial != null)
        {
            foreach (Renderer renderer in renderers)
            {
                renderer.material = flashMaterial;
            }
            // Update restores the saved materials once this flash runs out.
            flashTimer = 0.05f;
        }

        if (popupValue && damage > 0f)
        {
            Vector3 pos;

            if (popupValuePosition == PopupValuePosition.COLLIDER_TOP)
            {
                pos = transform.position;
                if (collider != null)
                {
                    pos.y += renderHeight;
                }
            }
            else if (popupValuePosition == PopupValuePosition.COLLISION_POINT)
            {
                pos = rayAndHit.hit.point;
            }
            else
            {
                pos = transform.position + popupValueOffset;
            }

            GameObject valueObject = Instantiate(popupValue, pos, transform.rotation) as GameObject;
            valueObject.transform.parent = transform;
            PopupValue valueText = valueObject.GetComponent<PopupValue>();
            valueText.text = "-" + damage.ToString();
            valueText.color = popupColor;
        }

        // Death effects play only on the hit that takes health from above zero to zero.
        if (healthBefore > 0 && health == 0f)
        {
            if (lifeBar != null)
            {
                lifeBar.gameObject.SetActive(false);
            }

            if (deathParticles)
            {
                Instantiate(deathParticles, transform.position, transform.rotation);
            }
        }
        else if (hitParticles)
        {
            Instantiate(hitParticles, rayAndHit.hit.point, Quaternion.LookRotation(-rayAndHit.ray.direction));
        }

        if (lifeBar != null && lifeBarBillboarded && health > 0)
        {
            Color color = lifeBar.Color;
            color.a = 1;
            lifeBar.SetColor(color);
        }

        // OnGotHit goes out at most once per delayBetweenGethits, plus on any fatal hit; with a
        // delay of 1, hits at 0, 0.4 and 1.1 seconds send OnGotHit, ShowHit, OnGotHit. In-between
        // hits reach here only when takeDamageBetweenHits is set.
        if (gethitDelay == 0 || health == 0)
        {
            gethitDelay = delayBetweenGethits;
            SendMessage("OnGotHit", rayAndHit, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            SendMessage("ShowHit", rayAndHit, SendMessageOptions.DontRequireReceiver);
        }

        if (rigidbody != null)
        {
            // Only the horizontal part of the ray is used, so knockback never pushes up or down.
            Vector3 force = new Vector3(rayAndHit.ray.direction.x, 0f, rayAndHit.ray.direction.z);
            rigidbody.AddForce(force * rayAndHit.force, ForceMode.Impulse);
        }
    }
}
