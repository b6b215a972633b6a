using UnityEngine;
using System.Collections;

public class LevelManager : MonoBehaviour
{
	private static LevelManager _instance;
	
	public static LevelManager Instance
	{
		get
		{
			if(_instance == null) _instance = (LevelManager)FindObjectOfType(typeof(LevelManager));
			return _instance;
		}
	}
	
	[HideInInspector] public LevelItem saveLevel;
	[HideInInspector] public LevelItem currentLevel;
	[HideInInspector] public Transform playerTransform;
	[HideInInspector] public GameObject playerObject;
	public Transform taskTarget;
	public Behaviour cameraPosNav;
	
	public bool disableInput;
	public bool disableEnemies;
	public bool disablePause;
	public bool dialogActive;
	public bool paused;
	public bool portalActive;
	[HideInInspector] public bool inputMelee;
	[HideInInspector] public bool inputMagic;
	
	public int limitedEnemyMax;
	[HideInInspector] public int limitedEnemyCount;
	[HideInInspector] public int coinsCollected;
	[HideInInspector] public int enemiesKilled;
	[HideInInspector] public int enemiesKilledPoints;
	
	public UIButton meleeButton;
	public UIButton magicButton;
	public UIProgressBar chargeMagic;
	public PackedSprite weaponIconSprite;
	public PackedSprite consumableIconSprite;
	public SpriteText consumableQuantity;
	public PackedSprite keyIconSprite;
	public PackedSprite sigilIconSprite;
	public UIProgressBar enemyHealthBar;
	public SpriteText enemyNameText;
	public SpriteText tallyText;
	public PauseManager pauseMenu;
	
	public AudioClip music;
	public AudioClip bossMusic;
	public AudioClip sfxButtonPress;
	public float musicVolume = 1.0f;
	public float musicFadeTime = 2.0f;
	public float fadeTime = 0.5f;
	
	AudioSource musicPtr;
	string sceneToLoad;
	
	// The wallet is GameManager's, so coins picked up in a level are saved with it.
	public int coins
	{
		get { return GameManager.Instance.coins; }
		set { GameManager.Instance.coins = value; }
	}
	
	// currentLevel is the working copy: its arrays are shared with saveLevel, but its key locks are
	// its own, so only UnlockPermanent and SetKeyOwnedPermanent make lock changes outlive the visit.
	void Awake()
	{
		GameManager gm = GameManager.Instance;
		
		saveLevel = gm.GetCurrentLevelItem();
		currentLevel = saveLevel.Copy();
		currentLevel.keyLocks = new KeyLock[saveLevel.keyLocks.Length];
		
		for(int counter = 0; counter < saveLevel.keyLocks.Length; counter++)
		{
			currentLevel.keyLocks[counter] = new KeyLock();
			currentLevel.keyLocks[counter].name = saveLevel.keyLocks[counter].name;
			currentLevel.keyLocks[counter].required = saveLevel.keyLocks[counter].required;
			currentLevel.keyLocks[counter].owned = saveLevel.keyLocks[counter].owned;
		}
		
		// a hero placed in the scene is kept, otherwise the active player is spawned here
		if(PlayerController.Instance != null)
		{
			playerObject = PlayerController.Instance.gameObject;
			playerTransform = playerObject.transform;
			gm.SetActiveWeapon(gm.weaponName);
		}
		else
		{
			gm.SetActivePlayer(gm.playerName, PlayerController.State.HIDDEN);
		}
		
		gm.SetActiveConsumable(gm.consumableName);
		ResetPlayer();
	}
	
	// The level's nightmare and language textures and lightmaps are swapped in as it starts.
	void Start()
	{
		GameManager.Instance.CheckTextureSwap();
		GameManager.Instance.CheckLightmapSwap();
		iTween.CameraFadeAdd();
		RestartMusic();
	}
	
	void Update()
	{
		inputMelee = !disableInput && meleeButton.controlState == UIButton.CONTROL_STATE.ACTIVE;
		inputMagic = !disableInput && magicButton.controlState == UIButton.CONTROL_STATE.ACTIVE;
	}
	
