using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Building, upgrading and selling towers, towers attacking and enemies reacting, and the rules they rest on.
public class TowerTests : GameTest
{
	// The buy ring's buttons (SceneBuilder): turret, ice, fire, poison (melee), electric, silo.
	const int Turret = 0, Ice = 1, Fire = 2, Poison = 3, Electric = 4, Silo = 5;
	// Sell ring: sell, upgrade, first person.
	const int Sell = 0, Upgrade = 1;
	// Each buy button's tower (its family's first level).
	static readonly int[] bought = { 0, 4, 7, 13, 16, 10 };

	/// <summary>Starts the hard maze in original mode with the given credit and runs until its first wave waits.</summary>
	internal static SceneObjects PlayHard(int credit, Action<SceneObjects> customize = null)
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene =>
		{
			scene.mazes[MazeGenerator.hardMazeIndex].initialCredit = credit;
			if (customize != null) customize(scene);
		});
		SceneBuilder.Play(MazeGenerator.hardMazeIndex, menuControllerScript.originalModeIndex);
		Until(() => sceneControllerScript.startWave && sceneControllerScript.credit == credit, 20);
		return s;
	}

	internal static towerInfo TowerAt(int cell) { return sceneControllerScript.gridOccupied[cell] ? (towerInfo)sceneControllerScript.gridTower[cell] : null; }

	/// <summary>Opens the ring on a cell and clicks one of its buttons.</summary>
	internal static void Ring(int cell, buttonScript button)
	{
		SceneBuilder.ClickCell(cell);
		Assert.True(button.buttonActive, button.name + " active at " + cell);
		SceneBuilder.Click(button);
		Host.Run(0.2f);
	}

	static bool[] Offered(SceneObjects s, int cell)
	{
		SceneBuilder.ClickCell(cell);
		Assert.Equal(cell, sceneControllerScript.indexG);
		return s.sc.buyButtons.Select(b => b.buttonActive).ToArray();
	}

	[Fact]
	public void CursorFollowsTheMouseRingOffersWhatTheCellAllowsAndEveryFamilyIsBoughtUpgradedAndSold()
	{
		SceneObjects s = PlayHard(20000, scene => scene.mazes[MazeGenerator.hardMazeIndex].towerSaleRatio = 0.5f);
		// Hard maze: 0 is build ground off the path, 10 is beside the path with no cell across it, 19 faces 21 across the path.
		foreach (int cell in new[] { 19, 0 })
		{
			Input.SetMousePosition(SceneBuilder.CellScreenPoint(cell));
			Host.Frame();
			Assert.Equal(MazeGenerator.LocalPositionXZ(cell), s.sc.gmLiteTransform.localPosition);
		}
		Assert.Equal(new[] { false, false, false, false, false, true }, Offered(s, 0));
		Assert.Equal(new[] { true, true, true, true, false, true }, Offered(s, 10));
		Assert.Equal(new[] { true, true, true, true, true, true }, Offered(s, 19));
		Assert.Equal(s.board.TransformPoint(MazeGenerator.LocalPositionXZ(19)), sceneControllerScript.groundMarkTransform.position);

		int[] cells = { 10, 28, 30, 37, 19, 0 };
		for (int f = 0; f < 6; f++)
		{
			int cell = cells[f], first = bought[f];
			int credit = sceneControllerScript.credit;
			Ring(cell, s.sc.buyButtons[f]);
			towerInfo tower = TowerAt(cell);
			Assert.Equal(first, tower.attackNumber);
			Assert.Equal(s.board.TransformPoint(MazeGenerator.LocalPositionXZ(cell)), tower.transform.position);
			Assert.Equal(credit - Damage.towerCost[first], sceneControllerScript.credit);

			credit = sceneControllerScript.credit;
			Ring(cell, s.sc.sellButtons[Upgrade]);
			Until(() => TowerAt(cell) != tower && TowerAt(cell), 5);
			Assert.False(tower);
			Assert.Equal(first + 1, TowerAt(cell).attackNumber);
			Assert.Equal(credit - Damage.upgradeCost[first + 1], sceneControllerScript.credit);

			credit = sceneControllerScript.credit;
			towerInfo upgraded = TowerAt(cell);
			Ring(cell, s.sc.sellButtons[Sell]);
			Until(() => !upgraded, 5);
			Assert.Null(TowerAt(cell));
			Assert.True(sceneControllerScript.gridAvailable[cell]);
			Assert.Equal(credit + RenteRa.GameRounding(Damage.towerCost[first + 1] * 0.5f), sceneControllerScript.credit);
		}
	}

	/// <summary>The enemy's hit points, as its health bar shows them.</summary>
	internal static int Hp(Pathwalk p) { return int.Parse(p.healthbar.textInd.text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture); }

	internal static Pathwalk[] Walkers() { return Object.FindObjectsOfType(typeof(Pathwalk)).Cast<Pathwalk>().Where(p => p.objectAlive).ToArray(); }

	static T[] Find<T>() where T : Object { return Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

	/// <summary>A UFO whose fragments float, carrying the constant force they rise by.</summary>
	static GameObject Ufo(string name)
	{
		GameObject ufo = SceneBuilder.Enemy("ufoBastoidBehavior", 1, 1, name);
		foreach (Rigidbody fragment in ufo.GetComponent<Pathwalk>().graphics.GetComponentsInChildren<Rigidbody>())
		{
			fragment.useGravity = false;
			fragment.gameObject.AddComponent<ConstantForce>();
		}
		return ufo;
	}

	[Fact]
	public void EachFamilyDealsItsDamageToEnemiesInRangeAndKilledEnemiesPayAndPlayTheirDeath()
	{
		// Each family meets a wave of its own, of the enemy kind most vulnerable to it (its damage matrix
		// row). The demo plays two waves a game, so each game takes two families.
		int[] rows = { 6, 2, 1, 5, 4, 3 };
		float[] hpFactor = { 0.05f, 0.15f, 0.2f, 0.05f, 0.15f, 0.4f };	// a few of the family's hits
		string[] kinds = { "mech", "blob", "ufo", "mech", "mech", "ufo" };
		int[][] cells = { new[] { 66 }, new[] { 66 }, new[] { 66 }, new[] { 66 }, new[] { 68, 70 }, new[] { 65 } };
		waveScript[] waves = new waveScript[6];
		SceneObjects s = PlayHard(1000, scene =>
		{
			mazeInfoScript hard = scene.mazes[MazeGenerator.hardMazeIndex];
			hard.waveList = new waveScript[0];
			for (int f = 0; f < 6; f++)
			{
				GameObject enemy = kinds[f] == "ufo" ? Ufo("enemy " + f) : SceneBuilder.Enemy(kinds[f] + "BastoidBehavior", 1, 1, kinds[f] == "blob" ? null : "enemy " + f);
				Pathwalk[] walkers = { enemy.GetComponent<Pathwalk>(), kinds[f] == "blob" ? enemy.GetComponent<blobBastoidBehavior>().spawnObject.GetComponent<Pathwalk>() : null };
				foreach (Pathwalk p in walkers.Where(w => w != null))
				{
					p.damageNumber = rows[f];
					p.difficulty = hpFactor[f];
				}
				waves[f] = SceneBuilder.Wave(hard, enemy);
			}
			hard.waveList = waves.Take(2).ToArray();
			// The prefabs' steering, as the scene had it tuned: missiles turn in onto their target.
			scene.towers[4].GetComponent<iceTowerScript>().missile.GetComponent<missileScript>().relRotationSpeed = 5;
			scene.towers[10].GetComponent<ballisticSiloScript>().missile.GetComponent<ballisticMissileScript>().relRotationSpeed = 5;
			scene.towers[7].GetComponent<fireTowerScript>().instantKillProb = 0.5f;
		});
		for (int f = 0; f < 6; f++)
		{
			if (f > 0 && f % 2 == 0)
			{
				Until(() => s.menu.gameDemoCompleteScreen.active);
				SceneBuilder.Press(KeyCode.Return);
				SceneBuilder.ToMenu();
				s.mazes[MazeGenerator.hardMazeIndex].waveList = waves.Skip(f).Take(2).ToArray();
				SceneBuilder.Play(MazeGenerator.hardMazeIndex, menuControllerScript.originalModeIndex);
				Until(() => sceneControllerScript.startWave && sceneControllerScript.credit == 1000);
			}
			foreach (int cell in cells[f]) Ring(cell, s.sc.buyButtons[f]);
			if (f == Electric)
			{
				electricity arc = Find<electricity>().Single();
				Assert.Equal(new object[] { TowerAt(70), TowerAt(68) }, arc.elecTowerList.ToBuiltin(typeof(object)));
			}
			int unit = Damage.damageMatrix[sceneControllerScript.numTowers * rows[f] + bought[f]];
			poisonTowerScript poison = s.towers[bought[Poison]].GetComponent<poisonTowerScript>();
			if (f == Poison) unit = Mathf.Max(1, Mathf.RoundToInt(poison.poisonDelay * unit / poison.poisonTime));	// a tick: the damage spread over poisonTime
			Until(() => sceneControllerScript.startWave);
			int lives = sceneControllerScript.lives, credit = sceneControllerScript.credit, paid = 0;
			SceneBuilder.Click(s.menu.startButton);

			Dictionary<Pathwalk, int> hp = new Dictionary<Pathwalk, int>();
			List<int> hits = new List<int>();
			bool frozen = false, poisoned = false, crit = false, explosion = false, split = false, fragments = false, rising = false;
			float end = Time.time + 40, cleared = -1;
			while (cleared < 0 || Time.time < cleared + 0.3f)
			{
				Assert.True(Time.time < end, "wave " + (f + 1) + " cleared");
				Host.Frame();
				foreach (Pathwalk p in Find<Pathwalk>())
				{
					if (p.objectAlive)
					{
						// -1 until its health bar shows, 0 once dead
						int now = p.healthbar.textInd.text == "" ? -1 : Hp(p), before;
						if (now >= 0 && hp.TryGetValue(p, out before) && now < before) hits.Add(before - now);
						hp[p] = now;
						frozen |= p.freezeInfo.frozen && p.freezeRelSpeed < 1;
						poisoned |= p.poisonInfo.poisoned;
						split |= p.name.StartsWith("small blob");
					}
					else if (hp.ContainsKey(p) && hp[p] != 0)
					{
						hp[p] = 0;
						paid += RenteRa.GameRounding(p.GetBaseCredit());
					}
				}
				crit |= Find<fireCriticalScript>().Length > 0;
				explosion |= Find<Transform>().Any(t => t.name == "shockwave(Clone)");
				foreach (Rigidbody r in Find<Rigidbody>().Where(r => r.name.StartsWith("fragment") && r.transform.parent == null && r.gameObject.active))
				{
					fragments = true;
					rising |= !r.isKinematic && r.constantForce && r.velocity.y > 0;
				}
				if (cleared < 0 && hp.Count > 0 && hp.Values.All(v => v == 0)) cleared = Time.time;
			}
			Assert.Equal(lives, sceneControllerScript.lives);	// all killed, none leaked
			Assert.Equal(credit + paid, sceneControllerScript.credit);
			foreach (int hit in hits)
				if (f == Silo) Assert.InRange(hit, 1, unit);	// the explosion falls off with distance
				else Assert.True(hit % unit == 0, "family " + f + ": hit " + hit + " is a multiple of " + unit);
			if (f == Turret) Assert.Equal(int.Parse(waveInfoBox.enemyCredit), paid);
			if (f == Turret) Assert.True(hits.Count > 0 && fragments, "the turret hits, the mech's fragments fly");
			if (f == Ice) Assert.True(frozen && split, "ice freezes, the blob splits");
			if (f == Fire) Assert.True(crit && rising, "fire's critical hit, the UFO's fragments rise");
			if (f == Poison) Assert.True(poisoned, "poison");
			if (f == Electric) Assert.True(hits.Count > 0, "the arc hits");
			if (f == Silo) Assert.True(explosion && hits.Count > 0, "the silo's missile explodes");

			if (f % 2 == 0)
				foreach (int cell in cells[f])
				{
					towerInfo tower = TowerAt(cell);
					Ring(cell, s.sc.sellButtons[Sell]);
					Until(() => !tower, 5);
				}
		}
	}

	[Fact]
	public void IdleGunsTurnToTheStartAndWaitThereWhileTheListedEnemyIsDead()
	{
		// A killed enemy stays the listed target till it leaves a range; idle towers wait for a live one
		SceneObjects s = PlayHard(1000);
		Ring(10, s.sc.buyButtons[Turret]);
		Ring(19, s.sc.buyButtons[Fire]);
		enemyListScript.lastEnemy = new GameObject("dead").AddComponent<Pathwalk>();
		Host.Run(5);
		Vector3 start = sceneControllerScript.mazeInfo.startMarkerTransform.position;
		foreach (Transform gun in new[] { ((turretTowerScript)TowerAt(10)).gun, ((fireTowerScript)TowerAt(19)).gun })
		{
			Vector3 toStart = start - gun.position, forward = gun.forward;
			toStart.y = forward.y = 0;
			Assert.True(Vector3.Angle(forward, toStart) < 1, gun.root.name + " faces the start");
		}
	}

	// ---------------- the tower economy ----------------

	[Fact]
	public void PricesComeFromTheUpgradeTableAndAToweredCellRefundsWhatWasPaidForItAtTheSaleRatio()
	{
		// A price table of the scene's own (Damage.upgrades): each level costs its upgrade on top of the level below.
		SceneObjects s = PlayHard(7777 + 11, scene =>
		{
			Damage prices = (Damage)Object.FindObjectOfType(typeof(Damage));
			prices.useDefault = false;
			prices.upgrades = new[] { 7, 70, 700, 7000, 11, 110, 1100, 30, 300, 3000, 40, 400, 4000, 20, 200, 2000, 25, 250, 2500 };
			scene.mazes[MazeGenerator.hardMazeIndex].towerSaleRatio = 0.5f;
		});
		Ring(10, s.sc.buyButtons[Turret]);
		Assert.Equal(7777 + 11 - 7, sceneControllerScript.credit);
		foreach (int upgrade in new[] { 70, 700, 7000 })
		{
			int credit = sceneControllerScript.credit;
			towerInfo tower = TowerAt(10);
			Ring(10, s.sc.sellButtons[Upgrade]);
			Until(() => TowerAt(10) != tower && TowerAt(10), 5);
			Assert.Equal(credit - upgrade, sceneControllerScript.credit);
		}
		// The top level has no upgrade, though 11 credit would buy the next price in the table
		Assert.Equal(11, sceneControllerScript.credit);
		SceneBuilder.ClickCell(10);
		Assert.True(s.sc.sellButtons[Sell].buttonActive);
		Assert.False(s.sc.sellButtons[Upgrade].buttonActive);
		// Exactly the price buys: ice (11) and the turret (7); poison (20), fire (30) and the silo (40) don't
		Assert.Equal(new[] { true, true, false, false, false, false }, Offered(s, 41));
		// The sale refunds the whole 7777 paid into the cell, at the maze's ratio: 3888.5, to the nearest 50
		Ring(10, s.sc.sellButtons[Sell]);
		Assert.Equal(11 + 3900, sceneControllerScript.credit);
	}

	// ---------------- damage with freeze and poison ----------------

	/// <summary>Plays the hard maze with one wave of the given enemies (each alone in its group), and towers of the family on the cells.</summary>
	static SceneObjects OneWave(int family, int[] cells, params Action<Pathwalk>[] enemies)
	{
		SceneObjects s = PlayHard(1000, scene =>
		{
			mazeInfoScript hard = scene.mazes[MazeGenerator.hardMazeIndex];
			hard.waveList = new waveScript[0];
			SceneBuilder.Wave(hard, enemies.Select((setUp, i) =>
			{
				GameObject enemy = SceneBuilder.Enemy("mechBastoidBehavior", 1, 1, "enemy " + i);
				setUp(enemy.GetComponent<Pathwalk>());
				return enemy;
			}).ToArray());
			scene.towers[4].GetComponent<iceTowerScript>().missile.GetComponent<missileScript>().relRotationSpeed = 5;
		});
		foreach (int cell in cells) Ring(cell, s.sc.buyButtons[family]);
		SceneBuilder.Click(s.menu.startButton);
		return s;
	}

	[Fact]
	public void IceSlowsAFreezableEnemyToTheFreezeFractionTillItThawsAndLeavesAnUnfreezableOneAtSpeed()
	{
		SceneObjects s = OneWave(Ice, new[] { 66 }, p => p.difficulty = 0.5f, p => { p.difficulty = 0.5f; p.freezable = false; });
		missileScript missile = s.towers[4].GetComponent<iceTowerScript>().missile.GetComponent<missileScript>();
		Until(() => Walkers().Length == 2);
		Pathwalk cold = Walkers().Single(p => p.freezable), warm = Walkers().Single(p => !p.freezable);
		int coldHp = Hp(cold), warmHp = Hp(warm);
		float slowest = 1, slowestSpeed = cold.moveSpeed, lastHit = -1, warmHit = -1;
		// Until the cold one has gone a thaw's length (freeze and defrost time) without a hit, and the warm one a freeze time since
		// its first hit (the volleys' random reload decides when a volley shares out to it)
		Until(() =>
		{
			Assert.True(cold.objectAlive, "the cold enemy is still on the board");
			if (Hp(cold) < coldHp) { coldHp = Hp(cold); lastHit = Time.time; }
			Assert.InRange(cold.freezeRelSpeed, missile.freezeFrac, 1);
			slowest = Mathf.Min(slowest, cold.freezeRelSpeed);
			slowestSpeed = Mathf.Min(slowestSpeed, cold.currentSpeed);
			Assert.Equal(1, warm.freezeRelSpeed);
			if (warmHit < 0 && Hp(warm) < warmHp) warmHit = Time.time;
			return lastHit > 0 && Time.time > lastHit + missile.freezeTime + missile.defrostTime + 0.1f && warmHit > 0 && Time.time > warmHit + missile.freezeTime;
		}, 30);
		Assert.Equal(missile.freezeFrac, slowest, 3);	// fully frozen
		Assert.True(slowestSpeed <= missile.freezeFrac * cold.moveSpeed + 1e-3f, "it walked at that speed");
		Assert.False(cold.freezeInfo.frozen);
		Assert.Equal(1, cold.freezeRelSpeed);	// thawed
		Assert.True(Hp(warm) < warmHp, "the unfreezable one was hit");
	}

	[Fact]
	public void PoisonTicksItsDamageOverItsTimeOutOfRangeTooAndAnotherPuffRenewsItWithoutStacking()
	{
		// The enemy meets a second poison tower while the first one's poison is working
		SceneObjects s = OneWave(Poison, new[] { 65, 50 }, p => { p.moveSpeed = 2; p.difficulty = 1.5f; });
		poisonTowerScript tower = (poisonTowerScript)TowerAt(65);
		// Puffs release at once: a puff released mid-animation, after the enemy has left that tower, poisons no one and renews nothing
		foreach (int cell in new[] { 65, 50 }) ((poisonTowerScript)TowerAt(cell)).animRelTime = 0;
		int tick = Mathf.Max(1, Mathf.RoundToInt(tower.poisonDelay * Damage.damageMatrix[bought[Poison]] / tower.poisonTime));
		float range = tower.GetComponent<SphereCollider>().radius;
		Until(() => Walkers().Length == 1);
		Pathwalk enemy = Walkers()[0];
		int hp = Hp(enemy), puffs = 0;
		List<float> ticks = new List<float>(), puffTimes = new List<float>();
		bool outOfRange = false;
		float gone = 0;
		Until(() =>
		{
			int puffsNow = Find<Transform>().Count(t => t.name == "poison puff(Clone)");
			if (puffsNow > puffs) puffTimes.Add(Time.time);
			puffs = puffsNow;
			if (!enemy.objectAlive) { gone = Time.time; return true; }
			if (Hp(enemy) < hp)
			{
				Assert.Equal(tick, hp - Hp(enemy));
				ticks.Add(Time.time);
				outOfRange |= new[] { 65, 50 }.All(c => (enemy.transform.position - TowerAt(c).transform.position).magnitude > range + 0.5f);
				hp = Hp(enemy);
			}
			return false;
		}, 40);
		Assert.True(outOfRange, "poison goes on out of the towers' range");
		for (int i = 1; i < ticks.Count; i++) Assert.True(ticks[i] - ticks[i - 1] >= tower.poisonDelay - 1e-3f, "one tick an interval");
		// Each run of ticks ends poisonTime after the last puff that renewed it
		bool renewed = false;
		for (int first = 0, last = 0; first < ticks.Count; first = ++last)
		{
			while (last + 1 < ticks.Count && ticks[last + 1] - ticks[last] < 2 * tower.poisonDelay) last++;
			if (ticks[last] + 2 * tower.poisonDelay > gone) break;	// cut short by the enemy's leaving
			float puff = puffTimes.Last(t => t <= ticks[last]);
			renewed |= puff > ticks[first];
			Assert.InRange(ticks[last] - puff, tower.poisonTime - 2 * tower.poisonDelay, tower.poisonTime + 2 * tower.poisonDelay);
		}
		Assert.True(renewed, "a puff renewed the poison");
	}
}
