/*
 * Draws the first-person HUD textures: a pitch indicator, an attack charge bar, an exit charge
 * marker and a lock-on crosshair. LateUpdate reads accelLookScript.exit and relAngle to pick the
 * visible charge texture and place the indicator. Charge filling, flashing, lock fading and target
 * tracking run as coroutines. Each is tied to an integer counter that a newer start increments,
 * which makes the older one stop. The color setters combine a caller's color with the current
 * charge level, flash factor and lock opacity.
 */
using System;
using UnityEngine;
 
[Serializable]
public class angleIndicatorScript : MonoBehaviour
{
	public float maxY = 0.4f;
	public float minY = 0.2f;
	public float maxOpacity = 0.42f;
	public float chargeOutTime = 0.2f;
	public float lockFadeInRate = 2.0f;
	public float lockFadeOutRate = 1.0f;
	public float flashingOmega = 10.0f;
	public Transform indTransform;
	public GUITexture indTex;
	public Transform crosshairTransform;
	public GUITexture crosshairTexture;
	public GUITexture exitChargeTexture;
	public GUITexture chargeTexture;
	public GUITexture frameTex;
	public float maxChargePos = 0.55f;
	public float maxChargeYScale = 0.12f;
	public static angleIndicatorScript ai;
	public static float xCritical = 0.63625f;
	public static float chargeLevel = 0.0f;
	/// <summary>
	/// Each coroutine keeps the counter value from its start and stops once a newer start changes
	/// it.
	/// </summary>
	int updateChargeIndex;
	int oscillateAttackChargeIndex;
	int oscillateExitChargeIndex;
	float linearVelocity;
	Pathwalk targetWalk;
	bool lockedOn;
	int trackTargetIndex;
	int fadeLockIndex;
	float attackChargeOsc;
	float exitChargeOsc;
	float lockOpacity;
	float flashingAmplitude;
	Transform chargeTransform;
	/// <summary>
	/// Copy of RenteRa.interpolationStart taken after each UpdateCharge step; SetAttackChargeColor
	/// reads both this copy and the live value.
	/// </summary>
	bool currentInterpolationStart;

	public void Awake()
	{
		ai = this;
		// With maxOpacity 0.42 the amplitude is 0.08/0.42 ≈ 0.19, so the flash factor peaks near
		// 1.19 and alpha near col.a × 0.5.
		flashingAmplitude = (0.5f - maxOpacity)/maxOpacity;
		// 2Aω/π is the mean speed of A·sin(ωt); with the defaults about 1.21 per second, used to
		// ease the attack flash back to 1.
		linearVelocity = 2.0f*flashingAmplitude*flashingOmega/Mathf.PI;
		updateChargeIndex = 0;
		oscillateAttackChargeIndex = 0;
		oscillateExitChargeIndex = 0;
		trackTargetIndex = 0;
		fadeLockIndex = 0;
		chargeTransform = chargeTexture.transform;
		SetTextureOpacity(0.0f);
		gameObject.SetActiveRecursively(false);
	}
	
	public void OnEnable()
	{
		lockOpacity = 0.0f;
		lockedOn = false;
		// Deactivation stopped the tracker, so the same target locked again starts a new one.
		targetWalk = null;
		EnableLockOn(false);
	}
	
	public void LateUpdate()
	{
		if (sceneControllerScript.fpsView)
		{
			exitChargeTexture.enabled = accelLookScript.exit;
			chargeTexture.enabled = !accelLookScript.exit;
			// relAngle 0.5, for example, places the indicator at y 0.3.
			float y = Mathf.Lerp(minY, maxY, accelLookScript.relAngle);
			Vector3 p = indTransform.position;
			p.y = y;
			indTransform.position = p;
		}
	}
	
