using UnityEngine;

/// <summary>
/// Holds the Harlot fight's shared health. Whenever every clone has gone, the clones and illusions
/// come back after appearDelay, each clone with the shared health and one, picked at random, the real one.
/// </summary>
public class HarlotController : MonoBehaviour {
	private static HarlotController _instance;
	public static HarlotController Instance { get { if(_instance == null) _instance = (HarlotController)FindObjectOfType(typeof(HarlotController)); return _instance; } }

	public string enemyName;
	public float maxHealth = 100.0f;
	public float appearDelay = 1.0f;
	public HarlotClone[] clones;
	public HarlotIllusion[] illusions;
	float health;
	float appearTimer;

	void OnEnable() {
		health = maxHealth;
		appearTimer = appearDelay;
	}

	void Update() {
		foreach(HarlotClone clone in clones) {
			if(clone.gameObject.activeSelf) {
				return;
			}
		}
		foreach(HarlotIllusion illusion in illusions) {
			if(illusion.gameObject.activeSelf) {
				illusion.Hide();
			}
		}
		appearTimer -= Time.deltaTime;
		if(health > 0.0f && appearTimer <= 0.0f) {
			appearTimer = appearDelay;
			foreach(HarlotIllusion illusion in illusions) {
				illusion.gameObject.SetActive(true);
			}
			foreach(HarlotClone clone in clones) {
				clone.gameObject.SetActive(true);
				clone.healthController.health = health;
			}
			clones[Random.Range(0, clones.Length)].SetIsReal(true);
		}
	}

	/// <summary>
	/// The clone's own health follows the shared one, so it reaches exactly 0 with the boss.
	/// </summary>
	public void GotHit(HarlotClone clone, float damage) {
		health = Mathf.Max(0.0f, health - damage);
		clone.healthController.health = health;
		LevelManager.Instance.ShowEnemyHealth(enemyName, health / maxHealth);
	}

	// Clones leave as they do when they vanish, so each comes back in its start state.
	void OnReset() {
		foreach(HarlotClone clone in clones) {
			clone.SendMessage("Teleport", SendMessageOptions.DontRequireReceiver);
		}
		foreach(HarlotIllusion illusion in illusions) {
			illusion.gameObject.SetActive(false);
		}
		gameObject.SetActive(false);
	}
}
