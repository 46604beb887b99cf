using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Scene 0 boots into the logo scene (1), which goes on to the new game (2) or, in demo
/// with introSplash set, to the splash scene (3); the quit splash holds until the game quits.</summary>
public class LogoSplashTests : GameTest
{
	GUITexture[] logos;
	readonly Dictionary<int, float> loadTimes = new Dictionary<int, float>();

	/// <summary>Scene 0 as the game ships it, and a builder for scenes 1 (two logos) and 3 (the splash).</summary>
	gameControllerScript Boot(bool introSplash)
	{
		// Statics a previous run may have left behind.
		LevelLoadFade.fading = false;
		gameControllerScript.currentMusicTrack = gameControllerScript.muteTrack;
		splashSceneController.delay = 5;
		gameControllerScript gc = Program.BuildSceneZero().GetComponent<gameControllerScript>();
		gc.introSplash = introSplash;
		Host.levelBuilder = level =>
		{
			loadTimes[level] = Time.realtimeSinceStartup;
			if (level == 1)
			{
				GameObject o = new GameObject("logoSceneController");
				o.AddComponent<AudioListener>();
				logoSceneController c = o.AddComponent<logoSceneController>();
				logos = new GUITexture[2];
				for (int i = 0; i < logos.Length; i++) logos[i] = new GameObject("logo " + i).AddComponent<GUITexture>();
				c.logoTextures = logos;
			}
			else if (level == 3) new GameObject("splashSceneController").AddComponent<splashSceneController>();
		};
		Until(() => Host.loadedLevels.Count > 0);
		Assert.True(gameControllerScript.demo);
		return gc;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LogosFadeInAfterTheWaitOrAKeyThenTheNewGameLoads(bool pressKey)
	{
		gameControllerScript gc = Boot(false);
		Assert.Equal(new[] { 1 }, Host.loadedLevels);
		Host.Run(0.5f);
		Assert.Equal(0, logos[0].color.a);
		Assert.Equal(0, logos[1].color.a);
		Assert.Equal(gameControllerScript.introTrack, gameControllerScript.currentMusicTrack);
		if (pressKey)
		{
			Input.SetKey(KeyCode.Space, true);
			Host.Frame();
			Input.SetKey(KeyCode.Space, false);
		}
		// The logos wait fallDelay (3 s) unless a key is pressed, then fade in over logoFadeInTime (1 s) to half alpha.
		Until(() => logos[0].color.a > 0, 5);
		float fadeStart = Time.realtimeSinceStartup - loadTimes[1];
		if (pressKey) Assert.InRange(fadeStart, 0.5f, 0.6f); else Assert.InRange(fadeStart, 3, 3.1f);
		Host.Run(0.5f);
		Assert.InRange(logos[0].color.a, 0.05f, 0.45f);
		Host.Run(0.6f);
		Assert.Equal(0.5f, logos[0].color.a, 3);
		Assert.Equal(0.5f, logos[1].color.a, 3);
		// Meanwhile the level fade has cleared and the intro music has started.
		Assert.False(LevelLoadFade.fading);
		Assert.Same(gc.musicTracks[gameControllerScript.introTrack], gc.musicSource.clip);
		Assert.True(gc.musicSource.isPlaying);

		// After displayTime the new game's fade (levelFadeInTime, 4 s) loads scene 2.
		Until(() => Host.loadedLevels.Count > 1, 7);
		Assert.Equal(new[] { 1, 2 }, Host.loadedLevels);
		Assert.InRange(Time.realtimeSinceStartup - loadTimes[1], fadeStart + 1 + 1 + 4, fadeStart + 1 + 1 + 4.2f);
	}

	[Fact]
	public void InDemoWithIntroSplashTheSplashShowsItsDelayThenTheNewGameLoads()
	{
		Boot(true);
		Until(() => Host.loadedLevels.Count > 1, 10);
		Assert.Equal(new[] { 1, 3 }, Host.loadedLevels);
		Assert.True(splashSceneController.loadScene);
		Until(() => !LevelLoadFade.fading, 1);

		// Nothing is loaded while the splash shows for its delay; then the new game's fade starts.
		Until(() => LevelLoadFade.fading, splashSceneController.delay + 0.1f);
		Assert.InRange(Time.realtimeSinceStartup - loadTimes[3], splashSceneController.delay, splashSceneController.delay + 0.1f);
		Until(() => Host.loadedLevels.Count > 2, 5);
		Assert.Equal(new[] { 1, 3, 2 }, Host.loadedLevels);
	}

	[Fact]
	public void AQuitDuringTheIntroSplashShowsTheQuitSplashWhichHoldsUntilTheGameQuits()
	{
		Boot(true);
		Until(() => Host.loadedLevels.Count > 1, 10);
		// The quit comes just before the intro splash's delay ends: the intro must not load the game
		// while the quit splash fades in, and the quit splash replaces it.
		Host.Run(splashSceneController.delay - 0.25f);
		Application.Quit();
		Host.Frame();
		Assert.False(Host.quit);
		Until(() => Host.loadedLevels.Count > 2, 2);
		Assert.Equal(new[] { 1, 3, 3 }, Host.loadedLevels);
		Assert.False(splashSceneController.loadScene);

		// The quit splash holds: no new game, no quit yet.
		Host.Run(4);
		Assert.False(Host.quit);
		Assert.Equal(new[] { 1, 3, 3 }, Host.loadedLevels);

		// gameControllerScript quits once delay + 1 has passed with no key pressed.
		Until(() => Host.quit, 3);
		Assert.Equal(new[] { 1, 3, 3 }, Host.loadedLevels);
		Assert.Empty(Host.openedURLs);
	}
}