	public System.Collections.IEnumerator UpdateCharge(float chargeTime)
	{
		int currentUpdateChargeIndex;
		float[] parameters;
		float b;
		
		// Bumping both counters stops any attack flash and any earlier UpdateCharge.
		oscillateAttackChargeIndex++;
		updateChargeIndex++;
		currentUpdateChargeIndex = updateChargeIndex;
		if (chargeTime < float.Epsilon) chargeTime = 1.0f;
		// The middle argument is chargeOutTime but at most half of chargeTime, e.g. chargeTime 0.3
		// gives 0.15. Progress here uses Time.deltaTime, not gameControllerScript.realTimeDelta.
		parameters = RenteRa.PiecewiseParameters(0.0f, 1.0f, Mathf.Min(chargeOutTime, 0.5f*chargeTime), 0.0f, chargeTime, 1.0f);
		b = 0.0f;
		while (b < chargeTime && currentUpdateChargeIndex == updateChargeIndex)
		{
			b += Time.deltaTime;
			chargeLevel = Mathf.Clamp01(RenteRa.InterpolatePiecewise(parameters, b));
			currentInterpolationStart = RenteRa.interpolationStart;
			yield return null;
		}
		// Only a charge that ran its full time starts flashing.
		if (currentUpdateChargeIndex == updateChargeIndex)
		{
			StartCoroutine(OscillateAttackCharge(oscillateAttackChargeIndex));
		}
		yield break;
	}
	
	public void StartOscillateCharge()
	{
		// Each call restarts both flashes from zero phase through their counters.
		StartCoroutine(OscillateExitCharge());
		oscillateAttackChargeIndex++;
		StartCoroutine(OscillateAttackCharge(oscillateAttackChargeIndex));
	}
	
	public System.Collections.IEnumerator OscillateExitCharge()
	{
		int currentOscillateExitChargeIndex;
		float s;
		
		oscillateExitChargeIndex++;
		currentOscillateExitChargeIndex = oscillateExitChargeIndex;
		s = 0.0f;
		while (sceneControllerScript.fpsView && currentOscillateExitChargeIndex == oscillateExitChargeIndex)
		{
			s += gameControllerScript.realTimeDelta;
			exitChargeOsc = 1.0f + flashingAmplitude*Mathf.Sin(flashingOmega*s);
			yield return null;
		}
		yield break;
	}
	
	public System.Collections.IEnumerator OscillateAttackCharge(int callIndex)
	{
		float t1;
		
		t1 = 0.0f;
		while (sceneControllerScript.fpsView && callIndex == oscillateAttackChargeIndex)
		{
			t1 += gameControllerScript.realTimeDelta;
			attackChargeOsc = 1.0f + flashingAmplitude*Mathf.Sin(flashingOmega*t1);
			yield return null;
		}
		// After the loop ends, the factor ramps back to 1 from whichever side it was on; the final
		// assignment removes the last step's overshoot.
		if (attackChargeOsc < 1.0f)
		{
			while (attackChargeOsc < 1.0f)
			{
				attackChargeOsc += linearVelocity*gameControllerScript.realTimeDelta;
				yield return null;
			}
		}
		else
		{
			while (attackChargeOsc > 1.0f)
			{
				attackChargeOsc -= linearVelocity*gameControllerScript.realTimeDelta;
				yield return null;
			}
		}
		attackChargeOsc = 1.0f;
		yield break;
	}
	
	public void SetTextureOpacity(float t)
	{
		float b = t*maxOpacity;
		Color col = frameTex.color;
		col.a = b;
		frameTex.color = col;
		b = t*maxOpacity;
		col = indTex.color;
		col.a = b;
		indTex.color = col;
		// Enabled only when fpsView and fpsTransitionComplete are equal.
		indTex.enabled = sceneControllerScript.fpsView && sceneControllerScript.fpsTransitionComplete || !sceneControllerScript.fpsView && !sceneControllerScript.fpsTransitionComplete;
	}
	
	public void SetTextureColor(Color col)
	{
		frameTex.color = col;
		indTex.color = col;
	}

