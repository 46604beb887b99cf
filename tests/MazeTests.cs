using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Choosing and loading a maze, and the maze tracing it rests on.
public class MazeTests : GameTest
{
	const string Fork = "bbbbbbbbbbbbbsbbbbbbbbpbbbbbbbbpbbbbbbbbpbbbbbpppppppbbpbbbbbpbbpbbbbbpbbebbbbbebbbbbbbbbb";
	// A junction whose three branches all run to ends, and a start beside a fourth end: it can't be traced.
	const string ThreeEnds = "bbbbbbbbbbbbbebbbbbbbbpbbbbbepppppebbbbbbbbbbbbbbbbbbbbbsebbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb";

	// From the start at 70 the path runs north past a junction at 52, whose branch leaves to one side
	// (west, to an end at 46), on to the end at 20.
	const string SideBranch = "bbbbbbbbbbbbbbbbbbbbepppppbbbbbbbbpbbbbbbbbpbbeppppppbbbbbbbbpbbbbbbbbsbbbbbbbbbbbbbbbbbbb";

	static string Mirror(string map) { return string.Concat(Enumerable.Range(0, 10).Select(r => new string(map.Substring(r * 9, 9).Reverse().ToArray()))); }
	static int Cells(string map, char c) { return map.Count(x => x == c); }
	static int CountNamed(string name) { return Object.FindObjectsOfType(typeof(Transform)).Count(t => ((Transform)t).name == name); }

	/// <summary>The path cells next to a cell, in grid terms.</summary>
	static IEnumerable<int> PathNeighbours(int i)
	{
		int x = MazeGenerator.GetX(i), z = MazeGenerator.GetZ(i);
		for (int d = 0; d < 4; d++)
			if (MazeGenerator.OnPath(x + MazeGenerator.xSteps[d], z + MazeGenerator.zSteps[d]))
				yield return MazeGenerator.Index(x + MazeGenerator.xSteps[d], z + MazeGenerator.zSteps[d]);
	}

	/// <summary>Walks the path from the start to each end (breadth first) and checks that the trace's order
	/// (node order, then grid order) falls at every step, so enemies nearer an end come first.</summary>
	static void AssertOrderFallsTowardTheEnds(string map)
	{
		int start = map.IndexOf('s');
		Dictionary<int, int> from = new Dictionary<int, int> { { start, -1 } };
		Queue<int> queue = new Queue<int>(new[] { start });
		while (queue.Count > 0)
		{
			int i = queue.Dequeue();
			if (map[i] == 'e') continue;
			foreach (int n in PathNeighbours(i).Where(n => !from.ContainsKey(n))) { from[n] = i; queue.Enqueue(n); }
		}
		for (int end = 0; end < map.Length; end++)
		{
			if (map[end] != 'e') continue;
			Assert.True(from.ContainsKey(end), "end " + end + " reached from the start");
			for (int i = end; from[i] != -1; i = from[i])
			{
				int before = from[i];
				Assert.True(MazeGenerator.pathNodeOrder[before] > MazeGenerator.pathNodeOrder[i]
					|| (MazeGenerator.pathNodeOrder[before] == MazeGenerator.pathNodeOrder[i] && MazeGenerator.pathGridOrder[before] > MazeGenerator.pathGridOrder[i]),
					"order falls from " + before + " to " + i);
			}
		}
	}

