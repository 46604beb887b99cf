using UnityEngine;
using System.Collections;
using UnityScript.Lang;

[System.Serializable]
public class sceneControllerScript : MonoBehaviour {
	// (bools) Scripting Tool, displays vertex ids and mesh information for mazes created with the Mesh2ColliderArrayMaker
	public bool displayInfo = true;
	// (GameObject[]) Array of mazes loaded from the game engine
	public GameObject[] mazes;
	// (GameObject[]) Array of maze graphics loaded from the game engine
	public GameObject[] mazeGraphics;
	// (mazeInfoScript) The Random Maze from the Artifacts section of the game
	public mazeInfoScript genericMaze;
	// (int) How many lives the player begins with
	public int initialLives = 20;
	// Static variables
	public static int numTowers = 19; // (int) Number of buildable towers in the game
	public static float creditSplitRatio = 0.9f;
	// (floats) Timing variables
	public static float transitionTime = 0.7f;
	public static float pauseHUDFadeRate = 2.0f;
	public            float liteFadeTime = 0.2f;
	public            float glowRate = 1.0f;
	public            float slowTimeScale = 0.5f;
	public            float creditIncrementDelay = 0.25f;
	public static float towerTransparency = 0.2f;
	public static float towerFadeRate = 1.25f;
	public static float menuDelay = 0.3f;
	public static float buttonShowTime = 0.25f;
	public static float buttonHideTime = 0.18f;
	// Articles
	public Transform minInButton; // (Transform) Original size at the start of show animation
	public Transform maxButton;   // (Transform) Full size at the middle of show animation
	public Transform minOutButton;// (Transform) Original size at the end of hide animation
	public Collider ground;
	public LayerMask castMask;
	public Transform gmLiteTransform;
	public Renderer groundMarkRenderer;
	public Renderer groundMarkLiteRenderer;
	public ParticleEmitter groundMarkParticles;
	public Transform buttonParent;
	// (GameObject) This needs to be active for the buttons to be active, and vice-versa
	public GameObject buttonParentObject;
	// Normal "Buy" button information
	public GameObject buyButtonObject;
	public GUITexture buyButtonGraphics;
	// Everything that goes into these arrays gets turned on, when buyButtonObject is enabled
	public buttonScript[] buyButtons;
	// Everything that goes into this GO gets turned on, when enableable = true for any button
	public GameObject buyButtonRelays;
	// Normal "Sell" button information
	public GameObject sellButtonObject;
	public GUITexture sellButtonGraphics;
	// Everything that goes into these arrays gets turned on, when sellButtonObject is enabled
	public buttonScript[] sellButtons;
	// Everything that goes into this GO gets turned on, when enableable = true for any button
	public GameObject sellButtonRelays;
	public float sellButtonsOffset = 0.25f;
	// Level Editor "Edit" button information
	public GameObject editButtonObject;
	public GUITexture editButtonGraphics;
	// Everything that goes into these arrays gets turned on, when editButtonObject is enabled
	public buttonScript[] editButtons;
	// Everything that goes into this GO gets turned on, when enableable = true for any button
	public GameObject editButtonRelays;
	// Editor grid in the Level Editor
	public Renderer editorGrid;
	public GUIText waveInd;
	public GUIText livesIndicator;
	public Transform originalCamMarker;
	// (GameObject) frame that holds the displayBox
	public Transform displayBoxFrame;
	public GameObject editorDisplayBox;    // (GameObject) displayed in the Level Editor
	public GameObject buildDisplayBox;     // (GameObject) displayed in build (start) mode
	public GameObject editDisplayBox;      // (GameObject) displayed in build (start) mode
	public GameObject[] creditsDisplayBoxes;// (GameObject[]) rotates through credits
	public float creditsBoxDelay = 5.0f;   // (float) seconds between each credit display
	public GameObject hiscoreBox;          // (GameObject) high score displayed after Unlimited mode game ends
	public GameObject invalidMazeBox;      // (GameObject) alerts player that their level is not valid
	// (static int) Incremented every time a maze is loaded
	public static int currentRound;
	// (int) tracks the currently selected maze
	public static int currentMazeIndex;
	public static bool mazeEditor;
	public static bool showGrid;
	// (static float) Current maximum attainable opacity
	public static float maxHUDOpacity;
	private float buttonTimer;
	private float liteTimer;
	private float originalMarkerAlpha;
	private float originalMarkLiteAlpha;
	private int indexC = -1;// int value of the grid square immediately below the cursor position
	public static int indexG = -1;// int value of the grid square immediately below the grids position
	// Tools for real time lighting
	public Light cursorLight, cameraLight;
	public float cameraLightFade = 60.0f; // Number of towers over which the camera light fades
	private float origCamLightIntensity;
	private float originalCursorIntensity;
	private float cursorTimer;
	// Book keeping
	// Keep track of the index of the array, so the enemies are known to the script
	private int lastIndex = -1;
	// The updated display box and the currently displayed box
	private GameObject defaultDisplayBox;
	public static GameObject buttonDisplayBox;
	private GameObject currentDisplayBox;
	// Index of the box currently requested for display
	public static int displayBoxIndex;
	// Used by CreditsBoxRoutine()
	private int boxRoutineIndex = 0;
	// Current maze object in the scene
	private GameObject currentMaze;
	// Makes up the mazeGraphics array
	private mazeGraphicsScript currentMazeGraphics;
	private mazeGraphicsScript[] instantiatedMazes;
	// Grid Booleans
	public static bool gridSelected;
	public static bool[] gridOccupied;
	public static bool[] gridAvailable;
	public static bool gridCanBuild;
	public static Array gridTower;
	// Various coordinator variables
	public  static int lives;
	public  static int credit;
	public  static int displayCredit;
	public  static int selectedButton;
	public  static bool startWave;
	public  static int waveNum;
	public  static bool paused;
	public  static bool notTutorial;
	public  static bool allowKeyboard = true;
	// Glow animation parameters shared with other scripts
	public  static float rotationParameter;
	public  static float colorLerpParameter;
	// Camera rotation and camera light information
	private Transform camHolderTransform;
	public Transform cameraPivotX;
	public Transform cameraPivotY;
	public  static bool cameraIsRotated;
	private bool rotatingCamera;
	private float rotationX;
	private float rotationY;
	private float pivotYAngle;
	private Transform ghostPivot;
	private float numTowersOnScreen;
	// The angle constraints for camera rotation
	public float minimumX = -360.0f;
	public float maximumX = 360.0f;
	public float minimumY = 10.0f;
	public float maximumY = 90.0f;
	public float relXSensitivity = 1.0f;
	public float relYSensitivity = 1.0f;
	public menuControllerScript menuController;
	// Button animations
	private bool animateButtonsIn;
	private bool animateButtonsOut;
	private buttonTrackingScript buttonTracking;
	// The number of seconds given for a double click ... double clicks cannot be used to rotate the camera
	public float doubleClickTime = 0.1f;
	// How fast and accurately the previous camera position follows the cameraPivotY rotation
	public float inverseSpeed = 0.01f;
	// Important variables for First Person View operation ... (bool)gameOver and (bool)gameComplete
	public static bool fpsView;
	public static int fpsViewIndex;
	public static bool fpsTransitionComplete;
	private float currentMaxAimerOpacity;
	public static float fpsTimer;
	private float mazeLengthDifficultyFactor;
	// HUD components for First Person View
	private Animation currentHUDAnimation;
	public GameObject[] fpsHUDObjects;
	public float[] fpsHUDMaxOpacities;
	public Material fpsHUDMaterial;
	public float powerHUD = 4.0f;
	public float minHUDOpacity = 0.5f;
	private float fpsHUDOpacity;
	private int fadeHUDOnPauseIndex;
	private int updateHUDIndex;
	// Temporary storage of AudioSources that were playing before Pause
	private Array playingAudioList;
	// Blending light using numTowersOnScreen
	public float lightAdjustRate = 1;
	public float lightFadeTime = 1.0f;
	public float lightHeight = 1.0f;
	private float lightAdjustTime;
	private bool adjustingLight;
	// Number of waves played in the demo
	public int demoWaveNum = 3;
	// Screen areas covered by GUI elements
	public cameraScreenAspect topGUI;
	public cameraScreenAspect bottomGUI;
	public cameraScreenAspect tutorialGUI;
	public cameraScreenAspect editorMinGUI;
	public cameraScreenAspect editorMaxGUI;
	// Display box adjustment
	private int adjustDisplayBoxIndex;
	// Coroutine for adjusting credits and credits indicator
	private int adjustCreditIndex;
	// Furious rotations ... coroutines for axis acceleration
	private int accelHorizIndex;
	private float xAxis;
	private int accelVertIndex;
	private float yAxis;
	private bool keyboardXRotation;
	private bool keyboardYRotation;
	// Boss Wave info
	private bool bossWave;
	// Range indicators, one per attack type
	public ghostScript[] rangeIndicators;
	private ghostScript[] currentRangeIndicators;
	private int numRangeIndicators = -1;
	// Assure camera rotates only if there were some towers that could be built on
	private bool canMouseRotate;
	// Set the exitObjectColor to match the material used for the object located on the HUD
	private Renderer exitObjectRenderer;
	private Color exitObjectColor;
	public static bool reachedEndOfMaze;
	private bool useAngleIndicator;
	private bool gameComplete;
	private bool gameOver;
	// Move speed of the most recently spawned group
	private float lastMoveSpeed;
	// Keep track of total credits earned, so that we can scale the mazes persistent "difficulty" factor
	private int totalCreditEarned;
	private int workingEarnedCredit;
	// Material information used for the Ground Mark
	private Material markerMaterial;
	private Material markerLiteMaterial;
	private Color groundMarkColor;
	private Color groundMarkLiteColor;
	// FadeInLiteMark coroutine indexing variable
	private int fadeInLiteMarkIndex = 0;
	private bool fadeLiteMarkState = false;
	// Empty game object that helps provide a transform for the MazeGenerator class
	public static Transform groundMarkTransform;
	public static Transform groundMarkHelperTransform;
	// Empty game object that keeps track of the mouse location at some y offset
	private Transform groundPosTransform;
	// Controls the cursorLight coroutine
	private int fadeCursorLightIndex = 0;
	private bool fadeCursorLightState = false;
	private Transform clTransform;
	// Camera rotation coroutine index
	private int rotateCameraIndex = 0;
	// Game mode of the loaded maze (-1 when none)
	private int playMode = -1;

	// Spawn spread and audio sources
	public static float pathWidth = 0.75f;
	public AudioListener mainAudioListener;
	public AudioSource thisAudio;
	public AudioSource creditAudio;
	public AudioClip navigateSound;
	public AudioClip waveStartSound;
	public AudioClip lifeLostSound;
	public AudioClip gameOverSound;
	public AudioClip gameCompleteSound;
	private float thisMaxVolume;
	private float thisVolVelocity;
	public  static int minCreditForSound = 43;

	// GameObjects
	public GameObject bastoidCollider;
	public GameObject healthObject;
	public GameObject creditIndObject;
	public GameObject alarmObject;
	public GameObject spawnInObject;
	public GameObject spawnOutObject;

	// Static references
	public static mazeInfoScript mazeInfo;
	public static Camera mainCamera;
	public static Transform mainCameraTransform;
	public static sceneControllerScript sc;
	public static bool playing;