	public void SetAttackChargeColor(Color col)
	{
		float b = col.a*attackChargeOsc*maxOpacity;
		if (RenteRa.interpolationStart) col.a = chargeLevel*b;
		else col.a = b;
		chargeTexture.color = col;
		if (chargeTransform)
		{
			float y;
			Vector3 p;
			float py;
			Vector3 pp;
			// While the copied flag is set, the bar is shown at full height; otherwise its height
			// eases with chargeLevel.
			if (currentInterpolationStart)
			{
				y = maxChargeYScale;
				p = chargeTransform.localScale;
				p.y = y;
				chargeTransform.localScale = p;
				py = maxChargePos;
				pp = chargeTransform.localPosition;
				pp.y = py;
				chargeTransform.localPosition = pp;
			}
			else
			{
				y = maxChargeYScale*RenteRa.EasyEase(chargeLevel);
				p = chargeTransform.localScale;
				p.y = y;
				chargeTransform.localScale = p;
				// Shifting by half the height change keeps py − y/2 at maxChargePos −
				// maxChargeYScale/2, e.g. y 0.06 gives py 0.52.
				py = maxChargePos + 0.5f*(y-maxChargeYScale);
				pp = chargeTransform.localPosition;
				pp.y = py;
				chargeTransform.localPosition = pp;
			}
		}
	}

	public void SetExitChargeColor(Color col)
	{
		float b = col.a*exitChargeOsc*maxOpacity;
		col.a = b;
		exitChargeTexture.color = col;
	}

	public void SetLockColor(Color col)
	{
		// Color.gray halves red, green and blue; alpha is then replaced by twice the caller's
		// alpha scaled by eased lockOpacity and maxOpacity.
		Color lockCol = col*Color.gray;
		lockCol.a = 2.0f*col.a*RenteRa.EaseIn(lockOpacity)*maxOpacity;
		crosshairTexture.color = lockCol;
	}
	
	public void EnableLockOn(object state)
	{
		// Casting throws InvalidCastException unless state is a boxed bool.
		crosshairTexture.enabled = (bool)state;
	}
	
	public void LockOnTarget(Pathwalk newTarget)
	{
		// Relocking the current target only fades the crosshair back in.
		if (newTarget != targetWalk)
		{
			targetWalk = newTarget;
			StartCoroutine(TrackTarget());
		}
		StartCoroutine(FadeLock(true));
	}
	
	public void LockLost()
	{
		if (lockedOn) StartCoroutine(FadeLock(false));
	}
	
	public System.Collections.IEnumerator FadeLock(object state)
	{
		int currentFadeLockIndex;
		
		// A new fade cancels the previous one, and lockOpacity carries on from its current value.
		fadeLockIndex++;
		currentFadeLockIndex = fadeLockIndex;
		lockedOn = (bool)state;
		if (lockedOn)
		{
			EnableLockOn(true);
			while (lockOpacity < 1.0f && currentFadeLockIndex == fadeLockIndex)
			{
				lockOpacity += lockFadeInRate*gameControllerScript.realTimeDelta;
				yield return null;
			}
		}
		else
		{
			while (lockOpacity > 0.0f && currentFadeLockIndex == fadeLockIndex)
			{
				lockOpacity -= lockFadeOutRate*gameControllerScript.realTimeDelta;
				yield return null;
			}
			// Only a fade-out that finishes uncancelled drops the target, which also ends
			// TrackTarget.
			if (currentFadeLockIndex == fadeLockIndex)
			{
				targetWalk = null;
				EnableLockOn(false);
			}
		}
		yield break;
	}
	
	public System.Collections.IEnumerator TrackTarget()
	{
		int currentTrackTargetIndex;
		
		trackTargetIndex++;
		currentTrackTargetIndex = trackTargetIndex;
		while (targetWalk && currentTrackTargetIndex == trackTargetIndex)
		{
			// A dead target is dropped, and that ends the loop.
			if (targetWalk.objectAlive) crosshairTransform.position = sceneControllerScript.mainCamera.WorldToViewportPoint(targetWalk.thisTransform.position);
			else targetWalk = null;
			yield return null;
		}
		yield break;
	}
}
