/*
 * Removes this object on the first frame the level's teleport is activated.
 */
using UnityEngine;

public class DestroyTeleportActivated:MonoBehaviour {
	private LevelItem currentLevel;
	
	void Start () {
		currentLevel = LevelManager.Instance.currentLevel;
	}
	
	void Update () {
		if(currentLevel.teleportActivated) {
			Destroy(gameObject);
		}
	}
}
