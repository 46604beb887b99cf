using UnityEngine;
using System.Collections;

/// <summary>
/// Controller of the menus of the game scene (2): the maze selection menu, the buttons of the game
/// HUD, the options, the editor window, the tutorial pages, the maze browser and the dialogs. The
/// scene's menuButtonScript buttons send their action here by name with their int argument, so
/// every button action takes an int, used or not.
/// </summary>
[System.Serializable]
public class menuControllerScript : MonoBehaviour {
	// Play modes handed to sceneControllerScript.LoadMaze
	public static int originalModeIndex = 0;
	public static int unlimitedModeIndex = 1;
	public static int editorModeIndex = 2;
	// Shared state read by the scene controller and the buttons
	public static menuControllerScript mc;
	public static bool mouseOverMenu;
	public static bool menuFocus;
	public static bool muteMusic;
	public static bool editorWindowCollapsed;
	public static Material outlineMaterial;

	// Menu sounds
	public AudioSource buttonSource;
	public AudioClip mouseEnterClip;
	public AudioClip mouseUpClip;
	public AudioClip mouseUpInactiveClip;
	// Outline material of the health bar text
	public Material healthOutlineMaterial;
	// Maze selection menu: the maze, mode and play buttons, the browser button
	public GameObject mazeSelectionMenu;
	public menuButtonScript[] mazeMenuButtons;
	// Game HUD
	public menuButtonScript startButton;
	public menuButtonScript pauseButton;
	public menuButtonScript speedButton;
	public GameObject healthDisplay;
	public menuButtonScript menuButton;
	public menuButtonScript viewButton;
	public menuButtonScript[] musicButtons;
	public menuButtonScript currencyButton;
	// Options menu, opened by the menu button
	public GameObject optionsMenu;
	public GUIText volumeText;
	public GUIText musicText;
	public GUIText sensitivityText;
	public menuButtonScript resolutionButton;
	public menuButtonScript fullScreenButton;
	public float volumeStep = 0.1f;
	public float sensitivityStep = 0.5f;
	public float minSensitivity = 0.5f;
	public float maxSensitivity = 10.0f;
	// Level Editor window, full and collapsed
	public GameObject editorWindow;
	public GameObject editorWindowMin;
	// Tutorial pages and the first person tutorial
	public GameObject tutorialWindow;
	public GameObject[] tutorialPages;
	public menuButtonScript prevPageButton;
	public menuButtonScript nextPageButton;
	public GameObject fpsTutorial;
	// Online maze browser
	public GameObject mazeBrowserWindow;
	// Dialogs and screens
	public GameObject gameOverScreen;
	public GameObject gameCompleteScreen;
	public GameObject gameDemoCompleteScreen;
	public GameObject mazeErrorScreen;
	public GameObject tutorialDialog;
	public GameObject versionDialog;
	public GUIText versionText;
	public licenseValidate licenseDialog;
	public hiscoreDialog hiscoreDialogScript;

	// True while a dialog is open; CancelDialog clears it
	private bool dialogOpen;
	// Mode chosen by the last play button
	private int selectedMode;
	// Range of maze tracks the music button steps through
	private int firstTrack;
	private int lastTrack;
	// Track that played before the boss wave
	private int rememberedTrack;
	private int tutorialPage;

