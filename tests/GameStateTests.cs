/*
 * Checks the state GameManager keeps across scenes: encrypted save and load, defaults, new game
 * and nightmare mode, item ownership and lookup, HUD refresh, achievements and billing answers,
 * plus the Android entry scene and the RSA key parser. Each test starts from Scenes.Boot, which
 * writes defaults.txt, and reads save files under Application.persistentDataPath. Caller collects
 * the billing answers sent back to a calling object, and Der and DerInteger build DER-encoded
 * structures for the parser test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// The game state kept across scenes (GameManager), the Android boot and the key parser.
public class GameStateTests
{
	// A shop or restore screen: records the billing answers sent back to it.
	public class Caller : MonoBehaviour
	{
		/// <summary>
		/// Answers are appended by method name in order of arrival.
		/// </summary>
		public List<string> got = new List<string>();
		void OnPurchaseFailed() { got.Add("OnPurchaseFailed"); }
		void OnPurchaseSuccess() { got.Add("OnPurchaseSuccess"); }
		void OnRestoreFailed() { got.Add("OnRestoreFailed"); }
		void OnRestoreSucceeded() { got.Add("OnRestoreSucceeded"); }
	}

	static string SaveFile(string name)
	{
		return Path.Combine(Application.persistentDataPath, name);
	}

	static Caller NewCaller(string name)
	{
		return new GameObject(name).AddComponent<Caller>();
	}

	[Fact]
	public void J01_SaveAndLoadGiveTheFieldsBackThroughEncryptedFiles()
	{
		GameManager gm = Scenes.Boot();
		Assert.True(File.Exists(SaveFile("defaults.txt")));
		Assert.False(gm.gameSaved);
		// 55.9 comes back as 55, so health is saved as a whole number.
		gm.coins = 42; gm.lives = 1; gm.health = 55.9f; gm.deaths = 4; gm.didTutorial = true;
		gm.playerName = "Rogue"; gm.weaponName = "Axe"; gm.consumableName = "Extra Life"; gm.levelName = "Level2";
		gm.players[1].owned = gm.weapons[1].owned = gm.chests[0].owned = gm.npcVisited[1] = true;
		gm.consumables[0].quantity = 7;
		gm.levels[1].unlocked = gm.levels[0].sigils[2] = gm.levels[0].tasks[1] = true;
		gm.levels[0].npcStates[1] = 3;
		gm.levels[0].keyLocks[0].owned = 1;
		gm.SaveGame();
		Assert.True(gm.gameSaved);
		string raw = Encoding.UTF8.GetString(File.ReadAllBytes(SaveFile("savegame.txt")));
		// Neither a field name nor a string value can be read from the file's bytes, so the save
		// is not stored in plain text.
		Assert.DoesNotContain("coins", raw);
		Assert.DoesNotContain("Rogue", raw);

		// Every field is cleared first, so each value checked below must come from the file.
		gm.coins = 0; gm.lives = 3; gm.health = 0; gm.deaths = 0; gm.didTutorial = false;
		gm.playerName = gm.weaponName = gm.consumableName = gm.levelName = "";
		gm.players[1].owned = gm.weapons[1].owned = gm.chests[0].owned = gm.npcVisited[1] = false;
		gm.consumables[0].quantity = 0;
		gm.levels[1].unlocked = gm.levels[0].sigils[2] = gm.levels[0].tasks[1] = false;
		gm.levels[0].npcStates[1] = 0;
		gm.levels[0].keyLocks[0].owned = 0;
		gm.LoadGame();
		Assert.Equal(new object[] { 42, 1, 55f, 4, true, "Rogue", "Axe", "Extra Life", "Level2" },
			new object[] { gm.coins, gm.lives, gm.health, gm.deaths, gm.didTutorial, gm.playerName, gm.weaponName, gm.consumableName, gm.levelName });
		Assert.True(gm.players[1].owned && gm.weapons[1].owned && gm.chests[0].owned && gm.npcVisited[1]);
		Assert.Equal(7, gm.consumables[0].quantity);
		Assert.True(gm.levels[1].unlocked && gm.levels[0].sigils[2] && gm.levels[0].tasks[1]);
		Assert.Equal(3, gm.levels[0].npcStates[1]);
		Assert.Equal(1, gm.levels[0].keyLocks[0].owned);

		// Another password does not read the save.
		gm.saveGamePswrd = "guess";
		gm.coins = 9;
		// With the wrong password the load throws before assigning anything, so coins keeps its 9.
		Assert.ThrowsAny<CryptographicException>(() => gm.LoadGame());
		Assert.Equal(9, gm.coins);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J01_NewGameAndNightmareModeStartFromTheDefaults()
	{
		GameManager gm = Scenes.Boot();
		gm.coins = 5;
		gm.weapons[1].owned = gm.players[1].owned = gm.levels[1].unlocked = gm.levels[0].sigils[0] = gm.npcVisited[0] = true;
		gm.nightmareMode = true;
		// Saving with nightmareMode set activates it and sets the return flag.
		gm.SaveGame();
		// Nightmare mode takes the levels and the visits from the defaults once, and keeps the rest.
		Assert.True(gm.nightmareModeActive && gm.checkReturn);
		Assert.Equal(gm.cryptSceneName, gm.levelName);
		Assert.False(gm.levels[1].unlocked || gm.levels[0].sigils[0] || gm.npcVisited[0]);
		Assert.Equal(5, gm.coins);
		Assert.True(gm.weapons[1].owned && gm.players[1].owned);
		gm.levels[1].unlocked = true;
		// A later save keeps the unlock, so the reset from the defaults happens once.
		gm.SaveGame();
		Assert.True(gm.levels[1].unlocked);
		gm.LoadGame();
		Assert.True(gm.nightmareModeActive && gm.levels[1].unlocked);

		gm.NewGame();
		// NewGame goes back to the defaults: 150 coins, with the second player and the first
		// weapon owned.
		Assert.Equal(150, gm.coins);
		Assert.False(gm.nightmareMode || gm.nightmareModeActive || gm.weapons[1].owned || gm.levels[1].unlocked);
		Assert.Equal("", gm.levelName);
		Assert.True(gm.players[1].owned && gm.weapons[0].owned);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J01_DefaultsAreWrittenOnceAndProgressIsSavedOnPauseAndOnDestroy()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.Step();
		byte[] defaults = File.ReadAllBytes(SaveFile("defaults.txt"));
		// Pausing before any save has happened writes no savegame file.
		EngineHost.ApplicationPause(true);
		Assert.False(File.Exists(SaveFile("savegame.txt")));
		gm.SaveGame();
		gm.coins = 77;
		// Resuming does not save, so the load gives back the 150 saved at 759 rather than 77.
		EngineHost.ApplicationPause(false);
		gm.LoadGame();
		Assert.Equal(150, gm.coins);
		gm.coins = 77;
		// A pause after a save writes the current 77.
		EngineHost.ApplicationPause(true);
		gm.coins = 0;
		gm.LoadGame();
		Assert.Equal(77, gm.coins);

		// The app quits and starts again over the same files.
		gm.coins = 88;
		// Destroying the manager saves 88 before the rebuild.
		Object.Destroy(gm.gameObject);
		EngineHost.Step();
		GameManager again = null;
		EngineHost.Build(() => {
			again = new GameObject("GameManager").AddComponent<GameManager>();
			again.saveGamePswrd = gm.saveGamePswrd;
			again.coins = 150;
			// The new manager shares the same item arrays and password, so it reads the files the
			// first one wrote.
			again.players = gm.players; again.weapons = gm.weapons; again.consumables = gm.consumables;
			again.levels = gm.levels; again.chests = gm.chests; again.npcVisited = gm.npcVisited;
		});
		// defaults.txt is byte for byte unchanged: it is written only when it does not exist yet.
		Assert.Equal(defaults, File.ReadAllBytes(SaveFile("defaults.txt")));
		Assert.True(again.gameSaved);
		Assert.True(again == GameManager.Instance);
		again.LoadGame();
		Assert.Equal(88, again.coins);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J02_ItemsAreOwnedUnlockedAndLookedUp()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.Step();
		ConsumableItem life = gm.GetConsumableItem("Extra Life"), extendHealth = gm.GetConsumableItem("Extend Health");
		Assert.Equal(new[] { 3, 9, 100, 200 }, new[] { life.quantity, life.capacity, extendHealth.quantity, extendHealth.capacity });

		gm.GetPlayerItem("Rogue").weapon = "Axe";
		// Owning a player also owns its weapon, set here to "Axe"; ItemOwned still reports false
		// for the player name.
		gm.SetItemOwned("Rogue");
		Assert.True(gm.GetPlayerItem("Rogue").owned && gm.ItemOwned("Axe"));
		Assert.False(gm.ItemOwned("Rogue"));
		gm.weapons[1].owned = false;
		gm.UnlockWeapon("Axe");
		Assert.True(gm.ItemOwned("Axe"));

		gm.UnlockChest("Art Chest");
		Assert.True(gm.GetChestItem("Art Chest").unlocked);
		Assert.False(gm.ItemOwned("Art Chest") || gm.AllArtChestsOwned());
		gm.SetItemOwned("Art Chest");
		Assert.True(gm.ItemOwned("Art Chest") && gm.AllArtChestsOwned());
		Assert.False(gm.ItemOwned("Deathbat Chest"));

		// Unknown names are ignored, and known ones are unlocked.
		gm.UnlockLevels(new[] { "Nowhere", "Level2" });
		Assert.True(gm.GetLevelItem("Level2").unlocked);
		Assert.Null(gm.GetCurrentLevelItem());
		EngineHost.RegisterScene("Level2", () => Scenes.Camera());
		Application.LoadLevel("Level2");
		// The current level item follows the loaded scene's name, so it is null until "Level2" is
		// loaded.
		Assert.Same(gm.levels[1], gm.GetCurrentLevelItem());
		Assert.True(gm.GetConsumableItem("Nope") == null && gm.GetPlayerItem("Nope") == null && gm.GetLevelItem("Nope") == null && gm.GetChestItem("Nope") == null);

		gm.GetConsumableItem("Health Potion").quantity = 0;
		// DebugReset unlocks every level, sigil and weapon and refills the Health Potion to 1,
		// while leaving Extra Life at 3.
		gm.DebugReset();
		Assert.True(gm.levels.All(l => l.unlocked && l.sigils.All(s => s)) && gm.weapons.All(w => w.owned));
		Assert.Equal(1, gm.GetConsumableItem("Health Potion").quantity);
		Assert.Equal(3, life.quantity);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J03_ActiveItemsRefreshTheHudAndConsumablesReachTheHero()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.Step();
		ConsumableItem potion = gm.GetConsumableItem("Health Potion");
		gm.UseConsumable(potion);
		// Using a potion outside a level takes one: 3 becomes 2.
		Assert.Equal(2, potion.quantity);

		LevelManager lm = Scenes.LoadLevel();
		gm.weapons[0].animName = "SwordIcon";
		gm.weapons[1].animName = "AxeIcon";
		// The icon sprite's animation names match the weapons' animName, so the HUD can show each
		// weapon.
		lm.weaponIconSprite.animations = new[] { new UVAnimation { name = "SwordIcon" }, new UVAnimation { name = "AxeIcon" } };
		PlayerController hero = lm.playerObject.GetComponent<PlayerController>();
		gm.weapons[1].owned = true;
		gm.SetActiveWeapon("Axe");
		Assert.Equal("AxeIcon", lm.weaponIconSprite.GetCurAnim().name);
		EngineHost.Step();
		// The weapon object is added under weaponParent one frame later.
		Assert.Equal(1, hero.weaponParent.childCount);
		gm.NextWeapon();
		Assert.Equal("SwordIcon", lm.weaponIconSprite.GetCurAnim().name);
		gm.NextWeapon();
		Assert.Equal("Axe", gm.weaponName);
		gm.weapons[1].owned = false;
		// With the Axe no longer owned, the cycle skips it and stays on the Sword.
		gm.NextWeapon();
		gm.NextWeapon();
		Assert.Equal("Sword", gm.activeWeapon.name);

		HealthController health = lm.playerObject.GetComponent<HealthController>();
		health.health = 10;
		gm.SetActiveConsumable("Health Potion");
		Assert.Equal("2", lm.consumableQuantity.Text);
		gm.UseActiveConsumable();
		// Each potion adds 50 health: 10 becomes 60, then 100, where 110 is capped at the maximum.
		Assert.Equal(60f, health.health);
		Assert.Equal("1", lm.consumableQuantity.Text);
		gm.UseActiveConsumable();
		Assert.Equal(100f, health.health);
		// The last potion clears the active consumable and hides its icon, and an empty one cannot
		// be made active again.
		Assert.Null(gm.activeConsumable);
		Assert.False(lm.consumableIconSprite.gameObject.activeSelf);
		gm.SetActiveConsumable("Health Potion");
		Assert.Equal("", gm.consumableName);
		gm.UseConsumable(gm.GetConsumableItem("Extend Magic"));
		Assert.Equal(110f, gm.magicMax);

		GameObject first = lm.playerObject;
		first.transform.position = new Vector3(2f, 0f, 3f);
		// Switching players spawns the new object at the old one's position; the old one is
		// destroyed within the next 10 frames.
		gm.SetActivePlayer("Rogue", PlayerController.State.ACTIVE);
		Assert.Equal("Rogue", gm.playerName);
		Assert.True(first != lm.playerObject);
		Assert.Equal(new Vector3(2f, 0f, 3f), lm.playerTransform.position);
		EngineHost.Step(10);
		Assert.True(first == null);
		Assert.True(lm.playerObject.GetComponent<PlayerController>() == PlayerController.Instance);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J04_TheSignInStandInRecordsRevealedAndUnlockedAchievements()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.Step();
		gm.SaveGame();
		Assert.False(gm.achievementsRevealed);
		gm.OnAchievementsButton(null);
		Assert.True(PlayGameServices.signedIn);

		gm.NPCVisited(0);
		// A second visit to NPC 0 and a visit to 7 reveal nothing more, so only ID_02 is revealed.
		gm.NPCVisited(0);
		gm.NPCVisited(7);
		Assert.Equal(new[] { "ACHIEVEMENT_ID_02" }, PlayGameServices.revealedAchievements);
		gm.NPCVisited(1);
		gm.NPCVisited(2);
		gm.PlayerDied();
		gm.nightmareModeActive = true;
		gm.GameCompleted();
		gm.OpenedDeathbatChest();
		Assert.Equal(new[] { "ACHIEVEMENT_ID_03", "ACHIEVEMENT_ID_05", "ACHIEVEMENT_ID_04" }, PlayGameServices.unlockedAchievements);
		// With all 18 + 3 sigils set, opening the chest unlocks ID_10.
		gm.levels[0].sigils = Enumerable.Repeat(true, 18).ToArray();
		gm.levels[1].sigils = new[] { true, true, true };
		gm.OpenedDeathbatChest();
		Assert.Contains("ACHIEVEMENT_ID_10", PlayGameServices.unlockedAchievements);

		gm.SaveGame();
		Assert.True(gm.achievementsRevealed);
		Assert.Equal(11, PlayGameServices.revealedAchievements.Count);
		// Substring(15) drops the 15-character "ACHIEVEMENT_ID_" prefix before sorting.
		Assert.Equal(new[] { "02", "03", "04", "05", "10" }, PlayGameServices.unlockedAchievements.Select(id => id.Substring(15)).OrderBy(id => id));
		gm.OnAchievementsButton(null);
		Assert.Contains(EngineHost.Log, line => line.StartsWith("PlayGameServices achievements: unlocked [ACHIEVEMENT_ID_03"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J05_UnpaidPurchasesFailAndOnlyACompletedPurchaseGrantsThePlayer()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.Step();
		Caller shop = NewCaller("Shop");
		// Without payment the purchase fails, while the restore still succeeds.
		gm.PurchaseItem("Rogue", shop.gameObject);
		gm.RestoreTransactions(shop.gameObject);
		Assert.Equal(new[] { "OnPurchaseFailed", "OnRestoreSucceeded" }, shop.got);
		Assert.False(gm.GetPlayerItem("Rogue").owned);

		// Completing the purchase in billing is what grants ownership.
		Unibiller.CompletePurchase("player.rogue");
		Assert.True(gm.GetPlayerItem("Rogue").owned);
		// On a fresh install the store's record gives the character back.
		gm.GetPlayerItem("Rogue").owned = false;
		gm.RestoreTransactions(shop.gameObject);
		Assert.True(gm.GetPlayerItem("Rogue").owned);
		// 61 one-second steps pass the 60 s timer started by the restore, which answers once more.
		EngineHost.Step(61, 1f);
		Assert.Equal(new[] { "OnPurchaseFailed", "OnRestoreSucceeded", "OnRestoreSucceeded" }, shop.got);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J05_BeforeBillingIsReadyARestoreFailsAndTheTimerAnswersAfterSixtySeconds()
	{
		GameManager gm = Scenes.Boot();
		Caller early = NewCaller("Restore");
		// Before the first frame billing is not ready, so the restore fails at once.
		gm.RestoreTransactions(early.gameObject);
		Assert.Equal(new[] { "OnRestoreFailed" }, early.got);
		EngineHost.Step();
		// A character the store does not sell gets no answer from it; the timer started by the restore answers.
		Caller shop = NewCaller("Shop");
		gm.PurchaseItem("Bard", shop.gameObject);
		// No answer comes at 58 s; by 60 s the timer sends both failures to the shop, and not to
		// the earlier caller.
		EngineHost.Step(58, 1f);
		Assert.Empty(shop.got);
		EngineHost.Step(2, 1f);
		Assert.Equal(new[] { "OnPurchaseFailed", "OnRestoreFailed" }, shop.got);
		Assert.Single(early.got);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J11_TheAndroidBootSceneLoadsEntry()
	{
		EngineHost.Reset();
		EngineHost.RegisterScene("Entry", () => new GameObject("Entry Marker"));
		EngineHost.RegisterScene("EntryAndroid", () => new GameObject("EntryAndroidManager").AddComponent<EntryAndroidManager>());
		Application.LoadLevel("EntryAndroid");
		// Loading EntryAndroid switches straight to Entry, and the manager goes with the old
		// scene.
		Assert.Equal("Entry", Application.loadedLevelName);
		Assert.True(GameObject.Find("Entry Marker") != null);
		Assert.True(GameObject.Find("EntryAndroidManager") == null);
		Assert.Empty(EngineHost.Exceptions);
	}

	static byte[] Der(byte tag, params byte[][] parts)
	{
		byte[] body = parts.SelectMany(p => p).ToArray();
		int n = body.Length;
		// DER length: a single byte below 0x80, otherwise 0x81 plus one byte or 0x82 plus two
		// bytes, which covers bodies up to 65535 bytes.
		byte[] length = n < 0x80 ? new[] { (byte)n } : n < 0x100 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
		return new[] { tag }.Concat(length).Concat(body).ToArray();
	}

	static byte[] DerInteger(byte[] unsigned)
	{
		// A zero byte goes first when the top bit is set, so the INTEGER stays positive.
		return Der(0x02, unsigned[0] >= 0x80 ? new byte[] { 0 } : new byte[0], unsigned);
	}

	[Fact]
	public void J14_SimpleParseASN1ReadsTheModulusAndExponentOfAnX509PublicKey()
	{
		RSAParameters key;
		// A 2048-bit modulus is 256 bytes with its top bit set, so it takes the 0x82 length form
		// and a sign byte.
		using(RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
			key = rsa.ExportParameters(false);
		byte[] rsaEncryption = { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
		// SubjectPublicKeyInfo is a SEQUENCE of the algorithm SEQUENCE and a BIT STRING; the BIT
		// STRING starts with a 0 unused-bits byte and holds the SEQUENCE of modulus and exponent.
		byte[] subjectPublicKeyInfo = Der(0x30, Der(0x30, rsaEncryption),
			Der(0x03, new byte[] { 0 }, Der(0x30, DerInteger(key.Modulus), DerInteger(key.Exponent))));
		byte[] modulus = null, exponent = null;
		NorviVex.Common.RSA.SimpleParseASN1(System.Convert.ToBase64String(subjectPublicKeyInfo), ref modulus, ref exponent);
		// The INTEGER's content: the modulus with the sign byte DER puts before a high first bit.
		Assert.Equal(new byte[] { 0 }.Concat(key.Modulus), modulus);
		// The exponent's first byte is below 0x80, so it comes back without a sign byte.
		Assert.Equal(key.Exponent, exponent);
	}
}
