using System;
using UnityEngine;
using Xunit;

// The camera: the view turns around the board by a drag off the board or the arrow keys, and the
// View button, a double click or cameraResetScript turn it back.
public class ViewTests : GameTest
{
	/// <summary>A rig authored at the angles the controller starts its pivots at (rotationX 180, rotationY at
	/// minimumY), so that the view the game starts with is the one a reset returns to.</summary>
	static void AuthoredAtTheStartAngles(SceneObjects s)
	{
		s.sc.cameraPivotX.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		s.sc.cameraPivotY.localRotation = Quaternion.AngleAxis(s.sc.minimumY, -Vector3.right);
	}

	static SceneObjects Playing(Action<SceneObjects> customize = null)
	{
		SceneObjects s = SceneBuilder.ToMazeMenu(customize);
		SceneBuilder.Play(MazeGenerator.easyMazeIndex, menuControllerScript.originalModeIndex);
		Host.Run(0.5f);
		return s;
	}

	/// <summary>A screen point inside the view, clear of the HUD, where the mouse ray misses the board.</summary>
	static Vector3 OffBoard(SceneObjects s)
	{
		Vector3 p = new Vector3(Screen.width * 0.04f, Screen.height * 0.5f, 0);
		Assert.False(Physics.Raycast(s.camera.ScreenPointToRay(p), Mathf.Infinity, s.sc.castMask.value), "off the board");
		return p;
	}

	/// <summary>The camera's heading around the board's centre (degrees, about the up axis).</summary>
	static float Heading(SceneObjects s)
	{
		Vector3 d = s.camera.transform.position - s.sc.cameraPivotX.position;
		return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
	}

	/// <summary>The camera's height angle over the board's centre (degrees).</summary>
	static float Elevation(SceneObjects s)
	{
		Vector3 d = s.camera.transform.position - s.sc.cameraPivotX.position;
		return Mathf.Asin(d.y / d.magnitude) * Mathf.Rad2Deg;
	}

	static float Distance(SceneObjects s) { return (s.camera.transform.position - s.sc.cameraPivotX.position).magnitude; }

	/// <summary>Presses off the board, moves the mouse by the given axes each frame for the seconds, releases.</summary>
	static void Drag(SceneObjects s, float mouseX, float mouseY, float seconds)
	{
		Input.SetMousePosition(OffBoard(s));
		Host.Frame();
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetAxis("Mouse X", mouseX);
		Input.SetAxis("Mouse Y", mouseY);
		Host.Run(seconds);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		Input.SetMouseButton(0, false);
		Host.Run(0.2f);
	}

	static void Hold(KeyCode key, float seconds)
	{
		Input.SetKey(key, true);
		Host.Run(seconds);
		Input.SetKey(key, false);
		Host.Run(0.5f);	// the turn glides to a stop
	}

	/// <summary>The transform is at the position and rotation.</summary>
	static void AssertSamePose(Transform t, Vector3 position, Quaternion rotation, string what)
	{
		Assert.True((t.position - position).magnitude < 0.01f, what + ": at " + t.position + ", not " + position);
		Assert.True(Quaternion.Angle(t.rotation, rotation) < 0.1f, what + ": turned " + Quaternion.Angle(t.rotation, rotation) + " degrees off");
	}

	[Fact]
	public void DragOffTheBoardAndArrowKeysTurnTheViewAroundTheBoardAndTheViewButtonTurnsItBack()
	{
		SceneObjects s = Playing(AuthoredAtTheStartAngles);
		Transform cam = s.camera.transform;
		Vector3 startPos = cam.position;
		Quaternion startRot = cam.rotation;
		float heading = Heading(s), elevation = Elevation(s), distance = Distance(s);
		Assert.False(s.menu.viewButton.buttonActive);

		// Mouse X 0.5 a frame, at the default sensitivity 4: 2 degrees a frame, 30 frames
		Drag(s, 0.5f, 0, 0.5f);
		Assert.Equal(60, Mathf.DeltaAngle(heading, Heading(s)), 1);
		Assert.Equal(elevation, Elevation(s), 1);
		Assert.Equal(distance, Distance(s), 3);
		Assert.True(s.menu.viewButton.buttonActive, "the View button is offered");

		// The right arrow turns it back the other way (accelerating, then gliding to a stop)
		float dragged = Heading(s);
		Hold(KeyCode.RightArrow, 0.3f);
		Assert.InRange(Mathf.DeltaAngle(dragged, Heading(s)), -45, -25);
		Assert.Equal(distance, Distance(s), 3);

		SceneBuilder.Click(s.menu.viewButton);
		Host.Run(1.5f);
		AssertSamePose(cam, startPos, startRot, "reset");
		Assert.False(s.menu.viewButton.buttonActive);
	}

