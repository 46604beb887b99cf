using System.Linq;
using UnityEngine;
using Xunit;

// The maze editor and its rules.
public class EditorTests : GameTest
{
	// The default user maze: an end at 16, the start at 73 (row 8, column 1).
	const int Start = 73;

	static buttonScript Edit(SceneObjects s, char type) { return s.sc.editButtons.First(b => b.GetComponent<customButtonScript>().buildTypeChar[0] == type); }

	/// <summary>Clicks a cell, then the edit button of the type (the ring hides again).</summary>
	static void EditCell(SceneObjects s, int cell, char type)
	{
		SceneBuilder.ClickCell(cell);
		Assert.True(Edit(s, type).buttonActive, "edit " + type + " allowed at " + cell);
		SceneBuilder.Click(Edit(s, type));
		Host.Run(0.3f);
	}

	[Fact]
	public void EditedMazeIsSavedAndPlaysAsTheUserMaze()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.editorModeIndex);
		Assert.True(sceneControllerScript.mazeEditor);
		Assert.True(s.menu.editorWindow.active);

		EditCell(s, 64, 'p');
		EditCell(s, 65, 's');
		EditCell(s, 82, 'e');
		Assert.Equal('p', MazeGenerator.editorMazeData[Start]);	// the old start became path
		Assert.True(MazeGenerator.mazeWasEdited);

		SceneBuilder.Click(s.Button("SaveMaze"));
		string map = PlayerPrefs.GetString("myMaze");
		Assert.Equal(new string(MazeGenerator.editorMazeData), map);
		Assert.Equal("unnamed maze", PlayerPrefs.GetString("myMazeName"));
		Assert.Equal(MazeGenerator.editorMazeColor, PlayerPrefs.GetString("myMazeColor"));

		SceneBuilder.Click(s.menu.menuButton);
		SceneBuilder.Click(s.Button("EndGame"));
		SceneBuilder.ToMenu();
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.originalModeIndex);
		Assert.False(sceneControllerScript.mazeEditor);
		Assert.Equal(65, sceneControllerScript.mazeInfo.startIndex);
		Assert.True(sceneControllerScript.mazeInfo.MazeValid());
		foreach (int cell in new[] { 64, 65, Start, 82 }) Assert.True(MazeGenerator.gridPath[cell]);
		Assert.Equal(map.Count(c => "pse".IndexOf(c) >= 0), MazeGenerator.gridPath.Count(p => p));
		// A tower is bought on one of its build cells
		Until(() => sceneControllerScript.startWave);
		TowerTests.Ring(55, s.sc.buyButtons[0]);
		Assert.True(sceneControllerScript.gridOccupied[55]);
	}

	[Fact]
	public void EditorRefusesA2x2PathBlockAndEditsOfTheStartAndKeepsOneStart()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu();
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.editorModeIndex);
		EditCell(s, 64, 'p');
		EditCell(s, 65, 'p');
		// 74 would close the block 64, 65, 73, 74: neither path nor an end may go there
		SceneBuilder.ClickCell(74);
		Assert.False(Edit(s, 'p').buttonActive);
		Assert.False(Edit(s, 'e').buttonActive);
		Assert.False(Edit(s, 'b').buttonActive);	// it is build ground already
		Assert.True(Edit(s, 'n').buttonActive);
		Assert.False(MazeGenerator.CanBuildPath(74));
		Assert.True(MazeGenerator.CanBuildPath(82));
		// The start itself can't be changed
		SceneBuilder.ClickCell(Start);
		Assert.True(s.sc.editButtons.All(b => !b.buttonActive));
		// A new start replaces the old one
		SceneBuilder.ClickCell(65);
		SceneBuilder.Click(Edit(s, 's'));
		Assert.Equal(1, MazeGenerator.editorMazeData.Count(c => c == 's'));
		Assert.Equal('s', MazeGenerator.editorMazeData[65]);
		Assert.Equal('p', MazeGenerator.editorMazeData[Start]);
	}
}
