/*
 * Counts how many of three key locks have required at 0 and shows gates to match. With 0, both
 * gates are hidden; with 1, the left one shows; with 2 or 3, both show.
 */
using UnityEngine;

public class CatapultGate : MonoBehaviour {
	public float delay							=	0;
	float delayTimer							=	0;
	
	public int lockNumber1;
	public int lockNumber2;
	public int lockNumber3;
	
	public GameObject gateLeft;
	public GameObject gateRight;
	
	int state									=	0;
	/// <summary>
	/// Starting at -1 makes the first count differ, so the gates are set once even when no lock is
	/// open.
	/// </summary>
	int statePrev								=	-1;
	
	KeyLock keyLock1;
	KeyLock keyLock2;
	KeyLock keyLock3;
	// Use this for initialization
	void Start () {
		this.delayTimer = this.delay;
		this.keyLock1 = LevelManager.Instance.currentLevel.keyLocks[this.lockNumber1];
		this.keyLock2 = LevelManager.Instance.currentLevel.keyLocks[this.lockNumber2];
		this.keyLock3 = LevelManager.Instance.currentLevel.keyLocks[this.lockNumber3];
	}
	
	// Update is called once per frame
	void Update () {
		this.state = 0;
		if (this.keyLock1.required == 0)
			this.state++;
		if (this.keyLock2.required == 0)
			this.state++;
		if (this.keyLock3.required == 0)
			this.state++;
		
		// A new count is applied only after delay seconds while it differs. The timer is not
		// restarted if the count changes meanwhile. Delay also holds back the first setup.
		if (this.state != this.statePrev)
		{
			if (this.delayTimer > 0)
				this.delayTimer -= Time.deltaTime;
			else
			{
				this.statePrev = this.state;
				this.delayTimer = this.delay;
				
				if (this.state == 0)
				{
					this.gateLeft.SetActive(false);
					this.gateRight.SetActive(false);
				}
				else if (this.state == 1)
					this.gateLeft.SetActive(true);
				else
				{
					this.gateLeft.SetActive(true);
					this.gateRight.SetActive(true);
				}
			}
		}
	}
}
