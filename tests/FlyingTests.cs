/*
 * Exercises flying mode: a track of NavigationBlocks generated ahead of the hero, enemy waves
 * dealt from EnemyBlocks, and the flying boss. LoadFlying registers a scene whose builder makes a
 * FlyingLevel with one block entry, a start block whose own list holds a given first block, a
 * FlyingLevelManager and a FlyingCamera, and then loads that scene. Path, Block, Straight, Shot
 * and Wave build prefabs with EngineHost.NewPrefab, and the scene instantiates them as "(Clone)"
 * objects, which the asserts look up by name. CueLog writes into the static cues list, which
 * LoadEncounter clears after loading, and StepUntil fails with the recorded exceptions in its
 * message.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlyingTests
{
	/// <summary>
	/// Static so every CueLog instance writes to the same list; only LoadEncounter clears it, so
	/// only the encounter tests read it.
	/// </summary>
	static readonly List<string> cues = new List<string>();

	// Records what an enemy's navigator tells the enemy.
	public class CueLog : MonoBehaviour
	{
		/// <summary>
		/// Cue point names are appended in the order the navigator reaches them.
		/// </summary>
		void OnCuePoint(ORCuePointParams p) { cues.Add(p.cuePoint.name); }
		/// <summary>
		/// Every path the navigator finishes adds "end", so one enemy's log covers its enter,
		/// attack and exit paths.
		/// </summary>
		void OnNavigationEnd(UniPathNavigator n) { cues.Add("end"); }
	}

	static UniPath Path(GameObject go, params Vector3[] points)
	{
		UniPath path = go.AddComponent<UniPath>();
		// Points are appended in the order given, and the order sets the direction of travel.
		foreach (Vector3 p in points) path.points.Add(new ORPoint(p));
		return path;
	}

	static GameObject Block(string name, params Vector3[] points)
	{
		GameObject go = EngineHost.NewPrefab(name);
		NavigationBlock nb = go.AddComponent<NavigationBlock>();
		nb.isStraight = true;
		nb.pathNormal = Path(go, points);
		return go;
	}

	/// <summary>
	/// A straight block runs 20 units along +Z.
	/// </summary>
	static GameObject Straight(string name) { return Block(name, Vector3.zero, new Vector3(0f, 0f, 20f)); }

	static LevelItem Level(string name)
	{
		KeyLock[] locks = new KeyLock[4];
		// Four locks, each requiring 1, so the wall test can use index 2; the empty arrays give
		// the level no sigils, chests, tasks or NPC states.
		for (int i = 0; i < locks.Length; i++) locks[i] = new KeyLock { name = "", required = 1 };
		return new LevelItem { name = name, infos = Scenes.Info(name), keyLocks = locks, keyLocksBackup = new KeyLock[0],
			sigils = new bool[0], chests = new bool[0], tasks = new bool[0], npcStates = new int[0] };
	}

	// After Boot: gives the hero a flying prefab (the Knight with FlyingController) and loads a flying scene: the level scene, a
	// camera that flies behind the hero, a start block of startLength whose own list deals `first`, a level dealing `block`.
	static void LoadFlying(string scene, float startLength, GameObject first, GameObject block, float flightTime, System.Action extra = null)
	{
		GameManager gm = GameManager.Instance;
		GameObject hero = (GameObject)Resources.Load("Knight");
		// The component is added to the loaded Knight object, which is then registered under its
		// own name for the flying prefab.
		hero.AddComponent<FlyingController>();
		EngineHost.RegisterResource("FlyingKnight", hero);
		gm.players[0]._prefabFlyingName = "FlyingKnight";
		// Level 0 is kept, and the flying scene and "The Wicked End" are added so their level
		// items exist; the boss test checks both.
		gm.levels = new LevelItem[] { gm.levels[0], Level(scene), Level("The Wicked End") };
		GameObject end = Straight("End");
		EngineHost.RegisterScene(scene, () => {
			Scenes.LevelScene();
			FlyingLevel level = new GameObject("FlyingLevel").AddComponent<FlyingLevel>();
			level.frequencyPeriods = 1;
			// One period with a single entry of frequency 1, and totals of 1, so every deal from
			// the level picks `block`.
			level.navBlocks.Add(new NavBlock { go = block, frequency = { 1 } });
			level.navBlocksFreqTotal.Add(1);
			level.navBlocksStraightFreqTotal.Add(1);
			GameObject start = new GameObject("Start");
			NavigationBlock sb = start.AddComponent<NavigationBlock>();
			sb.pathNormal = Path(start, Vector3.zero, new Vector3(0f, 0f, startLength));
			// The start block's own list holds only `first`, so depth 1 is always `first`.
			sb.navBlocks.Add(new NavBlock { go = first });
			FlyingLevelManager flm = new GameObject("FlyingLevelManager").AddComponent<FlyingLevelManager>();
			flm.level = level;
			flm.startBlock = sb;
			flm.endBlock = end;
			flm.flightTime = flightTime;
			new GameObject("FlyingCamera").AddComponent<FlyingCamera>().transitionTime = 1f;
			// extra runs inside the scene builder, after the FlyingLevel and manager exist, so it
			// can adjust them before the scene starts running.
			if (extra != null) extra();
		});
		Application.LoadLevel(scene);
	}

	static void StepUntil(System.Func<bool> done, int max = 1000)
	{
		for (int i = 0; i < max && !done(); i++) EngineHost.Step();
		// On failure the message lists every exception recorded so far.
		Assert.True(done(), string.Join("\n", EngineHost.Exceptions));
	}

	static NavigationBlock[] Blocks() { return (NavigationBlock[])Object.FindObjectsOfType(typeof(NavigationBlock)); }

	static Projectile[] Shots() { return (Projectile[])Object.FindObjectsOfType(typeof(Projectile)); }

	static GameObject Shot(float lifetime)
	{
		GameObject shot = EngineHost.NewPrefab("Shot");
		shot.AddComponent<BoxCollider>().isTrigger = true;
		Projectile p = shot.AddComponent<Projectile>();
		// Speed 0 leaves shots where they spawn, so their count changes only with firing and
		// lifetime.
		p.speed = 0f;
		p.lifetimeMax = lifetime;
		return shot;
	}

	static void Hit(GameObject target, float damage)
	{
		target.SendMessage("OnHit", new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), damage, 0f), SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Each route flies at velocity 20 and looks toward its target.
	/// </summary>
	static EnemyPath Route(UniPath path) { return new EnemyPath { movePath = path, velocity = 20f, lookMode = ORLookMode.Target }; }

	// A wave of one enemy, around the hero: in from ahead, two attack runs across (firing between the cue points, once
	// the attack delay after each AttackStart has passed), out.
	static GameObject Wave()
	{
		GameObject enemy = EngineHost.NewPrefab("Enemy");
		enemy.AddComponent<UniPathNavigator>();
		enemy.AddComponent<HealthController>().maxHealth = 10f;
		FlyingEnemyController fec = enemy.AddComponent<FlyingEnemyController>();
		enemy.AddComponent<CueLog>();
		fec.weapon = Shot(1.5f);
		fec.myWeaponTransform = new GameObject("Gun").transform;
		fec.myWeaponTransform.parent = enemy.transform;
		GameObject wave = EngineHost.NewPrefab("Wave");
		EnemyBlock eb = wave.AddComponent<EnemyBlock>();
		eb.objectPrefab = enemy;
		// One loop: the attack path is flown twice, as the cue sequence in the navigator test
		// shows.
		eb.attackLoopMin = eb.attackLoopMax = 1;
		eb.firingDelay = 0.2f;
		eb.attackDelay = 0.3f;
		// The run crosses in front of the hero from x 10 to x −10 at z 20; the cue points sit at
		// 0.2 and 0.8 of the path.
		UniPath attack = Path(wave, new Vector3(10f, 0f, 20f), new Vector3(-10f, 0f, 20f));
		attack.cuePoints.Add(new ORCuePoint(0.2f, "AttackStart"));
		attack.cuePoints.Add(new ORCuePoint(0.8f, "AttackEnd"));
		// The enter path ends where the attack path begins, and the exit path starts where it
		// ends, so the three routes join into one flight.
		eb.pathEnter.Add(Route(Path(wave, new Vector3(10f, 0f, 30f), new Vector3(10f, 0f, 20f))));
		eb.pathAttack.Add(Route(attack));
		eb.pathExit.Add(Route(Path(wave, new Vector3(-10f, 0f, 20f), new Vector3(-10f, 0f, 30f))));
		return wave;
	}

	// The first block is an encounter; the level deals it one wave.
	static void LoadEncounter()
	{
		Scenes.Boot();
		GameObject first = Straight("Encounter");
		// Marking the first block as an encounter starts the wave at depth 1.
		first.GetComponent<NavigationBlock>().isEnemyEncounter = true;
		// A flight time of 300 s keeps the end block from coming during the test.
		LoadFlying("Portal", 80f, first, Straight("Block"), 300f, () => {
			FlyingLevel level = (FlyingLevel)Object.FindObjectOfType(typeof(FlyingLevel));
			level.encounters.Add(new Encounter { go = Wave(), frequency = { 1 } });
			level.encountersFreqTotal.Add(1);
		});
		// Cleared after loading so the list holds only this test's cues.
		cues.Clear();
	}

	[Fact]
	public void J48_TheTrackBuildsAheadGoesBehindAndEndsWithTheEndBlock()
	{
		Scenes.Boot();
		GameObject first = Straight("Switched");
		GameObject sw = new GameObject("Switch");
		sw.transform.parent = first.transform;
		sw.transform.localPosition = new Vector3(0f, 0f, 10f);
		sw.AddComponent<BoxCollider>().isTrigger = true;
		// The switch sits 10 units into the block, so the hero passes it partway through depth 2.
		sw.AddComponent<WallSwitch>();
		GameObject w = new GameObject("Wall");
		w.transform.parent = first.transform;
		Animation anim = w.AddComponent<Animation>();
		anim.AddClip(Scenes.Clip("open", 100f), "open");
		anim.AddClip(Scenes.Clip("close", 100f), "close");
		Wall wall = w.AddComponent<Wall>();
		// With an inverted lock, the wall opens while the lock is still required.
		wall.invertedLock = true;
		wall.lockNumber = 2; // the lock of a switch at an even depth
		GameObject fork = EngineHost.NewPrefab("Fork"); // two halls and no way on: the joystick picks the side
		NavigationBlock nb = fork.AddComponent<NavigationBlock>();
		nb.pathLeft = Path(fork, Vector3.zero, new Vector3(-10f, 0f, 20f));
		nb.pathRight = Path(fork, Vector3.zero, new Vector3(10f, 0f, 20f));
		nb.navBlocksLeft.Add(new NavBlock { go = Straight("LeftHall") });
		nb.navBlocksRight.Add(new NavBlock { go = first });
		LoadFlying("Portal", 60f, fork, Straight("Block"), 6f); // the hero has entered before the fork
		FlyingLevelManager flm = FlyingLevelManager.Instance;

		// The touch holds the joystick right until the hero reaches depth 1, then it is released.
		Input.SetTouches(new Touch(0, new Vector2(448f, 320f), TouchPhase.Moved)); // right
		StepUntil(() => flm.playerDepth == 1);
		Input.SetTouches();
		StepUntil(() => flm.playerDepth == 2);
		EngineHost.Step();
		// Steering right took the fork's right branch, so `first` ("Switched") is the active block
		// at depth 2.
		Assert.Equal("Switched(Clone)", Blocks().Single(b => b.blockDepth == 2 && b.isActivePath).name);
		Wall placed = (Wall)Object.FindObjectOfType(typeof(Wall));
		// The placed wall starts by closing.
		Assert.True(placed.animation.IsPlaying("close"));
		// When the hero is at depth 2, blocks already exist out to depth 6.
		Assert.Equal(6, Blocks().Max(b => b.blockDepth));
		StepUntil(() => flm.playerDepth == 3);
		// Passing the switch leaves lock 2 required; with the inverted lock the wall opens anyway.
		Assert.Equal(1, LevelManager.Instance.currentLevel.keyLocks[2].required);
		Assert.True(placed.animation.IsPlaying("open"));
		Assert.False(flm.endStarted);

		StepUntil(() => Blocks().Any(b => b.name == "End(Clone)"));
		// The end block is dealt only once the flight time of 6 s has run out.
		Assert.True(flm.flightTime <= 0f);
		StepUntil(() => flm.playerDepth == Blocks().Max(b => b.blockDepth));
		EngineHost.Step(20);
		NavigationBlock[] left = Blocks();
		Assert.Equal(new[] { "Block(Clone)", "End(Clone)" }, left.OrderBy(b => b.blockDepth).Select(b => b.name));
		// Blocks behind the hero are removed, keeping the oldest exactly retainDepth behind.
		Assert.Equal(flm.playerDepth - flm.retainDepth, left.Min(b => b.blockDepth));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J48_InLinearOrderTheLevelDealsEachOfItsBlocksInTurn()
	{
		Scenes.Boot();
		GameObject second = Straight("Second");
		LoadFlying("Portal", 20f, Straight("First"), Straight("Block"), 300f, () => {
			FlyingLevel level = (FlyingLevel)Object.FindObjectOfType(typeof(FlyingLevel));
			level.linearOrder = true;
			level.navBlocks.Add(new NavBlock { go = second, frequency = { 1 } });
			// straightStartMin 0 lets the level deal from its list from the start, giving the
			// order below.
			FlyingLevelManager.Instance.straightStartMin = 0;
		});
		EngineHost.Step(5);
		// linearOrder deals the entries in turn: Block, then the added Second, then Block again;
		// First comes from the start block's own list.
		Assert.Equal(new[] { "First(Clone)", "Block(Clone)", "Second(Clone)", "Block(Clone)" },
			Blocks().Where(b => b.blockDepth > 0).OrderBy(b => b.blockDepth).Take(4).Select(b => b.name));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J48_ANavigationBlockPlacesTheNextBlockAtItsPathEnd()
	{
		Scenes.Boot();
		// The turn's path ends at (10, 0, 20) after heading diagonally from (0, 0, 10), so the
		// direction of its last segment is (1, 0, 1).
		GameObject turn = Block("Turn", Vector3.zero, new Vector3(0f, 0f, 10f), new Vector3(10f, 0f, 20f));
		// An up vector of 30° at position 1 rolls the end of the path.
		turn.GetComponent<UniPath>().upVectors.Add(new ORUpVector(1f) { angle = 30f });
		// Using the turn as both first and dealt block makes all four depths turns, so each link
		// can be checked the same way.
		LoadFlying("Portal", 20f, turn, turn, 300f);
		EngineHost.Step(5);
		NavigationBlock[] chain = Blocks().Where(b => b.blockDepth > 0).OrderBy(b => b.blockDepth).ToArray();
		Assert.Equal(new[] { 1, 2, 3, 4 }, chain.Select(b => b.blockDepth));
		for (int i = 1; i < chain.Length; i++)
		{
			Transform prev = chain[i - 1].transform, next = chain[i].transform;
			Assert.Same(chain[i - 1], chain[i].blockPrev);
			// Each next block starts at the previous path's end, faces along its last segment and
			// is rolled 30°, each within a small tolerance.
			Assert.True(Vector3.Distance(prev.TransformPoint(new Vector3(10f, 0f, 20f)), next.position) < 0.01f);
			Assert.True(Vector3.Angle(prev.TransformDirection(new Vector3(1f, 0f, 1f)), next.forward) < 0.5f);
			Assert.True(Mathf.Abs(Vector3.Angle(prev.up, next.up) - 30f) < 0.5f);
		}
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J49_AnEncounterSendsAWaveThatFliesShootsAndEndsOnceItsEnemiesAndShotsAreGone()
	{
		LoadEncounter();
		FlyingLevelManager flm = FlyingLevelManager.Instance;
		Transform hero = LevelManager.Instance.playerTransform;

		// The wave appears while the hero is still in the encounter block at depth 1.
		StepUntil(() => Object.FindObjectOfType(typeof(EnemyBlock)) != null);
		Assert.Equal(1, flm.playerDepth);
		Assert.True(flm.encounterStarted && flm.encounterActive);
		EnemyBlock wave = (EnemyBlock)Object.FindObjectOfType(typeof(EnemyBlock));
		GameObject enemy = wave.encounterObjects[0];
		StepUntil(() => Shots().Length > 0);
		Assert.Same(enemy, Shots()[0].Owner);
		// The wave is placed at the hero, and the hero rides under the controller's moveParent.
		Assert.Equal(hero.position, wave.transform.position);
		Assert.Same(FlyingController.Instance.moveParent, hero.parent);
		Transform cam = ((FlyingCamera)Object.FindObjectOfType(typeof(FlyingCamera))).transform;
		// The camera is within 10 units of the point 16 up and 70 behind the hero.
		Assert.True(Vector3.Distance(hero.TransformPoint(new Vector3(0f, 16f, -70f)), cam.position) < 10f);

		// The enemy leaves by its exit path while its shots, with a 1.5 s lifetime, are still
		// alive, and the wave stays active until they are gone.
		StepUntil(() => enemy == null);
		Assert.True(Shots().Length > 0);
		Assert.True(wave != null && flm.encounterActive);
		StepUntil(() => Shots().Length == 0);
		// One step after the last shot is gone, the wave is destroyed and the encounter flags are
		// cleared.
		EngineHost.Step();
		Assert.True(wave == null);
		Assert.False(flm.encounterStarted || flm.encounterActive);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J49_AShotDownEnemyEndsItsWaveAtOnce()
	{
		LoadEncounter();
		StepUntil(() => Object.FindObjectOfType(typeof(FlyingEnemyController)) != null);
		Assert.False(LevelManager.Instance.disableInput);
		EnemyBlock wave = (EnemyBlock)Object.FindObjectOfType(typeof(EnemyBlock));
		// 10 damage equals maxHealth 10, so one hit kills it during its enter path.
		Hit(wave.encounterObjects[0], 10f);
		EngineHost.Step(2);
		Assert.True(wave == null);
		// No cue and no "end" were logged: it died before finishing any path.
		Assert.Empty(cues);
		Assert.False(FlyingLevelManager.Instance.encounterActive);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J49_AFlyingEnemysNavigatorReachesAttackStartAttackEndAndThePathsEnd()
	{
		LoadEncounter();
		List<int> shotsAt = new List<int>();
		int shots = 0;
		// Each time the shot count rises, records how many cues had been logged by then; stops
		// once the wave exists with no enemy left.
		StepUntil(() => {
			int now = Shots().Length;
			if (now > shots) shotsAt.Add(cues.Count);
			shots = now;
			return Object.FindObjectOfType(typeof(EnemyBlock)) != null && Object.FindObjectOfType(typeof(FlyingEnemyController)) == null;
		});
		Assert.Equal(new[] { "end", "AttackStart", "AttackEnd", "end", "AttackStart", "AttackEnd", "end", "end" }, cues);
		// Shots start only after 2 cues (end, AttackStart) or 5 (the second AttackStart), so all
		// firing falls inside the two attack windows.
		Assert.All(shotsAt, n => Assert.True(n == 2 || n == 5));
		Assert.Contains(2, shotsAt);
		Assert.Contains(5, shotsAt);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J50_TheFlyingBossAttacksTakesHitsAndItsDefeatCompletesTheGame()
	{
		GameManager gm = Scenes.Boot();
		FlyingBoss boss = null;
		GameObject block = Straight("Block");
		LoadFlying("Final Boss", 80f, block, block, 300f, () => {
			GameObject b = new GameObject("Boss");
			Animation anim = b.AddComponent<Animation>();
			// Each clip is 0.5 long, keeping the boss's states short.
			foreach (string clip in new[] { "flying_idle", "flying_gethit", "flying_attack", "flying_axethrow", "flying_death" })
				anim.AddClip(Scenes.Clip(clip, 0.5f), clip);
			b.AddComponent<HealthController>();
			// The boss's path runs along +Z from 60 to 260 at height 5, well ahead of the hero.
			b.AddComponent<UniPathNavigator>().path = Path(new GameObject("BossPath"), new Vector3(0f, 5f, 60f), new Vector3(0f, 5f, 260f));
			boss = b.AddComponent<FlyingBoss>();
			boss.enemyName = "Boss";
			boss.stateNext = Enemy.State.IDLE;
			boss.waitTime = 0.5f;
			boss.idleTimeMin = 0.2f;
			boss.idleTimeMax = 0.4f;
			boss.attackTime = boss.shootTime = 0.2f;
			boss.prefabMagicCharge = EngineHost.NewPrefab("Charge");
			boss.prefabMagic = boss.shootEffect = Shot(4f);
			// Three zero offsets spawn the magic at the transform itself.
			boss.magicOffsets = new Vector3[3];
			boss.magicTransform = boss.shootEffectTransform = b.transform;
			boss.deathExplosion = EngineHost.NewPrefab("Explosion");
		});
		LevelManager lm = LevelManager.Instance;

		StepUntil(() => Shots().Any(s => s.Owner == boss.gameObject));
		// The shot's damage matches the state that fired it: shootDamage in SHOOT, otherwise
		// attackDamage.
		Assert.Equal(boss.stateCurrent == Enemy.State.SHOOT ? boss.shootDamage : boss.attackDamage, Shots().First(s => s.Owner == boss.gameObject).damage);
		// Input is disabled at the start of the fight; the test waits for it to come back before
		// hitting.
		StepUntil(() => !lm.disableInput);
		Assert.True(boss.transform.position.z > 60f);
		// 40 damage leaves the bar at 0.6, compared to three decimals.
		Hit(boss.gameObject, 40f);
		EngineHost.Step(2);
		Assert.Equal(Enemy.State.GETHIT, boss.stateCurrent);
		Assert.Equal(0.6f, lm.enemyHealthBar.Value, 3);
		Assert.Equal("Boss", lm.enemyNameText.Text);
		Assert.False(gm.gameComplete);

		Hit(boss.gameObject, 100f);
		EngineHost.Step(2);
		Vector3 stopped = boss.transform.position;
		StepUntil(() => gm.gameComplete);
		// Once dead the boss stops moving: its position stays the same until the game is complete.
		Assert.Equal(stopped, boss.transform.position);
		// Beating the boss completes both "The Wicked End" and the boss level, hides the enemy
		// bar, and then sets the map scene as the next level to load.
		Assert.True(gm.GetLevelItem("The Wicked End").completed);
		Assert.True(gm.GetLevelItem("Final Boss").completed);
		Assert.False(lm.enemyHealthBar.gameObject.activeSelf);
		StepUntil(() => gm.levelToLoad == gm.mapSceneName);
		Assert.Empty(EngineHost.Exceptions);
	}
}
