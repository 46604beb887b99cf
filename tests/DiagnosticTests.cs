using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The diagnostic and small display scripts, each on the objects it is put on.</summary>
public class DiagnosticTests : GameTest
{
	static Autowaypoint Waypoint(float x, float z)
	{
		GameObject o = new GameObject("waypoint " + x + "," + z);
		o.transform.position = new Vector3(x, 0, z);
		return o.AddComponent<Autowaypoint>();
	}

	[Fact]
	public void WalkerGoesRoundTheWallByConnectedWaypointsAndCountersShowTheirText()
	{
		// A walker standing just short of the first of four waypoints at the corners of a square, a wall
		// (layer 8) in its middle. The walker comes first, so its Start may run before the waypoints' own.
		GameObject walker = new GameObject("walker");
		walker.transform.position = new Vector3(0, 0, -1);
		waypointWalk walk = walker.AddComponent<waypointWalk>();
		walk.mask = 1 << 8;
		Autowaypoint a = Waypoint(0, 0), b = Waypoint(10, 0), c = Waypoint(10, 10), d = Waypoint(0, 10);
		GameObject wall = new GameObject("wall");
		wall.layer = 8;
		wall.transform.position = new Vector3(5, 0, 5);
		wall.AddComponent<BoxCollider>().size = new Vector3(4, 2, 4);

		GameObject counters = new GameObject("counters");
		FPSCounter fps = counters.AddComponent<FPSCounter>();
		fps.frameInd = new GameObject("frame rate").AddComponent<GUIText>();
		fps.fixedDeltaInd = new GameObject("fixed delta").AddComponent<GUIText>();
		counters.AddComponent<detectLeaks>();
		detectMatLeaks mats = counters.AddComponent<detectMatLeaks>();
		mats.numMaterials = 2;
		Material red = new Material(Shader.Find("Diffuse")) { name = "red" };
		Material blue = new Material(Shader.Find("Diffuse")) { name = "blue" };
		Host.Frame();

		// Each waypoint reaches its two neighbours; the wall hides the opposite corner.
		Assert.Equal(new HashSet<Autowaypoint> { b, d }, a.connected.Cast<Autowaypoint>().ToHashSet());
		Assert.Equal(new HashSet<Autowaypoint> { a, c }, d.connected.Cast<Autowaypoint>().ToHashSet());
		Assert.Same(c, Autowaypoint.FindClosest(new Vector3(9, 0, 12)));

		// Facing +z from a, the walker goes round the wall by d, c and b, never through it, back to a.
		List<Autowaypoint> visited = new List<Autowaypoint>();
		Bounds wallBounds = wall.collider.bounds;
		Until(() =>
		{
			Vector3 p = walker.transform.position;
			Assert.False(wallBounds.Contains(new Vector3(p.x, 0, p.z)), "walked into the wall");
			Autowaypoint near = Autowaypoint.FindClosest(p);
			if ((near.transform.position - p).magnitude < walk.pickNextWaypointDistance && (visited.Count == 0 || visited.Last() != near)) visited.Add(near);
			return visited.Count == 5;
		}, 30);
		Assert.Equal(new[] { a, d, c, b, a }, visited);

		// The frame-rate counter shows 60 frames a second and the physics step.
		Assert.Equal("frame rate = 60.0", fps.frameInd.text);
		Assert.Equal("fixed delta = 0.020", fps.fixedDeltaInd.text);

		// The leak counters show nothing until L is held, then the counts of the scene.
		Assert.DoesNotContain(Host.drawnText, t => t.StartsWith("GameObjects") || t.StartsWith("Materials"));
		Input.SetKey(KeyCode.L, true);
		Host.Run(0.1f);
		int objects = Object.FindObjectsOfType(typeof(GameObject)).Length;
		Assert.Equal(9, objects);
		Assert.Contains("GameObjects " + objects, Host.drawnText);
		Assert.Contains("Components " + Object.FindObjectsOfType(typeof(Component)).Length, Host.drawnText);
		Assert.Equal(2, Host.drawnText.Count(t => t == "Materials 2"));
		Assert.Contains("red", Host.drawnText);
		Assert.Contains("blue", Host.drawnText);
		Object.DestroyImmediate(red);
		Host.Frame();
		Assert.Contains("Materials 1", Host.drawnText);
		Input.SetKey(KeyCode.L, false);
		Host.Frame();
		Assert.DoesNotContain(Host.drawnText, t => t.StartsWith("GameObjects") || t.StartsWith("Materials"));

		// A walker that reaches a waypoint with no way on stays by it, and the frames go on.
		foreach (Autowaypoint w in new[] { a, b, c, d }) Object.Destroy(w.gameObject);
		Object.Destroy(walker);
		Host.Frame();
		Autowaypoint deadEnd = Waypoint(20, 0);
		GameObject stray = new GameObject("stray walker");
		stray.transform.position = new Vector3(20, 0, -1);
		waypointWalk strayWalk = stray.AddComponent<waypointWalk>();
		Assert.True(System.Threading.Tasks.Task.Run(() => Host.Run(2)).Wait(20000), "the walker's pick never ended");
		Assert.True((stray.transform.position - deadEnd.transform.position).magnitude < 2 * strayWalk.pickNextWaypointDistance, "the walker stays by the dead end");
	}

