/*
 * Checks booting from scene zero: each test seeds PlayerPrefs, the second also holds keys down,
 * then waits for the first requested level load and checks the launch counter, the controller's
 * flags and the requested level.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootCountsLaunchDecidesDemoAndRequestsLogoScene()
	{
		PlayerPrefs.SetInt("numberOfLaunches", 4);
		Program.BuildSceneZero();
		Until(() => Host.loadedLevels.Count > 0);
		Assert.Equal(5, PlayerPrefs.GetInt("numberOfLaunches"));
		Assert.True(gameControllerScript.demo);
		Assert.Equal(new[] { 1 }, Host.loadedLevels);
		// The count must also reach the prefs file, written tab-separated.
		Assert.Contains("numberOfLaunches\t5", System.IO.File.ReadAllText(prefsFile));
	}

	[Fact]
	public void KeysHeldAtBootClearThePrefsOrSkipToTheNewGame()
	{
		PlayerPrefs.SetInt("numberOfLaunches", 4);
		PlayerPrefs.SetFloat("volume", 0.9f);
		Input.SetKey("backspace", true);
		Input.SetKey("l", true);
		Program.BuildSceneZero();
		Until(() => Host.loadedLevels.Count > 0);
		Assert.True(gameControllerScript.firstLaunch);
		Assert.False(PlayerPrefs.HasKey("volume"));
		Assert.Equal(2, PlayerPrefs.GetInt("numberOfLaunches"));
		Assert.Equal(new[] { 2 }, Host.loadedLevels);
	}
}
