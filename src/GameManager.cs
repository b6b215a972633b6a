/*
 * Keeps the game's progress and settings in a single persistent object and moves them between
 * memory, encrypted save files, the billing service and the achievement service. Awake keeps the
 * object alive across scene loads, backs up level key locks, writes a defaults file on first run
 * and notes whether a save already exists. Save and load flatten players, weapons, consumables,
 * levels, chests and NPC visits into a string dictionary whose keys are item names plus a field
 * suffix, and ES2 stores it. A purchase or restore stores the calling GameObject in returnCaller;
 * Unibiller callbacks, or a countdown in Update, answer it by SendMessage and then clear it.
 * Texture, lightmap and font swaps follow nightmareModeActive and currentLanguage, and
 * achievements are revealed or unlocked as counts reach their targets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
	public float nightmareModeMultiplier = 3.0f;

	#region Singleton
	
	private static GameManager _instance;
	
    /// <summary>
    /// Finds the object lazily on first read and caches it. FindObjectOfType returns null when none
    /// exists, so callers get null until a GameManager is in a scene. DontDestroyOnLoad in Awake
    /// keeps the cached object valid after scene changes.
    /// </summary>
    public static GameManager Instance 
	{ 
      get 
      { 
         if(_instance == null) _instance = (GameManager)FindObjectOfType(typeof(GameManager));
         return _instance; 
      } 
   	}
	
	#endregion
	
	#region Save File Names
	
	public string mapSceneName = "Map";
	/// <summary>
	/// Of these names, only cryptSceneName is read here: SaveGame writes it into levelName when a
	/// save turns into nightmare mode.
	/// </summary>
	public string cryptSceneName = "The Crypt";
	public string flyingSceneName = "Portal";
	public string movieSceneName = "Movie";
	public string movieMobileSceneName = "MovieMobile";
	public string moviePCSceneName = "MoviePC";
	public string revSwordName = string.Empty;
	
	#endregion
	
	#region Static Start
	
	[HideInInspector] public bool movieCancelOnInput;
	/// <summary>
	/// Runtime state, not saved as objects. Only the matching names (playerName, weaponName,
	/// consumableName, levelName) go into the save file.
	/// </summary>
	[HideInInspector] public int checkPoint;
	[HideInInspector] public string nextSceneName;
	[HideInInspector] public string bonusSceneName;
	[HideInInspector] public string playMovieName;
	[HideInInspector] public WeaponItem activeWeapon;
	[HideInInspector] public PlayerItem activePlayer;
	[HideInInspector] public ConsumableItem activeConsumable;
	[HideInInspector] public LevelItem currentLevel;
	public bool debugMode;
	public bool gameSaved;
	/// <summary>
	/// Both SaveGame and LoadGame append this value to the ES2 path with encrypt=true, so a file
	/// can only be read back with the value that was set when it was written.
	/// </summary>
	public string saveGamePswrd;
	/// <summary>
	/// One scratch dictionary serves every save and load. It is cleared before each use, and
	/// LoadGame replaces it with the dictionary that ES2 returns.
	/// </summary>
	private Dictionary<string, string> gameData = new Dictionary<string, string>();
	#endregion
	
	#region Game Settings
	
	public bool heavenDefeated;
	public bool didTutorial;
	public bool checkReturn;
	public bool revSpoke;
	public bool gameComplete;
	public bool nightmareMode;
	public bool nightmareModeActive;
	public bool nightmareComplete;
	public bool achievementsRevealed;
	public bool goldenGodEnabled;
	public bool platinumGodEnabled;
	public bool flashPauseButton;
	public int deaths;
	/// <summary>
	/// The *MaxMax values are copied into the capacity of the matching special consumable by
	/// SetSpecialConsumables.
	/// </summary>
	public int lives;
	public int livesMax;
	public int livesMaxMax;
	public int livesMultiplier;
	public int coins;
	public int coinsMax;
	public int coinsMultiplier;
	public int totalPoints;
	public int difficulty;
	public int difficultyMax;
	public int roomsMultiplier;
	/// <summary>
	/// Health and magic values are floats in memory but saved as truncated ints, so 7.9 is written
	/// as "7" and loads back as 7.0.
	/// </summary>
	public float health;
	public float healthMin;
	public float healthMax;
	public float healthMaxMax;
	public float magic;
	public float magicMin;
	public float magicMax;
	public float magicMaxMax;
	public float magicRechargRate;
	public string playerName = string.Empty;
	public string weaponName = string.Empty;
	public string consumableName = string.Empty;
	public string levelName = string.Empty;
	/// <summary>
	/// Indexed by the NPC number passed to NPCVisited. Each entry is saved under "npcVisted" plus
	/// its index.
	/// </summary>
	public bool[] npcVisited;
	
	#endregion
	
	#region Static Game Collections
	
	/// <summary>
	/// Item names are save-file key prefixes. Players, weapons, consumables and levels share one
	/// key space (name + ".name"), so a name repeated across these arrays makes Dictionary.Add
	/// throw during a save.
	/// </summary>
	public WeaponItem[] weapons;
	public ConsumableItem[] consumables;
	public PlayerItem[] players;
	public LevelItem[] levels;
	public ChestItem[] chests;
	
	#endregion
	
	#region Materials
	
	/// <summary>
	/// Each materialName, normalName and alternateName is a Resources path whose second '/' segment
	/// is compared with material and texture names, so each path needs at least one '/'.
	/// </summary>
	public MaterialSwap[] materials;
	
	/// <summary>
	/// Localized texture fileName paths are compared on their third '/' segment, so they need at
	/// least two '/'.
	/// </summary>
	public LocalizedMaterial[] locMaterials;
	
	#endregion
	
	#region Localisation
	
	/// <summary>
	/// The languages SetCurrentLanguage accepts. Any other request falls back to English.
	/// </summary>
	public SystemLanguage[] languages;
	public GameFont[] gameFonts;
	public GameFont defaultFont;
	public GameFont currentFont;
	
	public SystemLanguage currentLanguage;
	public string currentLanguageName;
	
	#endregion
	
	#region Level Management
	/// <summary>
	/// LoadLevel stores the target scene here before switching to the "Loading" scene.
	/// </summary>
	[HideInInspector] public string levelToLoad;
	public string _loadingPrefabName;
	#endregion
	
	#region In App Settings
	
	/// <summary>
	/// A nonzero value means a purchase or restore is pending. Update counts it down from
	/// purchaseTime seconds (60) and treats reaching zero as a failure.
	/// </summary>
	private float purchaseTimer;
	private float purchaseTime = 60.0f;
	private bool billingReady;
	/// <summary>
	/// The object waiting for a billing reply. Each reply path sends its message and then nulls
	/// this field, so a later callback finds no one to notify.
	/// </summary>
	GameObject returnCaller;
	
	public string IABAndroidPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	#endregion
	
	void OnDestroy()
	{
		// Saves on destruction only if a save exists or has been made, so the defaults are never
		// written out as a save the player never chose.
		if(gameSaved)
			SaveGame();
	}
	
	void OnApplicationPause(bool pauseStatus) 
	{
		// Saves when the app goes to the background (pauseStatus true), not when it resumes.
		if(pauseStatus == true && gameSaved)
		{
			SaveGame();
		}
	}
	
	void OnGUI()
	{
		// On every IMGUI event, names the next control with this object's hash code as a string.
		string controlName = this.gameObject.GetHashCode().ToString();
		GUI.SetNextControlName(controlName);
	}
	
	/// <summary>
	/// The order matters. Keys are backed up before defaults.txt is written, so the defaults
	/// include keyLocksBackup. The debug unlocks run after it, so they never end up in the defaults
	/// file.
	/// </summary>
	void Awake()
	{
		// Make it exist forever
		DontDestroyOnLoad(gameObject);
		
		// backup level keys
		CreateKeysBackup();
		
		// create defaults file if there isn't one
		if(!ES2.Exists("defaults.txt"))	
		{	
			// First run only: the values set in the inspector become the baseline that NewGame and
			// the nightmare conversion reload.
			SaveGame("defaults.txt");
		}
		
		// debug open all doors and give all weapons
		if(debugMode)
		{
			DebugReset();
		}
		
		// check for existing save file
		if(ES2.Exists("savegame.txt"))	
		{	
			// you have saved the game previously
			gameSaved = true;
		}
	}
	
	/// <summary>
	/// Copies every level's keyLocks into new KeyLock objects, so later changes to keyLocks do not
	/// touch the copy. A backup that exists and is at least as long is kept. For example, 3 locks
	/// with a 2-entry backup are rebuilt as 3 copies.
	/// </summary>
	void CreateKeysBackup()
	{
		// backup keys
		foreach(LevelItem item in levels)
		{
			if(item.keyLocksBackup == null || item.keyLocksBackup.Length < item.keyLocks.Length)
			{
				item.keyLocksBackup = new KeyLock[item.keyLocks.Length];
				
				for(int counter = 0; counter < item.keyLocks.Length; counter++)
				{
					item.keyLocksBackup[counter] = new KeyLock();
					item.keyLocksBackup[counter].name = item.keyLocks[counter].name;
					item.keyLocksBackup[counter].required = item.keyLocks[counter].required;
					item.keyLocksBackup[counter].owned = item.keyLocks[counter].owned;
				}
			}
		}
	}
	
	/// <summary>
	/// Unlocks every level, sets all sigils on the first seven levels in array order, owns every
	/// weapon and raises each consumable to at least 1. It changes memory only; the next save
	/// writes it out.
	/// </summary>
	public void DebugReset()
	{
		int counter = 0;
		
		foreach(LevelItem item in levels)
		{
			item.unlocked = true;
			
			// The post-increment compares before counting, so levels at index 0 through 6 qualify.
			if(counter++ < 7)
			{
				for(int counter1 = 0; counter1 < item.sigils.Length; counter1++)
				{
					item.sigils[counter1] = true;
				}
			}
		}
		
		foreach(WeaponItem item in weapons)
		{
			item.owned = true;
		}
		
		foreach(ConsumableItem item in consumables)
		{
			if(item.quantity < 1)
				item.quantity = 1;
		}
	}
	
	void Start () 
	{	
		// Runs before the inventory check, so the special consumables are synced even when billing
		// is skipped.
		SetSpecialConsumables();
		
		// Without the inventory resource, Start returns before billing setup, silent sign-in and
		// RevealAchievements.
		if(Resources.Load("unibillInventory.json") == null)
			return;
		
		// Handlers are attached before Initialise is called.
		Unibiller.onBillerReady += onBillerReady;
		
        Unibiller.onTransactionsRestored += onTransactionsRestored;
       
        Unibiller.onPurchaseCancelled += onCancelled;
        Unibiller.onPurchaseFailed += onFailed;
        Unibiller.onPurchaseCompleteEvent += onPurchased;
		Unibiller.onPurchaseRefunded += onRefunded;
		
        Unibiller.Initialise();
		
		// play game services
		PlayGameServices.attemptSilentAuthentication();
		
		RevealAchievements();
	}
	
	void onBillerReady(UnibillState state)
	{
		// Purchase and restore requests need this flag and Unibiller.Initialised to both be true.
		billingReady = true;
	}
	
    /// <summary>
    /// Arms the timeout before checking billing. On the failure branch returnCaller is nulled at
    /// once, so the timer that later expires in Update has no one to notify.
    /// </summary>
    public void RestoreTransactions(GameObject caller)
	{
		returnCaller = caller;
		purchaseTimer = purchaseTime;
		
		if(billingReady && Unibiller.Initialised)
		{
			Unibiller.restoreTransactions();
		}
		else
		{
			if(returnCaller != null)
			{
				returnCaller.SendMessage("OnRestoreFailed", null, SendMessageOptions.DontRequireReceiver);
				returnCaller = null;
			}
		}
	}
	
	/// <summary>
	/// Clears the timeout, then marks owned every player whose name matches a non-consumable with a
	/// purchase count above zero. Non-consumables that match no player name are not applied here.
	/// </summary>
	void onTransactionsRestored(bool success)
	{
		purchaseTimer = 0.0f;
		
		if(success == true)
		{
			foreach(PurchasableItem p in Unibiller.AllNonConsumablePurchasableItems)
			{
				if(Unibiller.GetPurchaseCount(p) > 0)
				{
					foreach(PlayerItem item in players)
					{
						if(item.name == p.name)
						{
							SetItemOwned(p.name);
						}
					}
				}
			}
			
			if(returnCaller != null)
			{
				returnCaller.SendMessage("OnRestoreSucceeded", null, SendMessageOptions.DontRequireReceiver);
				returnCaller = null;
			}
		}
		else
		{
			if(returnCaller != null)
			{
				returnCaller.SendMessage("OnRestoreFailed", null, SendMessageOptions.DontRequireReceiver);
				returnCaller = null;
			}
		}
	}
	
	void onRefunded(PurchasableItem item)
	{
		// Runs the full restore pass as a success, which also sends OnRestoreSucceeded to any
		// waiting caller.
		onTransactionsRestored(true);
	}
	
	void onPurchased(PurchaseEvent e)
	{
		purchaseTimer = 0.0f;
		
		// Only items named like a PlayerItem are granted. SetItemOwned also grants that player's
		// weapon.
		foreach(PlayerItem item in players)
		{
			if(item.name == e.PurchasedItem.name)
			{
				SetItemOwned(item.name);
			}
		}
		
		if(returnCaller != null)
		{
			returnCaller.SendMessage("OnPurchaseSuccess", null, SendMessageOptions.DontRequireReceiver);
			returnCaller = null;
		}
	}
	
	void onCancelled(PurchasableItem item)
	{
		purchaseTimer = 0.0f;
		
		if(returnCaller != null)
		{
			// A cancel is reported with the same message as a failure.
			returnCaller.SendMessage("OnPurchaseFailed", null, SendMessageOptions.DontRequireReceiver);
			returnCaller = null;
		}
	}
	
	void onFailed(PurchasableItem item)
	{
		purchaseTimer = 0.0f;
		
		if(returnCaller != null)
		{
			returnCaller.SendMessage("OnPurchaseFailed", null, SendMessageOptions.DontRequireReceiver);
			returnCaller = null;
		}
	}
	
	/// <summary>
	/// The timer is armed only when a non-consumable's name matches. If billing is ready but
	/// nothing matches, no purchase starts, no reply is sent and returnCaller stays set.
	/// </summary>
	public void PurchaseItem(string name, GameObject caller)
	{
		returnCaller = caller;
		
		if(billingReady && Unibiller.Initialised)
		{
			foreach(PurchasableItem item in Unibiller.AllNonConsumablePurchasableItems)
			{
				if(name == item.name)
				{	
					purchaseTimer = purchaseTime;
					Unibiller.initiatePurchase(item.Id);
				}
			}
		}
		else
		{
			if(returnCaller != null)
			{
				returnCaller.SendMessage("OnPurchaseFailed", null, SendMessageOptions.DontRequireReceiver);
				returnCaller = null;
			}
		}
	}
	
	/// <summary>
	/// Mirrors lives, healthMax and magicMax into the quantity and capacity of three named
	/// consumables, truncating floats (a healthMax of 5.5 gives 5). Each of these consumables must
	/// exist in consumables, or GetConsumableItem returns null and the assignment throws.
	/// </summary>
	public void SetSpecialConsumables()
	{
		ConsumableItem consumable = GetConsumableItem("Extra Life");
		consumable.quantity = lives;
		consumable.capacity = livesMaxMax;
		consumable = GetConsumableItem("Extend Health");
		consumable.quantity = (int) healthMax;
		consumable.capacity = (int) healthMaxMax;
		consumable = GetConsumableItem("Extend Magic");
		consumable.quantity = (int) magicMax;
		consumable.capacity = (int) magicMaxMax;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(purchaseTimer > 0.0f)
		{
			purchaseTimer -= Time.deltaTime;
			
			// The pending operation is not recorded, so the timeout sends both failure messages.
			// DontRequireReceiver means a caller that handles only one of them is fine.
			if(purchaseTimer <= 0.0f)
			{
				// failed
				
				if(returnCaller != null)
				{
					returnCaller.SendMessage("OnPurchaseFailed", null, SendMessageOptions.DontRequireReceiver);
					returnCaller.SendMessage("OnRestoreFailed", null, SendMessageOptions.DontRequireReceiver);
					returnCaller = null;
				}
			}
		}
	}
	
	public void SetCurrentLanguage(SystemLanguage desiredLanguage)
	{
		SetCurrentLanguage(desiredLanguage, true);
	}
	
	/// <summary>
	/// Uses desiredLanguage only if it appears in languages, otherwise English, even when English
	/// is not listed. A GameFont whose language matches becomes currentFont; if several match, the
	/// last one wins. With deleteOthers, the other fonts' assets are released. If nothing matched,
	/// defaultFont is used; otherwise defaultFont's assets are released too.
	/// </summary>
	public void SetCurrentLanguage(SystemLanguage desiredLanguage, bool deleteOthers)
	{
		currentLanguage = SystemLanguage.Unknown;
		
		foreach(SystemLanguage item in languages)
		{
			if(item == desiredLanguage)
			{
				currentLanguage = item;
			}
		}
		
		if(currentLanguage == SystemLanguage.Unknown)
		{
			currentLanguage = SystemLanguage.English;
		}
		
		currentLanguageName = currentLanguage.ToString();
		
		currentFont = null;
		
		// get font for locale
		foreach(GameFont item in gameFonts)
		{
			if(item.language == currentLanguage)
			{
				// set font
				currentFont = item;
			}
			else if(deleteOthers == true)
			{
				// release fonts
				item.font = null;
				item.skin = null;
				item.skinMovie = null;
			}
		}
		
		if(currentFont == null)
		{
			currentFont = defaultFont;
		}
		else
		{
			defaultFont.font = null;
			defaultFont.skin = null;
			defaultFont.skinMovie = null;
		}
		
		// Forces a collection after dropping the font references.
		GC.Collect();
	}
	
	/// <summary>
	/// Scans the shared materials of every Renderer in the loaded scenes. Swaps are skipped once an
	/// entry is marked swapped, so only the first matching material per entry is handled until
	/// ReleaseTextureSwap resets the flags. For example, materialName "Mats/Stone" matches a
	/// material named "Stone".
	/// </summary>
	public void CheckTextureSwap()
	{
		Renderer[] scene = (Renderer[]) FindObjectsOfType(typeof(Renderer));
		
		foreach(Renderer renderer in scene)
		{
			foreach(Material material in renderer.sharedMaterials)
			{
				if(material != null)
				{
					foreach(MaterialSwap item in materials)
					{
						// The texture chosen follows nightmareModeActive. A material that already
						// shows the wanted texture is left alone and not marked swapped.
						if(item.swapped == false && item.materialName.Split('/')[1] == material.name)
						{
							if(nightmareModeActive == true)
							{
								// swap materials to nightmare ones
								if(material.mainTexture == null || material.mainTexture.name != item.alternateName.Split('/')[1])
								{
									if(material.mainTexture != null)
									{
										// Unloads the old texture before the replacement is
										// assigned.
										Resources.UnloadAsset(material.mainTexture);
									}
									
									material.mainTexture = (Texture) Resources.Load(item.alternateName, typeof(Texture2D));
									item.material = material;
									item.swapped = true;
								}
							}
							else 
							{
								// swap materials to normal ones
								if(material.mainTexture == null || material.mainTexture.name != item.normalName.Split('/')[1])
								{
									if(material.mainTexture != null)
									{
										Resources.UnloadAsset(material.mainTexture);
									}
									
									material.mainTexture = (Texture) Resources.Load(item.normalName, typeof(Texture2D));
									item.material = material;
									item.swapped = true;
								}
							}
						}
					}
					
					// Uses the first LocalizedTexture for currentLanguage, then breaks. A material
					// with no entry for that language keeps its texture.
					foreach(LocalizedMaterial locItem in locMaterials)
					{
						if(locItem.swapped == false && material.name == locItem.materialName.Split('/')[1])
						{
							// check language
							foreach(LocalizedTexture locTexture in locItem.languages)
							{
								if(locTexture.language == currentLanguage)
								{
									// swap materials to localized ones
									if(material.mainTexture == null || material.mainTexture.name != locTexture.fileName.Split('/')[2])
									{
										if(material.mainTexture != null)
										{
											Resources.UnloadAsset(material.mainTexture);
										}
										
										material.mainTexture = (Texture) Resources.Load(locTexture.fileName, typeof(Texture2D));
										locItem.material = material;
										locItem.swapped = true;
									}
									
									// texture found break out
									break;
								}
							}
						}
					}
				}
			}
		}
		
		// cleanup unused material textures
		Resources.UnloadUnusedAssets();
		
		// release memory
		System.GC.Collect();
	}
	
	/// <summary>
	/// For a single material, such as a runtime instance: only the text before the first space is
	/// compared, so "Stone (Instance)" becomes "Stone". Unlike the scene scan, it ignores the
	/// swapped flag, so it can be called again for each new instance.
	/// </summary>
	public void CheckTextureSwap(Material mat)
	{
		string baseMatName = mat.name.Split(' ')[0];
		
		foreach(MaterialSwap item in materials)
		{
			if(baseMatName == item.materialName.Split('/')[1])
			{
				if(nightmareModeActive == true)
				{
					// swap materials to nightmare ones
					if(mat.mainTexture == null || mat.mainTexture.name != item.alternateName.Split('/')[1])
					{
						if(mat.mainTexture != null)
						{
							Resources.UnloadAsset(mat.mainTexture);
						}
						
						mat.mainTexture = (Texture) Resources.Load(item.alternateName, typeof(Texture2D));
						item.material = mat;
						item.swapped = true;
					}
				}
				else 
				{
					// swap materials to normal ones
					if(mat.mainTexture == null || mat.mainTexture.name != item.normalName.Split('/')[1])
					{
						if(mat.mainTexture != null)
						{
							Resources.UnloadAsset(mat.mainTexture);
						}
						
						mat.mainTexture = (Texture) Resources.Load(item.normalName, typeof(Texture2D));
						item.material = mat;
						item.swapped = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The localized counterpart of the single-material swap. It does respect the swapped flag, so
	/// an entry that has already been swapped is skipped.
	/// </summary>
	public void CheckLocTextureSwap(Material mat)
	{
		string baseMatName = mat.name.Split(' ')[0];
		
		foreach(LocalizedMaterial locItem in locMaterials)
		{
			if(locItem.swapped == false && baseMatName == locItem.materialName.Split('/')[1])
			{
				// check language
				foreach(LocalizedTexture locTexture in locItem.languages)
				{
					if(locTexture.language == currentLanguage)
					{
						// swap materials to localized ones
						if(mat.mainTexture == null || mat.mainTexture.name != locTexture.fileName.Split('/')[2])
						{
							if(mat.mainTexture != null)
							{
								Resources.UnloadAsset(mat.mainTexture);
							}
							
							mat.mainTexture = (Texture) Resources.Load(locTexture.fileName, typeof(Texture2D));
							locItem.material = mat;
							locItem.swapped = true;
						}
						
						// texture found break out
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Unloads each recorded material and clears the flags, so the scans in the next scene swap
	/// again. LoadLevel calls this before changing scenes.
	/// </summary>
	public void ReleaseTextureSwap()
	{
		// reset material swaps
		foreach(MaterialSwap item in materials)
		{
			if(item.swapped == true)
			{
				Resources.UnloadAsset(item.material);
				item.material = null;
				item.swapped = false;
			}
		}
		
		// reset localised material swaps
		foreach(LocalizedMaterial item in locMaterials)
		{
			if(item.swapped == true)
			{
				Resources.UnloadAsset(item.material);
				item.material = null;
				item.swapped = false;
			}
		}
	}
	
	/// <summary>
	/// Runs only in nightmare mode. For each lightmap slot of the loaded scene it loads
	/// "&lt;scene&gt;/LightmapFar-&lt;index&gt;"; a scene "Cave" with 2 slots loads
	/// "Cave/LightmapFar-0" and "Cave/LightmapFar-1". The new set is applied only if all of them
	/// load, otherwise the current lightmaps stay.
	/// </summary>
	public void CheckLightmapSwap()
	{
		bool success = true;
		
		// This local shadows the levelName field; here it is the name of the loaded scene.
		string levelName = Application.loadedLevelName;
		
		// if nightmare mode then swap lightmaps
		if(nightmareModeActive == true)
		{
			// swap normal lightmaps with nightmare ones
			int lightmapsCount = LightmapSettings.lightmaps.Length;

			// clear cache
			for (int loop = 0; loop < lightmapsCount; loop++)
			{
				LightmapSettings.lightmaps[loop] = null;
			}
			
			Resources.UnloadUnusedAssets();

			System.GC.Collect();
				
			LightmapData[] lightmapData = new LightmapData[lightmapsCount];

			// init lightmapData
			for (int loop = 0; loop < lightmapsCount; loop++)
			{
				lightmapData[loop] = new LightmapData();
			}

			for (int loop = 0; loop < lightmapsCount; loop++)
			{
				lightmapData[loop].lightmapFar = Resources.Load(levelName + "/LightmapFar-" + loop, typeof(Texture2D)) as Texture2D;

				if(lightmapData[loop].lightmapFar == null)
				{
					success = false;
				}
			}
			
			if(success == true)
			{
				// if all nightmare lightmaps were found then switch
				LightmapSettings.lightmaps = lightmapData;
			}
			
			// cleanup unused material textures
			Resources.UnloadUnusedAssets();
		
			// release memory
			System.GC.Collect();
		}
	}
	
	public void SaveGame()
	{
		// Converts the save to nightmare mode once. Overlaying the defaults resets levels and NPC
		// visits but keeps globals, players, weapons, consumables and chests. The save then
		// restarts at the crypt scene with checkReturn set.
		if(nightmareMode && !nightmareModeActive)
		{
			LoadGame("defaults.txt", true, false);
			nightmareModeActive = true;
			checkReturn = true;
			levelName = cryptSceneName;
		}		
		
		SaveGame("savegame.txt");
		gameSaved = true;
	}
	
	public void LoadGame()
	{
		LoadGame("savegame.txt", false, false);
	}
	
	public void NewGame()
	{
		// With newGame true, player ownership is not loaded, so the players owned now (purchases
		// included) stay owned and are given their default weapons.
		LoadGame("defaults.txt", false, true);
		
		if(debugMode)
		{
			DebugReset();
		}
	}
	
	/// <summary>
	/// Builds the whole dictionary, writes it, then updates the golden and platinum flags and the
	/// achievements. The two flags are set after the write, so the file holds their earlier values
	/// until the next save.
	/// </summary>
	void SaveGame(string fileName)
	{
		RevealAchievements();
		
		if(gameData == null)
			return;
		
		gameData.Clear();
		
		// save global game settings
		gameData.Add("didTutorial", didTutorial.ToString());
		gameData.Add("checkReturn", checkReturn.ToString());
		gameData.Add("revSpoke", revSpoke.ToString());
		gameData.Add("gameComplete", gameComplete.ToString());
		gameData.Add("nightmareMode", nightmareMode.ToString());
		gameData.Add("nightmareModeActive", nightmareModeActive.ToString());
		gameData.Add("nightmareComplete", nightmareComplete.ToString());
		gameData.Add("achievementsRevealed", achievementsRevealed.ToString());
		gameData.Add("goldenGodEnabled", goldenGodEnabled.ToString());
		gameData.Add("platinumGodEnabled", platinumGodEnabled.ToString());
		gameData.Add("flashPauseButton", flashPauseButton.ToString());
		gameData.Add("playerName", playerName);
		gameData.Add("weaponName", weaponName);
		gameData.Add("consumableName", consumableName);
		gameData.Add("levelName", levelName);
		gameData.Add("deaths", deaths.ToString());
		gameData.Add("lives", lives.ToString());
		gameData.Add("livesMax", livesMax.ToString());
		gameData.Add("coins", coins.ToString());
		gameData.Add("coinsMax", coinsMax.ToString());
		gameData.Add("totalPoints", totalPoints.ToString());
		gameData.Add("difficulty", difficulty.ToString());
		gameData.Add("health", ((int)health).ToString());
		gameData.Add("healthMax", ((int)healthMax).ToString());
		gameData.Add("magic", ((int)magic).ToString());
		gameData.Add("magicMax", ((int)magicMax).ToString());
		gameData.Add("magicRechargRate", ((int)magicRechargRate).ToString());
		
		int playersOwned = 0;
		
		// save players
		foreach(PlayerItem item in players)
		{
			// Keys join the item name and a field suffix; sigil 2 of a level named "Cave" is
			// stored as "Cave.sigils2".
			gameData.Add(item.name + ".name", item.name);
			gameData.Add(item.name + ".owned", item.owned.ToString());
			
			if(item.owned == true)
				++playersOwned;
		}
		
		int weaponsOwned = 0;
		
		// save weapons
		foreach(WeaponItem item in weapons)
		{
			gameData.Add(item.name + ".name", item.name);
			gameData.Add(item.name + ".owned", item.owned.ToString());
			
			if(item.owned == true)
				++weaponsOwned;
		}
		
		// save consumables
		foreach(ConsumableItem item in consumables)
		{
			gameData.Add(item.name + ".name", item.name);
			gameData.Add(item.name + ".quantity", item.quantity.ToString());
		}
		
		int sigilsGot = 0;
		
		// save levels
		foreach(LevelItem item in levels)
		{
			gameData.Add(item.name + ".name", item.name);
			gameData.Add(item.name + ".keyName", item.keyName);
			gameData.Add(item.name + ".unlocked", item.unlocked.ToString());
			gameData.Add(item.name + ".teleportActivated", item.teleportActivated.ToString());
			gameData.Add(item.name + ".completed", item.completed.ToString());
			gameData.Add(item.name + ".visited", item.visited.ToString());
			
			for(int counter = 0; counter < item.sigils.Length; counter++)
			{
				gameData.Add(item.name + ".sigils" + counter.ToString(), item.sigils[counter].ToString());
				
				if(item.sigils[counter] == true)
					++sigilsGot;
			}
			
			for(int counter = 0; counter < item.chests.Length; counter++)
			{
				gameData.Add(item.name + ".chests" + counter.ToString(), item.chests[counter].ToString());
			}
			
			for(int counter = 0; counter < item.tasks.Length; counter++)
			{
				gameData.Add(item.name + ".tasks" + counter.ToString(), item.tasks[counter].ToString());
			}
			
			for(int counter = 0; counter < item.npcStates.Length; counter++)
			{
				gameData.Add(item.name + ".npcStates" + counter.ToString(), item.npcStates[counter].ToString());
			}
			
			for(int counter = 0; counter < item.keyLocks.Length; counter++)
			{
				gameData.Add(item.name + ".keyLocks.required" + counter.ToString(), item.keyLocks[counter].required.ToString());
				gameData.Add(item.name + ".keyLocks.owned" + counter.ToString(), item.keyLocks[counter].owned.ToString());
			}
			
			// Writes the backup lengths as they are now; LoadGame reads back only as many entries
			// as each level's current arrays hold.
			for(int counter = 0; counter < item.keyLocksBackup.Length; counter++)
			{
				gameData.Add(item.name + ".keyLocksBackup.required" + counter.ToString(), item.keyLocksBackup[counter].required.ToString());
				gameData.Add(item.name + ".keyLocksBackup.owned" + counter.ToString(), item.keyLocksBackup[counter].owned.ToString());
			}
		}
		
		int chestsOwned = 0;
		
		// save chests
		foreach(ChestItem item in chests)
		{
			// The "Chest " prefix keeps chest keys apart from the other item keys.
			gameData.Add("Chest " + item.name + ".name", item.name);
			gameData.Add("Chest " + item.name + ".unlocked", item.unlocked.ToString());
			gameData.Add("Chest " + item.name + ".owned", item.owned.ToString());
			
			if(item.owned == true)
				++chestsOwned;
		}
		
		int npcVisitedCount = 0;
		
		// NPC Visited
		for(int counter = 0; counter < npcVisited.Length; counter++)
		{
			// This key text must stay identical to the one LoadGame reads.
			gameData.Add("npcVisted" + counter.ToString(), npcVisited[counter].ToString());
			
			if(npcVisited[counter] == true)
				++npcVisitedCount;
		}

		// save file
		ES2.Save(gameData, fileName + "?encrypt=true&password=" + saveGamePswrd);
		
		// These flags are only ever set to true here. Any death at all blocks them.
		if(gameComplete && deaths == 0)
		{
			// golden god enabled
			goldenGodEnabled = true;
		}
		
		if(nightmareComplete && deaths == 0)
		{
			// platinum god enabled
			platinumGodEnabled = true;
		}
		
		// Each achievement is unlocked when its condition holds and only revealed otherwise.
		if(didTutorial == true)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_01", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_01");
		}
		
		if(npcVisitedCount > 0)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_02", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_02");
		}
		
		// With an empty npcVisited array, 0 equals 0, so this unlocks.
		if(npcVisitedCount == npcVisited.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_03", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_03");
		}
		
		if(gameComplete == true)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_04", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_04");
		}
		
		if(nightmareComplete == true)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_05", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_05");
		}
		
		if(goldenGodEnabled == true)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_06", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_06");
		}
				
		if(platinumGodEnabled == true)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_07", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_07");
		}
		
		if(weaponsOwned == weapons.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_08", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_08");
		}
		
		if(playersOwned == players.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_09", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_09");
		}
		
		// Unlocks only when the total of sigils set across all levels equals exactly 21.
		if(sigilsGot == 21)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_10", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_10");
		}
		
		if(chestsOwned == chests.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_11", true);
		}
		else
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_11");
		}
	}
	
	/// <summary>
	/// If fileName does not exist, nothing changes. overlayDefaults limits the load to levels and
	/// NPC visits. newGame skips player ownership and grants owned players their weapons.
	/// </summary>
	void LoadGame(string fileName, bool overlayDefaults, bool newGame)
	{
		RevealAchievements();
		
		if(gameData == null)
			return;
		
		if(ES2.Exists(fileName))
		{	
			int value;
			string valueString = string.Empty;
			
			gameData.Clear();
			
			// load file
			gameData = ES2.LoadDictionary<string, string>(fileName + "?encrypt=true&password=" + saveGamePswrd);

			// Load global settings
			if(overlayDefaults == false)
			{
				if(gameData.TryGetValue("didTutorial", out valueString))
				{
					// bool.ToString writes "True" or "False", so any other text loads as false.
					didTutorial = (valueString == "True");
				}
				
				if(gameData.TryGetValue("checkReturn", out valueString))
				{
					checkReturn = (valueString == "True");
				}
				
				if(gameData.TryGetValue("revSpoke", out valueString))
				{
					revSpoke = (valueString == "True");
				}
				
				if(gameData.TryGetValue("gameComplete", out valueString))
				{
					gameComplete = (valueString == "True");
				}
				
				if(gameData.TryGetValue("nightmareMode", out valueString))
				{
					nightmareMode = (valueString == "True");
				}
				
				if(gameData.TryGetValue("nightmareModeActive", out valueString))
				{
					nightmareModeActive = (valueString == "True");
				}
				
				if(gameData.TryGetValue("nightmareComplete", out valueString))
				{
					nightmareComplete = (valueString == "True");
				}
				
				if(gameData.TryGetValue("achievementsRevealed", out valueString))
				{
					achievementsRevealed = (valueString == "True");
				}
				
				if(gameData.TryGetValue("goldenGodEnabled", out valueString))
				{
					goldenGodEnabled = (valueString == "True");
				}
				
				if(gameData.TryGetValue("platinumGodEnabled", out valueString))
				{
					platinumGodEnabled = (valueString == "True");
				}
				
				if(gameData.TryGetValue("flashPauseButton", out valueString))
				{
					flashPauseButton = (valueString == "True");
				}
				
				if(gameData.TryGetValue("playerName", out valueString))
				{
					playerName = valueString;
				}
				
				if(gameData.TryGetValue("weaponName", out valueString))
				{
					weaponName = valueString;
				}
				
				if(gameData.TryGetValue("consumableName", out valueString))
				{
					consumableName = valueString;
				}
				
				if(gameData.TryGetValue("levelName", out valueString))
				{
					levelName = valueString;
				}
				
				if(gameData.TryGetValue("deaths", out valueString))
				{
					// A value that fails to parse leaves the field unchanged.
					if(int.TryParse(valueString, out value))
						deaths = value;
				}
				
				if(gameData.TryGetValue("lives", out valueString))
				{
					if(int.TryParse(valueString, out value))
						lives = value;
				}
				
				if(gameData.TryGetValue("livesMax", out valueString))
				{
					if(int.TryParse(valueString, out value))
						livesMax = value;
				}
				
				if(gameData.TryGetValue("coins", out valueString))
				{
					if(int.TryParse(valueString, out value))
						coins = value;
				}
				
				if(gameData.TryGetValue("coinsMax", out valueString))
				{
					if(int.TryParse(valueString, out value))
						coinsMax = value;
				}
				
				if(gameData.TryGetValue("totalPoints", out valueString))
				{
					if(int.TryParse(valueString, out value))
						totalPoints = value;
				}
				
				if(gameData.TryGetValue("difficulty", out valueString))
				{
					if(int.TryParse(valueString, out value))
						difficulty = value;
				}
				
				if(gameData.TryGetValue("health", out valueString))
				{
					// Saved as an int, so this parses an int into the float field.
					if(int.TryParse(valueString, out value))
						health = value;
				}
				
				if(gameData.TryGetValue("healthMax", out valueString))
				{
					if(int.TryParse(valueString, out value))
						healthMax = value;
				}
				
				if(gameData.TryGetValue("magic", out valueString))
				{
					if(int.TryParse(valueString, out value))
						magic = value;
				}
				
				if(gameData.TryGetValue("magicMax", out valueString))
				{
					if(int.TryParse(valueString, out value))
						magicMax = value;
				}
				
				if(gameData.TryGetValue("magicRechargRate", out valueString))
				{
					if(int.TryParse(valueString, out value))
						magicRechargRate = value;
				}
				
				// Load players
				if(newGame == false)
				{
					foreach(PlayerItem item in players)
					{
						if(gameData.TryGetValue(item.name + ".name", out valueString))
						{
							if(gameData.TryGetValue(item.name + ".owned", out valueString))
							{
								item.owned = (valueString == "True");
							}
						}
					}
				}
				
				foreach(WeaponItem item in weapons)
				{
					if(gameData.TryGetValue(item.name + ".name", out valueString))
					{
						if(gameData.TryGetValue(item.name + ".owned", out valueString))
						{
							item.owned = (valueString == "True");
						}
					}
				}
				
				// new game: grant owned players their default weapon
				if (true == newGame)
				{
					foreach (PlayerItem item in players)
					{
						if (item.owned)
						{
							// Gives each owned player the item named by its weapon field. A name
							// that matches nothing is ignored by SetItemOwned.
							SetItemOwned(item.weapon);
						}
					}
				}

				// Load Consumables
				foreach(ConsumableItem item in consumables)
				{
					if(gameData.TryGetValue(item.name + ".name", out valueString))
					{
						if(gameData.TryGetValue(item.name + ".quantity", out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.quantity = value;
						}
					}
				}
			}
			
			// Load levels
			foreach(LevelItem item in levels)
			{
				// Levels load in every mode. A level whose ".name" key is missing is skipped
				// entirely and keeps its values in memory.
				if(gameData.TryGetValue(item.name + ".name", out valueString))
				{
					if(gameData.TryGetValue(item.name + ".keyName", out valueString))
					{
						item.keyName = valueString;
					}
					
					if(gameData.TryGetValue(item.name + ".unlocked", out valueString))
					{
						item.unlocked = (valueString == "True");
					}
					
					if(gameData.TryGetValue(item.name + ".teleportActivated", out valueString))
					{
						item.teleportActivated = (valueString == "True");
					}
					
					if(gameData.TryGetValue(item.name + ".completed", out valueString))
					{
						item.completed = (valueString == "True");
					}
					
					if(gameData.TryGetValue(item.name + ".visited", out valueString))
					{
						item.visited = (valueString == "True");
					}
					
					for(int counter = 0; counter < item.sigils.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".sigils" + counter.ToString(), out valueString))
						{
							item.sigils[counter] = (valueString == "True");
						}
					}
					
					for(int counter = 0; counter < item.chests.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".chests" + counter.ToString(), out valueString))
						{
							item.chests[counter] = (valueString == "True");
						}
					}					
					
					for(int counter = 0; counter < item.tasks.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".tasks" + counter.ToString(), out valueString))
						{
							item.tasks[counter] = (valueString == "True");
						}
					}
					
					for(int counter = 0; counter < item.npcStates.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".npcStates" + counter.ToString(), out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.npcStates[counter] = value;
						}
					}
					
					// Locks whose keys are missing keep their current values, such as those copied
					// by CreateKeysBackup.
					for(int counter = 0; counter < item.keyLocks.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".keyLocks.required" + counter.ToString(), out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.keyLocks[counter].required = value;
						}
						
						if(gameData.TryGetValue(item.name + ".keyLocks.owned" + counter.ToString(), out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.keyLocks[counter].owned = value;
						}
					}
					
					for(int counter = 0; counter < item.keyLocksBackup.Length; counter++)
					{
						if(gameData.TryGetValue(item.name + ".keyLocksBackup.required" + counter.ToString(), out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.keyLocksBackup[counter].required = value;
						}
						
						if(gameData.TryGetValue(item.name + ".keyLocksBackup.owned" + counter.ToString(), out valueString))
						{
							if(int.TryParse(valueString, out value))
								item.keyLocksBackup[counter].owned = value;
						}
					}
				}
			}
			
			// NPC Visited
			for(int counter = 0; counter < npcVisited.Length; counter++)
			{
				if(gameData.TryGetValue("npcVisted" + counter.ToString(), out valueString))
				{
					npcVisited[counter] = (valueString == "True");
				}
			}
			
			// Load Chests
			if(overlayDefaults == false)
			{
				foreach(ChestItem item in chests)
				{
					if(gameData.TryGetValue("Chest " + item.name + ".name", out valueString))
					{
						if(gameData.TryGetValue("Chest " + item.name + ".unlocked", out valueString))
						{
							item.unlocked = (valueString == "True");
						}
						
						if(gameData.TryGetValue("Chest " + item.name + ".owned", out valueString))
						{
							item.owned = (valueString == "True");
						}
					}
				}
			}
		}
	}
	
	public void PlayerDied()
	{
		deaths++;
	}
	
	public void GameCompleted()
	{
		// Checked before gameComplete, so the first finish made in nightmare mode can fire both
		// achievements in one call. Each fires only when its flag changes.
		if(nightmareModeActive == true && nightmareComplete == false)
		{
			nightmareComplete = true;
			
			NightmareComplete();
		}
		
		if(gameComplete == false)
		{
			gameComplete = true;
			
			GameComplete();
		}
	}
	
	public void NPCVisited(int num)
	{
		// Out-of-range numbers are ignored, and a repeat visit does not recount.
		if(num >= 0 && num < npcVisited.Length)
		{
			if(npcVisited[num] == false)
			{
				npcVisited[num] = true;
				
				VisitedNPC();
			}
		}
	}
	
	/// <summary>
	/// Searches players, then weapons, then chests; the first match returns. A player also grants
	/// its weapon by recursion, and that name is looked up among players first. Each branch runs
	/// its completion achievement check.
	/// </summary>
	public void SetItemOwned(string name)
	{
		// players
		foreach(PlayerItem item in players)
		{
			if(item.name == name)
			{
				item.owned = true;
				if (item.weapon != string.Empty)
				{
					SetItemOwned(item.weapon);
				}
				PurchasedPlayer();
				return;
			}
		}

		// weapons
		foreach(WeaponItem item in weapons)
		{
			if(item.name == name)
			{
				item.owned = true;
				PurchasedWeapon();
				return;
			}
		}
		
		// chests
		foreach(ChestItem item in chests)
		{
			if(item.name == name)
			{
				item.owned = true;
				OpenedArtworkChest();
				return;
			}
		}
	}
	
	/// <summary>
	/// Looks only at weapons and chests, so a player name always returns false.
	/// </summary>
	public bool ItemOwned(string name)
	{
		foreach(WeaponItem item in weapons)
		{
			if(item.name == name)
			{
				return item.owned;
			}
		}
		
		foreach(ChestItem item in chests)
		{
			if(item.name == name)
			{
				return item.owned;
			}
		}
		
		return false;
	}
	
	public bool AllArtChestsOwned()
	{
		// Returns true for an empty array or one with no artwork chests.
		foreach(ChestItem item in chests)
		{
			if(item.artwork == true && item.owned == false)
			{
				return false;
			}
		}
		
		return true;
	}
	
	// CONSUMABLE METHODS ========================================
	
	public ConsumableItem GetConsumableItem(string name)
	{
		foreach(ConsumableItem item in consumables)
		{
			if(item.name == name)
			{
				return item;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// An empty name, or a consumable with quantity 0, clears the selection. A name that matches
	/// nothing leaves the current choice unchanged, but the display is refreshed in every case.
	/// </summary>
	public void SetActiveConsumable(string name)
	{
		if(name != string.Empty)
		{
			foreach(ConsumableItem item in consumables)
			{
				if(item.name == name)
				{
					
					// only use consumable if you have some
					if(item.quantity > 0)
					{
						consumableName = name;
						activeConsumable = item;
					}
					else
					{
						name = string.Empty;
					}
					
					break;
				}
			}
		}
		
		// set no consumable
		if(name == string.Empty)
		{
			consumableName = string.Empty;
			activeConsumable = null;
		}
		
		// update quantity on screen
		if(LevelManager.Instance != null)
		{
			LevelManager.Instance.ActiveConsumableSet();
		}
	}
	
	public void UseActiveConsumable()
	{
		UseConsumable(activeConsumable);
	}
	
	/// <summary>
	/// Does nothing outside a level (no LevelManager) or when quantity is 0. Each functionNames[i]
	/// is sent with functionParams[i], so functionParams needs at least as many entries.
	/// </summary>
	public void UseConsumable(ConsumableItem consumable)
	{
		if(LevelManager.Instance != null)
		{
			if(consumable != null)
			{
				if(consumable.quantity > 0)
				{
					consumable.quantity--;
						
					if(consumable.useSfx != null)
					{
						AudioManager.Instance.PlaySnd(consumable.useSfx);
					}
					
					for(int counter = 0; counter < consumable.functionNames.Length; counter++)
					{
						LevelManager.Instance.playerTransform.SendMessage(consumable.functionNames[counter], consumable.functionParams[counter], SendMessageOptions.DontRequireReceiver);
					}
					
					// remove from inv
					if(consumable.quantity <= 0 && consumable == activeConsumable)
					{
						SetActiveConsumable(string.Empty);
					}
					else if(LevelManager.Instance != null)
					{
						LevelManager.Instance.ActiveConsumableSet();	// update text
					}
				}
			}
		}
	}
	
	// WEAPON METHODS ========================================
	
	public void UnlockWeapon(string name)
	{
		// Unlike SetItemOwned, this sets every matching weapon and runs no achievement check.
		foreach(WeaponItem item in weapons)
		{
			if(item.name == name)
			{
				item.owned = true;
			}
		}
	}
	
	public void SetActiveWeapon(string name)
	{
		foreach(WeaponItem item in weapons)
		{
			if(item.name == name)
			{
				weaponName = name;
				activeWeapon = item;
				
				if(LevelManager.Instance != null)
				{
					LevelManager.Instance.ActiveWeaponSet();
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// activeWeapon must be set. It searches forward from the active weapon for the next owned one,
	/// then wraps to the start. With [A, B, C], B active, C unowned and A owned, A is chosen; if
	/// only B is owned, B is chosen again.
	/// </summary>
	public void NextWeapon()
	{
		for(int counter = 0; counter < weapons.Length; counter++)
		{
			if(weapons[counter].name == activeWeapon.name)
			{
				counter++;
				
				while(counter < weapons.Length)
				{
					// loop and see if you own next weapon in list
					if(weapons[counter].owned == true)
					{
						SetActiveWeapon(weapons[counter].name);
						return;
					}
					
					counter++;
				}
				
				counter = 0;
				
				// no weapon found so we should start again and wrap around
				while(counter < weapons.Length)
				{
					// loop and see if you own next weapon in list
					if(weapons[counter].owned == true)
					{
						SetActiveWeapon(weapons[counter].name);
						return;
					}
					
					counter++;
				}
			}
		}
	}
	
	// PLAYER METHODS ========================================
	
	public PlayerItem GetPlayerItem(string name)
	{
		foreach(PlayerItem item in players)
		{
			if(item.name == name)
			{
				return item;
			}
		}
		
		return null;
	}
	
	public void SetActivePlayer(string name, PlayerController.State state)
	{
		foreach(PlayerItem item in players)
		{
			if(item.name == name)
			{	
				playerName = name;
				activePlayer = item;
				
				if(LevelManager.Instance != null)
				{
					LevelManager.Instance.ActivePlayerSet(state);
				}
				break;
			}
		}
	}
	
	// LEVEL METHODS ========================================
	
	public void UnlockLevels(string[] names)
	{
		foreach(string name in names)
		{
			foreach(LevelItem item in levels)
			{
				if(item.name == name)
				{
					item.unlocked = true;
					
					break;
				}
			}
		}
	}

	public LevelItem GetLevelItem(string name)
	{
		foreach(LevelItem item in levels)
		{
			if(item.name == name)
			{
				return item;
			}
		}
		
		return null;
	}
	
	public LevelItem GetCurrentLevelItem()
	{
		// Matches against the loaded scene name, so a level's name must equal its scene name.
		foreach(LevelItem item in levels)
		{
			if(item.name == Application.loadedLevelName)
			{
				return item;
			}
		}
		
		return null;
	}
	
	// CHEST METHODS ========================================
	
	public void UnlockChest(string name)
	{
		foreach(ChestItem item in chests)
		{
			if(item.name == name)
			{
				item.unlocked = true;
			} 
		}
	}
	
	public ChestItem GetChestItem(string name)
	{
		foreach(ChestItem item in chests)
		{
			if(item.name == name)
			{
				return item;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Clears the billing caller, so later callbacks notify no one. It then saves (which may
	/// convert to nightmare mode), releases the texture swaps and unused assets, and switches to
	/// the "Loading" scene.
	/// </summary>
	public void LoadLevel(string levelName)
	{
		// set loading screen level
		levelToLoad = levelName;
		
		returnCaller = null;
		
		SaveGame();
		
		ReleaseTextureSwap();

		Resources.UnloadUnusedAssets();
		
		Application.LoadLevel("Loading");
	}
	
	#region Button Calls
	
	public void OnAchievementsButton(IUIObject obj)
	{
		// A user who is not signed in is sent to authentication instead, and the list is not shown
		// in that call.
		if(PlayGameServices.isSignedIn())
		{
			PlayGameServices.showAchievements();
		}
		else
		{
			PlayGameServices.authenticate();
		}
	}
	
	#endregion
	
	#region Achievements
	
	/// <summary>
	/// Only reveals; the unlock happens in SaveGame once didTutorial is true.
	/// </summary>
	public void DidTutorial()
	{
		PlayGameServices.revealAchievement("ACHIEVEMENT_ID_01");
	}
	
	/// <summary>
	/// The first visit reveals ACHIEVEMENT_ID_02 and a full set unlocks ACHIEVEMENT_ID_03. When
	/// there is only one NPC, the first branch wins and SaveGame does the unlock.
	/// </summary>
	private void VisitedNPC()
	{
		// count visited NPCs
		int count = 0;
		
		for(int counter = 0; counter < npcVisited.Length; counter++)
		{
			if(npcVisited[counter] == true)
			{
				++count;
			}
		}
		
		if(count == 1)
		{
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_02");
		}
		else if(count == npcVisited.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_03", true);
		}
	}
	
	private void GameComplete()
	{
		PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_04", true);
	}
	
	private void NightmareComplete()
	{
		PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_05", true);
		
		// A nightmare finish with no deaths also unlocks the platinum god achievement.
		if(deaths == 0)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_07", true);
		}
	}
	
	private void PurchasedWeapon()
	{
		int itemOwned = 0;
		
		foreach(WeaponItem item in weapons)
		{
			if(item.owned == true)
				++itemOwned;
		}
		
		if(itemOwned == weapons.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_08", true);
		}
	}
	
	private void PurchasedPlayer()
	{
		int itemOwned = 0;
		
		foreach(PlayerItem item in players)
		{
			if(item.owned == true)
				++itemOwned;
		}
		
		if(itemOwned == players.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_09", true);
		}
	}
	
	/// <summary>
	/// Uses the same exact total of 21 sigils as SaveGame.
	/// </summary>
	public void OpenedDeathbatChest()
	{
		int sigilsGot = 0;
		
		// count sigils
		foreach(LevelItem item in levels)
		{
			for(int counter = 0; counter < item.sigils.Length; counter++)
			{
				if(item.sigils[counter] == true)
					++sigilsGot;
			}
		}
		
		if(sigilsGot == 21)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_10", true);
		}
	}
	
	private void OpenedArtworkChest()
	{
		// Counts every owned chest, not only artwork ones as AllArtChestsOwned does.
		int chestsOwned = 0;
		
		foreach(ChestItem item in chests)
		{
			if(item.owned == true)
				++chestsOwned;
		}
		
		if(chestsOwned == chests.Length)
		{
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_11", true);
		}
	}
	
	private void RevealAchievements()
	{
		// Runs once, after sign-in. The flag is saved, so a loaded save that already revealed them
		// skips this.
		if(achievementsRevealed == false && PlayGameServices.isSignedIn())
		{
			achievementsRevealed = true;
			
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_01");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_02");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_03");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_04");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_05");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_06");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_07");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_08");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_09");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_10");
			PlayGameServices.revealAchievement("ACHIEVEMENT_ID_11");
		}
	}
	
	#endregion
}