	public void Awake(){
		mc = this;
		outlineMaterial = healthOutlineMaterial;
		mouseOverMenu = false;
		menuFocus = false;
		editorWindowCollapsed = false;
		// The game is entered muted when the boot muted the music (L held at launch)
		muteMusic = gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack);
		dialogOpen = false;
		selectedMode = originalModeIndex;
		firstTrack = MazeGenerator.normalMazeIndex;
		lastTrack = MazeGenerator.normalMazeIndex;
		rememberedTrack = gameControllerScript.muteTrack;
		tutorialPage = 0;
		// Everything starts hidden; the scene controller shows what the menu needs
		mazeSelectionMenu.SetActiveRecursively(false);
		optionsMenu.SetActiveRecursively(false);
		editorWindow.SetActiveRecursively(false);
		editorWindowMin.SetActiveRecursively(false);
		tutorialWindow.SetActiveRecursively(false);
		fpsTutorial.SetActiveRecursively(false);
		mazeBrowserWindow.SetActiveRecursively(false);
		gameOverScreen.SetActiveRecursively(false);
		gameCompleteScreen.SetActiveRecursively(false);
		gameDemoCompleteScreen.SetActiveRecursively(false);
		mazeErrorScreen.SetActiveRecursively(false);
		tutorialDialog.SetActiveRecursively(false);
		versionDialog.SetActiveRecursively(false);
		licenseDialog.enabled = false;
		hiscoreDialogScript.enabled = false;
	}

	public void Start(){
		UpdatePauseButton(sceneControllerScript.paused);
		UpdateSpeedButtonText(gameControllerScript.mouseDoubleTime);
		DisplaySettings();
		DisplayNewResolution();
	}

	// Show and enable functions
	public void ShowMazeSelectionMenu(bool state){
		mazeSelectionMenu.SetActiveRecursively(state);
	}

	public void EnableMazeMenu(bool state){
		foreach(menuButtonScript button in mazeMenuButtons) button.ButtonActive(state);
	}

	public void ShowEditorWindow(bool state){
		editorWindow.SetActiveRecursively(state && !editorWindowCollapsed);
		editorWindowMin.SetActiveRecursively(state && editorWindowCollapsed);
	}

	public void ShowTutorial(bool state){
		tutorialWindow.SetActiveRecursively(state);
		if(state) ShowTutorialPage();
	}

	public void ShowFPSTutorial(bool state){
		fpsTutorial.SetActiveRecursively(state);
	}

	public void ResetTutorialPage(){
		tutorialPage = 0;
		if(tutorialWindow.active) ShowTutorialPage();
	}

	// Only the current page of the tutorial is shown
	public void ShowTutorialPage(){
		for(int i = 0; i < tutorialPages.Length; ++i) tutorialPages[i].SetActiveRecursively(i == tutorialPage);
		prevPageButton.ButtonActive(tutorialPage > 0);
		nextPageButton.ButtonActive(tutorialPage < tutorialPages.Length - 1);
	}

	// The start button and the countdown go together: the countdown runs while the button can be
	// pressed, and stops with it (on pause, or once the wave has started). The tutorial has no
	// countdown.
	public void EnableStartButton(bool state){
		startButton.ButtonActive(state);
		if(!Countdown.cd) return;
		if(!state) Countdown.cd.StopCountDown();
		else if(sceneControllerScript.notTutorial) Countdown.cd.StartCoroutine(Countdown.cd.CountDown());
	}

	public void EnableMusicButtons(bool state){
		foreach(menuButtonScript button in musicButtons) button.ButtonActive(state);
	}

	public void EnableCurrencyButton(bool state){
		currencyButton.ButtonActive(state);
	}

	public void EnableHealthAndPause(bool state){
		healthDisplay.SetActiveRecursively(state);
		pauseButton.ButtonActive(state);
	}

	public void EnableMenuButton(bool state){
		menuButton.ButtonActive(state);
		if(!state) ShowOptionsMenu(false);
	}

	public void EnableViewButton(bool state){
		viewButton.ButtonActive(state);
	}

	public void ShowOptionsMenu(bool state){
		optionsMenu.SetActiveRecursively(state);
		if(state){
			DisplaySettings();
			DisplayNewResolution();
		}
	}

	// Button texts
	public void UpdatePauseButton(bool paused){
		if(paused) pauseButton.SetText("Resume");
		else pauseButton.SetText("Pause");
	}

	public void UpdateSpeedButtonText(bool fast){
		if(fast) speedButton.SetText("Normal Speed");
		else speedButton.SetText("Fast Forward");
	}

	// Shows the resolution and screen mode that the resolution buttons lead to
	public void DisplayNewResolution(){
		resolutionButton.SetText(ScreenMethods.GetHorizontalResolution() + " x " + ScreenMethods.nextPixelRes.height);
		if(ScreenMethods.nextFullScreen) fullScreenButton.SetText("Full Screen");
		else fullScreenButton.SetText("Window");
	}

	public void DisplaySettings(){
		volumeText.text = Mathf.RoundToInt(100.0f * gameControllerScript.audioVolume) + "%";
		musicText.text = Mathf.RoundToInt(100.0f * gameControllerScript.musicVolume) + "%";
		sensitivityText.text = accelLookScript.sensitivity.ToString("0.0");
	}

	// Sounds
	public void MouseEnterSound(){
		buttonSource.PlayOneShot(mouseEnterClip);
	}

	public void MouseUpSound(bool active){
		if(active) buttonSource.PlayOneShot(mouseUpClip);
		else buttonSource.PlayOneShot(mouseUpInactiveClip);
	}

	// Music
	public void SelectTrack(int track){
		gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.SelectTrack(track));
	}

	public void ProgramMusicButton(int first, int last){
		firstTrack = first;
		lastTrack = last;
	}

	// A second boss wave in a row keeps the track of before the first one
	public void RememberCurrentTrack(){
		if(!gameControllerScript.IsTrackPlaying(gameControllerScript.bossTrack)) rememberedTrack = gameControllerScript.currentMusicTrack;
	}

	public void SelectTrackFromMemory(){
		SelectTrack(rememberedTrack);
	}

	// The track the scene plays for where the player is, as MazeInitialize and LoadMaze choose it
	public int PlaceTrack(){
		if(!sceneControllerScript.playing) return gameControllerScript.introTrack;
		if(gameControllerScript.demo) return gameControllerScript.muteTrack;
		if(sceneControllerScript.mazeEditor) return gameControllerScript.editorTrack;
		return sceneControllerScript.currentMazeIndex;
	}

	// Music button: the track of the place, then the programmed tracks (in a game), then mute
	public void MusicButton(int argument){
		int placeTrack = PlaceTrack();
		int nextTrack = gameControllerScript.muteTrack;
		if(muteMusic) nextTrack = placeTrack;
		else if(sceneControllerScript.playing){
			int current = gameControllerScript.currentMusicTrack;
			int track;
			if(current == placeTrack || current < firstTrack) track = firstTrack;
			else track = current + 1;
			if(track == placeTrack) ++track;
			if(track <= lastTrack) nextTrack = track;
		}
		muteMusic = (nextTrack == gameControllerScript.muteTrack);
		SelectTrack(nextTrack);
	}

	// Play
	public void StartWave(){
		sceneControllerScript.startWave = false;
	}

	public void StartButton(int argument){
		StartWave();
	}

	public void SelectMaze(int mazeIndex){
		sceneControllerScript.sc.MazeSelect(mazeIndex);
	}

	// Play buttons: the argument is the play mode; the editor always edits the user maze
	public void PlayMaze(int mode){
		selectedMode = mode;
		if(mode == editorModeIndex) sceneControllerScript.sc.MazeSelect(MazeGenerator.userMazeIndex);
		LoadMaze();
	}

	public void LoadMaze(){
		// The menu stays locked until LoadMaze has the game ready
		menuFocus = true;
		EnableMazeMenu(false);
		ShowOptionsMenu(false);
		ShowMazeSelectionMenu(false);
		sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.LoadMaze(selectedMode));
	}

	public void InitializeMazeError(){
		StartCoroutine(MazeErrorScreen());
	}

	public IEnumerator MazeErrorScreen(){
		yield return StartCoroutine(ShowDialog(mazeErrorScreen));
		menuFocus = false;
		sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.EndGame());
	}

	public void PauseGame(int argument){
		sceneControllerScript.sc.UserPause();
	}

	public void ToggleSpeed(int argument){
		gameControllerScript.mouseDoubleTime = !gameControllerScript.mouseDoubleTime;
		gameControllerScript.AdjustTimeScale(gameControllerScript.timeScaleFactor);
		UpdateSpeedButtonText(gameControllerScript.mouseDoubleTime);
	}

	// Leaves the game for the maze selection menu
	public void EndGame(int argument){
		ShowOptionsMenu(false);
		if(sceneControllerScript.playing) sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.EndGame());
	}

	public void ResetView(int argument){
		sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.ResetPivot(true));
	}

	// The health display steps the enemies' health bars through hidden, bar, and bar with hit points
	public void HealthButton(int argument){
		Healthbar.showing = (Healthbar.showing + 1) % 3;
		foreach(Healthbar bar in FindObjectsOfType(typeof(Healthbar))) bar.ToggleHealth(Healthbar.showing);
	}

	public void OptionsMenu(int argument){
		ShowOptionsMenu(!optionsMenu.active);
	}

	public void TutorialPage(int direction){
		tutorialPage = Mathf.Clamp(tutorialPage + direction, 0, tutorialPages.Length - 1);
		ShowTutorialPage();
	}

	// Level Editor
	public void ToggleEditorWindow(int argument){
		editorWindowCollapsed = !editorWindowCollapsed;
		ShowEditorWindow(true);
	}

	public void SaveMaze(int argument){
		MazeGenerator.SaveEditorMaze();
	}

	// 0 clears the maze to buildable ground, 1 to empty ground
	public void ResetMaze(int argument){
		if(argument == 1) MazeGenerator.EditorResetMaze(MazeGenerator.mazeEmpty);
		else MazeGenerator.EditorResetMaze(MazeGenerator.mazeMelee);
	}

	public void RepairMaze(int argument){
		MazeGenerator.RepairMazeEnds();
	}

	// The argument is the colour index; the first code letter is the path colour
	public void PathColor(int colorIndex){
		MazeGenerator.EditorApplyColor(MazeGenerator.ColorCodeIntToStr(colorIndex) + MazeGenerator.editorMazeColor[1]);
		MazeGenerator.mg.DisablePathColorButton();
	}

	// The second code letter is the build colour
	public void BuildColor(int colorIndex){
		MazeGenerator.EditorApplyColor(MazeGenerator.editorMazeColor[0] + MazeGenerator.ColorCodeIntToStr(colorIndex));
		MazeGenerator.mg.DisableBuildColorButton();
	}

	// Maze browser
	public void OpenMazeBrowser(int argument){
		ShowOptionsMenu(false);
		ShowMazeSelectionMenu(false);
		mazeBrowserWindow.SetActiveRecursively(true);
	}

	public void CloseMazeBrowser(int argument){
		mazeBrowserWindow.SetActiveRecursively(false);
		ShowMazeSelectionMenu(true);
	}

	public void SortMazeBrowser(int orderParameter){
		mazeBrowser.mb.ReloadBrowser(orderParameter);
	}

	public void MazeBrowserPage(int direction){
		mazeBrowser.mb.IncrementBrowserPage(direction);
	}

	// Loads the listed maze as the user maze and selects it, ready to be played
	public void LoadBrowserMaze(int n){
		sceneControllerScript.sc.LoadMazeInfo(mazeBrowser.mazeMapList[n], mazeBrowser.mazeNameList[n], mazeBrowser.mazeColorList[n]);
		sceneControllerScript.sc.MazeSelect(MazeGenerator.userMazeIndex);
		CloseMazeBrowser(n);
	}

	// Settings, kept in the prefs the boot reads. Each button moves its setting by whole steps:
	// value plus direction steps, rounded to a whole number of steps.
	static float StepSetting(float value, int direction, float step){
		return Mathf.Round((value + direction * step) / step) * step;
	}

	// AdjustVolume and AdjustMusicVolume clamp the level to 0..1.
	public void ChangeVolume(int direction){
		gameControllerScript.gc.AdjustVolume(StepSetting(gameControllerScript.audioVolume, direction, volumeStep), sceneControllerScript.sc.mainAudioListener);
		PlayerPrefs.SetFloat("volume", gameControllerScript.audioVolume);
		DisplaySettings();
	}

	public void ChangeMusicVolume(int direction){
		gameControllerScript.gc.AdjustMusicVolume(StepSetting(gameControllerScript.musicVolume, direction, volumeStep), gameControllerScript.musicFadeFactor);
		PlayerPrefs.SetFloat("music", gameControllerScript.musicVolume);
		DisplaySettings();
	}

	public void ChangeSensitivity(int direction){
		accelLookScript.sensitivity = Mathf.Clamp(StepSetting(accelLookScript.sensitivity, direction, sensitivityStep), minSensitivity, maxSensitivity);
		PlayerPrefs.SetFloat("sensitivity", accelLookScript.sensitivity);
		DisplaySettings();
	}

	public void NextCurrency(int argument){
		currencyScript.cs.NextCurrencySymbol();
	}

	public void ChangeResolution(int direction){
		ScreenMethods.IncrementResolution(direction);
		ApplyResolution();
	}

	public void ToggleFullScreen(int argument){
		ScreenMethods.ToggleFullScreen();
		ApplyResolution();
	}

	// The window correction applies the new mode, then calls DisplayNewResolution again
	public void ApplyResolution(){
		DisplayNewResolution();
		gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.WindowedCorrectionRoutine());
	}

	public void GetNow(int argument){
		gameControllerScript.gc.OpenPurchaseURL();
	}

	public void QuitGame(int argument){
		gameControllerScript.gc.QuitGame();
	}

	public void OpenURLInBrowser(string url){
		Application.OpenURL(url);
	}

	// Dialogs and screens: each runs until it is closed by CancelDialog
	public void CancelDialog(){
		dialogOpen = false;
	}

	// Action of the close buttons of the scene's dialogs
	public void CloseDialog(int argument){
		CancelDialog();
	}

	// Shows the dialog, waits until CancelDialog closes it, then hides it
	IEnumerator WhileDialogOpen(System.Action<bool> show){
		dialogOpen = true;
		show(true);
		while(dialogOpen) yield return null;
		show(false);
	}

	public IEnumerator ShowDialog(GameObject dialog){
		// The game hides the cursor on its way out of a maze; its buttons only take the mouse while it shows.
		Screen.showCursor = true;
		return WhileDialogOpen(dialog.SetActiveRecursively);
	}

	public IEnumerator GameOverScreen(){
		return ShowDialog(gameOverScreen);
	}

	public IEnumerator GameCompleteScreen(){
		return ShowDialog(gameCompleteScreen);
	}

	public IEnumerator GameDemoCompleteScreen(){
		return ShowDialog(gameDemoCompleteScreen);
	}

	public IEnumerator TutorialDialog(){
		return ShowDialog(tutorialDialog);
	}

	public IEnumerator EnableVersionDialog(){
		versionText.text = gameControllerScript.versionMessage;
		return ShowDialog(versionDialog);
	}

	public void DownloadVersion(int argument){
		OpenURLInBrowser(gameControllerScript.downloadURL);
		CancelDialog();
	}

	public void RemindLater(int argument){
		gameControllerScript.remindLater = true;
		CancelDialog();
	}

	public IEnumerator HiscoreDialog(){
		return WhileDialogOpen(state => hiscoreDialogScript.enabled = state);
	}

	public IEnumerator EnableLicenseInput(){
		return WhileDialogOpen(state => licenseDialog.enabled = state);
	}

	// Called by licenseValidate with a key it has checked. The key goes through licenseValidate's
	// check once more here, so no path stores a key that it refuses.
	public void EnteredValidLicense(string key){
		if(!licenseValidate.ValidateLicense(key)) return;
		PlayerPrefs.SetString("License", key);
		gameControllerScript.demo = false;
		CancelDialog();
	}

	public void EnterDemoMode(){
		CancelDialog();
	}
}
