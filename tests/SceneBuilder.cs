// The game scene (2) built on the engine stand-in, through the game's own classes: scenes are not
// written, so this builds the objects and prefabs scene 2 held, with the inspector fields their code
// reads. Shared by the tests: boot (scene 0's controller, L held: new game), the scene behind
// Host.levelBuilder for level 2, and small helpers that play the host's part (mouse clicks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The objects of the last game scene built, for the tests to reach.</summary>
public class SceneObjects
{
	/// <summary>
	/// The scene controller that Controller builds. GameScene assigns it only after Menu, so the
	/// menu field is already set when the controller is made and when customize runs.
	/// </summary>
	public sceneControllerScript sc;
	public menuControllerScript menu;
	public MazeGenerator generator;
	public Camera camera;
	/// <summary>
	/// The board's ground BoxCollider, on GroundLayer. Controller hands it to
	/// sceneControllerScript.ground and puts GroundLayer into castMask, so mouse rays that hit the
	/// board land on this collider.
	/// </summary>
	public Collider ground;
	/// <summary>
	/// The board's root transform. The ground, the enemy list trigger, the ground marks and the
	/// cursor lights are its children. CellScreenPoint turns a cell's local position into world
	/// space through this transform.
	/// </summary>
	public Transform board;
	/// <summary>Maze prefabs, by maze index (MazeGenerator.easyMazeIndex .. userMazeIndex).</summary>
	public mazeInfoScript[] mazes;
	/// <summary>
	/// The "random" maze prefab, which has four waves of the mechanical enemy instead of three.
	/// Controller gives it to sceneControllerScript.genericMaze.
	/// </summary>
	public mazeInfoScript genericMaze;
	/// <summary>The maze selection menu: one button per maze index, then the play buttons.</summary>
	public menuButtonScript[] mazeButtons;
	/// <summary>
	/// These four buttons are built with a null SceneObjects, so the Button lookup can't find three
	/// of them. The exception is browserButton, which MenuButton is given s for, so it is also
	/// stored under "OpenMazeBrowser".
	/// </summary>
	public menuButtonScript originalButton, unlimitedButton, editorButton, browserButton;
	/// <summary>HUD, options, editor window and dialog buttons, by their action (and argument when not 0).</summary>
	public Dictionary<string, menuButtonScript> buttons = new Dictionary<string, menuButtonScript>();
	/// <summary>Enemy prefabs by behaviour name: mechBastoidBehavior (the mazes' waves); SceneBuilder.Enemy makes the others.</summary>
	public Dictionary<string, GameObject> enemies = new Dictionary<string, GameObject>();
	/// <summary>Tower prefabs by attack number (0..18: turret 0-3, ice 4-6, fire 7-9, silo 10-12, poison 13-15, electric 16-18).</summary>
	public GameObject[] towers = new GameObject[sceneControllerScript.numTowers];

	/// <summary>
	/// Looks up a button by the same key MenuButton stored it under. Button("ChangeVolume", -1)
	/// reads "ChangeVolume -1", while Button("ResetMaze") reads the Reset Build button.
	/// </summary>
	public menuButtonScript Button(string action, int argument = 0)
	{
		// A missing key throws KeyNotFoundException. An argument of 0 shares the bare action key,
		// so PathColor 0 is found as "PathColor" and PathColor 3 as "PathColor 3". Later
		// registrations under the same key overwrite earlier ones.
		return buttons[argument == 0 ? action : action + " " + argument];
	}
}

public static class SceneBuilder
{
	/// <summary>
	/// GroundLayer is bit 8, so castMask comes out as 1 &lt;&lt; 8 = 256. The board and each
	/// tower's "top" collider sit on this layer, so both can be found by mouse rays.
	/// </summary>
	public const int GroundLayer = 8;		// castMask: the board and the towers
	/// <summary>
	/// Enemy colliders sit on this layer. The towers' rayMask and the explosion masks use 1
	/// &lt;&lt; 9 = 512.
	/// </summary>
	public const int EnemyLayer = 9;
	/// <summary>
	/// The path walls and path colliders sit on this layer. Blobs read it as their wallMask.
	/// </summary>
	public const int WallLayer = 10;
	public const int BuildLayer = 11;	// a user maze's build cells, outside castMask
	public const int ButtonLayer = 13;	// LevelLoadFade.buttonLayer
	/// <summary>One grid cell is one unit: the ground mark rests at (-4, 0, -4.5) on the board. The grid's
	/// spacing comes out negative on both axes, so that the path markers (turned by grid directions) point
	/// along the flow toward the ends, as GetZ's note says ("maze positions are moving down toward negative z").</summary>
	public static readonly Vector3 gridCorner = new Vector3(-4, 0, -4.5f);

	/// <summary>The scene built last (by the level builder or GameScene()).</summary>
	public static SceneObjects Scene;
	/// <summary>Called on the scene's objects once built, before any of them wakes (set inspector fields here).</summary>
	public static Action<SceneObjects> customize;

	// ---------------- the host's part ----------------

	/// <summary>Boots scene 0 (gameControllerScript) with L held, which starts a new game in scene 2, and
	/// runs until scene 2 is loaded and built. Not a first launch unless asked (numberOfLaunches kept).</summary>
	public static SceneObjects Start(Action<SceneObjects> customizeScene = null, bool firstLaunch = false)
	{
		// GameScene runs later, from inside the level builder, so it reads this from the static
		// field. The value stays set for every later build of scene 2 until Start is called again.
		customize = customizeScene;
		// Replaces any earlier level builder. Only a load of level 2 builds objects, and it builds
		// a fresh scene each time.
		Host.levelBuilder = level => { if (level == 2) GameScene(); };
		// Only writes the key when it is absent. An existing launch count is kept, and firstLaunch
		// leaves the key unset so the game sees a first launch.
		if (!firstLaunch && !PlayerPrefs.HasKey("numberOfLaunches")) PlayerPrefs.SetInt("numberOfLaunches", 2);
		Program.BuildSceneZero();
		// L is held down for the whole boot and is only released once scene 2 has loaded. This way
		// the check in scene 0 sees it on whichever frame it reads input.
		Input.SetKey(KeyCode.L, true);
		// Throws TimeoutException if level 2 is not in Host.loadedLevels within 20 seconds.
		Run(() => Host.loadedLevels.Contains(2), 20, "scene 2 loaded");
		Input.SetKey(KeyCode.L, false);
		// This is the SceneObjects that GameScene stored while level 2 loaded, with customize
		// already applied.
		return Scene;
	}

	/// <summary>Start(), then the first menu: the demo's licence dialog is left by Play Demo, and this runs
	/// until the maze selection menu takes clicks.</summary>
	public static SceneObjects ToMazeMenu(Action<SceneObjects> customizeScene = null)
	{
		Start(customizeScene);
		// The licence dialog may or may not come first, so ToMenu handles both cases.
		return ToMenu();
	}

	/// <summary>Runs until the maze selection menu takes clicks; the demo's licence dialog, shown each time the
	/// game comes back to the menu, is left by Play Demo (menuControllerScript.EnterDemoMode).</summary>
	public static SceneObjects ToMenu(float seconds = 30)
	{
		// The menu counts as ready only when the first maze button is active and the static
		// menuFocus flag is clear. Menu focus is held while a dialog owns the input.
		Func<bool> menu = () => Scene.mazeButtons[0].buttonActive && !menuControllerScript.menuFocus;
		// Stops at whichever comes first. The licence dialog shows only in some runs, so the code
		// can't wait for it alone.
		Run(() => Scene.menu.licenseDialog.enabled || menu(), seconds, "licence dialog or maze menu");
		// The dialog is dismissed by calling EnterDemoMode directly, not by clicking a button.
		if (Scene.menu.licenseDialog.enabled) Scene.menu.EnterDemoMode();
		// Even after the dialog closes, the menu still has to become active and lose focus before
		// it takes clicks.
		Run(menu, seconds, "maze menu");
		return Scene;
	}

	/// <summary>Selects a maze and presses a play button (mode: menuControllerScript.*ModeIndex), by the mouse,
	/// and runs until the maze is loaded (LoadMaze has run its first frame) or the maze error shows.</summary>
	public static void Play(int mazeIndex, int mode)
	{
		// The maze is selected first, so the play button that follows acts on this maze index.
		Click(Scene.mazeButtons[mazeIndex]);
		// The round number is captured before the play click. A rise in currentRound is how the
		// wait below tells that LoadMaze has run its first frame.
		int round = sceneControllerScript.currentRound;
		// Any mode other than the original or unlimited index presses the Editor button.
		Click(mode == menuControllerScript.originalModeIndex ? Scene.originalButton : mode == menuControllerScript.unlimitedModeIndex ? Scene.unlimitedButton : Scene.editorButton);
		// The wait also ends if the maze error screen becomes active, so an invalid maze returns
		// without a timeout. The caller then has to check which one happened.
		Run(() => sceneControllerScript.currentRound > round || Scene.menu.mazeErrorScreen.active, 10, "maze loaded");
	}

	static void Run(Func<bool> condition, float seconds, string what)
	{
		// Host.RunUntil returns false when the time runs out. Every wait in this class then fails
		// with the description of what it was waiting for.
		if (!Host.RunUntil(condition, seconds)) throw new TimeoutException("SceneBuilder: timed out waiting for " + what);
	}

	/// <summary>Screen point (pixels) of a GUI element's centre, as Unity placed it.</summary>
	public static Vector3 ScreenPoint(GUIElement e)
	{
		// Legacy GUI elements keep their place in viewport fractions on transform.position.
		Vector3 p = e.transform.position;
		// A fraction becomes pixels. For example, position (0.5, 0.3) on an 800 by 600 screen
		// gives (400, 180). The depth part is dropped.
		Vector3 s = new Vector3(p.x * Screen.width, p.y * Screen.height, 0);
		GUIText t = e as GUIText;
		// A GUIText is moved by its pixel offset.
		if (t != null) s += new Vector3(t.pixelOffset.x, t.pixelOffset.y, 0);
		GUITexture tex = e as GUITexture;
		// A GUITexture is moved to the centre of its pixel inset. An inset of (-10, -5, 20, 10)
		// adds (-10 + 10, -5 + 5), which is zero, so a texture centred on its position stays put.
		if (tex != null) s += new Vector3(tex.pixelInset.x + tex.pixelInset.width * 0.5f, tex.pixelInset.y + tex.pixelInset.height * 0.5f, 0);
		return s;
	}

	/// <summary>Screen point of a board cell's centre, seen by the main camera.</summary>
	public static Vector3 CellScreenPoint(int index)
	{
		// LocalPositionXZ gives the cell's position in the board's local frame. TransformPoint
		// carries it into world space, so the result follows any move of the board.
		Vector3 world = Scene.board.TransformPoint(MazeGenerator.LocalPositionXZ(index));
		Vector3 s = Camera.main.WorldToScreenPoint(world);
		// WorldToScreenPoint puts the camera distance in z. It is cleared so the point matches the
		// flat mouse positions the Click overloads use.
		s.z = 0;
		return s;
	}

