/*
 * Drives the damage and destruction visuals of an object that has a Pathwalk. Initialize spawns a
 * spark emitter under the echoParts sphere and hides the fragment renderers, and DamageEffects
 * scales spark emission with lost health. DestroyedEffects slides the body to a stop while
 * TornadoEffect scatters and fades the fragments. The running flag stays true until the slide, the
 * fade and any Pathwalk freeze or flash have ended, and CleanUp leaves the effects alone while it
 * is set.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class echoBastoidBehavior : MonoBehaviour {

public float partVelocity = 1;
public float rotationFreq = 10;
public float deceleration = 1;
public GameObject sparkObject;

[HideInInspector]
public bool running = false;

private Pathwalk p;
private echoParts ep;
private UnityScript.Lang.Array fragmentRenderers;

private float sparkMaxEmission;
private bool threadRunning = false;
private ParticleEmitter emitter;
private float renBaseShine;

public void Initialize() {
	p = GetComponent<Pathwalk>();
	ep = p.instGraphicsObj.GetComponent<echoParts>();

	// Parented to the sphere so the sparks move with it when TornadoEffect translates it.
	GameObject sparkInstance = (GameObject)Instantiate(sparkObject, transform.position, transform.rotation);
	sparkInstance.transform.parent = ep.sphere;
	emitter = sparkInstance.GetComponent<ParticleEmitter>();
	sparkMaxEmission = emitter.maxEmission;

	sparkInstance.active = false;

	foreach (Renderer ren in ep.partsRendererList) {
		ren.enabled = false;
		ren.gameObject.active = false;
	}
	
	DamageEffects(1);
	running = false;
}

public void ActivateDamageEffects(bool state) {
	emitter.gameObject.active = state;
	foreach (Renderer ren in ep.partsRendererList) {
		ren.gameObject.active = state;
	}
	p.StartCoroutine(p.FadeInLight(p.childLight.intensity));
}

public void DamageEffects(float relHealth) {
	// relHealth runs from 1 (undamaged) to 0; the missing fraction is eased, then scales the
	// stored maximum, with min and max set equal so the rate is fixed.
	float val = RenteRa.EaseIn(1 - relHealth);
	emitter.minEmission = sparkMaxEmission * val;
	emitter.maxEmission = sparkMaxEmission * val;
}

public IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth) {
	running = true;
	// All three Pathwalk materials get the same transparent shader so the alpha fade in
	// TornadoEffect shows on whichever one is current.
	Shader shader = Shader.Find("Transparent/Specular");
	p.currentMaterial.shader = shader;
	p.currentOriginalMaterial.shader = shader;
	p.currentFreezeMaterial.shader = shader;
	foreach (Renderer ren in ep.partsRendererList) {
		ren.enabled = true;
		ren.material = p.currentMaterial;
	}

	emitter.emit = false;
	StartCoroutine(TornadoEffect());

	Vector3 velocity = p.WorldVelocity();
	float speed = 1;
	p.freezeRelSpeed = 0;
	p.SetAnimationSpeed();
	// Speed falls from 1 by deceleration per second, so with deceleration 1 the body slides for
	// about one second, slowing linearly.
	while (speed > 0) {
		p.graphicsTransform.Translate(speed * velocity * Time.deltaTime, Space.World);
		speed -= deceleration * Time.deltaTime;
		yield return null;
	}

	while (threadRunning)
		yield return null;

	while (p.freezeInfo.frozen || p.flashing)
		yield return null;

	running = false;
}

public IEnumerator TornadoEffect() {
	
	threadRunning = true;
	
	Vector3 axis = Random.onUnitSphere;
	Vector3 axis2 = Random.onUnitSphere;
	float timer = 0.0f;
	while (timer < p.fadeTime) {
		timer += Time.deltaTime;
		float velocity = partVelocity * Time.deltaTime;
		int i = 0;
		foreach (Transform part in ep.partsList) {
			// Each part moves along its local forward axis by its own factor from
			// partsDirectionList, which needs at least as many entries as partsList.
			part.Translate(ep.partsDirectionList[i] * velocity * Vector3.forward);
			i++;
		}
			
		ep.sphere.Translate(velocity * axis);
		p.graphicsTransform.Rotate(rotationFreq * Time.deltaTime * axis2);
		
		// Before easing this runs from 1 at the start to 0 at fadeTime; with fadeTime 2 and timer
		// 0.5 it is 0.75.
		float blend = RenteRa.EaseOut(Mathf.InverseLerp(p.fadeTime, 0, timer));
		Color color = p.currentMaterial.color;
		color.a = blend;
		p.currentMaterial.color = color;
		color = p.currentOriginalMaterial.color;
		color.a = blend;
		p.currentOriginalMaterial.color = color;
		color = p.currentFreezeMaterial.color;
		color.a = blend;
		p.currentFreezeMaterial.color = color;
		yield return null;
	}
	
	foreach (Renderer ren in ep.partsRendererList)
		ren.enabled = false;
		
	threadRunning = false;
}

public void AfterDestroyedEvent(Vector3 pos, Quaternion rot) {
}

public void CleanUp() {
	foreach (Renderer ren in p.instRenderers)
		ren.enabled = false;
	if (!running)
		ActivateDamageEffects(false);
}

public void GetBaseProperty(Material mat) {
	renBaseShine = mat.GetFloat("_Shininess");
}

/// <summary>
/// At t = 0 the recorded shininess is restored, and at t = 1 it is multiplied by relFlashShininess;
/// GetBaseProperty must run first.
/// </summary>
public void SetBaseProperty(Material mat, float t) {
	float lerped = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
	mat.SetFloat("_Shininess", lerped);
}
}
