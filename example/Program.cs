// The host's part for scene 0: builds the persistent game controller's object, as the scene held it,
// and runs the player loop for the seconds given on the command line (default 10).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10;
		Host.Reset();
		BuildSceneZero();
		Host.Run(seconds);
		Console.WriteLine("prefs: " + PlayerPrefs.path);
		Console.WriteLine("numberOfLaunches = " + PlayerPrefs.GetInt("numberOfLaunches") + ", first launch = " + gameControllerScript.firstLaunch + ", demo = " + gameControllerScript.demo);
		Console.WriteLine("version check: " + (gameControllerScript.latestVersion == null ? "no answer from " + gameControllerScript.versionURL : "latest " + gameControllerScript.latestVersion + ", update dialog = " + gameControllerScript.displayVersionDialog));
		Console.WriteLine("levels loaded: " + string.Join(", ", Host.loadedLevels));
	}

	/// <summary>Scene 0: a camera, the music source, gameControllerScript with blank tracks, and ScreenMethods.</summary>
	public static GameObject BuildSceneZero()
	{
		GameObject o = new GameObject("gameController");
		o.AddComponent<Camera>();
		AudioSource music = o.AddComponent<AudioSource>();
		gameControllerScript gc = o.AddComponent<gameControllerScript>();
		gc.musicSource = music;
		gc.musicTracks = new AudioClip[gameControllerScript.introTrack + 1];
		for (int i = 0; i < gc.musicTracks.Length; i++) gc.musicTracks[i] = AudioClip.Create("track " + i, 120);
		o.AddComponent<ScreenMethods>();
		return o;
	}
}
