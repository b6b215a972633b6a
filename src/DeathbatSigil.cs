/*
 * Opens a sigil when it is hit, or at Start if the level already records it as collected. After
 * the open animation stops, it records the sigil in the current level, the save data and the game
 * manager's level, and notifies the game manager. On a later frame it checks once whether every
 * sigil is set, and if so plays the completion sound and popup.
 */
using UnityEngine;

public class DeathbatSigil:MonoBehaviour {
	public int sigilNumber;

	public AudioClip sfxOpen;
	public AudioClip sfxComplete;

	private bool playAnimation;
	private bool playedAnimation;
	private bool checkedComplete;

	private Animation myAnimation;
	private HealthController healthController;
	private LevelManager levelManager;
	private LevelItem currentLevel;
	
	void Start() {
		levelManager = LevelManager.Instance;
		myAnimation = GetComponentInChildren<Animation>();
		currentLevel = levelManager.currentLevel;
		
		if(currentLevel.sigils[sigilNumber]) {
			// Setting this skips the completion popup for a sigil already collected before this
			// scene started.
			checkedComplete = true;
			Activate(false);
		}
	}
	
	void Update() {
		if(playAnimation && !myAnimation.isPlaying) {
			if(!playedAnimation) {
				playedAnimation = true;
				
				currentLevel.sigils[sigilNumber] = true;
				levelManager.saveLevel.sigils[sigilNumber] = true;
				if(GameManager.Instance.currentLevel != null)
					GameManager.Instance.currentLevel.sigils[sigilNumber] = true;
				
				GameManager.Instance.OpenedDeathbatChest();
			} else if(!checkedComplete) {
				// Runs at most once, on the frame after the recording step, because
				// checkedComplete is set before counting.
				int i, max = currentLevel.sigils.Length, count = 0;
				
				checkedComplete = true;
				for(i=0; i<max; i++) {
					if(currentLevel.sigils[i])
						count++;
				}
				
				if(count == max) {
					AudioManager.Instance.PlaySnd(sfxComplete);
					PopupPanel.Instance.DoPopup("SIGILS_COMPLETE");
				}
			}
		}
	}
	
	void OnHit(RayAndHit rayAndHit) {
		Activate(true);
	}

	void Activate(bool hit) {
		// playAnimation guards against repeats, so later hits do nothing. Only a real hit plays
		// the sound and counts the sigil.
		if(!playAnimation) {
			if(hit) {
				AudioManager.Instance.PlaySnd(sfxOpen);
				levelManager.CollectSigil();
			}
			
			playAnimation = true;
			myAnimation.Play();
			// Layer 0 and the removed ActivateIt child take effect even when the sigil is restored
			// at Start.
			gameObject.layer = 0;
			Destroy(GetComponentInChildren<ActivateIt>().gameObject);
		}
	}
}
