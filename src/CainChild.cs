/*
 * Stages the figure that turns into the Cain boss. It idles, starts intro music once its dialog
 * starts talking, and after DoTransform plays a sped-up transform animation with two timed sound
 * cues. When that animation ends, it moves and turns the player, spawns the boss, passes it the
 * sigils, links it to the tombstone and shuts the dialog off. OnEnable after the first Start fades
 * music and sets this key lock's requirement to 1. OnReset removes the boss, restores idle and
 * dialog, sets the requirement back to 0 and deactivates the object through DisableOutsideRadius.
 */
using UnityEngine;

//////////////////////////////////////////////////
// Cain Transformation Object - part one
// manages animation and transformation into boss Cain
//////////////////////////////////////////////////

public class CainChild : MonoBehaviour {
	
	public int keyNumber;
	public float transformStartSfxTime;
	float transformStartSfxTimer;
	public float transformSpikesSfxTime;
	float transformSpikesSfxTimer;
	
	public AudioClip transformStartSfx;
	public AudioClip transformSpikesSfx;
	public AudioClip screamSfx;
	public AudioClip introMusic;
	
	public string animIdle;
	public string animTransform;
	
	public CainTombstone tombstone;
	public GameObject cainBossPrefab;
	public Transform cainBossPos;
	GameObject cainBossObj;
	public GameObject[] sigils;
	
	public Transform playerMoveTo;
	
	bool dialogMusicPlayed;
	Animation myAnimation;
	DialogTrigger dialogTrigger;
	DialogAnim dialogAnim;
	bool transforming;
	
	//to avoid start being called when enabling after updating level
	bool initialized;
	
	
	void OnEnable() {
		// OnEnable also fires before Start on first activation, so the flag limits these steps to
		// later re-enables.
		if ( initialized ) {
			LevelManager.Instance.FadeMusicOut();
			
			LevelManager.Instance.currentLevel.keyLocks[ keyNumber ].required = 1;
		}
	}
	
	
	void Start() {
		initialized = true;
		
		dialogTrigger = gameObject.GetComponentInChildren<DialogTrigger>();
		dialogAnim = gameObject.GetComponentInChildren<DialogAnim>();
		
		myAnimation = GetComponentInChildren<Animation>();
		
		myAnimation[ animIdle ].wrapMode = WrapMode.Loop;
		myAnimation.Play( animIdle );
		
		myAnimation[ animTransform ].wrapMode = WrapMode.Once;
		myAnimation[ animTransform ].speed = 2;
	}
	
	
	void DoTransform() {
		transforming = true;
		
		// Each cue plays once, when its timer crosses zero; a time of 0 means that sound never
		// plays.
		transformStartSfxTimer = transformStartSfxTime;
		transformSpikesSfxTimer = transformSpikesSfxTime;
		
		myAnimation.CrossFade( animTransform );
		
		LevelManager.Instance.PlayBossMusic();		
	}
	
	
	void Update() {
		if ( dialogAnim.talking && !dialogMusicPlayed ) {
			dialogMusicPlayed = true;
			
			LevelManager.Instance.PlayMinibossMusic( introMusic );
		}
		
		// animTransform plays once, so this block runs a single time after it finishes, and
		// clearing the flag stops it repeating.
		if ( transforming && !myAnimation.IsPlaying( animTransform ) ) {
			transforming = false;
			
			if ( PlayerCamera.Instance.isLooking ) {
				PlayerCamera.Instance.LookNext();
			}
			
			if ( playerMoveTo != null ) {
				LevelManager.Instance.playerTransform.position = playerMoveTo.position;
				playerMoveTo.LookAt( transform );
				Quaternion q = playerMoveTo.rotation;
				// Zeroing x and z keeps the player's turn around the vertical axis.
				q.x = 0;
				q.z = 0;
				LevelManager.Instance.playerTransform.rotation = q;
			}
			
			cainBossObj = Instantiate( cainBossPrefab, cainBossPos.position, cainBossPos.rotation ) as GameObject;
			
			if ( cainBossObj != null ) {
				tombstone.cainObj = cainBossObj.GetComponent<Cain>();
				Cain cain = cainBossObj.GetComponent<Cain>();
				if ( cain != null ) {
					cain.sigils = sigils;
				}
			}
			dialogTrigger.gameObject.SetActive( false );
			dialogAnim.enabled = false;
		}
		
		if ( transformStartSfxTimer > 0 ) {
			transformStartSfxTimer -= Time.deltaTime;
			if ( transformStartSfxTimer <= 0 ) {
				AudioManager.Instance.PlaySnd( transformStartSfx );
			}
		}
		if ( transformSpikesSfxTimer > 0 ) {
			transformSpikesSfxTimer -= Time.deltaTime;
			if ( transformSpikesSfxTimer <= 0 ) {
				AudioManager.Instance.PlaySnd( transformSpikesSfx );
				AudioManager.Instance.PlaySnd( screamSfx );
			}
		}
	}
	
	void OnReset() {
		if ( cainBossObj != null ) {
			Destroy( cainBossObj );
			cainBossObj = null;
		}
		
		dialogMusicPlayed = false;
		
		dialogTrigger.gameObject.SetActive( true );
		// The dialog restarts from state 0, and with dialogMusicPlayed cleared, the intro music
		// can play again.
		dialogTrigger.state = 0;
		dialogAnim.enabled = true;
		
		myAnimation.Play( animIdle );
		
		LevelManager.Instance.currentLevel.keyLocks[ keyNumber ].required = 0;
		
		this.GetComponentInChildren<DisableOutsideRadius>().Disable();
	}
}
