using UnityEngine;
using Xunit;

// The first-person tower view.
public class FirstPersonTests : GameTest
{
	const int Electric = 4, Cell = 68;

	/// <summary>Presses and releases a virtual button's key or mouse button, a frame each.</summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frame();
		Input.SetKey(key, false);
		Host.Frame();
	}

	/// <summary>Moves the mouse over the cell, then presses the key, and runs the camera's transition.</summary>
	static void PressOver(int cell, KeyCode key)
	{
		Input.SetMousePosition(SceneBuilder.CellScreenPoint(cell));
		Host.Frame();
		Press(key);
		Host.Run(sceneControllerScript.transitionTime + 0.1f);
	}

	/// <summary>The player's part: moves the mouse until the view's aim ray (CameraRay) lies on the target.</summary>
	static bool AimAt(Pathwalk target)
	{
		bool onTarget = Host.RunUntil(() =>
		{
			Ray ray = sceneControllerScript.CameraRay();
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 100, 1 << SceneBuilder.EnemyLayer) && hit.collider.GetComponent<Pathwalk>() == target)
			{
				Input.SetAxis("Mouse X", 0);
				Input.SetAxis("Mouse Y", 0);
				return true;
			}
			Vector3 to = target.transform.position - ray.origin, d = ray.direction;
			float yaw = Mathf.DeltaAngle(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
			float pitch = (Mathf.Asin(to.normalized.y) - Mathf.Asin(d.normalized.y)) * Mathf.Rad2Deg;
			Input.SetAxis("Mouse X", yaw / accelLookScript.sensitivity);
			Input.SetAxis("Mouse Y", pitch / accelLookScript.sensitivity);
			return false;
		}, 2);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		return onTarget;
	}

	[Fact]
	public void JumpOverATowerEntersItsViewFire1FiresByHandAndJumpOrLookingUpAndClickingLeaves()
	{
		SceneObjects s = TowerTests.PlayHard(1000, scene =>
		{
			mazeInfoScript hard = scene.mazes[MazeGenerator.hardMazeIndex];
			hard.waveList = new waveScript[0];
			SceneBuilder.Wave(hard, SceneBuilder.Enemy("mechBastoidBehavior", 1, 0.5f, "walker"));
		});
		Transform holder = Camera.main.transform.parent, marker = s.sc.originalCamMarker;
		TowerTests.Ring(Cell, s.sc.buyButtons[Electric]);
		elecTowerScript tower = (elecTowerScript)TowerTests.TowerAt(Cell);
		accelLookScript look = tower.fpsTransform.GetComponent<accelLookScript>();
		SceneBuilder.Click(s.menu.startButton);
		Until(() => enemyListScript.lastEnemy && (enemyListScript.lastEnemy.transform.position - tower.transform.position).magnitude < 2.5f);
		Pathwalk enemy = enemyListScript.lastEnemy;

		PressOver(Cell, KeyCode.Space);
		Assert.True(sceneControllerScript.fpsView && sceneControllerScript.fpsTransitionComplete);
		Assert.Equal(tower.fpsTransform, holder.parent);
		Assert.True((Camera.main.transform.position - tower.fpsTransform.position).magnitude < 1e-3f, "the camera is in the tower");
		Assert.Equal(look.yAxisTransform, look.transform.parent);	// the mouse turns the tower's axes

		int hp = TowerTests.Hp(enemy);
		Assert.True(AimAt(enemy), "aimed");
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Run(0.1f);
		int damage = Damage.damageMatrix[sceneControllerScript.numTowers * enemy.damageNumber + Damage.electricA];
		Assert.Equal(hp - Mathf.Max(1, Mathf.RoundToInt(tower.relManualDamage * tower.relManualInterval * damage)), TowerTests.Hp(enemy));

		// The lock builds up on the enemy; the view is left with a turn key held
		AimAt(enemy);
		Host.Run(0.3f);
		AimAt(enemy);
		Input.SetKey(KeyCode.RightArrow, true);
		Host.Frame();
		Press(KeyCode.Space);
		Input.SetKey(KeyCode.RightArrow, false);
		Host.Run(sceneControllerScript.transitionTime + 0.1f);
		Assert.False(sceneControllerScript.fpsView);
		Assert.Equal(marker, holder.parent);
		Assert.Equal(marker.position, Camera.main.transform.position);
		Assert.Equal(look.parentTransform, look.transform.parent);

		// Fire3 enters too; looking up past the exit angle and clicking leaves
		PressOver(Cell, KeyCode.Mouse2);
		Assert.True(sceneControllerScript.fpsView && sceneControllerScript.fpsTransitionComplete);

		// Back in the view, the crosshair follows the same enemy again, also as the view turns off it
		Assert.True(AimAt(enemy), "aimed again");
		Input.SetAxis("Mouse X", 5);
		Host.Frame();
		Input.SetAxis("Mouse X", 0);
		Host.Frame();
		Vector3 onView = Camera.main.WorldToViewportPoint(enemy.transform.position);
		Assert.True((angleIndicatorScript.ai.crosshairTransform.position - onView).magnitude < 0.02f, "the crosshair is on the enemy");
		Assert.True(Mathf.Abs(onView.x - 0.5f) > 0.05f, "the view turned off the enemy");
		// and a turn key pressed anew turns the view for as long as it is held
		float turn = look.rotationX;
		Input.SetKey(KeyCode.RightArrow, true);
		Host.Run(0.3f);
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.True(look.rotationX > turn + 3, "the key turned the view");

		Input.SetAxis("Mouse Y", 20);
		Host.Frame();
		Input.SetAxis("Mouse Y", 0);
		Host.Frame();
		Assert.True(accelLookScript.exit);
		hp = TowerTests.Hp(enemy);
		Press(KeyCode.Mouse0);
		Host.Run(sceneControllerScript.transitionTime + 0.1f);
		Assert.False(sceneControllerScript.fpsView);
		Assert.Equal(marker, holder.parent);
		Assert.Equal(hp, TowerTests.Hp(enemy));	// the click that leaves fires nothing
	}
}
