/*
 * Checks LevelManager across a level's life: starting, death and respawn, the last life, key
 * locks, the boss win and messages to sleeping objects. Each test boots, loads the level
 * (optionally adding objects in the callback), acts and steps frames, then asserts on GameManager
 * data and the level's working state. Level state has two copies: saveLevel, the GameManager's
 * entry, and currentLevel, a fresh working copy for each load. Several tests check which changes
 * reach which copy.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The level's manager: starting a level, death and respawn, and the rules of the level state and its messages.
public class LevelManagerTests
{
	// Records OnReset and OnMessage as the level's objects receive them.
	public class Resets : MonoBehaviour
	{
		/// <summary>
		/// Kept in arrival order so tests can check that OnReset comes before later messages.
		/// </summary>
		public List<string> got = new List<string>();
		void OnReset() { got.Add("OnReset"); }
		void OnMessage(string message) { got.Add(message); }
	}

	/// <summary>
	/// Damage of -1, which the death tests expect to drop the hero's health straight to 0.
	/// </summary>
	static RayAndHit Kill()
	{
		return new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), -1f, 0f);
	}

	/// <summary>
	/// Creates a named object at a position with one component and returns that component.
	/// </summary>
	static T Add<T>(string name, Vector3 position) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		return go.AddComponent<T>();
	}

	[Fact]
	public void J15_LevelStartsWithItsStateTheSpawnedHeroAndTheHud_IntroOnFirstVisitOnly()
	{
		GameManager gm = Scenes.Boot();
		// These names match the HUD sprite animations added in the scene callback, which lets the
		// icons select them.
		gm.weapons[0].animName = "sword";
		gm.consumables[0].animName = "potion";
		GameObject title = null;
		// The same callback builds the scene on both loads, so any difference comes from the
		// level's visited state.
		System.Action scene = () => {
			LevelManager hud = (LevelManager)Object.FindObjectOfType(typeof(LevelManager));
			hud.weaponIconSprite.animations = new UVAnimation[] { new UVAnimation { name = "sword" } };
			hud.consumableIconSprite.animations = new UVAnimation[] { new UVAnimation { name = "potion" } };
			title = new GameObject("LevelName");
			title.AddComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
			title.SetActive(false);
			Add<LevelIntro>("LevelIntro", Vector3.zero).levelName = title;
		};
		LevelManager lm = Scenes.LoadLevel(scene);

		// saveLevel is the GameManager's own entry, while currentLevel is a separate object with
		// the same name.
		Assert.Same(gm.levels[0], lm.saveLevel);
		Assert.NotSame(lm.saveLevel, lm.currentLevel);
		Assert.Equal(Scenes.Level, lm.currentLevel.name);
		Assert.Equal("Knight(Clone)", lm.playerObject.name);
		Assert.Same(lm.playerObject.transform, lm.playerTransform);
		Assert.Same(PlayerController.Instance.gameObject, lm.playerObject);
		Assert.NotNull(GameObject.Find("Sword(Clone)"));
		Assert.False(lm.disableInput);
		Assert.False(UIManager.instance.blockInput);
		Assert.Equal("sword", lm.weaponIconSprite.GetCurAnim().name);
		Assert.Equal("potion", lm.consumableIconSprite.GetCurAnim().name);
		Assert.Equal("2", lm.consumableQuantity.Text);
		// The first visit marks the save visited, and the intro activates the hidden title.
		Assert.True(lm.saveLevel.visited);
		Assert.True(title.activeSelf);
		Assert.NotNull(GameObject.Find("LevelIntro"));

		// On the second load the level is already visited: LevelIntro is gone and the title stays
		// inactive.
		lm = Scenes.LoadLevel(scene);
		Assert.True(lm.currentLevel.visited);
		Assert.Null(GameObject.Find("LevelIntro"));
		Assert.False(title.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J15_AHeroAlreadyInTheSceneIsKeptAndArmed()
	{
		Scenes.Boot();
		GameObject placed = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			// A hero placed by the scene must be kept rather than a second one spawned, and the
			// sword clone must end up two levels below it.
			placed = (GameObject)Object.Instantiate(Resources.Load("Knight"), new Vector3(3f, 0f, 3f), Quaternion.identity);
		});
		Assert.Same(placed, lm.playerObject);
		Assert.Single(Object.FindObjectsOfType(typeof(PlayerController)));
		Assert.Same(placed.transform, GameObject.Find("Sword(Clone)").transform.parent.parent);
		Assert.False(lm.disableInput);
		Assert.Empty(EngineHost.Exceptions);
	}

	// The hero touches the scene's checkpoint where he spawns, walks on, and dies.
	static LevelManager DieAfterCheckpoint(System.Action extra)
	{
		LevelManager lm = Scenes.LoadLevel(extra);
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		// 25 frames of joystick carry the hero past z 1.5, so the respawn back at the checkpoint
		// is a visible move.
		EngineHost.Step(25);
		Input.SetTouches();
		Assert.True(lm.playerTransform.position.z > 1.5f);
		lm.playerObject.SendMessage("OnHit", Kill(), SendMessageOptions.RequireReceiver);
		return lm;
	}

	[Fact]
	public void J18_DeathSpendsALifeRespawnsAtTheCheckpointResetsTheLevelAndRestoresTheHero()
	{
		GameManager gm = Scenes.Boot();
		GameObject crate = null, bones = null;
		Resets listener = null;
		LevelManager lm = DieAfterCheckpoint(() => {
			crate = new GameObject("Crate");
			crate.transform.position = new Vector3(4f, 0f, 4f);
			// The Respawner pairs the crate with a Crate prefab. Bones is a DestroyOnReset object,
			// and Listener records OnReset.
			RespawnOnRestart respawn = Add<RespawnOnRestart>("Respawner", Vector3.zero);
			respawn.objects = new GameObject[] { crate };
			respawn.prefabs = new GameObject[] { EngineHost.NewPrefab("Crate") };
			bones = Add<DestroyOnReset>("Bones", Vector3.one).gameObject;
			listener = Add<Resets>("Listener", Vector3.one);
		});
		// Destroying the crate and draining magic after the death lets the reset show both being
		// restored.
		Object.Destroy(crate);
		gm.magic = 10;
		Assert.Equal(0f, lm.playerObject.GetComponent<HealthController>().health);

		// 140 frames cover the respawn: one life spent (2 left), one death counted and the hero at
		// the checkpoint 0.2 above the origin. The reset also brings one OnReset, removes Bones,
		// puts a crate clone at the old crate's spot and refills health and magic.
		EngineHost.Step(140);
		Assert.Equal(2, gm.lives);
		Assert.Equal(1, gm.deaths);
		Assert.Equal(new Vector3(0f, 0.2f, 0f), lm.playerTransform.position);
		Assert.Equal(new[] { "OnReset" }, listener.got.ToArray());
		Assert.True(bones == null);
		Assert.Equal(new Vector3(4f, 0f, 4f), GameObject.Find("Crate(Clone)").transform.position);
		Assert.Equal(100f, lm.playerObject.GetComponent<HealthController>().health);
		Assert.Equal(100, gm.magic);

		// After 150 more frames input is back, invincibility is over and the same level is still
		// loaded.
		EngineHost.Step(150);
		Assert.False(lm.disableInput);
		Assert.False(lm.playerObject.GetComponent<HealthController>().invincible);
		Assert.Equal(Scenes.Level, Application.loadedLevelName);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J18_DeathWithTheLastLifeTalliesTheRunAndLeavesForTheMap()
	{
		GameManager gm = Scenes.Boot();
		gm.lives = 1;
		Resets listener = null;
		LevelManager lm = DieAfterCheckpoint(() => { listener = Add<Resets>("Listener", Vector3.one); });
		// Values set after the death are what the tally shows, one per line: coins, kills, points.
		lm.coinsCollected = 7;
		lm.enemiesKilled = 3;
		lm.enemiesKilledPoints = 40;

		EngineHost.Step(140);
		Assert.Equal(new[] { "OnReset" }, listener.got.ToArray());
		Assert.Equal("7\n3\n40", lm.tallyText.Text);
		Assert.True(lm.tallyText.gameObject.activeSelf);
		Assert.Equal(40, gm.totalPoints);
		// Lives are refilled to livesMax once the run is tallied.
		Assert.Equal(gm.livesMax, gm.lives);

		// 40 frames later the Loading scene is up and aimed at the map, and the manager's Instance
		// is gone.
		EngineHost.Step(40);
		Assert.Equal("Loading", Application.loadedLevelName);
		Assert.Equal(gm.mapSceneName, gm.levelToLoad);
		Assert.True(LevelManager.Instance == null);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void KeyLockChangesLastOnlyWhenPermanent_TheWorkingCopyIsRenewedEachVisit()
	{
		GameManager gm = Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		// Each load gives currentLevel its own key lock objects.
		Assert.NotSame(lm.saveLevel.keyLocks[0], lm.currentLevel.keyLocks[0]);
		// A key pick-up and a direct edit change only the working copy, so the saved lock stays at
		// owned 0, required 1, and the next load discards both.
		lm.playerObject.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.RequireReceiver);
		lm.currentLevel.keyLocks[0].required = 0;
		Assert.Equal(0, gm.levels[0].keyLocks[0].owned);
		Assert.Equal(1, gm.levels[0].keyLocks[0].required);

		lm = Scenes.LoadLevel();
		Assert.Equal(0, lm.currentLevel.keyLocks[0].owned);
		Assert.Equal(1, lm.currentLevel.keyLocks[0].required);
		// The permanent setters change the working copy and the save alike, so their values
		// survive the next load.
		lm.UnlockPermanent(0);
		lm.SetKeyOwnedPermanent(0, 2);
		Assert.Equal(0, lm.currentLevel.keyLocks[0].required);
		Assert.Equal(2, lm.currentLevel.keyLocks[0].owned);

		lm = Scenes.LoadLevel();
		Assert.Equal(0, lm.currentLevel.keyLocks[0].required);
		Assert.Equal(2, lm.currentLevel.keyLocks[0].owned);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void BossDefeatedTwiceRecordsTheWinAndLeavesOnceForTheMapNamedAtTheFirstCall()
	{
		GameManager gm = Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		lm.BossDefeated();
		// Changing mapSceneName between the two calls shows the exit target was fixed at the first
		// call, so levelToLoad stays Map.
		gm.mapSceneName = "Elsewhere";
		EngineHost.Step();
		lm.BossDefeated();
		Assert.True(lm.currentLevel.completed);
		Assert.True(gm.levels[0].completed);

		EngineHost.Step(40);
		Assert.Equal("Loading", Application.loadedLevelName);
		Assert.Equal("Map", gm.levelToLoad);
		// Loading the level again afterwards works and the level stays loaded.
		Application.LoadLevel(Scenes.Level);
		EngineHost.Step(40);
		Assert.Equal(Scenes.Level, Application.loadedLevelName);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ResetAndMessagesReachAnObjectKeptInactiveByDisableOutsideRadiusWhenItWakes()
	{
		Scenes.Boot();
		Resets far = null, near = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			// FarEnemy is 30 units out with a 10-unit sphere child running DisableOutsideRadius,
			// so it starts inactive. NearEnemy stays active.
			far = Add<Resets>("FarEnemy", new Vector3(30f, 0f, 0f));
			GameObject radius = new GameObject("Radius");
			radius.transform.parent = far.transform;
			radius.transform.localPosition = Vector3.zero;
			radius.AddComponent<SphereCollider>().radius = 10f;
			radius.AddComponent<DisableOutsideRadius>();
			near = Add<Resets>("NearEnemy", Vector3.one);
		});
		Assert.False(far.gameObject.activeInHierarchy);

		// Neither the reset nor the broadcast reaches the inactive object while it is inactive.
		lm.ResetObjects();
		lm.BroadcastMessageAll("bossDead");
		Assert.Equal(new[] { "OnReset", "bossDead" }, near.got.ToArray());
		Assert.Empty(far.got);

		// At (25,0,0) the hero is 5 units from FarEnemy, inside its radius. Within one frame it
		// wakes and receives the missed OnReset first and only once, then bossDead.
		lm.playerTransform.position = new Vector3(25f, 0f, 0f);
		EngineHost.Step();
		Assert.True(far.gameObject.activeInHierarchy);
		Assert.Equal("OnReset", far.got[0]);
		Assert.Single(far.got.FindAll(m => m == "OnReset"));
		Assert.Contains("bossDead", far.got);
		Assert.Empty(EngineHost.Exceptions);
	}
}
