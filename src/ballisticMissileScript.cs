/*
 * Drives a homing missile. Start fades in its lights and engine sound, shakes the camera, and runs
 * SeekTarget, which on every fixed step raises speedFactor, moves the missile forward and, once
 * launchComplete is set, steers it. Steering follows fpsTransform in first-person view and
 * otherwise aims at a predicted intercept with theTarget. When no live target is left, dir turns
 * negative and SelfDestruct is scheduled for the moment speed reaches zero; AssignNewTarget can
 * cancel this. DestroyMissile starts one teardown coroutine that applies explosion damage on a
 * hit, fades the lights out, and waits for the silo return and charge fade before destroying the
 * object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ballisticMissileScript : transparencyControl {
	
	/// <summary>
	/// Top speed in units per second, reached when speedFactor is 1. RotateWithPrediction also
	/// compares it with the target's speed.
	/// </summary>
	public float finalVelocity = 4;
	/// <summary>
	/// Set only by InitializeMissile, which must run before Start because Start reads
	/// thisTransform.position.
	/// </summary>
	[HideInInspector] public Transform thisTransform;
	
	public float relRotationSpeed = 0.5f;
	/// <summary>
	/// Exponent applied to speedFactor so that steering stays weak at low speed. For example,
	/// speedFactor 0.5 with rotPow 4 gives 0.0625.
	/// </summary>
	public float rotPow = 4;
	/// <summary>
	/// Rate at which speedFactor changes per second. With accel 1, going from 0 to 1 takes one
	/// second.
	/// </summary>
	public float accel = 1;
	public float launchTime = 1;
	public float launchHeight = 1;
	
	[HideInInspector] public bool launchComplete;
	/// <summary>
	/// Fraction of sceneControllerScript.transitionTime that GoBackToSilo waits before switching
	/// views.
	/// </summary>
	public float relReturnDelay = 0.25f;
	private Pathwalk theTarget;
	
	public ParticleEmitter smokePartEmit;
	public ParticleEmitter firePartEmit;
	private float originalIntensity;
	private float headOrigIntensity;
	private float tailOrigIntensity;
	private float origVolume;
	public GameObject shockwave;
	public GameObject explosion;
	public float explosionRadius = 2;
	public float explosionDepth = 1;
	public float fragmentForce = 50;
	public float shakeVelocity = 12;
	public float shakeTime = 1.5f;
	public GameObject destructExplosion;

	public float relLaunchShake = 0.1f;
	
	public Light headLight;
	public Light tailLight;
	public Transform cameraMarker;
	public Transform rotatingTransform;
	public float maxRotatingRate = 100;
	public LayerMask explosionMask;
	
	/// <summary>
	/// Kept in 0..1 by the clamp in SeekTarget. It scales travel speed, spin, particle emission and
	/// steering strength.
	/// </summary>
	private float speedFactor = 0;
	/// <summary>
	/// Set to +1 to accelerate and -1 to slow toward the scheduled self-destruct.
	/// </summary>
	private float dir;
	
	private float smokeMinEmission;
	private float smokeMaxEmission;
	private float fireMinEmission;
	private float fireMaxEmission;
	
	/// <summary>
	/// Makes sure at most one SelfDestruct Invoke is pending at a time.
	/// </summary>
	private bool destroyInvoked;
	
	public float chargeFadeRate = 2;
	
	/// <summary>
	/// Static, so it is shared by every missile. The newest FadeCharge call from any missile stops
	/// all older fade loops.
	/// </summary>
	static public int fadeChargeIndex = 0;
	/// <summary>
	/// The round at Start. Retargeting and the silo return only happen while the scene is still in
	/// this round.
	/// </summary>
	private int launchRound;
	
	private bool fpsView;
	private bool alive;
	
	public AudioClip explosionSound;
	public float explosionRolloff = 0.5f;
	private AudioSource towerAudio;
	/// <summary>
	/// Incremented by each Launch call, so an older fade loop exits as soon as a newer one starts.
	/// </summary>
	private int launchIndex;
	private int fpsViewIndex;
	private bool goingBackToSilo;
	private bool fadingOutCharge;
	
	public void InitializeMissile(){
		thisTransform = gameObject.transform;
	}
	
	public override void Awake () {
		
	}
	
	public IEnumerator Start () {
		alive = true;
		launchIndex = 0;
		fpsView = false;
		
		// The emission range is captured here because SeekTarget later overwrites maxEmission by
		// interpolating between these values.
		smokeMaxEmission = smokePartEmit.maxEmission;
		smokeMinEmission = smokePartEmit.minEmission;
		fireMaxEmission = firePartEmit.maxEmission;
		fireMinEmission = firePartEmit.minEmission;
		
		headOrigIntensity = headLight.intensity;
		tailOrigIntensity = tailLight.intensity;
		
		// Lights and volume start at zero so that Launch(true) can fade them in.
		headLight.intensity = 0;
		tailLight.intensity = 0;
		
		towerAudio = GetComponent<AudioSource>();
		origVolume = towerAudio.volume;
		towerAudio.volume = 0;
		
		speedFactor = 0;
		dir = 1;
		theTarget = enemyListScript.lastEnemy;
		destroyInvoked = false;
		launchComplete = false;
		goingBackToSilo = false;
		fadingOutCharge = false;
		
		launchRound = sceneControllerScript.currentRound;
		
		CameraShake.cs.StartCoroutine(CameraShake.cs.ShakeCamera (cameraMarker.position, launchTime, relLaunchShake*shakeVelocity));
		StartCoroutine(Launch(true));
		StartCoroutine(SeekTarget());

		// Polls on each fixed step until the missile has climbed past launchHeight. Before that,
		// triggers and steering are ignored.
		float remainingHeight = launchHeight - thisTransform.position.y;
		while(remainingHeight > 0){
			remainingHeight = launchHeight - thisTransform.position.y;
			yield return new WaitForFixedUpdate ();
		}
		launchComplete=true;
	}
	
	public void OnTriggerEnter (Collider other) {
		if(launchComplete){
			// Because && binds tighter than ||, !fpsView gates only the tower case. Enemy, maze or
			// tower contact explodes with damage. Plane, boundary or a first-person projectile
			// destroys the missile without damage.
			if(other.CompareTag("enemy") || other.CompareTag("maze") || !fpsView && other.CompareTag("tower"))
				DestroyMissile(true);
			else if(other.CompareTag("plane") || other.CompareTag("boundary") || fpsView && other.CompareTag("projectile")){
				DestroyMissile(false);
			}
		}
	}
	
	/// <summary>
	/// inOrOut false swaps the InverseLerp endpoints to fade down. For example, with launchTime 1
	/// and launchLerp 0.25, InverseLerp(1,0,0.25) gives 0.75 before easing.
	/// </summary>
	public IEnumerator Launch (bool inOrOut) {
		float startTime;
		float endTime;
		if(inOrOut){			
			startTime = 0;
			endTime = launchTime;
		}
		else{
			startTime = launchTime;
			endTime = 0;
		}
		
		launchIndex++;
		int thisIndex = launchIndex;
		
		float launchLerp = 0;
		float tempIntensity = 0;
		
		while (launchLerp < launchTime && thisIndex==launchIndex){
			launchLerp += Time.deltaTime;
			tempIntensity = RenteRa.EaseIn(Mathf.InverseLerp(startTime,endTime,launchLerp));
			headLight.intensity = headOrigIntensity*tempIntensity;
			tailLight.intensity = tailOrigIntensity*tempIntensity;
			towerAudio.volume = origVolume*tempIntensity;
			yield return null;
		}
	}
	public IEnumerator SeekTarget () {
		float rotationPower;
		
		while (alive) {
			// For example, speedFactor 0.8 with rotPow 4 gives about 0.41 as the blend weight or
			// speed multiplier.
			rotationPower = Mathf.Pow(speedFactor,rotPow);
			
			if (launchComplete){
				if(fpsView){
					thisTransform.rotation = Quaternion.Lerp(thisTransform.rotation,fpsTransform.rotation,rotationPower);
					// Rebuilding the rotation from the forward vector alone with the default up
					// axis removes any roll picked up from the lerp.
					thisTransform.rotation = Quaternion.LookRotation(thisTransform.TransformDirection(Vector3.forward));
				}else if (theTarget){
					if(theTarget.objectAlive){
						RotateWithPrediction(relRotationSpeed*rotationPower*finalVelocity);
					} else {
						AssignNewTarget();
					}
				} else {
					AssignNewTarget();
				}
			}
		
			rotatingTransform.Rotate(speedFactor*maxRotatingRate*Vector3.up*Time.deltaTime);			
			thisTransform.Translate(speedFactor*finalVelocity*Time.deltaTime*Vector3.forward);
			
			smokePartEmit.maxEmission = Mathf.Lerp(smokeMinEmission,smokeMaxEmission,speedFactor);
			firePartEmit.maxEmission = Mathf.Lerp(fireMinEmission,fireMaxEmission,speedFactor);
			
			// With dir -1 the missile slows, and the clamp holds speedFactor at 0, where
			// SelfDestruct is due to fire.
			speedFactor+=Time.deltaTime*accel*dir;
			speedFactor = Mathf.Clamp01(speedFactor);
			yield return new WaitForFixedUpdate ();
		}
	}
	
	public void SelfDestruct () {
		DestroyMissile (false);
	}

	public void DestroyMissile (bool targetHit) {
		// The alive check lets only the first call do anything. Clearing alive also ends the
		// SeekTarget loop, and CancelInvoke drops any pending SelfDestruct.
		if(alive){
			alive = false;
			CancelInvoke ();
			StartCoroutine(DestroyMissileRoutine(targetHit));
		}
	}
	
	public IEnumerator DestroyMissileRoutine(bool targetHit){
		ballisticSiloScript.RemoveMissile(this);
		
		// While the game is paused, all effects are skipped and the object is destroyed at once.
		if(!sceneControllerScript.paused){
			Destroy (collider);
			
			for (int i=0; i < towerRenderers.Length; i++)
				towerRenderers[i].enabled = false;
			
			// The emitters are detached and stop emitting, so existing particles outlive the
			// missile and autodestruct removes them later.
			smokePartEmit.GetComponent<ParticleAnimator>().autodestruct=true;
			smokePartEmit.emit = false;
			smokePartEmit.transform.parent = null;
			
			firePartEmit.GetComponent<ParticleAnimator>().autodestruct=true;
			firePartEmit.emit = false;
			firePartEmit.transform.parent = null;
			
			if(targetHit){
				Collider[] hitColliders = Physics.OverlapSphere(thisTransform.position, explosionRadius, explosionMask.value);
				
				for (int i = 0; i < hitColliders.Length; i++){
					if(hitColliders[i].CompareTag("enemy")){
			            Pathwalk enemy = hitColliders[i].GetComponent<Pathwalk>();
			            if (enemy.objectAlive) {
							// Flat index into Damage.damageMatrix. For example, numTowers 5,
							// damageNumber 2 and attackNumber 3 give 13.
							int damageSum = sceneControllerScript.numTowers * enemy.damageNumber + attackNumber;
			                enemy.Explosion (Damage.damageMatrix[damageSum], fragmentForce, thisTransform.position, explosionRadius, explosionDepth);
			            }
					}else if (hitColliders[i].rigidbody && !hitColliders[i].rigidbody.isKinematic){
		                hitColliders[i].rigidbody.AddExplosionForce(mechBastoidBehavior.impulseModifier*fragmentForce, 
															   		thisTransform.position, explosionRadius, explosionDepth,ForceMode.Impulse); 
	            	}
				}
				
				Instantiate (shockwave, thisTransform.position, Quaternion.identity);
				Instantiate (explosion, thisTransform.position, Quaternion.identity);
				Vector3 soundSocurce = thisTransform.position + thisTransform.TransformDirection(Vector3.forward);
				sceneControllerScript.PlayAudioClip (explosionSound, soundSocurce, 1.0f, explosionRolloff);
				CameraShake.cs.StartCoroutine(CameraShake.cs.ShakeCamera (cameraMarker.position, shakeTime, shakeVelocity));
			} else Instantiate (destructExplosion, thisTransform.position, Quaternion.identity);
			
			// Both coroutines set flags that the loop below waits on before the object is
			// destroyed.
			if(fpsView){
				StartCoroutine(GoBackToSilo(sceneControllerScript.fpsViewIndex));
				StartCoroutine(FadeCharge(false));
			}
			
			yield return StartCoroutine (Launch (false));
			while (goingBackToSilo || fadingOutCharge){
				yield return null;
			}
		}
		
		Destroy (gameObject);
		yield break;
	}
	
	/// <summary>
	/// After the delay, first-person view is re-entered only if it is the same view session
	/// (callIndex), the same round, and the game is still playing.
	/// </summary>
	public IEnumerator GoBackToSilo (int callIndex) {
		goingBackToSilo = true;
		yield return new WaitForSeconds(relReturnDelay*sceneControllerScript.transitionTime);
		
		if(sceneControllerScript.fpsView && sceneControllerScript.playing && 
			launchRound == sceneControllerScript.currentRound && callIndex == sceneControllerScript.fpsViewIndex){
			sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.ExitFirstPersonView());
			sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.EnterFirstPersonView(-1));		
		}
		goingBackToSilo = false;
	}
	
	/// <summary>
	/// Solves |relativePos + v·t| = finalVelocity·t for the intercept time t. Dividing by (vt² −
	/// vm²) gives t² + b·t + c = 0, and 0.5·(√d − b) is its positive root. The missile then aims at
	/// the target's position after t.
	/// </summary>
	public void RotateWithPrediction (float rotationSpeed) {
		Vector3 relativePos = theTarget.thisTransform.position - thisTransform.position;
		Vector3 newDirection = relativePos;
		
		if(finalVelocity > theTarget.currentSpeed){
			float a = 1/(Mathf.Pow(theTarget.currentSpeed,2)-Mathf.Pow(finalVelocity,2));
			Vector3 theTargetVelocity = theTarget.WorldVelocity();
			float b = 2*a*Vector3.Dot(relativePos,theTargetVelocity);
			float c = a*relativePos.sqrMagnitude;
			float d = Mathf.Pow(b,2)-4*c;
			
			if(d > 0)
				newDirection += 0.5f*(Mathf.Sqrt(d)-b)*theTargetVelocity;
		}
		
		// LookRotation would fail on a near-zero direction, so the step is skipped.
		if(newDirection.sqrMagnitude < 0.001f) return;
		
		thisTransform.rotation = Quaternion.Lerp(thisTransform.rotation,Quaternion.LookRotation(newDirection), rotationSpeed*Time.deltaTime);
	}
	
	/// <summary>
	/// Switches to the most recent enemy only in the launch round and only if it is alive. This
	/// restores acceleration and cancels a pending self-destruct. Otherwise the missile starts
	/// winding down.
	/// </summary>
	public void AssignNewTarget() {
		if(enemyListScript.lastEnemy && launchRound == sceneControllerScript.currentRound){
			if(enemyListScript.lastEnemy.objectAlive){
				theTarget = enemyListScript.lastEnemy;
				dir = 1;
				if(destroyInvoked){
					destroyInvoked = false;
					CancelInvoke ();
				}
			}
			else
				InvokeDestroyMissile ();
		}
		else
			InvokeDestroyMissile ();
	}
	
	public void InvokeDestroyMissile () {
		dir = -1;
		theTarget = null;
		if(!destroyInvoked){
			destroyInvoked = true;
			// The time for speedFactor to fall to 0 at rate accel. For example, 0.6 / 1.2 = 0.5
			// seconds.
			float dtmRelTime = speedFactor/accel;
			Invoke("SelfDestruct", dtmRelTime);
		}
	}
	
	/// <summary>
	/// state true raises angleIndicatorScript.chargeLevel toward 1, and false lowers it while
	/// setting fadingOutCharge for DestroyMissileRoutine. Either loop stops early if first-person
	/// view ends or a newer call begins.
	/// </summary>
	public IEnumerator FadeCharge (bool state) {
		fadeChargeIndex++;
		int chargeFadeIndex = fadeChargeIndex;
		float tempChargeLevel = angleIndicatorScript.chargeLevel;
		
		if(state){
			while (tempChargeLevel < 1 && chargeFadeIndex == fadeChargeIndex && sceneControllerScript.fpsView){
				
				tempChargeLevel += chargeFadeRate*Time.deltaTime;
				angleIndicatorScript.chargeLevel = Mathf.Clamp01(tempChargeLevel);
				yield return null;
			}
		}else{
			fadingOutCharge = true;
			while (tempChargeLevel > 0 && chargeFadeIndex == fadeChargeIndex && sceneControllerScript.fpsView){
				tempChargeLevel -= chargeFadeRate*Time.deltaTime;
				angleIndicatorScript.chargeLevel = Mathf.Clamp01(tempChargeLevel);
				yield return null;
			}
			fadingOutCharge = false;
		}
		yield break;
	}
	
	public override void EnterFirstPersonView () {
		// Records the view session number in fpsViewIndex, then starts the charge fade-in.
		fpsViewIndex = sceneControllerScript.fpsViewIndex;
		fpsView = true;
		StartCoroutine(FadeCharge(true));
	}
	
	public void ExitFirstPersonView () {
		fpsView = false;
	}

}
