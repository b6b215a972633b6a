/*
 * A wall that animates open or closed to follow a key lock. It is open when the lock needs
 * nothing, or, with invertedLock, when the lock still needs something. Start snaps to the current
 * state. Update watches for changes and either switches at once or first runs a camera look,
 * waiting lookDelay and then until the camera settles on the action target. Sounds need
 * initialized, so nothing plays during the first Update.
 */
using UnityEngine;

public class Wall : MonoBehaviour {
	public bool invertedLock;
	public bool lookWhenOpen = true;
	public bool playSfx;
	public int lockNumber;
	public AudioClip[] sfxClose;
	public AudioClip[] sfxOpen;
	
	public bool lookWhenClose;
	public float lookDelay;
	float delayTimer;
	public GameObject[] lookTargets;
	public float[] lookTimes;
	public GameObject lookActionTarget;
	
	bool initialized;
	bool open;
	bool opened;
	bool look;
	bool looking;
	Animation myAnimation;
	KeyLock keyLock;
	
	void Start () {
		keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		
		myAnimation = GetComponentInChildren<Animation>();
		delayTimer = lookDelay;
		// Without an explicit action target, the last look target is the one the camera must
		// settle on.
		if (lookTargets.Length>0 && lookActionTarget==null) lookActionTarget = lookTargets[lookTargets.Length-1];
		if (!invertedLock && keyLock.required<=0 || invertedLock && keyLock.required>0) {
			open = true;
			opened = true;
			myAnimation.Play("open");
		} else {
			open = false;
			opened = false;
			myAnimation.Play("close");
		}
	}
	
	void Update () {
		if (look) {
			if (delayTimer > 0)
				delayTimer-=Time.deltaTime;
			else if (!looking) {
				looking = true;
				PlayerCamera.Instance.targetsLook = lookTargets;
				PlayerCamera.Instance.targetsFollow = lookTargets;
				PlayerCamera.Instance.targetsTime = lookTimes;
			} else if (lookTargets.Length==0 || (PlayerCamera.Instance.targetLook == lookActionTarget.transform && PlayerCamera.Instance.IsSettled())) {
				look = false;
				looking = false;
				// open already holds the new state here, so Open or Close applies it, and their
				// opened check skips repeats.
				if (open)
					Open();
				else
					Close();
			}
		}
		if (!invertedLock && keyLock.required<=0 || invertedLock && keyLock.required>0) {
			if (!open) {
				open = true;
				if (lookTargets.Length>0 && lookWhenOpen) Look();
				else Open ();
			}
		} else {
			if (open) {
				open = false;
				if (lookTargets.Length>0 && lookWhenClose) Look();
				else Close();
			}
		}
		initialized = true;
	}
	
	void Look () {
		look = true;
		looking = false;
		delayTimer = lookDelay;
	}
	
	void Open () {
		if (!opened) {
			open = true;
			opened = true;
			myAnimation.Play("open");
			if (playSfx && sfxOpen.Length>0 && initialized) AudioManager.Instance.PlaySnd(sfxOpen[Random.Range(0,sfxOpen.Length)]);
		}
	}
	void Close () {
		if (opened) {
			open = false;
			opened = false;
			myAnimation.Play("close");
			if (playSfx && sfxClose.Length>0 && initialized) AudioManager.Instance.PlaySnd(sfxClose[Random.Range(0,sfxClose.Length)]);
		}
	}
}
