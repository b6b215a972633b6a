/*
 * Removes this object once the current level is marked completed.
 */
using UnityEngine;

public class DestroyLevelCompleted:MonoBehaviour {
	void Start () {
		if(LevelManager.Instance.currentLevel.completed) {
			Destroy(gameObject);
		}
	}
}
