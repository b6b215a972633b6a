using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns its sigils: summonTime seconds after the enemies they spawned are all gone, it raises them
/// again, and each one spawns a new enemy.
/// </summary>
public class LivingCurse : MonoBehaviour {
	public EnemySigil[] sigils;
	public float summonTime = 10.0f;
	public List<GameObject> enemyObjects = new List<GameObject>();
	float summonTimer;

	void Start() {
		summonTimer = summonTime;
		foreach(EnemySigil sigil in sigils) {
			sigil.owner = this;
		}
	}

	void Update() {
		enemyObjects.RemoveAll(enemy => enemy == null);
		if(enemyObjects.Count == 0) {
			summonTimer -= Time.deltaTime;
			if(summonTimer <= 0.0f) {
				summonTimer = summonTime;
				foreach(EnemySigil sigil in sigils) {
					sigil.gameObject.SetActive(true);
				}
			}
		}
	}

	public void AddEnemy(GameObject enemy) {
		enemyObjects.Add(enemy);
	}
}
