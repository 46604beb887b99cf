/*
 * Turns a first-person view with the mouse and the Horizontal/Vertical keys by rotating a yaw
 * transform and a pitch transform that the camera sits under. MouseLook switches the mode and
 * starts MouseControl, a per-frame coroutine that adds smoothed keyboard axes to mouse deltas to
 * build rotationX and rotationY. Each key press starts an Accelerate coroutine that ramps xAxis or
 * yAxis up and lets it decay on release. Counters shared with MouseControl tell older coroutines
 * to stop. SetRotation clamps and applies the angles and publishes the static relAngle and exit
 * that angleIndicatorScript reads.
 */
using System;
using UnityEngine;

[Serializable]
public class accelLookScript : MonoBehaviour
{
	public float relXSensitivity = 1.0f;
	public float relYSensitivity = 1.0f;
	public static float yExitThreshold = 45.0f; // This is the vertical angle in degrees where you leave the fps view
	public static float keyboardSensitivity = 30.0f; // The rotation axis values for keyboard input are computed as unit circle arcs.  Sensitivity is pretty high because of this
	/// <summary>
	/// Rates per second on the smoothed keyboard axis: at 20 a held key takes it from 0 to its
	/// clamp of 1 in 0.05 s, and at 10 a value of 1 decays to 0 in 0.1 s.
	/// </summary>
	public static float axisGravity = 10.0f;
	public static float axisSensitivity = 20.0f;
	public static float defaultSensitivity = 4.0f;
	public float minimumX = -360.0f; // Walkabout horizontal axis is always in one full rotation, no need to clamp
	public float maximumX = 360.0f; // These are in deg
	public float minimumY = -60.0f; // The angle looking down
	public float maximumY = 80.0f; // The angle looking up
	public Transform parentTransform;
	public Transform xAxisTransform;
	public Transform yAxisTransform;
	[HideInInspector]
	public float rotationX = 0.0f; // Single integrated axis
	[HideInInspector]
	public float rotationY = 0.0f;
	public static bool exit = false;
	public static float relAngle = 0.0f;
	public static float sensitivity;
	float xAxis = 0.0f;
	float yAxis = 0.0f;
	bool running;
	/// <summary>
	/// A coroutine keeps running only while the index it was given (plus one during decay) still
	/// equals its counter.
	/// </summary>
	int accelHorizIndex;
	int accelVertIndex;
	bool keyboardXRotation;
	bool keyboardYRotation;
	float[] parameters; // From Unity lerp to relAngle
	Transform thisTransform;
	
	public void Awake()
	{
		thisTransform = transform;
		// Built once from minimumY, yExitThreshold and maximumY with 0,
		// angleIndicatorScript.xCritical and 1; SetRotation passes rotationY through it to get
		// relAngle.
		parameters = RenteRa.PiecewiseParameters(minimumY, 0.0f, yExitThreshold, angleIndicatorScript.xCritical, maximumY, 1.0f);
	}
	
	public void Start()
	{
		exit = false;
		running = false;
		accelHorizIndex = 0;
		accelVertIndex = 0;
		rotationX = 0.0f;
		rotationY = 0.0f;
		SetRotation();
	}

	public void MouseLook(bool state)
	{
		if (running != state)
		{
			running = state;
			if (state)
			{
				// The look starts from the camera's current local angles. Unity reports pitch in 0
				// to 360 with positive x tilting down, so x 30 becomes rotationY -30 and x 350
				// becomes 10; zeroing the camera's own rotation then leaves all turning to the
				// axis transforms.
				thisTransform.parent = yAxisTransform;
				thisTransform.localPosition = Vector3.zero;
				rotationX = thisTransform.localEulerAngles.y;
				if (thisTransform.localEulerAngles.x < 180.0f) rotationY = thisTransform.localEulerAngles.x*-1;
				else rotationY = 360.0f - thisTransform.localEulerAngles.x;
				thisTransform.localRotation = Quaternion.identity;
				SetRotation();
				StartCoroutine(MouseControl());
			}
			else
			{
				thisTransform.parent = parentTransform;
				rotationX = 0.0f;
				rotationY = 0.0f;
				SetRotation();
			}
		}
	}
	
	public System.Collections.IEnumerator MouseControl()
	{
		float axisX, axisY;
		
		xAxis = 0.0f;
		yAxis = 0.0f;
		keyboardXRotation = false;
		keyboardYRotation = false;
		// Keys already held when the look starts get a coroutine at once, since GetButtonDown will
		// not fire for them.
		bool horizontal = Input.GetButton("Horizontal");
		bool vertical = Input.GetButton("Vertical");
		if (horizontal) StartCoroutine(AccelerateHorizontalAxis(accelHorizIndex));
		if (vertical) StartCoroutine(AccelerateVerticalAxis(accelVertIndex));
		exit = false;
		while (running)
		{
			if (horizontal)
			{
				// A release bumps the counter, which ends the held loop and sends that coroutine
				// into decay on the next index; a later press bumps it again, stopping the decay
				// before the new coroutine starts.
				if (!Input.GetButton("Horizontal"))
				{
					horizontal = false;
					accelHorizIndex++;
				}
			}
			else
			{
				if (Input.GetButtonDown("Horizontal"))
				{
					horizontal = true;
					accelHorizIndex++;
					StartCoroutine(AccelerateHorizontalAxis(accelHorizIndex));
				}
			}
			if (vertical)
			{
				if (!Input.GetButton("Vertical"))
				{
					vertical = false;
					accelVertIndex++;
				}
			}
			else
			{
				if (Input.GetButtonDown("Vertical"))
				{
					vertical = true;
					accelVertIndex++;
					StartCoroutine(AccelerateVerticalAxis(accelVertIndex));
				}
			}
			if (keyboardXRotation || keyboardYRotation)
			{
				// Keyboard axes are scaled by frame time, while mouse deltas are added unscaled
				// after the yield.
				axisX = xAxis*keyboardSensitivity*gameControllerScript.realTimeDelta;
				axisY = yAxis*keyboardSensitivity*gameControllerScript.realTimeDelta;
			}
			else
			{
				axisX = 0.0f;
				axisY = 0.0f;
			}
			yield return null;
			axisX += Input.GetAxis("Mouse X");
			axisY += Input.GetAxis("Mouse Y");
			rotationX += axisX*relXSensitivity*sensitivity;
			rotationY += axisY*relYSensitivity*sensitivity;
			SetRotation();
			if (rotationY > yExitThreshold) exit = true;
			else exit = false;
		}
		// Skipping past the indices a release would set ends the accelerate loop of a key still
		// held, and any decay, without zeroing; the next look starts its own.
		accelHorizIndex += 2;
		accelVertIndex += 2;
		exit = false;
	}
	
