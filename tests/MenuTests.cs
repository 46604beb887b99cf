/*
 * Each test builds the game scene with SceneBuilder, then drives it through Host frames, clicks,
 * key presses and typed text, and asserts on the games' statics, the GUI text Host drew, and the
 * URLs and quit Host recorded. Timed steps are waited out with Until, which fails the test past
 * its limit, or run for a fixed span with Host.Run. Statics such as gameControllerScript.demo,
 * sceneControllerScript.startWave and the PlayerPrefs keys carry state from one step to the next,
 * so a test builds its scene before Play and waits for startWave before touching the wave.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The menu of the game scene (menuControllerScript) joined to sceneControllerScript and gameControllerScript,
// played through the scene's buttons: licence or demo, the countdown's part of loading a maze, pause and
// fast-forward, settings, quit and the tutorial.
public class MenuTests : GameTest
{
	/// <summary>Clicks a point of the immediate-mode GUI (pixels from the top left, as OnGUI places them).</summary>
	static void ClickGUI(float x, float y)
	{
		// OnGUI counts y down from the top, but the click takes a screen point counted up from the
		// bottom, so y is flipped: on a 768-pixel-high screen, y = 100 becomes 668.
		SceneBuilder.Click(new Vector3(x, Screen.height - y, 0));
	}

	[Fact]
	public void LicenceDialogRefusesAWrongKeyOpensThePurchasePageAndPlayDemoReturnsToTheMazeMenu()
	{
		// The dialog's frame, as the scene's inspector set it: 500 x 300 pixels centred on the screen.
		SceneObjects s = SceneBuilder.Start(scene => scene.menu.licenseDialog.bkgRect = new Vector4(250, 150, 500, 300));
		Assert.True(gameControllerScript.demo);
		Until(() => s.menu.licenseDialog.enabled);
		Host.Frame();
		Assert.Contains(s.menu.licenseDialog.messageText, Host.drawnText);
		Assert.Contains("Unlock!", Host.drawnText);
		Assert.False(s.mazeButtons[0].buttonActive);
		licenseValidate lv = s.menu.licenseDialog;
		// The dialog's top-left corner is the screen centre less bkgRect.x and bkgRect.y (250 and
		// 150), which centres the 500 x 300 frame. Every click below is offset from this corner.
		float gx = 0.5f * Screen.width - lv.bkgRect.x, gy = 0.5f * Screen.height - lv.bkgRect.y;

		// Click the key field, type a key of the right shape that is not a licence, press Unlock!
		ClickGUI(gx + 250, gy + lv.textFieldHeight + 10);
		Input.Type("W123-4567[Nobody]8901-2345");
		Host.Frame();
		Assert.Contains("W123-4567[Nobody]8901-2345", Host.drawnText);
		// This is the centre of the rightmost button: the frame's width (bkgRect.z, 500) less the
		// margin and half a button width, on the button row.
		ClickGUI(gx + lv.bkgRect.z - lv.buttonMargin - lv.buttonWidth * 0.5f, gy + lv.buttonHeight + 12);
		// Return is pressed as well, so neither the button nor the key may unlock. The dialog
		// stays open, demo stays on and no License key is stored.
		SceneBuilder.Press(KeyCode.Return);
		Assert.True(lv.enabled);
		Assert.True(gameControllerScript.demo);
		Assert.False(PlayerPrefs.HasKey("License"));

		// Get Now... opens the purchase page (the demo's: no registration mark)
		ClickGUI(gx + 0.5f * lv.bkgRect.z, gy + lv.buttonHeight + 12);
		// Exactly one URL is opened, and it is the demo's download address.
		Assert.Equal(new[] { gameControllerScript.downloadURL }, Host.openedURLs);

		// Play Demo closes the dialog and the maze menu takes clicks again, still in demo
		ClickGUI(gx + lv.buttonMargin + lv.buttonWidth * 0.5f, gy + lv.buttonHeight + 12);
		// The dialog closes within 0.1 s. The maze buttons take clicks again only once menuFocus
		// is released, which may take up to 2 s.
		Until(() => !lv.enabled, 0.1f);
		Until(() => s.mazeButtons[0].buttonActive && !menuControllerScript.menuFocus, 2);
		Assert.True(s.menu.mazeSelectionMenu.active);
		Assert.True(gameControllerScript.demo);
	}

	[Fact]
	public void CountdownStartsTheWaveWhenNobodyPressesStart()
	{
		// The countdown is shortened to 3 s before the scene starts, so the wave starts on its own
		// after 3 s.
		SceneObjects s = SceneBuilder.ToMazeMenu(scene => scene.mazes[MazeGenerator.normalMazeIndex].countdownTime = 3);
		SceneBuilder.Play(MazeGenerator.normalMazeIndex, menuControllerScript.originalModeIndex);
		Assert.False(s.menu.mazeSelectionMenu.active);
		Until(() => sceneControllerScript.startWave, 10);
		float start = Time.time;
		Assert.Equal("3", Countdown.cd.staticText.text);
		Assert.True(s.menu.startButton.buttonActive);

		Until(() => !sceneControllerScript.startWave, 5);
		// The 0.1 s margin either side allows for whole frame steps.
		Assert.InRange(Time.time - start, 2.9f, 3.1f);
		Assert.Equal(1, sceneControllerScript.waveNum);
		Assert.False(s.menu.startButton.buttonActive);
		// Enemies (Pathwalk) appear only after the wave has begun.
		Until(() => Object.FindObjectsOfType(typeof(Pathwalk)).Length > 0, 5);
	}

	[Fact]
	public void PauseStopsTimeAndSpeedButtonOrRightMouseRunFast()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.normalMazeIndex, menuControllerScript.originalModeIndex);
		Until(() => sceneControllerScript.startWave, 10);
		menuButtonScript pause = s.Button("PauseGame"), speed = s.Button("ToggleSpeed");

		SceneBuilder.Click(pause);
		Assert.True(sceneControllerScript.paused);
		// With timeScale 0, Host.Run still steps frames but Time.time and the countdown text stay
		// frozen, and startWave stays set.
		Assert.Equal(0, Time.timeScale);
		Assert.Equal("Resume", pause.textGraphics.text);
		float t = Time.time;
		string count = Countdown.cd.staticText.text;
		Host.Run(2);
		Assert.Equal(t, Time.time);
		Assert.Equal(count, Countdown.cd.staticText.text);
		Assert.True(sceneControllerScript.startWave);
		SceneBuilder.Click(pause);
		Assert.False(sceneControllerScript.paused);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal("Pause", pause.textGraphics.text);

		SceneBuilder.Click(speed);
		Assert.Equal(gameControllerScript.fastTimeScale, Time.timeScale);
		Assert.Equal("Normal Speed", speed.textGraphics.text);
		t = Time.time;
		Host.Run(1);
		// At fastTimeScale, one second of host time advances the game clock by 2 s (checked to two
		// decimals).
		Assert.Equal(2, Time.time - t, 2);
		SceneBuilder.Click(speed);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal("Fast Forward", speed.textGraphics.text);

		// Holding the right mouse button gives fast time only while it is held. One frame after
		// release the scale is back to 1.
		Input.SetMouseButton(1, true);
		Host.Run(0.5f);
		Assert.Equal(gameControllerScript.fastTimeScale, Time.timeScale);
		Input.SetMouseButton(1, false);
		Host.Frame();
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void SettingsChangeWhatTheyNameAndTheKeptOnesAreReadAtTheNextBoot()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		gameControllerScript gc = gameControllerScript.gc;
		float sensitivity = accelLookScript.sensitivity;
		SceneBuilder.Click(s.menu.menuButton);
		Assert.True(s.menu.optionsMenu.active);

		SceneBuilder.Click(s.Button("ChangeVolume", 1));
		SceneBuilder.Click(s.Button("ChangeMusicVolume", -1));
		SceneBuilder.Click(s.Button("ChangeSensitivity", 1));
		SceneBuilder.Click(s.menu.currencyButton);
		Host.Run(0.5f);
		// One step up gives a volume of 0.6 and one step down gives 0.4. The listener gets
		// VolumeLevel(0.6), not 0.6 itself, and the labels read 60% and 40%.
		Assert.Equal(0.6f, gameControllerScript.audioVolume, 4);
		Assert.Equal(gameControllerScript.VolumeLevel(0.6f), AudioListener.volume, 4);
		Assert.Equal(0.4f, gameControllerScript.musicVolume, 4);
		Assert.Equal(sensitivity + s.menu.sensitivityStep, accelLookScript.sensitivity, 4);
		Assert.Equal("60%", s.menu.volumeText.text);
		Assert.Equal("40%", s.menu.musicText.text);
		// The currency button switches the symbol, and the credit text is rebuilt from it and
		// displayCredit.
		Assert.Equal("˘", currencyScript.currSymbol);
		Assert.Equal("˘" + sceneControllerScript.displayCredit, currencyScript.cs.currencyText.text);

		// Music: the boot (L held) came in muted; the button plays the menu's track, then mutes again
		Assert.True(menuControllerScript.muteMusic);
		// The first click unmutes and plays the intro track within 1.2 s. The second mutes it
		// again within 1.5 s.
		SceneBuilder.Click(s.menu.musicButtons[0]);
		Host.Run(1.2f);
		Assert.Equal(gameControllerScript.introTrack, gameControllerScript.currentMusicTrack);
		Assert.Same(gc.musicTracks[gameControllerScript.introTrack], gc.musicSource.clip);
		Assert.True(gc.musicSource.isPlaying);
		SceneBuilder.Click(s.menu.musicButtons[0]);
		Host.Run(1.5f);
		Assert.True(menuControllerScript.muteMusic);
		Assert.False(gc.musicSource.isPlaying);

		// Resolution: one size up (the window keeps its aspect), then full screen at that size
		Assert.Equal(768, Screen.height);
		SceneBuilder.Click(s.Button("ChangeResolution", 1));
		Host.Run(0.2f);
		// One size up moves the window from 768 to 800 high, at a width of 640.
		Assert.Equal(800, Screen.height);
		Assert.Equal(640, Screen.width);
		Assert.False(Screen.fullScreen);
		Assert.Equal("640 x 800", s.menu.resolutionButton.textGraphics.text);
		SceneBuilder.Click(s.menu.fullScreenButton);
		Host.Run(0.2f);
		Assert.True(Screen.fullScreen);
		// Full screen keeps the height of 800 and widens the screen to 1280.
		Assert.Equal(1280, Screen.width);
		Assert.Equal("1280 x 800", s.menu.resolutionButton.textGraphics.text);

		// A new run reads the kept ones where the game reads them
		float volume = gameControllerScript.audioVolume, music = gameControllerScript.musicVolume, sens = accelLookScript.sensitivity;
		Host.Reset();
		// After Reset the statics are zeroed and the symbol nulled, so the values checked below
		// can only come from what the next boot reads back.
		gameControllerScript.audioVolume = gameControllerScript.musicVolume = accelLookScript.sensitivity = 0;
		currencyScript.currSymbol = null;
		SceneBuilder.ToMazeMenu();
		Assert.Equal(volume, gameControllerScript.audioVolume);
		Assert.Equal(music, gameControllerScript.musicVolume);
		Assert.Equal(sens, accelLookScript.sensitivity);
		Assert.Equal("˘", currencyScript.currSymbol);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void QuitInTheDemoShowsTheSplashWhereAKeyOpensThePurchasePageElseTheGameQuits(bool pressKey)
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		// The level builder is replaced so that level 2 rebuilds the game scene and level 3 gets
		// the splash controller.
		Host.levelBuilder = level =>
		{
			if (level == 2) SceneBuilder.GameScene();
			else if (level == 3) new GameObject("splashSceneController").AddComponent<splashSceneController>();
		};
		SceneBuilder.Click(s.menu.menuButton);
		SceneBuilder.Click(s.Button("QuitGame"));
		// In demo the quit is held back: the click loads the splash scene (3) instead of quitting.
		Assert.False(Host.quit);
		Until(() => Host.loadedLevels.Last() == 3, 2);
		// loadScene false marks this as the quit splash, which never loads the game.
		Assert.False(splashSceneController.loadScene);
		Host.Run(1);
		Assert.False(Host.quit);
		if (pressKey)
		{
			SceneBuilder.Press(KeyCode.Space);
			// A key on the quit splash opens the download page once.
			Assert.Equal(new[] { gameControllerScript.downloadURL }, Host.openedURLs);
			// The splash then stays until the window is closed, which the game no longer cancels
			Host.Run(splashSceneController.delay + 1);
			Assert.False(Host.quit);
			Application.Quit();
			Host.Frame();
			Assert.True(Host.quit);
		}
		else
		{
			// With no key pressed, the game quits within delay + 1 seconds and opens no URL.
			Until(() => Host.quit, splashSceneController.delay + 1);
			Assert.Empty(Host.openedURLs);
		}
	}

	[Fact]
	public void FirstLaunchOpensTheTutorialDialogThenTheTutorialMazeWithItsPagesAndTheFirstPersonPage()
	{
		SceneObjects s = SceneBuilder.Start(scene => scene.mazes[MazeGenerator.tutorialMazeIndex].initialCredit = 1000, true);
		Assert.True(gameControllerScript.firstLaunch);
		Until(() => s.menu.tutorialDialog.active);
		// While the tutorial dialog is up, the licence dialog stays closed.
		Assert.False(s.menu.licenseDialog.enabled);
		SceneBuilder.Click(s.Button("CloseDialog Tutorial"));
		Until(() => sceneControllerScript.playing && s.menu.tutorialWindow.active, 5);
		Assert.Equal(MazeGenerator.tutorialMazeIndex, sceneControllerScript.currentMazeIndex);
		Assert.False(sceneControllerScript.notTutorial);
		Assert.False(s.menu.licenseDialog.enabled);
		// Only one of the three pages is shown at a time. Two clicks on Next reach the last page,
		// where Next is disabled; Previous steps back one page.
		Assert.Equal(new[] { true, false, false }, s.menu.tutorialPages.Select(p => p.active));
		SceneBuilder.Click(s.menu.nextPageButton);
		SceneBuilder.Click(s.menu.nextPageButton);
		Assert.Equal(new[] { false, false, true }, s.menu.tutorialPages.Select(p => p.active));
		Assert.False(s.menu.nextPageButton.buttonActive);
		SceneBuilder.Click(s.menu.prevPageButton);
		Assert.Equal(new[] { false, true, false }, s.menu.tutorialPages.Select(p => p.active));

		// A turret on the board; Jump over it enters first person, where the first-person page shows
		Until(() => sceneControllerScript.startWave && sceneControllerScript.displayCredit == 1000, 10);
		int cell = 20;
		SceneBuilder.ClickCell(cell);
		SceneBuilder.Click(s.sc.buyButtons[0]);
		Host.Run(0.5f);
		// The bought turret marks its cell as occupied.
		Assert.True(sceneControllerScript.gridOccupied[cell]);
		// The mouse is put over the turret's cell before Space, so the jump targets that turret.
		Input.SetMousePosition(SceneBuilder.CellScreenPoint(cell));
		Host.Run(0.2f);
		SceneBuilder.Press(KeyCode.Space);
		Until(() => s.menu.fpsTutorial.active, 2);
		Assert.False(s.menu.tutorialWindow.active);
		// Space again leaves first person: the first-person page hides and the tutorial window
		// returns.
		SceneBuilder.Press(KeyCode.Space);
		Until(() => s.menu.tutorialWindow.active, 2);
		Assert.False(s.menu.fpsTutorial.active);
	}
}
