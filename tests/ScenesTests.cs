/*
 * Builds the language, loading, movie and credits scenes as factories through
 * EngineHost.RegisterScene and checks the transitions between them. Each test boots the game,
 * registers its scenes, and starts a load through Application.LoadLevel or GameManager.LoadLevel.
 * It then steps frames and asserts on the loaded scene name, GameManager state and what the scenes
 * created. A nested marker component records which loading prefab was instantiated for each level.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// J06 language scene, J09 loading scene, J10 movie scenes, J12 credits: the scenes built as they would hold their objects.
public class ScenesTests
{
	// Marks a loading screen prefab: records each instance that wakes.
	public class LoadingScreen : MonoBehaviour
	{
		/// <summary>
		/// Static, so it outlives scene changes; BootWithLoading clears it before each test that
		/// reads it.
		/// </summary>
		public static readonly List<string> shown = new List<string>();
		void Awake() { shown.Add(name); }
	}

	// Boot, then the Loading scene, the loading prefabs and the level scene.
	static GameManager BootWithLoading()
	{
		GameManager gm = Scenes.Boot();
		LoadingScreen.shown.Clear();
		foreach(string name in new[] { "LoadingLevel1", "LoadingDefault" })
		{
			GameObject prefab = EngineHost.NewPrefab(name);
			prefab.AddComponent<LoadingScreen>();
			EngineHost.RegisterResource(name, prefab);
		}
		// Only the first level names its own loading prefab; scenes without one are expected to
		// get LoadingDefault.
		gm.levels[0]._prefabLoadingName = "LoadingLevel1";
		EngineHost.RegisterScene("Loading", () => { Scenes.Camera(); new GameObject("LoadingManager").AddComponent<LoadingManager>(); });
		EngineHost.RegisterScene(Scenes.Level, () => Scenes.LevelScene());
		return gm;
	}

	[Fact]
	public void J06_LanguageButtonSetsLanguageAndFontThenFadesToNextLevel()
	{
		GameManager gm = Scenes.Boot();
		GameObject gmPrefab = EngineHost.NewPrefab("GameManager");
		gmPrefab.AddComponent<GameManager>();
		LanguageManager manager = null;
		EngineHost.RegisterScene("Language", () => {
			Scenes.Camera();
			manager = new GameObject("LanguageManager").AddComponent<LanguageManager>();
			manager._gameManager = gmPrefab;
			manager.nextLevelName = "Title";
			UIButton[] b = new UIButton[9];
			for(int i = 0; i < b.Length; i++) b[i] = new GameObject("Button" + i).AddComponent<UIButton>();
			manager.english = b[0]; manager.french = b[1]; manager.german = b[2]; manager.italian = b[3]; manager.portuguese = b[4];
			manager.spanish = b[5]; manager.chinese = b[6]; manager.japanese = b[7]; manager.korean = b[8];
		});
		EngineHost.RegisterScene("Title", () => Scenes.Camera());
		Application.LoadLevel("Language");
		EngineHost.Step(30);

		// The Language scene holds a GameManager prefab, yet after 30 frames only the booted
		// GameManager exists.
		Assert.Single(Object.FindObjectsOfType(typeof(GameManager)));
		// The first press is accepted and sets the language, its name and the matching font; the
		// later press returns false and changes nothing.
		Assert.True(manager.french.Press());
		Assert.Equal(SystemLanguage.French, gm.currentLanguage);
		Assert.Equal("French", gm.currentLanguageName);
		Assert.Same(gm.gameFonts[1], gm.currentFont);
		Assert.NotNull(gm.currentFont.font);
		// Only the chosen font stays loaded; the English font at index 0 has been released.
		Assert.Null(gm.gameFonts[0].font);
		Assert.False(manager.english.Press());
		Assert.Equal(SystemLanguage.French, gm.currentLanguage);

		// The fade to the next level takes between 20 and 30 frames, after which the UI no longer
		// blocks input.
		EngineHost.Step(20);
		Assert.Equal("Language", Application.loadedLevelName);
		EngineHost.Step(10);
		Assert.Equal("Title", Application.loadedLevelName);
		Assert.False(UIManager.instance.blockInput);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J06_LanguageNotOfferedFallsBackToEnglish()
	{
		GameManager gm = Scenes.Boot();
		// German is not offered, so the language falls back to English with the font at index 0.
		gm.SetCurrentLanguage(SystemLanguage.German);
		Assert.Equal(SystemLanguage.English, gm.currentLanguage);
		Assert.Same(gm.gameFonts[0], gm.currentFont);
		Assert.NotNull(gm.currentFont.font); // the default font is released, not the English one
	}

	[Fact]
	public void J09_LoadLevelSavesShowsTheLevelsLoadingScreenAndLoadsIt()
	{
		GameManager gm = BootWithLoading();
		// LoadLevel saves first and switches to the Loading scene at once; the target level
		// arrives two frames later.
		gm.LoadLevel(Scenes.Level);
		Assert.True(ES2.Exists("savegame.txt"));
		Assert.True(gm.gameSaved);
		Assert.Equal("Loading", Application.loadedLevelName);

		EngineHost.Step(2);
		// The first level's own loading prefab is the one instantiated, and the level sets the
		// ambient light to white.
		Assert.Equal(new[] { "LoadingLevel1(Clone)" }, LoadingScreen.shown);
		Assert.Same(gm.levels[0], gm.currentLevel);
		Assert.Equal(Color.white, RenderSettings.ambientLight);
		Assert.Equal(Scenes.Level, Application.loadedLevelName);
		Assert.NotNull(LevelManager.Instance);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J09_SceneWithoutOwnLoadingScreenGetsTheDefault()
	{
		GameManager gm = BootWithLoading();
		EngineHost.RegisterScene("Level2", () => Scenes.Camera());
		EngineHost.RegisterScene("Map", () => Scenes.Camera());
		gm.LoadLevel("Level2");
		EngineHost.Step(2);
		gm.LoadLevel("Map");
		EngineHost.Step(2);
		// Level2 and Map name no loading prefab, so each load instantiates LoadingDefault and
		// currentLevel stays null.
		Assert.Equal(new[] { "LoadingDefault(Clone)", "LoadingDefault(Clone)" }, LoadingScreen.shown);
		Assert.Null(gm.currentLevel);
		Assert.Equal("Map", Application.loadedLevelName);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J10_MoviesPlayBetweenScenes()
	{
		GameManager gm = BootWithLoading();
		EngineHost.RegisterScene("Movie", () => Scenes.Camera().AddComponent<MovieManager>());
		EngineHost.RegisterScene("MovieMobile", () => { Scenes.Camera(); new GameObject("Movie").AddComponent<MobileMovieManager>(); });

		// With only playMovieName set, loading goes to the Movie scene, keeps the target in
		// nextSceneName, and plays no handheld movie.
		gm.playMovieName = "Intro";
		gm.LoadLevel(Scenes.Level);
		EngineHost.Step(2);
		Assert.Equal("Movie", Application.loadedLevelName);
		Assert.Equal(Scenes.Level, gm.nextSceneName);
		Assert.Empty(Handheld.moviesPlayed);

		// With movieCancelOnInput also set, the movie plays through Handheld and both movie
		// settings are cleared; two frames later the target level loads, and only one loading
		// screen has been shown across both loads.
		gm.playMovieName = "Ending";
		gm.movieCancelOnInput = true;
		gm.LoadLevel(Scenes.Level);
		EngineHost.Step(2);
		Assert.Equal(new[] { "Ending" }, Handheld.moviesPlayed);
		Assert.Equal("", gm.playMovieName);
		Assert.False(gm.movieCancelOnInput);
		EngineHost.Step(2);
		Assert.Equal(Scenes.Level, Application.loadedLevelName);
		Assert.Equal(new[] { "LoadingLevel1(Clone)" }, LoadingScreen.shown);
		Assert.NotNull(LevelManager.Instance);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J12_CreditsShowTextScrollFadeAndLoadLevel()
	{
		Scenes.Boot();
		CreditsManager credits = null;
		EngineHost.RegisterScene("Credits", () => {
			GameObject cam = Scenes.Camera();
			credits = new GameObject("Credits").AddComponent<CreditsManager>();
			credits.textMesh = new GameObject("Text").AddComponent<TextMesh>();
			credits.cameraTransform = cam.transform;
			credits.music = new AudioClip { name = "credits", length = 60f };
			credits.level = "Map";
			credits.textFile = "Credits";
		});
		EngineHost.RegisterScene("Map", () => Scenes.Camera());
		Application.LoadLevel("Credits");
		// Frames are 0.1 s long here; after one frame the text file is shown in full and the music
		// loops at volume 0.4.
		EngineHost.Step(1, 0.1f);

		string text = File.ReadAllText(Path.Combine(EngineHost.ResourcesFolder, "Credits.txt"));
		Assert.Contains("Programming", text);
		Assert.Equal(text, credits.textMesh.text);
		AudioSource music = credits.cameraTransform.gameObject.GetComponentInChildren<AudioSource>();
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal(0.4f, music.volume);

		// After 22 s the camera has scrolled to about y = -20; 5 s more leave it there while the
		// music fades and the camera fade overlay darkens.
		EngineHost.Step(219, 0.1f);
		float y = credits.cameraTransform.position.y;
		Assert.InRange(y, -20.2f, -19.8f);
		EngineHost.Step(50, 0.1f);
		Assert.Equal(y, credits.cameraTransform.position.y);
		Assert.InRange(music.volume, 0.1f, 0.35f);
		Assert.True(GameObject.Find("iTween Camera Fade").renderer.material.color.a > 0.2f);
		Assert.Equal("Credits", Application.loadedLevelName);
		// 2.5 s later, the credits load the Map level.
		EngineHost.Step(25, 0.1f);
		Assert.Equal("Map", Application.loadedLevelName);
		Assert.Empty(EngineHost.Exceptions);
	}
}
