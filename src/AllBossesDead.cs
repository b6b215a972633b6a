using UnityEngine;

/// <summary>
/// Waits until every listed lock needs nothing, then after portalDelay seconds clears unlockNumber
/// and removes itself.
/// </summary>
public class AllBossesDead : MonoBehaviour {
	public int unlockNumber;
	public int[] lockNumbers;
	public float portalDelay					=	5;
	public AudioClip sfxPortalOpen;
	public AudioClip sfxBossLaugh;
	bool initialized							=	false;
	
	bool completed								=	false;
	LevelItem currentLevel;
	// Use this for initialization
	void Start () {
		currentLevel = LevelManager.Instance.currentLevel;
	}
	
	// Update is called once per frame
	void Update () {
		if (!completed)
		{
			int count = 0;
			for (int i = 0; i < lockNumbers.Length; i++)
				count += currentLevel.keyLocks[lockNumbers[i]].required;

			// Count down boss health to trigger portal
			if (count == 0)
				completed = true;
		}
		
		if (completed)
		{
			if (portalDelay > 0)
				portalDelay -= Time.deltaTime;
			else
			{
				// Sounds play only if an Update saw a boss still alive, so a level loaded with the
				// bosses already dead opens the portal silently.
				if (initialized)
				{
					if (sfxPortalOpen != null)
						AudioManager.Instance.PlaySnd(sfxPortalOpen);
					if (sfxBossLaugh != null)
						AudioManager.Instance.PlaySnd(sfxBossLaugh);
				}
				currentLevel.keyLocks[unlockNumber].required = 0;
				GameObject.Destroy(this.gameObject);
			}
		}
		
		if (!completed)
			initialized = true;
	}
}
