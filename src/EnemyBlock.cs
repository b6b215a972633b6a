/*
 * Spawns a group of enemy objects as its own children, keeps the group on the player's position
 * and rotation, and decides when the whole group is finished. Each spawned FlyingEnemyController
 * gets this block as owner and path source, and reports back through EnemyKilled and
 * EnemyDestroyed, while fired projectiles are counted through AddProjectile and RemoveProjectile.
 * The block destroys itself once no children and no projectiles remain, or when its timer runs
 * out.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyBlock : MonoBehaviour {
	public GameObject objectPrefab;
	public int objectCount = 1;
	public float attackDelay = 4f;
	public float firingRangeMin = 1.0f;
	public float firingRangeMax = 400f;
	public float firingDelay = 4f;
	public float firingRate = 1f;
	public int firingQuantity = 1;
	public int attackLoopMin = 4;
	public int attackLoopMax = 6;
	private int objectsRemaining;
	private int killCount;
	private int projectilesRemaining;
	private FlyingLevelManager flyingLevelManager;
	public float autoDestructTimer = 30f;
	public List<EnemyPath> pathEnter = new List<EnemyPath>();
	public List<EnemyPath> pathAttack = new List<EnemyPath>();
	public List<EnemyPath> pathExit = new List<EnemyPath>();
	[HideInInspector]
	public GameObject[] encounterObjects;
	[HideInInspector]
	public Vector3 scale;
	public int killReward;
	public int clusterBonus;
	private Transform playerTrans;
	
	void Awake() {
		playerTrans = LevelManager.Instance.playerTransform;
		// The block's own scale is stored and then reset to one, so the scale is applied to each
		// child instead of being multiplied through the parent.
		scale = transform.localScale;
		transform.localScale = Vector3.one;
		// Each child picks its entry path by index, so the count is capped at the number of entry
		// paths; for example 5 requested with 3 entry paths gives 3 children.
		if (objectCount > pathEnter.Count) {
			objectCount = pathEnter.Count;
		}
		objectsRemaining = objectCount;
		encounterObjects = new GameObject[objectCount];
		for (int i = 0; i < objectCount; i++) {
			encounterObjects[i] = Instantiate(objectPrefab, transform.position, Quaternion.identity) as GameObject;
			encounterObjects[i].transform.parent = transform;
			encounterObjects[i].transform.localScale = scale;
			FlyingEnemyController[] components = encounterObjects[i].GetComponentsInChildren<FlyingEnemyController>();
			foreach (FlyingEnemyController component in components) {
				component.owner = this;
				component.blockCurrent = this;
				// A lone child gets -1 so that SetPath picks a random path from each list instead
				// of always index 0.
				if (objectCount == 1) {
					component.objectNum = -1;
				}
				else {
					component.objectNum = i;
				}
			}
		}
	}
	
	void Update() {
		// Children are parented here, so they move in the player's frame.
		transform.position = playerTrans.position;
		transform.rotation = playerTrans.rotation;
		// The countdown only runs while positive; a starting value of zero or less means no timed
		// self-destruct.
		if (autoDestructTimer > 0f) {
			autoDestructTimer -= Time.deltaTime;
			if (autoDestructTimer <= 0f) {
				Destroy(gameObject);
			}
		}
	}
	
	//called by a child object of the block if it is killed
	public void EnemyKilled() {
		if (killCount < objectCount) {
			killCount++;
		}
	}
	
	//called by a child object of the block if it is destroyed
	public void EnemyDestroyed() {
		objectsRemaining--;
		// Both counters must reach zero, so the block lives on while projectiles from destroyed
		// children are still in flight.
		if (objectsRemaining <= 0 && projectilesRemaining <= 0) {
			Destroy(gameObject);
		}
	}
	
	//called when a child object of the block fires a projectile
	public void AddProjectile() {
		projectilesRemaining++;
	}
	
	public void RemoveProjectile() {
		projectilesRemaining--;
		if (projectilesRemaining <= 0 && objectsRemaining <= 0) {
			Destroy(gameObject);
		}
	}

	void OnDestroy() {
		if (FlyingLevelManager.Instance != null) {
			// Clearing both flags on any destruction, timed or not, marks the encounter as over.
			FlyingLevelManager.Instance.encounterStarted = false;
			FlyingLevelManager.Instance.encounterActive = false;
		}
	}
	
	public void AddEnemyPath(List<EnemyPath> enemyPaths) {
		// Inserting at Count appends a new default path to the end of the list.
		enemyPaths.Insert(enemyPaths.Count, new EnemyPath());
	}
	
	public void DeleteEnemyPath(List<EnemyPath> enemyPaths, int i) {
		enemyPaths.RemoveAt(i);
	}
}
