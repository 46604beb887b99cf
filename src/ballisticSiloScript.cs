/*
 * Runs a missile silo tower. The LaunchMissiles coroutine loops forever: it waits for a live last
 * enemy, pauses, plays the door animation forward, spawns and registers a missile, pauses, then
 * plays the doors backward. Every pause is a random fraction of netInterval, which is the tower's
 * attack interval minus both door animation times. In first-person view the silo hands its latest
 * missile to the static fpsMisControl, and FpsTrackMissile moves the camera assembly with it.
 * MouseLook(false) releases the missile, and ResetFPSAssembly arcs the assembly back to its
 * marker; callIndex counters let older coroutines stop once the view changes.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class ballisticSiloScript : transparencyControl
{

	public static float relArcDepth = 0.25f;
	public float initialDistance = 0.5f;
	public GameObject missile;
	public float openingSpeed = 1f;
	public float closingSpeed = 1f;
	public float relPreLaunchDelay = 0.12f;
	public float relOpenDelay = 0.29f;
	public float relPostLaunchDelay = 0.59f;
	public float camTransitionTime = 1f;
	public Transform fpsAssembly;
	public Transform fpsAssemblyMarker;
	public AudioClip openingSound;
	public AudioClip closingSound;
	public accelLookScript accelLookInstance;
	private Animation openingAnim;
	private bool launchSuccessful = new bool();
	public static int siloHUDIndex = 4;
	/// <summary>
	/// This silo's most recent missile, held until first-person view claims it or the tower is
	/// sold.
	/// </summary>
	private ballisticMissileScript currFpsMisControl;
	/// <summary>
	/// Set when first-person view starts with no missile to follow, so the next launch is given to
	/// the camera at once.
	/// </summary>
	private bool waitingInFpsMode = new bool();
	/// <summary>
	/// Shared by all silos: the missile the first-person camera currently follows, or null when
	/// there is none.
	/// </summary>
	public static ballisticMissileScript fpsMisControl;
	/// <summary>
	/// Raised on every MouseLook call, so older ClickToExit loops see a mismatch and end.
	/// </summary>
	private int manualControlIndex = 0;
	private bool transitionComplete = new bool();
	/// <summary>
	/// True while ResetFPSAssembly runs; tracking waits on it, and no second reset starts
	/// meanwhile.
	/// </summary>
	private bool positioningAssembly = new bool();
	private float openingAnimLength;
	private float closingAnimLength;
	/// <summary>
	/// Time left for the three random pauses, e.g. attack interval 5, clip 1 s, both speeds 1 gives
	/// 5 - 1 - 1 = 3 s.
	/// </summary>
	private float netInterval;
	/// <summary>
	/// Live missiles from every silo; RemoveMissile deletes entries.
	/// </summary>
	public static UnityScript.Lang.Array currentMissileList = new UnityScript.Lang.Array();
	private AudioSource towerAudio;
	private Transform thisTransform;


	public void Start()
	{
		this.thisTransform = transform;
		towerAudio = this.GetComponent<AudioSource>();
		openingAnim = (Animation)GetComponentInChildren(typeof(Animation));
		var length = openingAnim.clip.length;
		// Clip length over playback speed gives the real duration, e.g. a 2 s clip at speed 2
		// takes 1 s.
		openingAnimLength = length / openingSpeed;
		closingAnimLength = length / closingSpeed;
		netInterval = Damage.attackInterval[attackNumber] - openingAnimLength - closingAnimLength;
		// Playing and then disabling every state leaves the doors bound to the clip but frozen;
		// AnimationControl re-enables them to move.
		openingAnim.Play();

		foreach (AnimationState animState in openingAnim)
			animState.enabled = false;

		this.launchSuccessful = false;
		this.waitingInFpsMode = false;
		this.transitionComplete = false;
		this.positioningAssembly = false;
		this.manualControlIndex = 0;

		this.StartCoroutine(this.LaunchMissiles());
	}

	/// <summary>
	/// Runs the door clip for animLength seconds at animSpeed, where a negative speed plays it
	/// backward. It then pins normalizedTime to 1 (forward) or 0 (backward) and samples, so the
	/// doors rest fully open or closed. Finally it disables the states again so they hold that
	/// pose.
	/// </summary>
	public IEnumerator AnimationControl(float animSpeed, float animLength)
	{

		float aniTime;
		foreach (AnimationState animState in openingAnim)
		{
			animState.enabled = true;
			animState.speed = animSpeed;
		}

		aniTime = 0;
		while (aniTime < animLength)
		{
			aniTime += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		float sampleTime;
		if (animSpeed > 0)
			sampleTime = 1.0f;
		else
			sampleTime = 0;

		foreach (AnimationState animState in openingAnim)
			animState.normalizedTime = sampleTime;
		openingAnim.Sample();

		foreach (AnimationState animState in openingAnim)
			animState.enabled = false;
	}

	public IEnumerator LaunchMissiles()
	{
		float localTimer;
		float delay;

		while (true)
		{

			// Blocks until a last enemy exists and is alive.
			while (!enemyListScript.lastEnemy || !enemyListScript.lastEnemy.objectAlive)
				yield return new WaitForFixedUpdate();

			localTimer = 0f;
			delay = RenteRa.RandomPause(this.relPreLaunchDelay * this.netInterval);

			while (localTimer < delay)
			{
				localTimer += Time.deltaTime;
				yield return new WaitForFixedUpdate();
			}

			// The tower doors begin opening.

			if (!enemyListScript.lastEnemy || !enemyListScript.lastEnemy.objectAlive)
				continue;

			//open the tower doors
			towerAudio.clip = this.openingSound;
			towerAudio.Play();
			// Yielding on the nested coroutine holds the loop until the doors are fully open.
			yield return this.StartCoroutine(this.AnimationControl(this.openingSpeed, this.openingAnimLength));

			// Checks the target again after the doors open, since it may have died meanwhile.
			// Without a launch, launchSuccessful stays false, so the doors still close but the
			// post-launch pause is skipped.
			if (enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive)
			{

				//The magic
				this.launchSuccessful = true;

				var currMis = (GameObject)Instantiate(missile, this.thisTransform.position, Quaternion.identity);
				currFpsMisControl = (ballisticMissileScript)currMis.GetComponent(typeof(ballisticMissileScript));
				currFpsMisControl.InitializeMissile();
				// Pitching -90 degrees about x turns the missile's forward to world up, so the
				// translate lifts it initialDistance out of the silo.
				currFpsMisControl.thisTransform.Rotate(-90f * Vector3.right);
				currFpsMisControl.thisTransform.Translate(Vector3.forward * initialDistance);
				ballisticSiloScript.currentMissileList.Add(currFpsMisControl);
				currFpsMisControl.Initialize();
				// Matches the tower's shader state; alpha is applied only once the first-person
				// transition has finished.
				currFpsMisControl.SetShader(this.transparencyState);
				if (sceneControllerScript.fpsView && sceneControllerScript.fpsTransitionComplete)
					currFpsMisControl.SetTransparency(sceneControllerScript.towerTransparency, 0f, this.waitingInFpsMode);

				// When first-person view is waiting for a launch, this missile becomes the tracked
				// one immediately.
				if (this.waitingInFpsMode)
				{
					this.waitingInFpsMode = false;
					ballisticSiloScript.fpsMisControl = currFpsMisControl;
					currFpsMisControl = null;
					this.StartCoroutine(this.FpsTrackMissile(sceneControllerScript.fpsViewIndex));
				}
			}

			localTimer = 0f;
			delay = RenteRa.RandomPause(this.relOpenDelay * this.netInterval);

			while (localTimer < delay)
			{
				localTimer += Time.deltaTime;
				yield return new WaitForFixedUpdate();
			}

			// Close the silo doors.
			towerAudio.clip = this.closingSound;
			towerAudio.Play();
			// Negative speed plays the same clip backward to shut the doors.
			yield return this.StartCoroutine(
				AnimationControl(this.closingSpeed * -1, this.closingAnimLength)
				);
			// wait then allow next attack.
			if (this.launchSuccessful)
			{
				this.launchSuccessful = false;
				localTimer = 0f;
				delay = RenteRa.RandomPause(this.relPostLaunchDelay * this.netInterval);
				while (localTimer < delay)
				{
					localTimer += Time.deltaTime;
					yield return new WaitForFixedUpdate();
				}
			}
		}
	}

	public override IEnumerator SellTower(bool upgrade)
	{
		// launchSuccessful is true only from spawn until the doors close, so a missile is
		// destroyed only if the silo is sold within that window.
		if (currFpsMisControl && launchSuccessful)
			currFpsMisControl.DestroyMissile(false);

		sceneControllerScript.gridAvailable[gridIndex] = true;
		Destroy(this.gameObject);

		return null;
	}

	public override void EnterFirstPersonView()
	{
		// Aims fpsTransform at the last enemy's predicted position over the transition time, or at
		// the maze start marker when no enemy is alive.
		angleIndicatorScript.chargeLevel = 0f;
		var trackingTarget = false;

		if (enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive)
		{
			towerInfo.AimUsingPrediction(fpsTransform, enemyListScript.lastEnemy, sceneControllerScript.transitionTime);
			trackingTarget = true;
		}
		if (!trackingTarget)
		{
			fpsTransform.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
		}
		this.ReEnteringFPV();
	}

	public override void ReEnteringFPV()
	{
		StartCoroutine(this.EnterFirstPersonViewRoutine(sceneControllerScript.fpsViewIndex));
	}

	/// <summary>
	/// Claims this silo's latest missile for the camera. If that missile has already finished
	/// launching, it is dropped and the silo waits for the next one. The routine then waits until
	/// the transition is complete and the assembly has stopped. It enables mouse look only if
	/// callIndex still matches fpsViewIndex, meaning no newer view change has happened.
	/// </summary>
	public IEnumerator EnterFirstPersonViewRoutine(int callIndex)
	{
		if (currFpsMisControl)
		{
			fpsMisControl = currFpsMisControl;
			currFpsMisControl = null;
			if (fpsMisControl.launchComplete)
			{
				fpsMisControl = null;
				this.waitingInFpsMode = true;
			}
			else
			{
				this.StartCoroutine(this.FpsTrackMissile(sceneControllerScript.fpsViewIndex));
			}
		}
		else
		{
			this.waitingInFpsMode = true;
		}

		while ((this.positioningAssembly || !this.transitionComplete) && callIndex == sceneControllerScript.fpsViewIndex)
			yield return null;

		if (callIndex == sceneControllerScript.fpsViewIndex)
			this.accelLookInstance.MouseLook(true);
	}

	//the system that tracks the missiles is dependent on the cameras, so if the camera moves the system has to move with it.
	public IEnumerator FpsTrackMissile(int callIndex)
	{
		//wait until the currently launched missile has reached the correct camera position.
		var localBool = true;
		// Waits while the missile's camera marker is below the assembly marker, that is, until the
		// missile has climbed to camera height.
		while (localBool && fpsMisControl != null && callIndex == sceneControllerScript.fpsViewIndex)
		{
			if (fpsMisControl.cameraMarker.position.y < this.fpsAssemblyMarker.position.y)
				yield return null;
			else
				localBool = false;
		}

		if (fpsMisControl != null && callIndex == sceneControllerScript.fpsViewIndex)
		{
			fpsMisControl.fpsTransform = this.fpsTransform;
			fpsMisControl.EnterFirstPersonView();
		}
		//After the assembly is no longer moving, move it vertically above the point the missile was launched.
		while (this.positioningAssembly == true && fpsMisControl != null && callIndex == sceneControllerScript.fpsViewIndex)
			yield return null;

		// From here the assembly follows the missile's camera marker each frame until the missile
		// is released or the view changes.
		while (fpsMisControl != null && callIndex == sceneControllerScript.fpsViewIndex)
		{
			this.fpsAssembly.position = fpsMisControl.cameraMarker.position;
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// True starts a ClickToExit loop tied to the new index. False disables mouse look, releases
	/// the tracked missile and arcs the assembly home unless a reset is already moving it.
	/// </summary>
	public override void MouseLook(bool enterOrExit)
	{
		this.transitionComplete = enterOrExit;
		this.manualControlIndex = this.manualControlIndex + 1;

		if (enterOrExit == true)
		{
			this.StartCoroutine(this.ClickToExit(this.manualControlIndex));
		}
		else
		{
			this.accelLookInstance.MouseLook(false);
			this.waitingInFpsMode = false;
			if (fpsMisControl != null)
				fpsMisControl.ExitFirstPersonView();
			fpsMisControl = null;
			if (!positioningAssembly)
				StartCoroutine(this.ResetFPSAssembly());
		}
	}

	public IEnumerator ResetFPSAssembly()
	{
		Vector3 startingPosition;
		float diameter;
		float duration;
		float localTime;
		float transVar;
		this.positioningAssembly = true;
		startingPosition = fpsAssembly.position;
		diameter = Vector3.Distance(startingPosition, fpsAssemblyMarker.position);
		// Duration grows with the square root of the distance, e.g. camTransitionTime 1 and
		// distance 2 give sqrt(pi), about 1.77 s.
		duration = camTransitionTime * Mathf.Sqrt(0.5f * Mathf.PI * diameter);
		localTime = 0;
		while (localTime < duration)
		{
			localTime += gameControllerScript.realTimeDelta;
			transVar = RenteRa.EasyEase(Mathf.InverseLerp(0, duration, localTime));
			if (fpsMisControl != null)
			{
				// While the missile is still below the marker, the arc heads for the marker; after
				// that it heads for the missile's camera marker, so the move ends on the missile.
				if (fpsMisControl.cameraMarker.position.y < fpsAssemblyMarker.position.y)
					fpsAssembly.position = this.SlerpAssemblyPosition(startingPosition, fpsAssemblyMarker.position, diameter, transVar);
				else
				{
					fpsAssembly.position = this.SlerpAssemblyPosition(startingPosition, fpsMisControl.cameraMarker.position, diameter, transVar);
				}
			}
			else
			{
				fpsAssembly.position = this.SlerpAssemblyPosition(startingPosition, fpsAssemblyMarker.position, diameter, transVar);
			}
			yield return null;
		}
		this.positioningAssembly = false;
		yield break;
	}

	/// <summary>
	/// The centre is the midpoint lowered by relArcDepth times dia, and slerping the two offsets
	/// from it traces an arc above the straight line. E.g. ends (0,0,0) and (4,0,0) with dia 4:
	/// centre (2,-1,0), offsets (-2,1,0) and (2,1,0), so t = 0.5 gives about (2,1.24,0).
	/// </summary>
	public Vector3 SlerpAssemblyPosition(Vector3 sunrise, Vector3 sunset, float dia, float t)
	{
		var stationPosition = (sunrise + sunset) * 0.5f;
		stationPosition.y = stationPosition.y - relArcDepth * dia;
		var riseRelPos = sunrise - stationPosition;
		var setRelPos = sunset - stationPosition;
		return (Vector3.Slerp(riseRelPos, setRelPos, t) + stationPosition);
	}

	/// <summary>
	/// A Fire1 press asks the scene controller to leave first-person view; the loop ends when the
	/// view closes or a newer MouseLook call raises the index.
	/// </summary>
	public IEnumerator ClickToExit(int callIndex)
	{
		while (sceneControllerScript.fpsView && callIndex == this.manualControlIndex)
		{
			if (Input.GetButtonDown("Fire1"))
				sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.ExitFirstPersonView());
			yield return null;
		}
		yield break;
	}

	public override void SetShader(bool fadeOut)
	{
		// Acting only on a change keeps the prefix from being added twice; Substring(12) strips
		// the 12-character "Transparent/" added on fade-out.
		if (transparencyState != fadeOut)
		{
			transparencyState = fadeOut;
			string shaderString;
			foreach (var localVar in towerMaterials)
			{
				shaderString = localVar.shader.name;
				if (fadeOut)
				{
					localVar.shader = Shader.Find("Transparent/" + shaderString);
				}
				else
				{
					localVar.shader = Shader.Find(shaderString.Substring(12));
				}
			}
		}
	}

	public override void SetTransparency(float t, float tFPS, bool theFPSTower)
	{
		// Writes alpha t into every tower material's colour; the FPS arguments do not change the
		// result.
		foreach (var localVar in towerMaterials)
		{
			Color shadedColor = localVar.color;
			shadedColor.a = t;
			localVar.color = shadedColor;
		}
	}

	/// <summary>
	/// Scans by index and removes the first entry equal to mis; a missile not in the list changes
	/// nothing.
	/// </summary>
	public static void RemoveMissile(ballisticMissileScript mis)
	{
		var i = 0;
		foreach (ballisticMissileScript listedMis in currentMissileList)
		{
			if (listedMis == mis)
			{
				currentMissileList.RemoveAt(i);
				break;
			}
			i = i + 1;
		}
	}
}
