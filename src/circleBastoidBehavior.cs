/*
 * Drives the light and break-up of a walker built from separate parts listed in circleParts.
 * Damage raises the light's range and intensity and makes it pulse faster and wider; on
 * destruction each part shrinks in turn, the light range fades and the graphics drift to a stop.
 * Initialize must run first, since it fetches the Pathwalk and derives the timings.
 * DestroyedEffects keeps running true until every part coroutine has cleared its flag, and CleanUp
 * does nothing meanwhile.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class circleBastoidBehavior : MonoBehaviour
{
	public float maxLightRange;

	public float maxLightIntensity;

	public float maxOscillationFreq = 10f;

	public float relLightOscillation = 0.2f;

	public float fadeRelTime = 0.5f;

	public float fadeRelInterval = 0.5f;

	public float deceleration = 1f;

	[HideInInspector]
	public bool running;

	private Pathwalk p;

	private circleParts cp;

	private float initLightIntensity;

	private float initLightRange;

	private bool[] threadRunning;

	private float timeInterval;

	private float fadeDelta;

	private float absLightIntensity;

	private float absLightRange;

	private float alpha;

	private float renBaseShine;

	private float lightFadeInFactor;

	public virtual void Initialize()
	{
		p = (Pathwalk)GetComponent(typeof(Pathwalk));
		cp = (circleParts)p.instGraphicsObj.GetComponent(typeof(circleParts));
		initLightRange = p.childLight.range;
		initLightIntensity = p.childLight.intensity;
		absLightRange = initLightRange;
		absLightIntensity = initLightIntensity;
		// Start spacing between parts: fadeRelInterval 0.5, fadeTime 2 and 4 parts give 0.25 s;
		// fadeDelta is then 1 s of shrinking per part.
		timeInterval = fadeRelInterval * p.fadeTime / cp.partsList.Length;
		fadeDelta = fadeRelTime * p.fadeTime;
		DamageEffects(1f);
		running = false;
	}

	public virtual IEnumerator ActivateDamageEffects(bool state)
	{
		StartCoroutine(FadeInLightOnSpawn());
		float maxOmega = 2f * Mathf.PI * maxOscillationFreq;
		while (p.objectAlive)
		{
			// Both amplitude and frequency scale with alpha, so at full health the pulse is a
			// steady 1; alpha 0.5 gives a swing of 0.9 to 1.1 at 5 Hz times freezeRelSpeed.
			float pulse = 1f + alpha * relLightOscillation * Mathf.Sin(maxOmega * alpha * p.freezeRelSpeed * Time.time);
			p.childLight.range = absLightRange * pulse;
			p.childLight.intensity = absLightIntensity * lightFadeInFactor * pulse;
			yield return null;
		}
	}

	public virtual IEnumerator FadeInLightOnSpawn()
	{
		// The light ramps from 0 to full over the time needed to travel spawnFadeInLength.
		float spawnFadeInTime = Pathwalk.spawnFadeInLength / p.moveSpeed;
		float timer = 0f;
		while (timer < spawnFadeInTime && p.objectAlive)
		{
			timer += Time.deltaTime;
			lightFadeInFactor = Mathf.InverseLerp(0f, spawnFadeInTime, timer);
			yield return null;
		}
	}

	public virtual void DamageEffects(float relHealth)
	{
		// relHealth 1 restores the initial light values and 0 reaches the maximums.
		absLightRange = Mathf.Lerp(maxLightRange, initLightRange, relHealth);
		absLightIntensity = Mathf.Lerp(maxLightIntensity, initLightIntensity, relHealth);
		alpha = Mathf.Clamp01(1f - relHealth);
	}

	public virtual IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth)
	{
		running = true;
		threadRunning = new bool[cp.partsList.Length];
		int i = 0;
		float delay = 0f;
		foreach (Transform part in cp.partsList)
		{
			StartCoroutine(ShrinkTransform(part, part.localScale, delay, i));
			i++;
			delay += timeInterval;
		}
		StartCoroutine(ShrinkLightRange(p.childLight.range));
		Vector3 worldVelocity = p.WorldVelocity();
		float startMoveSpeed = p.moveSpeed;
		// Drift and speed scale from 1 down to 0, lasting 1/deceleration seconds.
		float timer = 1f;
		while (timer > 0f)
		{
			p.graphicsTransform.Translate(timer * worldVelocity * Time.deltaTime, Space.World);
			p.moveSpeed = timer * startMoveSpeed;
			p.SetAnimationSpeed();
			timer -= deceleration * Time.deltaTime;
			yield return null;
		}
		bool anyRunning = true;
		while (anyRunning)
		{
			anyRunning = false;
			foreach (bool partRunning in threadRunning)
			{
				if (partRunning)
				{
					anyRunning = true;
				}
			}
			yield return null;
		}
		while (p.freezeInfo.frozen || p.flashing)
		{
			yield return null;
		}
		running = false;
	}

	public virtual IEnumerator ShrinkLightRange(float startRange)
	{
		float time = 0f;
		while (time < p.fadeTime)
		{
			time += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, p.fadeTime, time);
			p.childLight.range = Mathf.Lerp(startRange, 0f, t);
			yield return null;
		}
	}

	public virtual IEnumerator ShrinkTransform(Transform trans, Vector3 origLocalScale, float delay, int i)
	{
		// Set before the first yield, so the flag is already true when DestroyedEffects starts
		// waiting on it.
		threadRunning[i] = true;
		yield return new WaitForSeconds(delay);
		float timer = 0f;
		while (timer < fadeDelta)
		{
			timer += Time.deltaTime;
			// Scale eases from full to zero over fadeDelta, after the staggered delay.
			float t = RenteRa.EaseOut(Mathf.InverseLerp(fadeDelta, 0f, timer));
			trans.localScale = origLocalScale * t;
			yield return null;
		}
		Renderer renderer = (Renderer)trans.GetComponent(typeof(Renderer));
		renderer.enabled = false;
		threadRunning[i] = false;
	}

	/// <summary>
	/// Nothing spawns after this walker is destroyed.
	/// </summary>
	public virtual void AfterDestroyedEvent(Vector3 pos, Quaternion rot)
	{
	}

	public virtual void CleanUp()
	{
		if (!running)
		{
			foreach (Renderer instRenderer in p.instRenderers)
			{
				instRenderer.enabled = false;
			}
			// The restarted light loop continues only while p.objectAlive holds.
			StartCoroutine(ActivateDamageEffects(false));
		}
	}

	public virtual void GetBaseProperty(Material mat)
	{
		renBaseShine = mat.GetFloat("_Shininess");
	}

	public virtual void SetBaseProperty(Material mat, float t)
	{
		float f = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
		mat.SetFloat("_Shininess", f);
	}
}
