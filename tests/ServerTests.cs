using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The version check, the high scores online and the maze browser, served by the server stand-in
// (stubs/GameServer) started in this process on a free loopback port with its own data folder. The game
// reaches it through http_proxy, as the README shows, so no address of the game changes.
public class ServerTests : GameTest
{
	readonly string dataDir = Path.Combine(Path.GetTempPath(), "wtd-server-" + Guid.NewGuid().ToString("N"));
	readonly string oldProxy = Environment.GetEnvironmentVariable("http_proxy");
	GameServer server;

	public ServerTests()
	{
		Directory.CreateDirectory(dataDir);
		StartServer();
	}

	public override void Dispose()
	{
		base.Dispose();
		server.Stop();
		Environment.SetEnvironmentVariable("http_proxy", oldProxy);
		Directory.Delete(dataDir, true);
	}

	/// <summary>Starts the stand-in on a free port and points http_proxy at it.</summary>
	void StartServer()
	{
		server = new GameServer(dataDir);
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Start(0));
	}

	/// <summary>Stops the stand-in: http_proxy still points at its port, where nothing answers now.</summary>
	void StopServer() { server.Stop(); }

	void Data(string file, params string[] lines) { File.WriteAllText(Path.Combine(dataDir, file), string.Join("\n", lines) + "\n"); }
	string ReadData(string file) { string p = Path.Combine(dataDir, file); return File.Exists(p) ? File.ReadAllText(p) : ""; }

	static bool Drawn(string text) { return Host.drawnText.Contains(text); }

	// ---------------- the version check ----------------

	const string NewVersionURL = "http://www.studio.example/new/wtd-1.1.html";

	/// <summary>Boots again into the game scene and runs until the menu opens its first dialog: the update
	/// dialog, or else the demo's licence dialog.</summary>
	static SceneObjects BootToFirstDialog()
	{
		Host.Reset();
		SceneObjects s = SceneBuilder.Start();
		Until(() => s.menu.versionDialog.active || s.menu.licenseDialog.enabled);
		return s;
	}

	[Fact]
	public void NewerVersionOpensTheUpdateDialogAnEqualOneOrNoServerOpensNothing()
	{
		File.WriteAllText(Path.Combine(dataDir, GameData.VersionFileName), "[1.1," + NewVersionURL + "]WidgetTD 1.1 adds four mazes.");
		SceneObjects s = BootToFirstDialog();
		Assert.True(gameControllerScript.displayVersionDialog);
		Assert.True(s.menu.versionDialog.active);
		Assert.Equal("WidgetTD 1.1 adds four mazes.", s.menu.versionText.text);
		SceneBuilder.Click(s.Button("RemindLater"));
		Until(() => s.menu.licenseDialog.enabled);
		Assert.False(s.menu.versionDialog.active);
		Assert.Empty(Host.openedURLs);

		s = BootToFirstDialog();
		Assert.True(s.menu.versionDialog.active);
		SceneBuilder.Click(s.Button("DownloadVersion"));
		Assert.Equal(new[] { NewVersionURL }, Host.openedURLs);
		Until(() => s.menu.licenseDialog.enabled);
		Assert.False(s.menu.versionDialog.active);

		// No server behind http_proxy: the check fails quietly, though the file names a newer version
		StopServer();
		s = BootToFirstDialog();
		Assert.False(gameControllerScript.displayVersionDialog);
		Assert.True(s.menu.licenseDialog.enabled);

		// The version stored at boot (gameControllerScript.version, 1.0) named again: nothing opens
		StartServer();
		File.WriteAllText(Path.Combine(dataDir, GameData.VersionFileName), "[1.0," + NewVersionURL + "]WidgetTD 1.0 is the latest version.");
		s = BootToFirstDialog();
		Assert.Equal("1.0", gameControllerScript.latestVersion);
		Assert.False(gameControllerScript.displayVersionDialog);
		Assert.True(s.menu.licenseDialog.enabled);
		Assert.Empty(Host.openedURLs);
	}

	// ---------------- the high-score dialog ----------------

	/// <summary>The dialog's layout, as its inspector held it: x and y of the background are offsets from
	/// the screen centre, the controls are placed in it; collapsed, the lower controls move 150 up.</summary>
	static void Layout(hiscoreDialog d)
	{
		d.bkgRect = new Rect(200, 250, 400, 500);
		d.bkgCollapse = new Rect(200, 250, 400, 350);
		d.textFieldRect = new Rect(20, 130, 260, 25);
		d.submitButton = new Rect(300, 130, 80, 25);
		d.leftButton = new Rect(20, 450, 40, 30);
		d.rightButton = new Rect(340, 450, 40, 30);
		d.okButton = new Rect(150, 450, 100, 30);
	}

	/// <summary>Clicks a control of the dialog by the mouse; OnEnable collapses the dialog when there is no
	/// wave past the first to submit, and the lower controls move up with it.</summary>
	static void Click(hiscoreDialog d, Rect control)
	{
		bool lower = control.y >= d.okButton.y;
		float up = lower && sceneControllerScript.waveNum <= 1 ? d.bkgCollapse.height - d.bkgRect.height : 0;
		float x = 0.5f * Screen.width - d.bkgRect.x + control.x + 0.5f * control.width;
		float y = 0.5f * Screen.height - d.bkgRect.y + control.y + 0.5f * control.height + up;
		SceneBuilder.Click(new Vector3(x, Screen.height - y, 0));
	}

	/// <summary>The three columns of the table as the dialog draws them.</summary>
	static string[] Table(string[] ranks, string[] names, string[] waves)
	{
		return new[]
		{
			"Rank\n\n" + string.Concat(ranks.Select(r => "    " + r + "\n")),
			"Name\n\n" + string.Concat(names.Select(n => n + "\n")),
			"Wave\n\n" + string.Concat(waves.Select(w => "    " + w + "\n")),
		};
	}

	[Fact]
	public void HighScoreDialogShowsTheServersTablePagedRefusesDemoPostsAndCleansNames()
	{
		// Posted scores, in posting order (equal waves stay in it), and one of another maze
		string easy = MazeGenerator.GetMazeString(MazeGenerator.easyMazeIndex);
		string[] posted = { "Hal\t7", "Ada\t14", "Bo\t12", "Ivy\t5", "Cy\t12", "Di\t11", "Ed\t9", "Lu\t2", "Flo\t9", "Gus\t8", "Jo\t4", "Kai\t3" };
		Data(GameData.ScoresFileName, posted.Select(p => easy + "\t" + p.Split('\t')[1] + "\t" + p.Split('\t')[0])
			.Concat(new[] { MazeGenerator.GetMazeString(MazeGenerator.hardMazeIndex) + "\t99\tZed" }).ToArray());
		string scoresBefore = ReadData(GameData.ScoresFileName);

		// An Unlimited game in the demo, cut to one wave
		SceneObjects s = SceneBuilder.ToMazeMenu(scene => { scene.sc.demoWaveNum = 2; Layout(scene.menu.hiscoreDialogScript); });
		hiscoreDialog d = s.menu.hiscoreDialogScript;
		SceneBuilder.Play(MazeGenerator.easyMazeIndex, menuControllerScript.unlimitedModeIndex);
		Until(() => sceneControllerScript.startWave, 60);
		SceneBuilder.Click(s.menu.startButton);
		Until(() => s.menu.gameDemoCompleteScreen.active, 120);
		SceneBuilder.Press(KeyCode.Return);
		Until(() => d.enabled && Drawn("1 of 2"));

		Assert.Contains("Easy Maze", Host.drawnText);
		string[] page1 = Table(new[] { "1", "2", "2", "4", "5", "5", "7", "8", "9", "10" },
			new[] { "Ada", "Bo", "Cy", "Di", "Ed", "Flo", "Gus", "Hal", "Ivy", "Jo" },
			new[] { "14", "12", "12", "11", "9", "9", "8", "7", "5", "4" });
		foreach (string column in page1) Assert.Contains(column, Host.drawnText);

		// The demo: the submit part says so, and neither Submit, the name field nor Return sends anything
		Assert.Contains("Posting High Waves is only available in the full version of WidgetTD", Host.drawnText);
		Assert.Contains("Wave: 2", Host.drawnText);
		Click(d, d.textFieldRect);
		Click(d, d.submitButton);
		SceneBuilder.Press(KeyCode.Return);
		Host.Run(0.5f);
		Assert.Contains("Enter name", Host.drawnText);
		Assert.Equal(scoresBefore, ReadData(GameData.ScoresFileName));

		// Paging asks the server for the page; ranks are given on page 1 only
		Click(d, d.rightButton);
		Until(() => Drawn("2 of 2"));
		foreach (string column in Table(new[] { "-", "-" }, new[] { "Kai", "Lu" }, new[] { "3", "2" }))
			Assert.Contains(column, Host.drawnText);
		Click(d, d.leftButton);
		Until(() => Drawn("1 of 2"));
		foreach (string column in page1) Assert.Contains(column, Host.drawnText);

		Click(d, d.okButton);
		Until(() => !d.enabled);
		SceneBuilder.ToMenu();

		// The name rules: in the demo the name field stays off (the licence stays in force, no key is
		// made), so the rules the dialog applies are checked as it calls them
		Assert.Equal("AnnLee", stringHelper.MakeLegal("Ann\tLee\n"));
		Assert.True(stringHelper.ContainsBannedWords("Bitchy"));
		Assert.False(stringHelper.ContainsBannedWords("Cassandra"));
		Assert.Equal(-1, stringHelper.TryParseInt("12a"));
	}

	[Fact]
	public void HighScoreDialogShowsItsErrorWhenTheServerIsDownAndItsButtonsComeBack()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene => Layout(scene.menu.hiscoreDialogScript));
		hiscoreDialog d = s.menu.hiscoreDialogScript;
		string map = MazeGenerator.GetMazeString(sceneControllerScript.currentMazeIndex);
		Data(GameData.ScoresFileName, Enumerable.Range(1, 25).Select(i => map + "\t" + i + "\tP" + i).ToArray());
		s.menu.StartCoroutine(s.menu.HiscoreDialog());
		Until(() => Drawn("1 of 3"));
		Click(d, d.rightButton);
		Until(() => Drawn("2 of 3"));

		StopServer();
		Click(d, d.rightButton);
		Until(() => Drawn("Rank\n\nError occured. Please check internet connection"));
		Assert.DoesNotContain(Host.drawnText, t => t.EndsWith(" of 3"));

		// Back on page 2, so Previous works again once the server answers
		StartServer();
		Click(d, d.leftButton);
		Until(() => Drawn("1 of 3"));
		Assert.Contains(Host.drawnText, t => t.StartsWith("Name\n\nP25\nP24\n"));
		Click(d, d.okButton);
		Until(() => !d.enabled);
	}

	// ---------------- the maze browser ----------------

	static readonly string[][] sharedMazes =
	{
		new[] { "Serpent", "bbbbbbbbbbebbbbbbbbpppppppbbbbbbbbpbbpppppppbbpbbbbbbbbpppppppbbbbbbbbpbbsppppppbbbbbbbbbb", "ab" },
		new[] { "Spiral", "bbbbbbbbbbsbbbbbbbbpbpppppbbpbpbbbpbbpbpbebpbbpbpbpbpbbpbpppbpbbpbbbbbpbbpppppppbbbbbbbbbb", "cf" },
		new[] { "Fork in the Road", "bbbbbbbbbbbbbsbbbbbbbbpbbbbbbbbpbbbbbbbbpbbbbbpppppppbbpbbbbbpbbpbbbbbpbbebbbbbebbbbbbbbbb", "hd" },
		new[] { "Twin Exits", "bbbbbbbbbbbbbbbbbbbpppbpppbbpbpbpbpbbpbebebpbbpbbbbbpbbpppppppbbbbbpbbbbbbbbsbbbbbbbbbbbbb", "ge" },
		new[] { "Long Walk", "bbbbbbbbbbsbpppbebbpbpbpbpbbpbpbpbpbbpbpbpbpbbpbpbpbpbbpbpbpbpbbpbpbpbpbbpppbpppbbbbbbbbbb", "ba" },
		new[] { "Island", "nnnnnnnnnnbbbbebbnnbbbbpbbnnbbpppbbnnbbpbbbbnnbbpppbbnnbbbbpbbnnbspppbbnnbbbbbbbnnnnnnnnnn", "fc" },
		new[] { "Staircase", "bbbbbbbbbbbbbbbbebbbbbbbppbbbbbbppbbbbbbppbbbbbbppbbbbbbppbbbbbbppbbbbbbbsbbbbbbbbbbbbbbbb", "dh" },
		new[] { "Meander", "bbbbbbbbbbbbbbsbebbpppbpbpbbpbpbpbpbbpbpppbpbbpbbbbbpbbpbpppbpbbpbpbpbpbbpppbpppbbbbbbbbbb", "eg" },
	};

	static string MapOf(string name) { return sharedMazes.First(m => m[0] == name)[1]; }

	/// <summary>The names on the shown maze buttons, in order.</summary>
	static string[] Listed(mazeBrowser b)
	{
		return Enumerable.Range(0, mazeBrowser.maxPerPage).Where(i => b.mazeButtons[i].active).Select(i => b.mazeButtonScripts[i].textGraphics.text).ToArray();
	}

	/// <summary>Clicks a browser button and runs until the server's answer is shown.</summary>
	static void ClickAndLoad(mazeBrowser b, menuButtonScript button)
	{
		SceneBuilder.Click(button);
		Until(() => b.statusText.text != "Loading...");
	}

	[Fact]
	public void MazeBrowserListsTheServersMazesSortedAndPagedAndOneLoadsAndPlays()
	{
		Data(GameData.MazesFileName, sharedMazes.Select(m => string.Join("\t", m)).ToArray());
		Data(GameData.StatsFileName, MapOf("Spiral") + "\t3\tAda\t20", MapOf("Island") + "\t5\tBo\t12", MapOf("Meander") + "\t1\tCy\t30");
		SceneObjects s = SceneBuilder.ToMazeMenu();
		mazeBrowser b = s.menu.mazeBrowserWindow.GetComponent<mazeBrowser>();
		ClickAndLoad(b, s.browserButton);
		Assert.Equal("1 of 2", b.statusText.text);
		Assert.Equal(new[] { "Serpent", "Spiral", "Fork in the ...", "Twin Exits", "Long Walk", "Island" }, Listed(b));
		Assert.Equal("no records", b.mazeButtonScripts[0].secondaryText.text);
		Assert.Equal("High Wave: 20", b.mazeButtonScripts[1].secondaryText.text);
		Assert.Equal(new[] { "Spiral", "Top player:  Ada", "3 records found for this maze" },
			new[] { b.mazeButtonScripts[1].boxControl.description, b.mazeButtonScripts[1].boxControl.line2, b.mazeButtonScripts[1].boxControl.line3 });
		// A preview of each listed maze on its marker, built from its map (its cells, a light on each end)
		for (int i = 0; i < mazeBrowser.maxPerPage; i++)
		{
			Assert.Equal(1, b.markerList[i].childCount);
			mazeGraphicsScript preview = b.markerList[i].GetChild(0).GetComponent<mazeGraphicsScript>();
			foreach (string cell in new[] { "path", "start", "end" })
				Assert.Equal(sharedMazes[i][1].Count(c => c == cell[0]), preview.gameObject.GetComponentsInChildren<Transform>().Count(t => t.name == cell + " graphic(Clone)"));
			Assert.Equal(sharedMazes[i][1].Count(c => c == 'e'), preview.leakLights.Length);
			Assert.True(preview.spawnLight);
		}

		ClickAndLoad(b, b.nextButton);
		Assert.Equal("2 of 2", b.statusText.text);
		Assert.Equal(new[] { "Staircase", "Meander" }, Listed(b));
		Assert.Equal(new[] { 1, 1, 0, 0, 0, 0 }, b.markerList.Select(m => m.childCount));
		ClickAndLoad(b, b.prevButton);
		Assert.Equal("Serpent", Listed(b)[0]);

		ClickAndLoad(b, b.sortingButtons[1]);	// most records first
		Assert.Equal(new[] { "Island", "Spiral", "Meander", "Serpent", "Fork in the ...", "Twin Exits" }, Listed(b));
		ClickAndLoad(b, b.sortingButtons[2]);	// highest wave first
		Assert.Equal(new[] { "Meander", "Spiral", "Island", "Serpent", "Fork in the ...", "Twin Exits" }, Listed(b));
		ClickAndLoad(b, b.sortingButtons[3]);	// by name
		Assert.Equal(new[] { "Fork in the ...", "Island", "Long Walk", "Meander", "Serpent", "Spiral" }, Listed(b));

		// A listed maze becomes the user maze and plays
		SceneBuilder.Click(b.mazeButtonScripts[4]);
		Assert.False(s.menu.mazeBrowserWindow.active);
		Assert.Equal(MazeGenerator.userMazeIndex, sceneControllerScript.currentMazeIndex);
		Assert.Equal(new[] { MapOf("Serpent"), "Serpent", "ab" }, new[] { PlayerPrefs.GetString("myMaze"), PlayerPrefs.GetString("myMazeName"), PlayerPrefs.GetString("myMazeColor") });
		SceneBuilder.Play(MazeGenerator.userMazeIndex, menuControllerScript.originalModeIndex);
		for (int i = 0; i < MazeGenerator.gridSize; i++) Assert.Equal("pse".IndexOf(MapOf("Serpent")[i]) >= 0, MazeGenerator.gridPath[i]);
		Host.Run(1);
		Assert.Equal("1/3", s.sc.waveInd.text);
		Assert.True(sceneControllerScript.startWave);
	}
}
