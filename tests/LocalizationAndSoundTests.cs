/*
 * Checks that text, sprites, item names and the boss name texture follow the chosen language, that
 * nightmare mode swaps textures and lightmaps, and that the AudioManager and level music play,
 * fade and switch as expected. Tex registers a 1x1 texture under a resource path so that code
 * loading by path finds that exact object, and the tests then compare it by reference. Scenes are
 * built with EngineHost.Build or RegisterScene and stepped frame by frame. Most tests end by
 * requiring an empty exception list.
 */
using UnityEngine;
using Xunit;

// J07 text and art in the chosen language, J08 nightmare textures and lightmaps, J13 sound and music.
public class LocalizationAndSoundTests
{
	static Texture2D Tex(string path)
	{
		// The name is the part after the last slash, so "Walls/WallDark" gives "WallDark". With no
		// slash, LastIndexOf returns -1 and the whole path is kept.
		Texture2D tex = new Texture2D(1, 1) { name = path.Substring(path.LastIndexOf('/') + 1) };
		EngineHost.RegisterResource(path, tex);
		return tex;
	}

	static Material Mat(string name, Texture tex)
	{
		return new Material(Shader.Find("Diffuse")) { name = name, mainTexture = tex };
	}

	static Renderer Render(string name, Material mat)
	{
		Renderer r = new GameObject(name).AddComponent<Renderer>();
		r.sharedMaterial = mat;
		return r;
	}

	// Boot, then a plain menu scene to run in.
	static GameManager BootMenu()
	{
		GameManager gm = Scenes.Boot();
		EngineHost.RegisterScene("Menu", () => Scenes.Camera());
		Application.LoadLevel("Menu");
		return gm;
	}

	static LocalizedItem Info(SystemLanguage language, string name)
	{
		return new LocalizedItem { language = language, name = name, description = name };
	}

	/// <summary>
	/// Returns the first playing source whose clip has this name, or null if none is playing. The
	/// tests use null to check that a track has stopped.
	/// </summary>
	static AudioSource Playing(string clipName)
	{
		foreach(AudioSource s in Object.FindObjectsOfType(typeof(AudioSource)))
			if(s.clip != null && s.clip.name == clipName && s.isPlaying) return s;
		return null;
	}