	public System.Collections.IEnumerator AccelerateHorizontalAxis(int callIndex)
	{
		float axis, decelTime;
		
		keyboardXRotation = true;
		while (callIndex == accelHorizIndex)
		{
			axis = Input.GetAxisRaw("Horizontal");
			if (Mathf.Approximately(axis, 0.0f))
			{
				axis = axisGravity * gameControllerScript.realTimeDelta;
				// Stepping only when the axis is larger than one step keeps it from crossing zero.
				if (Mathf.Abs(xAxis) > Mathf.Abs(axis)) xAxis -= Mathf.Sign(xAxis) * axis;
			}
			else
			{
				xAxis += axis * axisSensitivity * gameControllerScript.realTimeDelta;
				xAxis = Mathf.Clamp(xAxis, -1.0f, 1.0f);
			}
			yield return null;
		}
		callIndex++;
		// Decay lasts as long as gravity needs to reach zero, e.g. xAxis 0.6 gives 0.06 s. A new
		// press stops it early without zeroing, so the next coroutine continues from the current
		// value.
		decelTime = Mathf.Abs(xAxis)/axisGravity;
		while (decelTime > 0.0f  && callIndex == accelHorizIndex)
		{
			decelTime -= gameControllerScript.realTimeDelta;
			axis = axisGravity * gameControllerScript.realTimeDelta;
			if (Mathf.Abs(xAxis) > Mathf.Abs(axis)) xAxis -= Mathf.Sign(xAxis) * axis;
			yield return null;
		}
		if (callIndex == accelHorizIndex)
		{
			xAxis = 0.0f;
			keyboardXRotation = false;
		}
		yield break;
	}
	
	/// <summary>
	/// Same scheme as AccelerateHorizontalAxis, on yAxis, accelVertIndex and keyboardYRotation.
	/// </summary>
	public System.Collections.IEnumerator AccelerateVerticalAxis(int callIndex)
	{
		float axis, decelTime;
		
		keyboardYRotation = true;
		while (callIndex == accelVertIndex)
		{
			axis = Input.GetAxisRaw("Vertical");
			if (Mathf.Approximately(axis, 0.0f))
			{
				axis = axisGravity * gameControllerScript.realTimeDelta;
				if (Mathf.Abs(yAxis) > Mathf.Abs(axis)) yAxis -= Mathf.Sign(yAxis) * axis;
			}
			else
			{
				yAxis += axis * axisSensitivity * gameControllerScript.realTimeDelta;
				yAxis = Mathf.Clamp(yAxis, -1.0f, 1.0f);
			}
			yield return null;
		}
		callIndex++;
		decelTime = Mathf.Abs(yAxis)/axisGravity;
		while (decelTime > 0.0f  && callIndex == accelVertIndex)
		{
			decelTime -= gameControllerScript.realTimeDelta;
			axis = axisGravity * gameControllerScript.realTimeDelta;
			if (Mathf.Abs(yAxis) > Mathf.Abs(axis)) yAxis -= Mathf.Sign(yAxis) * axis;
			yield return null;
		}
		if (callIndex == accelVertIndex)
		{
			yAxis = 0.0f;
			keyboardYRotation = false;
		}
		yield break;
	}
	
	public void SetRotation()
	{
		rotationX = ClampAngle(rotationX, minimumX, maximumX);
		xAxisTransform.localRotation = Quaternion.AngleAxis(rotationX, Vector3.up);
		rotationY = ClampAngle(rotationY, minimumY, maximumY);
		yAxisTransform.localRotation = Quaternion.AngleAxis(rotationY, -Vector3.right);
		// relAngle is left unchanged when the look is not running.
		if (running) relAngle = Mathf.Clamp01(RenteRa.InterpolatePiecewise(parameters, rotationY));
	}

	public float ClampAngle(float ang, float aMin, float aMax) // Clamping of angles in three steps, since Unity clamps at +/- 180 degrees
	{
	    // Only one wrap is applied, so -370 becomes -10 before the clamp.
	    if (ang < -360.0f) ang += 360.0f;
	    if (ang > 360.0f) ang -= 360.0f;
	    return Mathf.Clamp(ang, aMin, aMax);
	}
}
