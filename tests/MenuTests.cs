/*
 * Drives the pause menu, the market, the exit portal and the camera through button presses and by
 * the hero entering triggers. It reuses the LevelObjectsTests helpers through a static import.
 * Button builds a menu button together with an icon prefab and an expand-pane prefab of type P,
 * and puts them into the underscore fields that Fill skips. Expand panes are reached through their
 * static Instance, and tests check that it turns null once a pane closes.
 */
using UnityEngine;
using Xunit;
using static LevelObjectsTests;

// J20 pause menu, J21 market, J24 exit portal, J29 camera: started by button presses and the hero entering triggers.
public class MenuTests
{
	/// <summary>
	/// GetField with no binding flags finds only public fields. T must declare public _iconPrefab
	/// and _expandPrefab, or GetField returns null and SetValue throws.
	/// </summary>
	static T Button<T, P>(Transform parent, string name) where T : Component where P : Component
	{
		T b = Fill(Go(name, 0f, parent).AddComponent<T>());
		// Each pane prefab is named after its type, such as "WeaponExpand".
		GameObject icon = EngineHost.NewPrefab("Icon"), pane = EngineHost.NewPrefab(typeof(P).Name);
		icon.AddComponent<PackedSprite>();
		Fill(pane.AddComponent<P>());
		typeof(T).GetField("_iconPrefab").SetValue(b, icon);
		typeof(T).GetField("_expandPrefab").SetValue(b, pane);
		return b;
	}

