/*
 * Runs an ordered puzzle across several towers, each identified by its sequenceNum. The static
 * currentSequenceNum holds the progress all towers share, and it is saved as the owned count of
 * key lock lockNumber. Touching the tower numbered one past the current progress advances the
 * progress. Touching any other inactive tower while progress is above zero sets it back to zero.
 * When progress reaches currentSequenceMax, the listed key locks are opened. Each frame, every
 * tower checks its own number against the shared progress, fades its runes and spins its column up
 * or down to match.
 */
using UnityEngine;

public class AfterlifeTower : MonoBehaviour {
	/// <summary>
	/// Shared by all towers. Once set, Update stops switching towers off when progress drops, and
	/// Activate skips its wrong-order reset.
	/// </summary>
	private static bool completed = false;
	public int[] keyForLocks;
	public GameObject[] sigils;

	static public int currentSequenceNum;	
	public static int lockNumber = 12;
	public static int currentSequenceMax = 7;	
	public Transform columnTrans;
	public GameObject[] runes;
	public Color runeColorActive;
	public Color runeColorInactive;
	public int sequenceNum;
	
	float rotationRate						=	0;
	public float rotationMax					=	1;
	public float rotationInc					=	.01f;
	Vector3 rotationVect						=	new Vector3 (0, 0, 0);
	
	public bool isActive						=	false;
	bool activeState							=	false;
	
	public bool cheat							=	false;

	public AudioClip correctSfx;
	public AudioClip wrongSfx;
	public AudioClip activeSfx;

	AudioSource activeSfxPtr;

	// Use this for initialization
	void Start () {
		// Restores saved progress, so with an owned count of 3, towers numbered 3 or lower start
		// active.
		currentSequenceNum = LevelManager.Instance.currentLevel.keyLocks[lockNumber].owned;
		foreach (GameObject rune in runes)
			iTween.ColorTo(rune, iTween.Hash("time", 0, "color", runeColorInactive));
		if (LevelManager.Instance.currentLevel.completed || LevelManager.Instance.currentLevel.teleportActivated) {
			AfterlifeTower.completed = true;
			this.isActive = true;
			this.activeSfxPtr = AudioManager.Instance.PlaySnd(this.activeSfx, this.transform, true);
		}else if(AfterlifeTower.currentSequenceNum >= this.sequenceNum)
		{
			this.isActive = true;
			this.activeSfxPtr = AudioManager.Instance.PlaySnd(this.activeSfx, this.transform, true);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (this.cheat)
		{
			Activate();
			this.cheat = false;
		}

		// Teleport deactivate if you die in the middle of the puzzle
		if (!AfterlifeTower.completed && this.isActive == true && AfterlifeTower.currentSequenceNum < this.sequenceNum) {

			this.isActive = false;
			if(this.activeSfxPtr != null)
			{
				this.activeSfxPtr.Stop();
				GameObject.Destroy(this.activeSfxPtr.gameObject);
				this.activeSfxPtr = null;
			}
		}

		// The tween starts only when the state changes, so a fade is not restarted every frame.
		if (this.activeState != this.isActive)
		{
			if (this.isActive)
				foreach (GameObject rune in runes)
					iTween.ColorTo(rune, iTween.Hash("time", 1, "color", runeColorActive));
			else
				foreach (GameObject rune in runes)
					iTween.ColorTo(rune, iTween.Hash("time", 1, "color", runeColorInactive));
			this.activeState = this.isActive;
		}
			
		// The spin speed changes by rotationInc each frame, not scaled by deltaTime. With the
		// defaults, reaching full speed from rest takes 100 frames at 0.01 each, and Rotate turns
		// by that many degrees per frame about y.
		if (this.isActive == true && this.rotationRate < this.rotationMax)
		{
			this.rotationRate += this.rotationInc;
			if (this.rotationRate > this.rotationMax)
				this.rotationRate = this.rotationMax;
		}
		else if (this.isActive == false && this.rotationRate > 0)
		{
			this.rotationRate -= this.rotationInc;
			if (this.rotationRate < 0)
				this.rotationRate = 0;
		}
		this.rotationVect.y = this.rotationRate;
		this.columnTrans.Rotate(this.rotationVect);


	}
	
	void OnTriggerEnter (Collider other){
		if(other.transform.tag == "Player")
			Activate();
	}

	void Activate()
	{
		// Only the next tower in order advances. At progress 2, only sequenceNum 3 passes.
		if (!this.isActive && this.sequenceNum == AfterlifeTower.currentSequenceNum + 1)
		{
			AfterlifeTower.currentSequenceNum = this.sequenceNum;
			// Saving the progress lets Start restore it when the level loads again.
			LevelManager.Instance.SetKeyOwnedPermanent(AfterlifeTower.lockNumber, AfterlifeTower.currentSequenceNum);

			// Puzzle complete
			if (AfterlifeTower.currentSequenceNum == AfterlifeTower.currentSequenceMax)
			{
				AfterlifeTower.completed = true;
				for(int i = 0; i < keyForLocks.Length; i++)
					LevelManager.Instance.currentLevel.keyLocks[keyForLocks[i]].required = 0;
			}
			
			this.isActive = true;
			AudioManager.Instance.PlaySnd(this.correctSfx);

			this.activeSfxPtr = AudioManager.Instance.PlaySnd(this.activeSfx, this.transform, true);

		}
		else if (!AfterlifeTower.completed && !this.isActive && AfterlifeTower.currentSequenceNum > 0 && this.sequenceNum != AfterlifeTower.currentSequenceNum + 1)
		{
			AfterlifeTower.currentSequenceNum = 0;
			LevelManager.Instance.SetKeyOwnedPermanent(AfterlifeTower.lockNumber, AfterlifeTower.currentSequenceNum);
			
			this.isActive = false;
			foreach(GameObject sigil in sigils)
				sigil.SetActive(true);
			AudioManager.Instance.PlaySnd(this.wrongSfx);
		}
	}

	/// <summary>
	/// Progress is cleared only when no lives remain; otherwise it is kept across a reset.
	/// </summary>
	void OnReset(){
		if(GameManager.Instance.lives == 0){
			AfterlifeTower.currentSequenceNum = 0;
			LevelManager.Instance.SetKeyOwnedPermanent(AfterlifeTower.lockNumber, AfterlifeTower.currentSequenceNum);
		}
	}
}
