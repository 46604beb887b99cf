/*
 * Buys a fire and a poison tower on the easy maze with 1000 credit. It then sells the poison tower
 * and upgrades the fire tower. Each time, the test runs the host long enough for the waiting sale
 * to finish before it checks the cell grids and credit in sceneControllerScript. Finally it ends
 * the game and checks that no tower is left.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The sell and upgrade of towers whose SellTower waits (a coroutine): fire and poison.
public class SellTowerTests : GameTest
{
	/// <summary>
	/// Casts the cell's gridTower entry to towerInfo to reach the tower's GameObject.
	/// </summary>
	static GameObject TowerAt(int cell) { return ((towerInfo)sceneControllerScript.gridTower[cell]).gameObject; }

	[Fact]
	public void FireAndPoisonTowersSoldOrUpgradedLeaveTheirCell()
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(scene => scene.mazes[MazeGenerator.easyMazeIndex].initialCredit = 1000);
		SceneBuilder.Play(MazeGenerator.easyMazeIndex, menuControllerScript.originalModeIndex);
		Assert.True(Host.RunUntil(() => sceneControllerScript.startWave && sceneControllerScript.displayCredit == 1000, 20));
		int fire = 20, poison = 22;
		TowerTests.Ring(fire, s.sc.buyButtons[2]);
		TowerTests.Ring(poison, s.sc.buyButtons[3]);
		GameObject fireTower = TowerAt(fire), poisonTower = TowerAt(poison);
		Assert.NotNull(fireTower.GetComponent<fireTowerScript>());
		Assert.NotNull(poisonTower.GetComponent<poisonTowerScript>());
		int credit = sceneControllerScript.credit;

		TowerTests.Ring(poison, s.sc.sellButtons[0]);
		Host.Run(0.5f);
		// A destroyed GameObject converts to false in Unity.
		Assert.False(poisonTower);
		Assert.True(sceneControllerScript.gridAvailable[poison] && !sceneControllerScript.gridOccupied[poison]);
		// The refund is towerCost[13] times the maze's sale ratio, rounded by GameRounding.
		Assert.Equal(credit + RenteRa.GameRounding(Damage.towerCost[13] * sceneControllerScript.mazeInfo.towerSaleRatio), sceneControllerScript.credit);

		TowerTests.Ring(fire, s.sc.sellButtons[1]);	// upgrade
		Host.Run(1);
		Assert.False(fireTower);
		// The cell now holds a new tower with attackNumber 8 and stays occupied.
		Assert.Equal(8, ((towerInfo)sceneControllerScript.gridTower[fire]).attackNumber);
		Assert.True(sceneControllerScript.gridAvailable[fire] && sceneControllerScript.gridOccupied[fire]);

		// The game's end clears the board of them too
		GameObject upgraded = TowerAt(fire);
		SceneBuilder.Click(s.menu.menuButton);
		SceneBuilder.Click(s.Button("EndGame"));
		SceneBuilder.ToMenu();
		Assert.False(upgraded);
		Assert.Empty(Object.FindObjectsOfType(typeof(towerInfo)));
	}
}
