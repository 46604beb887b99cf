using UnityEngine;
using System.Collections;

[System.Serializable]
public class turretTowerScript : basicTowerScript
{
	public float explosionForce = 10;
	public float explosionDepth = 0;
	public float restDelay = 5; //delay between the finish of one pursuit and the start of the next

	public float shakeVelocity = 0.5f;
	public float shakeTime = 0.2f;
	
	public GameObject topCollider;
	public Transform gun;
	public Transform ghost;
	public Transform gunGraphics;
	
	public Vector3 recoilPos = new Vector3 (0, 0, 0.05f) * -1;
	public Vector3 recoilScale = new Vector3(0.85f, 1, 1);
	public float recoilRelTime = 0.5f; // duration of recoil animation relative to the shooting delay
	
	public Transform[] shotMarkers;
	public LayerMask rayMask;
	public GameObject sparks;
	public GameObject trail;
	public GameObject fpsTrail;
	
	public static float minIdleAngVel = 1;
	public static float minAttackAngVel = 2;
	public static float maxAngVel = 4.5f;
	public static float relAngVel = 1.5f;
	
	public bool isUpgrade;
	public accelLookScript accelLookInstance;
	public AudioSource towerAudio;
	
	Pathwalk lastEnemy;
	bool fpsControls;
	
	Pathwalk previousTarget;
	int fireWhenReadyIndex;
	int lockOnTargetIndex;
	int idleIndex;
	int manualControlIndex;
	
	bool attacking;
	float currentRestDelay;
	
	Pathwalk manualTarget;
	RaycastHit manualHit;
	bool manualBool;
	
	int numShotMarkers;
	int animateGunGraphicsIndex;
	
	public IEnumerator Start()
	{
		// Start clears fpsControls first so towers placed after the mouse was locked at a level's
		// end do not begin in first person.
		enemyList = new UnityScript.Lang.Array();
		//just in case the mouse was locked too close to the end of the last level
		//without this line, towers not yet placed would go into first person view on start-up
		fpsControls = false;
			
		//for post-upgrade towers
		//the original tower is the gun rotation during the wave it was upgraded
		//needs to happen before fireWhenReady() and lockOntoTarget() called
		if(isUpgrade)
			gun.localRotation = upgradeButtonScript.lastLocalRotation;
		
		fireWhenReadyIndex = 0;
		lockOnTargetIndex = 0;
		idleIndex = 0;
		
		//make sure tower starts at idle, in case wave ends in the middle of an attack
		manualControlIndex = 0;
		attacking = false;

		manualBool = false;
		currentRestDelay = 0;
		
		numShotMarkers = Mathf.Max (1, shotMarkers.Length);
		animateGunGraphicsIndex = 0;

		UpdateTargets ();
		yield return null; 
		
		// The rest delay takes effect only after the first frame, so the first Idle from
		// UpdateTargets uses 0.
		currentRestDelay = restDelay;
	}
	