	// PLAYER AND HUD ========================================
	
	// Replaces the hero with the active player's prefab (the flying one in the flying level), where
	// the old hero stood, and gives it the active weapon.
	public void ActivePlayerSet(PlayerController.State state)
	{
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		
		if(playerObject != null)
		{
			position = playerTransform.position;
			rotation = playerTransform.rotation;
			Destroy(playerObject);
		}
		
		PlayerItem player = GameManager.Instance.activePlayer;
		string prefabName = FlyingLevelManager.Instance != null ? player._prefabFlyingName : player._prefabName;
		
		playerObject = (GameObject)Instantiate(Resources.Load(prefabName), position, rotation);
		playerTransform = playerObject.transform;
		playerObject.GetComponent<PlayerController>().stateNext = state;
		
		GameManager.Instance.SetActiveWeapon(GameManager.Instance.weaponName);
	}
	
	public void ActiveWeaponSet()
	{
		playerObject.GetComponent<PlayerController>().ActiveWeaponSet();
		weaponIconSprite.PlayAnim(GameManager.Instance.activeWeapon.animName);
	}
	
	public void ActiveConsumableSet()
	{
		ConsumableItem consumable = GameManager.Instance.activeConsumable;
		
		consumableIconSprite.gameObject.SetActive(consumable != null);
		consumableQuantity.gameObject.SetActive(consumable != null);
		
		if(consumable != null)
		{
			consumableIconSprite.PlayAnim(consumable.animName);
			consumableQuantity.Text = consumable.quantity.ToString();
		}
	}
	
	public void ActiveKeySet(string keyName)
	{
		keyIconSprite.gameObject.SetActive(keyName != string.Empty);
		
		if(keyName != string.Empty)
			keyIconSprite.PlayAnim(keyName);
	}
	
	public void CollectSigil()
	{
		sigilIconSprite.gameObject.SetActive(true);
		sigilIconSprite.PlayAnim(0);
	}
	
	public void ShowEnemyHealth(string enemyName, float normalizedHealth)
	{
		enemyHealthBar.gameObject.SetActive(normalizedHealth > 0);
		enemyHealthBar.Value = normalizedHealth;
		enemyNameText.Text = enemyName;
	}
	
	public void ResetPlayer()
	{
		GameManager gm = GameManager.Instance;
		HealthController healthController = playerObject.GetComponent<HealthController>();
		
		healthController.maxHealth = gm.healthMax;
		healthController.health = gm.healthMax;
		gm.magic = gm.magicMax;
	}
	
	public void DisableControl()
	{
		disableInput = true;
		disableEnemies = true;
	}
	
	public void EnableControl()
	{
		disableInput = false;
		disableEnemies = false;
	}
	
	// The HUD's pause button invokes Pause by name, the pause menu's resume button Resume.
	public void Pause()
	{
		if(!disablePause)
			SetPaused(true);
	}
	
	public void Resume()
	{
		SetPaused(false);
	}
	
	void SetPaused(bool pause)
	{
		paused = pause;
		Time.timeScale = pause ? 0 : 1;
		pauseMenu.gameObject.SetActive(pause);
	}
	
	public void ShakeScreen(float intensity, float time)
	{
		PlayerCamera.Instance.Shake(intensity, time);
	}
	
	// LEVEL STATE ========================================
	
	public void UnlockPermanent(int lockNumber)
	{
		currentLevel.keyLocks[lockNumber].required = 0;
		saveLevel.keyLocks[lockNumber].required = 0;
	}
	
	public void SetKeyOwnedPermanent(int lockNumber, int owned)
	{
		currentLevel.keyLocks[lockNumber].owned = owned;
		saveLevel.keyLocks[lockNumber].owned = owned;
	}
	
	public void LevelCompleted()
	{
		currentLevel.completed = true;
		saveLevel.completed = true;
	}
	
	// Reads mapSceneName at once, since bosses change it only around this call. Later calls change
	// nothing, as the first one has already started leaving.
	public void BossDefeated()
	{
		LevelCompleted();
		FadeToLevel(GameManager.Instance.mapSceneName);
	}
	
