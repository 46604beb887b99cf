using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The in-game info: the info box (typewriterText, its logo turned by rotateAroundY) follows what the mouse
// is over, the wave's box (waveInfoBox) shows its enemies' HP and credit, the countdown counts, the credit
// labels (creditIndScript) show the credit gained or spent, the health bars follow the enemies, and the
// alarm sounds on a boss wave.
public class InfoTests : GameTest
{
	const int Easy = 0, Hard = 2;	// MazeGenerator.easyMazeIndex, hardMazeIndex
	const int BuildCell = 20;	// build cells of the easy maze, next to the path (so is BuildCell + 2)
	const int HardBuildCell = 21, FarCell = 0;	// build cells of the hard maze, next to the path (so is + 2) and touching none

	static creditIndScript[] Labels() { return Object.FindObjectsOfType(typeof(creditIndScript)).Cast<creditIndScript>().ToArray(); }
	static string Line(int n) { return typewriterText.tt.fieldIn[n].text; }
	static int Number(string text) { return int.Parse(new string(text.Where(char.IsDigit).ToArray())); }

	/// <summary>A screen point inside the view, clear of the HUD, where the mouse ray misses the board.</summary>
	static readonly Vector3 offBoard = new Vector3(40, 384, 0);

	static bool SameHue(Color a, Color b) { return a.r == b.r && a.g == b.g && a.b == b.b; }

	/// <summary>The tower box's lines: the tower's cost (as priced), damage and rate, as Damage's tables hold them.</summary>
	static void AssertTowerInfo(int attackNumber, int cost)
	{
		Assert.Equal(cost, Damage.towerCost[attackNumber]);
		Assert.Equal(new[] { "Cost: " + currencyScript.currSymbol + cost, "Damage: " + Damage.damageMatrix[attackNumber], "Rate: " + Damage.attackInterval[attackNumber] },
			new[] { Line(1), Line(2), Line(3) });
	}

	/// <summary>Moves the mouse there and lets the box follow (a box is swapped in two frames after it is asked for).</summary>
	static void Hover(Vector3 screenPoint)
	{
		Input.SetMousePosition(screenPoint);
		Host.Run(0.1f);
	}

	/// <summary>A slow enemy (one unit a second) of some hundred HP.</summary>
	static GameObject Mech()
	{
		GameObject mech = SceneBuilder.Enemy("mechBastoidBehavior", 2, 1, "mech");
		mech.GetComponent<Pathwalk>().difficulty = 10;
		return mech;
	}

