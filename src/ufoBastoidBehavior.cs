using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class ufoBastoidBehavior : MonoBehaviour 
{
	// Force applied on every fragment when activated. Force is directed upwards, 
	// with the first destroyed object rising twice as high as the final one
	public float upForce = 1.0f;
	
	// Fragment will be affected by a torque of random direction and with strength
	// torque_factor * upForce
	public float torqueFactor = 0.001f;
	
	// When activated, a fade-out of each fragment will occur. The whole process will
	// take (fadeRelTime * Pathwalk.fadeTime), so with a value of 1.0, all fragments
	// will be cleaned up within waitTime seconds, with a value of 0.5, all fragments 
	// will be gone after one intervall (fadeRelTime sec.) plus 0.5 remaining fadeTime.
	public float fadeRelTime = 0.5f;
	
	// Deceleration of the enemy after being kicked by the player
	public float deceleration = 1.0f;
	
	// The probability of an object part being equipped with an emitter
	public float emitterProbability = 0.25f;
	
	// Damage must be at least this much before a fragment emits particles
	public float emitMinThreshold = 0.6f;
	
	// The objects to be instantiated
	public GameObject smokeObject, sparkObject;
	
	[HideInInspector]
	public bool running;
	
	private Pathwalk p;
	
	// Object color (main material), two possible name (= _Color and _TintColor)
	// "_Color" and "_TintColor" are defined when aligning this shader, it is used to 
	// determine the shader type employed: Diffuse (which uses _Color) or Transparent 
	// (_TintColor), and depending on that, a different fading procedure is taken
	private string fadeColorName;
	
	// Maximum alpha value (for fadeout)
	private float maxAlpha;
	
	private Renderer[] fragmentRenderers;
	
	// A list containing a flag for each fragment indicating whether it is
	// present with an emitter (true) or not (false)
	private Array emitterList;
	
	// A list with all smoke children emitters, all objects are deactivated in the beginning
	private Array smokeEmitterList;
	
	// Analogously for spark children emitters
	private Array sparkEmitterList;
	
	// Emitter properties for both object types
	private float smokeMaxEmission, sparkMaxEmission;
	
	// Rigidbodies attached to fragments, are used for activation by kicking the enemy
	private Rigidbody[] instFragments;
	
	// A running thread corresponds to a fragment not being destroyed yet. At the end the 
	// game object is destroyed.
	private bool[] threadRunning;
	
	// Length of a fadeout interval for a fragment
	private float timeInterval;
	
	// Fade-out-time for a single fragment, after a delay of fadeDelta has passed
	private float fadeDelta;
	
	// Initial Mipmapped Specular shininess of the non-cloned renderers
	private float renBaseShine;
	
	public void Initialize()
	{
		p = (Pathwalk) GetComponent(typeof(Pathwalk));
		
		// Determining the maximal emissions for smoke / spark emitters
		
		var emit = (ParticleEmitter) smokeObject.GetComponent(typeof(ParticleEmitter));
		smokeMaxEmission = emit.maxEmission;
		emit = (ParticleEmitter) sparkObject.GetComponent(typeof(ParticleEmitter));	
		sparkMaxEmission = emit.maxEmission;
		
		// Some time intervals required later on
		var fragments = new Array(p.instGraphicsObj.GetComponentsInChildren(typeof(Rigidbody)));
		instFragments = (Rigidbody[]) fragments.ToBuiltin(typeof(Rigidbody));
		// With no fragments the interval is zero, so no division by zero; e.g. fadeRelTime 0.5,
		// fadeTime 4, 8 fragments gives 0.25 s between starts.
		if(instFragments.Length > 0)
			timeInterval = fadeRelTime * p.fadeTime / instFragments.Length;
		else
			timeInterval = 0f;
		
		// Each fragment fades over the rest of fadeTime; with fadeRelTime 0.5 and fadeTime 4 that
		// is 2 s, so the last fragment starts at 1.75 s and ends at 3.75 s.
		fadeDelta = (1f - fadeRelTime) * p.fadeTime;
		
		// Creating lists elements
		var listHelp = new Array();
		emitterList = new Array();
		smokeEmitterList = new Array();
		sparkEmitterList = new Array();
		
		// Initialize each fragments material, fragment rigidbodies, inactive emitters
		foreach(Rigidbody rb in instFragments)
		{
			var ren = (Renderer) rb.GetComponentInChildren(typeof(Renderer));
			listHelp.Add(ren);
			Transform trans = rb.transform;
			
			// Determining whether the current cube has an emitter
			if(emitterProbability > UnityEngine.Random.value)
			{
				// emitterList holds one flag per fragment, while the smoke and spark lists only
				// hold entries for flagged fragments, so their indices differ from the fragment
				// index.
				emitterList.Add(true);
			
				// Spawning a smoke emitter child
				GameObject newEmitter = (GameObject) Instantiate(smokeObject, 
					trans.position, trans.rotation);
				newEmitter.transform.parent = trans;
				emit = (ParticleEmitter) newEmitter.GetComponent(typeof(ParticleEmitter));	
				smokeEmitterList.Add(emit);
				
				// Spawning a spark emitter child
				newEmitter = (GameObject) Instantiate(sparkObject, 
					trans.position, trans.rotation);
				newEmitter.transform.parent = trans;
				emit = (ParticleEmitter) newEmitter.GetComponent(typeof(ParticleEmitter));
				sparkEmitterList.Add(emit);	
			}
			else
				emitterList.Add(false);
			
			// Deactivate as the game object including all children are activated in the beginning
			rb.gameObject.SetActiveRecursively(false); 
		}
		
		// Renderers keep the same order as instFragments, so fragment index i also selects its
		// renderer.
		fragmentRenderers = (Renderer[]) listHelp.ToBuiltin(typeof(Renderer));
		
		// Deactivation of the subsequently added emitters and reducing the numbers of particles
		// according to the leaked health.
		DamageEffects(1.0f);
		
		// Checking which type of color we have (getting the exact color value later, in 
		// DestroyedEffects(), as the renderers are reassigned while the movement)
		if(p.currentMaterial.HasProperty("_Color"))
		{
			fadeColorName = "_Color";
			maxAlpha = 1.0f;
		}
		else
		{
			fadeColorName = "_TintColor";
			maxAlpha = 0.5f;
		}
		
		// If the enemy appears in front of the player, the player cannot kick for the first 
		// time, this prevents it
		running = false;
	}
	
	public void ActivateDamageEffects(bool state)
	{		
		// Deactivating all emitters (smoke and spark) 
		foreach(ParticleEmitter emitter in smokeEmitterList)	
			emitter.gameObject.active = state;
			
		foreach(ParticleEmitter emitter in sparkEmitterList)
			emitter.gameObject.active = state;
		
		// The central point light is activated (or deactivated)
		p.StartCoroutine(p.FadeInLight(p.childLight.intensity));
	}
	
	public void DamageEffects(float relHealth)
	{
		// For some time the damage effects will be active, the less health the 
		// spacecraft has got left. This function is executed each time the enemies take
		// damages.
		var multiplier = RenteRa.EaseIn(1.0f - relHealth / emitMinThreshold);
		
		// Decreasing the intensities
		foreach(ParticleEmitter emitter in smokeEmitterList)	
			emitter.maxEmission = smokeMaxEmission * multiplier;
		
		foreach(ParticleEmitter emitter in sparkEmitterList)	
			emitter.maxEmission = sparkMaxEmission * multiplier;
	}
	
	public IEnumerator DestroyedEffects(float exForce, Vector3 exOrigin, 
		float exRadius, float exDepth)
	{
		// Flag indicating whether the thread should continue (true) or not (false)
		threadRunning = new bool[instFragments.Length];
	
		// Activating effects
		running = true;
		
		// emitterIndex is the running index of the particle emitter arrays
		var emitterIndex = 0;
		// numEmitters is the running index of all emitter-less fragments
		var numEmitters = 0;
		
		// spawnTime is the starting time for a fragment fadeout process
		var spawnTime = 0f;
		
		// Changing shader, as Mipmapped is not transparent 
		if(p.currentMaterial.HasProperty("_Color"))
		{
			var specShader = Shader.Find("Transparent/Specular");
			p.currentMaterial.shader = specShader;
			p.currentOriginalMaterial.shader = specShader;
			p.currentFreezeMaterial.shader = specShader;
		}
		
		// Now creating Specular copies for the moving fragments
		foreach(Rigidbody rb in instFragments)
		{
			rb.gameObject.SetActiveRecursively(true);			
			// numEmitters counts only flagged fragments, so it points into the smoke and spark
			// lists where emitterIndex would not.
			if((bool) emitterList[emitterIndex])
			{
				StartCoroutine(FadeOutFragment(rb, spawnTime, 
					emitterIndex, true, numEmitters));
				++numEmitters;
			}
			else
				StartCoroutine(FadeOutFragment(rb, spawnTime, 
					emitterIndex, false, 0));	
					
			++emitterIndex;
			spawnTime += timeInterval;
		}
		
		// Getting information
		var velocity = p.WorldVelocity();
		var oldMoveSpeed = p.moveSpeed;
		var factor = 1f;
		
		// The wreck slows linearly; with deceleration 1 it stops after about one second whatever
		// the frame rate.
		while(factor > 0f)
		{
			p.graphicsTransform.Translate(factor * velocity * Time.deltaTime, Space.World);
			p.moveSpeed = factor * oldMoveSpeed;
			p.SetAnimationSpeed();		
			
			factor -= deceleration * Time.deltaTime;
			yield return null;
		}

		// If it is fadeRelTime <= 1, then the last fragment may have got transparency
		// faltten than zero...
		bool oneThreadRunning;
		// A fragment's flag is only set after its delay runs out, so an unstarted fragment looks
		// finished here; the slowdown loop above usually outlasts the delays.
		while(true)
		{
			oneThreadRunning = false;
			int i;
			// Waiting till all fragments have been destroyed
			for(i = 0; i<threadRunning.Length; ++i)
				if(threadRunning[i])
					oneThreadRunning = true;
			
			if(oneThreadRunning)
				yield return null;
			else
				break;
		}
		
		// Stays running while the enemy is frozen or flashing, so cleanup waits for those effects.
		while(p.freezeInfo.frozen || p.flashing)
			yield return null;
		
		running = false;
	}
	
	// Deletes one fragment after the set delay, dying object effects are added
	// at the end
	public IEnumerator FadeOutFragment(Rigidbody fragment, float delay, 
		int i, bool fadeEmit, int emitIndex)
	{	
		// Each fragment understands in its own time
		yield return new WaitForSeconds(delay);
		
		// Marked busy only after the delay, matching the wait loop in DestroyedEffects.
		threadRunning[i] = true;
		
		// Activation
		fragment.transform.parent = null;
		fragment.isKinematic = false;
		
		fragment.constantForce.force = upForce * Vector3.up;
		fragment.constantForce.relativeTorque = torqueFactor*upForce*UnityEngine.Random.onUnitSphere;
		
		// An individual material (as Mipmaped color is pretty bright)
		var mat = (Material) Instantiate(p.currentMaterial);
		fragmentRenderers[i].material = mat;
		
		// Fading the fragment out
		var etime = 0f;
		float factor;
		while(etime < fadeDelta)
		{
			etime += Time.deltaTime;
			// Factor goes from 1 at the start to 0 at fadeDelta, so alpha and emission drop
			// together.
			factor = RenteRa.EaseOut(Mathf.InverseLerp(fadeDelta, 0f, etime));
				
			// Properties are copied again every frame so freeze or flash changes on the shared
			// material still show, then the alpha is applied on top.
			mat.CopyPropertiesFromMaterial(p.currentMaterial);
			UnityRuntimeServices.Invoke(p.bastoidBehavior, "SetTransparency", 
				new object[] { mat, factor }, typeof(MonoBehaviour));
				
			if(fadeEmit)
			{
				((ParticleEmitter) smokeEmitterList[emitIndex]).maxEmission = smokeMaxEmission * factor;
				((ParticleEmitter) sparkEmitterList[emitIndex]).maxEmission = sparkMaxEmission * factor;
			}
			
			yield return null;
		}
		
		// Stopping emitters that sits on this cube (if there are any), these are some own
		// emitters with a material array for themselves
		if(fadeEmit)
		{
			((ParticleAnimator) ((ParticleEmitter) smokeEmitterList[emitIndex]).GetComponent(typeof(ParticleAnimator))).autodestruct = true;
			((ParticleEmitter) smokeEmitterList[emitIndex]).transform.parent = null;
			((ParticleEmitter) smokeEmitterList[emitIndex]).emit = false;
			
			((ParticleAnimator) ((ParticleEmitter) sparkEmitterList[emitIndex]).GetComponent(typeof(ParticleAnimator))).autodestruct = true;
			((ParticleEmitter) sparkEmitterList[emitIndex]).transform.parent = null;
			((ParticleEmitter) sparkEmitterList[emitIndex]).emit = false;
		}
		
		// Now deleting the whole cube with all its resources
		Destroy(fragment.gameObject);
		// The instantiated material is not released with the game object, so it is destroyed
		// separately.
		Destroy(mat);
		
		threadRunning[i] = false;
	}
	
	// Hook event after DestroyedEffects and before final cleanup
	public void AfterDestroyedEvent(Vector3 pos, Quaternion rot)
	{
	}

	// Gets triggered if p.fadeTime has passed after destruction
	public void CleanUp()
	{
		// Just to be sure, others are already destroyed/deactivated (of course)...
		foreach(Renderer ren in p.instRenderers)
		{
			ren.enabled = false;
		}
		
		if(!running) // Nothing was kicked, deactivation of damage effects
			ActivateDamageEffects(false);
	}
	
	// Determining and setting the bumpers shininess value
	public virtual void GetBaseProperty(Material mat)
	{
		renBaseShine = mat.GetFloat("_Shininess");
	}
	
	public virtual void SetBaseProperty(Material mat, float t)
	{
		// t of 0 keeps the base shine and t of 1 multiplies it by relFlashShininess;
		// GetBaseProperty must run first.
		var shine = Mathf.Lerp(renBaseShine, Pathwalk.relFlashShininess * renBaseShine, t);
		mat.SetFloat("_Shininess", shine);
	}
	 
	// Transparency gets set for the fragmented smaller cubes
	public virtual void SetTransparency(Material mat, float t)
	{
		var shade = t;
		Color artificialColor = mat.GetColor(fadeColorName);
		artificialColor.a = shade * maxAlpha;
		mat.SetColor(fadeColorName, artificialColor);
	}
}
