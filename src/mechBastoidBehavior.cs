using UnityEngine;
using System.Collections;

/// <summary>
/// Destruction visuals for a mechanical unit: fragments stay inactive until death, then launch,
/// fade out, and may spawn a unit after.
/// </summary>
public class mechBastoidBehavior : MonoBehaviour {

	public	float		minExplosionForce	=	5;							// minimum explosion force for fragments
	public	float		explosionRadius		=	0;							// radius of this bastoid's explosion
	public	float		explosionDepth		=	1;							// how much depth this bastoid's explosion gets
	public	float		torqueFactor		=	0.001f;						// torque added to fragments
	public	float		emitterProbability	=	0.25f;						// probability of fragment having an emitter
	public	float		emitMinThreshold	=	0.6f;						// min threshold for when the emitter begins emitting
	public	float		regBouncyness		=	0.1f;						// bounce applied to fragments when they fall apart

	// variables for physics on death (fragment bounce)
	public static	float iceDynamicFriction	=	0;							// friction of explosion pieces on ice
	public static	float regDynamicFriction	=	0.5f;						// friction of explosion piece on land
	public static	float iceStaticFriction		=	0;							// see above
	public static	float regStaticFriction		=	0.4f;						// see above
	public static	float iceBouncyness			=	0;							// see above
	public static	float relMaxExplosionForce	=	20;							// factors max explosion for from this number
	public static	float impulseModifier		=	0.02f;						// when player causes explosion

	// required publics
	public	GameObject	smokeObject			=	null;						// smoke effect
	public	GameObject	sparkObject			=	null;						// sparks effect
	public	GameObject	spawnObject			=	null;						// spawn object on next move step
	public 	float 		halfAmount			=	0.5f;						// factor used to halve amounts when spawning

	// not editable
	[HideInInspector]
	public	bool		running				=	false;						// this is true while destruction effects are running

	// protected
	protected	float		currentAlpha;

	// private
	private		Pathwalk 				p;									// path walker reference
	private		Rigidbody[]				instFragments;						// all fragments being used by this bastoid
	private		Renderer[]				fragmentRenderers;					// various
	private		TrailRenderer[]			trailRenderers;						// various
	private		ArrayList				smokeEmitterList;					// various
	private		ArrayList				sparkEmitterList;					// various
	private		float					smokeMaxEmission;					// various
	private		float					sparkMaxEmission;					// various
	private		float					renBaseShine;						// base shine of fragments
	private		Material				trailMaterial;						// trail material for all trail renderers
	private		Color					trailColor;							// temp color for trail material

	/// <summary>
	/// Must run after the path walker has built its graphics object, since fragments and emitters
	/// are taken from it.
	/// </summary>
	public	void	Initialize() {
		p		=	(Pathwalk)GetComponent(typeof(Pathwalk));

		// get emitters
		ParticleEmitter	emitter;
		emitter			=	(ParticleEmitter)smokeObject.GetComponent(typeof(ParticleEmitter));
		smokeMaxEmission=	emitter.maxEmission;
		emitter			=	(ParticleEmitter)sparkObject.GetComponent(typeof(ParticleEmitter));
		sparkMaxEmission=	emitter.maxEmission;

		// get rigidbodies and renderers
		instFragments	=	p.instGraphicsObj.GetComponentsInChildren<Rigidbody>();

		float		prob;
		Transform	trans;
		GameObject	go;
		ArrayList	renList		=	new ArrayList();
		ArrayList	trailList	=	new ArrayList();

		smokeEmitterList=	new ArrayList();
		sparkEmitterList=	new ArrayList();

		// loop through all fragments
		bool	first	=	true;
		foreach (Rigidbody	instFragment	in instFragments) {
			// grab all the trails and renderers on fragments
			TrailRenderer	trail	=	(TrailRenderer)instFragment.GetComponentInChildren(typeof(TrailRenderer));
			if (trail) {
				trailList.Add(trail);
				if (first) {
					first=false;
					// One material copy shared by every trail, so a single tint change fades them
					// all and the shared asset stays untouched.
					trailMaterial	=	(Material)Instantiate(trail.sharedMaterial);
					trailColor		=	trailMaterial.GetColor("_TintColor");
				}
				trail.material	=	trailMaterial;
			}

			Renderer	ren	=	(Renderer)instFragment.GetComponentInChildren(typeof(Renderer));
			renList.Add(ren);

			trans	=	instFragment.transform;
			// apply smoke emmitters if applicable
			prob	=	Random.value;
			// Each fragment rolls once: with 0.25, about one fragment in four gets both a smoke
			// and a spark emitter.
			if (emitterProbability > prob) {
				go		=	(GameObject)Instantiate(smokeObject, trans.position, trans.rotation);
				go.transform.parent	=	trans;
				emitter	= (ParticleEmitter)go.GetComponent(typeof(ParticleEmitter));
				smokeEmitterList.Add(emitter);

				go		=	(GameObject)Instantiate(sparkObject, trans.position, trans.rotation);
				go.transform.parent	=	trans;
				emitter	= (ParticleEmitter)go.GetComponent(typeof(ParticleEmitter));
				sparkEmitterList.Add(emitter);
			}

			// disable fragments until destroyed
			instFragment.gameObject.SetActiveRecursively(false);
		}

		// A unit with no trail renderers leaves trailMaterial null, which the fade loop checks
		// for.
		trailRenderers = (TrailRenderer[])trailList.ToArray(typeof(TrailRenderer));
		fragmentRenderers		=	(Renderer[])renList.ToArray(typeof(Renderer));

		// Full health gives a negative ease input, so emitters begin at the reduced output EaseIn
		// returns there.
		DamageEffects(1);

		// applies this object's ability to spawn more objects on next step
		if (spawnObject)
			p.HalveAmounts(halfAmount);

		currentAlpha	=	1;

		running			=	false;
	}

