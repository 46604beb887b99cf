/*
 * Drives the look and end of a walker that splits on death: particle emission grows with damage,
 * destruction fades its materials out, and afterwards copies of spawnObject appear near the death
 * spot. Every method works through the Pathwalk on the same object, fetched in Initialize, so
 * Initialize must run before the others. While DestroyedEffects runs, the running flag makes
 * CleanUp do nothing.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class blobBastoidBehavior : MonoBehaviour
{
	public GameObject spawnObject;

	public float halfAmount = 0.5f;

	public float killEmission = 100f;

	public int numOffspring = 2;

	public LayerMask wallMask;

	[HideInInspector]
	public bool running;

	private Pathwalk p;

	private ParticleEmitter damageEmitter;

	private float damageMaxEmission;

	private float renBaseShine;

	public virtual void Initialize()
	{
		p = (Pathwalk)GetComponent(typeof(Pathwalk));
		damageEmitter = (ParticleEmitter)p.instGraphicsObj.GetComponentInChildren(typeof(ParticleEmitter));
		damageMaxEmission = damageEmitter.maxEmission;
		damageEmitter.emit = true;
		damageEmitter.gameObject.active = false;
		// Full health gives zero emission, so no damage particles show at start.
		DamageEffects(1f);
		if ((bool)spawnObject && numOffspring > 0)
		{
			p.HalveAmounts(halfAmount);
		}
		running = false;
	}

	public virtual void ActivateDamageEffects(bool state)
	{
		damageEmitter.gameObject.active = state;
		p.StartCoroutine_Auto(p.FadeInLight(p.childLight.intensity));
	}

	public virtual void DamageEffects(float relHealth)
	{
		float relDamage = Mathf.Clamp01(1f - relHealth);
		damageEmitter.minEmission = damageMaxEmission * relDamage;
		damageEmitter.maxEmission = damageMaxEmission * relDamage;
		// Also sends a one-off burst: relHealth 0.25 gives relDamage 0.75, emission at 75% of the
		// stored maximum and Emit(75) with killEmission 100.
		damageEmitter.Emit(Mathf.RoundToInt(relDamage * killEmission));
	}

	public virtual IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth)
	{
		running = true;
		// The same transparent shader goes on all three materials so their alpha can fade
		// together.
		Shader shader = Shader.Find("Transparent/Specular");
		p.currentMaterial.shader = shader;
		p.currentOriginalMaterial.shader = shader;
		p.currentFreezeMaterial.shader = shader;
		float time = 0f;
		while (time < p.fadeTime)
		{
			time += Time.deltaTime;
			// Alpha runs from 1 at the start to 0 at fadeTime, shaped by the easing curve.
			float alpha = RenteRa.EasyEase(Mathf.InverseLerp(p.fadeTime, 0f, time));
			Color color = p.currentMaterial.color;
			color.a = alpha;
			p.currentMaterial.color = color;
			Color originalColor = p.currentOriginalMaterial.color;
			originalColor.a = alpha;
			p.currentOriginalMaterial.color = originalColor;
			Color freezeColor = p.currentFreezeMaterial.color;
			freezeColor.a = alpha;
			p.currentFreezeMaterial.color = freezeColor;
			yield return null;
		}
		((ParticleAnimator)damageEmitter.GetComponent(typeof(ParticleAnimator))).autodestruct = true;
		damageEmitter.transform.parent = null;
		damageEmitter.emit = false;
		// Keeps running true until freeze and flash states end.
		while (p.freezeInfo.frozen || p.flashing)
		{
			yield return null;
		}
		running = false;
	}

	public virtual void AfterDestroyedEvent(Vector3 pos, Quaternion rot)
	{
		if (!((bool)spawnObject) || numOffspring <= 0)
		{
			return;
		}
		// Splits the base credit evenly, e.g. 10 over 2 offspring gives 5 each.
		float credit = p.GetBaseCredit() / numOffspring;
		Vector3 effectSize = spawnEffectScript.EffectSize(spawnObject);
		UnityScript.Lang.Array walls = new UnityScript.Lang.Array();
		UnityScript.Lang.Array wallPoints = new UnityScript.Lang.Array();
		UnityScript.Lang.Array wallUnits = new UnityScript.Lang.Array();
		Collider[] nearWalls = Physics.OverlapSphere(pos + Pathwalk.colliderOffset, 0.5f, wallMask.value);
		foreach (Collider wall in nearWalls)
		{
			if (!wall.CompareTag("pathWall"))
			{
				continue;
			}
			walls.Add(wall);
			// Vector from the collider center, at pos plus colliderOffset, to the wall's nearest
			// bounds point.
			Vector3 wallPoint = wall.ClosestPointOnBounds(pos + Pathwalk.colliderOffset) - Pathwalk.colliderOffset - pos;
			wallPoints.Add(wallPoint);
			wallUnits.Add(wallPoint.normalized);
		}
		for (int j = 0; j < numOffspring; j++)
		{
			// Random nudge no longer than one physics step of movement, e.g. moveSpeed 2 and
			// fixedDeltaTime 0.02 give at most 0.04.
			Vector2 offset = UnityEngine.Random.insideUnitCircle * Time.fixedDeltaTime * p.moveSpeed;
			Vector3 step = Pathwalk.CorrectedStep(new Vector3(offset.x, 0f, offset.y), pos, walls, wallPoints, wallUnits);
			// A zero corrected step skips that offspring, so fewer than numOffspring may appear.
			if (step == Vector3.zero)
			{
				continue;
			}
			GameObject offspring = (GameObject)Instantiate(spawnObject, pos + step, rot);
			Pathwalk pathwalk = (Pathwalk)offspring.GetComponent(typeof(Pathwalk));
			pathwalk.StartCoroutine_Auto(pathwalk.Initialize(p.GetDir(), p.pathDir, p.moveIndex, p.gridIndex, p.GetBaseHP(), credit, effectSize, true));
			// Offspring inherit an active freeze or poison with its current timers.
			if (p.freezeInfo.frozen)
			{
				pathwalk.StartCoroutine_Auto(pathwalk.Freeze(p.freezeInfo.frac, p.freezeInfo.inTime, p.freezeInfo.outTime, p.freezeInfo.timer, p.freezeInfo.freezeT));
			}
			if (p.poisonInfo.poisoned)
			{
				pathwalk.StartCoroutine_Auto(pathwalk.Poison(p.poisonInfo.poisonTime, p.poisonInfo.interval, p.poisonInfo.damage, p.poisonInfo.poisonMat, p.poisonInfo.timer));
			}
		}
	}

	public virtual void CleanUp()
	{
		// Skips cleanup while the destroyed fade is still running.
		if (running)
		{
			return;
		}
		foreach (Renderer instRenderer in p.instRenderers)
		{
			instRenderer.enabled = false;
		}
		ActivateDamageEffects(false);
	}

	public virtual void GetBaseProperty(Material mat)
	{
		renBaseShine = mat.GetFloat("_Shininess");
	}

	public virtual void SetBaseProperty(Material mat, float t)
	{
		// t 0 keeps the stored shininess, t 1 gives relFlashShininess times it.
		float f = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
		mat.SetFloat("_Shininess", f);
	}
}