	[Fact]
	public void TheViewTurnsFreelyAroundTheBoardButItsHeightStaysWithinMinimumYAndMaximumY()
	{
		SceneObjects s = Playing(AuthoredAtTheStartAngles);
		Vector3 marker = s.sc.originalCamMarker.localPosition;
		Func<float, float> elevationAt = angle =>
		{
			Vector3 p = Quaternion.AngleAxis(angle, -Vector3.right) * marker;
			return Mathf.Asin(p.y / p.magnitude) * Mathf.Rad2Deg;
		};

		// The down arrow lowers the view to maximumY and no further; the up arrow raises it to minimumY.
		Hold(KeyCode.DownArrow, 1.5f);
		Assert.Equal(elevationAt(s.sc.maximumY), Elevation(s), 1);
		Hold(KeyCode.UpArrow, 1.5f);
		Assert.Equal(elevationAt(s.sc.minimumY), Elevation(s), 1);
		// So does a drag (the mouse moving up lowers the view), however far the mouse goes
		Drag(s, 0, 1, 0.5f);
		Assert.Equal(elevationAt(s.sc.maximumY), Elevation(s), 1);

		// Round the board there is no limit: four seconds of the left arrow (120 degrees a second) turn it more than once round.
		float turned = 0, last = Heading(s);
		Input.SetKey(KeyCode.LeftArrow, true);
		for (int i = 0; i < 240; i++)
		{
			Host.Frame();
			turned += Mathf.DeltaAngle(last, Heading(s));
			last = Heading(s);
		}
		Input.SetKey(KeyCode.LeftArrow, false);
		Assert.InRange(turned, 420, 480);
	}

	[Fact]
	public void ADoubleClickOffTheBoardOrTheGamesEndTurnTheViewBackButTwoSlowClicksDoNot()
	{
		SceneObjects s = Playing(AuthoredAtTheStartAngles);
		Transform cam = s.camera.transform;
		Vector3 startPos = cam.position;
		Quaternion startRot = cam.rotation;
		Drag(s, 0.5f, 0.5f, 0.5f);
		Vector3 turnedPos = cam.position;
		Assert.True((turnedPos - startPos).magnitude > 1);

		// Two clicks 0.15 s apart (doubleClickTime is 0.1 s) leave the view as it is
		SceneBuilder.Click(OffBoard(s));
		Host.Run(0.1f);
		SceneBuilder.Click(OffBoard(s));
		Host.Run(1.5f);
		Assert.True((cam.position - turnedPos).magnitude < 0.01f, "not reset by slow clicks");
		Assert.True(s.menu.viewButton.buttonActive);

		// A press, a release and a press within it turn it back
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Frame();
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Run(1.5f);
		AssertSamePose(cam, startPos, startRot, "double click");
		Assert.False(s.menu.viewButton.buttonActive);

		// Leaving the game turns it back for the menu
		Drag(s, 0.5f, 0, 0.5f);
		SceneBuilder.Click(s.menu.menuButton);
		SceneBuilder.Click(s.Button("EndGame"));
		SceneBuilder.ToMenu();
		AssertSamePose(cam, startPos, startRot, "back at the menu");
	}

	[Fact]
	public void AResetLandsOnTheAuthoredViewEvenWhenThePivotsStartedElsewhereAndLaterTurnsGoOnFromThere()
	{
		// The builder's rig: both pivots authored level, so the controller's first SetRotation (180, minimumY)
		// turns the view away from the authored one.
		Vector3 authoredPos = Vector3.zero;
		Quaternion authoredRot = Quaternion.identity;
		SceneObjects s = Playing(scene => { authoredPos = scene.camera.transform.position; authoredRot = scene.camera.transform.rotation; });
		Transform cam = s.camera.transform;
		Assert.True((cam.position - authoredPos).magnitude > 1, "the game starts away from the authored view");

		Drag(s, 0.5f, 0, 0.5f);
		SceneBuilder.Click(s.menu.viewButton);
		Host.Run(1.5f);
		AssertSamePose(cam, authoredPos, authoredRot, "reset to the authored view");

		// A small drag afterwards moves the view by that little, with no jump to the controller's angles
		Vector3 reset = cam.position;
		float heading = Heading(s);
		Drag(s, 0.25f, 0, 0.1f);
		Assert.Equal(6, Mathf.DeltaAngle(heading, Heading(s)), 1);
		Assert.True((cam.position - reset).magnitude < 2, "no jump");
	}

	[Fact]
	public void CameraResetScriptTurnsThePivotBackOnRealTimeEvenWhilePaused()
	{
		GameObject camGo = new GameObject("main camera");
		camGo.tag = "MainCamera";
		Camera cam = camGo.AddComponent<Camera>();
		camGo.transform.position = new Vector3(0, 0, -10);
		GameObject holder = new GameObject("holder");
		GameObject pivot = new GameObject("pivot");
		pivot.transform.parent = holder.transform;
		pivot.transform.localRotation = Quaternion.AngleAxis(20, Vector3.right);
		Quaternion authored = pivot.transform.localRotation;
		GameObject button = new GameObject("reset button");
		button.AddComponent<BoxCollider>();
		cameraResetScript reset = button.AddComponent<cameraResetScript>();
		reset.cameraPivot = pivot.transform;
		Host.Frame();

		pivot.transform.localRotation = authored * Quaternion.AngleAxis(90, Vector3.up);
		Time.timeScale = 0;
		Input.SetMousePosition(cam.WorldToScreenPoint(button.transform.position));
		Host.Frame();
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Assert.True(cameraResetScript.running);
		// 90 degrees at inverseSpeed 0.01 take 0.9 s of real time, the game's time standing still
		Host.Run(0.1f);
		Assert.InRange(Quaternion.Angle(authored, pivot.transform.localRotation), 10, 85);
		Host.Run(0.5f);
		Assert.True(cameraResetScript.running);
		Host.Run(0.35f);
		Assert.True(Quaternion.Angle(authored, pivot.transform.localRotation) < 0.01f, "back at the authored rotation");
		Assert.False(cameraResetScript.running);
	}
}