	static Camera MainCamera(Vector3 position, Transform parent = null)
	{
		GameObject o = new GameObject("Main Camera");
		o.tag = "MainCamera";
		o.transform.parent = parent;
		o.transform.position = position;
		return o.AddComponent<Camera>();
	}
	static void Click(Vector3 screenPoint)
	{
		Input.SetMousePosition(screenPoint);
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Frame();
	}

	/// <summary>The game controller supplies the real-time delta the display scripts read; the game is paused part way.</summary>
	[Fact]
	public void DisplayScriptsTurnScrollAndAimTheirObjectsInGameOrRealTime()
	{
		Program.BuildSceneZero();
		Host.Frame();
		GameObject logo = new GameObject("logo");
		logo.AddComponent<rotateAroundY>().rotationSpeed = 90;
		// Two track pieces share the enemy's own material copy, as Pathwalk gives it to them.
		Material trackMaterial = new Material(Shader.Find("Diffuse"));
		for (int i = 0; i < 2; i++)
		{
			GameObject track = new GameObject("track " + i);
			track.AddComponent<MeshRenderer>().material = trackMaterial;
			track.AddComponent<trackAnimation>();
		}
		trackAnimation.animationSpeed = 0.2f;
		Material water = new Material(Shader.Find("Diffuse"));
		scrollingTextureScript scroll = new GameObject("water").AddComponent<scrollingTextureScript>();
		scroll.theMaterial = water;
		scroll.scrollSpeedX = 0.1f;
		scroll.scrollSpeedY = 0.3f;
		GameObject turret = new GameObject("turret"), head = new GameObject("head"), target = new GameObject("target");
		turret.AddComponent<lookAtScript>().target = target.transform;
		animateRotation spin = new GameObject("spinner").AddComponent<animateRotation>();
		spin.toRotate = head.transform;
		spin.relRotSpeed = 2;
		sceneControllerScript.rotationParameter = 20;

		Host.Run(1);
		Assert.Equal(90, logo.transform.eulerAngles.y, 0);
		Assert.Equal(0.2f, trackMaterial.GetTextureOffset("_MainTex").y, 2);
		Assert.Equal(0, trackMaterial.GetTextureOffset("_MainTex").x, 3);
		Assert.Equal(0.1f, water.GetTextureOffset("_MainTex").x, 2);
		Assert.Equal(0.3f, water.GetTextureOffset("_MainTex").y, 2);
		Assert.Equal(40, head.transform.eulerAngles.y, 1);
		target.transform.position = new Vector3(-3, 0, 0);
		sceneControllerScript.rotationParameter = 100;
		Host.Frame();
		Assert.True((turret.transform.forward - new Vector3(-1, 0, 0)).magnitude < 1e-5f);
		Assert.Equal(200, head.transform.eulerAngles.y, 1);

		// Paused: the tracks stop with the enemies, the logo and the water go on in real time.
		float tracks = trackMaterial.GetTextureOffset("_MainTex").y, turn = logo.transform.eulerAngles.y, flow = water.GetTextureOffset("_MainTex").y;
		sceneControllerScript.paused = true;
		gameControllerScript.AdjustTimeScale(1);
		Host.Run(1);
		sceneControllerScript.paused = false;
		Assert.Equal(tracks, trackMaterial.GetTextureOffset("_MainTex").y);
		Assert.Equal(turn + 90, logo.transform.eulerAngles.y, 2);
		Assert.Equal(flow + 0.3f, water.GetTextureOffset("_MainTex").y, 4);
		// The offsets wrap into 0..1.
		Host.Run(2);
		Assert.Equal(flow + 0.9f - 1, water.GetTextureOffset("_MainTex").y, 4);
		Vector2 scale = water.GetTextureScale("_MainTex");
		Assert.InRange(scale.x, 0.5f, 1.5f);
		Assert.InRange(scale.y, 0.5f, 1.5f);

		// A disabled logo stops turning.
		logo.GetComponent<rotateAroundY>().enabled = false;
		turn = logo.transform.eulerAngles.y;
		Host.Run(0.5f);
		Assert.Equal(turn, logo.transform.eulerAngles.y);

		// A glow switched off and on again still follows the scene's colour on its own material copy.
		MeshRenderer lamp = new GameObject("lamp").AddComponent<MeshRenderer>();
		lamp.sharedMaterial = water;
		glowEmissiveScript glow = lamp.gameObject.AddComponent<glowEmissiveScript>();
		Host.Frame();
		glow.enabled = false;
		Host.Frame();
		glow.enabled = true;
		sceneControllerScript.colorLerpParameter = 1;
		Host.Frame();
		Assert.True(lamp.sharedMaterial && lamp.sharedMaterial != water);
		Assert.Equal(glow.endColor, lamp.sharedMaterial.GetColor("_Emission"));
	}

