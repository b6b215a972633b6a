/*
 * Runs the scripted encounters that are not boss fights (a summoning curse, tentacle magic, the
 * hag's tutorial and return, the Rev ghost and the tower sequence) through the same boot, load and
 * step cycle as BossTests, whose helpers it imports with using static. Helpers here hold a UI
 * button for a number of frames, walk the hero onto a volume and back, and build lock lists and
 * empty target spots. Each fact ends by checking GameManager and LevelManager progress and that no
 * exception was recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BossTests;

public class DialogTests
{
	// The sword as a magic weapon holds it (bolt, charge effect, charged magic); the hero charges in half a second.
	static void MagicSword(GameManager gm, string chargedMagic)
	{
		// Bolt and Charge are registered under the same names the sword's fields are set to below,
		// so the weapon's names lead to these prefabs.
		EngineHost.RegisterResource("Bolt", EngineHost.NewPrefab("Bolt"));
		EngineHost.RegisterResource("Charge", EngineHost.NewPrefab("Charge"));
		WeaponItem sword = gm.weapons[0];
		sword._prefabProjectileName = "Bolt"; sword._prefabMagicChargeName = "Charge"; sword._prefabMagicName = chargedMagic;
		((GameObject)Resources.Load("Knight")).GetComponent<PlayerController>().magicChargeRate = 2f;
	}

	static void Hold(UIButton button, int frames)
	{
		// The button stays pressed for the given frames; the two frames after release let the
		// release take effect before the fact goes on.
		button.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		EngineHost.Step(frames);
		button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		EngineHost.Step(2);
	}

	static void Touch(LevelManager lm, Component volume)
	{
		// Three frames on the volume, then three back at the origin, so the hero both enters and
		// leaves it; a volume at the origin would never be left.
		lm.playerTransform.position = volume.transform.position;
		EngineHost.Step(3);
		lm.playerTransform.position = Vector3.zero;
		EngineHost.Step(3);
	}

	static KeyLock[] Locks(int count)
	{
		// Locks(3) gives Lock0 to Lock2, each needing one key; the facts swap these in for the
		// first level's locks.
		return Enumerable.Range(0, count).Select(i => new KeyLock { name = "Lock" + i, required = 1 }).ToArray();
	}

	static Transform Spot(float x)
	{
		// A bare transform used as a place for the hero to be moved to.
		Transform spot = new GameObject("Spot").transform;
		spot.position = new Vector3(x, 0f, 0f);
		return spot;
	}

	[Fact]
	public void J39_LivingCurseRaisesItsSigilsAgainOnceTheirEnemiesDie()
	{
		Scenes.Boot();
		// The ghoul prefab is what each sigil summons.
		GameObject ghoul = Boss<EnemyBase>(EngineHost.NewPrefab("Ghoul"), 0f).gameObject;
		LivingCurse curse = null;
		Scenes.LoadLevel(() => {
			curse = new GameObject("LivingCurse").AddComponent<LivingCurse>();
			curse.summonTime = 1f;
			curse.sigils = new EnemySigil[2];
			for (int i = 0; i < 2; i++)
			{
				curse.sigils[i] = new GameObject("Sigil").AddComponent<Animation>().gameObject.AddComponent<EnemySigil>();
				foreach (string clip in new[] { "rise", "active", "disappear" })
					curse.sigils[i].animation.AddClip(Scenes.Clip(clip, 0.3f), clip);
				curse.sigils[i].enemyGO = ghoul;
			}
		});
		GameObject[] first = curse.enemyObjects.ToArray();
		Assert.Equal(2, first.Length);
		// Loading has already summoned two ghouls, one per sigil, both marked as spawned, and the
		// sigils are hidden once that has happened.
		Assert.True(first.All(e => e.GetComponent<EnemyBase>().spawned) && curse.sigils.All(s => !s.gameObject.activeSelf));
		foreach (GameObject enemy in first)
			Hit(enemy.transform, 1000f);
		EngineHost.Step(100);
		// After the kills the curse's list empties and the sigils stay hidden; 50 frames later two
		// ghouls are back.
		Assert.True(curse.enemyObjects.Count == 0 && curse.sigils.All(s => !s.gameObject.activeSelf));
		EngineHost.Step(50);
		Assert.Equal(2, curse.enemyObjects.Count);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J40_ChargedMagicSummonsTentaclesThatStrikeEnemiesAndSink()
	{
		GameManager gm = Scenes.Boot();
		MagicSword(gm, "Tentacles");
		GameObject prefab = EngineHost.NewPrefab("Tentacles");
		Animation anim = prefab.AddComponent<Animation>();
		foreach (string clip in new[] { "emerge", "idle", "attack" })
			anim.AddClip(Scenes.Clip(clip, clip == "attack" ? 0.3f : 1f), clip);
		prefab.AddComponent<Renderer>();
		SphereCollider reach = prefab.AddComponent<SphereCollider>();
		// The 5-unit trigger sphere is the tentacles' reach; the target stands at z 3.
		reach.isTrigger = true; reach.radius = 5f;
		Tentacles proto = prefab.AddComponent<Tentacles>();
		proto.attackCount = 2; proto.attackDelay = 0.1f;
		EngineHost.RegisterResource("Tentacles", prefab);
		HealthController target = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			target = new GameObject("Target").AddComponent<BoxCollider>().gameObject.AddComponent<HealthController>();
			target.gameObject.tag = "Enemy";
			target.gameObject.layer = LayerMask.NameToLayer("Enemy");
			target.transform.position = Z(3f);
		});
		// Holding the magic button for 40 frames, with a charge rate of 2, charges the magic and
		// releases it as tentacles.
		Hold(lm.magicButton, 40);
		Tentacles tentacles = (Tentacles)Object.FindObjectOfType(typeof(Tentacles));
		Assert.NotNull(tentacles);
		EngineHost.Step(150);
		// After 150 frames the target is down to 30 health and the tentacles are destroyed.
		Assert.Equal(30f, target.health);
		Assert.True(tentacles == null);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J41_HagTutorialStepsCallTheirDialogFunctions()
	{
		GameManager gm = Scenes.Boot();
		gm.levels[0].keyLocks = Locks(3);
		MagicSword(gm, "");
		HagTutorial hag = null;
		GameObject ghoul = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			hag = Volume<HagTutorial>("Hag", Z(12f));
			// Lock 1 is the side lock and lock 2 the main one, out of the three locks set on the
			// level.
			hag.keyForSideLocks = 1; hag.keyForLocks = 2;
			hag.unlockLevels = new string[] { "Level2" };
			hag.hagObj = Child(hag, "HagBody");
			hag.playerTransform1 = Spot(3f);
			hag.playerTransform2 = Spot(-3f);
			hag.dialogTutorial1 = Dialog(hag.gameObject, "DialogOpen1");
			hag.dialogTutorial2 = Dialog(hag.gameObject, "GiveSword");
			hag.dialogTutorial3 = Dialog(hag.gameObject, "GiveItems");
			hag.dialogTutorial4 = Dialog(hag.gameObject, "Summon");
			hag.dialogTutorial5 = Dialog(hag.gameObject, "EnableUI");
			hag.dialogTutorial6 = Dialog(hag.gameObject, "FadeIn");
			hag.enemyObjects.Add(ghoul = Boss<EnemyBase>(new GameObject("Ghoul"), 8f).gameObject);
		});
		// On load the hag has already moved the hero to the first spot at x 3, disabled pause,
		// hidden the ghoul and kept lock 1 closed.
		Assert.Equal(3f, lm.playerTransform.position.x, 2);
		Assert.True(lm.disablePause && !ghoul.activeSelf && lm.currentLevel.keyLocks[1].required == 1);
		lm.weaponIconSprite.gameObject.SetActive(false);
		// A melee press moves the tutorial on; 30 frames later the weapon icon hidden above is
		// shown again.
		Hold(lm.meleeButton, 2);
		EngineHost.Step(30);
		Assert.True(lm.weaponIconSprite.gameObject.activeSelf);
		gm.consumables[0].quantity = 0;
		// Holding magic for 70 frames, then waiting 70 more, gives back one of the first
		// consumable, shows the ghoul and opens the side lock.
		Hold(lm.magicButton, 70);
		EngineHost.Step(70);
		Assert.Equal(1, gm.consumables[0].quantity);
		Assert.True(ghoul.activeSelf && lm.currentLevel.keyLocks[1].required == 0);
		Hit(ghoul.transform, 1000f);
		EngineHost.Step(120);
		// Killing the ghoul removes the hag body, opens lock 2 and lets the hero pause again.
		Assert.True(hag.hagObj == null && lm.currentLevel.keyLocks[2].required == 0 && !lm.disablePause);
		Touch(lm, hag);
		// Walking into the hag afterwards finishes the tutorial, completes the level, unlocks
		// Level2 and shows the last dialog.
		Assert.True(gm.didTutorial && lm.currentLevel.completed && gm.levels[1].unlocked && hag.dialogTutorial6.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J41_HagReturnDialogEndsWithReturnDone()
	{
		GameManager gm = Scenes.Boot();
		gm.levels[0].keyLocks = Locks(6);
		// With the tutorial done and a return pending, loading alone plays out the return.
		gm.didTutorial = gm.checkReturn = true;
		HagTutorial hag = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			hag = new GameObject("Hag").AddComponent<HagTutorial>();
			hag.hagObj = Child(hag, "HagBody");
			hag.playerTransform2 = Spot(-3f);
			hag.dialogReturn = Dialog(hag.gameObject, "ReturnDone");
		});
		// By the end of loading the hag object is gone, the portal is on, the level is completed
		// and checkReturn is cleared.
		Assert.True(hag == null && lm.portalActive && lm.currentLevel.completed && !gm.checkReturn);
		// Lock 5, the sixth, is opened by the return.
		Assert.Equal(0, lm.currentLevel.keyLocks[5].required);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J42_RevGhostGivesHisSwordOnceEveryArtChestIsFound()
	{
		GameManager gm = Scenes.Boot();
		// Owning chests[0] is what this fact takes as every art chest found.
		gm.didTutorial = gm.chests[0].owned = true;
		// revSwordName matches the weapon appended below at index 2.
		gm.revSwordName = "Rev Sword";
		gm.weapons = gm.weapons.Concat(new[] { Weapon("Rev Sword") }).ToArray();
		RevGhost ghost = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			ghost = Volume<RevGhost>("RevGhost", Z(6f));
			ghost.theRevObj = Child(ghost, "Rev");
			ghost.dialog1 = Dialog(ghost.gameObject, "");
			ghost.dialog2 = Dialog(ghost.gameObject, "GiveRevSword");
		});
		lm.playerTransform.position = ghost.transform.position;
		EngineHost.Step(5);
		// On touch the ghost speaks, records revSpoke and shows the second dialog.
		Assert.True(lm.dialogActive && gm.revSpoke && ghost.dialog2.activeSelf);
		EngineHost.Step(30);
		// 30 frames later GiveRevSword has run: the sword is owned and selected, and the dialog is
		// closed.
		Assert.True(gm.weapons[2].owned && !ghost.dialog2.activeSelf);
		Assert.Equal("Rev Sword", gm.weaponName);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J43_AfterlifeTowersOutOfOrderStartOverInOrderOpenTheLocks()
	{
		GameManager gm = Scenes.Boot();
		// lockNumber is used as an index into the level's locks, so one more lock than that number
		// is made.
		gm.levels[0].keyLocks = Locks(AfterlifeTower.lockNumber + 1);
		// One tower per step of the sequence.
		AfterlifeTower[] towers = new AfterlifeTower[AfterlifeTower.currentSequenceMax];
		GameObject sigil = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			sigil = new GameObject("Sigil");
			sigil.SetActive(false);
			for (int i = 0; i < towers.Length; i++)
			{
				// Towers stand 4 units apart along x, starting at -12, at z 8; for example the
				// fourth, i = 3, is at x 0.
				AfterlifeTower tower = towers[i] = Volume<AfterlifeTower>("Tower", new Vector3(i * 4f - 12f, 0f, 8f));
				tower.columnTrans = tower.transform;
				// sequenceNum counts from 1, so towers[0] is the one to touch first.
				tower.sequenceNum = i + 1;
				tower.sigils = new GameObject[] { sigil };
				tower.keyForLocks = new int[] { 0 };
				tower.correctSfx = tower.wrongSfx = tower.activeSfx = Sfx;
			}
		});
		Touch(lm, towers[0]);
		Assert.True(towers[0].isActive);
		Touch(lm, towers[2]);
		// Touching towers[2] after towers[0] breaks the order: the sigil lights, both towers go
		// dark and the lock counter stays at 0.
		Assert.True(sigil.activeSelf && !towers[0].isActive && !towers[2].isActive);
		Assert.Equal(0, gm.levels[0].keyLocks[AfterlifeTower.lockNumber].owned);
		foreach (AfterlifeTower tower in towers)
			Touch(lm, tower);
		Assert.True(towers.All(t => t.isActive));
		Assert.Equal(0, lm.currentLevel.keyLocks[0].required);
		// Touching every tower in order lights them all, opens lock 0 and counts each tower on the
		// lock.
		Assert.Equal(towers.Length, gm.levels[0].keyLocks[AfterlifeTower.lockNumber].owned);
		Assert.Empty(EngineHost.Exceptions);
	}
}
