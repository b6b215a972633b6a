/*
 * Opens a gate when its key lock needs no more keys, and closes it again if keys become required.
 * A gate that starts unlocked, or has a negative lock number, opens in Start without delay, sound
 * or camera tour. Otherwise Update waits for the delay and optionally passes lookTargets and
 * lookTimes to the camera, opening once it settles on the last target. Entering the trigger as the
 * player spends one key.
 */
using UnityEngine;

public class Gate:MonoBehaviour {
	public int lockNumber;
	public float delay;
	private float delayTimer;
	public AudioClip[] sfxOpen;

	public GameObject[] lookTargets;
	public float[] lookTimes;
	private bool played;
	private bool looking;

	private bool opened;

	private Animation myAnimation;
	private KeyLock keyLock;
	
	void Start() {
		if(lockNumber >= 0) {
			keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		}
		
		myAnimation = GetComponentInChildren<Animation>();
		if(lockNumber < 0 || keyLock.required <= 0) {
			// played and opened are set directly instead of calling Open, so no sound plays here.
			played = true;
			opened = true;
			myAnimation.Play();
		}
		
		delayTimer = delay;
	}
	
	void Update() {
		if (!opened) {
			// A negative lock number skips keyLock, which stays null in that case.
			if(lockNumber < 0 || keyLock.required <= 0) {
				if (delayTimer > 0) {
					delayTimer -= Time.deltaTime;
				} else if (!played) {
					played = true;
					
					if (lookTargets.Length > 0) {
						looking = true;
						PlayerCamera.Instance.targetsLook = lookTargets;
						PlayerCamera.Instance.targetsFollow = lookTargets;
						PlayerCamera.Instance.targetsTime = lookTimes;
					} else {
						Open();
					}
				} else if (looking) {
					// The gate opens only once the camera is looking at the last target and
					// reports settled.
					if (lookTargets.Length == 0 || (PlayerCamera.Instance.targetLook == lookTargets[lookTargets.Length - 1].transform && PlayerCamera.Instance.IsSettled())) {
						Open();
					}
				}
			}
		}
		
		// Keys becoming required again after opening closes the gate.
		if(opened && lockNumber >= 0 && keyLock.required > 0) {
			Close();
		}
	}
	
	private void Open() {
		opened = true;
		myAnimation.Play();
		if(sfxOpen.Length > 0 && lockNumber >= 0) {
			AudioManager.Instance.PlaySnd(sfxOpen[Random.Range(0, sfxOpen.Length)]);
		}
	}
	
	private void Close() {
		// Without a close clip, the gate stays open and keeps its flags.
		if(myAnimation["close"] != null) {
			opened = false;
			played = false;
			myAnimation.Play("close");
			if(sfxOpen.Length > 0 && lockNumber >= 0) {
				AudioManager.Instance.PlaySnd(sfxOpen[Random.Range(0, sfxOpen.Length)]);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		// One key is taken per entry while the lock needs keys, unlike CrystalLock, which takes every owned key.
		if(lockNumber >= 0 && lockNumber < LevelManager.Instance.currentLevel.keyLocks.Length && keyLock.owned > 0 && keyLock.required > 0 && other.transform.tag == "Player") {
			LevelManager.Instance.ActiveKeySet(string.Empty);
			// For example, owned 2 and required 3 becomes owned 1 and required 2 after one entry.
			keyLock.owned--;
			keyLock.required--;
		}
	}
	
	void OnReset() {
		// Clearing played lets the sequence run again when the lock next needs no keys. delayTimer
		// is not reset here.
		if (played && lockNumber >= 0 && keyLock.required > 0) {
			played = false;
		}
	}
}
