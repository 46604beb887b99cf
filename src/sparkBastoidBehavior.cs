using UnityEngine;
using System.Collections;

/// <summary>
/// Destruction visuals for a spark unit: it slows to a stop, then waits until its particles are
/// gone.
/// </summary>
public class sparkBastoidBehavior : MonoBehaviour {

	// private
	private		Pathwalk 				p;									// path walker reference
	private		echoParts				ep;									// array of parts for echo objects (when flashing)
	private		float					damageMaxEmission;					// options
	private		bool					threadRunning;

	// public
	public	float	deceleration	=	1;									// speed when death effects are started (should always be 1)

	public	float	emitMinThreshold=	0.6f;								// threshold for when particles activate

	private	ParticleEmitter	emitter;										// emitter for death and damage
	private	ParticleEmitter[]	emitterList;								// full emitter list

	// not editable
	[HideInInspector]
	public	bool	running		=	false;								// this is true during explosion and when success

	private	Color	renBaseColor;
	public	static	Color	flashColor	=	new Color(0.08f,				// various
											  									0.08f,
											  									0.08f,
											  									0.5f);

	public	void Initialize() {
		p			=	(Pathwalk)GetComponent(typeof(Pathwalk));

		emitterList	=	p.instGraphicsObj.GetComponentsInChildren<ParticleEmitter>();
		// The emitter tagged "enemy" drives damage output; if several carry the tag, the last one
		// found wins.
		foreach (ParticleEmitter e in emitterList) {
			if (e.CompareTag("enemy")) {
				emitter	=	e;
			}
		}
		damageMaxEmission	=	emitter.maxEmission;

		DamageEffects(1);

		running		=	false;
	}

	//	activates emitters and start path light fade in
	public	void ActivateDamageEffects(bool state) {
		foreach (ParticleEmitter	emitter	in emitterList)
			emitter.gameObject.active	=	state;
		p.StartCoroutine(p.FadeInLight(p.childLight.intensity));
	}

	//	applies damage effects relative to health
	public	void DamageEffects(float relHealth) {
		// Emission begins below emitMinThreshold of health; min and max are set equal so output is
		// steady.
		float	relEmission			=	RenteRa.EaseIn(1 - relHealth/emitMinThreshold);
		emitter.minEmission	=	damageMaxEmission * relEmission;
		emitter.maxEmission	=	damageMaxEmission * relEmission;
	}

	public	IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, float exRadius, float exDepth) {
		running				=	true;

		Vector3	velocity				=	p.WorldVelocity();
		float	moveSpeed				=	p.moveSpeed;

		// fade out of piece while decelerating
		float	fadeMod					=	1;
		// At deceleration 1, fadeMod goes from 1 to 0 in about one second, slowing both drift and
		// path speed linearly.
		while (fadeMod > 0) {
			// fades and moves pieces (only graphics object)
			p.graphicsTransform.Translate(fadeMod * velocity * Time.deltaTime, Space.World);

			// applies speed
			p.moveSpeed		=	fadeMod * moveSpeed;

			// fades object
			fadeMod			-=	deceleration * Time.deltaTime;

			yield return null;
		}

		// disable emitters
		foreach (ParticleEmitter	emitter	in emitterList) {
			((ParticleAnimator)emitter.GetComponent(typeof(ParticleAnimator))).autodestruct	=	true;
			emitter.transform.parent					=	null;
			emitter.emit								=	false;
		}

		// loop until all particles are gone and freezing or flashing ceases
		bool	find					=	true;
		// Also waits for live particles; destroyed emitters count as zero, so the loop ends once
		// every one is empty or gone.
		while (p.freezeInfo.frozen || p.flashing || find) {
			int	particleCount			=	0;
			foreach (ParticleEmitter	emitter in emitterList) {
				if (emitter) {
					particleCount	+=	emitter.particleCount;
				}
			}
			find			=	particleCount > 0;
			yield return null;
		}

		running		=	false;

	}

		//	after destroyed event
	public	void AfterDestroyedEvent(Vector3 pos, Quaternion rot) {}

		//	cleans up at end of execution
	public	void CleanUp() {
		if (!running)
			ActivateDamageEffects(false);
	}

		// gets base stats
	public	void GetBaseProperty(Material mat) {
		renBaseColor	=	mat.GetColor("_TintColor");
	}

		//	used for animating color and alpha at once
	public	void SetBaseProperty(Material mat, float t) {
		// t = 0 gives the stored base tint, t = 1 the flash tint.
		Color	color			=	Color.Lerp(renBaseColor, flashColor, t);
		mat.SetColor("_TintColor", 		color);
	}
}
