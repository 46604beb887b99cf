/*
 * Persistent controller that keeps itself alive across scene loads and runs startup. Startup reads
 * prefs, sets the demo flag, corrects the window resolution and letterboxing, then loads the logo
 * scene, or a new game if L is held. It keeps an unscaled, speed-adjusted clock in realTimeDelta
 * that its fade coroutines step by. It drives Time.timeScale and fixedDeltaTime from the pause and
 * double-speed states and scales sound and music through a paused-volume fade and track fades.
 * Quitting is intercepted once so a closing scene can play before DelayedQuit quits for real.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class gameControllerScript : MonoBehaviour
{
	/// <summary>
	/// Compared with the stored and downloaded versions by string.Compare, which orders text, not
	/// numbers.
	/// </summary>
	public string version = "1.0";
	public float startupPause = 0.3f;
	public float levelFadeInTime = 4;
	public float levelFadeOutTime = 2;
	public float logoFadeInTime = 1;
	public float logoFadeOutTime = 0.8f;
	public float splashFadeInTime = 0.5f;
	public float splashFadeOutTime = 0.5f;
	public bool introSplash = false;
	public AudioSource musicSource;
	public AudioClip[] musicTracks;
	public float pausedVolume = 0.6f;
	public float volumeFadeTime = 0.3f;
	public float musicFadeRate = 1.0f;
	public GameObject loadingObject;
	/// <summary>
	/// Set in Start: true on a first launch or when the stored license fails validation.
	/// </summary>
	public static bool demo;
	public static Rect newRect = new Rect(0, 0, 1, 1);
	public static Vector3 rVec = Vector3.zero;
	public static Matrix4x4 mMatrix = Matrix4x4.identity;
	/// <summary>
	/// Set in Awake, so other scripts can reach this instance from their Start.
	/// </summary>
	public static gameControllerScript gc;
	public static bool displayVersionDialog;
	public static string latestVersion;
	public static bool remindLater;
	public static bool keyDoubleTime;
	public static bool mouseDoubleTime;
	public static float currentFixedDelta;
	/// <summary>
	/// The physics step is physicsDeltaStep * (fastFixedDelta + 1), so the 1 set in Start gives
	/// 0.02 seconds.
	/// </summary>
	public static int fastFixedDelta;
	/// <summary>
	/// Last factor passed to AdjustTimeScale; it is passed again when double speed toggles so only
	/// the global multiplier changes.
	/// </summary>
	public static float timeScaleFactor;
	/// <summary>
	/// Unscaled frame time times both speed factors, so it keeps advancing while Time.timeScale is
	/// 0 for a pause; the fades rely on that.
	/// </summary>
	public static float realTimeDelta;
	public static float realTimeElapsed;
	public static float globalTimeScale;
	public static float audioVolume;
	public static float musicVolume;
	public static float musicFadeFactor;
	private float previousTime;
	private float volumeTimer;
	private float volumeModifier;
	/// <summary>
	/// Generation counter: each new FadeVolume call increments it, and an older running call stops
	/// once its copy no longer matches. fadeMusicIndex does the same for SelectTrack.
	/// </summary>
	private int fadeVolumeIndex;
	private bool quitInProgress;
	/// <summary>
	/// Cancels quit requests in OnApplicationQuit until DelayedQuit sets it.
	/// </summary>
	private bool allowQuitting;
	private int fadeMusicIndex;
	public static bool firstLaunch;
	/// <summary>
	/// Character at index 1 of the two-character verbatim string, the bracket after the backslash.
	/// </summary>
	public static char leftSquareBracket = @"\["[1];
	public static char rightSquareBracket = @"\]"[1];
	public static string versionURL = "http://www.studio.example/versions/wtd.txt";
	public static string versionMessage = "WidgetTD x.x fixes...\n\nWould you like to download the new version?";
	public static string downloadURL = "http://www.studio.example/new/wtd.html";

	// constants
	public static float fastTimeScale = 2;
	public static int physicsDeltaNum = 10;
	public static float physicsDeltaStep = 0.01f;
	public static int theFrameRate = 60;
	public static float maxMusicVolume = 0.85f;
	public static int introTrack = 8;
	/// <summary>
	/// Indexes into musicTracks; -1 means no music.
	/// </summary>
	public static int muteTrack = -1;
	public static int bossTrack = 7;
	public static int tutorialTrack = 4;
	public static int editorTrack = 6;
	public static int currentMusicTrack;
	/// <summary>
	/// Stops WindowedCorrectionRoutine from overlapping itself when Update triggers it again
	/// mid-run.
	/// </summary>
	private bool wcrRunning;

	public void Awake()
	{
		gameControllerScript.gc = this;
		volumeTimer = 0;
		// volumeTimer is 0 here, so the modifier starts at full volume.
		SetVolumeModifier();
		realTimeElapsed = 0;
		fadeVolumeIndex = 0;
		fadeMusicIndex = 0;
		quitInProgress = false;
		allowQuitting = false;
		wcrRunning = false;
		Application.runInBackground = false;
		Application.targetFrameRate = theFrameRate;
		// Music ignores AudioListener.volume and is set only through musicSource.volume in
		// AdjustMusicVolume.
		musicSource.ignoreListenerVolume = true;
	}
	
	public IEnumerator Start()
	{
		GameObject o;
 
		o = (GameObject) this.gameObject;
		// Because the object survives loads, OnLevelWasLoaded runs for every later scene.
		DontDestroyOnLoad(o);
		stringHelper.Initialize();
		keyDoubleTime = false;
		mouseDoubleTime = false;
		fastFixedDelta = 1;
		sceneControllerScript.paused = false;
		musicFadeFactor = 1;
		// Not paused and no double speed, so timeScale becomes 1 and fixedDeltaTime 0.02.
		AdjustTimeScale(1);
		// Seeds the clock so the first Update delta covers one frame, not the time since startup.
		previousTime = Time.realtimeSinceStartup;
		ScreenMethods.desktopHeight = Screen.currentResolution.height;
		ScreenMethods.UpdatePixelRes(Screen.width, Screen.height);
		if (!Application.isEditor) yield return new WaitForSeconds(startupPause);
		// Backspace or delete erases player prefs
		if (Input.GetKey("backspace") || Input.GetKey("delete")) PlayerPrefs.DeleteAll();
		// Get players number of launches so far, if at all
		firstLaunch = !PlayerPrefs.HasKey("numberOfLaunches");
		bool v;
		v = licenseValidate.ValidateLicense(PlayerPrefs.GetString("License"));
		// firstLaunch is read before anything else in this method touches the prefs.
		demo = @firstLaunch || (!v);
		licenseValidate.Initialize();
		audioVolume = PlayerPrefs.GetFloat("volume", 0.5f);
		musicVolume = PlayerPrefs.GetFloat("music", 0.5f);
		// if not in full screen mode and in standalone player, may need to change the resolution after launch
		if (!Screen.fullScreen)
		{
			ScreenMethods.Initialize();
			// if first launch and height pixel resolution is less than the desktop height, make it the desktop height and return
			if (@firstLaunch && Screen.height < Screen.currentResolution.height)
			{
				ScreenMethods.nextPixelRes.height = Screen.currentResolution.height;
				ScreenMethods.IncrementResolution(-1);
				yield return StartCoroutine(ScreenMethods.sm.SetWindowRes());
			}
			else if (ScreenMethods.ResolutionCorrection()) yield return StartCoroutine(ScreenMethods.sm.SetWindowRes());
			// cancel any pending resolution changes
			if (ScreenMethods.GetHorizontalResolution() != Screen.width) yield return StartCoroutine(ScreenMethods.sm.SetWindowRes());
		}
		SetAspectRatio();
		yield return new WaitForSeconds(startupPause);
		// Not awaited; the check finishes in the background.
		StartCoroutine(CheckVersion());
		yield return new WaitForSeconds(0.9f);
		// Holding L skips the logo and starts a new game with the music muted.
		if (Input.GetKey("l")) {
		gameControllerScript.currentMusicTrack = gameControllerScript.muteTrack;
		NewGame();
		} else LogoScene();
		yield break;
	}
	
	public IEnumerator WindowedCorrectionRoutine()
	{
		if (!wcrRunning)
		{
			wcrRunning = true;
			yield return StartCoroutine(ScreenMethods.sm.SetWindowRes());
			// Waits a frame after the resize so the camera aspect reflects the new window.
			yield return null;
			SetAspectRatio();
			if (menuControllerScript.mc)
			{
				ScreenMethods.Initialize();
				menuControllerScript.mc.DisplayNewResolution();
			}
			wcrRunning = false;
		}
		yield return null;
		yield break;
	}

	public void Update()
	{
		// Uses previousTime before it is overwritten below.
		realTimeDelta = timeScaleFactor * globalTimeScale * (Time.realtimeSinceStartup - previousTime);
		realTimeElapsed = realTimeElapsed + realTimeDelta;
		previousTime = Time.realtimeSinceStartup;
		// While the right button is held, double speed is on; the same factor is reapplied so only
		// the global scale changes.
		if (Input.GetButton("Fire2")&&!keyDoubleTime) // mouse button 2 (right button)
		{
			keyDoubleTime = true;
			AdjustTimeScale(timeScaleFactor);
		}
		// Releasing clears both speed flags and resets the menu's speed button text.
		if (!Input.GetButton("Fire2")&&keyDoubleTime) // mouse button 2 (right button)
		{
			keyDoubleTime = false;
			mouseDoubleTime = false;
			if (menuControllerScript.mc) menuControllerScript.mc.UpdateSpeedButtonText(false);
			AdjustTimeScale(timeScaleFactor);
		}
		// check to see if user changed the resolution in windowed mode by dragging
		if (!Screen.fullScreen)
		if (ScreenMethods.desktopHeight != Screen.currentResolution.height)
		{
			ScreenMethods.desktopHeight = Screen.currentResolution.height;
			ScreenMethods.Initialize();
			if (ScreenMethods.ResolutionCorrection()) StartCoroutine(WindowedCorrectionRoutine());
		}
	}

	public static void AdjustTimeScale(float factor)
	{
		float newTimeScale;
		// Example: factor 1 with double speed gives timeScale 2, currentFixedDelta 0.02 and
		// fixedDeltaTime 0.01, so physics still steps 50 times per real second.
		if (mouseDoubleTime||keyDoubleTime) globalTimeScale = fastTimeScale; else globalTimeScale = 1;
		currentFixedDelta = physicsDeltaStep * (fastFixedDelta + 1);
		// Paused gives timeScale 0 but still stores factor, so unpausing can restore it.
		if (sceneControllerScript.paused) newTimeScale = 0; else newTimeScale = globalTimeScale * factor;
		Time.timeScale = newTimeScale;
		if (newTimeScale > 1.0f) Time.fixedDeltaTime = currentFixedDelta / newTimeScale;
		else Time.fixedDeltaTime = currentFixedDelta;
		timeScaleFactor = factor;
	}

	public IEnumerator CheckVersion()
	{
		WWW www;
		
		displayVersionDialog = false;
		remindLater = false;
		bool vset;
		vset = PlayerPrefs.HasKey("Version");
		// Stores this build's version when none is stored or the stored one orders lower.
		if ((vset&&(string.Compare(version, PlayerPrefs.GetString("Version"))>0))||(!vset))
		PlayerPrefs.SetString("Version", version);
		www = new WWW(versionURL);
		yield return www;
		if (www.error == null)
		{
			if (Application.isEditor) Debug.Log(www.data);
			int i1,i2;
			i1 = www.data.IndexOf(leftSquareBracket);
			i2 = www.data.IndexOf(rightSquareBracket);
			// Expected reply is "[A,B]C": A becomes latestVersion, B downloadURL, and C the
			// message. The first comma must lie between the brackets and B must be an http or
			// https URL, or nothing changes.
			if ((i1!=-1)&&(i2!=-1)&&(i2>i1))
			{
				int i,j;
				i = www.data.IndexOf(",");
				if ((i!=-1)&&(i>i1)&&(i<i2)&&IsWebURL(www.data.Substring(i+1,i2-i-1)))
				{
					gameControllerScript.latestVersion = www.data.Substring(i1+1,i-i1-1);
					gameControllerScript.downloadURL = www.data.Substring(i+1,i2-i-1);
					versionMessage = www.data.Substring(i2+1);
					if (Application.isEditor)
					{
						Debug.Log(@"latestVersion = " + latestVersion);
						Debug.Log(@"downloadURL = " + downloadURL);
						Debug.Log("versionMessage = " + versionMessage);
					}
					// The dialog shows only when the server version orders above the stored one.
					if (string.Compare(latestVersion, PlayerPrefs.GetString("Version")) > 0) displayVersionDialog = true;
				}
			}
		}
		else if (Application.isEditor) Debug.Log(@"WWW error = " + www.error);
		
		yield break;
	}

	private static bool IsWebURL(string url)
	{
		Uri parsed;
		// Relative or unparseable text fails here; other schemes fail below.
		if (!Uri.TryCreate(url, UriKind.Absolute, out parsed)) return false;
		return parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps;
	}

	public void SetAspectRatio()
	{
		float screenAspect = camera.aspect;
		newRect = new Rect(0, 0, 1, 1);
		if (Screen.fullScreen || Application.isEditor)
		{
			// Example: windowAspect 4/3 on a 16/9 camera gives x 0.125, y about -0.167, width 0.75
			// and height about 1.33. Outside full screen and the editor the rect stays 0,0,1,1.
			newRect.x = 0.5f*(1 - (ScreenMethods.windowAspect/screenAspect));
			newRect.y = 0.5f*(1 - (screenAspect/ScreenMethods.windowAspect));
			newRect.width = 1 - 2*newRect.x;
			newRect.height = 1 - 2*newRect.y;
		}
		mMatrix = Matrix4x4.identity;
		// The smaller side is the one squeezed: its diagonal entry takes that scale and rVec takes
		// its offset. A full rect leaves mMatrix as identity.
		if (newRect.width < newRect.height)
		{
			mMatrix[0,0] = newRect.width;
			rVec = new Vector3(newRect.x,0);
		}
		else
		{
			mMatrix[1,1] = newRect.height;
			rVec = new Vector3(0,newRect.y);
		}
		foreach (cameraScreenAspect ca in FindObjectsOfType(typeof(cameraScreenAspect)))
			ca.SetAspectRatio(newRect);
		foreach (buttonScreenAspect b in FindObjectsOfType(typeof(buttonScreenAspect)))
		{
			AdjustPosition(b.transform, b.originalPosition);
			AdjustScale(b.transform, b.originalScale);
		}
	}

	public static void AdjustPosition(Transform t, Vector3 pos)
	{
		// Scales the stored position, then offsets it. Example: x 0.5 with width 0.75 and x offset
		// 0.125 gives 0.5.
		t.localPosition = rVec + mMatrix.MultiplyPoint3x4(pos);
	}

	public static void AdjustScale(Transform t, Vector3 scale)
	{
		// mMatrix has no translation, so this only scales the squeezed axis.
		t.localScale = mMatrix.MultiplyPoint3x4(scale);
	}

	public void LogoScene()
	{
		Screen.showCursor = false;
		LevelLoadFade.FadeAndLoadLevel(1, Color.white, logoFadeInTime, logoFadeOutTime, null);
	}
	
	public void QuitGame()
	{
		OnApplicationQuit();
	}

	public void OnApplicationQuit()
	{
		if (menuControllerScript.mc) menuControllerScript.mc.CancelDialog();
		if (!quitInProgress) StartCoroutine(DelayedQuit());
		// The first request is cancelled so DelayedQuit can play the closing scene; it sets
		// allowQuitting before calling Application.Quit, so that call passes.
		if (!allowQuitting) Application.CancelQuit();
	}

	public IEnumerator DelayedQuit()
	{
		gameControllerScript a = this;
		float t;
		quitInProgress = true;
		// Fades the music out unless it is already muted.
		if (!@gameControllerScript.IsTrackPlaying(gameControllerScript.muteTrack)) StartCoroutine(a.SelectTrack(gameControllerScript.muteTrack));
		float timer;
		// Demo loads the splash scene and waits its fade-in; the full version loads scene 4 and
		// waits both fade times.
		if (demo)
		{
			a.LoadSplashScene(false);
			timer = a.splashFadeInTime;
		}
		else
		{
			Screen.showCursor = false;
			LevelLoadFade.FadeAndLoadLevel(4, Color.black, a.splashFadeInTime, a.splashFadeOutTime, null);
			timer = a.splashFadeInTime + a.splashFadeOutTime;
		}
		t = 0;
		while (t < timer)
		{
			yield return null;
			// Measured with realTimeDelta, so double speed shortens the wait.
			t = t + gameControllerScript.realTimeDelta;
		}
		// Check for key or mouse button presses
		if (demo)
		{
			t = 0;
			while (true)
			{
				// Any new key press counts, unless a shift, ctrl, alt or cmd key is held.
				if (Input.anyKeyDown && !Input.GetKey("right shift") && !Input.GetKey("left shift")
				     && !Input.GetKey("right ctrl") && !Input.GetKey("left ctrl") && !Input.GetKey("right alt") && !Input.GetKey("left alt")
				     && !Input.GetKey("right cmd") && !Input.GetKey("left cmd"))
				{
					// Keeps the game running while the browser has focus.
					Application.runInBackground = true;
					// Set before OpenPurchaseURL, so it uses Application.OpenURL rather than the
					// menu.
					gameControllerScript.gc.allowQuitting = true;
					a.OpenPurchaseURL();
					break;
				}
				// Ends after the splash delay plus one second, counted in fixedDeltaTime steps per
				// frame.
				if (t >= (splashSceneController.delay + 1.0f)||(a.allowQuitting)) break;
				yield return null;
				t = t + Time.fixedDeltaTime;
			}
		}
		if (!a.allowQuitting)
		{
		a.allowQuitting = true;
		if (Application.isEditor) Debug.Log("Quitting for real now");
		Application.Quit();
		}
		yield break;
	}

	public void LoadSplashScene(bool intro)
	{
		splashSceneController.loadScene = intro;
		Screen.showCursor = false;
		LevelLoadFade.FadeAndLoadLevel(3, Color.black, splashFadeInTime, splashFadeOutTime, null);
	}

	public void NewGame()
	{
		Screen.showCursor = false;
		LevelLoadFade.FadeAndLoadLevel(2, Color.black, levelFadeInTime, levelFadeOutTime, loadingObject);
	}

	public void OnLevelWasLoaded(int l)
	{
		// Scene 0 is skipped; every other loaded scene gets its cameras and buttons refit.
		if (l != 0) SetAspectRatio();
	}

	public IEnumerator FadeVolume(bool state, AudioListener listener)
	{
		int thisIndex;
		// Claims a new generation so any older fade stops at its next check.
		fadeVolumeIndex++;
		thisIndex = fadeVolumeIndex;
		if (state)
		{
			while ((volumeTimer < volumeFadeTime) && (thisIndex == fadeVolumeIndex))
			{
				volumeTimer = volumeTimer + realTimeDelta;
				SetVolumeModifier();
				AdjustVolume(audioVolume, listener);
				AdjustMusicVolume(musicVolume, musicFadeFactor);
				yield return null;
			}
			// The timer snaps to the end only if no newer fade took over. Example: fade time 0.3
			// with 0.1 per frame takes three frames.
			if (thisIndex == fadeVolumeIndex) volumeTimer = volumeFadeTime;
		}
		else
		{
			while (volumeTimer > 0 && (thisIndex == fadeVolumeIndex))
			{
				volumeTimer = volumeTimer - realTimeDelta;
				SetVolumeModifier();
				AdjustVolume(audioVolume, listener);
				AdjustMusicVolume(musicVolume, musicFadeFactor);
				yield return null;
			}
			if (thisIndex == fadeVolumeIndex) volumeTimer = 0;
		}
		yield break;
	}

	public void SetVolumeModifier()
	{
		float t;
		// InverseLerp clamps t to 0..1. The modifier moves from 1 toward pausedVolume by the value
		// RenteRa.EasyEase returns for t.
		t = Mathf.InverseLerp(0, volumeFadeTime, volumeTimer);
		volumeModifier = Mathf.Lerp(1, pausedVolume, RenteRa.EasyEase(t));
	}
	
	public void AdjustVolume(float level, AudioListener listener)
	{
		audioVolume = Mathf.Clamp01(level);
		AudioListener.volume = VolumeLevel(audioVolume * volumeModifier);
	}

	public void AdjustMusicVolume(float level, float fade)
	{
		musicVolume = Mathf.Clamp01(level);
		musicFadeFactor = Mathf.Clamp01(fade);
		// maxMusicVolume caps the music at 0.85 of full.
		musicSource.volume = maxMusicVolume * VolumeLevel(musicVolume * musicFadeFactor * volumeModifier);
	}

	public IEnumerator SelectTrack(int trackIndex)
	{
		bool bossPlaying;
		int i;
		float e;

		// Only when the boss track was playing does the new track fade in.
		bossPlaying = IsTrackPlaying(bossTrack);
		currentMusicTrack = trackIndex;
		if (currentMusicTrack != muteTrack)
		if (musicTracks[currentMusicTrack] == null)
		{
			currentMusicTrack = muteTrack;
		}
		fadeMusicIndex++;
		i = fadeMusicIndex;
		// Fades out from the current fade factor; at rate 1 from full this takes one real second.
		for (e = musicFadeFactor; (e > 0)&&(i == fadeMusicIndex); e = e - musicFadeRate * realTimeDelta)
		{
			AdjustMusicVolume(musicVolume, e);
			yield return null;
		}
		// Only the latest call swaps the clip; superseded calls just stop.
		if (i == fadeMusicIndex)
		{
			musicSource.Stop();
			if (currentMusicTrack != muteTrack)
			{
				musicSource.clip = musicTracks[currentMusicTrack];
				if (bossPlaying)
				{
					AdjustMusicVolume(musicVolume, 0);
					musicSource.Play();
					// After the boss track, fades in at half rate, two seconds at rate 1;
					// otherwise it starts at full volume.
					for (e = 0; (e < 1)&&(i == fadeMusicIndex); e = e + 0.5f * musicFadeRate * realTimeDelta)
					{
						AdjustMusicVolume(musicVolume, e);
						yield return null;
					}
				}
				else
				{
					AdjustMusicVolume(musicVolume, 1);
					musicSource.Play();
				}
			}
		}
		yield break;
	}

	public static bool IsTrackPlaying(int trackIndex)
	{
		// Checks only the recorded index, not whether the source is actually playing.
		if (currentMusicTrack == trackIndex) return true;
		return false;
	}

	public void OpenPurchaseURL()
	{
		string url;
		url = downloadURL;
		// The full version adds a query flag to the link.
		if (!demo) url = url + "?reg=yes";
		// Opens through the menu only while it exists and no quit is under way.
		if (menuControllerScript.mc&&(!allowQuitting)) menuControllerScript.mc.OpenURLInBrowser(url);
		else Application.OpenURL(url);
	}

	public static float VolumeLevel(float t)
	{
		float amplitude;
		if (Mathf.Approximately(t, 0))  amplitude = 0;
		else amplitude = Mathf.Pow(10, 1*(t - 1));
		return Mathf.Clamp01(amplitude);
	}
}