	/// <summary>A maze (the easy one unless asked) in original mode, its countdown the given seconds, its initial
	/// credit as given, its upgrade prices (Damage.upgrades) as given else the default table, two waves of Mech(), one of them the boss wave (the second unless asked); runs until
	/// wave 1 waits for its start.</summary>
	static SceneObjects Playing(float countdown, bool firstIsBoss = false, int mazeIndex = Easy, int credit = 15, int[] upgrades = null)
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene =>
		{
			if (upgrades != null)
			{
				Damage prices = (Damage)Object.FindObjectOfType(typeof(Damage));
				prices.useDefault = false;
				prices.upgrades = upgrades;
			}
			mazeInfoScript maze = scene.mazes[mazeIndex];
			maze.countdownTime = countdown;
			maze.initialCredit = credit;
			maze.waveList = new waveScript[0];
			GameObject mech = Mech();
			SceneBuilder.Wave(maze, mech).bossWave = firstIsBoss;
			SceneBuilder.Wave(maze, mech).bossWave = !firstIsBoss;
		});
		SceneBuilder.Play(mazeIndex, menuControllerScript.originalModeIndex);
		Until(() => sceneControllerScript.startWave);
		Host.Frame();
		return s;
	}

	[Fact]
	public void InGameInfoFollowsTheMouseAndTheGame()
	{
		SceneObjects s = Playing(2.5f, true);
		Countdown cd = Countdown.cd;
		alarmScript alarm = s.sc.alarmObject.GetComponent<alarmScript>();

		// Wave 1's box: its enemy, HP and credit; the count; the boss wave's alarm
		Assert.Equal("mech", Line(0));
		Assert.StartsWith("HP: ", Line(1));
		Assert.StartsWith("Value: $", Line(2));
		int hp = Number(Line(1)), value = Number(Line(2));
		Assert.True(cd.staticText.enabled);
		Assert.Equal("3", cd.staticText.text);
		Host.Run(1);
		Assert.Equal("2", cd.staticText.text);
		Assert.True(alarm.gameObject.active && alarm.alarmAudio.isPlaying, "the boss wave's alarm sounds");

		// The selected cell's box shows, the logo turning; over a ring button its box; back over the board, the wave's box
		SceneBuilder.ClickCell(BuildCell);
		Assert.Equal("Build", Line(0));
		Quaternion logo = typewriterText.tt.logoControl.transform.rotation;
		Host.Frame();
		Assert.True(typewriterText.tt.logoControl.enabled && Quaternion.Angle(logo, typewriterText.tt.logoControl.transform.rotation) > 1, "the logo turns");
		buttonScript turret = s.sc.buyButtons[0];
		Hover(SceneBuilder.ScreenPoint(turret.buttonGraphics));
		Assert.Equal("Turret 0", Line(0));
		Hover(offBoard);
		Assert.Equal("mech", Line(0));
		Assert.False(typewriterText.tt.logoControl.enabled);

		// The count reaches zero and starts the wave: the enemies come with the HP shown, a health bar each
		Until(() => TowerTests.Walkers().Length > 0, 5);
		Assert.False(sceneControllerScript.startWave);
		Pathwalk enemy = TowerTests.Walkers()[0];
		Healthbar bar = enemy.healthbar;
		Assert.Equal(hp, Number(bar.textInd.text));
		float fullWidth = bar.healthBar.pixelInset.width;
		int half = hp / 2;
		enemy.ApplyDamage(half, 0, enemy.transform.position, 0, 0);
		Assert.Equal(hp - half, Number(bar.textInd.text));
		Assert.Equal(Mathf.RoundToInt(fullWidth * (hp - half) / hp), bar.healthBar.pixelInset.width, 0);
		Host.Frame();
		Vector3 seen = s.camera.WorldToViewportPoint(enemy.transform.position);
		Assert.Equal(seen.x, bar.transform.position.x, 1);
		Assert.InRange(bar.transform.position.y, seen.y, seen.y + 0.1f);

		// Killed, it pays the credit shown, and a label says so
		int credit = sceneControllerScript.credit;
		enemy.ApplyDamage(hp, 0, enemy.transform.position, 0, 0);
		Assert.Equal(credit + value, sceneControllerScript.credit);
		Host.Frame();
		creditIndScript label = Labels().Single();
		Assert.Equal("+" + value, label.thisText.text);
		Assert.False(bar);

		// The alarm winds down once the wave is under way
		Until(() => !alarm.gameObject.active, 3);
		Assert.False(alarm.alarmAudio.isPlaying);
	}

	[Fact]
	public void TheBoxShowsTheRingButtonOrItsRefusalOverTheSelectedCellATowerUnderTheMouseAndElseTheWave()
	{
		SceneObjects s = Playing(30, mazeIndex: Hard, credit: 1000, upgrades: new[] { 7, 70, 700, 7000, 11, 110, 1100, 31, 310, 3100, 41, 410, 4100, 21, 210, 2100, 27, 270, 2700 });
		Until(() => sceneControllerScript.displayCredit == 1000);
		buttonScript turret = s.sc.buyButtons[0], silo = s.sc.buyButtons[5];

		// A melee tower can't stand away from the path: its button says so; a silo can
		SceneBuilder.ClickCell(FarCell);
		Hover(SceneBuilder.ScreenPoint(turret.buttonGraphics));
		Assert.Equal(new[] { "Turret", "Not here" }, new[] { Line(0), Line(2) });
		Hover(SceneBuilder.ScreenPoint(silo.buttonGraphics));
		Assert.Equal("Silo 10", Line(0));
		AssertTowerInfo(10, 41);
		Hover(offBoard);
		Assert.Equal("mech", Line(0));

		// A tower under the mouse shows its own box, an empty cell the wave's
		TowerTests.Ring(HardBuildCell, turret);
		Hover(offBoard);
		Assert.Equal("mech", Line(0));
		Hover(SceneBuilder.CellScreenPoint(HardBuildCell));
		Assert.Equal("Turret 0", Line(0));
		AssertTowerInfo(0, 7);
		Hover(SceneBuilder.CellScreenPoint(HardBuildCell + 2));
		Assert.Equal("mech", Line(0));
		// Selected, the empty cell shows the build box
		SceneBuilder.ClickCell(HardBuildCell + 2);
		Assert.Equal("Build", Line(0));
	}

	[Fact]
	public void NewLinesFadeInOverTheOldOnesAndLongEnemyNamesAreNarrowed()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene =>
		{
			mazeInfoScript maze = scene.mazes[Easy];
			maze.waveList = new waveScript[0];
			SceneBuilder.Wave(maze, SceneBuilder.Enemy("mechBastoidBehavior", 1, 1, "long named mech mark 22"));
		});
		SceneBuilder.Play(Easy, menuControllerScript.originalModeIndex);
		Until(() => sceneControllerScript.startWave);
		Host.Run(0.5f);
		typewriterText tt = typewriterText.tt;
		// 23 characters, 8 over maxNameLength (15): 1 - 8 x 0.5 / 15
		Assert.Equal("long named mech mark 22", Line(0));
		Assert.Equal(1 - 8 * 0.5f / 15, tt.nameTransformIn.localScale.x, 4);

		SceneBuilder.ClickCell(BuildCell);
		Host.Run(0.3f);
		Hover(SceneBuilder.ScreenPoint(s.sc.buyButtons[0].buttonGraphics));
		// The box is swapped: the old line moves out, keeping its width, and fades as the new one comes in
		Assert.Equal("Turret 0", Line(0));
		Assert.Equal("Build", tt.fieldOut[0].text);
		Assert.Equal(1, tt.nameTransformIn.localScale.x);
		Host.Run(tt.fadeTime);
		Hover(offBoard);
		Host.Frame();
		Assert.Equal("long named mech mark 22", Line(0));
		Assert.Equal("Turret 0", tt.fieldOut[0].text);
		float alphaIn = tt.fieldInMaterial[0].color.a, alphaOut = tt.fieldOutMaterial[0].color.a;
		Assert.InRange(alphaIn, 0.01f, 0.99f);
		Assert.Equal(1 - alphaIn, alphaOut, 2);
		Host.Run(tt.fadeTime);
		Assert.Equal(1, tt.fieldInMaterial[0].color.a, 3);
		Assert.Equal(0, tt.fieldOutMaterial[0].color.a, 3);
		Assert.Equal(1 - 8 * 0.5f / 15, tt.nameTransformIn.localScale.x, 4);
		Assert.Equal(1, tt.nameTransformOut.localScale.x);
	}

	[Fact]
	public void TheCountReachingZeroStartsTheWaveAPauseHoldsItAndAStartByHandEndsIt()
	{
		SceneObjects s = Playing(3);
		Countdown cd = Countdown.cd;
		Host.Run(1);
		Assert.Equal("2", cd.staticText.text);

		// Paused, the count holds; resumed, it goes on from there at its pace (not twice as fast)
		SceneBuilder.Click(s.menu.pauseButton);
		Assert.True(sceneControllerScript.paused);
		Host.Run(3);
		Assert.Equal("2", cd.staticText.text);
		Assert.True(sceneControllerScript.startWave);
		SceneBuilder.Click(s.menu.pauseButton);
		Assert.False(sceneControllerScript.paused);
		float resumed = Time.realtimeSinceStartup;
		Until(() => !sceneControllerScript.startWave, 5);
		Assert.InRange(Time.realtimeSinceStartup - resumed, 1.7f, 2.1f);
		Assert.Equal("0", cd.staticText.text);
		Until(() => TowerTests.Walkers().Length > 0, 3);
		Host.Run(0.5f);
		Assert.False(cd.staticText.enabled, "the count is put away");

		// Wave 2: started by hand before its count is out, the count stops where it was and is put away
		Until(() => sceneControllerScript.startWave, 10);
		Assert.True(cd.staticText.enabled);
		SceneBuilder.Click(s.menu.startButton);
		Assert.False(sceneControllerScript.startWave);
		string left = cd.staticText.text;
		Host.Run(3.5f);
		Assert.Equal(left, cd.staticText.text);
		Assert.False(cd.staticText.enabled);
	}

	[Fact]
	public void TheAlarmSoundsForABossWaveOnlyAndWindsDownOnceItIsUnderWay()
	{
		SceneObjects s = Playing(1);
		alarmScript alarm = s.sc.alarmObject.GetComponent<alarmScript>();
		Light light = alarm.lightList[0];

		// Wave 1 is a normal wave
		Assert.False(alarm.gameObject.active);
		Until(() => TowerTests.Walkers().Length > 0, 3);
		Assert.False(alarm.gameObject.active);

		// Wave 2, the boss: the alarm sounds at the start, its light up to lightIntensity over fadeTime, turning
		Until(() => alarm.gameObject.active, 10);
		Assert.Equal("2/2", s.sc.waveInd.text);
		Assert.True(alarm.alarmAudio.isPlaying);
		Assert.Equal(sceneControllerScript.mazeInfo.startMarkerTransform.position, alarm.transform.position);
		Host.Run(alarm.fadeTime * 0.5f);
		Assert.InRange(light.intensity, 0.1f, 0.99f);
		Host.Run(alarm.fadeTime * 0.5f + 0.1f);
		Assert.Equal(alarm.lightIntensity, light.intensity);
		Quaternion turned = alarm.transform.rotation;
		Host.Frame();
		Assert.NotEqual(turned, alarm.transform.rotation);
		Assert.True(sceneControllerScript.startWave);

		// Once the wave is started it fades out and stops
		SceneBuilder.Click(s.menu.startButton);
		Host.Run(alarm.fadeTime * 0.5f);
		Assert.True(alarm.gameObject.active && light.intensity < alarm.lightIntensity);
		Until(() => !alarm.gameObject.active, alarm.fadeTime);
		Assert.False(alarm.alarmAudio.isPlaying);
		Assert.Equal(0, light.intensity, 3);
	}

	[Fact]
	public void CreditLabelsRiseAndGoAKillsWaitingOutAPauseAPurchasesNot()
	{
		SceneObjects s = Playing(30, credit: 1000);
		Until(() => sceneControllerScript.displayCredit == 1000);
		TowerTests.Ring(BuildCell, s.sc.buyButtons[0]);
		creditIndScript bought = Labels().Single();
		Assert.Equal("-" + Damage.towerCost[0], bought.thisText.text);
		Assert.True(SameHue(bought.negativeMaterial.color, bought.thisText.material.color), "a loss's colour");
		Vector3 cell = s.camera.WorldToViewportPoint(s.board.TransformPoint(MazeGenerator.LocalPositionXZ(BuildCell)) + bought.vertOffset * Vector3.up);
		Assert.Equal(cell.x, bought.thisTransform.position.x, 3);
		float y = bought.thisTransform.position.y;
		Host.Run(0.3f);
		Assert.True(bought.thisTransform.position.y > y, "rising");
		Host.Run(bought.fadeTime);
		Assert.False(bought);

		// A kill's label, in the game's time, holds through a pause
		SceneBuilder.Click(s.menu.startButton);
		Until(() => TowerTests.Walkers().Length > 0, 5);
		Pathwalk enemy = TowerTests.Walkers()[0];
		enemy.ApplyDamage(100000, 0, enemy.transform.position, 0, 0);
		Host.Frame();
		creditIndScript killed = Labels().Single();
		Assert.StartsWith("+", killed.thisText.text);
		Assert.True(SameHue(killed.positiveMaterial.color, killed.thisText.material.color), "a gain's colour");
		SceneBuilder.Click(s.menu.pauseButton);
		Vector3 held = killed.thisTransform.position;
		Host.Run(killed.fadeTime + 0.5f);
		Assert.True(killed, "held by the pause");
		Assert.Equal(held, killed.thisTransform.position);
		// A purchase's label runs on while paused
		TowerTests.Ring(BuildCell + 2, s.sc.buyButtons[0]);
		creditIndScript boughtPaused = Labels().Single(l => l != killed);
		Host.Run(boughtPaused.fadeTime);
		Assert.False(boughtPaused);
		Assert.True(killed);
		SceneBuilder.Click(s.menu.pauseButton);
		Host.Run(killed.fadeTime);
		Assert.False(killed);
	}

	[Fact]
	public void HealthBarsShowAsSetHideBehindTheCameraAndKeepASliverToTheEnd()
	{
		Playing(0.5f);
		Until(() => TowerTests.Walkers().Length == 1, 3);
		Healthbar first = TowerTests.Walkers()[0].healthbar;
		Until(() => first.transform.position != Vector3.zero, 1);	// following its enemy
		// Healthbar.showing 0 (each game starts so) keeps the bars hidden
		Assert.False(first.healthBar.enabled || first.bkgBar.enabled || first.textInd.enabled);
		// The HUD's health button, pressed twice, shows the bar and the HP of the next enemy
		SceneBuilder.Click(SceneBuilder.Scene.Button("HealthButton"));
		SceneBuilder.Click(SceneBuilder.Scene.Button("HealthButton"));
		Assert.Equal(2, Healthbar.showing);
		Until(() => TowerTests.Walkers().Length == 2, 3);
		Pathwalk enemy = TowerTests.Walkers().Single(w => w.healthbar != first);
		Healthbar bar = enemy.healthbar;
		Until(() => bar.transform.position != Vector3.zero, 1);
		Assert.True(bar.healthBar.enabled && bar.bkgBar.enabled && bar.textInd.enabled && bar.textOutline.All(t => t.enabled));

		// Behind the camera it hides where it was; back in view it shows again
		Vector3 was = bar.transform.position;
		bar.TrackPosition(new Vector3(0.5f, 0.5f, -1));
		Assert.False(bar.healthBar.enabled || bar.bkgBar.enabled || bar.textInd.enabled, "hidden behind the camera");
		Assert.Equal(was, bar.transform.position);
		Host.Frame();
		Assert.True(bar.healthBar.enabled && bar.bkgBar.enabled && bar.textInd.enabled);

		// Near its end the bar keeps a pixel, framed by its background, in the damaged colour
		int hp = Number(bar.textInd.text);
		enemy.ApplyDamage(hp - 1, 0, enemy.transform.position, 0, 0);
		Assert.Equal("1", bar.textInd.text);
		Assert.Equal(1, bar.healthBar.pixelInset.width);
		Assert.Equal(bar.healthBar.pixelInset.xMin - 1, bar.bkgBar.pixelInset.xMin);
		Color c = bar.healthBar.color;
		Assert.True(c.r > 0.99f * Healthbar.damagedBarColor.r && c.g < 0.01f, "damaged colour " + c);
	}
}