	//	activates emitters and start path light fade in
	public	void ActivateDamageEffects(bool state) {

		foreach (ParticleEmitter	emitter	in smokeEmitterList)
			emitter.gameObject.active	=	state;

		foreach (ParticleEmitter	emitter	in sparkEmitterList)
			emitter.gameObject.active		=	state;

		foreach (TrailRenderer trail	in trailRenderers)
			trail.gameObject.active		=	state;

		p.StartCoroutine(p.FadeInLight(p.childLight.intensity));
	}

	//	applies damage effects relative to health
	public	void DamageEffects(float relHealth) {

		float	relEmission;

		// Emission starts once health drops below emitMinThreshold: at 0.6 threshold and 0.3
		// health the input is 1 - 0.3/0.6 = 0.5; at zero health it is 1.
		relEmission		=	RenteRa.EaseIn(1 - relHealth/emitMinThreshold);
		foreach (ParticleEmitter	emitter	in smokeEmitterList) {
			emitter.maxEmission	=	smokeMaxEmission * relEmission;
		}

		foreach (ParticleEmitter	emitter	in sparkEmitterList) {
			emitter.maxEmission	=	sparkMaxEmission * relEmission;
		}
	}

	public	IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth) {
		running			=	true;

		PhysicMaterial	iceMaterial		=	new PhysicMaterial();
		iceMaterial.frictionCombine	=	PhysicMaterialCombine.Minimum;
		iceMaterial.bounceCombine	=	PhysicMaterialCombine.Maximum;

		Vector3	velocity				=	p.WorldVelocity();
		// Caps incoming force at relMaxExplosionForce * minExplosionForce, 20 * 5 = 100 by
		// default, so a huge hit cannot fling fragments away.
		exForce							=	Mathf.Clamp(exForce, 0, relMaxExplosionForce * minExplosionForce);
		float	exF						=	impulseModifier * exForce;
		float	regF					=	impulseModifier * minExplosionForce;

		// loop through all fragments to launch them
		foreach (Rigidbody	instFragment	in instFragments) {
			// activate fragment
			instFragment.gameObject.SetActiveRecursively(true);

			// Unparenting lets fragments fly free of the walker's transform before their velocity
			// is set.
			instFragment.transform.parent	=	null;
			instFragment.collider.material	=	iceMaterial;
			// Fragments inherit the unit's world velocity so the burst carries its motion.
			instFragment.velocity			=	velocity;
			// add explosion force
			instFragment.AddExplosionForce(regF, p.thisTransform.position, explosionRadius, explosionDepth, ForceMode.Impulse);
			instFragment.AddExplosionForce(exF, exOrigin, exRadius, exDepth, ForceMode.Impulse);
			// add explosion torque
			Vector3	torque					=	(torqueFactor * (exForce + minExplosionForce)) * Random.onUnitSphere;
			instFragment.AddRelativeTorque(torque, ForceMode.Impulse);
		}

		// change shader for transparency if applicable
		if (p.currentMaterial.HasProperty("_Color")) {
			Shader	shader	=	Shader.Find("Transparent/Specular");
			p.currentMaterial.shader		=	shader;
			p.currentOriginalMaterial.shader	=	shader;
			p.currentFreezeMaterial.shader	=	shader;
		}

		// apply materials to fragments
		foreach (Renderer	fragmentRenderer	in fragmentRenderers)
			fragmentRenderer.material	= p.currentMaterial;

		// fade out
		System.Reflection.MethodInfo	setTransparency	=	p.bastoidBehavior.GetType().GetMethod("SetTransparency");
		float	relTime		=	0;
		while (relTime < p.fadeTime) {
			relTime			+=	Time.deltaTime;
			// Alpha runs from 1 down to 0 over fadeTime, while damage emission rises as alpha
			// falls.
			currentAlpha	=	RenteRa.EasyEase(Mathf.InverseLerp(p.fadeTime, 0, relTime));

			// apply damage emitters
			DamageEffects(1-currentAlpha);

			// apply transparency to pathwalk materials
			setTransparency.Invoke(p.bastoidBehavior, new object[] { p.currentMaterial, 			currentAlpha });
			setTransparency.Invoke(p.bastoidBehavior, new object[] { p.currentOriginalMaterial,	currentAlpha });
			setTransparency.Invoke(p.bastoidBehavior, new object[] { p.currentFreezeMaterial,	currentAlpha });

			// apply physics lerping if applicable during end
			iceMaterial.dynamicFriction	=	Mathf.Lerp( iceDynamicFriction,	regDynamicFriction, p.freezeInfo.freezeT);
			iceMaterial.staticFriction	=	Mathf.Lerp( iceStaticFriction,	regStaticFriction,	p.freezeInfo.freezeT);
			iceMaterial.bouncyness		=	Mathf.Lerp( iceBouncyness,		regBouncyness, 		p.freezeInfo.freezeT);

			if (trailMaterial) {
				// Trails start at half opacity and fade with the body.
				trailColor.a	=	0.5f * currentAlpha;
				trailMaterial.SetColor("_TintColor", trailColor);
			}

			yield return null;
			}

		// free emitters so they fall and destroy themselves
		foreach (ParticleEmitter	emitter	in smokeEmitterList) {
			((ParticleAnimator)emitter.GetComponent(typeof(ParticleAnimator))).autodestruct	=	true;
			emitter.transform.parent
								=	null;
			emitter.emit		=	false;
		}

		foreach (ParticleEmitter	emitter	in sparkEmitterList) {
			((ParticleAnimator)emitter.GetComponent(typeof(ParticleAnimator))).autodestruct	=	true;
			emitter.transform.parent
								=	null;
			emitter.emit		=	false;
		}

		// destroy all fragments
		foreach (Rigidbody	fragment	in instFragments)
			Destroy(fragment.gameObject);

		//	trash physics material
		Destroy(iceMaterial);
		// The trail material was copied in Initialize, so it is destroyed here.
		Destroy(trailMaterial);

		// allows this object to reconstruct if frozen during demise
		while (p.freezeInfo.frozen || p.flashing) {
			yield return null;
		}
		running		=	false;
	}

	//	after destroyed event
	public	void AfterDestroyedEvent(Vector3 pos, Quaternion rot) {
		// spawn another object if applicable
		if (spawnObject) {
			GameObject	go				=	(GameObject)Instantiate(spawnObject, pos, rot);
			Pathwalk	spawnP			=	(Pathwalk)go.GetComponent(typeof(Pathwalk));
			// The spawned unit continues from this unit's path position and direction, with its
			// base stats.
			spawnP.StartCoroutine(spawnP.Initialize(p.GetDir(), p.pathDir, p.moveIndex, p.gridIndex, p.GetBaseHP(), p.GetBaseCredit(), spawnEffectScript.EffectSize(spawnObject), true));
			// Freeze and poison state carry over to the spawned unit with their remaining timers.
			if (p.freezeInfo.frozen)
				spawnP.StartCoroutine(spawnP.Freeze(p.freezeInfo.frac, p.freezeInfo.inTime, p.freezeInfo.outTime, p.freezeInfo.timer, p.freezeInfo.freezeT));
			if (p.poisonInfo.poisoned)
				spawnP.StartCoroutine(spawnP.Poison(p.poisonInfo.poisonTime, p.poisonInfo.interval, p.poisonInfo.damage, p.poisonInfo.poisonMat, p.poisonInfo.timer));
		}
	}

	//	cleans up at end of execution
	public	void CleanUp() {
		foreach (Renderer	ren	in p.instRenderers)
			ren.enabled	=	false;
		// Emitters are left alone while destruction effects run, since they have been detached to
		// finish on their own.
		if (!running)
			ActivateDamageEffects(false);
	}

	// gets base stats
	public	virtual void GetBaseProperty(Material mat) {
		renBaseShine	=	mat.GetFloat("_Shininess");
	}

	//	used for animating color and alpha at once
	public	virtual void SetBaseProperty(Material mat, float t) {
		// At t = 0 shininess is the stored base; at t = 1 it is base times
		// Pathwalk.relFlashShininess.
		float	shine	=	renBaseShine * Mathf.Lerp(1, Pathwalk.relFlashShininess, t);
		mat.SetFloat("_Shininess", shine);
	}

	//	used for transparency
	public	virtual void SetTransparency(Material mat, float t) {
		Color	color	=	mat.color;
		float	alph	=	t;
				color.a				=	alph;
				mat.color			=	color;
	}

}
