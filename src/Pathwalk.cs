using UnityEngine;
using System.Collections;

public class Pathwalk : MonoBehaviour {
	public float moveSpeed = 5.0f;
	public float relRotationSpeed = 1.0f;
	public float animToSpeedRatio = 0.5f;
	public float difficulty = 1.0f; // relative hit points
	public int leakValue = 1; // leak value - increased if enemy leaks out
	public bool turning = true; // meets corners or not (entire graphics object rotates as opposed to turning around of body)
	public bool scattered = true; // all enemies don't follow exactly same path but get a small offset
	public float spacing = 1.0f; // spacing if in bigger group - determines HP increase
	public int numberBastoids = 20; // enemies per group (similar to defensive wall group)
	public float groupSpacing = 0.0f; // more or less spacing inside groups (0 - only spacing specified by 'spacing' variable)
	
	public float verticalOffset = 0;
	
	public Material originalMaterial;
	public Material freezeMaterial;
	public Color freezeColor;
	public bool freezable = true; // can be frozen - switch off via script (see mortar frost scripts)
	
	public GameObject poisonObject;
	public float poisonTransitionTime = 0.3f; // time for poison color fading
	
	public int damageNumber = 0; // damage level for damage texture overlay
	
	public float fadeTime = 3.0f; // length of fade-out for light
	public GameObject graphics; // inserted graphics

	public GameObject bastoidCollider; // prefab of wall avoidance detector
	[HideInInspector] public bool objectAlive = false;
	[HideInInspector] public GameObject instGraphicsObj; // instantiated graphics
	[HideInInspector] public Renderer[] instRenderers; // renderers of instantiated graphics
	[HideInInspector] public bool afterEvent = true; // object-specific actions done after swarm is destroyed
	[HideInInspector] public Transform graphicsTransform; // transform of instantiated graphics
	public Light childLight; // light component of graphics
	[HideInInspector] public bool flashing = false; // flashing due to recent damage
	
	[HideInInspector] public float freezeRelSpeed = 1.0f; // displays current speed in relation to max speed (for FX or animations)
	
	public AudioClip startSound; // sound played when enemy leaves spawn point
	public AudioClip killSound; // noise played if enemy is killed
	public string bastoidBehaviorType = "mechBastoidBehavior"; // name of the behavior component
	
	[HideInInspector] public Transform thisTransform; // this is actually redundant
	[HideInInspector] public freezeInformation freezeInfo; // information about freeze status and strength
	[HideInInspector] public Material currentMaterial; // current material
	[HideInInspector] public Material currentOriginalMaterial; // other material used for freeze color transition
	[HideInInspector] public Material currentFreezeMaterial; // other material used for freeze color transition

	[HideInInspector] public Vector3 currentDir; // current direction for path following including slope influence
	[HideInInspector] public UnityScript.Lang.Array wallList; // array for walls on the way (as given by the avoidance collider)
	[HideInInspector] public UnityScript.Lang.Array wallPointList; // array for walls closest points to this object
	[HideInInspector] public UnityScript.Lang.Array wallUnitList; // array for wall's closest points projected to the floor
	[HideInInspector] public float weightSum; // weight for time-averaging of current direction
	[HideInInspector] public float currentSpeed; // current speed
	
	[HideInInspector] public Healthbar healthbar; // healthbar prefab
	[HideInInspector] public Vector3 effectSize; // used to set magnitude of particle effect
	
	static public Vector3 colliderOffset = 100 * Vector3.up;
	Transform currentEndMarker;
	bool fadingLight = false;
	
	Vector3 moveVelocity; // this could also be eliminated
	[HideInInspector] public poisonInformation poisonInfo;

	float originalHitPoints; // required for particle effects
	Color originalLightColor; // color of light	

	ParticleEmitter poisonEmitter; // emitter component of particle effect
	ParticleRenderer poisonRenderer; // renderer component of particle effect
	Material poisonMaterial; // material of poison cloud effect
	
	static public float flashUpRate = 20.0f;
	static public float maxFlashDownRate = 10.0f;
	static public float minFlashDownRate = 1.0f;
	static public float relFlashShininess = 0.1f;
	static public float minSpeedFactor = 0.1f;

