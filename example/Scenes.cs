/*
 * Builds the game's world in code. Boot clears shared engine, billing and Play Games state and
 * gives each run a fresh save folder under the temp directory. It then registers the Knight, Sword
 * and loading prefabs, and makes the camera and a GameManager with its starting items and stats.
 * LevelScene builds the level's camera, HUD, pause menu and checkpoint. LoadLevel registers that
 * builder under Level1, loads it and steps the engine so the hero can enter. Enemy makes one enemy
 * that a caller can add to a level through LoadLevel's extra callback.
 */
using System.IO;
using UnityEngine;

// The host's part: the boot objects and a level scene, built in code as the scenes and prefabs would hold them.
public static class Scenes
{
	public const string Level = "Level1";

	/// <summary>
	/// One English entry only, though Boot also lists French; name and description both repeat the
	/// given name.
	/// </summary>
	public static LocalizedItem[] Info(string name)
	{
		return new LocalizedItem[] { new LocalizedItem { language = SystemLanguage.English, name = name, description = name } };
	}

	/// <summary>
	/// damageMagic is always 5 and every weapon uses the Sword prefab; the other prefab names are
	/// empty strings rather than null.
	/// </summary>
	static WeaponItem Weapon(string name, bool owned, int cost, int damage)
	{
		return new WeaponItem { name = name, infos = Info(name), owned = owned, cost = cost, damageMelee = damage, damageMagic = 5,
			_prefabName = "Sword", _prefabProjectileName = "", _prefabMagicName = "", _prefabMagicChargeName = "" };
	}

	/// <summary>
	/// Every consumable starts available with capacity 9. functionNames and functionParams are
	/// parallel one-element arrays pairing a name with its number, e.g. OnCollectHealth with 50.
	/// </summary>
	static ConsumableItem Consumable(string name, int quantity, int cost, string function, float value)
	{
		return new ConsumableItem { name = name, infos = Info(name), available = true, quantity = quantity, capacity = 9, cost = cost,
			functionNames = new string[] { function }, functionParams = new float[] { value } };
	}

	static GameFont Font(SystemLanguage language)
	{
		// The font gets a material on the GUI/Text Shader, so code reading the font's material
		// finds one.
		return new GameFont { language = language, font = new Font { material = new Material(Shader.Find("GUI/Text Shader")) } };
	}

	public static AnimationClip Clip(string name, float length)
	{
		// Only name and length are set; every clip made in this file is 0.5 seconds long.
		return new AnimationClip { name = name, length = length };
	}

