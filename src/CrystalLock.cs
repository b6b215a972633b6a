/*
 * Hides a set of key objects while any of their key locks still needs keys, then reveals them one
 * by one as the locks open. Start reads the level's lock table and removes this component outright
 * when every lock is already open. Update watches each lock, holds player input off while reveals
 * are pending and releases it once the camera has settled on this object. OnTriggerEnter spends
 * the player's owned keys on every listed lock. A negative lock number counts as already open.
 */
using UnityEngine;

public class CrystalLock:MonoBehaviour {
	public int[] lockNumber;
	public GameObject[] keyObject;
	public float delay;

	public AudioClip sfxUnlock;
	public AudioClip sfxComplete;

	public string[] messages;

	private bool initialized;
	private int unlockedCount;
	private bool[] unlocked;

	private LevelItem currentLevel;

	void Start() {
		currentLevel = LevelManager.Instance.currentLevel;
		unlocked = new bool[lockNumber.Length];

		int openCount = 0;
		for(int i=0; i<lockNumber.Length; i++) {
			// A negative lock number is tested first, so it never indexes the lock table.
			if(lockNumber[i] < 0 || currentLevel.keyLocks[lockNumber[i]].required <= 0) {
				openCount++;
			}
		}

		// Only the component is destroyed here, so the key objects stay in whatever active state
		// the scene gave them.
		if(openCount == lockNumber.Length) {
			Destroy(this);
		} else {
			for(int i=0; i<lockNumber.Length; i++) {
				keyObject[i].SetActive(false);
			}
		}
	}
	
	void Update() {
		for(int i=0; i<lockNumber.Length; i++) {
			if(lockNumber[i] < 0 || currentLevel.keyLocks[lockNumber[i]].required <= 0)	{
				if(!unlocked[i]) {
					LevelManager.Instance.disableInput = true;
					
					// The delay is one shared countdown, not one per lock. After it reaches zero
					// once, any lock that opens later reveals on its next frame.
					if(delay > 0) {
						delay -= Time.deltaTime;
					} else {
						unlockedCount++;
						unlocked[i] = true;
						if(i < messages.Length)	LevelManager.Instance.BroadcastMessageAll(messages[i]);
						keyObject[i].SetActive(true);
						
						// initialized is still false during the first Update, so locks revealed in
						// that frame play no sound.
						if(initialized) {
							if(unlockedCount == lockNumber.Length && sfxComplete != null) {
								LevelManager.Instance.PlayMusicTag(sfxComplete);
							} else if(sfxUnlock != null && lockNumber[i] >= 0) {
								AudioManager.Instance.PlaySnd(sfxUnlock);
							}
						}
					} //else
				} //if not unlocked
			} //if all keys needed
		} //for each lock
		
		if(LevelManager.Instance.disableInput && PlayerCamera.Instance.targetLook == transform && PlayerCamera.Instance.IsSettled()) {
			LevelManager.Instance.disableInput = false;
		}
		
		initialized = true;
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.transform.tag == "Player") {
			for(int i=0; i<lockNumber.Length; i++) {
				if(lockNumber[i] >= 0 && lockNumber[i] < currentLevel.keyLocks.Length) {
					LevelManager.Instance.ActiveKeySet(string.Empty);
					// Every owned key goes to this lock, even past zero required. For example,
					// owned 3 and required 2 ends as owned 0 and required -1.
					while(currentLevel.keyLocks[lockNumber[i]].owned > 0) {
						currentLevel.keyLocks[lockNumber[i]].owned--;
						currentLevel.keyLocks[lockNumber[i]].required--;
					}
				}
			}
		}
	}
}
