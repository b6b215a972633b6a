/*
 * Watches one key lock of the current level and plays an activation once no keys are required: a
 * sound, an optional iTween rotation, then Activated for the reveal, animation and second sound,
 * and finally a delayed effect spawn. If the lock is already open at Start, the end state is
 * applied at once with a zero-time rotation, and no sounds or effect play.
 */
using UnityEngine;

public class ActivateUnlocked : MonoBehaviour 
{
	public AudioClip sfxActivate;
	public AudioClip sfxActivated;

	public int lockNumber;

	private bool activated;

	private KeyLock keyLock;

	public float activateTime;
	public Vector3 rotateTo;

	public GameObject makeVisible;
	public GameObject playAnimObj;

	public float effectDelay;
	private bool effectDone;
	public GameObject effectObj;
	public Transform effectPos;

	void Start () 
	{
		keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		if (keyLock.required == 0) 
		{
			activated = true;
			effectDone = true;
			if (makeVisible != null) 
			{
				makeVisible.SetActive(true);
			}
			if (playAnimObj != null) 
			{
				playAnimObj.animation.Play();
			}
			iTween.RotateTo(gameObject, iTween.Hash("time", 0, "rotation", rotateTo));
		}
		else if (makeVisible != null) 
		{
			makeVisible.SetActive(false);
		}
	}
	
	void Update () 
	{
		if (!activated && keyLock.required == 0) 
		{
			activated = true;
			if (sfxActivate != null) 
			{
				AudioManager.Instance.PlaySnd(sfxActivate);
			}
			// A zero rotateTo means no turn, so Activated runs straight away instead of as the
			// tween's onComplete callback.
			if (rotateTo.magnitude != 0)
			{
				iTween.RotateTo(gameObject, iTween.Hash("time", activateTime, "rotation", rotateTo,
					"easetype", iTween.EaseType.linear,
					"onComplete", "Activated", "onCompleteTarget", gameObject));
			}
			else
			{
				Activated();
			}
		}

		if (activated && !effectDone && effectObj != null) 
		{
			// effectDelay itself is counted down, so the configured delay is used up after one
			// activation.
			if (effectDelay > 0)
			{
				effectDelay -= Time.deltaTime;
			}
			else
			{
				effectDone = true;
				Instantiate(effectObj, effectPos.position, Quaternion.identity);
			}
		}
	}

	void Activated ()
	{
		if (makeVisible != null) 
		{
			makeVisible.SetActive(true);
		}
		if (playAnimObj != null) 
		{
			playAnimObj.animation.Play();
		}
		if (sfxActivated != null) 
		{
			AudioManager.Instance.PlaySnd(sfxActivated);
		}
	}
}
