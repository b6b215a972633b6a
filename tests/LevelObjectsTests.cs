/*
 * Builds small level scenes and steps them frame by frame to check how locks, teleports, map
 * portals, sigils, props and hazards react when the hero walks into triggers, hits things or gains
 * keys. The static helpers at the top create positioned objects, triggers, clip-holding animations
 * and filled-in script fields. Each test boots, places its objects inside the LoadLevel callback,
 * then moves the hero with Walk, which sets the player position and steps the engine once so
 * trigger events fire. Every test ends with Clean, which fails if the engine host logged any
 * exception. The helpers are internal so MenuTests can reuse them through a static import.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

// J22 locks, J23 teleports, J25 map portals, J26 sigils, J27 props and loot, J28 hazards: the level's objects as the game starts them.
public class LevelObjectsTests
{
	/// <summary>
	/// Places every object on the z axis with x and y at zero. Because position is set after the
	/// parent and is the world position, the object sits at z wherever the parent is. Walk(z)
	/// therefore puts the hero on top of it.
	/// </summary>
	internal static GameObject Go(string name, float z, Transform parent = null)
	{
		GameObject g = new GameObject(name);
		if (parent != null) g.transform.parent = parent;
		g.transform.position = new Vector3(0f, 0f, z);
		return g;
	}

	/// <summary>
	/// The box collider is a trigger, so moving the hero to the same z with Walk makes it enter the
	/// object.
	/// </summary>
	internal static GameObject Trigger(string name, float z)
	{
		GameObject g = Go(name, z);
		g.AddComponent<BoxCollider>().isTrigger = true;
		return g;
	}

	// A child for each empty UI, Transform or GameObject field of the script, as its prefab or scene would hold them.
	internal static T Fill<T>(T c) where T : Component
	{
		// DeclaredOnly limits the scan to public instance fields of the script's own class.
		// Inherited fields are left untouched.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			System.Type t = f.FieldType;
			// Underscore fields are skipped, and so are fields the test has already set. Fill
			// never overwrites a value, so it can run after some fields are assigned by hand.
			if (f.Name.StartsWith("_") || f.GetValue(c) != null) continue;
			// && binds tighter than ||, so the assembly check applies only to the component case.
			// Components from the assembly that holds UnityEngine.Object, such as Renderer, are
			// not made. Arrays, numbers and other field types get null and stay empty.
			GameObject g = t == typeof(GameObject) || t == typeof(Transform) || typeof(Component).IsAssignableFrom(t) && t.Assembly != typeof(Object).Assembly ? Go(f.Name, 0f, c.transform) : null;
			// A GameObject field gets the child itself and a Transform field gets its transform. A
			// component field gets a new component of the field's type added to the child.
			if (g != null) f.SetValue(c, t == typeof(GameObject) ? (object)g : t == typeof(Transform) ? g.transform : g.AddComponent(t));
		}
		return c;
	}

	/// <summary>
	/// playAutomatically is turned off, so no clip plays until the code under test starts one. Each
	/// clip is 0.5 long and is stored under its own name, which tests later pass to IsPlaying.
	/// </summary>
	internal static Animation Anim(GameObject g, params string[] clips)
	{
		Animation a = g.AddComponent<Animation>();
		a.playAutomatically = false;
		foreach (string clip in clips) a.AddClip(Scenes.Clip(clip, 0.5f), clip);
		// The first name becomes the default clip. At least one name must be passed, or clips[0]
		// throws.
		a.clip = a[clips[0]].clip;
		return a;
	}

	/// <summary>
	/// Teleporting and then stepping once is how a test enters a trigger. To enter it a second
	/// time, the tests first Walk somewhere else, such as Walk(0f), and then walk back.
	/// </summary>
	internal static void Walk(float z)
	{
		LevelManager.Instance.playerTransform.position = new Vector3(0f, 0f, z);
		EngineHost.Step();
	}

	internal static void Hit(GameObject target, float damage)
	{
		// Delivers a hit as a message rather than a collision. DontRequireReceiver lets the call
		// go to objects with no OnHit handler without raising an error.
		target.SendMessage("OnHit", new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), damage, 0f), SendMessageOptions.DontRequireReceiver);
	}

	internal static void Clean() { Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions)); }
	internal static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 0.1f, expected + " vs " + actual); }
	/// <summary>
	/// A sound counts as played while an object named "Audio: " plus the clip name exists. Once
	/// that object is destroyed this returns false, which the tests use to check that a sound has
	/// stopped.
	/// </summary>
	internal static bool Played(string clip) { return GameObject.Find("Audio: " + clip) != null; }
	internal static AudioClip Sound(string name) { return new AudioClip { name = name, length = 5f }; }

	internal static PopupPanel Popup()
	{
		// Fill creates the panel child. Both messages hang under it, and the tests read index 0 as
		// the portal prompt and index 1 as the all-sigils message.
		PopupPanel popup = Fill(Go("Popup", 0f).AddComponent<PopupPanel>());
		popup.messages = new[] { Go("ENTER_PORTAL", 0f, popup.panel.transform), Go("SIGILS_COMPLETE", 0f, popup.panel.transform) };
		return popup;
	}

	/// <summary>
	/// Each lock starts needing one key. Tests assign these to gm.levels[0].keyLocks before
	/// LoadLevel, so the level starts with exactly this many locks.
	/// </summary>
	static KeyLock[] Locks(int count)
	{
		KeyLock[] locks = new KeyLock[count];
		for (int i = 0; i < count; i++) locks[i] = new KeyLock { name = "Key" + i, required = 1 };
		return locks;
	}

	[Fact]
	public void J22_KeyOpensTheGateAndEverythingOnItsLock()
	{
		Scenes.Boot();
		// These locals are captured by the lambda and assigned only when LoadLevel runs the
		// callback that builds the scene.
		Gate gate = null; Wall wall = null; ActivateUnlocked turn = null; GameObject lookAt = null, barrier = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			gate = Trigger("Gate", 10f).AddComponent<Gate>();
			Anim(gate.gameObject, "open", "close");
			gate.sfxOpen = new[] { Sound("gate") };
			gate.lookTargets = new[] { lookAt = Go("GateView", 14f) };
			gate.lookTimes = new[] { 0.2f };
			Anim((wall = Go("Wall", 30f).AddComponent<Wall>()).gameObject, "open", "close");
			(barrier = Go("Barrier", 30f)).AddComponent<DestroyWhenUnlocked>();
			turn = Fill(Go("Bridge", 30f).AddComponent<ActivateUnlocked>());
			// Fill made children for these two fields, and they are cleared again so the test runs
			// with them empty.
			turn.playAnimObj = turn.effectObj = null;
			turn.rotateTo = new Vector3(0f, 90f, 0f);
			LockTriggerMusic music = Go("Arena", 30f).AddComponent<LockTriggerMusic>();
			// The music is tied to lock 0, the same lock the gate key opens.
			music.lockNumber = 0; music.sfxMusic = Sound("miniboss");
		});
		KeyLock key = lm.currentLevel.keyLocks[0];
		// While lock 0 still needs a key, the arena's miniboss music plays and the bridge's
		// makeVisible object is hidden.
		Assert.True(Played("miniboss") && !turn.makeVisible.activeSelf);
		// The float argument names the lock number: 0f here, and 2f for lock 2 in the next test.
		lm.playerObject.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.DontRequireReceiver);
		lm.ActiveKeySet("Gate Key");
		Assert.True(lm.keyIconSprite.gameObject.activeSelf);
		Walk(10f);
		// Walking into the gate spends the key, which brings both owned and required to 0 and
		// hides the key icon again.
		Assert.True(key.owned == 0 && key.required == 0 && !lm.keyIconSprite.gameObject.activeSelf);
		EngineHost.Step(2);
		Assert.Same(lookAt.transform, PlayerCamera.Instance.targetLook);
		// barrier == null passes once the object is destroyed, because Unity's overloaded equality
		// reports destroyed objects as null.
		Assert.True(wall.animation.IsPlaying("open") && barrier == null);
		Assert.False(gate.animation.isPlaying); // opens once the camera has settled on the view
		// Waits at most 300 frames for the gate to start its animation, so a gate that never opens
		// fails instead of hanging.
		for (int i = 0; i < 300 && !gate.animation.isPlaying; i++) EngineHost.Step();
		Assert.True(gate.animation.IsPlaying("open") && Played("gate") && PlayerCamera.Instance.IsSettled());
		EngineHost.Step(150);
		// After 150 more frames the bridge must be shown and turned to 90 degrees about y, within
		// 0.1 degree.
		Assert.True(turn.makeVisible.activeSelf && Mathf.Abs(turn.transform.eulerAngles.y - 90f) < 0.1f);
		// Once the lock opens, the level music has replaced the miniboss music.
		Assert.True(Played("music") && !Played("miniboss"));

		key.required = 1; // the lock needs a key again: the gate and the wall close
		EngineHost.Step();
		Assert.True(gate.animation.IsPlaying("close") && wall.animation.IsPlaying("close"));
		Clean();
	}

	[Fact]
	public void J22_SwitchCrystalAndBossLocksOpenTheLocksTiedToThem()
	{
		// Five locks: 1 and 2 are opened by the switch and the crystal, 3 by MultiLock, 4 by
		// AllBossesDead, and 0 by keys at the door.
		GameManager gm = Scenes.Boot();
		gm.levels[0].keyLocks = Locks(5);
		GameObject sw = null, crystalKey = null, left = null, right = null, lever = null;
		MultiLock multi = null;
		Lock loose = null, door = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			sw = Go("Switch", 5f);
			Anim(sw, "thrown");
			// The ActivateIt child sits at the switch's z and targets the switch.
			Go("Activator", 5f, sw.transform).AddComponent<ActivateIt>().target = sw;
			sw.AddComponent<Switch>().keyForLock = 1;
			lever = Go("Lever", -20f);
			Anim(lever, "thrown");
			Go("Activator", -20f, lever.transform).AddComponent<ActivateIt>().target = lever;
			lever.AddComponent<Switch>(); // tied to no lock
			loose = Trigger("LooseLock", -20f).AddComponent<Lock>();
			Anim(loose.gameObject, "open");
			loose.lockNumber = -1;
			door = Trigger("Door", -10f).AddComponent<Lock>();
			Anim(door.gameObject, "open");
			// An empty sound list, so the door is expected to open without playing anything.
			door.sfxOpen = new AudioClip[0];
			CrystalLock crystal = Trigger("Crystal", 20f).AddComponent<CrystalLock>();
			crystal.lockNumber = new[] { 2 };
			crystal.keyObject = new[] { crystalKey = Go("CrystalKey", 20f) };
			multi = Go("MultiLock", 0f).AddComponent<MultiLock>();
			// MultiLock watches locks 1, 2 and 3. Its look targets are pointed at in that order
			// while each lock opens.
			multi.lockNumbers = new[] { 1, 2, 3 };
			multi.lookTargets = multi.followTargets = new[] { sw, crystal.gameObject, Go("BossDoor", 40f) };
			multi.lookDelays = new float[3];
			multi.lookTimes = new[] { 0.2f, 0.2f, 0.2f };
			AllBossesDead bosses = Go("Bosses", 0f).AddComponent<AllBossesDead>();
			// AllBossesDead waits on lock 3 and then opens lock 4.
			bosses.lockNumbers = new[] { 3 };
			bosses.unlockNumber = 4;
			CatapultGate catapult = Fill(Go("Catapult", 0f).AddComponent<CatapultGate>());
			// The catapult shows gateLeft for lock 1 and gateRight for lock 2, and also watches
			// lock 4.
			catapult.lockNumber1 = 1; catapult.lockNumber2 = 2; catapult.lockNumber3 = 4;
			left = catapult.gateLeft; right = catapult.gateRight;
		});
		KeyLock[] locks = lm.currentLevel.keyLocks;
		// Both catapult gates and the crystal's key object are hidden while their locks are shut.
		Assert.False(left.activeSelf || right.activeSelf || crystalKey.activeSelf);
		Hit(sw, 10f);
		EngineHost.Step();
		Assert.Equal(1, locks[1].required); // counted when the switch has thrown
		EngineHost.Step(30);
		// Thirty frames after the switch is thrown, lock 1 is open and only the left gate shows.
		Assert.True(locks[1].required == 0 && left.activeSelf && !right.activeSelf);
		// While MultiLock points the camera at its first target, the switch, player input stays
		// off.
		Assert.True(lm.disableInput && PlayerCamera.Instance.IsLooking() && PlayerCamera.Instance.targetLook == sw.transform);
		EngineHost.Step(200);
		// Input comes back once the camera sequence ends, within 200 frames.
		Assert.False(lm.disableInput);

		// A key for lock 2, which walking into the crystal at z 20 then spends.
		lm.playerObject.SendMessage("OnCollectGateKey", 2f, SendMessageOptions.DontRequireReceiver);
		Walk(20f);
		Assert.Equal(0, locks[2].required);
		EngineHost.Step(300);
		// After both opening sequences, MultiLock has destroyed itself and the crystal key and
		// right gate are shown.
		Assert.True(crystalKey.activeSelf && right.activeSelf && multi == null);
		Assert.True(locks[3].required == 0 && locks[4].required == 0); // MultiLock opened its last lock, then AllBossesDead its own
		Assert.False(lm.disableInput || PlayerCamera.Instance.IsLooking());

		Assert.True(loose == null); // a lock with no number is open from the start
		// The lever's Switch keeps its default lock number and is still expected to play its
		// thrown animation when hit.
		Hit(lever, 10f);
		EngineHost.Step();
		Assert.True(lever.animation.IsPlaying("thrown"));
		// Two keys for lock 0. The door at z -10 needs only one of them.
		lm.playerObject.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.DontRequireReceiver);
		lm.playerObject.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.DontRequireReceiver);
		Walk(-10f);
		Walk(0f);
		Walk(-10f); // back while it still opens: the spare key is kept
		Assert.True(locks[0].required == 0 && locks[0].owned == 1 && door.animation.IsPlaying("open"));
		Clean();
	}

	static LevelTeleport Pad(string name, float z, bool activator)
	{
		GameObject pad = Trigger(name, z);
		pad.transform.parent = Go(name + "Point", z).transform;
		LevelTeleport t = pad.AddComponent<LevelTeleport>();
		t.isTheActivator = activator;
		(t.theBase = Go("Base", z, pad.transform)).AddComponent<Renderer>();
		(t.theGlow = Go("Glow", z, pad.transform)).AddComponent<Renderer>();
		t.baseMaterialOn = t.glowMaterialOn = new Material(Shader.Find("Transparent/Diffuse"));
		return t;
	}

	[Fact]
	public void J23_TeleportsMoveTheHero()
	{
		GameManager gm = Scenes.Boot();
		// Three locks, with lock 1 used by pad A and lock 2 by the boss arena.
		gm.levels[0].keyLocks = Locks(3);
		LevelTeleport a = null, b = null;
		TeleportBossDefeat defeat = null, pit = null;
		HealthController boss = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			a = Pad("PadA", 10f, true);
			b = Pad("PadB", 30f, false);
			a.linkedTeleport = b; b.linkedTeleport = a;
			a.isPermanent = true; a.lockNumber = 1;
			// Arrival at B is shifted by this offset, so landing is expected at (2, 0, 30).
			a.offset = new Vector3(2f, 0f, 0f);
			Fill(Trigger("Door", 50f).AddComponent<Teleporter>()).teleportTo.position = new Vector3(20f, 0f, 0f);
			defeat = Fill(Trigger("Arena", 70f).AddComponent<TeleportBossDefeat>());
			defeat.teleportTo.position = new Vector3(-20f, 0f, 0f);
			defeat.lockNumber = 2;
			defeat.delayCompleted = 0.5f;
			defeat.enemies = new[] { boss = Go("Boss", 80f).AddComponent<HealthController>() };
			Pad("Lone", 110f, false); // hidden, with no linked pad
			pit = Fill(Trigger("Pit", 90f).AddComponent<TeleportBossDefeat>()); // no lock, no one to beat
			pit.teleportTo.position = new Vector3(-40f, 0f, 0f);
			pit.enemies = new HealthController[0];
			Trigger("Crate", 90f).AddComponent<Rigidbody>().useGravity = false; // it does not set the pit off
		});
		Transform hero = lm.playerTransform;
		// Pad B starts hidden until A is activated.
		Assert.False(b.theBase.activeSelf);
		Walk(10f);
		// Stepping on A stores the activation in the save and switches the base to the "on"
		// material.
		Assert.True(lm.saveLevel.teleportActivated && a.theBase.renderer.sharedMaterial == a.baseMaterialOn);
		Assert.Equal(0, gm.levels[0].keyLocks[1].required); // isPermanent: unlocked in the save
		Walk(0f);
		Assert.True(b.theBase.activeSelf); // the linked pad lit up too
		// Re-entering A teleports the hero to B. Five extra frames check that arriving on B's
		// trigger does not bounce him back.
		Walk(10f);
		EngineHost.Step(5); // landing on B does not send him back
		Near(new Vector3(2f, 0f, 30f), hero.position);
		// Checkpoints are expected in this order: the level's own CheckPoint, then A's Point, then
		// B's Point.
		Assert.Equal(new[] { GameObject.Find("CheckPoint"), a.transform.parent.gameObject, b.transform.parent.gameObject }, lm.playerObject.GetComponent<PlayerController>().checkpoints);

		Walk(50f);
		EngineHost.Step(2);
		Near(new Vector3(20f, 0f, 0f), hero.position);
		Assert.True(GameObject.Find("iTween Camera Fade").renderer.material.color.a > 0f); // fading

		Walk(70f);
		EngineHost.Step(5);
		Assert.Equal(70f, hero.position.z); // the boss lives
		boss.health = 0f;
		EngineHost.Step(2);
		Near(new Vector3(-20f, 0f, 0f), hero.position);
		// After the boss's health reaches 0 the hero goes to (-20, 0, 0), the arena's teleporter
		// is destroyed, the gem is hidden and lock 2 opens.
		Assert.True(defeat.destroyTeleporter == null && !defeat.gemObj.activeSelf && gm.levels[0].keyLocks[2].required == 0);
		EngineHost.Step(30);
		Assert.True(defeat.gemObj.activeSelf);

		Walk(90f);
		EngineHost.Step();
		// With no lock and an empty enemy list, the pit sends the hero at once, on the first frame
		// after he enters.
		Near(new Vector3(-40f, 0f, 0f), hero.position);
		Clean();
	}

	[Fact]
	public void J25_MapShowsLockedOpenAndCompletedPortalsApart()
	{
		// Level 1 is completed and level 2 unlocked. Portals 3 and 4 stay as Boot left them and
		// are expected to be locked.
		GameManager gm = Scenes.Boot();
		gm.levels[0].completed = true;
		gm.levels[1].unlocked = true;
		MapPortal[] portals = new MapPortal[4];
		// The builder runs when "Map" is loaded, so the portals exist as the map scene starts.
		EngineHost.RegisterScene("Map", () => {
			for (int i = 0; i < 4; i++)
			{
				portals[i] = Fill(Go("Level" + (i + 1), i).AddComponent<MapPortal>());
				portals[i].gameObject.AddComponent<UIButton3D>();
				// The glow gets its own renderer and material so its colour can be read back.
				portals[i].glowObj.AddComponent<Renderer>().material = new Material(Shader.Find("Transparent/Diffuse"));
			}
			// Only the fourth portal hides itself while locked, while the locked third portal
			// stays visible with a lock icon.
			portals[3].hideIfLocked = true;
		});
		Application.LoadLevel("Map");
		EngineHost.Step();
		for (int i = 0; i < 2; i++) // open; the completed one glows red
			Assert.True(portals[i].glowObj.activeSelf && !portals[i].lockObj.activeSelf && portals[i].glowObj.renderer.material.color.Equals(Color.red) == (i == 0));
		Assert.True(portals[2].lockObj.activeSelf && !portals[2].glowObj.activeSelf && portals[2].gameObject.activeSelf);
		Assert.Null(portals[2].GetComponent<UIButton3D>()); // a locked portal cannot be pressed
		// The locked portal with hideIfLocked is turned off entirely.
		Assert.False(portals[3].gameObject.activeSelf);
		Clean();
	}

	[Fact]
	public void J26_HitSigilIsRecordedAndTheLastOneShowsThePopup()
	{
		GameManager gm = Scenes.Boot();
		// Sigils 0 and 1 are marked found, so sigil 2 completes the set and must bring up the
		// popup.
		gm.levels[0].sigils[0] = gm.levels[0].sigils[1] = true;
		GameObject sigil = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			Popup();
			sigil = Go("Sigil", 5f);
			Anim(sigil, "open");
			ActivateIt near = Trigger("Near", 5f).AddComponent<ActivateIt>();
			near.transform.parent = sigil.transform;
			near.target = sigil; near.changeToLayer = 1 << 8;
			DeathbatSigil d = sigil.AddComponent<DeathbatSigil>();
			d.sigilNumber = 2; d.sfxOpen = Sound("open"); d.sfxComplete = Sound("complete");
		});
		// The icon is hidden first so that the hit showing it can be observed.
		lm.sigilIconSprite.gameObject.SetActive(false);
		Walk(5f);
		// Entering the Near trigger moved the sigil onto layer 8.
		Assert.Equal(8, sigil.layer);
		Hit(sigil, 10f);
		Assert.True(lm.sigilIconSprite.gameObject.activeSelf && Played("open"));
		Assert.False(lm.currentLevel.sigils[2]); // recorded once the animation ends
		EngineHost.Step(30);
		PopupPanel popup = PopupPanel.Instance;
		// Thirty frames later the sigil is saved, and the popup is open with message 1 shown and
		// message 0 hidden.
		Assert.True(lm.saveLevel.sigils[2] && popup.isOpen && popup.messages[1].activeSelf && !popup.messages[0].activeSelf && Played("complete"));
		Clean();
	}

	/// <summary>
	/// With maxHealth 20, two 10-damage hits break the prop. A loot prop's minimum and maximum are
	/// both 2, so it always drops exactly two items.
	/// </summary>
	static GameObject Prop(string name, float z, bool resurrect, GameObject loot)
	{
		GameObject prop = Go(name, z);
		Anim(prop, "hit", "die");
		prop.AddComponent<Renderer>();
		prop.AddComponent<HealthController>().maxHealth = 20f;
		Destructable d = prop.AddComponent<Destructable>();
		d.animGethit = "hit"; d.animDeath = "die"; d.resurrectOnReset = resurrect;
		if (loot == null) return prop;
		AnimateGiveItem give = prop.AddComponent<AnimateGiveItem>();
		give.animName = "die"; give.items = new[] { loot }; give.itemsMin = give.itemsMax = new[] { 2 };
		return prop;
	}

	[Fact]
	public void J27_BrokenPropsAndDispensersDropLoot()
	{
		Scenes.Boot();
		GameObject coin = EngineHost.NewPrefab("Coin");
		coin.AddComponent<Rigidbody>();
		GameObject crate = null, urn = null, chest = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			crate = Prop("Crate", 5f, false, coin);
			urn = Prop("Urn", 6f, true, null);
			GiveItems give = (chest = Go("Chest", 8f)).AddComponent<GiveItems>();
			give.items = new[] { coin }; give.itemsCount = new[] { 3 };
		});
		System.Func<int> coins = () => Object.FindObjectsOfType(typeof(Rigidbody)).Length;
		// The chest hands out its three coins as the level starts and is destroyed.
		Assert.True(chest == null && coins() == 3);
		Hit(crate, 10f);
		// The first hit brings health from 20 to 10, which plays "hit" and drops nothing.
		Assert.True(crate.animation.IsPlaying("hit") && coins() == 3);
		Hit(crate, 10f);
		EngineHost.Step();
		// The second hit brings health to 0, which plays "die" and drops two coins: 3 + 2 = 5.
		Assert.True(crate.animation.IsPlaying("die") && coins() == 5);
		Hit(urn, 20f);
		EngineHost.Step(30);
		// The crate is gone, while the urn, which is set to resurrect on reset, stays with its
		// renderer off.
		Assert.True(crate == null && urn != null && !urn.renderer.enabled);
		lm.ResetObjects();
		// ResetObjects shows the urn again with its full 20 health.
		Assert.True(urn.renderer.enabled && urn.GetComponent<HealthController>().health == 20f);
		Clean();
	}

	[Fact]
	public void J28_StepsBreakRocksFallAndTrapsFire()
	{
		Scenes.Boot();
		// The bolt prefab is a gravity-free trigger sphere with a Projectile, fired by the shooter
		// later on.
		GameObject step = null, rockfall = null, boltPrefab = EngineHost.NewPrefab("Bolt");
		boltPrefab.AddComponent<SphereCollider>().isTrigger = true;
		boltPrefab.AddComponent<Rigidbody>().useGravity = false;
		boltPrefab.AddComponent<Projectile>();
		Animation trap = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			BreakableStep s = (step = Trigger("Step", 10f)).AddComponent<BreakableStep>();
			Animation a = Anim(step, "warn", "break");
			// The step plays "warn", then "break" after timeWarn of 0.5.
			s.animWarn = a["warn"].clip; s.animBreak = a["break"].clip; s.timeWarn = 0.5f;
			trap = Trap();
		});
		// The rockfall is built after the level has loaded, at z 0, where the hero stands at that
		// point.
		EngineHost.Build(() => {
			FallingDamage f = (rockfall = Trigger("Rockfall", 0f)).AddComponent<FallingDamage>();
			(f.fallingObject = Go("Rock", 0f, rockfall.transform).transform).position = new Vector3(0f, 5f, 0f);
			// The rock has no gravity, so the test depends on FallingDamage itself to bring it
			// down.
			f.fallingObject.gameObject.AddComponent<Rigidbody>().useGravity = false;
			f.impactObject = EngineHost.NewPrefab("Dust");
		});
		EngineHost.Step(60);
		Vector3 seen = PlayerCamera.Instance.transform.position - lm.playerTransform.position;
		Assert.True(rockfall == null && GameObject.Find("Dust(Clone)") != null && Vector3.Distance(new Vector3(0f, 8f, -8f), seen) > 0.001f); // shaken

		Walk(10f);
		// Stepping on the step starts the warning.
		Assert.True(step.animation.IsPlaying("warn"));
		EngineHost.Step(30);
		// After the warning the step plays "break" and loses its collider, so it no longer holds
		// anything up.
		Assert.True(step.animation.IsPlaying("break") && step.collider == null);
		Walk(0f);
		EngineHost.Step(30);
		// The broken step is destroyed some time after the hero leaves it.
		Assert.True(step == null);

		Walk(4f); // off the checkpoint, whose trigger would take the shot first
		Animation later = null;
		EngineHost.Build(() => {
			later = Trap();
			SoundSync sound = later.gameObject.AddComponent<SoundSync>();
			sound.animName = "swing"; sound.playAtTime = 0.25f; sound.sfxSound = Sound("clank");
			EnemyLightning bolt = Go("Lightning", 30f).AddComponent<EnemyLightning>();
			// The lightning grows at rate 10 up to size 2, then spawns Strike and destroys itself.
			bolt._prefab = EngineHost.NewPrefab("Strike"); bolt.growRate = 10f; bolt.growSize = 2f;
			Shooter shooter = Go("Shooter", 10f).AddComponent<Shooter>();
			(shooter.projectileStartPos = shooter.transform).rotation = Quaternion.Euler(0f, 180f, 0f);
			// The shooter stands at z 10 and is turned 180 degrees about y, so it fires toward the
			// hero at z 4.
			shooter.projectilePrefab = boltPrefab; shooter.shootDelay = 1f; shooter.damage = 7f;
		});
		EngineHost.Step();
		Assert.Equal(trap["swing"].time, later["swing"].time, 3); // traps in step
		Assert.True(Played("chains"));
		EngineHost.Step(15);
		Assert.True(GameObject.Find("One shot audio") != null && GameObject.Find("Strike(Clone)") != null && GameObject.Find("Lightning") == null);
		EngineHost.Step(70);
		// Seventy frames later the hero's health must read exactly 93, with each bolt dealing 7.
		Assert.Equal(93f, lm.playerObject.GetComponent<HealthController>().health);
		Clean();
	}

	/// <summary>
	/// Unlike Anim's default, this trap starts playing by itself and loops. TrapSync plays the
	/// chains sound in a loop at the trap.
	/// </summary>
	static Animation Trap()
	{
		Animation a = Anim(Go("Trap", 60f), "swing");
		a.playAutomatically = true;
		a.wrapMode = WrapMode.Loop;
		TrapSync sync = a.gameObject.AddComponent<TrapSync>();
		sync.loopSfx = Sound("chains"); sync.loopSfxTransform = a.transform;
		return a;
	}
}
