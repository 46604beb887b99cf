// Plain stand-in for the Unity player: the player loop (Host), Time, Application, Screen and Debug.
// Not the engine: time advances in fixed frames, not by the wall clock, so runs repeat; there is no
// renderer. Host is the host's part, for example/ and tests/: run frames, build levels, read the GUI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>Real seconds a frame takes.</summary>
		public static float frameTime = 1f / 60f;
		/// <summary>Builds a level's objects when Application.LoadLevel loads it (scenes are not written).</summary>
		public static Action<int> levelBuilder;
		/// <summary>The text of every GUI Box, Label, Button and TextField drawn in the last frame.</summary>
		public static readonly List<string> drawnText = new List<string>();
		/// <summary>Every level load, in order.</summary>
		public static readonly List<int> loadedLevels = new List<int>();
		/// <summary>The URLs Application.OpenURL was asked to open.</summary>
		public static readonly List<string> openedURLs = new List<string>();
		public static bool quit;

		internal static readonly List<Behaviour> pendingAwake = new List<Behaviour>();
		internal static bool deferAwake = true;
		internal static int fixedSteps;
		static float fixedAccumulator;
		static int pendingLevel = -1;
		static bool quitRequested;

		/// <summary>Marks an object and its children as a prefab: kept out of the scene, copied by Instantiate.</summary>
		public static GameObject Prefab(GameObject go)
		{
			go.isPrefab = true;
			go.keepOnLoad = true;
			foreach (Transform child in go.transform.children) Prefab(child.gameObject);
			return go;
		}

		/// <summary>Destroys everything and puts time, input, screen and the level back to the start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			foreach (Object o in Object.live.ToArray()) o.DestroyNow();
			Object.pendingDestroys.Clear();
			pendingAwake.Clear();
			Coroutine.running.Clear();
			MonoBehaviour.invocations.Clear();
			Physics.Clear();
			drawnText.Clear();
			loadedLevels.Clear();
			openedURLs.Clear();
			levelBuilder = null;
			quit = quitRequested = false;
			pendingLevel = -1;
			fixedSteps = 0;
			fixedAccumulator = 0;
			Time.Reset();
			Random.Reset(0);
			Input.Reset();
			Screen.Reset();
			GUI.Reset();
			Application.loadedLevel = 0;
			PlayerPrefs.Load();
		}

		/// <summary>Runs frames for the given seconds of real time, or until the player quits.</summary>
		public static void Run(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!quit && Time.realtimeSinceStartup < end - 0.0001f) Frame();
		}
		/// <summary>Runs frames until the condition holds (true) or the seconds run out (false).</summary>
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!condition())
			{
				if (quit || Time.realtimeSinceStartup >= end) return false;
				Frame();
			}
			return true;
		}

		static IEnumerable<Behaviour> Running()
		{
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (!go.InScene || !go.active) continue;
				foreach (Component c in go.components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b != null && b.Running) yield return b;
				}
			}
		}
		static void Send(string message, object arg = null)
		{
			foreach (Behaviour b in Running()) if (b is MonoBehaviour) ((MonoBehaviour)b).Call(message, arg);
		}
		/// <summary>An update message; as in Unity, a script made during the frame gets its Start first.</summary>
		static void SendUpdate(string message)
		{
			foreach (Behaviour b in Running())
			{
				if (!b.started && b.Running) { b.started = true; b.Message("Start"); }
				if (b.Running && b is MonoBehaviour) ((MonoBehaviour)b).Call(message, null);
			}
		}

		static void FlushAwake()
		{
			while (pendingAwake.Count > 0)
			{
				Behaviour[] list = pendingAwake.Where(b => !b.destroyed && !b.go.isPrefab && b.go.active).ToArray();
				if (list.Length == 0) break;
				foreach (Behaviour b in list) pendingAwake.Remove(b);
				foreach (Behaviour b in list) b.Awaken();
			}
		}

		/// <summary>One frame of the player loop, in Unity's order.</summary>
		public static void Frame()
		{
			if (quit) return;
			FlushAwake();
			deferAwake = false;
			try
			{
				Time.Advance(frameTime);
				Input.BeginFrame();
				foreach (Behaviour b in Running())
				{
					if (b.started || !b.Running) continue;
					b.started = true;
					b.Message("Start");
				}
				fixedAccumulator += Time.deltaTime;
				while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.inFixedStep = true;
					SendUpdate("FixedUpdate");
					Physics.Step(Time.fixedDeltaTime);
					fixedSteps++;
					Coroutine.Resume(true, Time.frameCount);
					Time.inFixedStep = false;
				}
				Input.SendMouseEvents();
				SendUpdate("Update");
				MonoBehaviour.RunInvocations();
				Coroutine.Resume(false, Time.frameCount);
				SendUpdate("LateUpdate");
				GUI.RunOnGUI(Running().OfType<MonoBehaviour>().Where(m => m.HasMethod("OnGUI")).ToList());
				Object.ProcessDestroys(true);
				Input.EndFrame();
				if (pendingLevel >= 0) LoadPendingLevel();
				if (quitRequested) DoQuit();
			}
			finally { deferAwake = true; }
		}

		internal static void RequestLevel(int level) { pendingLevel = level; }
		static void LoadPendingLevel()
		{
			int level = pendingLevel;
			pendingLevel = -1;
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
			Object.ProcessDestroys(false);
			Application.loadedLevel = level;
			loadedLevels.Add(level);
			Debug.Log("Loaded level " + level);
			deferAwake = true;
			if (levelBuilder != null) levelBuilder(level);
			FlushAwake();
			deferAwake = false;
			Send("OnLevelWasLoaded", level);
		}

		internal static void RequestQuit() { quitRequested = true; }
		static void DoQuit()
		{
			quitRequested = false;
			Application.quitCancelled = false;
			Send("OnApplicationQuit");
			if (Application.quitCancelled) return;
			quit = true;
			Debug.Log("Application quit");
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float smoothDeltaTime { get { return frameDelta; } }
		public static float fixedDeltaTime = 0.02f;
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float maximumDeltaTime = 0.3333333f;
		static float scale = 1;
		public static float timeScale { get { return scale; } set { scale = Mathf.Max(0, value); } }
		static float frameDelta;
		internal static bool inFixedStep;

		internal static void Advance(float realDelta)
		{
			realtimeSinceStartup += realDelta;
			frameDelta = Mathf.Min(realDelta, maximumDeltaTime) * scale;
			time += frameDelta;
			frameCount++;
		}
		internal static void Reset()
		{
			time = 0; frameDelta = 0; realtimeSinceStartup = 0; frameCount = 0;
			scale = 1; fixedDeltaTime = 0.02f; inFixedStep = false;
		}
	}

	public static class Application
	{
		public static int loadedLevel { get; internal set; }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		internal static bool quitCancelled;

		public static void LoadLevel(int index) { Host.RequestLevel(index); }
		public static void Quit() { Host.RequestQuit(); }
		public static void CancelQuit() { quitCancelled = true; }
		public static void OpenURL(string url)
		{
			Host.openedURLs.Add(url);
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen;
		public static bool showCursor = true;
		public static bool lockCursor;
		/// <summary>The desktop's resolution (the host's part may change it).</summary>
		public static Resolution desktop;
		public static Resolution currentResolution { get { return fullScreen ? new Resolution { width = width, height = height, refreshRate = 60 } : desktop; } }
		static Resolution[] modes = Sizes(new int[,] { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 800 }, { 1280, 1024 }, { 1440, 900 }, { 1680, 1050 }, { 1920, 1080 } });
		// A new copy on each read, as in Unity, so a caller may sort it in place.
		public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } set { modes = value; } }

		static Resolution[] Sizes(int[,] s)
		{
			Resolution[] r = new Resolution[s.GetLength(0)];
			for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = s[i, 0], height = s[i, 1], refreshRate = 60 };
			return r;
		}
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
		internal static void Reset()
		{
			desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
			SetResolution(1024, 768, false);
			showCursor = true;
			lockCursor = false;
		}
		static Screen() { Reset(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}
}