	[Fact]
	public void ChosenMazeIsBuiltFromItsMapAndItsWavesStart()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.hardMazeIndex, menuControllerScript.originalModeIndex);
		string map = MazeGenerator.GetMazeString(MazeGenerator.hardMazeIndex);
		mazeInfoScript mi = sceneControllerScript.mazeInfo;

		for (int i = 0; i < map.Length; i++) Assert.Equal("pse".IndexOf(map[i]) >= 0, MazeGenerator.gridPath[i]);
		Assert.Equal(map.IndexOf('s'), mi.startIndex);
		Assert.Equal(map.IndexOf('s'), s.generator.IndexWorldPosition(mi.startMarkerTransform.position));
		Assert.Equal(Cells(map, 'e'), CountNamed("end marker(Clone)"));
		Assert.True(CountNamed("wall unit(Clone)") > 0);
		Assert.True(mi.MazeValid());
		AssertOrderFallsTowardTheEnds(map);
		// The spawner runs: wave 1 of the maze's 3 waits for its start, the countdown shows
		Host.Run(1);
		Assert.Equal("1/3", s.sc.waveInd.text);
		Assert.True(sceneControllerScript.startWave);
		Assert.True(s.menu.startButton.buttonActive);
	}

	[Fact]
	public void MazeWithoutAnEndShowsTheInvalidMazeBox()
	{
		PlayerPrefs.SetString("myMaze", new string('b', 40) + "sppp" + new string('b', 46));
		SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.originalModeIndex);
		Host.Run(1);
		Assert.False(sceneControllerScript.mazeInfo.MazeValid());
		Assert.Equal("Invalid Maze", typewriterText.tt.fieldIn[0].text);
		Assert.False(sceneControllerScript.startWave);
		Assert.Equal(0, sceneControllerScript.waveNum);
	}

	[Fact]
	public void JunctionsAreTracedSoEveryBranchFlowsToAnEnd()
	{
		SceneObjects s = SceneBuilder.Start();
		mazeInfoScript mi = Object.Instantiate(s.mazes[MazeGenerator.userMazeIndex]);
		MazeGenerator.CreateMaze(MazeGenerator.ConvertStringToMaze(Fork));
		Assert.False(MazeGenerator.mg.AddPathMarkers(mi.transform, mi));
		int junction = 5 * 9 + 4;
		Assert.Equal(MazeGenerator.path3WayT, MazeGenerator.pathMap[junction]);
		for (int i = 0; i < Fork.Length; i++)
			if (MazeGenerator.gridPath[i]) Assert.NotEqual(MazeGenerator.pathUnevaluated, MazeGenerator.pathMap[i]);
		Assert.Equal(2, MazeGenerator.numEndPoints);
		Assert.True(mi.MazeValid());
		AssertOrderFallsTowardTheEnds(Fork);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EnemiesAtASideBranchLeaveByBothEnds(bool mirrored)
	{
		string map = mirrored ? Mirror(SideBranch) : SideBranch;
		PlayerPrefs.SetString("myMaze", map);
		SceneObjects s = SceneBuilder.ToMazeMenu(scene =>
		{
			mazeInfoScript user = scene.mazes[MazeGenerator.userMazeIndex];
			user.waveList = new waveScript[0];
			SceneBuilder.Wave(user, SceneBuilder.Enemy("mechBastoidBehavior", 10, 8, "mech"));
		});
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.originalModeIndex);
		Until(() => sceneControllerScript.startWave);
		SceneBuilder.Click(s.menu.startButton);
		// The cell each enemy was last seen alive on
		Dictionary<Pathwalk, int> lastCell = new Dictionary<Pathwalk, int>();
		Until(() =>
		{
			foreach (Pathwalk p in TowerTests.Walkers())
				lastCell[p] = s.generator.IndexWorldPosition(p.transform.position);
			return lastCell.Count == 10 && lastCell.Keys.All(p => !p.objectAlive);
		}, 60);
		Assert.All(lastCell.Values, cell => Assert.Equal('e', map[cell]));
		Assert.Equal(2, lastCell.Values.Distinct().Count());
	}

	[Fact]
	public void MazeThatCannotBeTracedShowsTheMazeError()
	{
		PlayerPrefs.SetString("myMaze", ThreeEnds);
		SceneObjects s = SceneBuilder.ToMazeMenu();
		mazeInfoScript probe = Object.Instantiate(s.mazes[MazeGenerator.userMazeIndex]);
		MazeGenerator.CreateMaze(MazeGenerator.ConvertStringToMaze(ThreeEnds));
		Assert.True(MazeGenerator.mg.AddPathMarkers(probe.transform, probe), "the junction's three branches all lead out");
		Object.Destroy(probe.gameObject);

		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.originalModeIndex);
		Host.Run(1);
		Assert.True(s.menu.mazeErrorScreen.active);
		Assert.Equal(0, sceneControllerScript.currentRound);	// loading was cancelled before the game began
		SceneBuilder.Click(s.Button("CloseDialog Maze Error"));
		SceneBuilder.ToMenu();
		Assert.False(sceneControllerScript.playing);
	}
}
