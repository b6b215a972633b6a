/*
 * Drives scenery and cosmetic components through short level runs and checks them frame by frame.
 * Each test boots the game with Scenes.Boot and builds objects inside Scenes.LoadLevel or
 * EngineHost.Build. It then advances frames with EngineHost.Step and asserts on transforms,
 * renderers, animations and LevelManager flags. Small static builders assemble the objects and
 * ready-configured components the tests need. Every test ends by requiring that EngineHost
 * recorded no exceptions.
 */
using UnityEngine;
using Xunit;

public class SceneryTests
{
	/// <summary>
	/// Relies on UnityEngine.Object's overloaded equality, under which a destroyed object compares
	/// equal to null even though the C# reference is still held.
	/// </summary>
	static bool Gone(Object o) { return o == null; }

	static GameObject Thing(string name, Vector3 position, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		// The parent is set before the position, so the position given is in world space, not
		// relative to the parent.
		go.transform.parent = parent;
		go.transform.position = position;
		return go;
	}

	static Renderer Show(GameObject go)
	{
		Renderer r = go.AddComponent<Renderer>();
		// Each renderer gets a fresh material named after its object, so colour and texture
		// changes on one object never reach another.
		r.material = new Material(Shader.Find("Diffuse")) { name = go.name };
		return r;
	}

	static void Trigger(GameObject go, float size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// A box of size 2 spans one unit either side of the object's centre, which is the margin
		// the hero must enter.
		box.size = Vector3.one * size;
	}

	static BossIntro Intro(string name, GameObject dialog)
	{
		BossIntro intro = Thing(name, Vector3.zero).AddComponent<BossIntro>();
		Thing("Placement", Vector3.zero, intro.transform).AddComponent<EZScreenPlacement>();
		intro.nameSprite = Thing(name + "Sprite", Vector3.zero, intro.transform);
		Show(intro.nameSprite).enabled = false;
		intro.dialog = dialog;
		// enableControlWhenDone is true only for an intro built without a dialog.
		intro.enableControlWhenDone = dialog == null;
		// The 0.5 s delay and 0.5 s fade are what the alpha checks in J31 are timed against.
		intro.delayTime = 0.5f;
		intro.fadeTime = 0.5f;
		intro.showTime = 1.5f;
		return intro;
	}

