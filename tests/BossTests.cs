/*
 * Builds each boss fight from bare GameObjects, drives it frame by frame and checks its rules with
 * xUnit facts. Every fact calls Scenes.Boot, then loads a level either through Arena or through
 * Scenes.LoadLevel with a build callback, advances time with EngineHost.Step and deals damage by
 * sending OnHit through Hit. Results are read back from the LevelManager's enemy name text and
 * health bar, from the enemy's state and health, and from GameManager progress. DialogTests
 * imports these static helpers with using static, so their defaults shape both files.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
	/// <summary>
	/// One 0.2-second clip reused for every music and sound field the facts fill in.
	/// </summary>
	internal static readonly AudioClip Sfx = new AudioClip { name = "sfx", length = 0.2f };

	/// <summary>
	/// Positions in these facts lie on the z axis, so Z(5f) is five units out along it; distances
	/// between hero, volumes and bosses are read from these values.
	/// </summary>
	internal static Vector3 Z(float z) { return new Vector3(0f, 0f, z); }

	// A boss or enemy as its prefab holds it: clips named by its fields, nav agent, health, mover, renderer.
	internal static T Boss<T>(GameObject go, float z, params string[] clips) where T : EnemyBase
	{
		go.tag = "Enemy";
		go.transform.position = Z(z);
		Animation anim = go.AddComponent<Animation>();
		// Every enemy gets the six base clips plus the extra names passed in, each 0.5 seconds
		// long and registered under its own name, so a field such as animSpecial = "breath" names
		// a clip that exists.
		foreach (string clip in new[] { "enter", "idle", "chase", "attack", "gethit", "death" }.Concat(clips))
			anim.AddClip(Scenes.Clip(clip, 0.5f), clip);
		go.AddComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
		go.AddComponent<NavMeshAgent>();
		go.AddComponent<HealthController>();
		go.AddComponent<EnemyMoveController>();
		T enemy = go.AddComponent<T>();
		enemy.enemyName = go.name;
		// The start state is ENTER; J38 overrides it with DIALOG after this call returns.
		enemy.stateNext = Enemy.State.ENTER;
		// Both idle bounds at 0.2 seconds make every idle pause the same short length, so the
		// frame counts stepped in the facts stay reliable.
		enemy.idleTimeMin = enemy.idleTimeMax = 0.2f;
		return enemy;
	}

	/// <summary>
	/// Parents first and only then sets the active flag, so an object made inactive here is already
	/// a child of the given component's object; facts use inactive children for effects and sigils
	/// whose activeSelf they check later.
	/// </summary>
	internal static GameObject Child(Component parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.SetActive(active);
		return go;
	}

	// A scene object the hero walks into: a trigger box holding the script.
	internal static T Volume<T>(string name, Vector3 position) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<BoxCollider>().isTrigger = true;
		return go.AddComponent<T>();
	}

	// A dialog as its prefab holds it: with no trigger volume it runs when switched on, then calls its function.
	internal static GameObject Dialog(GameObject target, string function, bool active = false, float duration = 0.5f)
	{
		// Named after the function it calls, so every Dialog(null, "") object gets the same name,
		// "Dialog ".
		DialogTrigger dialog = new GameObject("Dialog " + function).AddComponent<DialogTrigger>();
		dialog.duration = duration;
		dialog.target = target;
		dialog.functionName = function;
		// Inactive by default, so it waits until it is switched on; J35 passes true so that its
		// dialog runs while the arena is built.
		dialog.gameObject.SetActive(active);
		return dialog.gameObject;
	}

	internal static WeaponItem Weapon(string name)
	{
		// Appended after the weapons Boot provides; J35 and J42 then read it as gm.weapons[2],
		// which holds only while Boot gives exactly two weapons.
		return new WeaponItem { name = name, infos = Scenes.Info(name), _prefabName = "Sword", _prefabProjectileName = "", _prefabMagicName = "", _prefabMagicChargeName = "" };
	}

	internal static void Hit(Component target, float damage)
	{
		// SendMessage calls OnHit on every component of the target's object, and
		// DontRequireReceiver lets a target without OnHit pass silently. The damage is the third
		// argument of RayAndHit, and the fourth is left at zero.
		target.SendMessage("OnHit", new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), damage, 0f), SendMessageOptions.DontRequireReceiver);
	}

	// The boss comes in once the hero has entered, as DisableOutsideRadius wakes it when he comes near.
	static LevelManager Arena(System.Action build)
	{
		LevelManager lm = Scenes.LoadLevel();
		// The build runs after the level has loaded, unlike the facts that hand their build to
		// Scenes.LoadLevel.
		EngineHost.Build(build);
		EngineHost.Step(50);
		return lm;
	}

	static void AssertShown(LevelManager lm, string name, float health)
	{
		Assert.Equal(name, lm.enemyNameText.Text);
		// The bar value is compared to two decimal places, so 0.59 matches anything that rounds to
		// it.
		Assert.Equal(health, lm.enemyHealthBar.Value, 2);
	}

	static void Beat(LevelManager lm, EnemyBase boss)
	{
		Hit(boss, 40f);
		// A boss still at full health shows 0.6 after 40 damage, so the 100 dealt 60 frames later
		// exceeds the 60 that is left.
		AssertShown(lm, boss.enemyName, 0.6f);
		EngineHost.Step(60);
		Hit(boss, 100f);
	}

	// BossDefeated: the level is completed and the fade leaves for the map through the loading screen.
	static void AssertDefeated(GameManager gm, string map = "Map")
	{
		// 200 frames give the defeat, the fade and the move to the loading screen time to finish
		// before the checks.
		EngineHost.Step(200);
		Assert.True(gm.levels[0].completed);
		Assert.Equal(map, gm.levelToLoad);
		Assert.Equal("Loading", Application.loadedLevelName);
		// The fact passes only if nothing landed in EngineHost.Exceptions during the whole run.
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J32_BatKingShrugsOffHitsUntilStunnedThenIsBeaten()
	{
		GameManager gm = Scenes.Boot();
		BatKing king = null;
		LevelManager lm = Arena(() => {
			// The five extra clips back the breath special and the four stun phases named on the
			// next lines.
			king = Boss<BatKing>(new GameObject("Bat King"), 10f, "breath", "stunStart", "stunIdle", "stunHit", "stunEnd");
			king.animSpecial = "breath"; king.animStunnedStart = "stunStart"; king.animStunnedIdle = "stunIdle";
			king.animStunnedGethit = "stunHit"; king.animStunnedEnd = "stunEnd";
			king.bubblesNormal = Child(king, "Bubbles");
			king.bubblesNightmare = Child(king, "BubblesNightmare");
			king.introMusic = Sfx;
			// specialTime of 100 seconds is far beyond the frames stepped here; 50 damage is what
			// the stun needs, and the stun lasts 5 seconds.
			king.specialTime = 100f; king.stunDamageRequired = 50f; king.stunTime = 5f;
			king.isTheBoss = true;
		});
		Hit(king, 30f);
		// Before the stun, a 30-point hit barely moves the bar: 0.99 of it remains.
		AssertShown(lm, "Bat King", 0.99f);
		EngineHost.Step(60);
		Hit(king, 30f);
		EngineHost.Step(80);
		// The two hits add up to 60, past the 50 the stun needs.
		Assert.Equal(Enemy.State.STUNNED_IDLE, king.stateCurrent);
		Hit(king, 40f);
		// Between the two checks the bar falls by 0.4, the 40 dealt while stunned: from 0.99 to
		// 0.59.
		AssertShown(lm, "Bat King", 0.59f);
		EngineHost.Step(60);
		Hit(king, 100f);
		AssertDefeated(gm);
	}

	[Fact]
	public void J33_BeastSummonsWithinTheLimitAndItsDeathOpensTheGate()
	{
		Scenes.Boot();
		Beast beast = null;
		LevelManager lm = Arena(() => {
			beast = Boss<Beast>(new GameObject("Beast"), 6f, "summonEnemies");
			beast.summonSigilPrefab = EngineHost.NewPrefab("Sigil");
			// The summoned enemy is itself built by Boss, as a prefab named Imp.
			beast.summonEnemyPrefab = Boss<EnemyBase>(EngineHost.NewPrefab("Imp"), 0f).gameObject;
			beast.summonFrequency = 1f; beast.summonEnemyAmount = 2; beast.summonEnemyDelay = 0.2f;
			beast.unlocks = new int[] { 0 };
		});
		// With a cap of 3 and two enemies per summon, the count after 80 frames is 2, below the
		// cap.
		lm.limitedEnemyMax = 3;
		EngineHost.Step(80);
		Assert.Equal(2, lm.limitedEnemyCount);
		Beat(lm, beast);
		EngineHost.Step(100);
		// Unity's overloaded == makes a destroyed object compare equal to null, so this checks
		// that the beast was destroyed.
		Assert.True(beast == null);
		// unlocks lists lock 0, whose required count drops to 0 once the beast is gone.
		Assert.Equal(0, lm.currentLevel.keyLocks[0].required);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J34_CainRisesAfterHisDialogAndOnlyTheTombstoneHurtsHimWhileSigilsAreLit()
	{
		GameManager gm = Scenes.Boot();
		// Cain exists only as a prefab here; CainChild spawns him from cainBossPrefab, and
		// Cain.Instance later gives the spawned one.
		Cain prefab = Boss<Cain>(EngineHost.NewPrefab("Cain"), 0f);
		prefab.isTheBoss = true; prefab.sigilFrequency = 2f; prefab.sigilTime = 3f;
		CainChild child = null;
		CainTombstone stone = null;
		GameObject talk = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			child = new GameObject("CainChild").AddComponent<Animation>().gameObject.AddComponent<CainChild>();
			// The child stands at z 10 with a radius of 24, so the hero placed at z 5 is inside
			// the waking radius.
			child.transform.position = Z(10f);
			child.animation.AddClip(Scenes.Clip("idle", 1f), "idle");
			child.animation.AddClip(Scenes.Clip("transform", 1f), "transform");
			child.animIdle = "idle"; child.animTransform = "transform"; child.introMusic = Sfx;
			child.cainBossPrefab = prefab.gameObject;
			child.cainBossPos = child.transform;
			child.sigils = new GameObject[] { Child(child, "Sigil", false) };
			GameObject radius = Child(child, "Radius"); // wakes him as the hero comes near
			radius.AddComponent<SphereCollider>().radius = 24f;
			radius.AddComponent<DisableOutsideRadius>();
			DialogTrigger dialog = Volume<DialogTrigger>("Talk", Z(5f));
			// Parenting keeps the volume's world position at z 5, because the parent setter
			// restores the position after the change.
			dialog.transform.parent = child.transform;
			dialog.duration = 0.5f; dialog.target = child.gameObject; dialog.functionName = "DoTransform";
			child.gameObject.AddComponent<DialogAnim>().dialog = dialog;
			talk = dialog.gameObject;
			stone = new GameObject("Tombstone").AddComponent<HealthController>().gameObject.AddComponent<CainTombstone>();
			stone.attractEffect = Child(stone, "Attract", false);
			stone.hitSfx = new AudioClip[] { Sfx };
			child.tombstone = stone;
		});
		lm.playerTransform.position = Z(5f);
		EngineHost.Step(10);
		// Ten frames after the hero reaches the volume, the dialog is running and input is
		// blocked.
		Assert.True(lm.dialogActive && lm.disableInput);
		EngineHost.Step(80);
		Cain cain = Cain.Instance;
		// After the dialog, DoTransform has spawned Cain and linked him to the tombstone, and the
		// talk volume is off.
		Assert.True(cain != null && stone.cainObj == cain && !talk.activeSelf && !lm.dialogActive);
		Hit(cain, 30f);
		AssertShown(lm, "Cain", 0.7f);
		EngineHost.Step(80);
		// With sigilFrequency 2 the sigils light within these 80 frames, and the child's sigil
		// object is switched on with them.
		Assert.True(cain.sigilsActivated && child.sigils[0].activeSelf);
		Hit(cain, 30f);
		EngineHost.Step(5);
		// While the sigils are lit, a direct 30-point hit costs nothing: health stays at 70.
		Assert.Equal(70f, cain.healthController.health);
		AssertShown(lm, "Cain", 0.7f); // the bar shows his real health
		Hit(stone, 20f);
		// Hitting the tombstone for 20 is what lowers Cain's bar, from 0.7 to 0.5.
		AssertShown(lm, "Cain", 0.5f);
		EngineHost.Step(160);
		// With sigilTime 3 the lit phase ends within 160 frames, and another 100 frames light the
		// sigils again.
		Assert.False(cain.sigilsActivated);
		EngineHost.Step(100);
		Assert.True(cain.sigilsActivated);
		lm.ResetObjects(); // the hero died while the sigils were lit
		EngineHost.Step(2);
		// The reset destroys Cain and switches the sigil off.
		Assert.True(cain == null && !child.sigils[0].activeSelf);
		EngineHost.Step(90); // the dialog again, and Cain rises anew
		Hit(Cain.Instance, 100f);
		AssertDefeated(gm);
	}

	[Fact]
	public void J35_DoppelgangerFightsAfterHisDialogAndLeavesTheFireSword()
	{
		GameManager gm = Scenes.Boot();
		// Appends the Fire Sword at index 2, the slot that the end of the fact checks.
		gm.weapons = gm.weapons.Concat(new[] { Weapon("Fire Sword") }).ToArray();
		Doppleganger dopple = null;
		LevelManager lm = Arena(() => {
			dopple = Boss<Doppleganger>(new GameObject("Doppelganger"), 12f, "charge", "charge_release");
			dopple.doNotDisable = dopple.isTheBoss = true;
			dopple.chargeTime = 100f;
			dopple.introMusic = Sfx;
			// Active from the start, so this dialog runs while the arena is built and calls
			// DialogEnd on the doppelganger when it ends.
			Dialog(dopple.gameObject, "DialogEnd", true, 1f);
			PlayerCamera.Instance.targetsLook = new GameObject[] { dopple.gameObject };
			// The camera gets him as a look target for 100 seconds; the next check expects that
			// look to be over, with input back, after 30 more frames.
			PlayerCamera.Instance.targetsTime = new float[] { 100f };
		});
		EngineHost.Step(30);
		Assert.False(lm.disableInput || PlayerCamera.Instance.isLooking);
		Assert.Equal(Enemy.State.CHASE, dopple.stateCurrent);
		Beat(lm, dopple);
		// His defeat sends the hero to The Crypt rather than to Map.
		AssertDefeated(gm, "The Crypt");
		// checkReturn is set, and the appended Fire Sword is owned and selected.
		Assert.True(gm.checkReturn && gm.weapons[2].owned);
		Assert.Equal("Fire Sword", gm.weaponName);
	}

	[Fact]
	public void J36_EvilKingFightsAfterHisDialogAndSpreadsHisWingsWhenBeaten()
	{
		GameManager gm = Scenes.Boot();
		// The intro dialog is a prefab holding a one-second DialogTrigger, handed to the king as
		// dialogIntroPrefab.
		GameObject dialog = EngineHost.NewPrefab("DialogIntro");
		dialog.AddComponent<DialogTrigger>().duration = 1f;
		EvilKing king = null;
		LevelManager lm = Arena(() => {
			king = Boss<EvilKing>(new GameObject("Evil King"), 6f, "charge", "charge_release", "summonEnemies");
			king.dialogIntroPrefab = dialog;
			king.bossIntroPrefab = king.lightningEffectPrefab = EngineHost.NewPrefab("Effect");
			king.wings = Child(king, "Wings");
			// No playerMoveToEnter: the king has no spot to turn toward when beaten.
			king.sfxLaugh = king.introMusic = Sfx;
			// chargeTime of 100 and summonFrequency of 1e9 seconds are far beyond the frames
			// stepped in this fact.
			king.chargeTime = 100f; king.summonFrequency = 1e9f;
			king.isTheBoss = true;
		});
		EngineHost.Step(30);
		Assert.False(lm.disableInput || king.wings.activeSelf);
		Beat(lm, king);
		EngineHost.Step(2);
		// Two frames after the last hit, the wings are out.
		Assert.True(king.wings.activeSelf);
		AssertDefeated(gm);
	}

	static HarlotClone Clone(GameObject effect)
	{
		GameObject go = new GameObject("HarlotClone");
		// Created inactive; the facts find the shown clones by activeSelf.
		go.SetActive(false);
		Animation anim = go.AddComponent<Animation>();
		foreach (string clip in new[] { "attack", "idle", "gethit", "falldown" })
			anim.AddClip(Scenes.Clip(clip, 0.5f), clip);
		go.AddComponent<HealthController>();
		HarlotClone clone = go.AddComponent<HarlotClone>();
		clone.attractEffect = Child(clone, "Attract", false);
		// One effect object serves for both teleport and shoot, and shots start at the clone's own
		// transform.
		clone.teleportEffect = clone.shootEffect = effect;
		clone.shootEffectTransform = go.transform;
		clone.idleTime = 2f;
		clone.sfxGethit = clone.sfxNohit = Sfx;
		return clone;
	}

	static HarlotClone Shown(HarlotController harlot, bool real)
	{
		// Single throws unless exactly one active clone has the requested isReal, so each call
		// also asserts that exactly one such clone is shown.
		return harlot.clones.Single(c => c.gameObject.activeSelf && c.isReal == real);
	}

	[Fact]
	public void J37_HarlotBreaksFreeWhenTheLockOpensAndOnlyHerRealCloneIsHurt()
	{
		GameManager gm = Scenes.Boot();
		GameObject effect = EngineHost.NewPrefab("Teleport");
		HarlotDummy dummy = null;
		HarlotController harlot = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			dummy = new GameObject("HarlotDummy").AddComponent<Animation>().gameObject.AddComponent<HarlotDummy>();
			dummy.transform.position = Z(8f);
			dummy.animation.AddClip(Scenes.Clip("chained", 1f), "chained");
			// Looped, so the chained animation is still playing when the first check runs.
			dummy.animation["chained"].wrapMode = WrapMode.Loop;
			dummy.animation.AddClip(Scenes.Clip("break", 0.5f), "break");
			dummy.chainedAnim = "chained"; dummy.breakChainsAnim = "break";
			dummy.harlotBossIntro = effect;
			dummy.bossTransform = dummy.transform;
			dummy.introMusic = Sfx;
			dummy.harlotBody = Child(dummy, "Body");
			// Both dialogs call nothing when they end; the fact only checks whether they are
			// shown.
			dummy.dialogIntro = Dialog(null, "");
			dummy.dialogAttack = Dialog(null, "");
			// Standing in this volume starts IntroDialog on the dummy.
			DialogTrigger volume = Volume<DialogTrigger>("Talk", Z(4f));
			volume.duration = 0.5f; volume.target = dummy.gameObject; volume.functionName = "IntroDialog";
			GameObject illusion = new GameObject("HarlotIllusion");
			illusion.SetActive(false);
			illusion.AddComponent<Animation>().AddClip(Scenes.Clip("idle", 1f), "idle");
			illusion.AddComponent<HarlotIllusion>().teleportEffect = effect;
			dummy.harlotController = new GameObject("HarlotController");
			dummy.harlotController.SetActive(false);
			harlot = dummy.harlotController.AddComponent<HarlotController>();
			harlot.enemyName = "Harlot";
			harlot.appearDelay = 0.5f;
			harlot.clones = new HarlotClone[] { Clone(effect), Clone(effect) };
			harlot.illusions = new HarlotIllusion[] { illusion.GetComponent<HarlotIllusion>() };
		});
		Assert.True(dummy.animation.IsPlaying("chained"));
		lm.playerTransform.position = Z(4f);
		EngineHost.Step(30);
		Assert.True(dummy.dialogIntro.activeSelf);
		// Clearing lock 0 by hand is what sets her free within the next 120 frames.
		lm.currentLevel.keyLocks[0].required = 0;
		EngineHost.Step(120);
		// She is free: the controller is on, the chained body is hidden and the illusion is shown.
		Assert.True(harlot.gameObject.activeSelf && !dummy.harlotBody.activeSelf && harlot.illusions[0].gameObject.activeSelf);
		HarlotClone decoy = Shown(harlot, false);
		Hit(decoy, 30f);
		// A decoy vanishes on its first hit.
		Assert.False(decoy.gameObject.activeSelf);
		Hit(Shown(harlot, true), 60f);
		// 60 damage to the real clone leaves her bar at 0.4.
		AssertShown(lm, "Harlot", 0.4f);
		EngineHost.Step(110);
		Assert.All(harlot.clones, c => Assert.Equal(40f, c.healthController.health)); // the decoy's own loss is gone
		Hit(Shown(harlot, true), 30f);
		EngineHost.Step(2);
		lm.ResetObjects(); // the hero died while she reeled
		harlot.gameObject.SetActive(true); // as the dummy brings her back
		EngineHost.Step(65);
		Assert.True(harlot.clones.All(c => c.gameObject.activeSelf)); // none came back mid-gethit to vanish unhit
		Hit(Shown(harlot, true), 100f);
		AssertDefeated(gm);
	}

	[Fact]
	public void J37_HarlotLocksTheDoorsWhenEnabledAndReportsHerDefeat()
	{
		GameManager gm = Scenes.Boot();
		// Lock 0 starts open, so the fact can see Harlot close it.
		gm.levels[0].keyLocks[0].required = 0;
		Harlot harlot = null;
		LevelManager lm = Arena(() => {
			harlot = Boss<Harlot>(new GameObject("Harlot"), 6f, "summonEnemies");
			harlot.keyForLocks = new int[] { 0 };
			harlot.summonFrequency = 1e9f;
			harlot.isTheBoss = true;
		});
		// Enabling her has raised lock 0 back to 1.
		Assert.Equal(1, lm.currentLevel.keyLocks[0].required);
		Beat(lm, harlot);
		AssertDefeated(gm);
	}

	[Fact]
	public void J38_UndeadGirlIsBeatenOnlyByCrackingEveryPane()
	{
		GameManager gm = Scenes.Boot();
		UndeadGirl girl = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			girl = Boss<UndeadGirl>(new GameObject("Undead Girl"), 8f, "chair_idle", "special");
			girl.gameObject.AddComponent<FS_ShadowSimple>();
			girl.stateNext = Enemy.State.DIALOG;
			girl.doNotDisable = true;
			girl.backdrop = Child(girl, "Backdrop", false);
			girl.dialogIntro = Dialog(null, "");
			girl.bossIntroPrefab = EngineHost.NewPrefab("BossIntro");
			girl.introMusic = Sfx;
			girl.specialTime = 0.5f; girl.attackTime = 0.2f; girl.attackRange = 1f;
			for (int i = 0; i < 2; i++)
			{
				GameObject pane = new GameObject("Pane");
				pane.layer = 1;
				pane.transform.position = girl.transform.position;
				BoxCollider box = pane.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(40f, 40f, 40f);
				pane.AddComponent<PackedSprite>();
				// triggerObjectName matches the girl's object name; each pane is a 40-unit trigger
				// box on layer 1, placed on her.
				pane.AddComponent<GlassCrack>().triggerObjectName = "Undead Girl";
			}
		});
		Hit(girl, 50f);
		// Hit before her dialog, she takes no damage and keeps 100 health.
		Assert.Equal(100f, girl.healthController.health);
		lm.playerTransform.position = Z(6f);
		EngineHost.Step(5);
		Assert.True(girl.dialogIntro.activeSelf && girl.backdrop.activeSelf && lm.disableInput);
		// No hit follows, so the defeat within AssertDefeated's frames comes from the panes, and
		// it leads to The Crypt.
		AssertDefeated(gm, "The Crypt");
		// Her defeat also sets heavenDefeated and checkReturn.
		Assert.True(gm.heavenDefeated && gm.checkReturn);
	}
}