	// A fresh engine, save folder and billing, then the boot scene's objects: the camera, sound and the game state.
	public static GameManager Boot()
	{
		// Clearing shared static state first lets Boot run many times in one process without a run
		// seeing an earlier sign-in or achievement.
		EngineHost.Reset();
		Unibiller.Reset();
		PlayGameServices.signedIn = false;
		PlayGameServices.revealedAchievements.Clear();
		PlayGameServices.unlockedAchievements.Clear();
		// A new Guid-named folder for each Boot, so no run starts with save files left by another.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		RegisterPrefabs();
		GameManager gm = null;
		// gm is assigned inside the callback, so Boot returns null unless Build runs it before
		// returning.
		EngineHost.Build(() => {
			Camera();
			gm = new GameObject("GameManager").AddComponent<GameManager>();
			gm.saveGamePswrd = "secret";
			gm._loadingPrefabName = "LoadingDefault";
			// Only Sword is owned and free; Axe costs 100 of the 150 starting coins, so one
			// purchase leaves 50.
			gm.weapons = new WeaponItem[] {
				Weapon("Sword", true, 0, 10), Weapon("Axe", false, 100, 20) };
			// Only the health potion starts with stock (2); the rest start at 0 of their capacity
			// of 9.
			gm.consumables = new ConsumableItem[] {
				Consumable("Health Potion", 2, 10, "OnCollectHealth", 50),
				Consumable("Extra Life", 0, 50, "OnCollectLife", 1),
				Consumable("Extend Health", 0, 50, "OnExtendHealth", 10),
				Consumable("Extend Magic", 0, 50, "OnExtendMagic", 10) };
			// Rogue is not owned; both players use the Knight prefab and the Sword.
			gm.players = new PlayerItem[] {
				new PlayerItem { name = "Knight", owned = true, weapon = "Sword", _prefabName = "Knight" },
				new PlayerItem { name = "Rogue", weapon = "Sword", _prefabName = "Knight" } };
			gm.levels = new LevelItem[] { LevelItem(Level), LevelItem("Level2") };
			// Only Level1 starts unlocked.
			gm.levels[0].unlocked = true;
			gm.chests = new ChestItem[] { new ChestItem { name = "Art Chest", artwork = true }, new ChestItem { name = "Deathbat Chest" } };
			gm.languages = new SystemLanguage[] { SystemLanguage.English, SystemLanguage.French };
			gm.defaultFont = Font(SystemLanguage.English);
			gm.gameFonts = new GameFont[] { Font(SystemLanguage.English), Font(SystemLanguage.French) };
			gm.npcVisited = new bool[3];
			gm.playerName = "Knight";
			gm.weaponName = "Sword";
			gm.consumableName = "Health Potion";
			// Lives, health and magic start at their maximum, which may grow to the MaxMax cap: 3
			// of 9 lives, 100 of 200 health and magic.
			gm.lives = gm.livesMax = 3;
			gm.livesMaxMax = 9;
			gm.health = gm.healthMax = 100;
			gm.healthMaxMax = 200;
			gm.magic = gm.magicMax = 100;
			gm.magicMaxMax = 200;
			gm.coins = 150;
			gm.coinsMax = 999;
		});
		return gm;
	}

	static LevelItem LevelItem(string name)
	{
		// Each level has three sigils, two chests, two tasks and two NPC states, all unset, plus
		// one Gate Key lock needing one key. Its string fields are empty rather than null.
		return new LevelItem { name = name, animName = "", functionName = "", keyName = "", _prefabLoadingName = "", infos = Info(name), sigils = new bool[3], chests = new bool[2], tasks = new bool[2],
			npcStates = new int[2], keyLocks = new KeyLock[] { new KeyLock { name = "Gate Key", required = 1 } } };
	}

	// Each scene has a main camera with the sound manager on it.
	public static GameObject Camera()
	{
		GameObject cam = new GameObject("Main Camera");
		// The MainCamera tag is what Unity's Camera.main looks up.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioManager>();
		return cam;
	}

