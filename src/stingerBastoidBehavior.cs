/*
 * Runs the destruction sequence for an object driven by a Pathwalk. Initialize must run first: it
 * caches the graphics rigidbody, the particle emitters and their starting maxEmission, then
 * switches the emitters off. DamageEffects scales emission by eased damage. DestroyedEffects hands
 * the graphics body to physics and fades the three Pathwalk materials. It then detaches the
 * emitters and holds running true until freezing and flashing end, which makes CleanUp skip hiding
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class stingerBastoidBehavior : MonoBehaviour
{
	public float forwardForce;
	public float totalTorque;
	public float relSideTorque = 1f;
	public float relSpiralTorque = 1f;
	public float boostTorque;

	[HideInInspector]
	public bool running;

	Pathwalk p;
	Rigidbody graphicsRigidbody;
	Component[] emitterList;
	float[] maxEmissionList;
	Vector3 boostVec;
	float renBaseShine;

	public void Initialize()
	{
		p = (Pathwalk)GetComponent(typeof(Pathwalk));
		graphicsRigidbody = (Rigidbody)p.instGraphicsObj.GetComponent(typeof(Rigidbody));
		emitterList = p.instGraphicsObj.GetComponentsInChildren(typeof(ParticleEmitter));
		maxEmissionList = new float[emitterList.Length];
		// The index pairs each emitter with its stored maximum by enumeration order. DamageEffects
		// depends on the same order.
		int i = 0;
		foreach (ParticleEmitter emitter in emitterList)
		{
			maxEmissionList[i] = emitter.maxEmission;
			i++;
			emitter.gameObject.active = false;
		}
		DamageEffects(1f);

		running = false;
	}

	public void ActivateDamageEffects(bool state)
	{
		foreach (ParticleEmitter emitter in emitterList) emitter.gameObject.active = state;
		p.StartCoroutine(p.FadeInLight(p.childLight.intensity));
	}

	public void DamageEffects(float relHealth)
	{
		// relHealth 1 means full health, so the input to EaseIn is the fraction lost.
		float emissionFactor = RenteRa.EaseIn(1f - relHealth);
		int i = 0;
		foreach (ParticleEmitter emitter in emitterList)
		{
			emitter.maxEmission = maxEmissionList[i] * emissionFactor;
			i++;
		}
	}

	public IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth)
	{
		running = true;
		p.instGraphicsObj.collider.isTrigger = false;
		graphicsRigidbody.isKinematic = false;
		graphicsRigidbody.velocity = p.WorldVelocity();
		// The spin axis is right plus random up and forward parts. Normalizing makes the torque
		// equal totalTorque whatever the random draws are.
		Vector3 spRot = Vector3.right;
		spRot += UnityEngine.Random.Range(relSideTorque * -1, relSideTorque) * Vector3.up;
		spRot += UnityEngine.Random.Range(relSpiralTorque * -1, relSpiralTorque) * Vector3.forward;
		spRot.Normalize();
		spRot *= totalTorque;
		graphicsRigidbody.AddRelativeTorque(boostTorque * Vector3.right, ForceMode.Impulse);

		Shader sh = Shader.Find("Transparent/Specular");
		p.currentMaterial.shader = sh;
		p.currentOriginalMaterial.shader = sh;
		p.currentFreezeMaterial.shader = sh;

		float t = 0f;
		while (t < p.fadeTime)
		{
			// Reversed bounds make lerp run from 1 down to 0 as t goes from 0 to fadeTime.
			float lerp = Mathf.InverseLerp(p.fadeTime, 0f, t);
			float matLerp = RenteRa.EasyEase(RenteRa.EaseOut(lerp));
			Color col;
			DamageEffects(1f - matLerp);
			col = p.currentMaterial.color;
			col.a = matLerp;
			p.currentMaterial.color = col;
			col = p.currentOriginalMaterial.color;
			col.a = matLerp;
			p.currentOriginalMaterial.color = col;
			col = p.currentFreezeMaterial.color;
			col.a = matLerp;
			p.currentFreezeMaterial.color = col;

			graphicsRigidbody.AddRelativeForce(forwardForce * Vector3.forward);
			graphicsRigidbody.AddRelativeTorque(spRot);

			t += Time.deltaTime;
			// Waiting for the fixed step applies the force and torque once per physics update.
			yield return new WaitForFixedUpdate();
		}
		// Unparented emitters stop emitting and destroy themselves once their particles die.
		foreach (ParticleEmitter emitter in emitterList)
		{
			((ParticleAnimator)emitter.GetComponent(typeof(ParticleAnimator))).autodestruct = true;
			emitter.transform.parent = null;
			emitter.emit = false;
		}
		while (p.freezeInfo.frozen || p.flashing) yield return null;
		running = false;
	}

	public void AfterDestroyedEvent(Vector3 pos, Quaternion rot)
	{
		return;
	}

	public void CleanUp()
	{
		// While the destruction sequence is running, CleanUp leaves renderers and emitters
		// untouched.
		if (!running)
		{
			foreach (Renderer ren in p.instRenderers)
			{
				ren.enabled = false;
			}
			ActivateDamageEffects(false);
		}
		return;
	}

	public void GetBaseProperty(Material mat)
	{
		// Must be called before SetBaseProperty, which blends from this stored value.
		renBaseShine = mat.GetFloat("_Shininess");
	}

	public void SetBaseProperty(Material mat, float t)
	{
		// t=0 gives the base shininess, and t=1 gives relFlashShininess times it.
		float newSh = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
		mat.SetFloat("_Shininess", newSh);
	}
}
