using System;
using System.Collections;
using Boo.Lang.Runtime;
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
		// Must run before any other method here, since all of them read p or damageEmitter.
		p = (Pathwalk)GetComponent(typeof(Pathwalk));
		damageEmitter = (ParticleEmitter)p.instGraphicsObj.GetComponentInChildren(typeof(ParticleEmitter));
		// The prefab's maxEmission is read once as the ceiling; DamageEffects overwrites it later.
		damageMaxEmission = damageEmitter.maxEmission;
		damageEmitter.emit = true;
		// Emitter stays hidden until ActivateDamageEffects turns it on.
		damageEmitter.gameObject.active = false;
		DamageEffects(1f);
		if ((bool)spawnObject && numOffspring > 0)
		{
			// Only types that will really split have their amounts halved.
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
		float num = Mathf.Clamp01(1f - relHealth);
		damageEmitter.minEmission = damageMaxEmission * num;
		damageEmitter.maxEmission = damageMaxEmission * num;
		// Burst size scales with lost health: at 30% health it emits round(0.7 * 100) = 70
		// particles.
		damageEmitter.Emit(Mathf.RoundToInt(num * killEmission));
	}

	public virtual IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth)
	{
		running = true;
		// All three materials switch to a transparent shader so their alpha fade shows.
		Shader shader = Shader.Find("Transparent/Specular");
		p.currentMaterial.shader = shader;
		p.currentOriginalMaterial.shader = shader;
		p.currentFreezeMaterial.shader = shader;
		float time = 0f;
		while (time < p.fadeTime)
		{
			time += Time.deltaTime;
			// Alpha runs from 1 down to 0 over fadeTime.
			float num = RenteRa.EasyEase(Mathf.InverseLerp(p.fadeTime, 0f, time));
			Color color = p.currentMaterial.color;
			color.a = num;
			p.currentMaterial.color = color;
			Color color2 = p.currentOriginalMaterial.color;
			color2.a = num;
			p.currentOriginalMaterial.color = color2;
			Color color3 = p.currentFreezeMaterial.color;
			color3.a = num;
			p.currentFreezeMaterial.color = color3;
			yield return null;
		}
		RuntimeServices.SetProperty(damageEmitter.GetComponent(typeof(ParticleAnimator)), "autodestruct", true);
		// Detached and left to autodestruct so its remaining particles outlive this object.
		damageEmitter.transform.parent = null;
		damageEmitter.emit = false;
		// running stays true while frozen or flashing, which holds off CleanUp.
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
		// Base credit is split evenly, so two offspring each get half.
		float num = p.GetBaseCredit() / (float)numOffspring;
		Vector3 a = spawnEffectScript.EffectSize(spawnObject);
		UnityScript.Lang.Array array = new UnityScript.Lang.Array();
		UnityScript.Lang.Array array2 = new UnityScript.Lang.Array();
		UnityScript.Lang.Array array3 = new UnityScript.Lang.Array();
		// Walls near the death point are gathered once and reused to keep every offspring step off
		// walls.
		Collider[] array4 = Physics.OverlapSphere(pos + Pathwalk.colliderOffset, 0.5f, wallMask.value);
		Collider[] array5 = array4;
		for (int i = 0; i < array5.Length; i = checked(i + 1))
		{
			if (!array5[i].CompareTag("pathWall"))
			{
				continue;
			}
			array.Add(array5[i]);
			Vector3 vector = array5[i].ClosestPointOnBounds(pos + Pathwalk.colliderOffset) - Pathwalk.colliderOffset - pos;
			array2.Add(vector);
			array3.Add(vector.normalized);
		}
		for (int j = 0; j < numOffspring; j = checked(j + 1))
		{
			// Random horizontal offset no longer than one physics step of movement.
			Vector2 vector2 = UnityEngine.Random.insideUnitCircle * Time.fixedDeltaTime * p.moveSpeed;
			Vector3 a2 = Pathwalk.CorrectedStep(new Vector3(vector2.x, 0f, vector2.y), pos, array, array2, array3);
			// A zero corrected step skips that offspring, so fewer than numOffspring may spawn.
			if (!(a2 != Vector3.zero))
			{
				continue;
			}
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(spawnObject, pos + a2, rot);
			Pathwalk pathwalk = (Pathwalk)gameObject.GetComponent(typeof(Pathwalk));
			pathwalk.StartCoroutine_Auto(pathwalk.Initialize(p.GetDir(), p.pathDir, p.moveIndex, p.gridIndex, p.GetBaseHP(), num, a, true));
			// Offspring take on the parent's freeze and poison state, timers included.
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
		// CleanUp does nothing while DestroyedEffects is running.
		if (running)
		{
			return;
		}
		int i = 0;
		Renderer[] instRenderers = p.instRenderers;
		for (int length = instRenderers.Length; i < length; i = checked(i + 1))
		{
			instRenderers[i].enabled = false;
		}
		ActivateDamageEffects(false);
	}

	public virtual void GetBaseProperty(Material mat)
	{
		renBaseShine = mat.GetFloat("_Shininess");
	}

	public virtual void SetBaseProperty(Material mat, float t)
	{
		// t = 0 gives the base shininess, t = 1 scales it by relFlashShininess.
		float f = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
		mat.SetFloat("_Shininess", f);
	}

	public virtual void Main()
	{
	}
}