	[Fact]
	public void ClickingTheTestObjectShakesTheCameraThenHandsItBack()
	{
		Transform holder = new GameObject("cameraHolder").transform;
		holder.position = new Vector3(0, 2, -3);
		Camera cam = MainCamera(holder.position, holder);
		CameraShake shake = cam.gameObject.AddComponent<CameraShake>();
		GameObject box = new GameObject("box");
		box.transform.position = new Vector3(0, 2, 0);
		box.AddComponent<BoxCollider>();
		testCameraShake test = box.AddComponent<testCameraShake>();
		test.cameraShake = shake;
		test.duration = 1;
		test.shakeVelocity = 10;
		Host.Frame();

		Click(cam.WorldToScreenPoint(box.transform.position));
		Host.Run(0.4f);
		Assert.Equal("shaker", cam.transform.parent.name);
		Assert.Same(holder, cam.transform.parent.parent);
		Assert.NotEqual(holder.position, cam.transform.position);

		Host.Run(0.7f);
		Assert.Same(holder, cam.transform.parent);
		Assert.True((cam.transform.position - holder.position).magnitude < 1e-4f);
		Assert.Equal(Quaternion.identity, cam.transform.localRotation);
		Assert.Null(GameObject.Find("shaker"));
	}

	[Fact]
	public void DraggingTheGlobeAimsItAndReleasingSpinsItByTheMouseMotion()
	{
		Camera cam = MainCamera(new Vector3(0, 0, -10));
		GameObject globe = new GameObject("globe");
		globe.AddComponent<SphereCollider>().radius = 2;
		globe.AddComponent<Rigidbody>().useGravity = false;
		Transform cube = new GameObject("cube").transform;
		cube.parent = globe.transform;
		RotateWithMouse rotate = globe.AddComponent<RotateWithMouse>();
		rotate.cube = cube;
		rotate.torqueForce = 2;
		Host.Frame();

		// The press aims the globe at the point under the mouse, leaving the cube as it was.
		Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(1, 0, -1.7f)));
		Input.SetMouseButton(0, true);
		Host.Frame();
		Quaternion grabbed = globe.transform.rotation;
		Vector3 aim = globe.transform.forward;
		Assert.True(aim.x > 0.3f && aim.z < -0.5f, "aimed at " + aim);
		Assert.Equal(Quaternion.identity, cube.rotation);
		// Dragging keeps it aimed at the mouse, the cube turning with it.
		Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(-1, 0, -1.7f)));
		Host.Frame();
		Assert.True(globe.transform.forward.x < -0.3f);
		Assert.InRange(Quaternion.Angle(grabbed, globe.transform.rotation), 30, 90);
		Assert.Equal(Quaternion.Angle(grabbed, globe.transform.rotation), Quaternion.Angle(Quaternion.identity, cube.rotation), 1);

		// Released while the mouse moves right, it spins the other way round the up axis, at 2 x 1.5 rad/s.
		Quaternion before = globe.transform.rotation, cubeBefore = cube.rotation;
		Input.SetAxis("Mouse X", 1.5f);
		Input.SetMouseButton(0, false);
		Host.Frame();
		Input.SetAxis("Mouse X", 0);
		Assert.Equal(new Vector3(0, -3, 0), globe.rigidbody.angularVelocity);
		Host.Run(0.5f);
		float turned = Quaternion.Angle(before, globe.transform.rotation);
		Assert.InRange(turned, 1.4f * Mathf.Rad2Deg, 1.6f * Mathf.Rad2Deg);
		Assert.Equal(turned, Quaternion.Angle(cubeBefore, cube.rotation), 1);
		Assert.True((before * Vector3.forward).x < (globe.transform.forward).x, "turned the wrong way");
	}

	[Fact]
	public void TestCounterButtonsRunPauseAndEndTheCountdownText()
	{
		GameObject texts = new GameObject("countdown");
		Countdown countdown = texts.AddComponent<Countdown>();
		countdown.staticText = new GameObject("static").AddComponent<GUIText>();
		countdown.flashingText = new GameObject("flashing").AddComponent<GUIText>();
		countdown.textTransforms = new[] { countdown.staticText.transform, countdown.flashingText.transform };
		new GameObject("testCounter").AddComponent<testCounter>();
		Host.Frame();
		Assert.Contains("Start Count", Host.drawnText);
		Assert.False(countdown.staticText.enabled);

		// Buttons sit in a 200 x 200 panel whose corner is at the screen centre (GUI y runs down).
		Vector3 startCount = new Vector3(512 + 100, 768 - (384 + 42)), pause = new Vector3(512 + 100, 768 - (384 + 72));
		Vector3 startWave = new Vector3(512 + 100, 768 - (384 + 132));
		Click(startCount);
		Assert.True(countdown.staticText.enabled);
		Assert.Equal("10", countdown.staticText.text);
		Host.Run(2.1f);
		Assert.Equal("8", countdown.staticText.text);
		Assert.Equal("8", countdown.flashingText.text);

		Click(pause);
		string held = countdown.staticText.text;
		Host.Run(2);
		Assert.Equal(held, countdown.staticText.text);

		Click(startWave);
		Host.Run(0.5f);
		Assert.False(countdown.staticText.enabled);
		Assert.Equal(Vector3.zero, countdown.staticText.transform.localScale);
	}

	/// <summary>resolutionTest and triggerTestScript report by the log.</summary>
	[Fact]
	public void TestScriptsLogTheResolutionsAndTheTriggerCalls()
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			string modes = string.Join("\n", Screen.resolutions.Select(r => "width = " + r.width + ", height = " + r.height + ", rate = " + r.refreshRate));
			// The game controller has set the window up (first launch: a 1050 high window on the 1080 desktop).
			Program.BuildSceneZero();
			Host.Run(1);
			Assert.Equal(1050, Screen.height);
			new GameObject("resolutionTest").AddComponent<resolutionTest>().logResolutions = true;
			Host.Frame();
			string text = log.ToString().Replace("\r", "");
			Assert.Contains("unsorted resolutions\n" + modes + "\nsorted resolutions\nwidth = 1920, height = 1080", text);
			Assert.Contains("appropriate resolutions\nwidth = 1920, height = 1080, rate = 60\nwidth = 1680, height = 1050, rate = 60\nwidth = 1280, height = 1024", text);
			Input.SetButton("Fire1", true);
			Host.Frame();
			Input.SetButton("Fire1", false);
			Host.Frame();
			text = log.ToString().Replace("\r", "");
			Assert.Contains("Current resolution: width = 1920, height = 1080\nClosest index = 1\n", text);

			// A ball passing through a trigger: one call per physics step while it is inside.
			GameObject gate = new GameObject("gate");
			BoxCollider box = gate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1, 1, 2);
			gate.AddComponent<triggerTestScript>();
			GameObject ball = new GameObject("ball");
			ball.transform.position = new Vector3(0, 0, -3);
			ball.AddComponent<SphereCollider>().radius = 0.25f;
			Rigidbody body = ball.AddComponent<Rigidbody>();
			body.useGravity = false;
			body.velocity = new Vector3(0, 0, 5);
			Host.Run(1.5f);
			int[] counts = log.ToString().Split('\n').Where(l => l.StartsWith("ball entered the trigger of gate."))
				.Select(l => int.Parse(l.Split(" has been triggered ")[1].Split(' ')[0])).ToArray();
			// 2.5 units inside at 5 units a second: 0.5 s, 25 steps of 0.02 s, the first one the entry.
			Assert.InRange(counts.Length, 23, 25);
			Assert.Equal(Enumerable.Range(1, counts.Length), counts);
		}
		finally { Console.SetOut(console); }
	}
}
