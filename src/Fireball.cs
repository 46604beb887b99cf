/*
 * Runs a physics projectile that fades its light in, flies ahead of a rigidbody, and sweeps ahead
 * along its velocity every physics step. Enemies struck directly take damage once each and get a
 * damage-over-time object spawned at their position. The first "maze" hit splashes damage, crit
 * objects and explosion force across a sphere, while a "boundary" hit only spawns a puff. Either
 * landing calls CleanUp, which clears waiting and removes the rigidbody, so the sweeps stop and
 * the Initialize coroutine fades the light out and destroys the object. Initialize must start
 * first because it sets the attack number, interval and collider list that FixedUpdate and
 * EffectiveDamage read.
 */
using UnityEngine;
using UnityScript.Lang;
using System.Collections;

public class Fireball: MonoBehaviour
	{
	public float relDamage = 1;
	public GameObject  puff;
	public GameObject explosion;
	public float explosionRadius = 1;
	public float fragmentForce = 20;
	public float explosionDepth = 1;
	public LayerMask explosionMask;
	public GameObject fireCritObject;
	public GameObject fireEffectObject;	// spawn damage over time effect here...
	
	/// <summary>
	/// Seconds before the watchdog in Initialize destroys the fireball even if it never lands.
	/// </summary>
	public static float invokeDelay = 10.0f;
	
	int theAttackNumber;

	float theInterval;

	public Transform thisTransform;
	public Rigidbody thisRigidbody;
	public Light thisLight;
	public ParticleEmitter[] emitters;
	public TrailRenderer trail;

	bool waiting;

	/// <summary>
	/// Enemy colliders already damaged directly, so an enemy caught by several sweeps is only hit
	/// once.
	/// </summary>
	Array currentColliders;

	public LayerMask rayMask;

	public IEnumerator Initialize(float relManualInterval, int attackNumber, float fadeTime,Vector3 initialVelocity) { // called from tower fire rate...
		theAttackNumber = attackNumber;
		// Scales every damage value from this shot; e.g. relDamage 1 and relManualInterval 2 give
		// an interval of 1.
		theInterval = .5f * relDamage * relManualInterval;
		thisRigidbody.velocity = initialVelocity;
		waiting = true;	// waits for a firecrit...
		currentColliders = new Array();
		// watchdog timer
		Invoke("SelfDestruct",invokeDelay);
		float startIntensity = thisLight.intensity;
		float elapsedTime = 0;
		float myPower;
		while(elapsedTime < fadeTime) {
			elapsedTime+= Time.deltaTime;
			// Rises from 0 to 1 over fadeTime, so the light grows from zero up to its starting
			// intensity.
			myPower = Mathf.InverseLerp(0,fadeTime,elapsedTime);
			thisLight.intensity = startIntensity*myPower;
			yield return null;
			}
		while(waiting) yield return null;	// wait for firecrit or other event;
		elapsedTime = 0;
		while(elapsedTime < fadeTime) {
			elapsedTime+= Time.deltaTime;
			// Reversed bounds make the power fall from 1 to 0, fading the light back out.
			myPower = Mathf.InverseLerp(fadeTime,0,elapsedTime);
			thisLight.intensity = startIntensity*myPower;
			yield return null;
			}

		SelfDestruct();
		}
	
	public void CleanUp(Vector3 impactPoint) { // called by self...
		waiting = false;
		thisTransform.position = impactPoint;
		// Unparenting emitters and trail with autodestruct set lets them finish on their own once
		// the fireball object is destroyed.
		foreach(ParticleEmitter emitter in emitters) {
			((ParticleAnimator)emitter.GetComponent(typeof(ParticleAnimator))).autodestruct = true;
			emitter.transform.parent = null;
			emitter.emit = false;
			}
		trail.autodestruct = true;
		trail.transform.parent = null;
		// Without a rigidbody the check in FixedUpdate fails, so no further hits are processed.
		Destroy (thisRigidbody);
		}
	
	public void SelfDestruct() {
		Destroy(gameObject);
		}
	
	public void FixedUpdate() {
		if(thisRigidbody) {
			// Covers one and a half steps of travel, e.g. speed 20 with a 0.02 s step gives 0.6
			// units.
			float lookAheadDistance = 1.5f*Time.deltaTime*thisRigidbody.velocity.magnitude;
			RaycastHit[] hits = Physics.RaycastAll(thisTransform.position,thisRigidbody.velocity,lookAheadDistance,rayMask.value);
			int hitLength = hits.Length;

			for(int i = 0; i < hitLength; i++) {
				RaycastHit hit = hits[i];
				if(hit.collider)
					if(hit.collider.CompareTag("enemy")) {
						bool isIncident = false;
						// check for multiple hits on the same one
						foreach (Collider previous in currentColliders) {
							if(previous == hit.collider) isIncident = true;
							}
						if(!isIncident) {
							currentColliders.Add (hit.collider);
							Pathwalk someWalk = (Pathwalk)hit.collider.GetComponent(typeof(Pathwalk));
							if(someWalk.objectAlive) {
								float velocityMagnitude = thisRigidbody.velocity.magnitude;
								// Guards the division that normalises the velocity.
								if(velocityMagnitude > Mathf.Epsilon) {
									var nVector = (thisRigidbody.velocity/velocityMagnitude);
									// Impulse is mass times speed, applied one unit back from the
									// enemy against the direction of travel.
									someWalk.ApplyDamage(EffectiveDamage(someWalk),thisRigidbody.mass*velocityMagnitude,
										someWalk.thisTransform.position-nVector,0,explosionDepth);
									Instantiate(fireEffectObject,someWalk.thisTransform.position,Quaternion.identity);	// Damage over time effect
									}
								}
							}
						}
					else if((hit.collider.CompareTag("maze"))&&(waiting)) { // explode 
						// fire splashes onto ground!
						var hitColliders = Physics.OverlapSphere(hit.point+fireTowerScript.aimerOffset*Vector3.up,explosionRadius,explosionMask.value);	// look at all the colliders in the radius
				        // Only reached while waiting, so only the first ground hit splashes.
				        for (int hitIndex = 0; hitIndex < hitColliders.Length; hitIndex++) {
							if(hitColliders[hitIndex].CompareTag("enemy")) {
				            	Pathwalk someWalk = (Pathwalk)hitColliders[hitIndex].GetComponent(typeof(Pathwalk));
								if(someWalk.objectAlive) {
									var segmentDamage = EffectiveDamage(someWalk);
									someWalk.Explosion(segmentDamage,fragmentForce,hit.point,explosionRadius,explosionDepth);
									var newObj = (GameObject) Instantiate(fireCritObject,someWalk.thisTransform.position,Quaternion.identity);
									fireCriticalScript critScript = ((fireCriticalScript)newObj.GetComponent(typeof(fireCriticalScript)));
									critScript.Initialize(someWalk,segmentDamage);
									}
								}
							else if((hitColliders[hitIndex].rigidbody)&&(!hitColliders[hitIndex].rigidbody.isKinematic)) 
								hitColliders[hitIndex].rigidbody.AddExplosionForce(mechBastoidBehavior.impulseModifier*fragmentForce,hit.point,explosionRadius,explosionDepth,ForceMode.Impulse);
				    		}
						Instantiate(explosion,hit.point,Quaternion.identity);
						// kaboom!!!
						CleanUp(hit.point);	// this is the splash event!
						}
					else if(hit.collider.CompareTag("boundary")&&(waiting)) {
						Instantiate(puff,hit.point,Quaternion.identity);
						CleanUp(hit.point);	// this is the splash event!
						}
		
				}
			}
		}
	
	/// <summary>
	/// Indexes the damage matrix by enemy damageNumber and attack number, e.g. numTowers 5,
	/// damageNumber 2 and attack 3 give index 13. An interval of 0.5 times a matrix value of 6
	/// gives 3, and any result is raised to at least 1.
	/// </summary>
	public int EffectiveDamage(Pathwalk walk) {
		int theIndex = sceneControllerScript.numTowers*walk.damageNumber+theAttackNumber;  // defined on init...
		return Mathf.Max(1,Mathf.RoundToInt(theInterval*(Damage.damageMatrix[theIndex])));	// not dependent on velocity!
		}
	}
