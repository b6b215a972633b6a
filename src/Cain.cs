using UnityEngine;

/// <summary>
/// The boss CainChild turns into. Every sigilFrequency seconds it lights its sigils for sigilTime
/// seconds; while they are lit it takes no hits of its own, and only the tombstone's hits count.
/// </summary>
public class Cain : EnemyBase {
	private static Cain _instance;
	public static Cain Instance { get { if(_instance == null) _instance = (Cain)FindObjectOfType(typeof(Cain)); return _instance; } }

	public float sigilFrequency = 10.0f;
	public float sigilTime = 5.0f;
	[HideInInspector]
	public GameObject[] sigils;
	[HideInInspector]
	public bool sigilsActivated;
	[HideInInspector]
	public float restoreHealthValue;
	float sigilTimer;

	void Start() {
		base.Start();
		sigilTimer = sigilFrequency;
	}

	void Update() {
		sigilTimer -= Time.deltaTime;
		if(!dead && sigilTimer <= 0.0f) {
			sigilsActivated = !sigilsActivated;
			sigilTimer = sigilsActivated ? sigilTime : sigilFrequency;
			healthController.invincible = sigilsActivated;
			foreach(GameObject sigil in sigils) {
				sigil.SetActive(sigilsActivated);
			}
		}
		if(sigilsActivated) {
			healthController.health = restoreHealthValue;
		}
		else {
			restoreHealthValue = healthController.health;
		}
		base.Update();
	}

	// A reset destroys Cain (CainChild.OnReset); his sigils go out with him.
	public void OnReset() {
		base.OnReset();
		foreach(GameObject sigil in sigils) {
			sigil.SetActive(false);
		}
	}
}