	// The prefabs the game loads by name: the hero, his sword, the damage number and the default loading screen.
	static void RegisterPrefabs()
	{
		// Registered under the same name Boot puts in gm._loadingPrefabName.
		EngineHost.RegisterResource("LoadingDefault", EngineHost.NewPrefab("LoadingDefault"));
		// The popup is never registered as a resource; the game reaches it only through the hero's
		// HealthController.popupValue.
		GameObject popup = EngineHost.NewPrefab("PopupValue");
		popup.AddComponent<TextMesh>();
		popup.AddComponent<Renderer>().material = new Material(Shader.Find("Transparent/Diffuse"));
		popup.AddComponent<PopupValue>();

		GameObject sword = EngineHost.NewPrefab("Sword");
		sword.AddComponent<BoxCollider>().isTrigger = true;
		sword.AddComponent<Renderer>();
		sword.AddComponent<MeleeWeaponTrail>();
		sword.AddComponent<DamageOther>();
		// Registered as Sword, the _prefabName that every WeaponItem from Weapon carries.
		EngineHost.RegisterResource("Sword", sword);

		GameObject hero = EngineHost.NewPrefab("Knight");
		hero.tag = "Player";
		// Four empty child bones, in the order the PlayerController fields take them below: upper
		// body, lower body, wings, weapon parent.
		Transform[] bones = new Transform[4];
		string[] boneNames = { "UpperBody", "LowerBody", "Wings", "WeaponParent" };
		for (int i = 0; i < bones.Length; i++)
		{
			bones[i] = new GameObject(boneNames[i]).transform;
			bones[i].parent = hero.transform;
		}
		Animation anim = hero.AddComponent<Animation>();
		// Each clip is added under its own name, so the anim strings set below must match these
		// names exactly.
		foreach (string clip in new string[] { "idle", "walk", "enter", "death", "fall", "gethit", "attack1", "attack2",
			"magicStart", "magicIdle", "magicShot", "magicDone", "magicCharging", "magicCharged" })
			anim.AddClip(Clip(clip, 0.5f), clip);
		hero.AddComponent<CharacterController>();
		HealthController health = hero.AddComponent<HealthController>();
		health.popupValue = popup;
		hero.AddComponent<PhysicsController>();
		PlayerController pc = hero.AddComponent<PlayerController>();
		pc.upperBodyBone = bones[0];
		pc.lowerBodyBone = bones[1];
		pc.wingsParent = bones[2];
		pc.weaponParent = bones[3];
		// Magic is cast from the weapon parent bone; portal and flash are bare prefabs that are
		// not registered as resources.
		pc.magicTransform = pc.weaponParent;
		pc.magicPortal = EngineHost.NewPrefab("MagicPortal");
		pc.magicFlash = EngineHost.NewPrefab("MagicFlash");
		// One shared 0.5-second clip serves every sound effect, both single and in arrays.
		pc.sfxSpawn = pc.sfxRespawn = pc.sfxChargeStart = pc.sfxChargeLoop = new AudioClip { name = "sfx", length = 0.5f };
		pc.sfxStepDirt = pc.sfxMeleeAttack = pc.sfxDeath = new AudioClip[] { pc.sfxSpawn };
		pc.animIdle = "idle"; pc.animWalk = "walk"; pc.animEnter = "enter"; pc.animDeath = "death"; pc.animFall = "fall";
		pc.animGethits = new string[] { "gethit" };
		pc.animMeleeAttacks = new string[] { "attack1", "attack2" };
		pc.animMagicAttackStart = "magicStart"; pc.animMagicAttackIdle = "magicIdle"; pc.animMagicAttackShot = "magicShot";
		pc.animMagicAttackDone = "magicDone"; pc.animMagicCharging = "magicCharging"; pc.animMagicChargedAttack = "magicCharged";
		EngineHost.RegisterResource("Knight", hero);
	}