	[Fact]
	public void J20_PauseButtonStopsTheHeroAndTheMenuEquipsAWeaponAndChoosesAConsumable()
	{
		GameManager gm = Scenes.Boot();
		PauseManager pause = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			pause = LevelManager.Instance.pauseMenu;
			pause.transform.position = new Vector3(0f, 0f, 50f);
			pause.weaponButtons = new[] { Button<WeaponButton, WeaponExpand>(pause.transform, "Sword"), Button<WeaponButton, WeaponExpand>(pause.transform, "Axe") };
			pause.consumableButtons = new[] { Button<ConsumableButton, ConsumableExpand>(pause.transform, "Potion"), Button<ConsumableButton, ConsumableExpand>(pause.transform, "Life") };
		});
		UIButton pauseButton = GameObject.Find("Pause").GetComponent<UIButton>();
		Transform hero = lm.playerTransform;
		// A touch held at (416, 352) in the Moved phase moves the hero until the pause button is
		// pressed.
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		EngineHost.Step(10);
		Assert.True(!pause.gameObject.activeSelf && pauseButton.Press());
		Vector3 stopped = hero.position;
		EngineHost.Step(50);
		// During 50 paused frames time is stopped and the hero stays where he was. His positive z
		// shows he had walked first.
		Assert.True(lm.paused && Time.timeScale == 0f && pause.gameObject.activeSelf && hero.position == stopped && stopped.z > 0f);
		Input.SetTouches();

		Transform weaponParent = lm.playerObject.GetComponent<PlayerController>().weaponParent;
		DamageOther sword = weaponParent.GetComponentInChildren<DamageOther>();
		Assert.False(pause.weaponButtons[1].button.Press()); // the Axe is not owned yet
		gm.UnlockWeapon("Axe");
		EngineHost.Step();
		Assert.True(pause.weaponButtons[1].button.Press());
		pause.weaponButtons[0].button.Press(); // one pane at a time
		WeaponExpand pane = WeaponExpand.Instance;
		Assert.Single(Object.FindObjectsOfType(typeof(WeaponExpand)));
		// The pane opens under the pause menu, 110 units along z from it: 50 - 110 = -60.
		Assert.True(pane.title.Text == "Axe" && pane.transform.parent == pause.transform && pane.transform.position.z == 50f - 110f);
		pane.equipButton.Press();
		EngineHost.Step();
		Assert.True(WeaponExpand.Instance == null && gm.weaponName == "Axe");
		// Equipping closes the pane and records the new weapon in the game manager.
		Assert.True(sword == null && weaponParent.GetComponentInChildren<DamageOther>() != null); // PlayerController.ActiveWeaponSet swapped it

		pause.consumableButtons[1].button.Press();
		Assert.Equal("3", pause.consumableButtons[1].quantity.Text); // Extra Life: as many as lives
		// Closing the pane without selecting leaves the active consumable as it was.
		ConsumableExpand.Instance.closeButton.Press();
		EngineHost.Step();
		Assert.Equal("Health Potion", gm.consumableName);
		pause.consumableButtons[1].button.Press();
		ConsumableExpand.Instance.selectButton.Press();
		EngineHost.Step();
		// Selecting sets the active consumable and updates the HUD count to 3.
		Assert.True(ConsumableExpand.Instance == null && gm.activeConsumable == gm.consumables[1] && lm.consumableQuantity.Text == "3");

		GameObject.Find("Resume").GetComponent<UIButton>().Press();
		Assert.True(!lm.paused && Time.timeScale == 1f && !pause.gameObject.activeSelf);
		lm.disablePause = true; // the Hag's tutorial
		pauseButton.Press();
		// With pausing disabled, the button leaves the game running and the menu hidden.
		Assert.True(!lm.paused && Time.timeScale == 1f && !pause.gameObject.activeSelf);
		Clean();
	}

	[Fact]
	public void J21_MarketSellsWeaponsAndConsumablesForCoins()
	{
		GameManager gm = Scenes.Boot();
		MarketManager market = null;
		Scenes.LoadLevel(() => {
			market = Fill(Go("Market", 40f).AddComponent<MarketManager>());
			market.weaponButtons = new[] { Button<WeaponMarketButton, WeaponMarketExpand>(market.transform, "Sword"), Button<WeaponMarketButton, WeaponMarketExpand>(market.transform, "Axe") };
			market.consumableButtons = new[] { Button<ConsumableMarketButton, ConsumableMarketExpand>(market.transform, "Potion"), Button<ConsumableMarketButton, ConsumableMarketExpand>(market.transform, "Life") };
			market.gameObject.SetActive(false);
			// The market opens when the hero enters this trigger.
			Trigger("MarketTrigger", 8f).AddComponent<MarketTrigger>()._Market = market.gameObject;
		});
		Walk(8f);
		Assert.False(market.gameObject.activeSelf); // not before the tutorial
		gm.didTutorial = true;
		Walk(0f);
		// The hero leaves and re-enters, because only a new entry checks the tutorial flag again.
		Walk(8f);
		// The Sword, owned from the start, shows as sold out.
		Assert.True(market.gameObject.activeSelf && market.weaponButtons[0].soldout.activeSelf);

		market.weaponButtons[1].button.Press();
		WeaponMarketExpand weaponPane = WeaponMarketExpand.Instance;
		Assert.True(weaponPane.cost.Text == "100" && weaponPane.transform.parent == market.transform);
		weaponPane.buyButton.Press();
		EngineHost.Step();
		// Buying the Axe for 100 leaves 50 coins, so the hero started with 150. The Axe is then
		// owned and marked sold out.
		Assert.True(gm.coins == 50 && gm.weapons[1].owned && market.weaponButtons[1].soldout.activeSelf);
		market.weaponButtons[1].button.Press();
		Assert.Null(WeaponMarketExpand.Instance); // owned weapons open no pane

		market.consumableButtons[0].button.Press();
		ConsumableMarketExpand.Instance.buyButton.Press();
		EngineHost.Step();
		// The potion costs 10 coins: 50 - 10 = 40. It adds to the quantity, giving 3.
		Assert.True(gm.coins == 40 && gm.consumables[0].quantity == 3);
		Assert.Equal("3", LevelManager.Instance.consumableQuantity.Text); // the active consumable's HUD count
		market.consumableButtons[1].button.Press();
		ConsumableMarketExpand.Instance.buyButton.Press(); // 50 coins, 40 held
		EngineHost.Step();
		// The refused purchase leaves the coins, the lives and the stock unchanged.
		Assert.True(gm.coins == 40 && gm.lives == 3 && gm.consumables[1].quantity == 3);
		ConsumableMarketExpand.Instance.closeButton.Press();
		market.exitButton.Press();
		EngineHost.Step();
		// Closing the pane and the market clears the pane Instance and hides the market.
		Assert.True(ConsumableMarketExpand.Instance == null && !market.gameObject.activeSelf);
		Clean();
	}

	[Fact]
	public void J24_ExitPortalAsksThenLeavesForTheMap()
	{
		GameManager gm = Scenes.Boot();
		PortalEntrance portal = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			Popup();
			portal = Fill(Trigger("Portal", 10f).AddComponent<PortalEntrance>());
		});
		Walk(10f);
		Assert.False(PopupPanel.Instance.isOpen); // the level is not completed yet
		Walk(0f);
		// Completing the level shows the portal's smoke and makes it offer the exit.
		lm.LevelCompleted();
		EngineHost.Step();
		Assert.True(portal.smoke.activeSelf);
		Walk(10f);
		PopupPanel popup = PopupPanel.Instance;
		// The popup shows message 0, the portal prompt.
		Assert.True(popup.isOpen && popup.messages[0].activeSelf && !popup.messages[1].activeSelf);
		// The left button closes the popup without leaving the level.
		popup.leftButton.Press();
		Assert.False(popup.isOpen);
		Walk(0f);
		// The hero walks out and back in to raise the popup again.
		Walk(10f);
		popup.rightButton.Press();
		Assert.True(lm.disableInput);
		EngineHost.Step(60);
		// The right button disables input and, after 60 frames, the Loading scene is up with "Map"
		// queued.
		Assert.True(gm.levelToLoad == "Map" && Application.loadedLevelName == "Loading");
		Clean();
	}

	/// <summary>
	/// The camera's offset from the hero. It rests at (0, 8, -8) when nothing else moves it.
	/// </summary>
	static Vector3 Seen(PlayerCamera cam, Transform hero) { return cam.transform.position - hero.position; }

	[Fact]
	public void J29_CameraFollowsLooksOffsetsShakesAndTheSignPoints()
	{
		Scenes.Boot();
		GameObject a = null, b = null, sign = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			(a = Go("LookA", 0f)).transform.position = new Vector3(10f, 0f, 0f);
			(b = Go("LookB", 0f)).transform.position = new Vector3(-10f, 0f, 0f);
			CameraLookTrigger look = Trigger("Look", 10f).AddComponent<CameraLookTrigger>();
			look.lookTargets = look.followTargets = new[] { a, b };
			// The first target is held for 0.2, while the second has time 0 and waits for
			// LookNext.
			look.lookTimes = new[] { 0.2f, 0f };
			CameraOffsetTrigger offset = Trigger("Offset", 20f).AddComponent<CameraOffsetTrigger>();
			offset.cameraOffsetFollow = new Vector3(0f, 3f, -3f);
			CameraLookTrigger again = Trigger("LookAgain", 40f).AddComponent<CameraLookTrigger>(); // names no follow targets
			again.lookTargets = new[] { a };
			again.lookTimes = new[] { 0f };
			sign = Go("Sign", 30f);
			sign.AddComponent<ArrowSign>().dummy = Go("Dummy", 30f, sign.transform).transform;
		});
		PlayerCamera cam = PlayerCamera.Instance;
		Transform hero = lm.playerTransform;
		Near(new Vector3(0f, 8f, -8f), Seen(cam, hero));

		Walk(10f);
		EngineHost.Step();
		// The look sequence turns input off and starts on target a without having settled yet.
		Assert.True(lm.disableInput && cam.isLooking && cam.IsLooking() && cam.targetLook == a.transform && !cam.IsSettled());
		for (int i = 0; i < 200 && cam.targetLook == a.transform; i++) EngineHost.Step();
		Assert.Same(b.transform, cam.targetLook);
		EngineHost.Step(200); // a time of 0 waits for LookNext
		Assert.True(cam.IsSettled() && cam.IsLooking());
		// Following b, the camera keeps the usual (0, 8, -8) offset, but from b.
		Near(b.transform.position + new Vector3(0f, 8f, -8f), cam.transform.position);
		cam.LookNext();
		EngineHost.Step(200);
		// LookNext on the last target ends the sequence and gives input back.
		Assert.False(cam.targetsLook != null || lm.disableInput || cam.isLooking);
		Near(new Vector3(0f, 8f, -8f), Seen(cam, hero));

		Walk(20f);
		EngineHost.Step(200);
		// The offset trigger changes the follow offset to (0, 3, -3), and walking out of it
		// restores (0, 8, -8).
		Near(new Vector3(0f, 3f, -3f), Seen(cam, hero));
		Walk(0f);
		EngineHost.Step(200);
		Near(new Vector3(0f, 8f, -8f), Seen(cam, hero));
		Walk(40f);
		EngineHost.Step(200);
		Assert.True(cam.IsLooking() && cam.targetLook == a.transform);
		Near(new Vector3(0f, 8f, -8f), Seen(cam, hero)); // it follows the hero, not the last sequence's anchors
		cam.LookNext();

		EngineHost.Build(() => Go("Shake", 0f).AddComponent<ShakeScreen>());
		EngineHost.Step();
		// One frame after ShakeScreen the offset is off its rest value. Within 30 frames it is
		// back.
		Assert.True(Vector3.Distance(new Vector3(0f, 8f, -8f), Seen(cam, hero)) > 0.001f); // shaken
		EngineHost.Step(30);
		Near(new Vector3(0f, 8f, -8f), Seen(cam, hero));

		(lm.taskTarget = Go("Task", 30f).transform).position = new Vector3(10f, 0f, 30f);
		EngineHost.Step();
		// The task target sits 10 units along +x from the sign, so the sign's forward should
		// become Vector3.right.
		Assert.True(Vector3.Distance(Vector3.right, sign.transform.forward) < 0.01f);
		Clean();
	}
}
