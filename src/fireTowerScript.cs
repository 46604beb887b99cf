/*
 * Runs a tower that aims at and burns enemies automatically, and that the player can also steer
 * and fire by hand in first person. UpdateTargets picks the nearest live enemy and calls
 * AutoControl, which starts either LockOnTarget (turn, then track) or Idle. LockOnTarget starts
 * FireWhenReady, which fades in the fire effects and repeats Shot. MouseLook switches between
 * automatic and manual mode; ManualControl fires Fireball projectiles along the path that
 * AimerPosition computes. Each coroutine keeps a copy of an integer counter and stops once that
 * field is incremented, so incrementing a counter cancels every older run of that routine.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class fireTowerScript : basicTowerScript
{
	/// <summary>
	/// Slowest turn rate, used when looking at an enemy without attacking and as the divisor for
	/// Idle's turn time.
	/// </summary>
	public static float minIdleAngVel = 1f;

	/// <summary>
	/// Compared with Random.value for each target hit, so 0.1 makes about one hit in ten a critical
	/// hit.
	/// </summary>
	public float instantKillProb = 0.1f;

	/// <summary>
	/// Multiplies the matrix damage handed to the critical-hit object.
	/// </summary>
	public int instantKillRatio = 100;

	/// <summary>
	/// Degrees measured in the horizontal plane between the gun's forward direction and a target;
	/// the angle must be strictly below this value for a hit.
	/// </summary>
	public float coneHalfAngle = 20f;

	/// <summary>
	/// Pitch in degrees that automatic aiming forces on the gun; ReturnTiltAngle eases back to it
	/// after manual mode.
	/// </summary>
	public float tiltAngle;

	public float forwardLook = 1f;

	/// <summary>
	/// Fire intensity changes by this much per second, so a full fade lasts 1/fireFadeRate seconds;
	/// FireWhenReady starts that much before the turn ends.
	/// </summary>
	public float fireFadeRate = 1f;

	/// <summary>
	/// Copied into currentRestDelay one frame after Start, so the very first Idle pause is computed
	/// from zero.
	/// </summary>
	public float restDelay = 5f;

	public float shakeVelocity = 0.3f;

	public float shakeTime = 0.3f;

	public float fireForce = 10f;

	public float explosionRadius = 3f;

	public float explosionDepth;

	/// <summary>
	/// Scales the damage table's attack interval to give the manual reload time.
	/// </summary>
	public float relManualInterval = 10f;

	public float initialVelocity = 10f;

	/// <summary>
	/// Launch elevation in degrees above the first-person camera's forward direction.
	/// </summary>
	public float elevAngle = 10f;

	public Transform gun;

	public Transform ghost;

	public Light fireLight;

	public ParticleEmitter fireEmitter;

	public ParticleEmitter pilotEmitter;

	public bool isUpgrade;

	public accelLookScript accelLookInstance;

	public GameObject fireCritObject;

	public GameObject fireManualObject;

	public Transform aimTransform;

	public Renderer aimRenderer;

	public GameObject aimCollider;

	public AudioSource towerShotAudio;

	public scrollingTextureScript aimScrollControl;

	/// <summary>
	/// Nearest live enemy chosen by UpdateTargets; null when none is in range.
	/// </summary>
	private Pathwalk lastEnemy;

	private float lightIntensity;

	private Pathwalk[] targetsInRange;

	private bool fpsControls;

	/// <summary>
	/// Enemy chosen by the previous UpdateTargets, so AutoControl can skip restarting when the
	/// choice is unchanged.
	/// </summary>
	private Pathwalk previousTarget;

	/// <summary>
	/// Generation counters: each routine named by the counter keeps running only while the counter
	/// still equals the value it was started with.
	/// </summary>
	private int fireWhenReadyIndex;

	private int lockOnTargetIndex;

	private int idleIndex;

	private int fireEffectsIndex;

	private int manualControlIndex;

	private float fireVolume;

	/// <summary>
	/// Fade level from 0 to 1, though it can step slightly past either end; output is clamped.
	/// </summary>
	private float fireIntensity;

	private float currentRestDelay;

	/// <summary>
	/// Pitch applied while aiming; it equals tiltAngle except while ReturnTiltAngle is easing.
	/// </summary>
	private float currentTiltAngle;

	/// <summary>
	/// Shared by Shot and ManualShot; true from a shot until its reload ends, which blocks a
	/// further shot.
	/// </summary>
	private bool attacking;

	private AudioSource towerAudio;

	private bool fireEffects;

	private float manualInterval;

	/// <summary>
	/// Launch velocity, refreshed every frame by AimerPosition and read by ManualShot.
	/// </summary>
	private Vector3 velocityVec;

	private float maxAlpha;

	private Material aimMaterial;

	private Color aimColor;

	private int aimerPositionIndex;

	private Transform aimColliderTransform;

	/// <summary>
	/// Unit launch direction in the camera's local frame, built from elevAngle.
	/// </summary>
	private Vector3 localVelVec;

	public IEnumerator Start()
	{
		enemyList = new UnityScript.Lang.Array();
		lightIntensity = fireLight.intensity;
		towerAudio = audio;
		fireVolume = towerAudio.volume;
		// The volume is saved before being zeroed so that FireEffects can later scale back up to
		// it.
		towerAudio.volume = 0f;
		fireLight.intensity = 0f;
		fireLight.enabled = false;
		fireEmitter.emit = false;
		pilotEmitter.emit = true;
		fireIntensity = 0f;
		fireEffects = false;
		fpsControls = false;
		currentTiltAngle = tiltAngle;
		if (isUpgrade)
		{
			// The gun starts at the rotation that SellTower saved from the tower being replaced.
			gun.localRotation = upgradeButtonScript.lastLocalRotation;
		}
		fireWhenReadyIndex = 0;
		lockOnTargetIndex = 0;
		idleIndex = 0;
		fireEffectsIndex = 0;
		manualControlIndex = 0;
		attacking = false;
		currentRestDelay = 0f;
		// For example, relManualInterval 10 with an attack interval of 0.5 gives a 5-second manual
		// reload.
		manualInterval = relManualInterval * Damage.attackInterval[attackNumber];
		// A per-tower copy of the material, so that alpha changes leave the shared material
		// untouched; SellTower destroys it.
		aimMaterial = (Material)Instantiate(aimRenderer.sharedMaterial);
		aimRenderer.material = aimMaterial;
		aimRenderer.enabled = false;
		aimScrollControl.theMaterial = aimMaterial;
		aimScrollControl.enabled = false;
		// The authored tint alpha becomes the marker's maximum, and the marker starts fully
		// transparent.
		aimColor = aimMaterial.GetColor("_TintColor");
		maxAlpha = aimColor.a;
		aimColor.a = 0f;
		aimMaterial.SetColor("_TintColor", aimColor);
		aimColliderTransform = aimCollider.transform;
		aimColliderTransform.parent = transform;
		aimCollider.active = false;
		aimerPositionIndex = 0;
		// With elevAngle 10 this gives roughly (0, 0.174, 0.985).
		localVelVec = new Vector3(0f, Mathf.Sin(Mathf.Deg2Rad * elevAngle), Mathf.Cos(Mathf.Deg2Rad * elevAngle));
		UpdateTargets();
		yield return null;
		currentRestDelay = restDelay;
	}

	public static float minAttackAngVel = 2f;

	public static float maxAngVel = 4.5f;

	public static float relAngVel = 1.5f;

	public static float aimerOffset = 0.2f;

	/// <summary>
	/// In attack mode (true) the tower aims at lastEnemy with lead and starts firing. In look mode
	/// (false) it follows the globally reported enemy without firing. It computes a turn time,
	/// eases the gun over that time, then tracks the target until cancelled.
	/// </summary>
	public IEnumerator LockOnTarget(bool attackOrLook, int callIndex)
	{
		float rotTime = 0f;
		float aimingAngVel;
		float totalLead;
		Pathwalk target = null;
		if (attackOrLook)
		{
			target = lastEnemy;
			aimingAngVel = minAttackAngVel;
			totalLead = forwardLook;
		}
		else
		{
			target = enemyListScript.lastEnemy;
			aimingAngVel = minIdleAngVel;
			totalLead = 0f;
		}
		// Look mode falls back to Idle; attack mode just ends and waits for UpdateTargets.
		if (!(bool)target || !target.objectAlive)
		{
			if (!attackOrLook)
			{
				StartCoroutine_Auto(Idle(true, idleIndex));
			}
			yield break;
		}
		Vector3 aimingVec = target.thisTransform.position - gun.position;
		float aimingDist = aimingVec.magnitude;
		if (aimingDist > float.Epsilon)
		{
			if (attackOrLook)
			{
				towerInfo.AimUsingPrediction(ghost, target, forwardLook);
			}
			else
			{
				ghost.LookAt(target.thisTransform);
			}
			// ghost serves only as scratch space for the wanted rotation, with its pitch forced.
			ghost.eulerAngles = new Vector3(tiltAngle, ghost.eulerAngles.y, 0f);
			// The angle between the current and wanted rotation is scaled so that 180 degrees
			// becomes 1, then eased.
			float maxAngle = RenteRa.EaseOut(RenteRa.oneOverOneEighty * Quaternion.Angle(gun.localRotation, ghost.localRotation));
			// Roughly the target's angular speed as seen from the gun: speed 2 at distance 10
			// gives 0.2.
			float relTargetVel = target.currentSpeed / aimingDist;
			// Continuing the example, 1.5 × 0.2 = 0.3 is clamped up to minAttackAngVel, which is
			// 2.
			float maxTargetVel = Mathf.Clamp(relAngVel * relTargetVel, aimingAngVel, maxAngVel);
			Vector3 targetDir = gun.InverseTransformDirection(target.WorldVelocity());
			// Positive local z means the target is moving along the gun's facing. With maxAngle
			// 0.5, the turn lasts π·0.5/(0.2+2) ≈ 0.71 s.
			if (targetDir.z > 0)
			{
				rotTime = Mathf.PI * maxAngle / (relTargetVel + maxTargetVel);
			}
			else
			{
				// Otherwise the code picks the short turn when complAngVel exceeds maxAngle. With
				// rates 2 and 0.2, complAngVel is 0.9 > 0.5, giving π·0.5/1.8 ≈ 0.87 s; otherwise
				// it uses the 2 − maxAngle turn.
				float complAngVel = (maxTargetVel - relTargetVel) / maxTargetVel;
				if (complAngVel > maxAngle)
				{
					rotTime = Mathf.PI * maxAngle / (maxTargetVel - relTargetVel);
				}
				else
				{
					rotTime = Mathf.PI * (2f - maxAngle) / (maxTargetVel + relTargetVel);
				}
			}
		}
		else
		{
			// A target at the gun's own position skips the easing loop, and FireWhenReady then
			// waits zero seconds.
			rotTime = -1f;
		}
		if (attackOrLook)
		{
			StartCoroutine_Auto(FireWhenReady(rotTime, fireWhenReadyIndex));
		}
		float rotK = 0f;
		while (rotK < rotTime && (!fpsControls && callIndex == lockOnTargetIndex))
		{
			if (!(bool)target || !target.objectAlive)
			{
				if (!attackOrLook)
				{
					StartCoroutine_Auto(Idle(true, idleIndex));
				}
				yield break;
			}
			rotK += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, rotTime, rotK);
			// The lead time is forwardLook plus a share of rotTime that depends on how much of the
			// turn remains.
			towerInfo.AimUsingPrediction(ghost, target, totalLead + rotTime * RenteRa.EaseIn(1f - t));
			ghost.eulerAngles = new Vector3(currentTiltAngle, ghost.eulerAngles.y, 0f);
			// Each step lerps from the gun's current rotation rather than from a fixed start, so
			// the easing compounds.
			gun.localRotation = Quaternion.Lerp(gun.localRotation, ghost.localRotation, RenteRa.EasyEase(t));
			yield return new WaitForFixedUpdate();
		}
		if (attackOrLook)
		{
			// Tracking ends silently when the target dies; UpdateTargets is left to choose the
			// next target.
			while (!fpsControls && callIndex == lockOnTargetIndex)
			{
				if (!(bool)target || !target.objectAlive)
				{
					yield break;
				}
				towerInfo.AimUsingPrediction(gun, target, forwardLook);
				gun.eulerAngles = new Vector3(currentTiltAngle, gun.eulerAngles.y, 0f);
				yield return new WaitForFixedUpdate();
			}
		}
		else
		{
			while (!fpsControls && callIndex == lockOnTargetIndex)
			{
				if (!(bool)target || !target.objectAlive)
				{
					StartCoroutine_Auto(Idle(true, idleIndex));
					yield break;
				}
				gun.LookAt(target.thisTransform);
				gun.eulerAngles = new Vector3(currentTiltAngle, gun.eulerAngles.y, 0f);
				yield return new WaitForFixedUpdate();
			}
		}
	}

	public IEnumerator FireWhenReady(float rotTime, int callIndex)
	{
		// Fire starts fading in early so that it reaches full strength as the turn ends. With
		// rotTime 0.71 and a rate of 1, the wait is max(0, −0.29), which is 0.
		yield return new WaitForSeconds(Mathf.Max(0f, rotTime - 1f / fireFadeRate));
		if (!fpsControls && callIndex == fireWhenReadyIndex)
		{
			// The fade-in finishes before the first shot.
			yield return StartCoroutine_Auto(FireEffects(true));
		}
		while (!fpsControls && callIndex == fireWhenReadyIndex)
		{
			if (!lastEnemy)
			{
				yield return new WaitForFixedUpdate();
				continue;
			}
			// Shot is only called while no shot is reloading.
			if (lastEnemy.objectAlive && !attacking)
			{
				yield return StartCoroutine_Auto(Shot());
				continue;
			}
			yield return new WaitForFixedUpdate();
		}
	}

	public override void MouseLook(bool state)
	{
		// Setting the current state again does nothing.
		if (!(fpsControls == state))
		{
			fpsControls = state;
			pilotEmitter.emit = !state;
			accelLookInstance.MouseLook(state);
			manualControlIndex++;
			if (state)
			{
				// Entering manual mode cancels locking, firing and idling. ClickToExit and
				// ManualControl share the new manualControlIndex, so the next toggle stops both.
				lockOnTargetIndex++;
				fireWhenReadyIndex++;
				idleIndex++;
				StartCoroutine_Auto(FireEffects(false));
				StartCoroutine_Auto(ClickToExit(manualControlIndex));
				StartCoroutine_Auto(ManualControl(manualControlIndex));
			}
			else
			{
				// Leaving manual mode eases the pitch back and forces a fresh lock-on, even on the
				// same enemy.
				StartCoroutine_Auto(ReturnTiltAngle(gun.eulerAngles.x, manualControlIndex));
				AutoControl(false);
			}
		}
	}

	public IEnumerator ReturnTiltAngle(float startAngle, int callIndex)
	{
		// Euler x is reported from 0 to 360, so 350 becomes −10 and the interpolation goes the
		// short way.
		if (startAngle > 270f)
		{
			startAngle -= 360f;
		}
		float tiltAngleRatio = RenteRa.oneOverOneEighty * Mathf.Abs(startAngle - tiltAngle);
		// The tilt takes π·EaseOut(|start − tiltAngle|/180)/minAttackAngVel seconds.
		float tiltTime = Mathf.PI * RenteRa.EaseOut(tiltAngleRatio) / minAttackAngVel;
		float tiltK = 0f;
		while (tiltK < tiltTime && callIndex == manualControlIndex)
		{
			// Real-time delta keeps the tilt moving while paused. The gun is written directly only
			// when paused, because otherwise the aiming loops apply currentTiltAngle.
			tiltK += gameControllerScript.realTimeDelta;
			float t = Mathf.InverseLerp(0f, tiltTime, tiltK);
			currentTiltAngle = Mathf.Lerp(startAngle, tiltAngle, RenteRa.EasyEase(t));
			if (sceneControllerScript.paused)
			{
				gun.eulerAngles = new Vector3(currentTiltAngle, gun.eulerAngles.y, 0f);
			}
			yield return null;
		}
	}

	public IEnumerator ManualControl(int callIndex)
	{
		angleIndicatorScript.ai.StartOscillateCharge();
		while (fpsControls && callIndex == manualControlIndex)
		{
			// While Fire1 is held, the tower refires at each reload. A press made in the same
			// frame as an exit click is not fired; ClickToExit handles it instead.
			if (Input.GetButton("Fire1") && (!Input.GetButtonDown("Fire1") || !accelLookScript.exit) && !attacking && !sceneControllerScript.paused)
			{
				yield return StartCoroutine_Auto(ManualShot());
			}
			else
			{
				yield return null;
			}
		}
	}

	public IEnumerator ManualShot()
	{
		attacking = true;
		angleIndicatorScript.ai.StartCoroutine_Auto(angleIndicatorScript.ai.UpdateCharge(manualInterval));
		GameObject shotObject = (GameObject)Instantiate(fireManualObject, fpsTransform.position, Quaternion.identity);
		Fireball shotInstance = (Fireball)shotObject.GetComponent(typeof(Fireball));
		// The projectile is handed the launch velocity last computed by AimerPosition.
		shotInstance.StartCoroutine_Auto(shotInstance.Initialize(relManualInterval, attackNumber, 1f / fireFadeRate, velocityVec));
		towerShotAudio.PlayOneShot(towerShotAudio.clip);
		CameraShake.cs.StartCoroutine_Auto(CameraShake.cs.ShakeCamera(fpsTransform.position, shakeTime, shakeVelocity));
		yield return StartCoroutine_Auto(WaitForShotTime(manualInterval));
		attacking = false;
	}

	/// <summary>
	/// Adds Time.deltaTime once per fixed step until the total reaches duration; a duration of zero
	/// or less returns at once.
	/// </summary>
	public IEnumerator WaitForShotTime(float duration)
	{
		float k = 0f;
		while (k < duration)
		{
			k += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
	}

	public IEnumerator ClickToExit(int callIndex)
	{
		// The aim collider exists only for the length of the manual session.
		aimCollider.active = true;
		while (fpsControls && callIndex == manualControlIndex)
		{
			if (Input.GetButtonDown("Fire1") && accelLookScript.exit)
			{
				sceneControllerScript.sc.StartCoroutine_Auto(sceneControllerScript.sc.ExitFirstPersonView());
			}
			yield return null;
		}
		aimCollider.active = false;
	}

	public IEnumerator AimerPosition()
	{
		// Starting a new run stops the previous one; SetShader's fade-back also increments this
		// counter to stop it.
		aimerPositionIndex++;
		int callIndex = aimerPositionIndex;
		while (callIndex == aimerPositionIndex)
		{
			// Solves y0 + vy·t + g·t²/2 = 0 for the positive root. For g −9.81, vy 1.74 and y0 2,
			// this gives a 19.62, b 3.47 and t ≈ (3.47+13)/19.62 ≈ 0.84 s.
			velocityVec = initialVelocity * fpsTransform.TransformDirection(localVelVec);
			float a = -2f * Physics.gravity.y;
			float b = 2f * velocityVec.y;
			float t = (b + Mathf.Sqrt(b * b + 4f * a * fpsTransform.position.y)) / a;
			aimTransform.position = fpsTransform.position + t * velocityVec;
			Vector3 aimPosition = aimTransform.position;
			// The marker is drawn a fixed height above the ground rather than at the computed
			// landing height.
			aimPosition.y = aimerOffset;
			aimTransform.position = aimPosition;
			if (!sceneControllerScript.paused)
			{
				aimColliderTransform.position = aimTransform.position;
			}
			yield return null;
		}
	}

	public override void SetTransparency(float t, float tFPS, bool theFPSTower)
	{
		// The first-person tower uses its own alpha value.
		float a = theFPSTower ? tFPS : t;
		foreach (Material material in towerMaterials)
		{
			Color c = material.color;
			c.a = a;
			material.color = c;
		}
		if ((bool)aimMaterial)
		{
			// The aim marker becomes more visible as the tower fades.
			aimColor.a = maxAlpha * RenteRa.EaseIn(1f - a);
			aimMaterial.SetColor("_TintColor", aimColor);
		}
	}

	public override void SetShader(bool fadeOut)
	{
		// Shader swaps happen only when the state changes, because repeating a swap would prefix
		// or strip the name a second time.
		if (!(transparencyState == fadeOut))
		{
			transparencyState = fadeOut;
			foreach (Material material in towerMaterials)
			{
				string shaderName = material.shader.name;
				if (fadeOut)
				{
					material.shader = Shader.Find("Transparent/" + shaderName);
				}
				else
				{
					// 12 is the length of "Transparent/", which the fade-out added.
					material.shader = Shader.Find(shaderName.Substring(12));
				}
			}
			// Only the tower at the selected grid index shows the aim marker.
			if (gridIndex == sceneControllerScript.indexG)
			{
				aimRenderer.enabled = transparencyState;
				aimScrollControl.enabled = transparencyState;
				if (!transparencyState)
				{
					aimerPositionIndex++;
				}
			}
		}
	}

	/// <summary>
	/// Asking for the current state does nothing. A newer call increments fireEffectsIndex, which
	/// stops an older ramp mid-fade. At a rate of 1, a full ramp takes about one second of real
	/// time.
	/// </summary>
	public IEnumerator FireEffects(bool state)
	{
		float fireK = 0f;
		if (fireEffects != state)
		{
			fireEffects = state;
			fireEffectsIndex++;
			int effectIndex = fireEffectsIndex;
			if (state)
			{
				towerAudio.Play();
				fireEmitter.emit = true;
				fireLight.enabled = true;
				while (fireIntensity < 1f && effectIndex == fireEffectsIndex)
				{
					fireIntensity += fireFadeRate * gameControllerScript.realTimeDelta;
					fireK = Mathf.Clamp01(fireIntensity);
					fireLight.intensity = lightIntensity * fireK;
					towerAudio.volume = fireVolume * fireK;
					yield return new WaitForFixedUpdate();
				}
			}
			else
			{
				while (fireIntensity > 0f && effectIndex == fireEffectsIndex)
				{
					fireIntensity -= fireFadeRate * gameControllerScript.realTimeDelta;
					fireK = Mathf.Clamp01(fireIntensity);
					fireLight.intensity = lightIntensity * fireK;
					towerAudio.volume = fireVolume * fireK;
					yield return new WaitForFixedUpdate();
				}
				// A fade-out that has been superseded leaves the emitter, light and audio alone.
				// SellTower waits for the light to turn off here.
				if (effectIndex == fireEffectsIndex)
				{
					fireEmitter.emit = false;
					fireLight.enabled = false;
					towerAudio.Stop();
				}
			}
		}
	}

	/// <summary>
	/// After an optional random pause, the tower switches to look mode if the global enemy is
	/// alive. Otherwise it turns toward the maze start marker, then waits for an enemy.
	/// </summary>
	public IEnumerator Idle(bool delay, int callIndex)
	{
		if (delay)
		{
			yield return new WaitForSeconds(RenteRa.RandomPause(currentRestDelay));
		}
		if (fpsControls || callIndex != idleIndex)
		{
			yield break;
		}
		if ((bool)enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive)
		{
			StartCoroutine_Auto(LockOnTarget(false, lockOnTargetIndex));
			yield break;
		}
		ghost.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform.position);
		ghost.eulerAngles = new Vector3(tiltAngle, ghost.eulerAngles.y, 0f);
		float startAngle = RenteRa.oneOverOneEighty * Quaternion.Angle(gun.localRotation, ghost.localRotation);
		// A 90-degree offset becomes 0.5 before easing; the result is divided by minIdleAngVel.
		float rotTime = Mathf.PI * RenteRa.EaseOut(startAngle) / minIdleAngVel;
		float rotK = 0f;
		while (rotK < rotTime && (!fpsControls && callIndex == idleIndex))
		{
			rotK += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, rotTime, rotK);
			gun.localRotation = Quaternion.Lerp(gun.localRotation, ghost.localRotation, RenteRa.EasyEase(t));
			ghost.eulerAngles = new Vector3(currentTiltAngle, ghost.eulerAngles.y, 0f);
			yield return new WaitForFixedUpdate();
		}
		// Each idle pass restarts itself without delay until a live enemy appears or it is
		// cancelled; a dead one would restart it at once, over and over.
		while (!((bool)enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive) && (!fpsControls && callIndex == idleIndex))
		{
			yield return new WaitForFixedUpdate();
		}
		if (!fpsControls && callIndex == idleIndex)
		{
			StartCoroutine_Auto(Idle(false, idleIndex));
		}
	}

	public IEnumerator Shot()
	{
		// A local reference keeps this pass on one array even if UpdateTargets replaces the field.
		Pathwalk[] targetList = targetsInRange;
		// Every live target inside the cone is hit, not only lastEnemy.
		for (int i = 0; i < targetList.Length; i++)
		{
			if (!targetList[i] || !targetList[i].objectAlive)
			{
				continue;
			}
			Vector3 targetDirection = targetList[i].thisTransform.position - gun.position;
			targetDirection.y = 0f;
			Vector3 gunDirection = gun.TransformDirection(Vector3.forward);
			gunDirection.y = 0f;
			float angle = Vector3.Angle(gunDirection, targetDirection);
			if (!(angle < coneHalfAngle))
			{
				continue;
			}
			attacking = true;
			// Row-major index with numTowers columns: 5 towers, damageNumber 2 and attackNumber 1
			// give 11.
			int damageIndex = sceneControllerScript.numTowers * targetList[i].damageNumber + attackNumber;
			if (UnityEngine.Random.value < instantKillProb)
			{
				GameObject critObject = (GameObject)Instantiate(fireCritObject, targetList[i].thisTransform.position, Quaternion.identity);
				fireCriticalScript critInstance = (fireCriticalScript)critObject.GetComponent(typeof(fireCriticalScript));
				critInstance.Initialize(targetList[i], instantKillRatio * Damage.damageMatrix[damageIndex]);
			}
			else
			{
				targetList[i].ApplyDamage(Damage.damageMatrix[damageIndex], fireForce, gun.position, explosionRadius, explosionDepth);
			}
		}
		if (attacking)
		{
			float k = 0f;
			while (k < Damage.attackInterval[attackNumber])
			{
				k += Time.deltaTime;
				yield return new WaitForFixedUpdate();
			}
			attacking = false;
		}
		else
		{
			// With no hit, waiting one fixed step keeps FireWhenReady from looping within a single
			// frame.
			yield return new WaitForFixedUpdate();
		}
	}

	public override void UpdateTargets()
	{
		previousTarget = lastEnemy;
		targetsInRange = enemyListScript.GenerateAliveList(enemyList);
		switch (targetsInRange.Length)
		{
		case 0:
			lastEnemy = null;
			break;
		case 1:
			lastEnemy = targetsInRange[0];
			break;
		default:
		{
			// Only an enemy whose squared distance is below 1,000,000 (1000 units) qualifies, and
			// the strict comparison keeps the earlier of two equally near enemies.
			float closestSqrDist = 1000000f;
			foreach (Pathwalk enemy in targetsInRange)
			{
				float sqrDist = (enemy.thisTransform.position - gun.position).sqrMagnitude;
				if (sqrDist < closestSqrDist)
				{
					closestSqrDist = sqrDist;
					lastEnemy = enemy;
				}
			}
			break;
		}
		}
		// In manual mode the selection is still updated, but the automatic routines are not
		// restarted.
		if (!fpsControls)
		{
			AutoControl(true);
		}
	}

	/// <summary>
	/// With no enemy, the tower cancels everything and idles. With a new enemy, or when delay is
	/// false, it cancels everything and locks on to attack. With the same enemy and delay true,
	/// tracking continues untouched.
	/// </summary>
	public void AutoControl(bool delay)
	{
		if (lastEnemy == null)
		{
			StartCoroutine_Auto(FireEffects(false));
			lockOnTargetIndex++;
			fireWhenReadyIndex++;
			idleIndex++;
			StartCoroutine_Auto(Idle(delay, idleIndex));
		}
		else if (lastEnemy != previousTarget || !delay)
		{
			StartCoroutine_Auto(FireEffects(false));
			lockOnTargetIndex++;
			fireWhenReadyIndex++;
			idleIndex++;
			StartCoroutine_Auto(LockOnTarget(true, lockOnTargetIndex));
		}
	}

	public override IEnumerator SellTower(bool upgrade)
	{
		lockOnTargetIndex++;
		fireWhenReadyIndex++;
		idleIndex++;
		StartCoroutine_Auto(FireEffects(false));
		// Fire that is already off leaves the light disabled, so this loop exits at once.
		while (fireLight.enabled)
		{
			yield return null;
		}
		// Saved so that an upgrade tower built in this slot starts at the same gun rotation.
		upgradeButtonScript.lastLocalRotation = gun.localRotation;
		sceneControllerScript.gridAvailable[gridIndex] = true;
		Destroy(aimMaterial);
		Destroy(gameObject);
	}

	public override void EnterFirstPersonView()
	{
		// The charge starts full on entry, and the aimer begins updating the launch velocity.
		angleIndicatorScript.chargeLevel = 1f;
		pilotEmitter.emit = false;
		StartCoroutine_Auto(AimerPosition());
	}
}