	/// <summary>Moves the mouse there, then presses and releases the left button, a frame each.</summary>
	public static void Click(Vector3 screenPoint)
	{
		Input.SetMousePosition(screenPoint);
		// Each step gets its own frame, so the game sees the move, the button going down and the
		// button coming up on separate Updates.
		Host.Frame();
		Input.SetMouseButton(0, true);
		// The button is held for one frame only, so the game sees a down and an up but no long
		// press.
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Frame();
	}
	/// <summary>
	/// Clicks the element's centre as ScreenPoint computes it.
	/// </summary>
	public static void Click(GUIElement e) { Click(ScreenPoint(e)); }
	/// <summary>Presses and releases a key, a frame each.</summary>
	public static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		// A frame between press and release lets the game's key-down check see the key held for
		// one frame.
		Host.Frame();
		Input.SetKey(key, false);
		Host.Frame();
	}
	/// <summary>
	/// Menu buttons built here carry a GUIText, which GetComponent finds through its GUIElement
	/// base.
	/// </summary>
	public static void Click(menuButtonScript b) { Click(b.GetComponent<GUIElement>()); }
	/// <summary>
	/// Ring buttons are clicked on their GUITexture, as set by RingButton.
	/// </summary>
	public static void Click(buttonScript b) { Click(b.buttonGraphics); }
	/// <summary>Clicks a board cell, then waits until the ring's buttons take clicks.</summary>
	public static void ClickCell(int index)
	{
		Click(CellScreenPoint(index));
		// The ring's buttons take buttonShowTime seconds to open. The extra 0.1 s leaves at least
		// one frame after that, so the first click on the ring is not lost while the ring is still
		// opening.
		Host.Run(sceneControllerScript.buttonShowTime + 0.1f);
	}

	// ---------------- object making ----------------

	public static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
	{
		// Every helper below makes its objects through here, so each one starts with the local
		// transform set in the next lines.
		GameObject go = new GameObject(name);
		// Parenting comes before the local values are set, so localPosition is measured from the
		// parent and the parent's scale does not leak into the child's scale.
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>AddComponent with the defaults Unity's serialization gave an inspector field: strings "",
	/// arrays empty, GUIStyles new (object references stay null).</summary>
	public static T Add<T>(GameObject go) where T : Component
	{
		// Plain AddComponent would leave public strings and arrays null. Code that reads them,
		// such as Wave's waveList.Length, expects the empty values an inspector would give.
		return (T)Serialized(go.AddComponent<T>());
	}

	static Component Serialized(Component c)
	{
		// Only scripts are changed. Built-in components are returned as they are.
		if (c is MonoBehaviour)
		{
			// Walks from the script's own class up through its bases and stops before
			// MonoBehaviour. Because of DeclaredOnly, each field is visited once, in the class
			// that declares it.
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					// Fields marked NonSerialized are skipped, and so are fields the constructor
					// already set. A value-type field is never null, so it is always left alone.
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.GetValue(c) != null) continue;
					// Only strings, arrays of any element type, and GUIStyle get defaults. Lists
					// and other reference fields stay null.
					if (f.FieldType == typeof(string)) f.SetValue(c, "");
					else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType == typeof(GUIStyle)) f.SetValue(c, new GUIStyle());
				}
		}
		return c;
	}

	public static Material Mat(string name, Color color)
	{
		// Every material here uses the built-in Diffuse shader. Name and colour are what tell them
		// apart.
		Material m = new Material(Shader.Find("Diffuse"));
		m.name = name;
		m.color = color;
		// The tint, specular and shininess values are also set, so scripts that read those
		// properties find a value rather than the shader's own.
		m.SetColor("_TintColor", color);
		m.SetColor("_SpecColor", Color.white);
		m.SetFloat("_Shininess", 0.5f);
		return m;
	}

	public static MeshRenderer Mesh(GameObject go, Material shared)
	{
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		// The material is assigned as sharedMaterial, so helpers that pass the same Material share
		// one instance.
		r.sharedMaterial = shared;
		return r;
	}

	public static GUIText Text(string name, Transform parent, Vector3 viewport, string text, int fontSize = 10)
	{
		// The object is made with an identity local transform under its parent.
		GameObject go = Obj(name, parent);
		// Position is set in world space after parenting, so the viewport coordinates hold
		// whatever the parent's position is.
		go.transform.position = viewport;
		// Every GUI text made here goes on ButtonLayer.
		go.layer = ButtonLayer;
		GUIText t = go.AddComponent<GUIText>();
		t.text = text;
		t.fontSize = fontSize;
		// The text is centred on its position, which is where ScreenPoint aims a click on a
		// GUIText with no offset.
		t.anchor = TextAnchor.MiddleCenter;
		return t;
	}

	public static GUITexture Tex(string name, Transform parent, Vector3 viewport, Vector2 size)
	{
		GameObject go = Obj(name, parent);
		go.transform.position = viewport;
		// With a zero pixel inset, a GUITexture's size comes from its transform scale. A size of
		// (0.02, 0.02) covers two percent of the screen on each axis.
		go.transform.localScale = new Vector3(size.x, size.y, 1);
		go.layer = ButtonLayer;
		GUITexture t = go.AddComponent<GUITexture>();
		// A one-pixel texture is enough for the element to have a visible, clickable area.
		t.texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		return t;
	}

	/// <summary>A menu button: a GUIText with menuButtonScript sending action(argument) to the menu controller.</summary>
	public static menuButtonScript MenuButton(SceneObjects s, string name, Transform parent, Vector3 viewport, string action, int argument = 0)
	{
		// The label shown is the button's name, so tests can find a button by its text.
		GUIText text = Text(name, parent, viewport, name);
		menuButtonScript b = Add<menuButtonScript>(text.gameObject);
		b.textGraphics = text;
		b.action = action;
		b.argument = argument;
		// A button is registered only when a SceneObjects is given and the action is not empty. It
		// is stored under the same key that SceneObjects.Button builds.
		if (s != null && action.Length > 0) s.buttons[argument == 0 ? action : action + " " + argument] = b;
		return b;
	}

	public static AudioClip Clip(string name, float length = 0.2f) { return AudioClip.Create(name, length); }

	/// <summary>An info box prefab (generalBox: typewriterText shows its lines when it is instantiated).</summary>
	public static GameObject Box(string title, string line2 = "", string line3 = "")
	{
		// Box titles need not be unique. Each call makes its own object and prefab, even when two
		// calls use the same title.
		GameObject go = Obj(title + " box");
		generalBox g = Add<generalBox>(go);
		g.description = title;
		g.line2 = line2;
		g.line3 = line3;
		// What is returned is Host.Prefab's result for the object, not the object that was just
		// built.
		return Host.Prefab(go);
	}

	// ---------------- the game scene ----------------

	/// <summary>Builds the objects scene 2 held (Host.levelBuilder calls it for level 2; they wake at the next frame).</summary>
	public static SceneObjects GameScene()
	{
		SceneObjects s = new SceneObjects();
		// Scene is set before anything is built, so helpers that read SceneBuilder.Scene during
		// the build or in customize see this scene.
		Scene = s;

		// A Damage component is added at the start of the scene build, with useDefault set.
		Add<Damage>(Obj("damage")).useDefault = true;
		// Board: the ground (castMask), the frame the grid is laid on, the ground marks
		GameObject board = Obj("board");
		s.board = board.transform;
		// The ground is a child of the board, so it moves with the board.
		GameObject groundGo = Obj("ground", s.board);
		groundGo.layer = GroundLayer;
		BoxCollider ground = groundGo.AddComponent<BoxCollider>();
		// The collider is 9 by 10 units, one unit per grid cell.
		ground.size = new Vector3(9, 0.1f, 10);
		// With a half-height of 0.05 and its centre at -0.05, the collider's top face lies exactly
		// at y = 0 in the board's frame.
		ground.center = new Vector3(0, -0.05f, 0);
		s.ground = ground;
		GameObject enemyList = Obj("enemy list", s.board);
		BoxCollider listRange = enemyList.AddComponent<BoxCollider>();
		listRange.isTrigger = true;
		// The trigger is 11 by 12 against the ground's 9 by 10, so it reaches one unit past the
		// board on each side and 2 units above and below it.
		listRange.size = new Vector3(11, 4, 12);
		Add<enemyListScript>(enemyList);

		// The order matters. The camera must exist before Ring and Controller read it. The
		// generator must exist before Menu fills its colour buttons. Menu must exist before
		// Controller links it and uses its maze buttons.
		s.camera = CameraRig(s);
		s.generator = Generator(s);
		Info(s);
		Hud(s);
		s.menu = Menu(s);
		s.sc = Controller(s);
		Add<serverController>(Obj("server controller"));
		// Runs after every object is in place but before the next frame wakes them. Any field set
		// here is what the scripts see in their first Awake.
		if (customize != null) customize(s);
		return s;
	}

	/// <summary>cameraPivotX > cameraPivotY > original camera marker > camera holder > main camera (tagged MainCamera).</summary>
	static Camera CameraRig(SceneObjects s)
	{
		// Controller finds these transforms only through camera.transform.root and GetChild(0).
		// The x pivot must stay the root, the y pivot its first child, and the marker the y
		// pivot's first child.
		GameObject pivotX = Obj("camera pivot x");
		GameObject pivotY = Obj("camera pivot y", pivotX.transform);
		Vector3 markerPos = new Vector3(0, 15, 2.5f);
		GameObject marker = Obj("original cam marker", pivotY.transform, markerPos);
		// Looking along minus the marker's position turns the camera from (0, 15, 2.5) back toward
		// the pivot's origin.
		marker.transform.localRotation = Quaternion.LookRotation(-markerPos);
		GameObject holder = Obj("camera holder", marker.transform);
		GameObject camGo = Obj("main camera", holder.transform);
		// The MainCamera tag is what Camera.main finds, and CellScreenPoint uses Camera.main.
		camGo.tag = "MainCamera";
		Camera cam = camGo.AddComponent<Camera>();
		camGo.AddComponent<AudioListener>();
		// The camera uses the whole screen.
		Add<cameraScreenAspect>(camGo).originalCameraRect = new Rect(0, 0, 1, 1);
		Add<CameraShake>(camGo);
		return cam;
	}

	static MazeGenerator Generator(SceneObjects s)
	{
		MazeGenerator g = Add<MazeGenerator>(Obj("maze generator"));
		// The generator lays the maze out on the board's transform.
		g.groundPlane = s.board;
		GameObject marker = Obj("path marker");
		// Each reference given to the generator is Host.Prefab's result, not the object built in
		// this method.
		g.markerTransform = Host.Prefab(marker).transform;
		GameObject end = Obj("end marker");
		end.tag = "endMarker";
		// The end marker is tagged endMarker and holds a trigger box.
		BoxCollider endTrigger = end.AddComponent<BoxCollider>();
		endTrigger.isTrigger = true;
		// The end trigger and the wall box use the same offset as Pathwalk's collider.
		endTrigger.center = Pathwalk.colliderOffset;
		endTrigger.size = new Vector3(0.6f, 1, 0.6f);
		g.pathEndTransform = Host.Prefab(end).transform;
		GameObject wall = Obj("wall unit");
		wall.tag = "pathWall";
		// Walls go on WallLayer, which is the same mask blobs test with.
		wall.layer = WallLayer;
		BoxCollider wallBox = wall.AddComponent<BoxCollider>();
		wallBox.center = Pathwalk.colliderOffset;
		g.wallUnit = Host.Prefab(wall).transform;
		GameObject info = Obj("info graphic");
		Obj("label", info.transform).AddComponent<TextMesh>();
		g.infoGraphic = Host.Prefab(info).transform;
		// Build cells go on BuildLayer, which castMask leaves out, so mouse rays reach the ground
		// below them.
		g.buildCollider = Host.Prefab(CellCollider("build collider", BuildLayer)).transform;
		// Path cells go on WallLayer.
		g.pathCollider = Host.Prefab(CellCollider("path collider", WallLayer)).transform;
		// There are eight colours, matching the eight path and the eight build colour buttons Menu
		// makes.
		g.mazeColors = new Color[] { Color.gray, Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white };
		g.customBkgMaterial = Mat("custom background", Color.black);
		return g;
	}

	static GameObject CellCollider(string name, int layer)
	{
		GameObject go = Obj(name);
		go.layer = layer;
		// The box is one unit square and 0.1 high, so it covers exactly one grid cell.
		go.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
		return go;
	}

	/// <summary>The info box (typewriterText) the display boxes write to.</summary>
	static void Info(SceneObjects s)
	{
		GameObject box = Obj("info box");
		typewriterText tt = Add<typewriterText>(box);
		// Five line slots are made, each with an incoming and an outgoing text.
		tt.fieldIn = new GUIText[5];
		tt.fieldOut = new GUIText[5];
		tt.fieldInMaterial = new Material[5];
		tt.fieldOutMaterial = new Material[5];
		for (int i = 0; i < 5; i++)
		{
			// Each in and out text shares a position. The lines step down by 0.02 from 0.99, so
			// the fifth line sits at 0.91.
			tt.fieldIn[i] = Text("info in " + i, box.transform, new Vector3(0.75f, 0.99f - 0.02f * i, 1), "", 8);
			tt.fieldOut[i] = Text("info out " + i, box.transform, new Vector3(0.75f, 0.99f - 0.02f * i, 1), "", 8);
			// The materials come from the texts themselves, so the typewriter changes the same
			// materials the texts draw with.
			tt.fieldInMaterial[i] = tt.fieldIn[i].material;
			tt.fieldOutMaterial[i] = tt.fieldOut[i].material;
		}
		// The name line is the first slot.
		tt.nameTransformIn = tt.fieldIn[0].transform;
		tt.nameTransformOut = tt.fieldOut[0].transform;
		GameObject logo = Obj("info logo", box.transform);
		tt.logoControl = Add<rotateAroundY>(logo);
		tt.logoRenderer = Mesh(logo, Mat("logo", Color.white));
		// The logo light is a child of the logo object.
		tt.logoLights = new Light[] { Obj("logo light", logo.transform).AddComponent<Light>() };
	}

	/// <summary>Credit, countdown, alarm and the first person HUD pieces.</summary>
	static void Hud(SceneObjects s)
	{
		GameObject credit = Obj("credit");
		currencyScript cs = Add<currencyScript>(credit);
		cs.currencyText = Text("credit text", credit.transform, new Vector3(0.1f, 0.95f, 1), "");
		// The guide figure sits 0.1 to the right of the credit text.
		cs.guideCurrency = Text("guide currency", credit.transform, new Vector3(0.2f, 0.95f, 1), "");

		GameObject count = Obj("countdown");
		Countdown cd = Add<Countdown>(count);
		cd.staticText = Text("count", count.transform, new Vector3(0.5f, 0.8f, 1), "");
		// The static text and the flashing text share one position.
		cd.flashingText = Text("count flash", count.transform, new Vector3(0.5f, 0.8f, 1), "");
		// Both count texts are listed for moving.
		cd.textTransforms = new Transform[] { cd.staticText.transform, cd.flashingText.transform };

		GameObject angle = Obj("angle indicator");
		angleIndicatorScript ai = Add<angleIndicatorScript>(angle);
		ai.indTex = Tex("angle", angle.transform, new Vector3(0.9f, 0.3f, 1), new Vector2(0.02f, 0.02f));
		// Each GUI texture's own transform is handed over as the indicator and crosshair
		// transforms.
		ai.indTransform = ai.indTex.transform;
		ai.crosshairTexture = Tex("crosshair", angle.transform, new Vector3(0.5f, 0.5f, 1), new Vector2(0.05f, 0.05f));
		ai.crosshairTransform = ai.crosshairTexture.transform;
		// The exit charge bar and the charge bar are the same size and sit at the same place.
		ai.exitChargeTexture = Tex("exit charge", angle.transform, new Vector3(0.92f, 0.3f, 1), new Vector2(0.01f, 0.1f));
		ai.chargeTexture = Tex("charge", angle.transform, new Vector3(0.92f, 0.3f, 1), new Vector2(0.01f, 0.1f));
		ai.frameTex = Tex("frame", angle.transform, new Vector3(0.9f, 0.3f, 1), new Vector2(0.05f, 0.3f));
	}

	static menuControllerScript Menu(SceneObjects s)
	{
		GameObject root = Obj("menu controller");
		menuControllerScript m = Add<menuControllerScript>(root);
		// One AudioSource on the menu root plays every button sound.
		m.buttonSource = root.AddComponent<AudioSource>();
		m.mouseEnterClip = Clip("mouse enter");
		m.mouseUpClip = Clip("mouse up");
		m.mouseUpInactiveClip = Clip("mouse up inactive");
		m.healthOutlineMaterial = Mat("health outline", Color.black);

		// Maze selection: a button per maze, the play buttons, the browser button
		m.mazeSelectionMenu = Obj("maze selection menu", root.transform);
		Transform sel = m.mazeSelectionMenu.transform;
		// There are six maze buttons, with argument i = maze index. They are registered with a
		// null SceneObjects, so they can only be reached through s.mazeButtons.
		s.mazeButtons = new menuButtonScript[6];
		for (int i = 0; i < 6; i++) s.mazeButtons[i] = MenuButton(null, "maze " + i, sel, new Vector3(0.15f, 0.8f - 0.08f * i, 2), "SelectMaze", i);
		// The mode constants go in as arguments, so Play's mode numbers map directly onto these
		// buttons.
		s.originalButton = MenuButton(null, "Original", sel, new Vector3(0.4f, 0.3f, 2), "PlayMaze", menuControllerScript.originalModeIndex);
		s.unlimitedButton = MenuButton(null, "Unlimited", sel, new Vector3(0.5f, 0.3f, 2), "PlayMaze", menuControllerScript.unlimitedModeIndex);
		s.editorButton = MenuButton(null, "Editor", sel, new Vector3(0.6f, 0.3f, 2), "PlayMaze", menuControllerScript.editorModeIndex);
		s.browserButton = MenuButton(s, "Browse", sel, new Vector3(0.7f, 0.3f, 2), "OpenMazeBrowser");
		// The menu's list is the six maze buttons followed by Original, Unlimited, Editor and
		// Browse.
		m.mazeMenuButtons = s.mazeButtons.Concat(new[] { s.originalButton, s.unlimitedButton, s.editorButton, s.browserButton }).ToArray();
		// Renames the GameObject at index userMazeIndex of that list.
		m.mazeMenuButtons[MazeGenerator.userMazeIndex].name = "custom maze";

		// Game HUD (bottom bar)
		m.startButton = MenuButton(s, "Start Wave", root.transform, new Vector3(0.1f, 0.05f, 2), "StartButton");
		m.pauseButton = MenuButton(s, "Pause", root.transform, new Vector3(0.25f, 0.05f, 2), "PauseGame");
		m.speedButton = MenuButton(s, "Fast Forward", root.transform, new Vector3(0.4f, 0.05f, 2), "ToggleSpeed");
		m.menuButton = MenuButton(s, "Menu", root.transform, new Vector3(0.55f, 0.05f, 2), "OptionsMenu");
		m.viewButton = MenuButton(s, "View", root.transform, new Vector3(0.7f, 0.05f, 2), "ResetView");
		// The music button list holds a single button.
		m.musicButtons = new[] { MenuButton(s, "Music", root.transform, new Vector3(0.8f, 0.05f, 2), "MusicButton") };
		m.currencyButton = MenuButton(s, "Currency", root.transform, new Vector3(0.9f, 0.05f, 2), "NextCurrency");
		m.healthDisplay = Obj("health display", root.transform);
		// The health button is a child of the health display object, so it shows and hides with
		// it.
		MenuButton(s, "Health", m.healthDisplay.transform, new Vector3(0.3f, 0.95f, 1), "HealthButton");

		// Options menu
		m.optionsMenu = Obj("options menu", root.transform);
		Transform opt = m.optionsMenu.transform;
		// The minus and plus pair share one action. The keys are "ChangeVolume -1" and
		// "ChangeVolume 1".
		MenuButton(s, "Volume -", opt, new Vector3(0.4f, 0.7f, 3), "ChangeVolume", -1);
		MenuButton(s, "Volume +", opt, new Vector3(0.6f, 0.7f, 3), "ChangeVolume", 1);
		m.volumeText = Text("volume", opt, new Vector3(0.5f, 0.7f, 3), "");
		MenuButton(s, "Music -", opt, new Vector3(0.4f, 0.6f, 3), "ChangeMusicVolume", -1);
		MenuButton(s, "Music +", opt, new Vector3(0.6f, 0.6f, 3), "ChangeMusicVolume", 1);
		m.musicText = Text("music", opt, new Vector3(0.5f, 0.6f, 3), "");
		MenuButton(s, "Sensitivity -", opt, new Vector3(0.4f, 0.5f, 3), "ChangeSensitivity", -1);
		MenuButton(s, "Sensitivity +", opt, new Vector3(0.6f, 0.5f, 3), "ChangeSensitivity", 1);
		m.sensitivityText = Text("sensitivity", opt, new Vector3(0.5f, 0.5f, 3), "");
		MenuButton(s, "Resolution -", opt, new Vector3(0.35f, 0.4f, 3), "ChangeResolution", -1);
		// Only the plus button is kept as resolutionButton. The minus button is reachable only
		// through the dictionary.
		m.resolutionButton = MenuButton(s, "Resolution +", opt, new Vector3(0.5f, 0.4f, 3), "ChangeResolution", 1);
		m.fullScreenButton = MenuButton(s, "Full Screen", opt, new Vector3(0.65f, 0.4f, 3), "ToggleFullScreen");
		MenuButton(s, "End Game", opt, new Vector3(0.4f, 0.3f, 3), "EndGame");
		MenuButton(s, "Quit", opt, new Vector3(0.6f, 0.3f, 3), "QuitGame");

		// Level editor window, full and collapsed
		m.editorWindow = Obj("editor window", root.transform);
		Transform ed = m.editorWindow.transform;
		MenuButton(s, "Save", ed, new Vector3(0.92f, 0.85f, 3), "SaveMaze");
		// Reset Build has argument 0, so its key is plain "ResetMaze". Reset Empty is "ResetMaze
		// 1".
		MenuButton(s, "Reset Build", ed, new Vector3(0.92f, 0.8f, 3), "ResetMaze");
		MenuButton(s, "Reset Empty", ed, new Vector3(0.92f, 0.75f, 3), "ResetMaze", 1);
		MenuButton(s, "Repair", ed, new Vector3(0.92f, 0.7f, 3), "RepairMaze");
		// Collapse is the only button registered under "ToggleEditorWindow". Expand is made with a
		// null SceneObjects, so it can't replace it.
		MenuButton(s, "Collapse", ed, new Vector3(0.92f, 0.65f, 3), "ToggleEditorWindow");
		s.generator.colorPathButtons = new menuButtonScript[8];
		s.generator.colorBuildButtons = new menuButtonScript[8];
		// Button i sets colour index i, covering the generator's eight mazeColors.
		for (int i = 0; i < 8; i++)
		{
			// The path column is at x 0.89 and the build column at 0.95. Both step down by 0.04
			// from 0.55, so button 7 sits at y 0.27.
			s.generator.colorPathButtons[i] = MenuButton(s, "P" + i, ed, new Vector3(0.89f, 0.55f - 0.04f * i, 3), "PathColor", i);
			s.generator.colorBuildButtons[i] = MenuButton(s, "B" + i, ed, new Vector3(0.95f, 0.55f - 0.04f * i, 3), "BuildColor", i);
		}
		m.editorWindowMin = Obj("editor window min", root.transform);
		MenuButton(null, "Expand", m.editorWindowMin.transform, new Vector3(0.92f, 0.15f, 3), "ToggleEditorWindow");
		// The generator's custom button is the maze button at userMazeIndex.
		s.generator.customButton = s.mazeButtons[MazeGenerator.userMazeIndex];

		// Tutorial
		m.tutorialWindow = Obj("tutorial window", root.transform);
		m.tutorialPages = new GameObject[3];
		// All three pages share one position, and their labels run from "Page 1" to "Page 3".
		for (int i = 0; i < 3; i++) m.tutorialPages[i] = Text("tutorial page " + i, m.tutorialWindow.transform, new Vector3(0.92f, 0.6f, 3), "Page " + (i + 1)).gameObject;
		// Prev and Next send -1 and 1 to one action, under the keys "TutorialPage -1" and
		// "TutorialPage 1".
		m.prevPageButton = MenuButton(s, "Prev", m.tutorialWindow.transform, new Vector3(0.88f, 0.2f, 3), "TutorialPage", -1);
		m.nextPageButton = MenuButton(s, "Next", m.tutorialWindow.transform, new Vector3(0.96f, 0.2f, 3), "TutorialPage", 1);
		m.fpsTutorial = Text("fps tutorial", root.transform, new Vector3(0.5f, 0.2f, 3), "First person tutorial").gameObject;

		// Maze browser window
		m.mazeBrowserWindow = Browser(s, root.transform);

		// Dialogs and screens
		m.gameOverScreen = Dialog(s, "Game Over", root.transform);
		m.gameCompleteScreen = Dialog(s, "Maze Complete", root.transform);
		m.gameDemoCompleteScreen = Dialog(s, "Demo Complete", root.transform);
		// Get Now belongs to the demo complete screen only.
		MenuButton(s, "Get Now", m.gameDemoCompleteScreen.transform, new Vector3(0.4f, 0.4f, 5), "GetNow");
		// Play's wait checks whether this screen's object is active.
		m.mazeErrorScreen = Dialog(s, "Maze Error", root.transform);
		m.tutorialDialog = Dialog(s, "Tutorial", root.transform);
		m.versionDialog = Dialog(s, "New Version", root.transform);
		// The version text sits on the version dialog, above its two buttons.
		m.versionText = Text("version text", m.versionDialog.transform, new Vector3(0.5f, 0.55f, 5), "");
		MenuButton(s, "Download", m.versionDialog.transform, new Vector3(0.4f, 0.4f, 5), "DownloadVersion");
		MenuButton(s, "Remind Later", m.versionDialog.transform, new Vector3(0.6f, 0.4f, 5), "RemindLater");
		// The licence dialog is a licenseValidate component. ToMenu reads its enabled flag to tell
		// whether it is showing.
		m.licenseDialog = Add<licenseValidate>(Obj("license dialog", root.transform));
		m.licenseDialog.unlockActivate = Clip("unlock");
		m.hiscoreDialogScript = Add<hiscoreDialog>(Obj("hiscore dialog", root.transform));
		return m;
	}

	/// <summary>A dialog screen: its title and a close button (CloseDialog, also by the Return key), each dialog's own.</summary>
	static GameObject Dialog(SceneObjects s, string title, Transform parent)
	{
		GameObject d = Obj(title + " screen", parent);
		// The title sits above the close button.
		Text(title + " title", d.transform, new Vector3(0.5f, 0.6f, 5), title);
		menuButtonScript close = MenuButton(null, "Close", d.transform, new Vector3(0.5f, 0.45f, 5), "CloseDialog");
		// Return presses the close button as well as a click does.
		close.acceptKeyInput = true;
		close.inputKeyName = "return";
		// Each close button is stored under its dialog's title, such as "CloseDialog Game Over".
		// This is because all of them share the same action.
		s.buttons["CloseDialog " + title] = close;
		return d;
	}

	static GameObject Browser(SceneObjects s, Transform parent)
	{
		GameObject w = Obj("maze browser window", parent);
		mazeBrowser b = Add<mazeBrowser>(w);
		b.statusText = Text("browser status", w.transform, new Vector3(0.5f, 0.9f, 3), "");
		b.messageText = Text("browser message", w.transform, new Vector3(0.5f, 0.85f, 3), "");
		// The browser's own page size decides how many maze slots are made.
		int n = mazeBrowser.maxPerPage;
		b.mazeButtons = new GameObject[n];
		b.mazeButtonScripts = new menuButtonScript[n];
		b.mazeGraphicsObj = new Transform[n];
		b.markerList = new Transform[n];
		for (int i = 0; i < n; i++)
		{
			// Slots fill a grid of three columns, 0.3 apart in x and y. Slot 4 lands in column 1
			// and row 1, at (0.5, 0.4).
			menuButtonScript mb = MenuButton(s, "browser maze " + i, w.transform, new Vector3(0.2f + 0.3f * (i % 3), 0.7f - 0.3f * (i / 3), 3), "LoadBrowserMaze", i);
			// The stats line sits 0.05 below its slot's label.
			mb.secondaryText = Text("browser maze stats " + i, mb.transform, new Vector3(0.2f + 0.3f * (i % 3), 0.65f - 0.3f * (i / 3), 3), "");
			mb.boxControl = Add<generalBox>(Obj("browser maze box " + i, mb.transform));
			b.mazeButtons[i] = mb.gameObject;
			b.mazeButtonScripts[i] = mb;
			// Each slot's graphics object is Host.Prefab's result from MazeGraphics. The component
			// on that result is then set to generate graphics.
			b.mazeGraphicsObj[i] = MazeGraphics("browser maze graphics " + i).transform;
			b.mazeGraphicsObj[i].GetComponent<mazeGraphicsScript>().generateGraphics = true;
			// Markers start at the window's local origin.
			b.markerList[i] = Obj("browser marker " + i, w.transform, new Vector3(0, 0, 0)).transform;
		}
		b.prevButton = MenuButton(s, "Browser Previous", w.transform, new Vector3(0.4f, 0.1f, 3), "MazeBrowserPage", -1);
		b.nextButton = MenuButton(s, "Browser Next", w.transform, new Vector3(0.6f, 0.1f, 3), "MazeBrowserPage", 1);
		b.sortingButtons = new menuButtonScript[4];
		// Four sort buttons are made with arguments 0 to 3. Sort 0's key is the bare
		// "SortMazeBrowser".
		for (int i = 0; i < 4; i++) b.sortingButtons[i] = MenuButton(s, "sort " + i, w.transform, new Vector3(0.2f + 0.2f * i, 0.95f, 3), "SortMazeBrowser", i);
		MenuButton(s, "Close Browser", w.transform, new Vector3(0.85f, 0.1f, 3), "CloseMazeBrowser");
		return w;
	}

	static sceneControllerScript Controller(SceneObjects s)
	{
		GameObject root = Obj("scene controller");
		sceneControllerScript sc = Add<sceneControllerScript>(root);
		// Info display is turned off on the controller.
		sc.displayInfo = false;
		sc.menuController = s.menu;
		// This relies on CameraRig's layout: the root is the x pivot, its first child is the y
		// pivot, and the y pivot's first child is the marker.
		sc.cameraPivotX = s.camera.transform.root;
		sc.cameraPivotY = sc.cameraPivotX.GetChild(0);
		sc.originalCamMarker = sc.cameraPivotY.GetChild(0);
		// The audio listener is the one on the main camera.
		sc.mainAudioListener = s.camera.GetComponent<AudioListener>();
		sc.thisAudio = root.AddComponent<AudioSource>();
		sc.creditAudio = Obj("credit audio", root.transform).AddComponent<AudioSource>();
		// The credit count plays from its own AudioSource on a child object, separate from the
		// controller's own source.
		sc.creditAudio.clip = Clip("credit count", 0.1f);
		sc.navigateSound = Clip("navigate");
		sc.waveStartSound = Clip("wave start");
		sc.lifeLostSound = Clip("life lost");
		sc.gameOverSound = Clip("game over");
		sc.gameCompleteSound = Clip("game complete");

		// Ground marks and lights, siblings on the board
		sc.ground = s.ground;
		// Only GroundLayer is in the mask. That is bit 8, which gives 256.
		sc.castMask = 1 << GroundLayer;
		// The ground mark starts at gridCorner in the board's frame, one grid corner of the 9 by
		// 10 board.
		GameObject mark = Obj("ground mark", s.board, gridCorner);
		sc.groundMarkRenderer = Mesh(Obj("ground mark graphics", mark.transform), Mat("ground mark", new Color(1, 1, 1, 0.6f)));
		GameObject particles = Obj("ground mark particles", mark.transform);
		sc.groundMarkParticles = particles.AddComponent<ParticleEmitter>();
		// The lite mark is a sibling of the mark, directly under the board, with its own transform
		// handed over.
		GameObject lite = Obj("ground mark lite", s.board);
		sc.gmLiteTransform = lite.transform;
		sc.groundMarkLiteRenderer = Mesh(lite, Mat("ground mark lite", new Color(1, 1, 1, 0.4f)));
		sc.cursorLight = Obj("cursor light", s.board).AddComponent<Light>();
		// The camera light is a child of the camera, so it moves with the view.
		sc.cameraLight = Obj("camera light", s.camera.transform).AddComponent<Light>();
		sc.editorGrid = Mesh(Obj("editor grid", s.board), Mat("editor grid", Color.white));

		// HUD texts and GUI areas
		sc.waveInd = Text("wave", root.transform, new Vector3(0.5f, 0.95f, 1), "");
		sc.livesIndicator = Text("lives", root.transform, new Vector3(0.35f, 0.95f, 1), "");
		// The rects are viewport fractions. The top strip covers y 0.9 to 1 and the bottom strip
		// covers 0 to 0.1.
		sc.topGUI = Area("top GUI", new Rect(0, 0.9f, 1, 0.1f));
		sc.bottomGUI = Area("bottom GUI", new Rect(0, 0, 1, 0.1f));
		// The tutorial and full editor areas share the right column, x 0.84 to 1 and y 0.1 to 0.9.
		// The collapsed editor keeps only y 0.1 to 0.2.
		sc.tutorialGUI = Area("tutorial GUI", new Rect(0.84f, 0.1f, 0.16f, 0.8f));
		sc.editorMinGUI = Area("editor min GUI", new Rect(0.84f, 0.1f, 0.16f, 0.1f));
		sc.editorMaxGUI = Area("editor max GUI", new Rect(0.84f, 0.1f, 0.16f, 0.8f));

		// Display boxes
		sc.displayBoxFrame = Obj("display box frame", root.transform).transform;
		sc.editorDisplayBox = Box("Level Editor", "Click a square to change it");
		sc.buildDisplayBox = Box("Build", "Choose a tower");
		sc.editDisplayBox = Box("Edit", "Choose a square type");
		// The two credit boxes are told apart only by their second line.
		sc.creditsDisplayBoxes = new[] { Box("Credits", "Programming"), Box("Credits", "Art") };
		sc.hiscoreBox = Box("High Waves");
		sc.invalidMazeBox = Box("Invalid Maze", "A maze needs a start and an end");

		// Ring comes after the controller's fields are set, because it fills the controller's ring
		// and tower fields.
		Ring(s, sc);
		FirstPersonHud(sc);

		// Prefabs the game instantiates
		sc.bastoidCollider = BastoidCollider();
		sc.healthObject = HealthBar();
		sc.creditIndObject = CreditIndicator();
		sc.spawnInObject = SpawnEffect("spawn in");
		sc.spawnOutObject = SpawnEffect("spawn out");
		// The alarm is kept as an inactive object in the scene, not passed through Host.Prefab.
		sc.alarmObject = Alarm();

		// Mazes: each index's maze prefab (mazeInfoScript, its waves) and graphics prefab
		s.enemies["mechBastoidBehavior"] = Enemy("mechBastoidBehavior");
		sc.mazes = new GameObject[6];
		sc.mazeGraphics = new GameObject[6];
		s.mazes = new mazeInfoScript[6];
		for (int i = 0; i < 6; i++)
		{
			// The user maze is named "custom". Every other index takes the generator's name for
			// it.
			string name = i == MazeGenerator.userMazeIndex ? "custom" : MazeGenerator.GetMazeName(i);
			// Each maze gets three waves, each wave one group of the shared mech enemy.
			s.mazes[i] = Maze(name, s.enemies["mechBastoidBehavior"], 3);
			sc.mazes[i] = s.mazes[i].gameObject;
			sc.mazeGraphics[i] = MazeGraphics(name + " graphics");
		}
		// The generic maze has four waves, so it can be told apart from the indexed mazes.
		s.genericMaze = Maze("random", s.enemies["mechBastoidBehavior"], 4);
		sc.genericMaze = s.genericMaze;
		for (int i = 0; i < 6; i++)
		{
			// The score text is a child of its maze button, placed 0.15 to the right in viewport
			// terms. Maze 0's button at (0.15, 0.8, 2) puts its score at (0.3, 0.8, 2).
			highScoreScript hs = Add<highScoreScript>(Text("maze " + i + " score", s.mazeButtons[i].transform, s.mazeButtons[i].transform.position + new Vector3(0.15f, 0, 0), "").gameObject);
			// Each score reads the maze prefab and number with the same index.
			hs.mazeInfo = s.mazes[i];
			hs.mazeNumber = i;
		}
		return sc;
	}

	static cameraScreenAspect Area(string name, Rect rect)
	{
		cameraScreenAspect a = Add<cameraScreenAspect>(Obj(name));
		// The rect is given in viewport fractions.
		a.originalCameraRect = rect;
		return a;
	}

	// ---------------- the ring of buttons ----------------

	/// <summary>The buy, sell and edit rings under the tracked button parent, each button a buttonScript with its
	/// *ButtonScript, and the range indicators (ghosts). All made inactive, as the scene held them.</summary>
	static void Ring(SceneObjects s, sceneControllerScript sc)
	{
		sc.minInButton = Obj("min in button").transform;
		// The three marker transforms differ only in scale: 0.3, then 1, then 1.3.
		sc.minInButton.localScale = new Vector3(0.3f, 0.3f, 1);
		sc.maxButton = Obj("max button").transform;
		sc.maxButton.localScale = new Vector3(1, 1, 1);
		sc.minOutButton = Obj("min out button").transform;
		sc.minOutButton.localScale = new Vector3(1.3f, 1.3f, 1);

		GameObject parent = Obj("button parent");
		sc.buttonParent = parent.transform;
		sc.buttonParentObject = parent;
		buttonTrackingScript track = Add<buttonTrackingScript>(parent);
		track.theCamera = s.camera;
		// The tracker uses the camera's own cameraScreenAspect.
		track.theRect = s.camera.GetComponent<cameraScreenAspect>();
		track.theMaxButton = Obj("tracking max button").transform;
		// The tracking max button is a quarter size on the x and y axes.
		track.theMaxButton.localScale = new Vector3(0.25f, 0.25f, 1);

		// Towers and their ghosts come first: the buy buttons point at them.
		for (int i = 0; i < sceneControllerScript.numTowers; i++) s.towers[i] = TowerPrefab(s, i);
		// There are Damage.electricA + 4 range ghosts, indexed from 0.
		sc.rangeIndicators = new ghostScript[Damage.electricA + 4];
		for (int i = 0; i < sc.rangeIndicators.Length; i++) sc.rangeIndicators[i] = Ghost("range indicator " + i);

		sc.buyButtonObject = Obj("buy buttons", parent.transform);
		sc.buyButtonGraphics = RingGraphics(sc.buyButtonObject);
		sc.buyButtonRelays = Obj("buy button relays", parent.transform);
		sc.buyButtons = new buttonScript[6];
		// The ring order is turret, ice, fire, poison, electric, silo. Each entry is the first
		// attack number of its family, and the electric one is taken from Damage.electricA.
		int[] buyTowers = { 0, 4, 7, 13, Damage.electricA, 10 };
		for (int n = 0; n < 6; n++)
		{
			int t = buyTowers[n];
			// The script type is picked from the attack number: electricA gets the electric
			// script, 10 gets the silo script, and the rest get the melee script.
			string type = t == Damage.electricA ? "elecButtonScript" : t == 10 ? "siloButtonScript" : "meleeButtonScript";
			buttonScript b = RingButton(sc.buyButtonObject, n, 6, type, TowerName(t));
			// Replaces the generic box RingButton made with the tower's own info box.
			b.displayBox = TowerBox(t);
			towerInfo info = s.towers[t].GetComponent<towerInfo>();
			if (type == "meleeButtonScript")
			{
				meleeButtonScript m = b.GetComponent<meleeButtonScript>();
				// Melee and silo buttons take the same three fields but are separate types, so
				// each is set through its own GetComponent.
				m.tower = s.towers[t]; m.towerInformation = info; m.ghostControl = Ghost("buy ghost " + n);
			}
			else if (type == "siloButtonScript")
			{
				siloButtonScript m = b.GetComponent<siloButtonScript>();
				m.tower = s.towers[t]; m.towerInformation = info; m.ghostControl = Ghost("buy ghost " + n);
			}
			else
			{
				elecButtonScript m = b.GetComponent<elecButtonScript>();
				m.tower = s.towers[t]; m.towerInformation = info; m.mainGhost = Ghost("buy ghost " + n);
				// An electric buy button gets a main ghost and four partner ghosts.
				m.ghostControls = Enumerable.Range(0, 4).Select(k => Ghost("partner ghost " + k)).ToArray();
			}
			sc.buyButtons[n] = b;
		}

		sc.sellButtonObject = Obj("sell buttons", parent.transform);
		sc.sellButtonGraphics = RingGraphics(sc.sellButtonObject);
		sc.sellButtonRelays = Obj("sell button relays", parent.transform);
		// The order Sell, Upgrade, First Person matches the order of each tower's ustBoxes.
		sc.sellButtons = new[]
		{
			RingButton(sc.sellButtonObject, 0, 3, "sellButtonScript", "Sell"),
			RingButton(sc.sellButtonObject, 1, 3, "upgradeButtonScript", "Upgrade"),
			RingButton(sc.sellButtonObject, 2, 3, "fpsButtonScript", "First Person"),
		};

		sc.editButtonObject = Obj("edit buttons", parent.transform);
		sc.editButtonGraphics = RingGraphics(sc.editButtonObject);
		sc.editButtonRelays = Obj("edit button relays", parent.transform);
		// Each edit button carries one build type letter, paired by index with its label.
		string[] types = { "b", "p", "n", "s", "e" };
		string[] names = { "Build Ground", "Path", "Empty", "Start", "End" };
		sc.editButtons = new buttonScript[5];
		for (int n = 0; n < 5; n++)
		{
			sc.editButtons[n] = RingButton(sc.editButtonObject, n, 5, "customButtonScript", names[n]);
			sc.editButtons[n].GetComponent<customButtonScript>().buildTypeChar = types[n];
		}
		// Every ring, relay and button under the parent starts inactive. The ghosts, towers and
		// tracking max button are not children of the parent, so they stay active.
		parent.SetActiveRecursively(false);
	}

	static GUITexture RingGraphics(GameObject ring)
	{
		GameObject backdrop = Obj(ring.name + " backdrop", ring.transform);
		backdrop.layer = ButtonLayer;
		// A zero scale gives the backdrop no area on screen.
		backdrop.transform.localScale = Vector3.zero;	// the ring's backdrop takes no clicks of its own
		return backdrop.AddComponent<GUITexture>();
	}

	/// <summary>A ring button: buttonScript (number n, its behaviour by type name) with its GUITexture and
	/// highlight, placed on a circle around the tracked point.</summary>
	static buttonScript RingButton(GameObject ring, int n, int count, string type, string title)
	{
		// Angles start at the top (π/2) and step clockwise by 2π/count. With count 6, button 1 is
		// at π/6.
		float angle = Mathf.PI * 0.5f - 2 * Mathf.PI * n / count;
		// The circle is an ellipse with radii 0.12 by 0.15. Button 0 sits at (0, 0.15), and button
		// 1 of 6 at about (0.104, 0.075).
		GameObject go = Obj(title + " button", ring.transform, new Vector3(0.12f * Mathf.Cos(angle), 0.15f * Mathf.Sin(angle), 4));
		go.layer = ButtonLayer;
		go.transform.localScale = new Vector3(0.06f, 0.08f, 1);
		GUITexture tex = go.AddComponent<GUITexture>();
		// The behaviour script is added by name, with the same defaults Add gives, before
		// buttonScript is added.
		AddScript(go, type);
		buttonScript b = Add<buttonScript>(go);
		b.number = n;
		// The type name is also stored on buttonScript, so it matches the script just added.
		b.buttonType = type;
		b.buttonGraphics = tex;
		GameObject hl = Obj(title + " highlight", go.transform);
		// The highlight starts at zero scale.
		hl.transform.localScale = Vector3.zero;
		b.highlight = hl.AddComponent<GUITexture>();
		b.displayBox = Box(title, "");
		// Every ring button gets a plain box and a "Not here" box.
		b.invalidBox = Box(title, "Not here");
		return b;
	}

	public static ghostScript Ghost(string name)
	{
		GameObject go = Obj(name);
		ghostScript g = Add<ghostScript>(go);
		// Each ghost has one tower renderer and one range renderer, each with its own material.
		g.ghostRenderers = new Renderer[] { Mesh(Obj(name + " tower", go.transform), Mat(name + " tower", Color.white)) };
		g.rangeRenderers = new Renderer[] { Mesh(Obj(name + " range", go.transform), Mat(name + " range", Color.gray)) };
		return g;
	}

	static void FirstPersonHud(sceneControllerScript sc)
	{
		// There are six HUD slots, indexed by the hudIndex values TowerPrefab gives the towers.
		sc.fpsHUDObjects = new GameObject[6];
		sc.fpsHUDMaxOpacities = new float[6];
		sc.fpsHUDMaterial = Mat("fps HUD", Color.white);
		for (int i = 0; i < 6; i++)
		{
			GameObject hud = Obj("fps HUD " + i);
			Tex("fps HUD aimer " + i, hud.transform, new Vector3(0.5f, 0.5f, 1), new Vector2(0.2f, 0.2f));
			Animation a = hud.AddComponent<Animation>();
			// Each HUD gets a one-second "pull back" clip, set as its default clip.
			a.AddClip(AnimationClip.Create("pull back", 1), "pull back");
			a.clip = a["pull back"].clip;
			sc.fpsHUDObjects[i] = hud;
			// Every slot's maximum opacity is 0.8.
			sc.fpsHUDMaxOpacities[i] = 0.8f;
		}
	}

	// ---------------- prefabs the controller instantiates ----------------

	/// <summary>The wall avoidance detector each enemy gets (avoidanceBehavior on a trigger sphere).</summary>
	static GameObject BastoidCollider()
	{
		GameObject go = Obj("bastoid collider");
		// The detector is a trigger sphere with a 0.3 radius.
		SphereCollider c = go.AddComponent<SphereCollider>();
		c.isTrigger = true;
		c.radius = 0.3f;
		Add<avoidanceBehavior>(go);
		return Host.Prefab(go);
	}

	static GameObject HealthBar()
	{
		GameObject go = Obj("health bar");
		Healthbar h = Add<Healthbar>(go);
		// The bars start with zero size.
		h.healthBar = Tex("bar", go.transform, Vector3.zero, Vector2.zero);
		h.bkgBar = Tex("bar background", go.transform, Vector3.zero, Vector2.zero);
		h.textInd = Text("hp", go.transform, Vector3.zero, "");
		h.textOutline = new[] { Text("hp outline 1", go.transform, Vector3.zero, ""), Text("hp outline 2", go.transform, Vector3.zero, "") };
		GameObject ind = Obj("health indicator");
		// The indicator is its own prefab, half transparent and at zero scale.
		ind.AddComponent<GUITexture>().color = new Color(1, 1, 1, 0.5f);
		ind.transform.localScale = Vector3.zero;
		h.indicatorObject = Host.Prefab(ind);
		return Host.Prefab(go);
	}

	static GameObject CreditIndicator()
	{
		GameObject go = Obj("credit indicator");
		// The indicator starts at zero scale.
		go.transform.localScale = Vector3.zero;
		creditIndScript c = Add<creditIndScript>(go);
		// The GUIText sits on the prefab's root, not on a child like the outline.
		c.thisText = go.AddComponent<GUIText>();
		c.thisOutline = new[] { Text("credit outline", go.transform, Vector3.zero, "") };
		c.thisTransform = go.transform;
		c.positiveMaterial = Mat("credit positive", Color.green);
		c.negativeMaterial = Mat("credit negative", Color.red);
		c.outlineMaterial = Mat("credit outline", Color.black);
		return Host.Prefab(go);
	}

	static GameObject SpawnEffect(string name)
	{
		GameObject go = Obj(name);
		spawnEffectScript e = Add<spawnEffectScript>(go);
		e.thisTransform = go.transform;
		// The effect's colour starts fully transparent.
		e.thisRenderer = Mesh(go, Mat(name, new Color(1, 1, 1, 0)));
		return Host.Prefab(go);
	}

	static GameObject Alarm()
	{
		GameObject go = Obj("alarm");
		alarmScript a = Add<alarmScript>(go);
		a.lightList = new[] { Obj("alarm light", go.transform).AddComponent<Light>() };
		a.alarmAudio = go.AddComponent<AudioSource>();
		a.alarmAudio.clip = Clip("alarm", 2);
		// The alarm starts inactive, together with its light and audio.
		go.SetActiveRecursively(false);
		return go;
	}

	// ---------------- mazes, waves, enemies ----------------

	/// <summary>A maze prefab: mazeInfoScript named as the game keys its prefs, with waves of the enemy
	/// (children of the maze, waveScript each, numbered 1..).</summary>
	public static mazeInfoScript Maze(string name, GameObject enemy, int waves)
	{
		GameObject go = Obj(name + " maze");
		// Add gives the script an empty waveList, so the first Wave call below numbers its wave 1.
		mazeInfoScript mi = Add<mazeInfoScript>(go);
		mi.mazeName = name;
		mi.originalVictoryBox = Box(name + " complete");
		// All waves are added before the maze goes through Host.Prefab.
		for (int i = 0; i < waves; i++) Wave(mi, enemy);
		// The component returned is read from Host.Prefab's result.
		return Host.Prefab(go).GetComponent<mazeInfoScript>();
	}

	/// <summary>Adds a wave of the given enemy groups to a maze prefab, with its info box (waveInfoBox).</summary>
	public static waveScript Wave(mazeInfoScript maze, params GameObject[] bastoids)
	{
		// The number is one more than the waves already listed. A maze with two waves makes "wave
		// 3".
		int n = maze.waveList.Length + 1;
		GameObject go = Obj("wave " + n, maze.transform);
		Host.Prefab(go);
		waveScript w = Add<waveScript>(go);
		w.bastoids = bastoids;
		GameObject box = Obj("wave " + n + " box");
		waveInfoBox info = Add<waveInfoBox>(box);
		// The info shows the first group's name, such as "mech", or an empty name when there are
		// no groups.
		info.enemyName = bastoids.Length > 0 ? bastoids[0].name : "";
		info.enemySpeed = "fast";
		info.description = "Wave " + n;
		w.displayBox = Host.Prefab(box);
		// Each call makes a new array that is one wave longer, keeping the earlier waves in their
		// order.
		maze.waveList = maze.waveList.Concat(new[] { w }).ToArray();
		return w;
	}

	/// <summary>A maze graphics prefab (mazeGraphicsScript) with the cell graphics and the start and end lights.</summary>
	static GameObject MazeGraphics(string name)
	{
		GameObject go = Obj(name);
		mazeGraphicsScript g = Add<mazeGraphicsScript>(go);
		// Two materials are made, for path and build cells.
		g.levelMaterials = new[] { Mat(name + " path", Color.gray), Mat(name + " build", Color.gray) };
		g.pathGraphic = CellGraphic("path graphic");
		g.startGraphic = CellGraphic("start graphic");
		g.endGraphic = CellGraphic("end graphic");
		g.meleeGraphic = CellGraphic("melee graphic");
		GameObject startLight = Obj("start light");
		startLight.AddComponent<Light>();
		// Both lights are handed over as transforms of their Host.Prefab results.
		g.startLight = Host.Prefab(startLight).transform;
		GameObject endLight = Obj("end light");
		endLight.AddComponent<Light>();
		g.endLight = Host.Prefab(endLight).transform;
		return Host.Prefab(go);
	}

	static Transform CellGraphic(string name)
	{
		GameObject go = Obj(name);
		Mesh(go, Mat(name, Color.gray));
		return Host.Prefab(go).transform;
	}

	/// <summary>An enemy prefab: Pathwalk with the given behaviour (by its class name: mechBastoidBehavior,
	/// blobBastoidBehavior, ufoBastoidBehavior, circleBastoidBehavior, echoBastoidBehavior, sparkBastoidBehavior,
	/// stingerBastoidBehavior, elementalBastoidBehavior, elementalCircleBehavior, elementalUFOBehavior), a collider
	/// tagged "enemy" on the enemy layer, a kinematic rigidbody, a child light, the graphics the behaviour reads,
	/// the poison cloud and materials. A blob splits into two smaller blobs (which don't split).</summary>
	public static GameObject Enemy(string behavior, int number = 2, float speed = 5, string name = null)
	{
		// Without a name, the suffix is cut off: mechBastoidBehavior becomes "mech", and
		// elementalCircleBehavior becomes "elementalCircle".
		GameObject go = Obj(name ?? behavior.Replace("BastoidBehavior", "").Replace("Behavior", ""));
		go.tag = "enemy";
		go.layer = EnemyLayer;
		// The enemy collider is a 0.25 radius sphere. Tower rays find it through the enemy tag and
		// layer.
		go.AddComponent<SphereCollider>().radius = 0.25f;
		Rigidbody body = go.AddComponent<Rigidbody>();
		// A kinematic rigidbody without gravity lets triggers fire while the movement is left to
		// the scripts.
		body.isKinematic = true;
		body.useGravity = false;
		Pathwalk p = Add<Pathwalk>(go);
		p.bastoidBehaviorType = behavior;
		p.numberBastoids = number;
		p.moveSpeed = speed;
		p.groupSpacing = 1;
		p.fadeTime = 0.5f;
		// The materials are named after the enemy's object name, so a small blob's materials are
		// "small blob" and "small blob frozen".
		p.originalMaterial = Mat(go.name, Color.white);
		p.freezeMaterial = Mat(go.name + " frozen", Color.cyan);
		p.freezeColor = Color.cyan;
		p.childLight = Obj("enemy light", go.transform).AddComponent<Light>();
		// The graphics are chosen from the behaviour name and drawn with the enemy's own material.
		p.graphics = EnemyGraphics(go.name, behavior, p.originalMaterial);
		GameObject poison = Obj("poison cloud");
		poison.AddComponent<ParticleEmitter>();
		poison.AddComponent<ParticleRenderer>().sharedMaterial = Mat("poison", Color.green);
		p.poisonObject = Host.Prefab(poison);
		// The behaviour is added by class name after Pathwalk.
		Component b = AddScript(go, behavior);
		mechBastoidBehavior mech = b as mechBastoidBehavior;
		// Smoke and sparks are set only for the behaviour types that take them.
		if (mech != null) { mech.smokeObject = Emitter("smoke"); mech.sparkObject = Emitter("sparks"); }
		ufoBastoidBehavior ufo = b as ufoBastoidBehavior;
		if (ufo != null) { ufo.smokeObject = Emitter("smoke"); ufo.sparkObject = Emitter("sparks"); }
		echoBastoidBehavior echo = b as echoBastoidBehavior;
		if (echo != null) echo.sparkObject = Emitter("sparks");
		blobBastoidBehavior blob = b as blobBastoidBehavior;
		if (blob != null)
		{
			// Blobs test walls against WallLayer only.
			blob.wallMask = 1 << WallLayer;
			// Only an unnamed blob gets a split. The "small blob" it spawns has one member at the
			// same speed, and because it has a name it gets no split, so the recursion stops
			// there.
			if (name == null) blob.spawnObject = Enemy(behavior, 1, speed, "small blob");
		}
		return Host.Prefab(go);
	}

	/// <summary>The graphics an enemy's behaviour reads: fragments (rigidbodies) for the mechanical and UFO
	/// kinds, an emitter for the blob and the spark, a rigid body for the stinger, parts for circle and echo.</summary>
	static GameObject EnemyGraphics(string name, string behavior, Material material)
	{
		GameObject g = Obj(name + " graphics");
		Mesh(g, material);
		// mech, ufo, elementalUFO and plain elemental behaviours get two fragments.
		// elementalCircle fails every test here and falls to the circle branch.
		if (behavior.Contains("mech") || behavior.Contains("UFO") || behavior.Contains("ufo") || behavior == "elementalBastoidBehavior")
		{
			for (int i = 0; i < 2; i++)
			{
				GameObject fragment = Obj("fragment " + i, g.transform);
				fragment.AddComponent<Rigidbody>();
				fragment.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
				Mesh(fragment, material);
			}
		}
		else if (behavior.Contains("blob") || behavior.Contains("spark") || behavior.Contains("stinger"))
		{
			// The blob, spark and stinger each get a damage emitter.
			GameObject emitter = Obj("damage emitter", g.transform);
			emitter.AddComponent<ParticleEmitter>();
			emitter.AddComponent<ParticleAnimator>();
			if (behavior.Contains("spark")) emitter.tag = "enemy";	// the spark's damage emitter is the one tagged so
			if (behavior.Contains("stinger"))
			{
				// The stinger's graphics also hold a kinematic rigidbody and a trigger box.
				Rigidbody r = g.AddComponent<Rigidbody>();
				r.isKinematic = true;
				r.useGravity = false;
				g.AddComponent<BoxCollider>().isTrigger = true;
			}
		}
		else if (behavior.Contains("ircle"))
		{
			circleParts parts = Add<circleParts>(g);
			// A circle gets three parts, each drawn with the enemy's material.
			parts.partsList = Enumerable.Range(0, 3).Select(i => { GameObject part = Obj("part " + i, g.transform); Mesh(part, material); return part.transform; }).ToArray();
		}
		else if (behavior.Contains("echo"))
		{
			echoParts parts = Add<echoParts>(g);
			parts.sphere = Obj("sphere", g.transform).transform;
			parts.partsList = Enumerable.Range(0, 3).Select(i => Obj("part " + i, g.transform).transform).ToArray();
			// Each echo part gets a renderer, and its direction is listed at the same index.
			parts.partsRendererList = parts.partsList.Select(t => (Renderer)Mesh(t.gameObject, material)).ToArray();
			// The parts spin in the directions 1, -1, 1.
			parts.partsDirectionList = new[] { 1f, -1f, 1f };
		}
		return Host.Prefab(g);
	}

	/// <summary>A script by its class name, with Unity's serialized defaults (see Add).</summary>
	public static Component AddScript(GameObject go, string className)
	{
		// Adds the component by class name, then applies the same serialized defaults as Add.
		return Serialized(go.AddComponent(className));
	}

	/// <summary>A particle effect prefab (ParticleEmitter and ParticleAnimator).</summary>
	public static GameObject Emitter(string name)
	{
		GameObject go = Obj(name);
		go.AddComponent<ParticleEmitter>();
		go.AddComponent<ParticleAnimator>();
		// The particle material is named after the effect.
		go.AddComponent<ParticleRenderer>().sharedMaterial = Mat(name, Color.white);
		return Host.Prefab(go);
	}

	// ---------------- towers ----------------

	public static string TowerName(int attackNumber)
	{
		// The thresholds split 0 to 18 into families. 3 is Turret, 12 is Silo and 13 is Poison. A
		// number below 0 gives Turret and one above 18 gives Electric.
		if (attackNumber < 4) return "Turret";
		if (attackNumber < 7) return "Ice";
		if (attackNumber < 10) return "Fire";
		if (attackNumber < 13) return "Silo";
		if (attackNumber < 16) return "Poison";
		return "Electric";
	}

	/// <summary>A tower's info box prefab (towerInfoBox: its name, then cost, damage and rate from Damage's tables).</summary>
	static GameObject TowerBox(int attackNumber)
	{
		GameObject go = Obj(TowerName(attackNumber) + " " + attackNumber + " box");
		towerInfoBox b = Add<towerInfoBox>(go);
		// The name carries the attack number, as in "Ice 5".
		b.towerName = TowerName(attackNumber) + " " + attackNumber;
		b.attackNumber = attackNumber;
		b.description = TowerName(attackNumber) + " tower";
		return Host.Prefab(go);
	}

	/// <summary>Each family's first attack number; a family's levels follow it (turret has four).</summary>
	public static readonly int[] familyStart = { 0, 4, 7, 10, 13, 16 };

	/// <summary>A tower prefab for an attack number (0..18), with what its family's script reads. The root
	/// holds the script and its range (a trigger sphere on the Ignore Raycast layer); the "top" child is
	/// the collider the mouse finds (tag "tower", castMask). base (x axis) > gun (y axis) turn to aim, and
	/// "fps" (accelLookScript) is where the camera goes in first person.</summary>
	public static GameObject TowerPrefab(SceneObjects s, int attackNumber)
	{
		// The family name picks the script below and names the prefab.
		string family = TowerName(attackNumber);
		GameObject go = Obj(family + " " + attackNumber);
		// Layer 2 is Unity's Ignore Raycast. The large range sphere on the root therefore does not
		// block mouse rays, which find the "top" box instead.
		go.layer = 2;
		SphereCollider range = go.AddComponent<SphereCollider>();
		range.isTrigger = true;
		// Range radius is 20 for silos, 0.8 for electric and 2.5 for the rest.
		range.radius = family == "Silo" ? 20 : family == "Electric" ? 0.8f : 2.5f;
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.clip = Clip(family + " shot");
		GameObject top = Obj("top", go.transform);
		top.tag = "tower";
		// The top is on GroundLayer so castMask finds the tower.
		top.layer = GroundLayer;
		BoxCollider topBox = top.AddComponent<BoxCollider>();
		topBox.size = new Vector3(0.8f, 1, 0.8f);
		// The box is centred 0.5 up, so it spans from the ground to a height of 1.
		topBox.center = new Vector3(0, 0.5f, 0);
		Transform xAxis = Obj("base", go.transform, new Vector3(0, 0.5f, 0)).transform;
		Transform gun = Obj("gun", xAxis).transform;
		// The ghost is a child of the base's x axis, beside the gun.
		Transform ghost = Obj("ghost", xAxis).transform;
		GameObject fps = Obj("fps", go.transform, new Vector3(0, 0.6f, 0));
		// The "fps" look script turns the base and the gun, and is where the first-person camera
		// sits.
		accelLookScript look = Add<accelLookScript>(fps);
		look.parentTransform = go.transform;
		look.xAxisTransform = xAxis;
		look.yAxisTransform = gun;
		// The colour runs from white to red with the attack number: 0 is white, 9 is halfway and
		// 18 is red.
		Renderer body = Mesh(Obj("body", go.transform), Mat(family + " " + attackNumber, Color.Lerp(Color.white, Color.red, attackNumber / 18f)));
		// Stays 0 for turrets. The other families set it to their own HUD slot.
		int hud = 0;
		int enemyMask = 1 << EnemyLayer;
		transparencyControl t;
		if (family == "Turret")
		{
			turretTowerScript tt = Add<turretTowerScript>(go);
			tt.topCollider = top;
			tt.gun = gun;
			tt.ghost = ghost;
			tt.gunGraphics = Obj("gun graphics", gun).transform;
			tt.shotMarkers = new[] { Obj("shot marker", gun, new Vector3(0, 0, 0.3f)).transform };
			tt.rayMask = enemyMask;
			tt.sparks = Effect("sparks");
			tt.trail = Trail("trail");
			tt.fpsTrail = Trail("fps trail");
			tt.accelLookInstance = look;
			tt.towerAudio = audio;
			// True for turret levels 1 to 3, false for level 0.
			tt.isUpgrade = attackNumber != familyStart[0];
			t = tt;
		}
		else if (family == "Ice")
		{
			iceTowerScript it = Add<iceTowerScript>(go);
			it.missile = IceMissile();
			it.rayMask = enemyMask;
			it.towerCollider = top;
			it.accelLookInstance = look;
			t = it;
			hud = 1;
		}
		else if (family == "Fire")
		{
			fireTowerScript ft = Add<fireTowerScript>(go);
			ft.gun = gun;
			ft.ghost = ghost;
			ft.fireLight = Obj("fire light", gun).AddComponent<Light>();
			ft.fireEmitter = Obj("fire", gun).AddComponent<ParticleEmitter>();
			ft.pilotEmitter = Obj("pilot", gun).AddComponent<ParticleEmitter>();
			// True for fire levels 8 and 9.
			ft.isUpgrade = attackNumber != familyStart[2];
			ft.accelLookInstance = look;
			ft.fireCritObject = FireCritical();
			// The fireball takes the same critical prefab the tower holds.
			ft.fireManualObject = FireBall(ft.fireCritObject);
			GameObject aim = Obj("aimer", go.transform);
			ft.aimTransform = aim.transform;
			ft.aimRenderer = Mesh(aim, Mat("aimer", new Color(1, 0.5f, 0, 0.5f)));
			ft.aimScrollControl = Add<scrollingTextureScript>(aim);
			GameObject aimCollider = Obj("aim collider", aim.transform);
			// The aim collider is a trigger sphere on a child of the aimer.
			aimCollider.AddComponent<SphereCollider>().isTrigger = true;
			ft.aimCollider = aimCollider;
			ft.towerShotAudio = Obj("shot audio", go.transform).AddComponent<AudioSource>();
			ft.towerShotAudio.clip = Clip("fireball");
			t = ft;
			hud = 2;
		}
		else if (family == "Silo")
		{
			ballisticSiloScript bs = Add<ballisticSiloScript>(go);
			GameObject doors = Obj("doors", go.transform);
			Animation open = doors.AddComponent<Animation>();
			open.AddClip(AnimationClip.Create("open", 0.5f), "open");
			// "open" is both added and set as the doors' default clip.
			open.clip = open["open"].clip;
			// The missile carries this tower's attack number.
			bs.missile = BallisticMissile(attackNumber);
			bs.fpsAssembly = Obj("fps assembly", go.transform).transform;
			bs.fpsAssemblyMarker = Obj("fps assembly marker", go.transform, new Vector3(0, 2, 0)).transform;
			bs.openingSound = Clip("opening");
			bs.closingSound = Clip("closing");
			bs.accelLookInstance = look;
			t = bs;
			// The silo's HUD slot comes from its own constant.
			hud = ballisticSiloScript.siloHUDIndex;
		}
		else if (family == "Poison")
		{
			poisonTowerScript pt = Add<poisonTowerScript>(go);
			Animation anim = Obj("puffer", go.transform).AddComponent<Animation>();
			anim.AddClip(AnimationClip.Create("idle", 1), "idle");
			anim.AddClip(AnimationClip.Create("puff", 0.6f), "puff");
			// The idle clip is the default, and "puff" is added beside it.
			anim.clip = anim["idle"].clip;
			pt.anim = anim;
			pt.poison = Effect("poison puff", Mat("poison", Color.green));
			pt.accelLookInstance = look;
			pt.xAxis = xAxis;
			// The marker sits where the base does, 0.5 up.
			pt.xAxisMarker = Obj("x axis marker", go.transform, new Vector3(0, 0.5f, 0)).transform;
			t = pt;
			hud = 3;
		}
		else
		{
			elecTowerScript et = Add<elecTowerScript>(go);
			et.electricityPrefab = Electricity();
			// The electric tower's only collider is the top.
			et.towerColliders = new[] { top };
			et.accelLookInstance = look;
			et.audioTransform = Obj("audio", go.transform).transform;
			et.towerAudio = audio;
			et.rayMask = enemyMask;
			et.sparks = Effect("sparks");
			et.trail = Trail("bolt");
			t = et;
			// Electric uses HUD slot 5.
			hud = 5;
		}
		// These fields belong to the shared transparencyControl base, so they are set once for
		// every family.
		t.attackNumber = attackNumber;
		t.hudIndex = hud;
		t.towerRenderers = new[] { body };
		t.fpsTransform = fps.transform;
		// Each tower gets one light, on a child object.
		t.lights = new[] { Obj("tower light", go.transform).AddComponent<Light>() };
		t.displayBox = TowerBox(attackNumber);
		// The boxes are Sell, Upgrade, First Person, matching the sell ring. Index 1 is replaced
		// when a next level exists.
		t.ustBoxes = new[] { Box("Sell " + family), Box("Upgrade " + family), Box("First Person") };
		// The next level of a family is its upgrade (set once the family's prefabs exist).
		if (attackNumber > 0 && Array.IndexOf(familyStart, attackNumber) < 0)
		{
			// Attack 5 marks 4 as able to upgrade to 5. At 7, the start of fire, nothing is
			// changed, so 6 keeps its script's own canUpgrade.
			towerInfo below = s.towers[attackNumber - 1].GetComponent<towerInfo>();
			below.canUpgrade = true;
			below.upgradeTower = go;
			// The upgrade box shows the next level's info box.
			below.ustBoxes[1] = TowerBox(attackNumber);
		}
		// s.towers stores this result, so the lower level's upgradeTower refers to the object
		// built here, not to this result.
		return Host.Prefab(go);
	}

	/// <summary>A short-lived effect (shockwaveAutoDestruct: grows, fades and destroys itself).</summary>
	public static GameObject Effect(string name, Material material = null)
	{
		GameObject go = Obj(name);
		ParticleRenderer r = go.AddComponent<ParticleRenderer>();
		// Without a material, a white one named after the effect is made.
		r.sharedMaterial = material ?? Mat(name, Color.white);
		go.AddComponent<ParticleEmitter>();
		shockwaveAutoDestruct d = Add<shockwaveAutoDestruct>(go);
		// The effect lasts 0.3 s and grows to unit scale.
		d.lifeTime = 0.3f;
		d.maxScale = Vector3.one;
		d.shockTransform = go.transform;
		d.shockRenderer = r;
		return Host.Prefab(go);
	}

	/// <summary>A shot's line (lineAutoDestruct).</summary>
	static GameObject Trail(string name)
	{
		GameObject go = Obj(name);
		lineAutoDestruct l = Add<lineAutoDestruct>(go);
		// The light and the line renderer sit on the same object.
		l.shotLight = go.AddComponent<Light>();
		l.thisRenderer = go.AddComponent<LineRenderer>();
		l.thisMaterials = new[] { Mat(name, Color.white) };
		return Host.Prefab(go);
	}

	static GameObject IceMissile()
	{
		GameObject go = Obj("ice missile");
		missileScript m = Add<missileScript>(go);
		go.AddComponent<Light>();
		go.AddComponent<AudioSource>().clip = Clip("ice hit");
		go.AddComponent<SphereCollider>().isTrigger = true;
		// The trigger sphere's radius is 0.1.
		go.GetComponent<SphereCollider>().radius = 0.1f;
		Rigidbody r = go.AddComponent<Rigidbody>();
		// A kinematic rigidbody without gravity lets the trigger meet enemy colliders while the
		// script moves the missile.
		r.isKinematic = true;
		r.useGravity = false;
		GameObject graphics = Obj("ice missile graphics");
		Mesh(graphics, Mat("ice missile", Color.cyan));
		m.missileGraphics = Host.Prefab(graphics);
		// The cold sparks come from Effect, so they destroy themselves after 0.3 s.
		m.coldSparks = Effect("cold sparks");
		return Host.Prefab(go);
	}

	static GameObject FireCritical()
	{
		GameObject go = Obj("fire critical");
		fireCriticalScript f = Add<fireCriticalScript>(go);
		// The emitter is on the prefab's root.
		f.emitter = go.AddComponent<ParticleEmitter>();
		return Host.Prefab(go);
	}

	static GameObject FireBall(GameObject crit)
	{
		GameObject go = Obj("fireball");
		Fireball f = Add<Fireball>(go);
		f.puff = Effect("puff");
		f.explosion = Effect("explosion");
		// The explosion hits enemies only, 1 << 9 = 512.
		f.explosionMask = 1 << EnemyLayer;
		// The ray also stops on the ground: 512 | 256 = 768.
		f.rayMask = (1 << EnemyLayer) | (1 << GroundLayer);
		f.fireCritObject = crit;
		f.fireEffectObject = Effect("burning");
		f.thisTransform = go.transform;
		// The fireball's rigidbody is not kinematic.
		f.thisRigidbody = go.AddComponent<Rigidbody>();
		go.AddComponent<SphereCollider>().isTrigger = true;
		f.thisLight = go.AddComponent<Light>();
		f.emitters = new[] { go.AddComponent<ParticleEmitter>() };
		f.trail = Obj("fireball trail", go.transform).AddComponent<TrailRenderer>();
		return Host.Prefab(go);
	}

	static GameObject BallisticMissile(int attackNumber)
	{
		GameObject go = Obj("ballistic missile");
		ballisticMissileScript m = Add<ballisticMissileScript>(go);
		m.attackNumber = attackNumber;
		m.towerRenderers = new Renderer[] { Mesh(Obj("missile body", go.transform), Mat("missile", Color.white)) };
		m.smokePartEmit = Obj("smoke", go.transform).AddComponent<ParticleEmitter>();
		m.smokePartEmit.gameObject.AddComponent<ParticleAnimator>();
		m.firePartEmit = Obj("exhaust", go.transform).AddComponent<ParticleEmitter>();
		m.firePartEmit.gameObject.AddComponent<ParticleAnimator>();
		m.shockwave = Effect("shockwave");
		m.explosion = Effect("explosion");
		m.destructExplosion = Effect("self destruct");
		m.headLight = Obj("head light", go.transform).AddComponent<Light>();
		m.tailLight = Obj("tail light", go.transform).AddComponent<Light>();
		// The camera marker sits one unit behind the missile.
		m.cameraMarker = Obj("camera marker", go.transform, new Vector3(0, 0, -1)).transform;
		m.rotatingTransform = Obj("spinner", go.transform).transform;
		// The explosion hits the enemy layer only.
		m.explosionMask = 1 << EnemyLayer;
		m.explosionSound = Clip("explosion");
		go.AddComponent<AudioSource>().clip = Clip("rocket");
		go.AddComponent<SphereCollider>().isTrigger = true;
		// The trigger sphere's radius is 0.2.
		go.GetComponent<SphereCollider>().radius = 0.2f;
		Rigidbody r = go.AddComponent<Rigidbody>();
		r.isKinematic = true;
		r.useGravity = false;
		return Host.Prefab(go);
	}

	static GameObject Electricity()
	{
		GameObject go = Obj("electricity");
		// Like a tower's range, the electricity is on Ignore Raycast, so mouse rays pass through
		// it.
		go.layer = 2;
		electricity e = Add<electricity>(go);
		SphereCollider range = go.AddComponent<SphereCollider>();
		range.isTrigger = true;
		// The reach is 1.2, wider than the tower's 0.8 range.
		range.radius = 1.2f;
		GameObject sparks = Obj("arc sparks", go.transform);
		e.sparksEmitter = sparks.AddComponent<ParticleEmitter>();
		e.sparksAnimator = sparks.AddComponent<ParticleAnimator>();
		e.sparksTransform = sparks.transform;
		e.sparkLight = sparks.AddComponent<Light>();
		e.appearSound = Clip("arc");
		// There are three arc line renderers, each on its own child.
		e.lineRenderers = Enumerable.Range(0, 3).Select(i => Obj("arc frame " + i, go.transform).AddComponent<LineRenderer>()).ToArray();
		go.AddComponent<AudioSource>().clip = Clip("arc hum");
		return Host.Prefab(go);
	}
}
