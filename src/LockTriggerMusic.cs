/*
 * Plays miniboss music while its key lock still needs keys, and fades the music out to restart
 * once required drops to zero or below. After OnReset it skips waitReset Update calls, two by
 * default, before checking the lock again.
 */
using UnityEngine;

public class LockTriggerMusic : MonoBehaviour {

	public int lockNumber = -1;
	public AudioClip sfxMusic;
	
	bool musicStarted = false;
	KeyLock keyLock;
	int waitReset = 2;
	int waitResetCount = 0;
	
	// Use this for initialization
	void Start () {
		if(lockNumber < 0)
		{
			// Destroy(this) removes only this component, so Update never runs with a null keyLock.
			Destroy(this);
		}
		else
		{
			keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(waitResetCount > 0)
		{
			waitResetCount--;
		}
		else
		{
			if(!musicStarted && keyLock.required > 0)
			{	
				musicStarted = true;
				LevelManager.Instance.PlayMinibossMusic(sfxMusic);
			}
			
			if(musicStarted && keyLock.required <= 0)
			{
				musicStarted = false;
				LevelManager.Instance.FadeMusicOutRestart();
			}
		}
	}
	
	void OnReset()
	{
		musicStarted = false;
		waitResetCount = waitReset;
	}
}