	[Fact]
	public void J31_BossIntroFadesTheNameInAndOutThenStartsTheDialogOrReturnsControl()
	{
		Scenes.Boot();
		BossIntro intro = null;
		GameObject dialog = null;
		Camera gui = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			gui = Thing("_CameraGUI", new Vector3(100f, 0f, 0f)).AddComponent<Camera>();
			// Control is off before the intro starts, so the later checks show whether the intro
			// turns it back on.
			LevelManager.Instance.DisableControl();
			dialog = Thing("Dialog", Vector3.zero);
			dialog.SetActive(false);
			intro = Intro("TalkingIntro", dialog);
		});
		// The level ran 3 s: the intro with a dialog is over and left control to the dialog.
		Assert.True(Gone(intro));
		// With a dialog attached, the finished intro activates the dialog and leaves enemies
		// disabled.
		Assert.True(dialog.activeSelf);
		Assert.True(lm.disableEnemies);

		// A second intro, without a dialog, is built in the already loaded level so its timing can
		// be stepped from its start.
		EngineHost.Build(() => intro = Intro("Intro", null));
		Renderer sprite = intro.nameSprite.renderer;
		EngineHost.Step(5);
		// A few frames in, the intro has moved under the _CameraGUI camera, and its name sprite is
		// enabled but still fully transparent within the delay.
		Assert.Same(gui.transform, intro.transform.parent);
		Assert.Equal(gui.transform.position, intro.transform.position);
		Assert.True(sprite.enabled);
		Assert.Equal(0f, sprite.material.color.a);
		EngineHost.Step(55);
		// With 0.02 s frames, 60 frames is 1.2 s, past the 0.5 s delay plus the 0.5 s fade-in, so
		// the sprite is opaque while enemies stay disabled.
		Assert.Equal(1f, sprite.material.color.a, 3);
		Assert.True(lm.disableEnemies);
		EngineHost.Step(50);
		Assert.True(Gone(intro));
		// Without a dialog, the finished intro destroys itself and re-enables both input and
		// enemies.
		Assert.False(lm.disableInput || lm.disableEnemies);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J44_ArtworkGalleryListsOwnedArtAndOpensWhileTheHeroStandsInIt()
	{
		GameManager gm = Scenes.Boot();
		// Two items are owned but only Art Chest gets a registered picture; the test expects one
		// list entry, numbered 1 of 2.
		gm.SetItemOwned("Art Chest");
		gm.SetItemOwned("Deathbat Chest");
		Texture2D picture = new Texture2D(4, 4);
		EngineHost.RegisterResource("Art Chest", picture);
		GameObject list = null, empty = null, hud = null;
		ArtworkManager gallery = null;
		UIScrollList scroll = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			GameObject item = EngineHost.NewPrefab("ArtItem");
			item.AddComponent<UIListItemContainer>();
			Artwork art = item.AddComponent<Artwork>();
			art.artImage = Show(Thing("Image", Vector3.zero, item.transform));
			art.artName = Thing("Name", Vector3.zero, item.transform).AddComponent<SpriteText>();
			art.artNumber = Thing("Number", Vector3.zero, item.transform).AddComponent<SpriteText>();
			gallery = Thing("Gallery", new Vector3(0f, 0f, 10f)).AddComponent<ArtworkManager>();
			Trigger(gallery.gameObject, 2f);
			// The gallery is handed the level's HUD, which it hides while open.
			gallery._GUI = hud = GameObject.Find("HUD");
			gallery.artScrollList = list = Thing("ArtList", Vector3.zero);
			scroll = Thing("Scroll", Vector3.zero, list.transform).AddComponent<UIScrollList>();
			gallery.buttonExit = Thing("Exit", Vector3.zero, list.transform).AddComponent<UIButton>();
			gallery.textEmpty = empty = Thing("Empty", Vector3.zero);
			gallery._artPrefab = item;
		});
		// Before the hero enters, both the list and the empty-text object are inactive even though
		// one item is already listed.
		Assert.False(list.activeSelf);
		Assert.False(empty.activeSelf);
		Assert.Equal(1, scroll.Count);
		// The single entry carries the item's name, its number among the owned items, and the
		// registered picture as its main texture.
		Artwork shown = scroll.GetItem(0).gameObject.GetComponent<Artwork>();
		Assert.Equal("Art Chest", shown.artName.Text);
		Assert.Equal("1 of 2", shown.artNumber.Text);
		Assert.Same(picture, shown.artImage.material.mainTexture);
		Assert.Equal(new Vector2(-1f, -1f), shown.artImage.material.GetTextureOffset("_MainTex"));

		// Moving the hero onto the gallery's centre puts it inside the 2-unit trigger, which opens
		// the list, hides the HUD and blocks input.
		lm.playerTransform.position = new Vector3(0f, 0f, 10f);
		EngineHost.Step(2);
		Assert.True(list.activeSelf);
		Assert.False(hud.activeSelf);
		Assert.True(lm.disableInput);
		// Pressing Exit closes the gallery and restores the HUD and input at once, without
		// stepping a frame.
		Assert.True(gallery.buttonExit.Press());
		Assert.False(list.activeSelf);
		Assert.True(hud.activeSelf);
		Assert.False(lm.disableInput);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J45_TrophyAppearsOnceItsItemIsOwned()
	{
		GameManager gm = Scenes.Boot();
		Renderer cup = null;
		Scenes.LoadLevel(() => {
			// The trophy object is named after the item it waits for.
			GameObject trophy = Thing("Axe", new Vector3(3f, 0f, 3f));
			cup = Show(Thing("Cup", Vector3.zero, trophy.transform));
			trophy.AddComponent<Trophy>();
		});
		Assert.False(cup.enabled);
		// Owning the item takes effect on the next frame, without reloading the level.
		gm.SetItemOwned("Axe");
		EngineHost.Step();
		Assert.True(cup.enabled);
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Builds a root with one animated child holding DestroyWhenDone and a 0.5 s crumble clip. A
	/// zero fadeTime also sets destroyRoot, so that variant removes the whole root, while the
	/// fading variant removes only the piece.
	/// </summary>
	static DestroyWhenDone Crumbling(string name, float fadeTime)
	{
		GameObject root = Thing(name, new Vector3(5f, 0f, 5f));
		GameObject piece = Thing("Piece", root.transform.position, root.transform);
		Show(piece);
		Animation anim = piece.AddComponent<Animation>();
		anim.AddClip(Scenes.Clip("crumble", 0.5f), "crumble");
		anim.clip = anim["crumble"].clip;
		DestroyWhenDone done = piece.AddComponent<DestroyWhenDone>();
		done.fadeTime = fadeTime;
		done.destroyRoot = fadeTime == 0f;
		return done;
	}

	[Fact]
	public void J46_SceneryGoesWithLevelStateAndFinishedAnimations()
	{
		GameManager gm = Scenes.Boot();
		// Marking the first level completed makes the DestroyLevelCompleted barrier disappear as
		// the level loads.
		gm.levels[0].completed = true;
		GameObject completedOnly = null, beforeTeleport = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			completedOnly = Thing("Barrier", Vector3.zero);
			completedOnly.AddComponent<DestroyLevelCompleted>();
			beforeTeleport = Thing("Rocks", Vector3.zero);
			beforeTeleport.AddComponent<DestroyTeleportActivated>();
		});
		Assert.True(Gone(completedOnly));
		// DestroyTeleportActivated leaves its object alone while teleportActivated is false, and
		// removes it one frame after the flag is set.
		EngineHost.Step(5);
		Assert.False(Gone(beforeTeleport));
		lm.currentLevel.teleportActivated = true;
		EngineHost.Step();
		Assert.True(Gone(beforeTeleport));

		DestroyWhenDone whole = null, faded = null;
		EngineHost.Build(() => { whole = Crumbling("Rubble", 0f); faded = Crumbling("Dust", 0.5f); });
		GameObject rubble = whole.transform.root.gameObject, dust = faded.transform.root.gameObject;
		Renderer dustPiece = faded.renderer;
		// With 0.02 s frames, 20 steps is 0.4 s, still inside the 0.5 s crumble clip; 10 more make
		// 0.6 s, so the clip has ended and Rubble, which has destroyRoot, is gone.
		EngineHost.Step(20);
		Assert.False(Gone(rubble));
		EngineHost.Step(10);
		Assert.True(Gone(rubble));
		Assert.False(Gone(faded));
		// Dust started its 0.5 s fade when the clip ended; 12 more steps reach 0.84 s, about two
		// thirds through the fade, so alpha lies between the ends.
		EngineHost.Step(12);
		Assert.InRange(dustPiece.material.color.a, 0.1f, 0.9f);
		Assert.Single(faded.GetComponentsInChildren<iTween>()); // the fade was started once
		// By 1.24 s the fade is over: the piece is destroyed, but its root remains because
		// destroyRoot is false.
		EngineHost.Step(20);
		Assert.True(Gone(faded));
		Assert.False(Gone(dust));
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Compares by distance rather than component by component, so small float drift within the
	/// tolerance still passes.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void J47_CosmeticHelpersFollowTheHeroTheCameraAndTime()
	{
		Scenes.Boot();
		Material water = new Material(Shader.Find("Diffuse")), lava = null;
		Transform billboard = null, hover = null, attached = null, facing = null, dome = null, flame = null, spinner = null;
		CharacterShadow shadow = null;
		CharacterShadowHelper shadowCamera = null;
		MoneyGremlinFly stray = null, gremlin = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			GameObject uv = Thing("Water", Vector3.zero);
			uv.AddComponent<AnimatedUVManager>().animatedUVs = new AnimateUV[] {
				new AnimateUV { material = water, textureName = "_MainTex", uvAnimationRate = new Vector2(0.25f, 0.5f) } };
			GameObject flow = Thing("Lava", Vector3.zero);
			lava = Show(flow).sharedMaterial;
			flow.AddComponent<AnimatedUVs>().uvAnimationRate = new Vector2(0.125f, 0f);
			billboard = Thing("Sign", new Vector3(2f, 1f, 2f)).AddComponent<Billboard>().transform;
			Hover h = Thing("Wisp", new Vector3(-2f, 0f, 2f)).AddComponent<Hover>();
			h.rootTransform = Thing("WispRoot", new Vector3(0f, 1f, 0f)).transform;
			hover = h.transform;
			attached = Thing("Aura", Vector3.zero).AddComponent<AttachToPlayer>().transform;
			facing = Thing("Statue", new Vector3(6f, 0f, 6f)).AddComponent<FaceTarget>().transform;
			dome = Thing("Sky", new Vector3(0f, 50f, 0f)).AddComponent<SkyDome>().transform;
			GameObject caster = Thing("ShadowCaster", Vector3.zero);
			shadow = caster.AddComponent<CharacterShadow>();
			shadowCamera = Thing("ShadowCamera", Vector3.zero, caster.transform).AddComponent<CharacterShadowHelper>();
			flame = Thing("Flame", Vector3.zero).AddComponent<RandomScale>().transform;
			Rotate rotate = Thing("Wheel", Vector3.zero).AddComponent<Rotate>();
			rotate.axis = Vector3.up;
			rotate.speed = 90f;
			spinner = rotate.transform;
			stray = Gremlin("Stray", "Portal");
			gremlin = Gremlin("Gremlin", Scenes.Level);
			TriggerSpawnObject spawner = Thing("BatCave", new Vector3(0f, 0f, 20f)).AddComponent<TriggerSpawnObject>();
			Trigger(spawner.gameObject, 2f);
			spawner.triggerTag = "Player";
			spawner.objectPrefab = EngineHost.NewPrefab("Bats");
		});
		// The level ran 150 frames of 0.02 s.
		Assert.Equal(0.75f, water.GetTextureOffset("_MainTex").x, 3);
		// A rate of 0.25 per second over 3 s gives 0.75 in x; 0.5 per second gives 1.5 in y, and
		// the expected 0.5 shows the offset wraps back into 0 to 1. The lava's 0.125 per second
		// gives 0.375.
		Assert.Equal(0.5f, water.GetTextureOffset("_MainTex").y, 3);
		Assert.Equal(0.375f, lava.GetTextureOffset("_MainTex").x, 3);
		// The sign ends up facing the same way as the main camera.
		Near(Camera.main.transform.forward, billboard.forward);
		// The wisp bobs above its root at y = 1, rising by |2 sin(2t)| where t is the current
		// time.
		Assert.Equal(1f + Mathf.Abs(2f * Mathf.Sin(Time.time * 2f)), hover.position.y, 3);
		Transform hero = lm.playerTransform;
		// The hero is moved and then 100 frames are stepped, so the helpers that follow it have
		// caught up before their positions are compared.
		hero.position = new Vector3(1f, 0f, 3f);
		EngineHost.Step(100);
		Near(hero.position, attached.position);
		Near(hero.position, dome.position);
		Near((hero.position - facing.position).normalized, facing.forward);
		// The flame's random scale stays within 1.7 to 2 and is uniform in x and z.
		Assert.InRange(flame.localScale.x, 1.7f, 2f);
		Assert.Equal(flame.localScale.x, flame.localScale.z);
		// At 90 degrees per second about the up axis, the wheel's forward after t seconds is the
		// forward vector turned by 90t degrees.
		Near(Quaternion.Euler(0f, 90f * Time.time, 0f) * Vector3.forward, spinner.forward, 0.05f);

		// The camera callbacks are sent by hand; one pre-cull and post-render pair counts as
		// exactly one shadow pass.
		shadowCamera.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
		shadowCamera.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
		Assert.Equal(1, shadow.shadowPasses);

		// The gremlin built for a level named Portal is gone because a different level is loaded,
		// while the one for Scenes.Level keeps flying.
		Assert.True(Gone(stray));
		Animation wings = gremlin.GetComponent<Animation>();
		Assert.True(wings.IsPlaying("fly"));
		// A hit switches to the 0.5 s fly_gethit clip on the next frame; 40 frames, 0.8 s later,
		// the gremlin is back to fly.
		gremlin.SendMessage("OnGotHit", new RayAndHit(new Ray(), new RaycastHit(), 1f, 0f), SendMessageOptions.DontRequireReceiver);
		EngineHost.Step();
		Assert.True(wings.IsPlaying("fly_gethit"));
		EngineHost.Step(40);
		Assert.False(wings.IsPlaying("fly_gethit"));
		Assert.True(wings.IsPlaying("fly"));

		// The hero enters, leaves and re-enters the spawner's trigger, yet exactly one Bats clone
		// must exist, so the spawner fires only once.
		hero.position = new Vector3(0f, 0f, 20f);
		EngineHost.Step(2);
		hero.position = Vector3.zero;
		EngineHost.Step(2);
		hero.position = new Vector3(0f, 0f, 20f);
		EngineHost.Step(2);
		Assert.Single(System.Array.FindAll((Transform[])Object.FindObjectsOfType(typeof(Transform)), t => t.name == "Bats(Clone)"));
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Places a gremlin with fly and fly_gethit clips, the hit clip being half the length, and sets
	/// the level it belongs to.
	/// </summary>
	static MoneyGremlinFly Gremlin(string name, string levelName)
	{
		GameObject go = Thing(name, new Vector3(-4f, 2f, 4f));
		Animation anim = go.AddComponent<Animation>();
		anim.AddClip(Scenes.Clip("fly", 1f), "fly");
		anim.AddClip(Scenes.Clip("fly_gethit", 0.5f), "fly_gethit");
		MoneyGremlinFly gremlin = go.AddComponent<MoneyGremlinFly>();
		gremlin.levelName = levelName;
		return gremlin;
	}
}