	[Fact]
	public void J07_TextSpritesItemsAndBossNameFollowTheLanguage()
	{
		GameManager gm = BootMenu();
		// French is set before anything is built, so the objects pick it up as they start.
		gm.SetCurrentLanguage(SystemLanguage.French);
		gm.locMaterials = new LocalizedMaterial[] { new LocalizedMaterial { materialName = "Bosses/BossName", languages = new LocalizedTexture[] {
			new LocalizedTexture { language = SystemLanguage.English, fileName = "Bosses/English/BossName_en" },
			new LocalizedTexture { language = SystemLanguage.French, fileName = "Bosses/French/BossName_fr" } } } };
		Texture2D bossFr = Tex("Bosses/French/BossName_fr");
		gm.weapons[1].infos = new LocalizedItem[] { Info(SystemLanguage.English, "Axe"), Info(SystemLanguage.French, "Hache") };
		gm.levels[0].infos = new LocalizedItem[] { Info(SystemLanguage.English, "Crypt"), Info(SystemLanguage.French, "Crypte") };

		TextMesh text = null;
		PackedSprite sprite = null;
		Transform icon = null, label = null;
		GameObject bossIntro = null, guiCamera = null, nameSprite = null;
		EngineHost.Build(() => {
			text = new GameObject("Title").AddComponent<TextMesh>();
			text.gameObject.AddComponent<Renderer>();
			text.transform.position = new Vector3(0f, 2f, 0f);
			LocalizedText loc = text.gameObject.AddComponent<LocalizedText>();
			loc.languages = new LocalizedText.LocalizedTextItem[] {
				new LocalizedText.LocalizedTextItem { language = SystemLanguage.English, text = "Play", characterSize = 1f },
				new LocalizedText.LocalizedTextItem { language = SystemLanguage.French, text = "Jouer", characterSize = 0.5f, offset = new Vector3(1f, 0f, 0f) } };

			sprite = new GameObject("Logo").AddComponent<PackedSprite>();
			sprite.animations = new UVAnimation[] { new UVAnimation { name = "English" }, new UVAnimation { name = "French" } };
			sprite.gameObject.AddComponent<PlayLanguageAnim>();

			icon = Render("Icon", Mat("Coin", null)).transform;
			icon.position = new Vector3(10f, 0f, 0f);
			label = new GameObject("Label").transform;
			label.gameObject.AddComponent<SpriteText>().Text = "abcd";
			ObjectTextOffset offset = new GameObject("Offset").AddComponent<ObjectTextOffset>();
			offset.theObject = icon;
			offset.theText = label;
			// With the label reading "abcd" the icon is expected at 7.75 and the label at 8.75.
			// Cutting the text to "ab" moves the icon to 8.75.
			offset.offset = new Vector3(0.5f, 0f, 0f);

			guiCamera = new GameObject("_CameraGUI");
			guiCamera.AddComponent<Camera>();
			bossIntro = new GameObject("BossIntro");
			new GameObject("Placement").AddComponent<EZScreenPlacement>().transform.parent = bossIntro.transform;
			nameSprite = Render("BossName", Mat("BossName", null)).gameObject;
			nameSprite.transform.parent = bossIntro.transform;
			BossIntro intro = bossIntro.AddComponent<BossIntro>();
			intro.nameSprite = nameSprite;
		});
		EngineHost.Step(2);

		Assert.Equal("Jouer", text.text);
		// French text uses the second game font, and the renderer takes that font's material.
		Assert.Same(gm.gameFonts[1].font, text.font);
		Assert.Same(text.font.material, text.GetComponent<Renderer>().sharedMaterial);
		Assert.Equal(0.5f, text.characterSize);
		Assert.Equal(new Vector3(1f, 2f, 0f), text.transform.position);

		Assert.Equal("French", sprite.GetCurAnim().name);

		Assert.Equal(7.75f, icon.position.x, 3);
		Assert.Equal(8.75f, label.position.x, 3);
		label.GetComponent<SpriteText>().Text = "ab";
		EngineHost.Step(1);
		Assert.Equal(8.75f, icon.position.x, 3);

		Assert.Equal("Hache", gm.weapons[1].GetLocalizedItem().name);
		Assert.Equal("Crypte", gm.levels[0].GetLocalizedItem().name);
		// This consumable is given no infos in the test and still reports the name "Health
		// Potion".
		Assert.Equal("Health Potion", gm.consumables[0].GetLocalizedItem().name);

		Assert.Same(guiCamera.transform, bossIntro.transform.parent);
		Assert.Same(bossFr, nameSprite.renderer.material.mainTexture);
		Assert.True(nameSprite.renderer.enabled);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J08_NightmareAndLocalizedTexturesAndLightmapsSwap()
	{
		GameManager gm = Scenes.Boot();
		gm.SetCurrentLanguage(SystemLanguage.French);
		// In nightmare mode the wall's material should take the texture at alternateName, and
		// return to normalName when nightmare mode is off.
		gm.materials = new MaterialSwap[] { new MaterialSwap { materialName = "Walls/Wall", normalName = "Walls/Wall", alternateName = "Walls/WallDark" } };
		gm.locMaterials = new LocalizedMaterial[] { new LocalizedMaterial { materialName = "Signs/Sign", languages = new LocalizedTexture[] {
			new LocalizedTexture { language = SystemLanguage.French, fileName = "Signs/French/Sign_fr" } } } };
		Texture2D wall = Tex("Walls/Wall"), dark = Tex("Walls/WallDark"), sign = Tex("Signs/French/Sign_fr");
		Renderer wallRen = null, signRen = null;
		// The wall starts with the normal texture and the sign with none.
		EngineHost.RegisterScene("Crypt", () => { wallRen = Render("Wall", Mat("Wall", wall)); signRen = Render("Sign", Mat("Sign", null)); });
		Application.LoadLevel("Crypt");

		gm.nightmareModeActive = true;
		gm.CheckTextureSwap();
		Assert.Same(dark, wallRen.sharedMaterial.mainTexture);
		Assert.Same(sign, signRen.sharedMaterial.mainTexture);
		// Both swap entries record that they are applied.
		Assert.True(gm.materials[0].swapped && gm.locMaterials[0].swapped);

		// A material passed in directly, named like a per-object instance, still gets the dark
		// texture.
		Material enemyMat = Mat("Wall (Instance)", wall);
		gm.CheckTextureSwap(enemyMat);
		Assert.Same(dark, enemyMat.mainTexture);

		// Releasing clears both swapped flags and the material stored in the entry.
		gm.ReleaseTextureSwap();
		Assert.False(gm.materials[0].swapped || gm.locMaterials[0].swapped);
		Assert.Null(gm.materials[0].material);
		gm.nightmareModeActive = false;
		gm.CheckTextureSwap();
		// Checking again after nightmare mode is off restores the normal texture.
		Assert.Same(wall, wallRen.sharedMaterial.mainTexture);

		// Three lightmap slots, but only far maps 0 and 1 exist at first.
		LightmapData[] maps = { new LightmapData(), new LightmapData(), new LightmapData() };
		LightmapSettings.lightmaps = maps;
		Texture2D far0 = Tex("Crypt/LightmapFar-0");
		Tex("Crypt/LightmapFar-1");
		// Outside nightmare mode the lightmaps are left unchanged.
		gm.CheckLightmapSwap();
		Assert.Null(LightmapSettings.lightmaps[0].lightmapFar);
		gm.nightmareModeActive = true;
		gm.CheckLightmapSwap();
		// While "Crypt/LightmapFar-2" is not yet registered, the first entry stays the original
		// maps[0] object.
		Assert.Same(maps[0], LightmapSettings.lightmaps[0]);
		Texture2D far2 = Tex("Crypt/LightmapFar-2");
		gm.CheckLightmapSwap();
		// Once all three far maps are registered, each slot receives its own texture.
		Assert.Same(far0, LightmapSettings.lightmaps[0].lightmapFar);
		Assert.Same(far2, LightmapSettings.lightmaps[2].lightmapFar);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J08_ANightmareLevelSwapsItsTexturesAsItStarts()
	{
		GameManager gm = Scenes.Boot();
		gm.nightmareModeActive = true;
		gm.materials = new MaterialSwap[] { new MaterialSwap { materialName = "Walls/Wall", normalName = "Walls/Wall", alternateName = "Walls/WallDark" } };
		Texture2D dark = Tex("Walls/WallDark");
		Renderer wallRen = null;
		// The level is loaded in nightmare mode, so the wall is expected to show the dark texture
		// with no explicit CheckTextureSwap call.
		Scenes.LoadLevel(() => wallRen = Render("Wall", Mat("Wall", Tex("Walls/Wall"))));
		Assert.Same(dark, wallRen.sharedMaterial.mainTexture);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J13_AudioManagerPlaysSoundsAndSetsVolume()
	{
		BootMenu();
		AudioManager audio = AudioManager.Instance;
		// Boot leaves the listener volume at 0.5.
		Assert.Equal(0.5f, AudioListener.volume);
		AudioClip clip = new AudioClip { name = "hit", length = 0.5f };

		AudioSource once = audio.PlaySnd(clip);
		// A plain PlaySnd plays the clip once and parents the source under the manager.
		Assert.True(once.isPlaying && !once.loop);
		Assert.Same(audio.transform, once.transform.parent);
		AudioSource loop = audio.PlaySnd(clip, true, 0.3f);
		Assert.Equal(0.3f, loop.volume);
		Transform holder = new GameObject("Holder").transform;
		holder.position = new Vector3(3f, 0f, 0f);
		AudioSource placed = audio.PlaySnd(clip, holder);
		Assert.Equal(holder.position, placed.transform.position);
		// After 30 frames the two one-shot sources of the 0.5-long clip are destroyed, while the
		// looping source still plays.
		EngineHost.Step(30);
		Assert.True(once == null && placed == null);
		Assert.True(loop != null && loop.isPlaying);

		// The volume is clamped to 0 to 1. Setting 1.5 gives 1, then 1 minus 0.25 gives 0.75, 0.75
		// plus 0.5 is capped at 1, and 1 minus 2 is floored at 0.
		audio.SetVolume(1.5f);
		Assert.Equal(1f, AudioListener.volume);
		audio.DecVolume(0.25f);
		Assert.Equal(0.75f, AudioListener.volume);
		audio.IncVolume(0.5f);
		Assert.Equal(1f, AudioListener.volume);
		audio.DecVolume(2f);
		Assert.Equal(0f, AudioListener.volume);
		audio.Enable(false);
		// With the manager disabled, PlaySnd returns null instead of a source.
		Assert.Null(audio.PlaySnd(clip));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J13_LevelMusicSwitchesTagsFadesAndClicks()
	{
		Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		AudioSource music = Playing("music");
		Assert.True(music.loop);
		// The level track loops at the level manager's musicVolume.
		Assert.Equal(lm.musicVolume, music.volume);

		lm.PlayBossMusic();
		EngineHost.Step(1);
		// Boss music destroys the previous source, so the captured reference reads as null.
		Assert.True(music == null && Playing("boss").loop);
		lm.PlayMinibossMusic(new AudioClip { name = "miniboss", length = 30f });
		EngineHost.Step(1);
		Assert.True(Playing("boss") == null && Playing("miniboss").loop);

		lm.PlayMusicTag(new AudioClip { name = "tag", length = 1f });
		EngineHost.Step(1);
		Assert.True(Playing("miniboss") == null && Playing("music") == null);
		// A tag plays once, with no loop, and silences the other tracks. The level music is back
		// within 55 frames.
		Assert.False(Playing("tag").loop);
		EngineHost.Step(55);
		Assert.NotNull(Playing("music"));

		music = Playing("music");
		lm.FadeMusicOutRestart();
		EngineHost.Step(50);
		// About halfway through the fade the volume is expected between 0.4 and 0.6.
		Assert.InRange(music.volume, 0.4f, 0.6f);
		EngineHost.Step(60);
		// The restart destroys the faded source and starts a new one at full musicVolume.
		Assert.True(music == null && Playing("music").volume == lm.musicVolume);

		lm.FadeMusicOut();
		EngineHost.Step(110);
		Assert.Null(Playing("music"));
		lm.RestartMusic();
		// The restart is followed at once by a fade that stops, so nothing is playing afterwards.
		lm.FadeMusicOutStop();
		EngineHost.Step(110);
		Assert.Null(Playing("music"));

		lm.PlayButtonPress();
		AudioSource click = Playing("click");
		Assert.False(click.loop);
		EngineHost.Step(10);
		// The click plays once and is destroyed within 10 frames.
		Assert.True(click == null);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J13_MusicStartedDuringAFadeKeepsPlaying()
	{
		Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		lm.FadeMusicOut();
		EngineHost.Step(20);
		// Miniboss music is started 20 frames into a fade-out of the level track.
		lm.PlayMinibossMusic(new AudioClip { name = "miniboss", length = 30f });
		EngineHost.Step(110);
		Assert.Null(Playing("music"));
		// The fade stops the old track but leaves the new one at full volume.
		Assert.Equal(lm.musicVolume, Playing("miniboss").volume);
	}
}