	static public float wallMargin = 0.05f; // margin where walls attract/repel
	static public float wallSafetyMargin = 0.055f; // margin to push to when inside wall
	
	static public float spacingPower = 0.5f; // see AdjustedHP function

	[HideInInspector] public object bastoidBehavior;

	[HideInInspector] public Vector3 pathDir;
	[HideInInspector] public int moveIndex;
	[HideInInspector] public int gridIndex;
	
	public IEnumerator Initialize(Vector3 dir, Vector3 pDir, int mInd, int gInd, float bhp, float bc, Vector3 es, bool yieldAlive)
	{
		objectAlive = true;
		allowMovement = false;
		thisTransform = transform;

		float vOffset = this.verticalOffset;
		Vector3 newPosition = thisTransform.position;
		newPosition.y = vOffset;
		thisTransform.position = newPosition;
		
		thisPathwalk =  this;
		
		previousDir = dir;
		pathDir = pDir;
		moveIndex = mInd;
		gridIndex = gInd;
		baseHitPoints = bhp;
		baseCredit = bc;
		effectSize = es;
		relHealth = 1.0f;
		healthBarAutoAdjust = 0.5f * es; // the more flat an enemy is, the more it needs its healthbar tilted
		
		bastoidBehavior = GetComponent(bastoidBehaviorType);
		
		afterEvent = true;
		fadingLight = false;
		
		freezeInfo = new freezeInformation();
		freezeInfo.frozen = false;
		freezeInfo.freezeT = 1.0f;
		freezeRelSpeed = 1.0f;
		flashing = false;

		instGraphicsObj = (GameObject)Instantiate(graphics, thisTransform.position, thisTransform.rotation);
		graphicsTransform = instGraphicsObj.transform;
		
		if (turning)
		{
			graphicsTransform.parent = thisTransform;
			graphicsTransform.localPosition = Vector3.zero;
		}
		
		// make wall avoidance detector (child)
		if (bastoidCollider == null)
		{
			bastoidCollider = sceneControllerScript.sc.bastoidCollider;
		}
		GameObject effectsInsteadObject = (GameObject)Instantiate(bastoidCollider, thisTransform.position, thisTransform.rotation);
		
		effectsInsteadObject.transform.parent = thisTransform;
		var wallAvoidCollider = effectsInsteadObject.GetComponent(typeof(avoidanceBehavior)) as avoidanceBehavior;
		wallAvoidCollider.p = this;
		
		// make original, freeze and current materials
		currentMaterial = Instantiate(originalMaterial) as Material; // current
		currentOriginalMaterial = Instantiate(originalMaterial) as Material; // original
		currentFreezeMaterial = Instantiate(freezeMaterial) as Material; // original

		CallBehavior("Initialize");
				
		// compute HP based on swarming parameters
		int hp;
		
		hp = RenteRa.GameRounding(AdjustedHP(baseHitPoints, spacing, moveSpeed, difficulty));
	
		UpdateAmounts(hp, RenteRa.GameRounding(baseCredit));
		
		originalHitPoints = hp; // required for particle effects

		instRenderers = instGraphicsObj.GetComponentsInChildren<Renderer>();

		foreach (Renderer rend in instRenderers)
		{
			rend.material = currentMaterial; // instantiated material set as graphics material
		}

		CallBehavior("ActivateDamageEffects", true); // set indicator

		flashT = 0.0f;
			
		instAnimation = instGraphicsObj.GetComponentInChildren(typeof(Animation)) as Animation;
		
		originalLightColor = childLight.color; // for freeze color transition
		
		GameObject healthObj = (GameObject)Instantiate(sceneControllerScript.sc.healthObject, Vector3.zero, Quaternion.identity);
		healthbar = healthObj.GetComponent(typeof(Healthbar)) as Healthbar;
		healthbar.Initialize(originalHitPoints);
		
		GameObject poisonInstance = (GameObject)Instantiate(poisonObject, Vector3.zero, Quaternion.identity);
		var poisonTransform = poisonInstance.transform;

		poisonTransform.parent = thisTransform;
		poisonTransform.localPosition = Vector3.zero;
		poisonTransform.localRotation = Quaternion.identity;
		
		poisonEmitter = poisonInstance.GetComponent(typeof(ParticleEmitter)) as ParticleEmitter; // particle system
		poisonEmitter.emit = false;

		poisonRenderer = poisonInstance.GetComponent(typeof(ParticleRenderer)) as ParticleRenderer; // particle rendere
		poisonMaterial = Instantiate(poisonRenderer.sharedMaterial) as Material;
		poisonRenderer.material = poisonMaterial;

		poisonInfo = new poisonInformation();
		poisonInfo.poisoned = false;
		poisonInfo.damage = 0;
		
		freezeRoutineIndex = 0; // set counter to 0
		changePoisonColorIndex = 0; // set counter to 0
		flashColorIndex = 0;
		endMarkerEnteredIndex = 0; // relevant for Gridless
		
		currentDir = Vector3.zero;
		weightSum = 0;
		wallList = new UnityScript.Lang.Array();
		wallPointList = new UnityScript.Lang.Array();
		wallUnitList = new UnityScript.Lang.Array();

		if (yieldAlive)
		{
			yield return new WaitForFixedUpdate();
		}

		allowMovement = true;
	}
	