	public IEnumerator LockOnTarget (bool attackOrLook, int callIndex)
	{
		Pathwalk bestTarget;
		float idealAngularVelocity;
		float turningTime = 0;
		
		//picks what gun will head towards depending on whether tower is attacking
		if(attackOrLook){
			bestTarget = lastEnemy;
			idealAngularVelocity = minAttackAngVel;
		}
		else{
			bestTarget = enemyListScript.lastEnemy;	
			idealAngularVelocity = minIdleAngVel;
		}
		
		if(bestTarget){
			if(bestTarget.objectAlive){
				Vector3 targetVelocity;
				float distance = (bestTarget.thisTransform.position - gun.position).magnitude;
				
				//this protects the function from breaking in the above stages
				if(distance > float.Epsilon){

					//count is how gun will target enemy if player's control fails 
					//and controls passed back to this function
					ghost.LookAt(bestTarget.thisTransform);
	
					//how far it has to go in angular terms is determined
					float angularDistance = RenteRa.EaseOut(RenteRa.oneOverOneEighty * Quaternion.Angle(gun.localRotation,ghost.localRotation));
					
					//lower idealAngularVelocity to slow down attacks
					//the higher the number the faster the turning time is
					float curAngularVelocity = bestTarget.currentSpeed/distance;
			
					//the larger the value of relationship, the faster the rotation speed (angular velocity) is
					float towerRelAngular = Mathf.Clamp(relAngVel*curAngularVelocity,idealAngularVelocity,maxAngVel);

					//else part deals with enemies with erratic speeds
					targetVelocity = gun.InverseTransformDirection(bestTarget.WorldVelocity());

					// Positive local z means the enemy moves along the gun's forward axis, so the
					// tower and enemy rates are summed to shorten the turn.
					if(targetVelocity.z > 0){
						turningTime = Mathf.PI*angularDistance/(curAngularVelocity + towerRelAngular); 
					}
					else{
					
						float change_Velocity = (towerRelAngular - curAngularVelocity)/towerRelAngular;
						
						//it applies when the angular velocity of enemy is not erratic
						//when the angular velocity of enemy is erratic, then the latter applies
						
						if(change_Velocity > angularDistance){
							// Here towerRelAngular is at least idealAngularVelocity and
							// curAngularVelocity may exceed it, so the divisor can be zero or
							// negative and turningTime follows it.
							turningTime = Mathf.PI*angularDistance/(towerRelAngular - curAngularVelocity); 
						}
						else{	
							// The long way round covers 2 - angularDistance of a half-turn, e.g.
							// 0.25 becomes 1.75, at the combined rate.
							turningTime = Mathf.PI*(2-angularDistance)/(towerRelAngular + curAngularVelocity);
						}
					}

				}
				else{
					// A target sitting on the gun's position gets a negative turning time, so the
					// eased turn is skipped and the gun goes straight to tracking.
					turningTime = -1;
				}	
			
				float inverseTurningTime = 0;
			
				// Loops advance only while this call's index is still current; bumping
				// lockOnTargetIndex from AutoControl or MouseLook ends this coroutine on its next
				// step without stopping it directly.
				while(inverseTurningTime < turningTime && !fpsControls && callIndex == lockOnTargetIndex){
					if(bestTarget){
						if(bestTarget.objectAlive){
							inverseTurningTime += Time.deltaTime;
							float linearInterp = Mathf.InverseLerp(0,turningTime,inverseTurningTime);

						    // The prediction horizon shrinks to zero as the turn completes, so the
						    // lead is largest at the start and ends aimed at the current position.
						    towerInfo.AimUsingPrediction(ghost,bestTarget,turningTime*RenteRa.EaseIn(1 - linearInterp));
	
							gun.localRotation = Quaternion.Lerp(gun.localRotation, ghost.localRotation, RenteRa.EasyEase(linearInterp));
							yield return new WaitForFixedUpdate();
						}
						else{
							if(!attackOrLook)
								StartCoroutine(Idle(true, idleIndex));
							yield break;
						}
					}
					else{
						if(!attackOrLook)
							StartCoroutine(Idle(true, idleIndex));
						yield break;
					}
				}
				
				//player just didn't click, but waited for gun to come about
				if(attackOrLook && !fpsControls && callIndex == lockOnTargetIndex)
					StartCoroutine(FireWhenReady(fireWhenReadyIndex));
			}
			else{
				if(!attackOrLook)
					StartCoroutine(Idle(true, idleIndex));
				yield break;
			}
		}
		else{
			if(!attackOrLook)
				StartCoroutine(Idle(true, idleIndex));
			yield break;
		}
		
		// After the eased turn the gun snaps to the target each fixed step until the index changes
		// or the target dies.
		while(!fpsControls && callIndex == lockOnTargetIndex){
			if(bestTarget){
				if(bestTarget.objectAlive){
					gun.LookAt(bestTarget.thisTransform);
					yield return new WaitForFixedUpdate();
				}
				else{
					if(!attackOrLook)
						StartCoroutine(Idle(true, idleIndex));
					yield break;
				}
			}
			else{
				if(!attackOrLook)
					StartCoroutine(Idle(true, idleIndex));
				yield break;
			}
		}
	}
	
	public IEnumerator FireWhenReady (int callIndex)
	{
		//small wait to see if there is any chance the shot can take place
		yield return new WaitForFixedUpdate();
		
		// Attack is awaited, so at most one shot cycle runs per FireWhenReady call; without a
		// target it polls every fixed step.
		while(!fpsControls && callIndex == fireWhenReadyIndex){
			if(lastEnemy){
				
				if(lastEnemy.objectAlive && !attacking){
					yield return StartCoroutine(Attack());}
				else
					yield return new WaitForFixedUpdate();
			}
			else
				yield return new WaitForFixedUpdate();
		}
	}
	