	public void TaskComplete()
	{
		taskTarget = null;
	}
	
	// The run is over: the level's objects reset while no lives are left, the kills count toward
	// the total, lives refill and the hero goes back to the map.
	public void DoTally()
	{
		GameManager gm = GameManager.Instance;
		
		ResetObjects();
		
		tallyText.Text = coinsCollected + "\n" + enemiesKilled + "\n" + enemiesKilledPoints;
		tallyText.gameObject.SetActive(true);
		
		gm.totalPoints += enemiesKilledPoints;
		gm.lives = gm.livesMax;
		
		FadeToLevel(gm.mapSceneName);
	}
	
	// MESSAGES ========================================
	
	public void ResetObjects()
	{
		SendToAll("OnReset", null);
	}
	
	public void BroadcastMessageAll(string message)
	{
		SendToAll("OnMessage", message);
	}
	
	void SendToAll(string methodName, object value)
	{
		foreach(Transform root in FindObjectsOfType(typeof(Transform)))
		{
			if(root.parent == null)
				root.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void DestroyLimitedEnemies()
	{
		foreach(EnemyBase enemy in FindObjectsOfType(typeof(EnemyBase)))
		{
			enemy.SendMessage("OnDestroyLimited", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	// SCREEN ========================================
	
	public void FadeIn()
	{
		iTween.CameraFadeFrom(iTween.Hash("time", fadeTime, "amount", 1));
	}
	
	public void FadeOutIn()
	{
		iTween.CameraFadeTo(iTween.Hash("time", fadeTime, "amount", 1));
		iTween.CameraFadeTo(iTween.Hash("delay", fadeTime, "time", fadeTime, "amount", 0));
	}
	
	// Only the first call counts; GameManager.LoadLevel saves and goes through the loading scene.
	public void FadeToLevel(string sceneName)
	{
		if(sceneToLoad == null)
		{
			sceneToLoad = sceneName;
			iTween.CameraFadeTo(iTween.Hash("time", fadeTime, "amount", 1, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
		}
	}
	
	void FadeDone()
	{
		GameManager.Instance.LoadLevel(sceneToLoad);
	}
	
	// MUSIC ========================================
	
	public void RestartMusic()
	{
		PlayMusic(music);
	}
	
	public void PlayBossMusic()
	{
		PlayMusic(bossMusic);
	}
	
	public void PlayMinibossMusic(AudioClip clip)
	{
		PlayMusic(clip);
	}
	
	void PlayMusic(AudioClip clip)
	{
		StopMusic();
		musicPtr = AudioManager.Instance.PlaySnd(clip, true, musicVolume);
	}
	
	void StopMusic()
	{
		if(musicPtr != null)
			Destroy(musicPtr.gameObject);
	}
	
	public void PlayMusicTag(AudioClip clip)
	{
		StartCoroutine(MusicTag(clip));
	}
	
	IEnumerator MusicTag(AudioClip clip)
	{
		StopMusic();
		AudioManager.Instance.PlaySnd(clip, musicVolume);
		yield return new WaitForSeconds(clip.length);
		RestartMusic();
	}
	
	public void FadeMusicOut()
	{
		StartCoroutine(FadeMusic(false));
	}
	
	public void FadeMusicOutStop()
	{
		StartCoroutine(FadeMusic(false));
	}
	
	public void FadeMusicOutRestart()
	{
		StartCoroutine(FadeMusic(true));
	}
	
	// Music started while fading is left alone.
	IEnumerator FadeMusic(bool restart)
	{
		AudioSource source = musicPtr;
		
		while(source != null && source.volume > 0)
		{
			source.volume -= Time.deltaTime * musicVolume / musicFadeTime;
			yield return null;
		}
		
		if(source == musicPtr)
		{
			if(restart)
				RestartMusic();
			else
				StopMusic();
		}
	}
	
	public void PlayButtonPress()
	{
		AudioManager.Instance.PlaySnd(sfxButtonPress);
	}
}