	/// <summary>
	/// Makes a new object named name under parent and returns the component of type T added to it.
	/// </summary>
	static T Child<T>(Transform parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// The level scene: its camera following the hero, its manager with the HUD (the joystick, the pause button and menu)
	// and a checkpoint where the hero spawns; the hero is spawned by LevelManager.
	public static LevelManager LevelScene()
	{
		// Camera gives only the Camera and AudioManager, so the level's follow behaviour is added
		// here.
		Camera().AddComponent<PlayerCamera>();
		GameObject hud = new GameObject("HUD");
		Joystick stick = Child<Joystick>(hud.transform, "Joystick");
		stick.guiCamera = hud.AddComponent<Camera>();
		// The joystick sits at x = -1 with inner radius 0.5 and outer radius 1, and the HUD's own
		// camera is its GUI camera.
		stick.transform.position = new Vector3(-1f, 0f, 0f);
		stick.innerRadius = 0.5f;
		stick.outerRadius = 1f;
		stick.joystickBase = new GameObject("JoystickBase");
		stick.joystickBase.transform.parent = stick.transform;
		LevelManager lm = new GameObject("LevelManager").AddComponent<LevelManager>();
		lm.meleeButton = Child<UIButton>(hud.transform, "Melee");
		lm.magicButton = Child<UIButton>(hud.transform, "Magic");
		lm.chargeMagic = Child<UIProgressBar>(hud.transform, "Charge");
		lm.enemyHealthBar = Child<UIProgressBar>(hud.transform, "EnemyHealth");
		lm.weaponIconSprite = Child<PackedSprite>(hud.transform, "WeaponIcon");
		lm.consumableIconSprite = Child<PackedSprite>(hud.transform, "ConsumableIcon");
		lm.keyIconSprite = Child<PackedSprite>(hud.transform, "KeyIcon");
		lm.sigilIconSprite = Child<PackedSprite>(hud.transform, "SigilIcon");
		lm.consumableQuantity = Child<SpriteText>(hud.transform, "Quantity");
		lm.enemyNameText = Child<SpriteText>(hud.transform, "EnemyName");
		lm.tallyText = Child<SpriteText>(hud.transform, "Tally");
		UIButton pause = Child<UIButton>(hud.transform, "Pause");
		// Pause and Resume are wired by method name, so these strings must match methods on
		// LevelManager.
		pause.scriptWithMethodToInvoke = lm;
		pause.methodToInvoke = "Pause";
		lm.pauseMenu = new GameObject("PauseMenu").AddComponent<PauseManager>();
		UIButton resume = Child<UIButton>(lm.pauseMenu.transform, "Resume");
		resume.scriptWithMethodToInvoke = lm;
		resume.methodToInvoke = "Resume";
		// The menu starts hidden, and its Resume child is hidden with it.
		lm.pauseMenu.gameObject.SetActive(false);
		lm.sfxButtonPress = new AudioClip { name = "click", length = 0.1f };
		lm.music = new AudioClip { name = "music", length = 60f };
		lm.bossMusic = new AudioClip { name = "boss", length = 60f };
		// The checkpoint sits at the origin with a trigger collider; its glow scale when on is 2
		// on every axis.
		CheckPoint checkpoint = new GameObject("CheckPoint").AddComponent<CheckPoint>();
		checkpoint.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		checkpoint.theBase = Child<Renderer>(checkpoint.transform, "Base").gameObject;
		checkpoint.theGlow = Child<Renderer>(checkpoint.transform, "Glow").gameObject;
		checkpoint.glowScaleOn = Vector3.one * 2f;
		return lm;
	}

	// An enemy as its prefab holds it: clips, a body, a nav agent, health, its mover and, in front, a melee hitbox.
	public static EnemyBase Enemy(string name, Vector3 position, bool hitbox = true)
	{
		GameObject go = new GameObject(name);
		go.tag = "Enemy";
		go.transform.position = position;
		Animation anim = go.AddComponent<Animation>();
		foreach (string clip in new string[] { "idle", "chase", "attack", "shoot", "gethit", "death" })
			anim.AddClip(Clip(clip, 0.5f), clip);
		go.AddComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
		go.AddComponent<NavMeshAgent>();
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.useGravity = false;
		// With gravity off and X and Z rotation frozen, the body stays upright and turns only
		// about Y.
		body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		go.AddComponent<HealthController>();
		go.AddComponent<EnemyMoveController>();
		EnemyBase enemy = go.AddComponent<EnemyBase>();
		enemy.enemyName = name;
		// global:: is needed because this method is itself named Enemy, which hides the Enemy type
		// inside this class.
		enemy.stateNext = global::Enemy.State.IDLE;
		if (hitbox)
		{
			GameObject box = new GameObject("Hitbox");
			box.transform.parent = go.transform;
			// A 2-unit trigger box one unit up and one unit in front (local +Z) of the enemy,
			// dealing 10 damage.
			box.transform.localPosition = new Vector3(0f, 1f, 1f);
			box.transform.localScale = new Vector3(2f, 2f, 2f);
			box.AddComponent<BoxCollider>().isTrigger = true;
			box.AddComponent<EnemyHitbox>().damage = 10f;
		}
		return enemy;
	}

	// Loads the level through the engine, as Application.LoadLevel does, and steps until the hero has entered.
	public static LevelManager LoadLevel(System.Action extra = null)
	{
		// The builder runs LevelScene first and then extra, so extra can add enemies to the
		// finished level.
		EngineHost.RegisterScene(Level, () => { LevelScene(); if (extra != null) extra(); });
		Application.LoadLevel(Level);
		// 150 engine steps is the time given for the hero to enter before LevelManager.Instance is
		// read.
		EngineHost.Step(150);
		return LevelManager.Instance;
	}
}