	public override void MouseLook(bool state){
		// Repeat calls with the same state return early, so indices are not bumped and coroutines
		// not restarted twice.
		if(!(fpsControls == state)){ //safety just in case this case is called more than once in a row
			fpsControls = state;
			accelLookInstance.MouseLook(state);
			// Bumping manualControlIndex ends any running ManualControl and ClickToExit loops
			// whichever way the state changes.
			manualControlIndex++;
			
			if(state){
				//increments to break out of the manual control and automatic control
				lockOnTargetIndex++;
				fireWhenReadyIndex++;
				idleIndex++;
				
				StartCoroutine(ClickToExit(manualControlIndex));
				StartCoroutine(ManualControl(manualControlIndex));
			}
			else
				AutoControl(false);
		}
	}
	
	public IEnumerator ManualControl ( int callIndex )
	{
		angleIndicatorScript.ai.StartOscillateCharge();
		
		while(fpsControls && callIndex == manualControlIndex){
			// The press that also requests exit is not treated as a shot.
			if(Input.GetButton("Fire1") && !(Input.GetButtonDown("Fire1") && accelLookScript.exit)
			&& manualBool && !attacking && !sceneControllerScript.paused){
				yield return StartCoroutine(ManualAttack());
			}
			else
				yield return null;
		}
	}
	
	public IEnumerator ClickToExit ( int callIndex )
	{	
		//turn it off while the player is in first person view
		int templeayer = topCollider.layer;
		// Layer 2 is Unity's Ignore Raycast layer, so the camera ray passes through this tower's
		// own top while in first person.
		topCollider.layer = 2;
		
		while(fpsControls && callIndex == manualControlIndex){
			manualBool = Physics.Raycast(sceneControllerScript.CameraRay(), out manualHit, 100, rayMask.value);

			if(manualBool){
				if(manualHit.collider.CompareTag("enemy")){
					manualTarget = manualHit.collider.GetComponent<Pathwalk>();
					
					if(manualTarget.objectAlive)
						angleIndicatorScript.ai.LockOnTarget(manualTarget);
					else{
						manualTarget = null;
						angleIndicatorScript.ai.LockLost();
					}
				}
				else{
					manualTarget = null;
					angleIndicatorScript.ai.LockLost();
				}
			}
			else{
				manualTarget = null;
				angleIndicatorScript.ai.LockLost();
			}

			if(Input.GetButtonDown("Fire1") && accelLookScript.exit)
				sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.ExitFirstPersonView());
			
			yield return null;
		}

		// Clear the lock when leaving so the indicator does not keep the last enemy.
		manualTarget = null;
		angleIndicatorScript.ai.LockLost();
		