	// Use this for initialization
	public void Awake(){
		sc = this;
		Damage.BuildArray();

		// Get the ground mark transform reference and instantiate/assign the material
		groundMarkTransform = groundMarkRenderer.transform.parent;
		// The material is copied so fading its alpha does not change the shared asset.
		markerMaterial = (Material)Instantiate(groundMarkRenderer.sharedMaterial);
		groundMarkRenderer.material = markerMaterial;
		// Tint color is always white, only the alpha information in the material is manipulated for the fade coroutines
		groundMarkColor = markerMaterial.GetColor ("_TintColor");
		originalMarkerAlpha = groundMarkColor.a;
		groundMarkRenderer.enabled = false;
		groundMarkParticles.emit = false;
		// The GroundMarkLite is the bottom right corner color
		// Get the original color and fade componentes initialized
		markerLiteMaterial = (Material)Instantiate(groundMarkLiteRenderer.sharedMaterial);
		groundMarkLiteRenderer.material = markerLiteMaterial;
		groundMarkLiteColor = markerLiteMaterial.GetColor ("_TintColor");
		originalMarkLiteAlpha = groundMarkLiteColor.a;
		groundMarkLiteRenderer.enabled = false;
		fadeLiteMarkState = false;
		// Initialize HelperTransforms
		GameObject hTran = new GameObject("ground mark helper");
		groundMarkHelperTransform = hTran.transform;
		// Make the groundmarkhelper a sibling of the Edits empty game object
		groundMarkHelperTransform.parent = gmLiteTransform.parent;
		hTran = new GameObject("ground mark position");
		groundPosTransform = hTran.transform;
		// Make the groundPosTransform a sibling of the Edits empty game object
		groundPosTransform.parent = gmLiteTransform.parent;
		// Initialize the camera that will be moved around the scene
		mainCamera = Camera.main;
		mainCameraTransform = mainCamera.transform;
		camHolderTransform = mainCameraTransform.parent;

		// Initial scene values for various variables
		gameComplete = false;
		gameOver = false;
		playing = false;
		bossWave = false;
		startWave = false;

		buttonTimer = 0.0f;
		liteTimer = 0.0f;
		fadeInLiteMarkIndex = 0;
		cursorTimer = 0.0f;
		fpsTimer = 0.0f;
		fpsTransitionComplete = true;
		fpsView = false;
		fpsViewIndex = 0;
		adjustDisplayBoxIndex = 0;
		// Make a call to the MazeGenerator class
		MazeGenerator.Initialize(groundMarkTransform.localPosition);
		// Assign initial values to buttonParentObject tracker
		buttonTracking = (buttonTrackingScript)buttonParent.GetComponent(typeof(buttonTrackingScript));
		buttonParentObject.active = false;
		// Set initial values for buttonObjects, buyButtons, and sellButtons, editButtons
		buyButtonObject.SetActiveRecursively(false);
		buyButtonGraphics.enabled = false;
		sellButtonObject.SetActiveRecursively(false);
		sellButtonGraphics.enabled = false;
		animateButtonsIn = false;
		animateButtonsOut = false;
		// Camera light initial setup
		origCamLightIntensity = cameraLight.intensity;
		// End point light is dim
		originalCursorIntensity = cursorLight.intensity;
		cursorLight.intensity = 0.0f;
		cursorLight.enabled = false;
		clTransform = cursorLight.transform;
		fadeCursorLightIndex = 0;
		fadeCursorLightState = false;
		// Number of variables that we need to create GameObjects for
		instantiatedMazes = new mazeGraphicsScript[mazeGraphics.Length];
		numTowersOnScreen = 0.0f; // No point lights at the beginning, during editing scene there should be none
		// Edit mode don't need to be determined here
		currentMazeIndex = -1;
		currentRound = 0;
		indexC = -1;
		indexG = -1;
		lastIndex = -1;
		paused = false;
		rotatingCamera = false;
		cameraIsRotated = false;
		accelHorizIndex = 0;
		accelVertIndex = 0;
		rotationX = 180.0f;
		// Since the camera is not aligned with axes at start, the pivot y angle will be non-zero
		pivotYAngle = -1.0f * cameraPivotY.localEulerAngles.x;
		rotationY = pivotYAngle;
		// Ghost pivot remembers the original camera orientation
		GameObject hGO = new GameObject("cam ghost object");
		ghostPivot = hGO.transform;
		ghostPivot.position = cameraPivotY.position;
		ghostPivot.rotation = cameraPivotY.rotation;
		// The first person hud objects are hidden at the start
		foreach(GameObject go in fpsHUDObjects) go.SetActiveRecursively(false);
		maxHUDOpacity = 1.0f;
		fpsHUDOpacity = 0.0f;
		fadeHUDOnPauseIndex = 0;
		updateHUDIndex = 0;
		adjustCreditIndex = 0;
		credit = 0;
		displayCredit = 0;
		// A zero or negative rate falls back to one second so the light adjustment still ends.
		if(lightAdjustRate > 0.0f) lightAdjustTime = 1.0f / lightAdjustRate;
		else lightAdjustTime = 1.0f;

		accelLookScript.sensitivity = PlayerPrefs.GetFloat("sensitivity", accelLookScript.defaultSensitivity);

		// Clear out the playingAudioList
		playingAudioList = new Array();
		rotateCameraIndex = 0;
		// Used for the CreditsBoxRoutine
		boxRoutineIndex = 0;
		// Initial value of playMode
		playMode = -1;
		// Keep track of real-time updates for range indicator UI
		currentRangeIndicators = new ghostScript[4];
		numRangeIndicators = -1;
		allowKeyboard = true;
	}
	public void Start(){
		// Gets things up and running in the player HUD
		lives = initialLives; EnemyLeak(0);
		// Setup for the multi-wave node maze levels
		waveInd.text = "0/0";
		// Initial credit value is not zero
		thisMaxVolume = creditAudio.volume; // The maximum volume the sound should be played at, set it to zero here
		creditAudio.volume = 0.0f;
		// Volume rise rate chosen so that a change of minCreditForSound credits reaches full
		// volume just as its count-up ends. Example: 43 * 0.25 + 1 = 11.75, log10 ≈ 1.07 s, so
		// thisVolVelocity ≈ thisMaxVolume / 1.07 per second.
		thisVolVelocity = thisMaxVolume / Mathf.Log10(minCreditForSound * creditIncrementDelay + 1.0f);
		StartCoroutine(AdjustCredit(0, Vector3.zero, false, true));
		// The volume is received from the PlayerPrefs
		gameControllerScript.gc.AdjustVolume(gameControllerScript.audioVolume, mainAudioListener);
		// Adjusts the cameraPivotX and cameraPivotY components to equal the rotation variables
		SetRotation();
		// Set the grid arrays, along with the gridTower array
		InitializeArrays();
		// Clear the scene and show the maze selection menu
		StartCoroutine(MazeInitialize());
	}
	// Sharing mouse positions from the circle cast should not be done when navigating
	public void Update(){
		// This should move with the PathWalk GameObject
		rotationParameter = 360.0f * Mathf.Repeat(glowRate * Time.time, 1.0f);
		// This should go from the select color to the bottom right corner color
		colorLerpParameter = RenteRa.EasyEase(Mathf.PingPong(glowRate * gameControllerScript.realTimeElapsed, 1.0f));
		if(playing){
			if(fpsView){
				// Lock cursor is false unless gameplay is ongoing
				if(Input.GetButtonDown("Fire1") && !Screen.lockCursor) Screen.lockCursor = true;
			}
			else if(fpsTransitionComplete && !rotatingCamera){
				// Control board cursor, then mouse select
				MouseLocation();
				MouseSelect();
			}
			// Enter first person view whenever gameplay is active
			if(Input.GetButtonDown("Jump") || Input.GetButtonDown("Fire3")) if(!rotatingCamera){
				if(fpsView) StartCoroutine(ExitFirstPersonView());
				else if(fpsTransitionComplete){
					// First person view opens only on an occupied square under the cursor.
					if(indexC != -1){
						if(sceneControllerScript.gridOccupied[indexC]) StartCoroutine(EnterFirstPersonView(indexC));
					}
				}
				else StartCoroutine(EnterFirstPersonView(indexG));
			}
		}
	}
	// Update boss labels and move them all into the camera view corner
	public void LateUpdate(){
		// Health bars are kept facing the camera's up direction after all movement for the frame
		// is done.
		if(enemyListScript.aliveEnemyCount != 0){
			Vector3 camUp = mainCameraTransform.TransformDirection(Vector3.up);
			foreach(Pathwalk pw in enemyListScript.aliveList) pw.UpdateHealthBarPosition(camUp, mainCamera);
		}
		// LateUpdate picks one display box each frame in priority order: hovered button, then tile
		// under cursor or selected tile, then buttonDisplayBox, then defaultDisplayBox.
		if(selectedButton == -1){// We are not explicitly considering one of the buttons
			if(indexC == -1){// We are not considering a tile, so use our default message
				if(buttonDisplayBox) StartCoroutine(AdjustDisplayBox(-2, buttonDisplayBox)); // Second highest priority
				else StartCoroutine(AdjustDisplayBox(-2, defaultDisplayBox)); // Lowest priority
			}
			// We are considering a particular tile, but is only a tile or is the one we selected
			else{
				// The selected tile shows its tower box if occupied; otherwise it shows the edit
				// box in the editor or the build box elsewhere.
				if(indexC == indexG && gridSelected){ // This is the last choice we selected, and we may have done something to it
					// However, this last possibly selected position is not occupied ... display a build box
					// or is occupied, but we are not in Level Editor mode
					if(gridOccupied[indexG]) StartCoroutine(AdjustDisplayBox(10 + ((towerInfo)gridTower[indexC]).attackNumber, ((towerInfo)gridTower[indexC]).displayBox));
					else if(mazeEditor) StartCoroutine(AdjustDisplayBox(-1, editDisplayBox));
					else StartCoroutine(AdjustDisplayBox(-1, buildDisplayBox));
				}
				else{// Otherwise the last grid position we were looking at is occupied, and we may still be looking at it
					if(gridOccupied[indexC]) StartCoroutine(AdjustDisplayBox(10 + ((towerInfo)gridTower[indexC]).attackNumber, ((towerInfo)gridTower[indexC]).displayBox));
					// Or its not occupied, so use the default level creation message
					else StartCoroutine(AdjustDisplayBox(-2, defaultDisplayBox));
				}
			}
		}
		else{ // We are considering a button over another screen feature
			if(mazeEditor){// We are specifically considering an edit button
				if(selectedButton < 5){
					if(gridCanBuild) StartCoroutine(AdjustDisplayBox(selectedButton, editButtons[selectedButton].displayBox));
					else StartCoroutine(AdjustDisplayBox(selectedButton, editButtons[selectedButton].invalidBox));
				}
			}
			else{// We are specifically considering a buy or sell tower
				// indexG must be valid whenever selectedButton is not -1; gridOccupied is indexed
				// with it directly.
				if(gridOccupied[indexG]){// We are considering the sell tower buttons
					if(selectedButton < 3){// 3 available sell buttons
						StartCoroutine(AdjustDisplayBox(6 + selectedButton, (GameObject)((towerInfo)gridTower[indexG]).ustBoxes[selectedButton]));
					}
				}
				else{// We are considering the buy buttons
					if(gridCanBuild){
						if(selectedButton < 6){
							StartCoroutine(AdjustDisplayBox(selectedButton, buyButtons[selectedButton].displayBox));
						}
					}
					else{
						if(selectedButton < 6){
							// Offset by 100 so the invalid box for a button has its own index and
							// replaces the valid one.
							StartCoroutine(AdjustDisplayBox(selectedButton+100, buyButtons[selectedButton].invalidBox));
						}
					}
				}
			}
		}
	}
	// Built the gridOccupied and gridAvailable arrays
	// Set each index of the grid arrays
	public void InitializeArrays(){
		gridOccupied = new bool[MazeGenerator.gridSize];
		gridAvailable = new bool[MazeGenerator.gridSize];
		for(int i = 0; i < MazeGenerator.gridSize; ++i){
			gridOccupied[i] = false;
			gridAvailable[i] = true;
		}
		// gridTower starts as a copy of gridOccupied, all false, only to get the right length. Its
		// entries are read as towerInfo only where gridOccupied is true.
		gridTower = new Array((IEnumerable)gridOccupied);
	}
	// Clears the current game from the board, shows the end of game dialogs and returns to the maze selection menu
	public IEnumerator MazeInitialize(){
		int i;
		// A boss wave may have slowed time down
		if(bossWave){
			bossWave = false;
			gameControllerScript.AdjustTimeScale(1.0f);
		}
		// Prepare to adjust values in the editor script
		ShowEditorGrid(false);
		menuController.ShowEditorWindow(false);
		menuController.ShowTutorial(false);
		menuController.EnableStartButton(false);
		menuController.EnableMusicButtons(false);
		menuController.EnableCurrencyButton(false);
		menuController.EnableHealthAndPause(false);
		menuController.EnableMenuButton(false);
		menuController.EnableViewButton(false);
		// Stop the keyboard camera rotation
		++rotateCameraIndex;
		bool showCredits = true;
		// There is a maze in the play area to remove
		if(currentMazeIndex > -1){
			if(!gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack)) menuController.SelectTrack(gameControllerScript.muteTrack);
			// Destroy the enemies that are still alive, one after another
			float longestFade = 0.0f;
			float count = 0.0f;
			Pathwalk[] enemies = (Pathwalk[])Object.FindObjectsOfType(typeof(Pathwalk));
			// Enemies are removed one by one with shrinking gaps of transitionTime / sqrt(count):
			// 0.7, 0.49, 0.40 s and so on.
			for(i = enemies.Length - 1; i > -1; --i){
				if(enemies[i] && enemies[i].objectAlive){
					if(enemies[i].fadeTime > longestFade) longestFade = enemies[i].fadeTime;
					// Zero rewards and zero damage retire the enemy without paying credit.
					enemies[i].UpdateAmounts(0, 0);
					enemies[i].afterEvent = false;
					enemies[i].ApplyDamage(0, 0.0f, enemies[i].thisTransform.position, 0.0f, 0.0f);
					++count;
					yield return new WaitForSeconds(transitionTime / Mathf.Sqrt(count));
				}
			}
			// Waits for the slowest death fade before the camera resets.
			yield return new WaitForSeconds(longestFade);
			yield return StartCoroutine(ResetPivot(false));
			// Show the result of the game
			if(gameOver){
				gameOver = false;
				thisAudio.PlayOneShot(gameOverSound);
				yield return menuController.StartCoroutine(menuController.GameOverScreen());
			}
			else if(gameComplete){
				gameComplete = false;
				if(gameControllerScript.demo) yield return menuController.StartCoroutine(menuController.GameDemoCompleteScreen());
				else{
					thisAudio.PlayOneShot(gameCompleteSound);
					// First victory on this maze in Original mode
					if(playMode == menuControllerScript.originalModeIndex && !highScoreScript.mazeComplete[currentMazeIndex]){
						SwapDisplayBox(mazeInfo.originalVictoryBox);
						showCredits = false;
					}
					yield return menuController.StartCoroutine(menuController.GameCompleteScreen());
				}
			}
			// Sell all the towers, one after another
			count = 0.0f;
			for(i = MazeGenerator.gridSize - 1; i > -1; --i){
				if(gridOccupied[i]){
					++count;
					// Sell-off delays shrink as transitionTime / count: 0.7, 0.35, 0.23 s.
					yield return new WaitForSeconds(transitionTime / count);
					StartSellTower((towerInfo)gridTower[i], false);
					StartCoroutine(AdjustLevelLight(-1.0f));
				}
			}
			yield return new WaitForSeconds(menuDelay);
			// Waits for the sell-off dimming to finish before restoring the light, so a late step
			// cannot dim it again.
			while(adjustingLight){
				yield return null;
			}
			cameraLight.intensity = origCamLightIntensity;
			numTowersOnScreen = 0.0f;
			// High score entry after an Unlimited mode game
			if(notTutorial && !mazeEditor && playMode == menuControllerScript.unlimitedModeIndex && mazeInfo && mazeInfo.MazeValid()){
				SwapDisplayBox(hiscoreBox);
				yield return menuController.StartCoroutine(menuController.HiscoreDialog());
			}
			if(currentMaze){
				Destroy(currentMaze);
				yield return null;
			}
		}
		gridSelected = false;
		canMouseRotate = false;
		selectedButton = -1;
		Healthbar.showing = 0;
		// Instantiate the graphics of every maze for the selection menu, the current one is reused
		i = 0;
		foreach(GameObject graphicsPrefab in mazeGraphics){
			// The selected maze's graphics object survives from LoadMaze and is reused; the others
			// are instantiated again.
			if(i == currentMazeIndex) instantiatedMazes[i] = currentMazeGraphics;
			else{
				GameObject newGraphics = (GameObject)Instantiate(graphicsPrefab, Vector3.zero, Quaternion.identity);
				mazeGraphicsScript graphicsScript = (mazeGraphicsScript)newGraphics.GetComponent(typeof(mazeGraphicsScript));
				graphicsScript.Initialize(MazeGenerator.GetMazeData(i), MazeGenerator.editorMazeColor);
				graphicsScript.StartCoroutine(graphicsScript.Select(false));
				instantiatedMazes[i] = graphicsScript;
			}
			++i;
		}
		// currentMazeIndex is -1 only on the first pass after Awake, which marks the end of level
		// loading.
		if(currentMazeIndex == -1){
			currentMazeIndex = MazeGenerator.normalMazeIndex;
			LevelLoadFade.FinishedLoading(true);
		}
		else gameControllerScript.firstLaunch = false;
		if(!menuControllerScript.muteMusic && !gameControllerScript.IsTrackPlaying(gameControllerScript.introTrack)) menuController.SelectTrack(gameControllerScript.introTrack);
		if(showCredits) SwapDisplayBox(creditsDisplayBoxes[0]);
		StartCoroutine(CreditsBoxRoutine(!showCredits));
		Screen.showCursor = true;
		instantiatedMazes[currentMazeIndex].StartCoroutine(instantiatedMazes[currentMazeIndex].Select(true));
		menuController.ShowMazeSelectionMenu(true);
		// Dialogs that lock the menu while they are shown
		if(LevelLoadFade.fading || (gameControllerScript.displayVersionDialog && !gameControllerScript.remindLater) || gameControllerScript.demo || gameControllerScript.firstLaunch){
			menuControllerScript.menuFocus = true;
			menuController.EnableMazeMenu(false);
			while(LevelLoadFade.fading){
				yield return null;
			}
			if(gameControllerScript.displayVersionDialog && !gameControllerScript.remindLater){
				yield return new WaitForSeconds(menuDelay);
				gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(true, mainAudioListener));
				yield return menuController.StartCoroutine(menuController.EnableVersionDialog());
				if(!gameControllerScript.demo && !gameControllerScript.firstLaunch){
					yield return new WaitForSeconds(menuDelay);
					gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(false, mainAudioListener));
				}
			}
			if(gameControllerScript.firstLaunch){
				yield return new WaitForSeconds(menuDelay);
				gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(true, mainAudioListener));
				yield return menuController.StartCoroutine(menuController.TutorialDialog());
				yield return new WaitForSeconds(menuDelay);
				gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(false, mainAudioListener));
			}
			else if(gameControllerScript.demo){
				yield return new WaitForSeconds(menuDelay);
				gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(true, mainAudioListener));
				yield return menuController.StartCoroutine(menuController.EnableLicenseInput());
				yield return new WaitForSeconds(menuDelay);
				gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(false, mainAudioListener));
			}
			menuControllerScript.menuFocus = false;
		}
		menuController.EnableMenuButton(true);
		menuController.EnableMusicButtons(true);
		menuController.EnableCurrencyButton(true);
		// The first launch goes straight into the tutorial
		if(gameControllerScript.firstLaunch){
			gameControllerScript.firstLaunch = false;
			MazeSelect(MazeGenerator.tutorialMazeIndex);
			menuController.LoadMaze();
		}
		else menuController.EnableMazeMenu(true);
	}

	// Sets the default display box, forcing it to be redisplayed
	public void SwapDisplayBox(GameObject newBox){
		defaultDisplayBox = newBox;
		displayBoxIndex = -3;
	}
	// Sets the button display box, forcing it to be redisplayed
	public static void ButtonDisplayBox(GameObject newBox){
		buttonDisplayBox = newBox;
		displayBoxIndex = -3;
	}

	// Rotates through the credits display boxes while no game is being played
	public IEnumerator CreditsBoxRoutine(bool addBox){
		// Each call takes a new index, so older rotations stop when a newer one starts or play
		// begins.
		++boxRoutineIndex;
		int routineIndex = boxRoutineIndex;
		Array boxes = new Array((IEnumerable)creditsDisplayBoxes);
		if(addBox) boxes.Add(defaultDisplayBox);
		int numBoxes = boxes.length;
		int boxIndex = 0;
		while(routineIndex == boxRoutineIndex && !playing){
			// The added box stays longer on screen
			if(addBox && boxIndex == 0) yield return new WaitForSeconds(2.5f * creditsBoxDelay);
			else yield return new WaitForSeconds(creditsBoxDelay);
			if(routineIndex == boxRoutineIndex && !playing){
				SwapDisplayBox((GameObject)boxes[boxIndex]);
				++boxIndex;
				boxIndex %= numBoxes;
			}
		}
	}

	// Highlights a different maze in the selection menu
	public void MazeSelect(int num){
		if(num != currentMazeIndex){
			instantiatedMazes[currentMazeIndex].StartCoroutine(instantiatedMazes[currentMazeIndex].Select(false));
			currentMazeIndex = num;
			instantiatedMazes[currentMazeIndex].StartCoroutine(instantiatedMazes[currentMazeIndex].Select(true));
		}
	}

	// Loads the Level Editor maze information
	public void LoadMazeInfo(string newMap, string newName, string newColor){
		if(instantiatedMazes[MazeGenerator.userMazeIndex]){
			MazeGenerator.editorGraphics = instantiatedMazes[MazeGenerator.userMazeIndex];
			MazeGenerator.LoadMazeInfo(newMap, newName, newColor);
		}
	}

	// Loads the selected maze and starts the game in the given mode
	public IEnumerator LoadMaze(int randomMode){
		playing = true;
		notTutorial = (currentMazeIndex != MazeGenerator.tutorialMazeIndex);
		mazeEditor = (randomMode == menuControllerScript.editorModeIndex);
		// Keep only the graphics of the selected maze
		int i = 0;
		foreach(mazeGraphicsScript graphicsScript in instantiatedMazes){
			if(i == currentMazeIndex) currentMazeGraphics = graphicsScript;
			else Destroy(graphicsScript.gameObject);
			++i;
		}
		if(mazeEditor){
			MazeGenerator.CreateMaze(-1);
			MazeGenerator.editorMazeData = MazeGenerator.GetMazeData(MazeGenerator.userMazeIndex);
			// The Level Editor mazeGraphicsScript component is necessary for file Save() operations
			MazeGenerator.editorGraphics = currentMazeGraphics;
			MazeGenerator.mazeWasEdited = false;
		}
		else{
			int tries = 0;
			bool retry = true;
			Transform thisMazeMemberTransform = null;
			// Retries maze creation until AddPathMarkers reports success. After 100 failures the
			// fail safe below cancels loading and shows the maze error.
			while(retry){
				++tries;
				// Fail safe ... if we aren't making progress here, then break out of the loop and cancel loading
				if(tries > 100){ menuController.InitializeMazeError(); yield break;}
				// Destroy the current maze ...
				if(currentMaze) Destroy(currentMaze);
				// Reassign the maze ...
				currentMaze = (GameObject)Instantiate(mazes[currentMazeIndex], Vector3.zero, Quaternion.identity);
				// Assign the mazeInfoScript component to the mazeInfo variable
				mazeInfo = (mazeInfoScript)currentMaze.GetComponent(typeof(mazeInfoScript));
				MazeGenerator.CreateMaze(currentMazeIndex);
				thisMazeMemberTransform = currentMaze.transform;
				retry = MazeGenerator.mg.AddPathMarkers(thisMazeMemberTransform, mazeInfo);
			}
			MazeGenerator.mg.AddWalls(thisMazeMemberTransform);
			if(displayInfo) MazeGenerator.mg.DisplayInfo(thisMazeMemberTransform);
			if(currentMazeIndex == MazeGenerator.userMazeIndex) MazeGenerator.mg.AddMazeColliders(thisMazeMemberTransform);
		}
		// In both cases, the array and values will be persistent
		InitializeArrays();
		gridCanBuild = true;
		mazeLengthDifficultyFactor = MazeGenerator.MazeLengthDifficulty(currentMazeIndex);
		if(Application.isEditor){
			Debug.Log("Path squares = " + MazeGenerator.numPathSquares + ", End points = " +
				MazeGenerator.numEndPoints + ", Difficulty = " + mazeLengthDifficultyFactor.ToString("#,##0.000"));
		}
		yield return null;
		// Play the music
		if(gameControllerScript.demo){
			if(!gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack)) menuController.SelectTrack(gameControllerScript.muteTrack);
		}
		else{
			if(!gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack)){
				if(mazeEditor) menuController.SelectTrack(gameControllerScript.editorTrack);
				else menuController.SelectTrack(currentMazeIndex);
			}
		}
		// Get the JukeBox ready for its show
		if(currentMazeIndex == MazeGenerator.userMazeIndex) menuController.ProgramMusicButton(MazeGenerator.normalMazeIndex, MazeGenerator.userMazeIndex);
		else menuController.ProgramMusicButton(MazeGenerator.normalMazeIndex, MazeGenerator.normalMazeIndex);
		// If we selected the editor, don't show the health and pause buttons
		if(!mazeEditor) menuController.EnableHealthAndPause(true);
		menuController.EnableMenuButton(true);
		menuController.EnableMusicButtons(!gameControllerScript.demo);
		menuController.EnableCurrencyButton(true);
		// Remove menu lockdown
		menuControllerScript.menuFocus = false;
		// Start keyboard camera rotation coroutine
		StartCoroutine(KeyboardRotateCamera());
		// Make sure everything has proper initial value ... credit is done elsewhere
		startWave = false;
		bossWave = false;
		waveNum = 0;
		playMode = randomMode;
		if(mazeEditor){
			SwapDisplayBox(editorDisplayBox);
			menuController.ShowEditorWindow(true);
		}
		else if(!notTutorial){
			// Turn the tutorial back to its original state
			menuController.ResetTutorialPage();
			menuController.ShowTutorial(true);
		}
		if(!mazeEditor){
			// Lives are reset only outside the editor. EnemyLeak(0) just refreshes the counter.
			lives = initialLives; EnemyLeak(0);
		}
		currentMazeGraphics.StartCoroutine(currentMazeGraphics.FadeBackground(false, transitionTime));
		// Incremented before spawning starts, so spawn coroutines from the last round see a
		// different round and stop.
		++currentRound;
		if(mazeInfo){
			if(mazeInfo.MazeValid()){
				// Waves will be called depending upon the playing scenario ... Original vs. Unlimited
				if(playMode == menuControllerScript.originalModeIndex) StartCoroutine(SpawnEnemiesOriginal(currentRound));
				else if(playMode == menuControllerScript.unlimitedModeIndex) StartCoroutine(SpawnEnemiesUnlimited(currentRound));
			}
			else SwapDisplayBox(invalidMazeBox);
		}
	}

	// Shuffles the wave list and repeats it until numResult waves are available
	public static waveScript[] ShuffleWaves(waveScript[] waveList, int numResult){
		int i;
		int arrayLength = waveList.Length;
		// The remainder of dividing the array length into the number of results requested
		int extraNeeded = (arrayLength - (numResult % arrayLength)) % arrayLength;
		// The number of total arrays required to be copied over to the ultimate output array
		int repetitions = (numResult + extraNeeded) / arrayLength;
		Array tempArray = new Array();
		for(i = 0; i < repetitions; ++i){
			// Create and shuffle a new array that we will append onto the tempArray
			Array newArray = new Array((IEnumerable)waveList);
			int myIndex = arrayLength;
			// Fisher-Yates shuffle of one copy, so each wave appears once per copy and copies are
			// shuffled independently.
			while(myIndex > 1){
				// Pick a random index from 0..myIndex-1
				int anotherIndex = UnityEngine.Random.Range(0, myIndex);
				--myIndex;
				// Swap values
				waveScript temp = (waveScript)newArray[myIndex];
				newArray[myIndex] = newArray[anotherIndex];
				newArray[anotherIndex] = temp;
			}
			tempArray = tempArray.Concat(newArray);
		}
		// We were forced to make too many ...
		for(i = 0; i < extraNeeded; ++i){
			// Removes the surplus from the end of the last shuffled copy, so the first numResult
			// entries keep a uniform mix.
			tempArray.Pop();
		}
		return (waveScript[])tempArray.ToBuiltin(typeof(waveScript));
	}

	// Coroutine that rotates the camera with the keyboard
	public IEnumerator KeyboardRotateCamera(){
		// Runs until rotateCameraIndex changes. Mouse rotation, first person view and ResetPivot
		// each take a new index and restart this coroutine afterward.
		int keyRotIndex = rotateCameraIndex;
		xAxis = 0.0f;
		yAxis = 0.0f;
		keyboardXRotation = false;
		keyboardYRotation = false;
		bool hKey = Input.GetButton("Horizontal");
		bool vKey = Input.GetButton("Vertical");
		// A key already held when the coroutine starts begins accelerating at once without a new
		// key press.
		if(hKey) StartCoroutine(AccelerateHorizontalAxis(accelHorizIndex));
		if(vKey) StartCoroutine(AccelerateVerticalAxis(accelVertIndex));
		do{
			if(hKey){
				if(!Input.GetButton("Horizontal") || !allowKeyboard){
					hKey = false;
					// Incrementing the index ends the running accelerate loop and starts its
					// slow-down phase.
					++accelHorizIndex;
				}
			}
			else{
				if(Input.GetButtonDown("Horizontal") && allowKeyboard){
					hKey = true;
					++accelHorizIndex;
					StartCoroutine(AccelerateHorizontalAxis(accelHorizIndex));
				}
			}
			if(vKey){
				if(!Input.GetButton("Vertical") || !allowKeyboard){
					vKey = false;
					++accelVertIndex;
				}
			}
			else{
				if(Input.GetButtonDown("Vertical") && allowKeyboard){
					vKey = true;
					++accelVertIndex;
					StartCoroutine(AccelerateVerticalAxis(accelVertIndex));
				}
			}
			// rotatingCamera stays true while an axis is still gliding to a stop after release.
			rotatingCamera = (keyboardXRotation || keyboardYRotation);
			// If the camera was ever moved, cameraIsRotated and the View button should stay triggered
			if(rotatingCamera){
				if(!cameraIsRotated){
					cameraIsRotated = true;
					menuController.EnableViewButton(true);
				}
				Screen.showCursor = false;
				StartCoroutine(FadeCursorLight(false));
				OffBoard(false);
				// Move the cameraPivots ... get gameControllerScript.realTimeDelta and move first
				float totalDelta = gameControllerScript.realTimeDelta * accelLookScript.keyboardSensitivity * accelLookScript.sensitivity;
				rotationX -= xAxis * relXSensitivity * totalDelta;
				rotationY -= yAxis * relYSensitivity * totalDelta;
				SetRotation();
			}
			yield return null;
		}while(keyRotIndex == rotateCameraIndex);	
	}

	// Inner coroutine to handle a given axis rotation
	public IEnumerator AccelerateHorizontalAxis(int callIndex){
		float axis;
		float delta;
		float stopTime;
		keyboardXRotation = true;
		// While held, the axis ramps toward ±1 at axisSensitivity per second and drifts to 0 at
		// axisGravity when the raw input is centered.
		while(callIndex == accelHorizIndex && playing){
			axis = Input.GetAxisRaw("Horizontal");
			if(Mathf.Approximately(axis, 0.0f)){
				delta = accelLookScript.axisGravity * gameControllerScript.realTimeDelta;
				if(Mathf.Abs(xAxis) > Mathf.Abs(delta)) xAxis -= Mathf.Sign(xAxis) * delta;
			}
			else{ // The axis value may be less that 1.0f - want it to snap to + or - 1.0f
				xAxis += axis * accelLookScript.axisSensitivity * gameControllerScript.realTimeDelta;
				xAxis = Mathf.Clamp(xAxis, -1.0f, 1.0f);
			}
			yield return null;
		}
		// callIndex is raised to match the increment made on release. A further key press changes
		// the index again and stops this slow-down.
		++callIndex;
		// Time needed for gravity to bring the axis to 0. Example: |xAxis| 1 with axisGravity 3
		// takes about 0.33 s.
		stopTime = Mathf.Abs(xAxis) / accelLookScript.axisGravity;
		while(stopTime > 0.0f && callIndex == accelHorizIndex){
			stopTime -= gameControllerScript.realTimeDelta;
			delta = accelLookScript.axisGravity * gameControllerScript.realTimeDelta;
			if(Mathf.Abs(xAxis) > Mathf.Abs(delta)) xAxis -= Mathf.Sign(xAxis) * delta;
			yield return null;
		}
		// Only the latest call clears the flag, so a new press does not stop rotation it just
		// started.
		if(callIndex == accelHorizIndex){
			xAxis = 0.0f;
			keyboardXRotation = false;
		}
	}
	// Inner coroutine to handle a given axis rotation
	public IEnumerator AccelerateVerticalAxis(int callIndex){
		float axis;
		float delta;
		float stopTime;
		keyboardYRotation = true;
		while(callIndex == accelVertIndex && playing){
			axis = Input.GetAxisRaw("Vertical");
			if(Mathf.Approximately(axis, 0.0f)){
				delta = accelLookScript.axisGravity * gameControllerScript.realTimeDelta;
				if(Mathf.Abs(yAxis) > Mathf.Abs(delta)) yAxis -= Mathf.Sign(yAxis) * delta;
			}
			else{ // The axis value may be less that 1.0f - want it to snap to + or - 1.0f
				yAxis += axis * accelLookScript.axisSensitivity * gameControllerScript.realTimeDelta;
				yAxis = Mathf.Clamp(yAxis, -1.0f, 1.0f);
			}
			yield return null;
		}
		// Same slow-down as the horizontal axis; see AccelerateHorizontalAxis.
		++callIndex;
		stopTime = Mathf.Abs(yAxis) / accelLookScript.axisGravity;
		while(stopTime > 0.0f && callIndex == accelVertIndex){
			stopTime -= gameControllerScript.realTimeDelta;
			delta = accelLookScript.axisGravity * gameControllerScript.realTimeDelta;
			if(Mathf.Abs(yAxis) > Mathf.Abs(delta)) yAxis -= Mathf.Sign(yAxis) * delta;
			yield return null;
		}
		if(callIndex == accelVertIndex){
			yAxis = 0.0f;
			keyboardYRotation = false;
		}
	}

	// This handles the fade in and fade out of the GroundMarkLite position mark
	public IEnumerator FadeInLiteMark(bool state){
		// Repeating a request for the current state is ignored, so calling it every frame is
		// cheap. A reversal resumes from the current liteTimer, with no jump.
		if(fadeLiteMarkState != state){
			fadeLiteMarkState = state;
			++fadeInLiteMarkIndex;
			int fadeIndex = fadeInLiteMarkIndex;
			if(state){
				groundMarkLiteRenderer.enabled = true;
				while(liteTimer < liteFadeTime && fadeIndex == fadeInLiteMarkIndex){
					liteTimer += gameControllerScript.realTimeDelta;
					UpdateLiteMarker();
					yield return null;
				}
				if(fadeIndex == fadeInLiteMarkIndex) liteTimer = liteFadeTime;
			}
			else{
				// Partially faded in, and now asked to fade back out in real time
				while(liteTimer > 0.0f && fadeIndex == fadeInLiteMarkIndex){
					liteTimer -= gameControllerScript.realTimeDelta;
					UpdateLiteMarker();
					yield return null;
				}
				if(fadeIndex == fadeInLiteMarkIndex){
					liteTimer = 0.0f;
					groundMarkLiteRenderer.enabled = false;
				}
			}
		}
	}

	// Applies the current fade of the GroundMarkLite
	public void UpdateLiteMarker(){
		// The ease-out makes the marker appear quickly at the start of the fade.
		float animationTime = Mathf.InverseLerp(0.0f, liteFadeTime, liteTimer);
		groundMarkLiteColor.a = Mathf.Lerp(0.0f, originalMarkLiteAlpha, RenteRa.EaseOut(animationTime));
		markerLiteMaterial.SetColor("_TintColor", groundMarkLiteColor);
	}

	// Function that checks the mouse position ... also has a knack for hiding buttons
	public void MouseLocation(){
		// must get a new RayCast every frame, but don't need to send it to the coordinator every time
		RaycastHit hit = new RaycastHit();
		// Show the mouse
		Screen.showCursor = true;
		// Check using the boolean if we are not considering the board, in which case we handle things normally
		if(menuControllerScript.menuFocus){// No board consideration is required, will never get GridSelected
			canMouseRotate = false;
			StartCoroutine(FadeCursorLight(false));
			OffBoard(true);
		}
		else if(selectedButton != -1){ // A button is selected, keep the lite mark on the selected square
			// While a button is selected, the cursor index is pinned to the selected square so
			// hover logic keeps pointing at it.
			gmLiteTransform.localPosition = MazeGenerator.LocalPositionXZ(indexG);
			indexC = indexG;
			NavigationSound();
			canMouseRotate = false;
			StartCoroutine(FadeCursorLight(false));
			StartCoroutine(FadeInLiteMark(true));
		}
		// Mouse is outside the main camera pixel rectangle, or within another GUI screen element
		else if(!mainCamera.pixelRect.Contains(Input.mousePosition) ||
			topGUI.currentPixRect.Contains(Input.mousePosition) ||
			bottomGUI.currentPixRect.Contains(Input.mousePosition) ||
			(mazeEditor && ((menuControllerScript.editorWindowCollapsed && editorMinGUI.currentPixRect.Contains(Input.mousePosition)) || (!menuControllerScript.editorWindowCollapsed && editorMaxGUI.currentPixRect.Contains(Input.mousePosition))))){
			canMouseRotate = false;
			StartCoroutine(FadeCursorLight(false));
			OffBoard(true);
		}
		// The mouse is over the tutorial page
		else if(!notTutorial && tutorialGUI.currentPixRect.Contains(Input.mousePosition)){
			canMouseRotate = false;
			StartCoroutine(FadeCursorLight(false));
			if(gridSelected){
				// Keep considering the last known position selected
				indexC = indexG;
				lastIndex = -1;
				StartCoroutine(FadeInLiteMark(false));
			}
			else OffBoard(false);
		}
		// The mouse is over a menu
		else if(menuControllerScript.mouseOverMenu){
			canMouseRotate = false;
			StartCoroutine(FadeCursorLight(false));
			OffBoard(false);
		}
		// Send a raycast from the mouse position into the scene
		else if(Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, mainCamera.farClipPlane, castMask.value)){
			// Always begin by placing the clTransform (GroundPointLightTransform) at the hit position
			clTransform.position = hit.point;
			// Adjust its y coordinate to read as the point light height
			float lightY = lightHeight;
			Vector3 lightPos = clTransform.position; lightPos.y = lightY; clTransform.position = lightPos;
			if(hit.collider == ground || hit.collider.CompareTag("tower")){ // We will be in LiteMarker mode
				groundPosTransform.position = hit.point;
				// Converts the hit to a grid index through groundPosTransform, so it is in the
				// maze's local space.
				indexC = MazeGenerator.Index(groundPosTransform.localPosition);
				// Should the cursor light fade in or fade out?
				canMouseRotate = (MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]);
				StartCoroutine(FadeCursorLight((MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC] || (!gridSelected || indexC != indexG))));
				// LiteMark is shown only on squares that can be built on
				StartCoroutine(FadeInLiteMark((!MazeGenerator.gridPath[indexC] && !MazeGenerator.gridEmpty[indexC])));
				if(MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]){
					// Updating lastIndex on unbuildable squares means moving back onto a buildable
					// one plays the navigation sound.
					lastIndex = indexC;
				}
				else{
					gmLiteTransform.localPosition = MazeGenerator.LocalPositionXZ(indexC);
					NavigationSound();
				}
			}
			else{// Otherwise the mouse is over another object in the scene
				canMouseRotate = true;
				StartCoroutine(FadeCursorLight(true));
				OffBoard(false);
			}
		}
		else{// RayCast is not over an object of considerable interest to the player, rotate the camera
			canMouseRotate = true;
			StartCoroutine(FadeCursorLight(false));
			OffBoard(false);
		}
	}

	// Create a set of conditions for the indexC not being navigable
	public void OffBoard(bool hideButtons){
		// The way we make the GroundMarkLite considerable is by making sure lastIndex != indexC in case which sets NavigationSound
		indexC = -1;
		lastIndex = -1;
		StartCoroutine(FadeInLiteMark(false));
		// make sure that mouse up forces us to hide the buttons, because the board was not selected,
		// don't call the function if the buy or sell buttons are not highlighted in the first place
		if(hideButtons){
			if(gridSelected) HideButtons(true);
		}
	}

	// Play the 3D sound that we have now changed locations
	public void NavigationSound(){
		// Plays only when the square changes, not every frame over the same square.
		if(indexC != lastIndex){
			lastIndex = indexC;
			thisAudio.PlayOneShot(navigateSound);
		}
	}

	// publically visible function to set the in range state of all the current buttons
	public void CurrentButtonsInteractive(bool state){
		// Based on if we are in MazeEditor mode and if we are selecting a maze by touching the grid array position
		if(mazeEditor) editButtonRelays.SetActiveRecursively(state);
		else{// We would be considering the sell or buy buttons
			if(gridOccupied[indexG]) sellButtonRelays.SetActiveRecursively(state);
			else buyButtonRelays.SetActiveRecursively(state);
		}
	}

	// Has to determine if a rotate needs to happen, or if we are on the board or if we need to move the ground mark off screen
	public void MouseSelect(){
		// we are not locked into the buttons, meaning we are considering the board and can use the ground mark
		if(gridSelected){ 
			if(selectedButton == -1){
				// We need to be pushing the mouse 1 button, and off the available maze squares to rotate the camera
				if(Input.GetButtonDown("Fire1")){
					if(indexC == -1){
						HideButtons(true); StartCoroutine(MouseRotate());
					}
					else if(MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]){
						HideButtons(true); StartCoroutine(MouseRotate());
					}
					else if(gridAvailable[indexC] && indexC != indexG) ShowButtons();
				}
				// We are "dragging" the mouse ... when the line attaches to a new available location, we want to spawn the buttons in that spot
				else if(Input.GetButton("Fire1") && !(indexC == indexG || indexC == -1)){
					if(!(MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]) && gridAvailable[indexC]) ShowButtons();
				}
			}
		}
		// We are hitting the board for the first time to spawn the buttons
		else if(Input.GetButtonDown("Fire1")){
			if(indexC == -1) StartCoroutine(MouseRotate()); // no mess, no fuss
			else if(MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]) StartCoroutine(MouseRotate());
			else if(gridAvailable[indexC]) ShowButtons(); // Create button at that position, have tracker follow that position
		}
		// Mouse is down and held over the board, so spawn the buttons anyway
		else if(Input.GetButton("Fire1") && !(indexC == -1)){ 
			if(!(MazeGenerator.gridPath[indexC] || MazeGenerator.gridEmpty[indexC]) && gridAvailable[indexC]) ShowButtons();
		}
	}

	// Replaces the displayed box after a short delay, unless a newer request arrives
	public IEnumerator AdjustDisplayBox(int boxIndex, GameObject newBox){
		// Skips a request for the box already shown. SwapDisplayBox and ButtonDisplayBox set the
		// index to -3 so the next request always redisplays. Priority index ranges: -2 default, -1
		// build/edit, 0-5 buy and edit buttons, 6-8 sell, 10+ towers by attack number, 100+
		// invalid buy.
		if((displayBoxIndex != boxIndex) && newBox){
			displayBoxIndex = boxIndex;
			++adjustDisplayBoxIndex;
			int localDisplayIndex = adjustDisplayBoxIndex;
			// Waits two frames; if a newer request arrives meanwhile, only that one instantiates,
			// so rapid hovering does not create and destroy boxes each frame.
			yield return null;
			yield return null;
			if(localDisplayIndex == adjustDisplayBoxIndex){
				// The old box is destroyed just before the new one replaces it, so at most one box
				// sits in the frame.
				Destroy(currentDisplayBox);
				currentDisplayBox = (GameObject)Instantiate(newBox, displayBoxFrame.position, displayBoxFrame.rotation);
				Transform trans = currentDisplayBox.transform;
				trans.parent = displayBoxFrame;
				// Resets scale after parenting so the box keeps its prefab size regardless of the
				// frame's scale.
				trans.localScale = Vector3.one;
			}
		}
	}

	// hide buttons animates the buttonObject out and turns off relays (colliders)
	// Again, this does not mean that the buttons will be active the whole time, see the graded animation
	public void HideButtons(bool withAnimation){
		gridSelected = false;
		animateButtonsIn = false;
		animateButtonsOut = true;
		CurrentButtonsInteractive(false);
		// Rescales the timer from show time to hide time so the hide animation starts at the same
		// visual point. Example: fully shown, 0.25 * 0.18 / 0.25 = 0.18, which equals
		// buttonHideTime.
		buttonTimer *= buttonHideTime / buttonShowTime;
		if(mazeEditor) StartCoroutine(AnimateButtonsOut(editButtonObject, editButtonGraphics, editButtons, withAnimation));
		else{
			if(gridOccupied[indexG]){
				HideRangeIndicator();
				StartCoroutine(AnimateButtonsOut(sellButtonObject, sellButtonGraphics, sellButtons, withAnimation));
			}
			else StartCoroutine(AnimateButtonsOut(buyButtonObject, buyButtonGraphics, buyButtons, withAnimation));
		}
	}

	// Pipe into the ghostScript and ShowHideRoutine(bool)
	// Electric towers may cause multiple ghost range indicators
	public void ShowRangeIndicator(){
		// Non-electric towers have one indicator indexed by attack number. Electric towers may
		// show several, taken from rangeIndicators starting at Damage.electricA, one per active
		// partner.
		if(((towerInfo)gridTower[indexG]).attackNumber < Damage.electricA){
			numRangeIndicators = 0;
			currentRangeIndicators[0] = rangeIndicators[((towerInfo)gridTower[indexG]).attackNumber];
			currentRangeIndicators[0].SetRangeColor(CurrentTowerColor(gridTower[indexG]));
			currentRangeIndicators[0].SetTransform(groundMarkTransform.position, Quaternion.identity);
			currentRangeIndicators[0].SetGhostRangeActive(false, true);
			currentRangeIndicators[0].ZeroFade();
			currentRangeIndicators[0].StartCoroutine(currentRangeIndicators[0].ShowHideRoutine(true));
		}
		else{
			elecButtonScript.FindPartners(indexG, (towerInfo)gridTower[indexG]);
			// numRangeIndicators is the index of the last used slot, -1 when none, so
			// HideRangeIndicator loops to <= it. currentRangeIndicators holds 4 slots.
			numRangeIndicators = -1;
			for(int i = 0; i <= elecButtonScript.numGhosts; ++i){
				if(elecButtonScript.rangeActive[i]){
					++numRangeIndicators;
					currentRangeIndicators[numRangeIndicators] = rangeIndicators[Damage.electricA + numRangeIndicators];
					currentRangeIndicators[numRangeIndicators].SetRangeColor(elecButtonScript.rangeColors[i]);
					currentRangeIndicators[numRangeIndicators].SetTransform(elecButtonScript.ghostPositions[i], elecButtonScript.ghostRotations[i]);
					currentRangeIndicators[numRangeIndicators].SetGhostRangeActive(false, true);
					currentRangeIndicators[numRangeIndicators].ZeroFade();
					currentRangeIndicators[numRangeIndicators].StartCoroutine(currentRangeIndicators[numRangeIndicators].ShowHideRoutine(true));
				}
			}
		}
	}
	public void HideRangeIndicator(){
		for(int i = 0; i <= numRangeIndicators; ++i)
			currentRangeIndicators[i].StartCoroutine(currentRangeIndicators[i].ShowHideRoutine(false));
		numRangeIndicators = -1;
	}

	// show buttons negates the hideButtons operations and also sets the buyTowerbutton to active
	// Again, this does not mean that the buttons will be active the whole time, see the graded animation
	public void ShowButtons(){
		gridSelected = true;
		indexG = indexC;
		animateButtonsOut = false;
		animateButtonsIn = true;
		// This part serves to track the GroundMark
		groundMarkTransform.localPosition = MazeGenerator.LocalPositionXZ(indexG);
		// Make the ground mark visible, the buttons will decorate themselves
		groundMarkRenderer.enabled = true;
		groundMarkParticles.emit = !mazeEditor;
		buttonParentObject.active = true;
		// Set the correct buttonObject to active and then make its graphics transition in
		if(sellButtonObject.active) sellButtonObject.SetActiveRecursively(false);
		if(buyButtonObject.active) buyButtonObject.SetActiveRecursively(false);
		if(editButtonObject.active) editButtonObject.SetActiveRecursively(false);
		HideRangeIndicator();
		if(mazeEditor){
			buttonTracking.trackingPoint = groundMarkTransform.position;
			StartCoroutine(AnimateButtonsIn(editButtonObject, editButtonGraphics, editButtons));
		}
		else{
			if(gridOccupied[indexG]){
				ShowRangeIndicator();
				// Make sure buyTowerGraphics are not active
				if(buyButtonGraphics.enabled) buyButtonGraphics.enabled = false;
				if(buyButtonRelays.active) buyButtonRelays.SetActiveRecursively(false);
				// Adjust the button's transform, for better spread ...
				buttonTracking.trackingPoint = groundMarkTransform.position + sellButtonsOffset * Vector3.up;
				StartCoroutine(AnimateButtonsIn(sellButtonObject, sellButtonGraphics, sellButtons));
			}
			else{
				if(sellButtonGraphics.enabled) sellButtonGraphics.enabled = false;
				if(sellButtonRelays.active) sellButtonRelays.SetActiveRecursively(false);
				buttonTracking.trackingPoint = groundMarkTransform.position;
				StartCoroutine(AnimateButtonsIn(buyButtonObject, buyButtonGraphics, buyButtons));
			}
		}
	}

	// Animates the given buttons in
	public IEnumerator AnimateButtonsIn(GameObject buttonObject, GUITexture buttonGraphics, buttonScript[] currButtons){
		buttonGraphics.enabled = true;
		buttonObject.SetActiveRecursively(true);
		buttonTimer = 0.0f;
		// The groundMark's tranform will only update in ShowButtons()
		Vector3 lerpScale = minInButton.localScale;
		while(buttonTimer < buttonShowTime && animateButtonsIn){
			buttonTimer += gameControllerScript.realTimeDelta;
			float t = RenteRa.EasyEase(Mathf.InverseLerp(0, buttonShowTime, buttonTimer));
			UpdateButtonProperties(buttonGraphics, currButtons, t, true, lerpScale);
			yield return null;
		}
		// Skipped if hiding started meanwhile. Setting animateButtonsOut prepares a later hide;
		// relays go live only once fully shown.
		if(animateButtonsIn){
			animateButtonsOut = true;
			buttonTimer = buttonShowTime;
			// Make sure this appears (t == 1.0f)
			UpdateButtonProperties(buttonGraphics, currButtons, 1.0f, true, lerpScale);
			CurrentButtonsInteractive(true);
		}
	}

	// Animate from wherever we are up to a certain timeStamp, but make sure no offset is introduced
	public IEnumerator AnimateButtonsOut(GameObject buttonObject, GUITexture buttonGraphics, buttonScript[] currButtons, bool withAnim){
		Vector3 lerpScale = minOutButton.localScale;
		while(buttonTimer > 0.0f && animateButtonsOut){
			buttonTimer -= gameControllerScript.realTimeDelta;
			float t = RenteRa.EasyEase(Mathf.InverseLerp(0, buttonHideTime, buttonTimer));
			UpdateButtonProperties(buttonGraphics, currButtons, t, withAnim, lerpScale);
			yield return null;
		}
		// ShowButtons clears animateButtonsOut, so a hide interrupted by a new selection never
		// disables the new buttons.
		if(animateButtonsOut){ // this is reset to false when we don't want to call it in the inner loop
			animateButtonsOut = false;
			buttonTimer = 0.0f;
			// Make sure this disappears
			UpdateButtonProperties(buttonGraphics, currButtons, 0.0f, withAnim, lerpScale);
			buttonGraphics.enabled = false;
			buttonObject.SetActiveRecursively(false);
			groundMarkRenderer.enabled = false;
			groundMarkParticles.emit = false;
			buttonParentObject.active = false;
		}
	}

	// Sets the ground mark, button graphics and button scale for the animation parameter t
	public void UpdateButtonProperties(GUITexture buttonGraphics, buttonScript[] currentButtons, float t, bool withAnim, Vector3 lerpScale){
		// Ground mark alpha is scaled from its original value, so t = 1 restores its prefab look.
		groundMarkColor.a = Mathf.Lerp(0.0f, originalMarkerAlpha, t);
		markerMaterial.SetColor ("_TintColor", groundMarkColor);
		buttonGraphics.color = Color.Lerp(Color.black, Color.gray, t);
		Color graphicsColor = buttonGraphics.color;
		// The background keeps at most 50% alpha, reached only at t = 1.
		graphicsColor.a = 0.5f * RenteRa.EaseIn(t);
		buttonGraphics.color = graphicsColor;
		buttonScript.maxAlpha = RenteRa.EaseIn(t);
		foreach(buttonScript bs in currentButtons){
			// Takes care of the colors too
			bs.HighlightButton();
		}
		if(withAnim) buttonParent.localScale = Vector3.Lerp(lerpScale, maxButton.localScale, t);
	}

	// get maze and make sure that difficulty is correctly loaded from its source ... use mazeInfoScript genericMaze
	public void PrepareRandomMazeInfo(){
		mazeInfo.initialCredit = genericMaze.initialCredit;
		mazeInfo.mazeDifficulty = mazeInfo.randomDifficulty;
	}

	// Function for risingDifficulty
	public float EaseInDifficulty(float n){
		// Rises from 0 toward 1 as n grows: n = 1 gives about 0.63, n = 3 about 0.95. This ramps
		// up the early Unlimited waves.
		return (1.0f - Mathf.Exp(-1.0f * n));
	}


	// This function keeps spawning shuffled waves while the round is being played
	public IEnumerator SpawnEnemiesUnlimited(int round){
		int numMazes;
		// Set the generic wave list in mazeInfo if we are not in the tutorial
		if(notTutorial){
			PrepareRandomMazeInfo(); // Prepare the difficulty for the maze length difficulty calc
			numMazes = genericMaze.waveList.Length;
			// The demo uses at most demoWaveNum - 1 shuffled waves per pass. EndDemo stops the
			// game once waveNum reaches demoWaveNum.
			if(gameControllerScript.demo) numMazes = Mathf.Min(numMazes, demoWaveNum - 1);
		}
		else numMazes = mazeInfo.waveList.Length;
		// Continue while we are still playing
		while(playing && currentRound == round){
			if(notTutorial){
				if(gameControllerScript.demo){
					// In the demonstration, we just play some early waves
					waveScript[] shortDemoArray = new waveScript[numMazes];
					for(int i = 0; i < numMazes; ++i) shortDemoArray[i] = genericMaze.waveList[i];
					mazeInfo.waveList = ShuffleWaves(shortDemoArray, numMazes);
				}
				else mazeInfo.waveList = ShuffleWaves(genericMaze.waveList, numMazes);
			}
			// Just shuffle the maze's own list in the tutorial
			else mazeInfo.waveList = ShuffleWaves(mazeInfo.waveList, numMazes);
			foreach(waveScript wave in mazeInfo.waveList){
				// Increments currentWave
				++waveNum;
				if(EndDemo()) yield break;
				// Update the UI
				waveInd.text = waveNum.ToString();
				// Store the maze position in its preferences information
				if(notTutorial && waveNum > PlayerPrefs.GetInt(mazeInfo.mazeName+"Unlimited", 0)) PlayerPrefs.SetInt(mazeInfo.mazeName+"Unlimited", waveNum);
				// Need to store the bastoid amount of enemy groups in an array, will be defined by wave object
				Array amountPerGroup = new Array();
				foreach(GameObject bastoid in wave.bastoids){amountPerGroup.Add(((Pathwalk)bastoid.GetComponent(typeof(Pathwalk))).NumberOfBastoids(true));}
				int totalBastoids = wave.bastoids.Length;
				// Unlimited difficulty also scales with the maze length factor and the wave-count
				// ease-in; Original mode passes wave.difficulty unchanged.
				float thisWaveDifficulty = mazeLengthDifficultyFactor * wave.difficulty * EaseInDifficulty(waveNum);
				// Only the first group's size is used to estimate the whole wave's enemy count for
				// the displayed per-enemy credit. wave.bastoids must not be empty.
				yield return StartCoroutine(WaveStart(wave, thisWaveDifficulty, totalBastoids * (int)amountPerGroup[0], round));
				// Each nested wave phase can end on game over or a new round; the check after
				// every phase keeps stale coroutines from continuing.
				if(!playing || currentRound != round) yield break;
				yield return StartCoroutine(WaveDetails(wave, thisWaveDifficulty, totalBastoids, (int[])amountPerGroup.ToBuiltin(typeof(int)), round));
				if(!playing || currentRound != round) yield break;
				if(bossWave) yield return StartCoroutine(AfterBossWave(wave, round));
				else yield return StartCoroutine(AfterRegularWave(round));
				if(!playing || currentRound != round) yield break;
			}
		}
	}

	public IEnumerator SpawnEnemiesOriginal(int round){
		int numMazes = mazeInfo.waveList.Length;
		foreach(waveScript wave in mazeInfo.waveList){
			++waveNum;
			if(EndDemo()) yield break;
			waveInd.text = waveNum.ToString() + "/" + numMazes.ToString();
			// Store the furthest wave reached in the preferences
			if(waveNum > PlayerPrefs.GetInt(mazeInfo.mazeName, 0)) PlayerPrefs.SetInt(mazeInfo.mazeName, waveNum);
			Array amountPerGroup = new Array();
			foreach(GameObject bastoid in wave.bastoids){amountPerGroup.Add(((Pathwalk)bastoid.GetComponent(typeof(Pathwalk))).NumberOfBastoids(false));}
			int totalBastoids = wave.bastoids.Length;
			yield return StartCoroutine(WaveStart(wave, wave.difficulty, totalBastoids * (int)amountPerGroup[0], round));
			if(!playing || currentRound != round) yield break;
			yield return StartCoroutine(WaveDetails(wave, wave.difficulty, totalBastoids, (int[])amountPerGroup.ToBuiltin(typeof(int)), round));
			if(!playing || currentRound != round) yield break;
			// The final wave of Original mode always gets the boss ending, so it waits for every
			// enemy to be cleared before the game is declared complete.
			if(bossWave || waveNum == numMazes) yield return StartCoroutine(AfterBossWave(wave, round));
			else yield return StartCoroutine(AfterRegularWave(round));
			if(!playing || currentRound != round) yield break;
		}
		// Consider the game "complete" if all the waves have been evaluated
		gameComplete = true;
		// Indicate we finished ALL waves of the original mode
		PlayerPrefs.SetInt(mazeInfo.mazeName, numMazes+1);
		StartCoroutine(EndGame());
	}

	// This function holds the beginning of wave information for a given wave
	public IEnumerator WaveStart(waveScript wave, float waveDifficulty, int bastoidAmount, int round){
		// Could be a boss wave
		if(wave.bossWave){
			bossWave = true;
			alarmObject.SetActiveRecursively(true);
			menuController.RememberCurrentTrack();
			if(!gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack) && !gameControllerScript.IsTrackPlaying(gameControllerScript.bossTrack)) menuController.SelectTrack(gameControllerScript.bossTrack);
		}
		// Just turn our alarm off
		else if(bossWave){
			bossWave = false;
			if(gameControllerScript.IsTrackPlaying(gameControllerScript.bossTrack)) menuController.SelectTrackFromMemory();
			currentMazeGraphics.StartCoroutine(currentMazeGraphics.FadeBackground(false, transitionTime));
		}
		// Only the first bastoid is checked for the displayed values
		Pathwalk aRandomBastoidPathwalkScript = (Pathwalk)wave.bastoids[0].GetComponent(typeof(Pathwalk));
		// Changes for difficulty
		if(waveNum == 1) workingEarnedCredit = (int)TotalCreditReceived(0.0f);
		else workingEarnedCredit = totalCreditEarned;
		float actualDifficulty = waveDifficulty * MazeDifficulty(waveNum);
		waveInfoBox.enemyHP = RenteRa.GameRounding(Pathwalk.AdjustedHP(actualDifficulty, aRandomBastoidPathwalkScript.spacing,
			aRandomBastoidPathwalkScript.moveSpeed, aRandomBastoidPathwalkScript.difficulty)).ToString();
		// Determine cash amount per bastoid
		float enemyCredit = creditSplitRatio * wave.creditFactor * CreditDerivative(waveNum)/bastoidAmount;
		waveInfoBox.enemyCredit = RenteRa.GameRounding(enemyCredit).ToString();
		// The speed of the character's animation
		trackAnimation.animationSpeed = aRandomBastoidPathwalkScript.animToSpeedRatio * aRandomBastoidPathwalkScript.moveSpeed;
		// waveInfoBox state controls what is entered into the box, this is done exclusively here
		SwapDisplayBox(wave.displayBox);
		yield return null;
		// Make sure we are still playing & we haven't triggered a next maze
		if(!playing || currentRound != round) yield break;
		// The tutorial does not use the countdown
		if(notTutorial){
			// Reset the counter, and make sure it has the right value
			Countdown.cd.ResetCounter(mazeInfo.countdownTime);
			yield return Countdown.cd.StartCoroutine(Countdown.cd.ZoomCounter(true));
			if(!playing || currentRound != round) yield break;
		}
		// mazeInfo.initialCredit arrives at the first wave
		if(waveNum == 1){
			StartCoroutine(AdjustCredit(mazeInfo.initialCredit - credit, Vector3.zero, false, true));
			totalCreditEarned = mazeInfo.initialCredit;
		}
		else{
			// Split the totals, part now and part at elimination
			float addedCredit = (1.0f - creditSplitRatio) * wave.creditFactor * CreditDerivative(waveNum);
			StartCoroutine(AdjustCredit(Mathf.Max(0, Mathf.RoundToInt(addedCredit)), Vector3.zero, false, true));
		}
		// Start wave button can be pressed
		menuController.EnableStartButton(true);
		startWave = true;
		// Wait until the wave is started
		while(startWave && playing && currentRound == round){
			yield return null;
		}
		startWave = false;
		menuController.EnableStartButton(false);
		if(notTutorial) Countdown.cd.StartCoroutine(Countdown.cd.ZoomCounter(false));
	}

	// Coroutine to spawn bastoids
	// This function handles the intermediate groups
	public IEnumerator WaveDetails(waveScript wave, float waveDifficulty, int bastoidTotal, int[] numberBastoids, int round){
		GameObject newBastoid = null;
		float spread;
		float entryTime;
		// Fade to dark solution
		if(bossWave) currentMazeGraphics.StartCoroutine(currentMazeGraphics.FadeBackground(true, transitionTime));
		int bastIndex = 0;
		float actualDifficulty = waveDifficulty * MazeDifficulty(waveNum);
		foreach(GameObject bastoid in wave.bastoids){
			Vector3 growth = spawnEffectScript.EffectSize(bastoid);
			Pathwalk thisBastScript = (Pathwalk)bastoid.GetComponent(typeof(Pathwalk));
			// Use a customized sound if the bastoid has one
			if(thisBastScript.startSound) thisAudio.PlayOneShot(thisBastScript.startSound);
			else thisAudio.PlayOneShot(waveStartSound);
			// Keep track of the move speed defined for this group
			lastMoveSpeed = thisBastScript.moveSpeed;
			// Credit separation occures equally among the groups and bastoids
			float enemyCredit = creditSplitRatio * wave.creditFactor * CreditDerivative(waveNum)/(bastoidTotal*numberBastoids[bastIndex]);
			// Iterate over each bastoid and instantiate the same thing numberBastoids[i] times
			for(int n = 0; n < numberBastoids[bastIndex]; ++n){
				// Lateral offset across the path in units of pathWidth, from -0.5 to 0.5, so
				// enemies stay within the path width.
				spread = Random.Range(-0.5f, 0.5f);
				// Scattered groups use a randomized gap; others get a fixed gap and a spread cut
				// to a tenth, so they walk nearly in line.
				if(thisBastScript.scattered) entryTime = RenteRa.RandomPause(thisBastScript.spacing / lastMoveSpeed);
				else{
					spread *= 0.1f;
					entryTime = thisBastScript.spacing / lastMoveSpeed;
				}
				int route = mazeInfo.ChooseRandomRoute();
				// Calculate the position of the instantiated thing when it spawns at the maze entry gateway
				Vector3 spawnPos = mazeInfo.startMarkerTransform.position +
					spread * pathWidth * mazeInfo.startMarkerTransform.TransformDirection(Vector3.right);
				spawnPos.y = thisBastScript.verticalOffset;
				newBastoid = (GameObject)Instantiate(spawnInObject, spawnPos, mazeInfo.startMarkerTransform.rotation);
				// spawnEffectScript object
				spawnEffectScript thisSpawnScript = (spawnEffectScript)newBastoid.GetComponent(typeof(spawnEffectScript));
				thisSpawnScript.StartCoroutine(thisSpawnScript.ActivateEffect(entryTime, growth, lastMoveSpeed));
				// The spawn effect plays first; the enemy is created only after effectTime, at the
				// same position.
				yield return new WaitForSeconds(thisSpawnScript.effectTime);
				if(!playing || currentRound != round) yield break;
				// Activate them at the position of the FX prefab
				newBastoid = (GameObject)Instantiate(bastoid, spawnPos, mazeInfo.startMarkerTransform.rotation);
				Pathwalk pathScript = (Pathwalk)newBastoid.GetComponent(typeof(Pathwalk));
				Vector3 aimVector = mazeInfo.startMarkerTransform.TransformDirection(Vector3.forward);
				pathScript.StartCoroutine(pathScript.Initialize(aimVector, aimVector, route, mazeInfo.startIndex, actualDifficulty, enemyCredit, growth, false));
				thisSpawnScript.StartCoroutine(thisSpawnScript.TrackTransform(pathScript));
				// Remaining gap after the effect, so the interval between enemies stays entryTime
				// in total. It is floored at 0 when the effect is longer than the gap.
				yield return new WaitForSeconds(Mathf.Max(0.0f, entryTime - thisSpawnScript.effectTime));
				if(!playing || currentRound != round) yield break;
			}
			// Wait for the proper length of time before spawning the next group
			++bastIndex;
			// Gaps are distances divided by speed, so faster groups follow each other sooner. A
			// moveSpeed of 0 would divide by zero.
			yield return new WaitForSeconds(thisBastScript.groupSpacing / lastMoveSpeed);
			if(!playing || currentRound != round) yield break;
		}
	}
	// Waits for the countdown time or until all enemies are gone
	public IEnumerator AfterRegularWave(int round){
		float waitTime = mazeInfo.countdownTime;
		float timer = 0.0f;
		// Uses scaled time, so the countdown between waves stops while paused. The wait ends early
		// once all enemies are gone.
		while(timer < waitTime && enemyListScript.aliveEnemyCount != 0 && playing && currentRound == round){
			timer += Time.deltaTime;
			yield return null;
		}
		if(playing && currentRound == round)
			yield return new WaitForSeconds(transitionTime / lastMoveSpeed);
	}

	// Waits until the boss wave is cleared, then brings the time scale back up
	public IEnumerator AfterBossWave(waveScript wave, int round){
		float parameter;
		float lerpParam;
		while(enemyListScript.aliveEnemyCount != 0 && playing && currentRound == round){
			yield return null;
		}
		// Slow time recovery only if no enemy reached the end of the maze
		if(!reachedEndOfMaze){
			parameter = 0.0f;
			while(parameter < wave.bossExplosionDelay && playing && currentRound == round){
				if(!paused){
					// Dividing by timeScaleFactor turns real time into game time at normal speed,
					// so bossExplosionDelay does not depend on the speed setting. The time scale
					// eases from slowTimeScale back to 1.
					parameter += gameControllerScript.realTimeDelta / gameControllerScript.timeScaleFactor;
					lerpParam = Mathf.InverseLerp(0.0f, wave.bossExplosionDelay, parameter);
					gameControllerScript.AdjustTimeScale(Mathf.Lerp(slowTimeScale, 1.0f, RenteRa.EaseIn(lerpParam)));
				}
				yield return null;
			}
		}
	}

	// Check for the demo ending condition
	public bool EndDemo(){
		if(gameControllerScript.demo && waveNum >= demoWaveNum){
			gameComplete = true;
			StartCoroutine(EndGame());
			return true;
		}
		else return false;
	}
	// Sets the shaders of all towers and missiles
	public void SetTowerShaders(bool state){
		int haveCount = 0;
		foreach(bool b in gridOccupied){
			if(b) ((towerInfo)gridTower[haveCount]).SetShader(state);
			++haveCount;
		}
		foreach(ballisticMissileScript mt in ballisticSiloScript.currentMissileList){
			if(mt){mt.SetShader(state);}
		}
	}

	// Enter first person view ... enable HUD elements and take a coroutine look at it
	public IEnumerator EnterFirstPersonView(int nextIndexG){
		fpsView = true;
		++fpsViewIndex;
		if(fpsTransitionComplete){
			Screen.showCursor = false;
			Screen.lockCursor = true;
			// Get a fresh rotateCameraIndex in order to stop the keyboard rotation
			++rotateCameraIndex;
			StartCoroutine(FadeCursorLight(false));
			menuController.EnableMenuButton(false);
			menuController.EnableViewButton(false);
			if(!notTutorial) menuController.ShowTutorial(false);
			OffBoard(true);
			// Provide a way to enter first person view on non-selected towers
			if(nextIndexG != -1) indexG = nextIndexG;
			SetTowerShaders(true);
			((towerInfo)gridTower[indexG]).EnterFirstPersonView();
			// Set up the HUD, so the player can see their crosshair, changes by tower
			useAngleIndicator = ((towerInfo)gridTower[indexG]).hudIndex != ballisticSiloScript.siloHUDIndex;
			fpsHUDObjects[((towerInfo)gridTower[indexG]).hudIndex].SetActiveRecursively(true);
			currentMaxAimerOpacity = fpsHUDMaxOpacities[((towerInfo)gridTower[indexG]).hudIndex];
			currentHUDAnimation = fpsHUDObjects[((towerInfo)gridTower[indexG]).hudIndex].animation;
			currentHUDAnimation.Play();
			if(useAngleIndicator) angleIndicatorScript.ai.gameObject.SetActiveRecursively(true);
			// The animation is driven by the transition, not by time
			foreach(AnimationState forEachState in currentHUDAnimation){
				forEachState.enabled = true;
				forEachState.speed = 0.0f;
			}
			++updateHUDIndex;
			StartCoroutine(UpdateHUDOpacity(updateHUDIndex));
		}
		else ((towerInfo)gridTower[indexG]).ReEnteringFPV(); // Tower is animated in reverse order
		// Transition flag must be flicked before coroutine can be started
		fpsTransitionComplete = false;
		Vector3 initialCamPos = camHolderTransform.position;
		Quaternion initialCamRot = camHolderTransform.rotation;
		// Starts from the current fpsTimer, so re-entering during an exit continues from the
		// partial progress.
		float initialTime = fpsTimer;
		while(fpsTimer < transitionTime && fpsView && !fpsTransitionComplete){
			fpsTimer += gameControllerScript.realTimeDelta;
			float lerpT = Mathf.InverseLerp(initialTime, transitionTime, fpsTimer);
			TransitionCamera(initialCamPos, initialCamRot, ((towerInfo)gridTower[indexG]).fpsTransform.position, ((towerInfo)gridTower[indexG]).fpsTransform.rotation, RenteRa.EasyEase(lerpT));
			yield return null;
		}
		// If we haven't left after the full time has passed
		if(fpsView && !fpsTransitionComplete){
			fpsTransitionComplete = true;
			fpsTimer = transitionTime;
			// After arrival the camera is parented to the tower's view transform and follows it.
			camHolderTransform.parent = ((towerInfo)gridTower[indexG]).fpsTransform;
			camHolderTransform.localPosition = Vector3.zero;
			camHolderTransform.localRotation = Quaternion.identity;
			((towerInfo)gridTower[indexG]).MouseLook(true);
			if(!notTutorial) menuController.ShowFPSTutorial(true);
		}
	}

	// Same approach as the enter function, but don't you dare go backwards on the transition
	public IEnumerator ExitFirstPersonView(){
		// Exitting mandates resetting some bools
		if(fpsView && fpsTransitionComplete){
			((towerInfo)gridTower[indexG]).MouseLook(false);
			if(!notTutorial) menuController.ShowFPSTutorial(false);
		}
		fpsView = false;
		++fpsViewIndex;
		fpsTransitionComplete = false;
		Vector3 initialCamPos = camHolderTransform.position;
		Quaternion initialCamRot = camHolderTransform.rotation;
		float initialTime = fpsTimer;
		// Runs fpsTimer back to 0, mirroring the enter transition, and starts from wherever the
		// camera is now.
		while(fpsTimer > 0.0f && !fpsView && !fpsTransitionComplete){
			fpsTimer -= gameControllerScript.realTimeDelta;
			float lerpT = Mathf.InverseLerp(0.0f, initialTime, fpsTimer);
			TransitionCamera(originalCamMarker.position, originalCamMarker.rotation, initialCamPos, initialCamRot, RenteRa.EasyEase(lerpT));
			yield return null;
		}
		if(!fpsView && !fpsTransitionComplete){
			fpsTransitionComplete = true;
			fpsTimer = 0.0f;
			camHolderTransform.parent =originalCamMarker;
			camHolderTransform.localPosition = Vector3.zero;
			camHolderTransform.localRotation = Quaternion.identity;
			camHolderTransform.localScale = Vector3.one;
			SetTowerShaders(false);
			currentHUDAnimation.Stop();
			++updateHUDIndex;
			fpsHUDObjects[((towerInfo)gridTower[indexG]).hudIndex].SetActiveRecursively(false);
			if(useAngleIndicator) angleIndicatorScript.ai.gameObject.SetActiveRecursively(false);
			Screen.lockCursor = false;
			Screen.showCursor = true;
			menuController.EnableMenuButton(true);
			menuController.EnableViewButton(cameraIsRotated);
			if(!notTutorial) menuController.ShowTutorial(true);
			if(playing) StartCoroutine(KeyboardRotateCamera());
		}
	}
	public IEnumerator FadeHUDOnPause(int callIndex){
		// Adjust the value of the maxHUDOpacity, to fade appropriately on pause
		float current = maxHUDOpacity;
		// Moves maxHUDOpacity toward 0 while paused and toward 1 otherwise, at pauseHUDFadeRate
		// per real-time second (0.5 s at 2.0).
		if(paused){
			while(current > 0.0f && callIndex == fadeHUDOnPauseIndex){
				current -= pauseHUDFadeRate * gameControllerScript.realTimeDelta;
				maxHUDOpacity = Mathf.Clamp01(current);
				yield return null;
			}
		}
		else{
			while(current < 1.0f && callIndex == fadeHUDOnPauseIndex){
				current += pauseHUDFadeRate * gameControllerScript.realTimeDelta;
				maxHUDOpacity = Mathf.Clamp01(current);
				yield return null;
			}
		}
	}

	// Moves the camera between the two transforms and fades the towers and the HUD accordingly
	public void TransitionCamera(Vector3 startPos, Quaternion startRot, Vector3 endPos, Quaternion endRot, float lerpT){
		camHolderTransform.position = Vector3.Slerp(startPos, endPos, lerpT);
		camHolderTransform.rotation = Quaternion.Slerp(startRot, endRot, lerpT);
		// Toggle on and off all trans objects
		float t = Mathf.InverseLerp(0.0f, transitionTime, fpsTimer);
		float opacity = Mathf.Lerp(1.0f, towerTransparency, t);
		// Other towers fade out faster than the camera moves: with towerFadeRate 1.25 they vanish
		// at 80% of the transition.
		float fadeOpacity = Mathf.Clamp01(1.0f - towerFadeRate * t);
		int haveCount = 0;
		foreach(bool b in gridOccupied){
			if(b) ((towerInfo)gridTower[haveCount]).SetTransparency(opacity, fadeOpacity, haveCount == indexG);
			++haveCount;
		}
		foreach(ballisticMissileScript mt in ballisticSiloScript.currentMissileList){
			if(mt){mt.SetTransparency(opacity, fadeOpacity, mt == ballisticSiloScript.fpsMisControl);}
		}
		float pullBack = RenteRa.EaseIn(t);
		foreach(AnimationState as1 in currentHUDAnimation) as1.normalizedTime = pullBack;
		fpsHUDOpacity = RenteRa.EaseIn(pullBack);
	}

	// Color of the main material of a tower, gray if there is none
	public static Color CurrentTowerColor(object theTower){
		Color towerColor;
		transparencyControl tower = (transparencyControl)theTower;
		if(tower.towerRenderers.Length > 0){
			Material[] materials = tower.towerRenderers[0].sharedMaterials;
			// Falls back to gray when the main material index is out of range or the tower has no
			// renderers.
			if(materials.Length > tower.mainMaterialIndex) towerColor = materials[tower.mainMaterialIndex].color;
			else towerColor = Color.gray;
		}
		else towerColor = Color.gray;
		return towerColor;
	}

	// Figure out the colors we need to change in the FPSHUD first
	public IEnumerator UpdateHUDOpacity(int callIndex){
		Color initialColor, oppColor;
		initialColor = CurrentTowerColor(gridTower[indexG]);
		fpsHUDMaterial.color = initialColor;
		if(useAngleIndicator) angleIndicatorScript.ai.SetTextureColor(initialColor);
		// The attack and exit charge colors use the inverse of the tower color.
		oppColor = Color.white - initialColor;
		// As long as we are still in the view, maintain our display
		while(callIndex == updateHUDIndex){
			// HUD opacity combines pause fade (never below minHUDOpacity) with the transition
			// fade.
			float fadeOpacity = Mathf.Lerp(minHUDOpacity, 1.0f, maxHUDOpacity) * fpsHUDOpacity;
			float reticleOpacity = fadeOpacity * Mathf.Lerp(minHUDOpacity, 1.0f, angleIndicatorScript.chargeLevel);
			float thisAlpha = currentMaxAimerOpacity * fadeOpacity;
			fpsHUDMaterial.color = new Color(fpsHUDMaterial.color.r, fpsHUDMaterial.color.g, fpsHUDMaterial.color.b, thisAlpha);
			if(useAngleIndicator){
				angleIndicatorScript.ai.SetTextureOpacity(fadeOpacity);
				initialColor.a = reticleOpacity;
				angleIndicatorScript.ai.SetLockColor(initialColor);
				// The attack color here is still the opposite of the lock color
				oppColor.a = fadeOpacity;
				angleIndicatorScript.ai.SetAttackChargeColor(oppColor);
				oppColor.a = fpsHUDOpacity;
				angleIndicatorScript.ai.SetExitChargeColor(oppColor);
			}
			yield return null;
		}
	}

	// Function to change global game state and indicate that we have a broken defences, causing a loss of health
	public void EnemyLeak(int num){
		// Clamps lives to 0..lives, so a leak never drives it negative and a negative num can
		// never raise it.
		int oldState = lives - num;
		lives = Mathf.Clamp(oldState, 0, lives);
		if(lives > -1) livesIndicator.text = lives.ToString();
		// Leaks might continue after the game is over, don't end the game 2x
		if(playing){
			if(num != 0){
				reachedEndOfMaze = true;
				thisAudio.PlayOneShot(lifeLostSound);
			}
			// The game is over when lives reach exactly 0; EndGame clears playing, so this fires
			// only once.
			if(lives == 0){
				gameOver = true;
				StartCoroutine(EndGame());
			}
		}
	}

	// Ends the current game and returns to the maze selection
	public IEnumerator EndGame(){
		// OffBoard is called once, by whichever call first clears playing.
		if(playing){
			playing = false;
			OffBoard(true);
		}
		// First person view is left before the board is cleared, so the camera is reparented back
		// first.
		if(fpsView) yield return StartCoroutine(ExitFirstPersonView());
		// UserPause toggles, so calling it while paused unpauses and restores the time scale and
		// sounds.
		if(paused) UserPause();
		Screen.showCursor = false;
		StartCoroutine(FadeCursorLight(false));
		// Clear the board and return to the menu
		StartCoroutine(MazeInitialize());
	}

	// Handle the pausing the game procedures
	public void UserPause(){
		// Toggles instead of setting a value, so callers must pair the calls. EndGame calls it
		// only while paused.
		paused = !paused;
		gameControllerScript.AdjustTimeScale(gameControllerScript.timeScaleFactor);
		// A new index makes any earlier HUD fade stop, so the latest pause state wins.
		++fadeHUDOnPauseIndex;
		StartCoroutine(FadeHUDOnPause(fadeHUDOnPauseIndex));
		if(paused){
			// Pause every playing sound, except the music and the buttons
			foreach(AudioSource aSource in Object.FindObjectsOfType(typeof(AudioSource))){
				if(aSource.isPlaying && aSource != gameControllerScript.gc.musicSource && aSource != menuController.buttonSource){
					aSource.Pause();
					playingAudioList.Add(aSource);
				}
			} 
		}
		else{
			foreach(AudioSource aSource in playingAudioList){
				// Sources destroyed during the pause are skipped by the null check.
				if(aSource) aSource.Play();
			}
			playingAudioList.Clear();
		}
		// Update the pause button
		menuController.UpdatePauseButton(paused);
		gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.FadeVolume(paused, mainAudioListener));
		if(startWave) menuController.EnableStartButton(!paused);
	}

	// Rotate camera with the mouse while the button is held, taking the sensitivity into consideration
	// Now includes the double-click filter, a double click resets the camera
	public IEnumerator MouseRotate(){
		if(canMouseRotate){
			rotatingCamera = true;
			Screen.showCursor = false;
			StartCoroutine(FadeCursorLight(false));
			// Routine that regulates the coroutine
			++rotateCameraIndex;
			int rotateIndex = rotateCameraIndex;
			float clickTimer = 0.0f;
			// Ends when the button is released or a newer rotation claims the index.
			while(Input.GetButton("Fire1") && rotateIndex == rotateCameraIndex){
				float mouseX = Input.GetAxis("Mouse X");
				float mouseY = Input.GetAxis("Mouse Y");
				if(!Mathf.Approximately(mouseX, 0.0f) || !Mathf.Approximately(mouseY, 0.0f)){
					cameraIsRotated = true;
					menuController.EnableViewButton(true);
					rotationX += mouseX * relXSensitivity * accelLookScript.sensitivity;
					rotationY += mouseY * relYSensitivity * accelLookScript.sensitivity;
					SetRotation();
				}
				yield return null;
				clickTimer += gameControllerScript.realTimeDelta;
			}
			// A second click within the double click time resets the camera
			while(clickTimer < doubleClickTime && rotateIndex == rotateCameraIndex){
				if(Input.GetButtonDown("Fire1")) StartCoroutine(ResetPivot(true));
				else yield return null;
				clickTimer += gameControllerScript.realTimeDelta;
			}
			if(rotateIndex == rotateCameraIndex){
				Screen.showCursor = true;
				rotatingCamera = false;
				StartCoroutine(KeyboardRotateCamera());
			}
		}
	}

	// Really just centers the camera
	public IEnumerator ResetPivot(bool revealCursor){
		++rotateCameraIndex;
		rotatingCamera = cameraIsRotated;
		if(cameraIsRotated){
			cameraIsRotated = false;
			menuController.EnableViewButton(false);
			Screen.showCursor = false;
			StartCoroutine(FadeCursorLight(false));
			OffBoard(false);
			Vector3 camBeginPosition = cameraPivotY.TransformDirection(Vector3.forward);
			Vector3 camEndPosition   = ghostPivot.TransformDirection(Vector3.forward);
			// The duration is proportional to the angle between the two directions
			float duration = inverseSpeed * Vector3.Angle(camEndPosition, camBeginPosition);
			float counter = 0.0f;
			while(counter < duration){
				counter += gameControllerScript.realTimeDelta;
				float t = RenteRa.EasyEase(Mathf.InverseLerp(0.0f, duration, counter));
				// Slerps from the current rotation each frame, so the motion eases in on top of
				// the curve; the exact target is set after the loop.
				cameraPivotY.rotation = Quaternion.Slerp(cameraPivotY.rotation, ghostPivot.rotation, t);
				yield return null;
			}
			cameraPivotY.rotation = ghostPivot.rotation;
			// The marker is unparented while the pivots are reset so it keeps its world pose, then
			// reattached.
			originalCamMarker.parent = null;
			rotationX = 180.0f; // Right arrow and up arrow
			rotationY = pivotYAngle;
			SetRotation();
			originalCamMarker.parent = cameraPivotY;
			Screen.showCursor = revealCursor;
			rotatingCamera = false;
		}
		if(playing) StartCoroutine(KeyboardRotateCamera());
	}

	// This function is here so that ResetCamera() is useful and modular for the same purpose in other contexts
	public void SetRotation(){
		// init of the camera angle clamping
		rotationX = ClampAngle(rotationX, minimumX, maximumX);
		cameraPivotX.localRotation = Quaternion.AngleAxis(rotationX, Vector3.up);
		rotationY = ClampAngle(rotationY, minimumY, maximumY);
		cameraPivotY.localRotation = Quaternion.AngleAxis(rotationY, -Vector3.right);
	}

	public float ClampAngle(float angle, float min, float max){
		// Wraps a single turn into -360..360 before clamping; larger overshoots are only clamped.
		if(angle < -360) angle += 360; if(angle > 360) angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}

	// Dims or brightens the camera light according to the number of towers
	public IEnumerator AdjustLevelLight(float amount){
		float currentTime = 0.0f;
		while(currentTime < lightAdjustTime){
			adjustingLight = true;
			// Grows numTowersOnScreen by amount * lightAdjustRate over lightAdjustTime
			// (1/lightAdjustRate), so each call adds about amount in total. Light falls off
			// exponentially: 60 towers with cameraLightFade 60 give about 37% of the original.
			numTowersOnScreen += amount * lightAdjustRate * gameControllerScript.realTimeDelta;
			cameraLight.intensity = origCamLightIntensity * Mathf.Exp(-numTowersOnScreen/cameraLightFade);
			currentTime += gameControllerScript.realTimeDelta;
			yield return null;
		}
		adjustingLight = false;
		// Waits a frame so overlapping calls can set adjustingLight again; only the last finishing
		// call rounds the count.
		yield return null;
		if(adjustingLight == false && playing){
			numTowersOnScreen = Mathf.Round(numTowersOnScreen);
			cameraLight.intensity = origCamLightIntensity * Mathf.Exp(-numTowersOnScreen/cameraLightFade);
		}
	}

	public void ShowEditorGrid(bool state){
		showGrid = state;
		editorGrid.enabled = state;
	}

	// Builds a tower at the ground mark position and charges its cost
	public static void BuildTower(GameObject tower){
		// Marks occupancy and records the tower before charging, so LateUpdate can read the tower
		// box on the next frame.
		gridOccupied[indexG] = true;
		Vector3 buildPosition = groundMarkTransform.position;
		GameObject hGO = (GameObject)Instantiate(tower, buildPosition, Quaternion.identity);
		gridTower[indexG] = hGO.GetComponent(typeof(towerInfo));
		((towerInfo)gridTower[indexG]).gridIndex = indexG;
		if(sc) {sc.StartCoroutine(sc.AdjustCredit(Damage.towerCost[((towerInfo)gridTower[indexG]).attackNumber] * -1, buildPosition, true, true)); sc.StartCoroutine(sc.AdjustLevelLight(1.0f));}
	}

	// Sells the selected tower and refunds part of its cost
	public static void SellTower(){
		// This property is reset when the tower has been removed
		gridAvailable[indexG] = false;
		gridOccupied[indexG] = false;
		StartSellTower((towerInfo)gridTower[indexG], false);
		// Refund is the cost times mazeInfo.towerSaleRatio, rounded by GameRounding.
		if(sc) {sc.StartCoroutine(sc.AdjustCredit(RenteRa.GameRounding(Damage.towerCost[((towerInfo)gridTower[indexG]).attackNumber] * mazeInfo.towerSaleRatio), ((towerInfo)gridTower[indexG]).transform.position, true, true)); sc.StartCoroutine(sc.AdjustLevelLight(-1.0f));}
	}

	// towerInfo.SellTower is a coroutine in some towers (fire, poison) and returns null in the others;
	// UnityScript started such calls itself.
	static void StartSellTower(towerInfo tower, bool upgrade){
		IEnumerator routine = tower.SellTower(upgrade);
		if(routine != null) tower.StartCoroutine(routine);
	}

	// Replaces the selected tower with its upgrade
	public static void UpgradeTower(int upgradeCost){
		Vector3 buildPosition = groundMarkTransform.position;
		// Needs to be reset until the old tower has been removed
		gridAvailable[indexG] = false;
		StartSellTower((towerInfo)gridTower[indexG], true);
		// The new tower is built in the UpgradeTowerRoutine()
		if(sc) {sc.StartCoroutine(sc.AdjustCredit(upgradeCost * -1, buildPosition, true, true)); sc.StartCoroutine(sc.UpgradeTowerRoutine(indexG, buildPosition, (GameObject)((towerInfo)gridTower[indexG]).upgradeTower));}
	}

	// Waits until the old tower has been removed, then builds the new one in its place
	public IEnumerator UpgradeTowerRoutine(int index, Vector3 buildPos, GameObject newTowerPrefab){
		// Waits until the old tower has cleared the tile. A game that ends meanwhile builds
		// nothing.
		while(!gridAvailable[index]){yield return null;}
		if(playing){
			GameObject newThing = (GameObject)Instantiate(newTowerPrefab, buildPos, Quaternion.identity);
			gridTower[index] = newThing.GetComponent(typeof(towerInfo));
			((towerInfo)gridTower[index]).gridIndex = index;
		}
	}

	// fade the cursor light in and out
	// called externally and internally
	public IEnumerator FadeCursorLight(bool state){
		// Same single-state pattern as FadeInLiteMark; the timer is shared, so a reversal
		// continues from the current brightness.
		if(fadeCursorLightState != state){ // update index if the state is different, cancel out any previous coroutine for crossover purposes
			fadeCursorLightState = state;
			++fadeCursorLightIndex;
			int fadeIndex = fadeCursorLightIndex;
			if(state){
				cursorLight.enabled = true;
				while(cursorTimer < lightFadeTime && fadeIndex == fadeCursorLightIndex){
					cursorTimer += gameControllerScript.realTimeDelta;
					UpdateCursorLight();
					yield return null;
				}
				if(fadeIndex == fadeCursorLightIndex) cursorTimer = lightFadeTime;
			}
			else{
				while(cursorTimer > 0.0f && fadeIndex == fadeCursorLightIndex){
					cursorTimer -= gameControllerScript.realTimeDelta;
					UpdateCursorLight();
					yield return null;
				}
				if(fadeIndex == fadeCursorLightIndex){// Unchanged
					cursorTimer = 0.0f;
					cursorLight.enabled = false;
				}
			}
		}
	}

	// Function is shared by both fade directions
	public void UpdateCursorLight(){
		float animationTime = Mathf.InverseLerp(0.0f, lightFadeTime, cursorTimer);
		cursorLight.intensity = Mathf.Lerp(0.0f, originalCursorIntensity, RenteRa.EasyEase(animationTime));
	}

	// This allows us credits that are either below or above zero
	public IEnumerator AdjustCredit(int amount, Vector3 worldPos, bool createIndicator, bool ignorePause){
		// intercept zero amounts, just update the credit display
		if(amount == 0) currencyScript.cs.UpdateCreditIndicator();
		// Only add to the totalCreditEarned if we earned it
		else{
			// Only gains count toward totalCreditEarned; purchases and upgrade costs never lower
			// it, and it feeds MazeDifficulty.
			if(amount > 0) totalCreditEarned += amount;
			if(createIndicator){
				GameObject creditIndicatorGO = (GameObject)Instantiate(creditIndObject, Vector3.zero, Quaternion.identity);
				creditIndScript creditIndConstructorScript = (creditIndScript)creditIndicatorGO.GetComponent(typeof(creditIndScript));
				creditIndConstructorScript.creditAmount = amount;
				creditIndConstructorScript.worldPosition = worldPos;
				creditIndConstructorScript.ignorePause = ignorePause;
			}
			if(!creditAudio.isPlaying){
				creditAudio.loop = true;
				creditAudio.Play();
			}
			credit += amount;
			// This approach allow the display to count smoothly over a CLAMPED amount of time
			++adjustCreditIndex;
			int counterIndex = adjustCreditIndex;
			// Counts from what is shown, not from the old credit, so an interrupted count-up
			// resumes smoothly toward the new total.
			int initialCredit = displayCredit;
			int thisIncrement = credit - initialCredit;
			// Add one so that we go from 0.0f at zero increment
			float finalTime = Mathf.Log10(Mathf.Abs(thisIncrement) * creditIncrementDelay + 1.0f);
			float currentTime = 0.0f;
			while(currentTime < finalTime && counterIndex == adjustCreditIndex){
				currentTime += gameControllerScript.realTimeDelta;
				float e = RenteRa.EasyEase(Mathf.InverseLerp(0.0f, finalTime, currentTime));
				displayCredit = initialCredit + Mathf.RoundToInt(thisIncrement * e);
				currencyScript.cs.UpdateCreditIndicator();
				// Fade the volume in while counting
				float oldVol = creditAudio.volume;
				creditAudio.volume = Mathf.Clamp(oldVol + thisVolVelocity * gameControllerScript.realTimeDelta, 0.0f, thisMaxVolume);
				yield return null;
			}
	
			// Only the newest call snaps the display to the exact total and stops looping;
			// superseded calls leave that to their successor.
			if(counterIndex == adjustCreditIndex){
				// truncate to the next value
				displayCredit = credit;
				currencyScript.cs.UpdateCreditIndicator();
				// Stop sound from looping when the current coroutine is finished
				creditAudio.loop = false;
			}
			while(creditAudio.isPlaying && counterIndex == adjustCreditIndex){
				yield return null;
			}
			// Volume is zeroed only after the last loop finishes, so the next credit change fades
			// in from silence.
			if(counterIndex == adjustCreditIndex) creditAudio.volume = 0.0f; // Reset the volume for the next play
		}
	}
	// Total credit received by wave n
	public float TotalCreditReceived(float n){
		// Quadratic credit schedule: a linear waveSlope term plus a triangular-number nonlinear
		// term. Example: with waveSlope 10, waveNonlinear 2 and initialCredit 100, wave 3 gives 30
		// + 100 + 2 * 0.5 * 3 * 2 = 136.
		return mazeInfo.waveSlope * n + mazeInfo.initialCredit +
			(mazeInfo.waveNonlinear * 0.5f * n * (n - 1.0f));
	}
	public float CreditDerivative(float n){
		// Credit added between wave n-1 and wave n. In the example above CreditDerivative(3) = 136
		// - 118 = 18, that is waveSlope + waveNonlinear * (n - 1).
		return (TotalCreditReceived(n) - TotalCreditReceived(n - 1.0f));
	}
	// This function takes care of applying the difficulty parameter
	public float MazeDifficulty(float n){
		// Ratio of credit actually earned to the credit the schedule predicts by the previous
		// wave, so players who collected more meet tougher enemies. Integer division is avoided
		// because TotalCreditReceived returns a float. A predicted total of zero gives a division
		// by zero.
		float creditRatio = ((workingEarnedCredit) / TotalCreditReceived(n-1.0f));
		// The half-wave offset evaluates the schedule midway between waves n-1 and n.
		return creditRatio * mazeInfo.mazeDifficulty * TotalCreditReceived(n - 0.5f);
	}

	// Ray from the camera slightly above the center of the view
	public static Ray CameraRay(){
		// Aims at 55% of the viewport height, slightly above the center.
		return (mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.55f, 0.0f)));
	}
	// Plays a clip at a position and returns the AudioSource playing it
	public static AudioSource PlayAudioClip(AudioClip theClip, Vector3 audioPosition, float audioVolume, float audioRolloff){
		GameObject hGO = new GameObject("One shot audio");
		hGO.transform.position = audioPosition;
		AudioSource newSource = (AudioSource)hGO.AddComponent(typeof(AudioSource));
		newSource.clip = theClip;
		newSource.volume = audioVolume;
		newSource.rolloffFactor = audioRolloff;
		newSource.Play();
		// The temporary object is destroyed after the clip's length, so the returned source is
		// valid only until then.
		Object.Destroy(hGO, theClip.length);
		return newSource;
	}
}
