using UnityEngine;

/// <summary>
/// Stages camera looks as a group of key locks open, with every lock except the last acting as a
/// trigger. When the camera is settled and idle, each newly opened lock disables input, waits out
/// its look delay, then hands its look and follow targets to PlayerCamera. When all but the last
/// lock are open, the last lock's targets are added, the lock is forced open after finalDelay, and
/// after finishDelay input is restored and the object destroyed.
/// </summary>
public class MultiLock : MonoBehaviour
{
	public int[] lockNumbers;
	public GameObject[] lookTargets;
	public GameObject[] followTargets;
	public float[] lookDelays;
	public float[] lookTimes;
	public float finalDelay;
	float finalTimer;
	public float finishDelay;
	float finishTimer;
	
	GameObject[] lookTargetsTemp;
	GameObject[] followTargetsTemp;
	float[] lookTimesTemp;
	
	int totalUnlocked;
	bool[] unlocked;
	
	LevelManager levelManager;
	
	bool looking;
	bool final;
    
    LevelItem currentLevel;
    	
    // Use this for initialization
    void Start () 
    {
		levelManager = LevelManager.Instance;
		currentLevel = levelManager.currentLevel;
		// Locks already open at Start are marked so they never trigger a look, and they count
		// toward totalUnlocked below.
		unlocked = new bool[lockNumbers.Length];
		
		for(int i = 0; i < lockNumbers.Length; i++)
		{
			unlocked[i] = currentLevel.keyLocks[lockNumbers[i]].required == 0;
		}
		
		finalTimer = finalDelay;
		finishTimer = finishDelay;
		
		for(int i = 0; i < lockNumbers.Length; i++)
		{
			if(currentLevel.keyLocks[lockNumbers[i]].required == 0)
			{
				totalUnlocked++;
			}
		}
    }
    
    // Update is called once per frame
    void Update () {
        
		if(final)
		{
			if(finalTimer > 0f)
			{
				finalTimer -= Time.deltaTime;
			}
			else
			{
				// Forcing the last lock open happens every frame until the finish timer ends.
				// Example: with four locks, opening the third one counted sets final.
				currentLevel.keyLocks[lockNumbers[lockNumbers.Length-1]].required = 0;
				
				if(finishTimer > 0f)
				{
					finishTimer -= Time.deltaTime;
				}
				else
				{					
					levelManager.disableInput = false;
					Destroy(this.gameObject);
				}
			}
		}
		else if(!PlayerCamera.Instance.IsLooking() && PlayerCamera.Instance.IsSettled())
		{
			if(looking)
			{
				// The look has finished once the camera is settled again, so input returns before
				// any further lock is checked.
				looking = false;
				levelManager.disableInput = false;
			}
			else
			{
				for(int i = 0; i < lockNumbers.Length; i++)
				{
					if(!unlocked[i] && currentLevel.keyLocks[lockNumbers[i]].required == 0)
					{
						levelManager.disableInput = true;
						
						if(lookDelays[i] > 0f)
						{
							// Delays are spent in place in the inspector array, so each lock's
							// delay only counts down once.
							lookDelays[i] -= Time.deltaTime;
						}
						else
						{
							looking = true;
							totalUnlocked++;
							unlocked[i] = true;
							
							if(totalUnlocked == lockNumbers.Length-1)
							{
								final = true;
							}
							
							// Two entries when final: the camera shows the lock that just opened,
							// then the last lock.
							int size = 1 + (final ? 1 : 0);
							lookTargetsTemp = new GameObject[size];
							followTargetsTemp = new GameObject[size];
							lookTimesTemp = new float[size];
							
							lookTargetsTemp[0] = lookTargets[i];
							followTargetsTemp[0] = followTargets[i];
							lookTimesTemp[0] = lookTimes[i];
							
							if(final)
							{
								int index = lockNumbers.Length-1;
								
								lookTargetsTemp[1] = lookTargets[index];
								followTargetsTemp[1] = followTargets[index];
								lookTimesTemp[1] = lookTimes[index];
							}
							
							// The camera reads these arrays; this component then waits for
							// IsLooking and IsSettled before its next step.
							PlayerCamera.Instance.targetsLook = lookTargetsTemp;
							PlayerCamera.Instance.targetsFollow = followTargetsTemp;
							PlayerCamera.Instance.targetsTime = lookTimesTemp;
						}
					}
				}
			}
		}
	}
}
