/*
 * Removes this object as soon as its key lock needs no more keys. With a negative lock number no
 * lock is looked up, so the object stays.
 */
using UnityEngine;

public class DestroyWhenUnlocked:MonoBehaviour {
	public int lockNumber;
	private KeyLock keyLock;

	void Start() {
		if(lockNumber >= 0) {
			keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		}
	}
	
	void Update() {
		if(keyLock != null && keyLock.required <= 0) {
			Destroy(gameObject);
		}
	}
}
