/*
 * Plays the easy maze in original and unlimited modes, driving the game with SceneBuilder clicks
 * and Host frame runs. PlayUntil wraps Host.RunUntil so that every frame of every test also checks
 * that each walking enemy stands on a path cell, and a condition still unmet at the limit fails as
 * "timed out". The original test trims the maze to three short waves and three lives, so the game
 * ends in wave 2; the unlimited test seeds a best wave and follows the demo's shuffled generic
 * waves to the high scores.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The original and unlimited modes, played in the demo, as every install without a key is.
public class GameModeTests : GameTest
{

	/// <summary>Runs until the condition holds, checking each frame that every enemy is on the path.</summary>
	static void PlayUntil(System.Func<bool> condition, float seconds = 60)
	{
		Assert.True(Host.RunUntil(() =>
		{
			// IndexWorldPosition turns the enemy's world position into a grid index and gridPath
			// marks path cells, so an enemy off the path fails the test in that very frame.
			foreach (Pathwalk p in TowerTests.Walkers()) Assert.True(MazeGenerator.gridPath[MazeGenerator.mg.IndexWorldPosition(p.transform.position)], "enemy on the path");
			return condition();
		}, seconds), "timed out");
	}

	[Fact]
	public void OriginalWavesComeInOrderLeaksTakeLivesAndGameOverKeepsTheFurthestWave()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene =>
		{
			// Three lives: the first wave's leaks leave one and the second wave's take the last,
			// so the third wave is never played.
			scene.sc.initialLives = 3;
			mazeInfoScript easy = scene.mazes[MazeGenerator.easyMazeIndex];
			easy.waveList = new waveScript[0];
			SceneBuilder.Wave(easy, SceneBuilder.Enemy("mechBastoidBehavior", 2, 8, "mech"));
			SceneBuilder.Wave(easy, SceneBuilder.Enemy("mechBastoidBehavior", 1, 8, "scout"));
			SceneBuilder.Wave(easy, SceneBuilder.Enemy("mechBastoidBehavior", 2, 8, "mech"));
		});
		SceneBuilder.Play(MazeGenerator.easyMazeIndex, menuControllerScript.originalModeIndex);
		Vector3 start = sceneControllerScript.mazeInfo.startMarkerTransform.position;

		PlayUntil(() => sceneControllerScript.startWave);
		Assert.Equal("1/3", s.sc.waveInd.text);
		SceneBuilder.Click(s.menu.startButton);
		PlayUntil(() => TowerTests.Walkers().Length > 0);
		Assert.Equal("mech(Clone)", TowerTests.Walkers()[0].name);
		Assert.True((TowerTests.Walkers()[0].transform.position - start).magnitude < 0.5f, "spawned at the start");
		PlayUntil(() => sceneControllerScript.lives == 1);
		Assert.Equal("1", s.sc.livesIndicator.text);

		PlayUntil(() => sceneControllerScript.startWave);
		Assert.Equal("2/3", s.sc.waveInd.text);
		SceneBuilder.Click(s.menu.startButton);
		PlayUntil(() => TowerTests.Walkers().Length > 0);
		Assert.Equal("scout(Clone)", TowerTests.Walkers()[0].name);
		PlayUntil(() => s.menu.gameOverScreen.active);
		Assert.Equal(0, sceneControllerScript.lives);
		Assert.False(sceneControllerScript.playing);
		// The pref holds the furthest wave reached, 2, the wave in which the lives ran out.
		Assert.Equal(2, PlayerPrefs.GetInt("Easy Maze"));

		SceneBuilder.Press(KeyCode.Return);	// the cursor is hidden over the end screens
		SceneBuilder.ToMenu();
		Assert.True(s.menu.mazeSelectionMenu.active);
		Assert.Empty(TowerTests.Walkers());
	}

	[Fact]
	public void UnlimitedPlaysShuffledGenericWavesKeepsTheBestWaveAndOpensTheHighScores()
	{
		// A stored best of 1, below what the demo reaches, so the later check sees it raised to
		// demoWaveNum - 1.
		PlayerPrefs.SetInt("Easy MazeUnlimited", 1);
		SceneObjects s = SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.easyMazeIndex, menuControllerScript.unlimitedModeIndex);
		PlayUntil(() => sceneControllerScript.startWave);
		// The demo plays demoWaveNum - 1 of the generic waves, shuffled
		waveScript[] generic = s.genericMaze.waveList.Take(s.sc.demoWaveNum - 1).ToArray();
		// Sorting both name lists compares the waves regardless of the shuffled order.
		Assert.Equal(generic.Select(w => w.name).OrderBy(n => n), sceneControllerScript.mazeInfo.waveList.Select(w => w.name).OrderBy(n => n));
		Assert.Equal("1", s.sc.waveInd.text);
		// Each of the demoWaveNum - 1 waves is started by hand; unlimited mode shows the wave as a
		// plain number, with no total as in "1/3".
		for (int wave = 1; wave < s.sc.demoWaveNum; wave++)
		{
			PlayUntil(() => sceneControllerScript.startWave);
			Assert.Equal(wave.ToString(), s.sc.waveInd.text);
			SceneBuilder.Click(s.menu.startButton);
			PlayUntil(() => TowerTests.Walkers().Length > 0);
		}
		PlayUntil(() => s.menu.gameDemoCompleteScreen.active);
		Assert.Equal(s.sc.demoWaveNum - 1, PlayerPrefs.GetInt("Easy MazeUnlimited"));
		SceneBuilder.Press(KeyCode.Return);
		// The dialog may open well after Return, so this waits up to 20 s, then one more short run
		// lets the typewriter fill its first line.
		PlayUntil(() => s.menu.hiscoreDialogScript.enabled, 20);
		Host.Run(0.1f);
		Assert.Equal("High Waves", typewriterText.tt.fieldIn[0].text);
	}
}