		//turned back on when the player exits
		topCollider.layer = templeayer;
	}
	
	public IEnumerator ManualAttack ()
	{
		attacking = true;
		
		angleIndicatorScript.ai.StartCoroutine(angleIndicatorScript.ai.UpdateCharge(Damage.attackInterval[attackNumber]));
		
		//shake camera in direction
		CameraShake.cs.StartCoroutine(CameraShake.cs.ShakeCamera(fpsTransform.position, shakeTime, shakeVelocity));
		towerAudio.PlayOneShot(towerAudio.clip);
		
		//make the gun trails
		for(var i = 0;i < shotMarkers.Length;i++)
			Instantiate(fpsTrail, shotMarkers[i].position, shotMarkers[i].rotation);	
		
		//bit of sparks for immersion, and so player sees where the ray is coming from
		towerInfo.PerfectSparks(sparks,manualHit);
		
		if(manualTarget && manualTarget.objectAlive){
			Vector3 worldGunForward = gun.TransformDirection(Vector3.forward);
			
			//enemy damaged via his little code, remember to add player weapon strength
			int index = sceneControllerScript.numTowers * manualTarget.damageNumber + attackNumber;
			manualTarget.ApplyDamage(Damage.damageMatrix[index],explosionForce,
									manualTarget.thisTransform.position-worldGunForward,0,explosionDepth);	
		}
		
		yield return StartCoroutine(WaitForShotTime(Damage.attackInterval[attackNumber]));
		
		attacking = false;
	}
	
	public IEnumerator WaitForShotTime(float duration){
		float elapsedTime = 0;
		
		while(elapsedTime < duration){
			elapsedTime += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
	}
	
	public IEnumerator AnimateGunGraphics(float duration){
		// Starting a new recoil bumps the index so an older animation stops writing the gun
		// transform.
		int animateNumber = ++animateGunGraphicsIndex;
		
		float elapsedTime = 0;
		float inverseDuration;
		float animFraction;
		
		while(elapsedTime < duration && animateNumber == animateGunGraphicsIndex){
			elapsedTime += Time.deltaTime;
			inverseDuration = Mathf.InverseLerp(0, duration, elapsedTime);
					
			animFraction = RenteRa.Envelope(inverseDuration);
			
			//small recoil
			
			gunGraphics.localPosition = Vector3.Lerp(Vector3.zero, recoilPos, animFraction);
			gunGraphics.localScale = Vector3.Lerp(Vector3.one, recoilScale, animFraction);
				
			yield return null;
		}
	}

	public IEnumerator Attack ()
	{		
		Vector3 worldGunPosition = Vector3.zero;
		for(var i = 0;i < shotMarkers.Length;i++)
			worldGunPosition += shotMarkers[i].position;
		
		// Divides by numShotMarkers, not shotMarkers.Length, so an empty marker array gives zero
		// instead of dividing by zero.
		worldGunPosition /= numShotMarkers; 
		Vector3 worldGunForward = gun.TransformDirection(Vector3.forward);
		
		Ray ray = new Ray(worldGunPosition,worldGunForward);
		RaycastHit raycastHit;
		
		// Only a hit whose collider is tagged enemy can fire; anything else in rayMask in front
		// blocks the shot.
		if(Physics.Raycast(ray,out raycastHit,100,rayMask.value) && raycastHit.collider.CompareTag("enemy")){
			Pathwalk hitEnemy = raycastHit.collider.GetComponent<Pathwalk>();
			
			//enemy is not already destroyed
			if(hitEnemy.objectAlive){
				
				// Set only after a confirmed hit, so a missed ray lets FireWhenReady retry on the
				// next step.
				attacking = true;
				towerAudio.PlayOneShot(towerAudio.clip);
				
				//gun trails
				for(var i = 0;i < shotMarkers.Length;i++)
					Instantiate(trail, shotMarkers[i].position, shotMarkers[i].rotation);
				
				towerInfo.PerfectSparks(sparks,raycastHit);
			
				//enemy damaged via his little code, remember to add player weapon strength
				int index = sceneControllerScript.numTowers * hitEnemy.damageNumber + attackNumber;
				hitEnemy.ApplyDamage(Damage.damageMatrix[index], explosionForce, hitEnemy.thisTransform.position-worldGunForward,0,explosionDepth);
				
				//here StartCoroutine is used instead of yield StartCoroutine because I want a not to wait for the animation to complete
				StartCoroutine(AnimateGunGraphics(recoilRelTime * Damage.attackInterval[attackNumber]));
				yield return StartCoroutine(WaitForShotTime(Damage.attackInterval[attackNumber]));
			}
		}
		
		//gun is ready
		if(attacking)
			attacking = false;
		else
			yield return new WaitForFixedUpdate(); //in case turret is looping error
	}
	
	public IEnumerator Idle (bool delay, int callIndex)
	{
		//every tower starts with Idle at the start of the game
		//all consequent calls of Idle are delayed
		if(delay)
			yield return new WaitForSeconds(RenteRa.RandomPause(currentRestDelay));
			
		if(!fpsControls && callIndex == idleIndex){
			if(enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive){
				StartCoroutine(LockOnTarget(false,lockOnTargetIndex));
				yield break;
			}

			// With no live enemy the gun turns toward the maze start marker, where enemies enter.
			ghost.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
			float angularDistance = RenteRa.oneOverOneEighty * Quaternion.Angle(gun.localRotation,ghost.localRotation);
			float turretTurningTime = Mathf.PI*RenteRa.EaseOut(angularDistance)/minIdleAngVel;
			
			float inverseTurningTime = 0;
			
			while(inverseTurningTime < turretTurningTime && !fpsControls && callIndex == idleIndex){
				inverseTurningTime += Time.deltaTime;
				float linearInterp = Mathf.InverseLerp(0,turretTurningTime,inverseTurningTime);
				gun.localRotation = Quaternion.Lerp(gun.localRotation, ghost.localRotation, RenteRa.EasyEase(linearInterp));
				
				yield return new WaitForFixedUpdate();
			}
			
			//in case there is nothing alive to run to; a dead one would restart Idle at once, over and over
			while(!(enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive) && !fpsControls && callIndex == idleIndex)
				yield return new WaitForFixedUpdate();
			
			if(!fpsControls && callIndex == idleIndex)
				StartCoroutine(Idle(false, idleIndex));
		}
	}
	
	public override void UpdateTargets ()
	{
		// Kept so AutoControl can skip restarting a pursuit when the chosen enemy is unchanged.
		previousTarget = lastEnemy; //gun still has the ancient pointer
		Pathwalk[] localEnemyList = enemyListScript.GenerateAliveList(enemyList);
		int gridIndex = localEnemyList.Length;
	
		//there is no point in the function if there are no enemies
		if(gridIndex == 0)
			lastEnemy = null;
		else if(gridIndex == 1)
			lastEnemy = localEnemyList[0];
		else{
			Pathwalk tempTarget;
			
			//bubble sorts enemyList to find enemy on shortest gridIndex and highest distance from that checkpoint
	
			//starting from the bigger numbers first
			int numLimit = gridIndex;
			bool swapped = true;
			while(swapped){
				numLimit--;
				swapped = false;
				
				for(var i = 0;i < numLimit;i++){
					if(MazeGenerator.pathNodeOrder[localEnemyList[i].gridIndex]
					> MazeGenerator.pathNodeOrder[localEnemyList[i+1].gridIndex]){
						
						tempTarget = localEnemyList[i];
						localEnemyList[i] = localEnemyList[i+1];
						localEnemyList[i+1] = tempTarget;
						swapped = true;
					}
				}
			}

			numLimit = gridIndex;
			swapped = true;
			while(swapped){
				numLimit--;
				swapped = false;
				
				for(var i = 0;i < numLimit;i++){
					if(MazeGenerator.pathNodeOrder[localEnemyList[i].gridIndex]
					== MazeGenerator.pathNodeOrder[localEnemyList[i+1].gridIndex]){
						
						if(MazeGenerator.pathGridOrder[localEnemyList[i].gridIndex] >
						MazeGenerator.pathGridOrder[localEnemyList[i+1].gridIndex]){
							
							tempTarget = localEnemyList[i];
							localEnemyList[i] = localEnemyList[i+1];
							localEnemyList[i+1] = tempTarget;
							swapped = true;
						}
					}
				}
			}
			
			//separate from bubble sort algorithm
			Pathwalk[] shortList = enemyListScript.GenerateShortList(localEnemyList);
	
			//arbitrary maximum health
			float leastHealth = 2;
			
			for(var h = 0;h < shortList.Length;h++){
				if(shortList[h].relHealth < leastHealth){
					leastHealth = shortList[h].relHealth;
					
					//gun just updates last enemy to target
					lastEnemy = shortList[h];
				}
			}
		}
		
		if(!fpsControls)
			AutoControl(true);
	}
	
	public void AutoControl ( bool delay )
	{
		// With no target every auto loop is cancelled before idling, so an old LockOnTarget cannot
		// keep firing.
		if(!lastEnemy){
			//break out of any preceding auto loops
			lockOnTargetIndex++;
			fireWhenReadyIndex++;
			idleIndex++;
			
			StartCoroutine(Idle(delay, idleIndex));
		}
		else if(lastEnemy != previousTarget || !delay){
			//break out of any preceding auto loops
			lockOnTargetIndex++;
			fireWhenReadyIndex++;
			idleIndex++;
			
			StartCoroutine(LockOnTarget(true,lockOnTargetIndex));
		}
	}
	
	public override IEnumerator SellTower (bool upgrade)
	{
		// Saved so an upgrade tower spawned next can start from this gun rotation in Start.
		upgradeButtonScript.lastLocalRotation = gun.localRotation;
		sceneControllerScript.gridAvailable[gridIndex] = true;

		Destroy(gameObject);
		return null;
	}
	
	public override void EnterFirstPersonView (){
		angleIndicatorScript.chargeLevel = 1;
	}
}