	Vector3 previousDir; // for smoothed rotation
	spawnEffectScript instEffect; // for enemy leak particle effect
	bool allowMovement; // if false, there is a short delay between creation and movement

	int gameHitPoints;
	int gameCredit;

	float baseHitPoints;
	float baseCredit;

	Vector3 healthBarAutoAdjust;
	
	[HideInInspector] public float relHealth;
	
	Pathwalk thisPathwalk;

	void CallBehavior(string methodName, params object[] args)
	{
		UnityScript.Lang.UnityRuntimeServices.Invoke(bastoidBehavior, methodName, args, typeof(MonoBehaviour));
	}

	bool BehaviorRunning()
	{
		return Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.GetProperty(bastoidBehavior, "running"));
	}

	public void Start ()
	{		
		UpdateAnimation(false);
		SetAnimationSpeed();
		
		// this resets an oscillation effect that sometimes shows after the enemy is destroyed before the new one is spawned
		if (instAnimation)
		{
			foreach (AnimationState state in instAnimation)
			{
				state.enabled = true;
			}
			instAnimation.Sample();
		}
		
		// sets new material visible to MechRenderer
		CallBehavior("GetBaseProperty", currentMaterial);
		
		ApplyDamage(0, 0, Vector3.zero, 0.0f, 0f); // for healthbar
	}

	public void FixedUpdate ()
	{
		if (allowMovement && objectAlive)
		{
			MazeGenerator.mg.UpdatePathInfo(thisPathwalk); // for testing, use continuous update of path information (cell-to-cell source and target, relative point on line)
			
			currentDir += pathDir; // adds 0 for clear path, otherwise points in avoidance direction
			
			weightSum++; // constant weight -> time average of direction to remove temporary hiccups
			// Dividing by the count averages every direction added this step; with only pathDir
			// added, weightSum is 1 and currentDir equals pathDir.
			currentDir /= weightSum;
			
			// Maps the dot product from [-1, 1] to [0, 1]. Aligned directions give 1 and full
			// speed; opposed ones give 0, which the Lerp below clamps to minSpeedFactor of
			// moveSpeed, so an enemy never stops on a slope.
			float slowness = 0.5f * (1 + Vector3.Dot(currentDir, pathDir)); // 1 = up hill 0 = down hill

			currentSpeed = freezeRelSpeed * moveSpeed * Mathf.Lerp(minSpeedFactor, 1.0f, slowness);
			
			if (currentDir != previousDir)
			{
				// Converts the angle in degrees to a fraction of a half turn, so a 90 degree
				// change gives 0.5.
				float relRotationAngle = RenteRa.oneOverOneEighty * Vector3.Angle(currentDir, previousDir);
				// The Lerp parameter grows with distance travelled and shrinks with the turn size.
				// At speed 5, a deltaTime of 0.02 and a 90 degree turn, the value is 0.1 / 0.5 =
				// 0.2 of the way. The angle is never zero here because the directions differ.
				float time = (currentSpeed * Time.deltaTime) / relRotationAngle; // hackish way to determine how rotation scales with speed
				
				Vector3 newOrientation = Vector3.Lerp(previousDir, currentDir, time);

				thisTransform.rotation = Quaternion.LookRotation(newOrientation); // this is last resort - only correct if animModel is apex of hierarchy
				previousDir = newOrientation;
			}
			else previousDir = currentDir;
			
			moveVelocity = currentSpeed * Vector3.forward;
			
			// The velocity is set along local forward and turned into world space, so the step
			// always follows the rotation just applied.
			Vector3 step = Time.deltaTime * thisTransform.TransformDirection(moveVelocity);
			
			thisTransform.Translate
			(
				CorrectedStep(step, thisTransform.position, wallList, wallPointList, wallUnitList),
				Space.World
			);
			
			if (!turning) graphicsTransform.position = thisTransform.position;
			
			// reset
			currentDir = Vector3.zero;
			weightSum = 0.0f;
			
			wallList.Clear();
			wallPointList.Clear();
			wallUnitList.Clear();
		}
	}
	
	/// <summary>
	/// Rules: walls, wallPoints and wallUnits must be index-aligned, with entry n of each belonging
	/// to the same wall. Only the first wall hit is corrected, and a correction that still enters
	/// any wall becomes a zero step. Empty lists return the step unchanged.
	/// </summary>
	public static Vector3 CorrectedStep(Vector3 step, Vector3 pos, UnityScript.Lang.Array walls, UnityScript.Lang.Array wallPoints, UnityScript.Lang.Array wallUnits)
	{
		var correctedStep = step;
		var stepHasCorrection = false;

		// Positions are tested 100 units up, matching where the wall colliders sit for this check.
		// Destroyed later lifts the enemy by twice this offset to move it out of the test.
		var newPos = pos + step + colliderOffset; // offset here is a collider trick to ensure that the object's collider always meets the edge before the char controller does
		
		var n = 0;
		foreach (Collider wall in walls)
		{
			var wallUnit = (Vector3)wallUnits[n];
			if (wall.bounds.Contains(newPos + (wallMargin * wallUnit)))
			{
				// The sideways part of the step is kept, the component along the wall normal is
				// removed, and the result is pushed back wallSafetyMargin from the closest wall
				// point. The safety margin is larger than wallMargin, so the corrected position
				// clears the Contains test.
				correctedStep = step + (Vector3)wallPoints[n] - (wallSafetyMargin + Vector3.Dot(wallUnit, step)) * wallUnit;
				
				stepHasCorrection = true;
				break;
			}
			
			n++;
		}

		if (stepHasCorrection) // check cleanness of corrected step
		{
			newPos = pos + correctedStep + colliderOffset;
			
			n = 0;

			foreach (Collider wall in walls)
			{
				if (wall.bounds.Contains(newPos + (wallMargin * (Vector3)wallUnits[n])))
				{
					correctedStep = Vector3.zero; // assumes by heuristics that object is always squeezed into CURRENT corner
					Debug.Log("oh, no! the corrected step goes into wall " + wall.name);

					break;
				}

				n++;
			}
		}
		
		return correctedStep;
	}
	
	public void LateUpdate () // last thing that happens
	{
		if (freezeInfo.frozen) UpdateFreezeColor();
		// EaseOut shapes the flash brightness from the linear flashT.
		if (flashing) CallBehavior("SetBaseProperty", currentMaterial, RenteRa.EaseOut(flashT));
	}

	public void UpdateHealthBarPosition(Vector3 cameraUnitVecUp, Camera theCamera)
	{
		if (thisTransform && healthbar)
		{
			// Squaring each component of the camera up vector in object space gives per-axis
			// weights that sum to 1. The healthbar is lifted by a mix of the half-extents in
			// effectSize, so a flat enemy seen from the side gets a smaller offset.
			var objectUp = thisTransform.InverseTransformDirection(cameraUnitVecUp);
			var tiltVec = Vector3.Scale(objectUp, objectUp);
			
			var heightOffset = Vector3.Dot(tiltVec, healthBarAutoAdjust);
			
			Vector3 newHealthBarPos = thisTransform.position + (heightOffset * cameraUnitVecUp);
			var viewPos = theCamera.WorldToViewportPoint(newHealthBarPos);

			healthbar.TrackPosition(viewPos);
			if (healthbar.indicator.enabled) healthbar.IndicatorPosition(theCamera.WorldToViewportPoint(thisTransform.position));
		}
	}
	
	public void UpdateFreezeColor()
	{
		// freezeT runs 0 while fully frozen and 1 while normal, so intensity 1 shows the original
		// material and light color.
		var intensity = RenteRa.EaseIn(freezeInfo.freezeT);
		
		currentMaterial.Lerp(currentFreezeMaterial, currentOriginalMaterial, intensity); // material color is blend between frozen color and normal
												
		CallBehavior("GetBaseProperty", currentMaterial);
		childLight.color = Color.Lerp(freezeColor, originalLightColor, intensity);
	}
		
	/// <summary>
	/// Each entry bumps the index, so an earlier entry routine stops. EndMarkerExited bumps it too,
	/// which cancels the leak if the enemy turns back out before reaching the marker.
	/// </summary>
	public IEnumerator EndMarkerEntered(Transform endMarker)
	{
		endMarkerEnteredIndex++;

		int callIndex = endMarkerEnteredIndex; // for killing running routine
		
		currentEndMarker = endMarker;
		
		float duration = 0.0f;
		
		if (instEffect == null)
		{
			GameObject instance = (GameObject)Instantiate(sceneControllerScript.sc.spawnOutObject, thisTransform.position, thisTransform.rotation);
			instEffect = instance.GetComponent(typeof(spawnEffectScript)) as spawnEffectScript;

			var diffVector = endMarker.position - thisTransform.position;
			// The leak waits as long as the enemy needs to reach the marker at its current speed.
			// If a leak effect already exists, duration stays 0 and the leak completes at once.
			duration = diffVector.magnitude / currentSpeed;
			instEffect.StartCoroutine(instEffect.LeakEffectIntro(this, duration));
		}

		float t = 0.0f;
		
		while (t < duration && callIndex == endMarkerEnteredIndex)
		{
			t += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		
		if (objectAlive && callIndex == endMarkerEnteredIndex) // checks existential condition again in case it snuck in in previous line, then ends all
		{
			if (instEffect)
			{
				instEffect.StartCoroutine(instEffect.LeakEffectOutro(WorldVelocity(), effectSize));
				instEffect = null; // do not send anymore messages to this object beloning to old routine
			}
			
			// Credit is 0 and there is no after-event or kill sound, because a leaked enemy is not
			// a kill.
			Destroyed(0, false, false); // destroyed via wall instead of damage
			
			if (sceneControllerScript.sc) sceneControllerScript.sc.EnemyLeak(leakValue);
		}
	}

	public void EndMarkerExited(Transform endMarker)
	{
		if (endMarker == currentEndMarker) endMarkerEnteredIndex++;
	}

	public Vector3 WorldVelocity()
	{					
		return thisTransform.TransformDirection(moveVelocity);
	}
	
	public void HalveAmounts(float halfAmount)
	{
		baseHitPoints *= halfAmount;
		baseCredit *= halfAmount;
	}
	
	public void UpdateAmounts(int hp, int cr)
	{
		gameHitPoints = hp;
		gameCredit = cr;
	}
	
	public float GetBaseHP()
	{
		return baseHitPoints;
	}

	public float GetBaseCredit()
	{
		return baseCredit;
	}

	public Vector3 GetDir()
	{
		return previousDir;
	}

	public void ApplyDamage(int damage, float eForce, Vector3 eOrigin, float eRadius, float eDepth)
	{
		gameHitPoints -= damage; // based on input value
		
		// Any value below 1 counts as dead, so overkill or a negative total still destroys the
		// enemy exactly once here. Poison stops because objectAlive becomes false.
		if (gameHitPoints < 1)
		{
			sceneControllerScript.reachedEndOfMaze = false; // disable score hack
			
			CallBehavior("DamageEffects", 0.0f); // renderer, light, animation
			CallBehavior("DestroyedEffects", eForce, eOrigin, eRadius, eDepth);
			
			Destroyed(gameCredit, afterEvent, true);
		}
		else // updates damage texture and adjusts health bar
		{
			// Float division, because originalHitPoints is a float; integer HP would otherwise
			// truncate to 0.
			relHealth = gameHitPoints / originalHitPoints;

			healthbar.UpdateHealth(gameHitPoints, relHealth);

			CallBehavior("DamageEffects", relHealth); // renderer, light
			
			// relDamage is the share of full HP lost in this hit, and a bigger hit gives a slower
			// fade-out of the flash.
			if (damage != 0) StartCoroutine(FlashColor(damage / originalHitPoints));
		}
	}
	
	int flashColorIndex;
	float flashT = 0.0f; // '-'-shaped flash profile (up/down) for indicating damage

	public IEnumerator FlashColor(float relDamage)
	{
		int callIndex;

		flashing = true; // allow LateUpdate

		flashColorIndex++; // kill other threads now
		callIndex = flashColorIndex;
		
		while (flashT < 1.0f && callIndex == flashColorIndex)
		{
			flashT += flashUpRate * Time.deltaTime;
			yield return null;
		}
		
		// The down rate runs from maxFlashDownRate for a tiny hit to minFlashDownRate when a hit
		// equals full HP. A relDamage above 1 is clamped by Lerp.
		var flashDownRate = Mathf.Lerp(maxFlashDownRate, minFlashDownRate, relDamage);
	
		while (flashT > 0.0f && callIndex == flashColorIndex)
		{
			flashT -= flashDownRate * Time.deltaTime;
			yield return null;
		}
		
		if (callIndex == flashColorIndex) // routine survived : turn off indicator - this is somewhat evil!!
		{
			flashT = 0.0f;
			flashing = false;
		}
	}

	public void Explosion(int damage, float xForce, Vector3 xOrigin, float xRadius, float xDepth)
	{
		var currentDistance = (thisTransform.position - xOrigin).sqrMagnitude;
		
		var circleRadius = xRadius * xRadius;
		
		// This compares squared distances, so damage falls off with distance squared. At half the
		// radius, 1 - 0.25 = 0.75 of the damage applies.
		var distanceDifference = circleRadius - currentDistance; // determine relative position on sphere surface
		
		if (distanceDifference > 0.0f)
		{
			distanceDifference /= circleRadius;
			
			// Any enemy inside the radius takes at least 1 damage.
			ApplyDamage(Mathf.Max(1, Mathf.RoundToInt(distanceDifference * damage)), xForce, xOrigin, xRadius, xDepth);
		}
	}
	
	int freezeRoutineIndex; // counter to kill running routine

	public IEnumerator Freeze(float frac, float inTime, float outTime, float startTime, float startT)
	{
		int callIndex;

		if (freezable)
		{
			freezeInfo.frozen = true;

			// Only the newest freeze keeps running; older loops see the changed index and exit
			// without unfreezing.
			freezeRoutineIndex++; // kill other threads now
			callIndex = freezeRoutineIndex;

			freezeInfo.frac = frac;
			freezeInfo.inTime = inTime;
			freezeInfo.outTime = outTime;
			freezeInfo.timer = startTime;
			
			var totalTime = inTime + outTime;
		
			while (freezeInfo.timer < totalTime && callIndex == freezeRoutineIndex)
			{
				freezeInfo.timer += Time.deltaTime;

				// During inTime, freezeT eases from startT down to 0, reaching full freeze at
				// inTime. After that it eases from 0 back to 1 by inTime + outTime. startTime lets
				// a caller begin partway through the cycle.
				if (freezeInfo.timer < inTime) freezeInfo.freezeT = startT * RenteRa.EasyEase(Mathf.InverseLerp(inTime, 0.0f, freezeInfo.timer));
				else freezeInfo.freezeT = RenteRa.EasyEase(Mathf.InverseLerp(inTime, totalTime, freezeInfo.timer));
								
				if (objectAlive)
				{
					// At freezeT 0 the speed is frac of normal, and at 1 it is full speed.
					freezeRelSpeed = Mathf.Lerp(frac, 1.0f, freezeInfo.freezeT);
					
					SetAnimationSpeed();
				}

				yield return new WaitForFixedUpdate();
			}

			if (callIndex == freezeRoutineIndex) // turn off indicator - this is somewhat evil!!
			{
				freezeInfo.frozen = false;
				UpdateFreezeColor();
			}
		}
	}

	public void UpdateAnimation(bool state)
	{
		if (instAnimation)
		{
			if (state) instAnimation.Play();
			else instAnimation.Stop();
		}		
	}
	
	Animation instAnimation;

	public void SetAnimationSpeed()
	{
		if (instAnimation)
		{
			foreach (AnimationState state in instAnimation)
			{
				state.speed = animToSpeedRatio * freezeRelSpeed * moveSpeed; // prepares animation with current relative speed
			}
		}
	}
	
	int endMarkerEnteredIndex; // for killing entering routine

	
	int changePoisonColorIndex;
	
	public IEnumerator Poison(float duration, float interval, int damage, Material mat, float timer)
	{
		int callIndex;
		
		// A new damage value means a new poison stage, so the color fade restarts. Raising the
		// index stops any older fade.
		if (poisonInfo.damage != damage) // once new material phase has started, stop all coroutines that are waiting on color fade
		{
			poisonInfo.damage = damage;

			changePoisonColorIndex++;
			callIndex = changePoisonColorIndex;
			
			StartCoroutine(ChangePoisonColor(mat, callIndex));
		}
		
		poisonInfo.timer = timer;
		poisonInfo.poisonTime = duration;
		poisonInfo.interval = interval;
		poisonInfo.poisonMat = mat;
		
		// Only one damage loop runs at a time. Later calls only overwrite the timer, duration,
		// interval and material that the loop reads.
		if (poisonInfo.poisoned) yield break; // the running routine picks up the new values
		
		poisonInfo.poisoned = true; // to ensure single thread only
		poisonEmitter.emit = true;
		
		while (poisonInfo.timer < poisonInfo.poisonTime && objectAlive) // ends with poisonInfo.poisoned = false (so that a new single routine can be called)
		{
			// Damage is applied at the start of each interval, so the first tick lands
			// immediately.
			ApplyDamage(poisonInfo.damage, 0, thisTransform.position, 0, 0);
			
			var localTime = 0.0f; // for subdividing updates into seconds

			while (localTime < poisonInfo.interval) // first update immediate, then wait for a second
			{
				localTime += Time.deltaTime;
				yield return new WaitForFixedUpdate();
			}
			
			poisonInfo.timer += poisonInfo.interval;
		}
		
		if (objectAlive)
		{
			poisonInfo.poisoned = false;	
			poisonEmitter.emit = false;
		}
	}
	
	public IEnumerator ChangePoisonColor(Material newMat, int callIndex)
	{
		var timer = 0.0f;
		float lerpT;
		
		while (timer < poisonTransitionTime && callIndex == changePoisonColorIndex)
		{
			timer += Time.deltaTime;
			
			lerpT = Mathf.InverseLerp(0.0f, poisonTransitionTime, timer);
			
			// Lerping from its own current color moves the material toward newMat on every frame,
			// so the fade does not depend on the starting color.
			poisonMaterial.Lerp(poisonMaterial, newMat, lerpT); // fade in this material from current color

			yield return null;
		}
	}
	
	
	public void Destroyed(int credit, bool afterDestroyed, bool playKillSound)
	{
		// This must be cleared first, because running coroutines test objectAlive and would
		// otherwise damage, move or leak this enemy again.
		objectAlive = false;

		changePoisonColorIndex++; // kill poison coroutines in case poison has not parsed out yet
		
		// The light is moved under the graphics, which outlive this object until CleanUp, so it
		// can keep fading where the enemy died.
		childLight.transform.parent = graphicsTransform;
		
		StartCoroutine(FadeOutLight(childLight.intensity));
		
		if (playKillSound)
		{
			if (killSound) sceneControllerScript.PlayAudioClip(killSound, thisTransform.position, 1, 0.2f);
		}
		
		// if enemies were turning their graphics need to be destroyed separately, so disconnect parents
		if (turning) graphicsTransform.parent = null;

		var creditPosition = thisTransform.position;	
		// The credit position is captured before the enemy is lifted out of the wall and trigger
		// test level.
		thisTransform.position += 2 * colliderOffset;
			
		sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.AdjustCredit(credit, creditPosition, true, false)); // bank credit
		
		if (afterDestroyed) CallBehavior("AfterDestroyedEvent", creditPosition, thisTransform.rotation);
		
		StartCoroutine(CleanUp()); // destroys all children and this
	}
	
	public IEnumerator CleanUp()
	{			
		healthbar.CleanUp(); // messages this enemy to get rid of the held game objects
		healthbar = null;
		
		// kills - if it exists - the loop routine to get random movements
		CallBehavior("CleanUp");
		
		// While the behavior is still running, the freeze and flash routines are left alone,
		// because they may still drive its visuals.
		if (!BehaviorRunning())
		{
			freezeRoutineIndex++; // kills freeze immediately
			freezeInfo.frozen = false;
			
			flashColorIndex++; // kills flash immediately
			flashing = false;
		}
		
		poisonEmitter.emit = false;

		// The materials and graphics must stay until the light fade and the behavior finish. The
		// two physics steps then let pending trigger callbacks and coroutines see the object
		// before it is destroyed.
		while (fadingLight || BehaviorRunning())
		{
			yield return null;
		}

		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();

		Destroy(currentMaterial); // destroy all materials
		Destroy(currentOriginalMaterial);
		Destroy(currentFreezeMaterial);
		Destroy(poisonMaterial);

		Destroy(instGraphicsObj);
		Destroy(gameObject);
	}

	public IEnumerator FadeOutLight(float currentIntensity)
	{
		var timer = 0.0f;
		float relativeIntensity;
		
		fadingLight = true;
		
		while (timer < fadeTime)
		{
			timer += Time.deltaTime; 
			
			relativeIntensity = Mathf.InverseLerp(fadeTime, 0.0f, timer);
						
			childLight.intensity = currentIntensity * RenteRa.EaseIn(relativeIntensity);

			yield return null;
		}
		
		fadingLight = false;
	}
	
	static public float spawnFadeInLength = 0.7f;

	public IEnumerator FadeInLight(float currentIntensity)
	{
		// A faster enemy fades in faster. At moveSpeed 5 the fade lasts 0.14 s.
		var fadeInLength = spawnFadeInLength / moveSpeed;
		var timer = 0.0f;
		
		while (timer < fadeInLength && objectAlive) // in case enemy is destroyed during fade
		{
			timer += Time.deltaTime; 
			
			childLight.intensity = currentIntensity * Mathf.InverseLerp(0.0f, fadeInLength, timer);
			
			yield return null;
		}
	}
	
	public static float AdjustedHP(float @base, float d, float v, float relDifficulty)
	{
		float vFactor;
		
		// Above 1, the speed factor decays from 1; at v = 2 it is about 0.37. At or below 1 it is
		// 1 / v, so v = 0.5 doubles HP. Zero or negative speed uses 1.
		if (v > 1) vFactor = Mathf.Exp(1.0f - v); // the faster you are the less HP proportional to spacing effect
		else if (v > float.Epsilon) vFactor = 1.0f / v;
		else vFactor = 1.0f;

		float dFactor;
		
		// Above 1, spacing grows HP logarithmically; at d = 4 the factor is 0.5 * ln 4 + 1, about
		// 1.69. At or below 1 it is the square root, so d = 0.25 gives 0.5. Both branches meet at
		// 1 when d is 1.
		if (d > 1) dFactor = spacingPower * Mathf.Log(d) + 1.0f; // the more spacing, the more HP, gradual function
		else if (d > float.Epsilon) dFactor = Mathf.Pow(d, spacingPower);
		else dFactor = 1.0f;

		return relDifficulty * @base * dFactor * vFactor;
	}
	
	public int NumberOfBastoids (bool random)
	{
		var n = numberBastoids;
		
		// Randomizes the group size by up to half either way, so 20 becomes between 10 and 30. The
		// result is at least 1.
		if (random) n += Mathf.RoundToInt(UnityEngine.Random.Range(-0.5f, 0.5f) * n);

		return Mathf.Max(1, n);
	}
	
	public void ShowIndicator(bool state)
	{
		if (healthbar) healthbar.StartCoroutine(healthbar.ShowIndicator(state));
	}
}
