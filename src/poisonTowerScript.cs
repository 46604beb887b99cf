using System;
using UnityEngine;

[Serializable]
public class poisonTowerScript : basicTowerScript
{
	public float poisonTime;
	public float poisonDelay;
	public float animRelTime;
	public float crossFadeTime;
	public UnityEngine.Animation anim;
	public UnityEngine.GameObject poison;
	public accelLookScript accelLookInstance;
	public UnityEngine.Transform xAxis;
	public UnityEngine.Transform xAxisMarker;

	Pathwalk[] localEnemies;
	bool fpsControls;
	bool puffing;
	UnityEngine.Material poisonMaterial;
	int manualControlIndex;
	int autoControlIndex;
	bool attacking;
	UnityEngine.Vector3 instPosition;
	float attackAnimLength;
	int aiIndex;

	public poisonTowerScript() //Constructor, a place to initialize variables before GameObject initialization
	{
		poisonTime = 3; 		// the time in seconds a poisoned enemy will continue to take damage, even if out of range
		poisonDelay = 0.2f; 	// The time in seconds between damage instants for a poisoned enemy
		animRelTime = 0.5f;		//time for the puff animation to release poison after animation kicks off
		crossFadeTime = 0.1f;	// time in seconds required to change from idle to puff cycle and back, set equal to animRelTime for smooth transitions
	}
	public void Start() //Called at initialization
	{
		enemyList = new UnityScript.Lang.Array();
		fpsControls = false;
		puffing = false;
		attacking = false;
		instPosition = transform.position;
		poisonMaterial = ((ParticleRenderer)poison.GetComponent(typeof(ParticleRenderer))).sharedMaterial;
		autoControlIndex = 0;
		manualControlIndex = 0;
		aiIndex = 0;
		
		anim["idle"].wrapMode = UnityEngine.WrapMode.Loop;
		anim["idle"].layer = 0;
		anim["puff"].wrapMode = UnityEngine.WrapMode.Once;
		anim["puff"].layer = 0;
		
		attackAnimLength = anim["puff"].length;
		anim.Play("idle");
		UpdateTargets();
	}
	public override void MouseLook(bool state)
	{
		if (fpsControls != state)
		{
			fpsControls = state;
			accelLookInstance.MouseLook(state);
			
			manualControlIndex += 1;
			autoControlIndex += 1;
			
			if (state == true)
			{
				StartCoroutine_Auto(ClickToExit(manualControlIndex));
				StartCoroutine_Auto(ManualControl(manualControlIndex));
			}
			else
			{
				StartCoroutine_Auto(AutoControl(autoControlIndex));
			}
		}
	}
	/// <summary>
	/// Runs the automatic attack loop. It stops once first-person view is on, or once a newer call
	/// has bumped autoControlIndex, so only the latest loop keeps attacking.
	/// </summary>
	public System.Collections.IEnumerator AutoControl(int callIndex)
	{
		yield return new WaitForFixedUpdate();
		
		while ((!fpsControls) && (callIndex == autoControlIndex))
		{
			// Attacks only when no attack cycle or interval is running. With an empty target list
			// it just waits a fixed step and checks again.
			if ((localEnemies.Length > 0) && (attacking == false) && (puffing == false))
			{
				yield return StartCoroutine_Auto(Attack());
				yield return StartCoroutine_Auto(AttackInterval());
			}
			else
			{
				yield return new WaitForFixedUpdate();
			}
		}
	}
	public System.Collections.IEnumerator AttackInterval()
	{
		aiIndex += 1;
		int tempIndex = aiIndex;
		float attackTime = attackAnimLength;
		
		// attackTime starts at the puff length, so the pause is counted from the start of the
		// attack. If the random pause is no longer than the animation, the loop never runs and
		// attacking clears at once.
		float pauseTime = RenteRa.RandomPause(Damage.attackInterval[attackNumber]);

		while ((attackTime < pauseTime) && (tempIndex == aiIndex))
		{
			attackTime += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		// A newer AttackInterval bumps aiIndex, so an old interval ends without clearing attacking
		// and the newer one owns the flag.
		if (tempIndex == aiIndex) attacking = false;
	}
	public System.Collections.IEnumerator ManualControl(int callIndex)
	{
		angleIndicatorScript.ai.StartOscillateCharge();
		while ((fpsControls) && (callIndex == manualControlIndex))
		{
			// A held button fires. On the frame of a fresh press it fires only when
			// accelLookScript.exit is false, because that press belongs to ClickToExit instead.
			if ((Input.GetButton("Fire1")) && ((!Input.GetButtonDown("Fire1")) || (!accelLookScript.exit)) 
				&& (!sceneControllerScript.paused) && (!puffing))
			{
				angleIndicatorScript.ai.StartCoroutine_Auto(angleIndicatorScript.ai.UpdateCharge(attackAnimLength));
				yield return StartCoroutine_Auto(Attack());
				
				// Not awaited, so in manual mode the next shot depends only on puffing. The
				// interval here just keeps attacking in step for AutoControl.
				StartCoroutine_Auto(AttackInterval());
			}
			else
			{
				yield return null;
			}
		}
	}
	public System.Collections.IEnumerator ClickToExit(int callIndex)
	{
		while ((fpsControls) && (callIndex == manualControlIndex))
		{
			if ((Input.GetButtonDown("Fire1")) && (accelLookScript.exit)) //Click to exit fpv
			{
				sceneControllerScript.sc.StartCoroutine_Auto(sceneControllerScript.sc.ExitFirstPersonView());
			}
			yield return null;
		}
	}
	public System.Collections.IEnumerator Attack() //Generate the screened enemies and destroy each
	{
		attacking = true;
		puffing = true;
		
		anim.CrossFade("puff", crossFadeTime);

		float counter = 0f;
		// The poison is released partway through the puff. For example, a 2 s puff with
		// animRelTime 0.5 releases at 1 s, and the rest of the clip plays after.
		float waitTime = attackAnimLength*animRelTime;
		
		while (counter < waitTime)
		{
			counter += Time.deltaTime;
			yield return new WaitForFixedUpdate();	
		}
		
		Instantiate(poison, instPosition, UnityEngine.Quaternion.identity);
		
		for (int i=0; i < localEnemies.Length; i++)
		{
			if ((localEnemies[i]) && (localEnemies[i].objectAlive))
			{
				// The damage matrix is flat, with one row per enemy damageNumber and numTowers
				// columns. For example, numTowers 5, damageNumber 2 and attackNumber 3 give index
				// 13.
				int index = sceneControllerScript.numTowers * localEnemies[i].damageNumber + attackNumber;
				// The total damage is spread over the ticks of the poison. For example, a matrix
				// value 30 with delay 0.2 and time 3 gives 2 per tick over 15 ticks, with at least
				// 1 per tick.
				int tempDamage = Mathf.RoundToInt(poisonDelay * Damage.damageMatrix[index]/poisonTime);
				localEnemies[i].StartCoroutine_Auto(localEnemies[i].Poison(poisonTime, poisonDelay, Mathf.Max(1, tempDamage), poisonMaterial, 0f));
			}
		}
	
		counter = 0f;							// Release remaining time of puff animation
		waitTime = attackAnimLength*(1f - animRelTime);
		
		while (counter < waitTime)
		{
			counter += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		
		anim.Play("idle");
		// puffing clears only after the idle clip is back on. SellTower waits on this flag.
		puffing = false;
	}
	public override void UpdateTargets()
	{
		// Refreshing targets restarts AutoControl with a new index, which ends any older loop.
		localEnemies = enemyListScript.GenerateAliveList(enemyList);
		if (!fpsControls)
		{
			autoControlIndex += 1;
			StartCoroutine_Auto(AutoControl(autoControlIndex));
		}
	}
	public override System.Collections.IEnumerator SellTower(bool upgrade) // Tower system called from hudControl
	{
		// The sale waits until the puff ends, unless the game is paused.
		while ((puffing) && (!sceneControllerScript.paused)) //Don't destroy a tower that is in the middle of its attack cycle
		{
			yield return new WaitForFixedUpdate();
		}
		//Change virtual network to eliminate this tower as a source of path for entry to the goal
		sceneControllerScript.gridAvailable[gridIndex] = true;
		Destroy(gameObject);
	}
	public System.Collections.IEnumerator AxesTrackAnimation() // Track the x-axis rotation while shifting tower for direct fpv
	{
		// The axis is kept on its marker while the view moves into first-person and for as long as
		// first-person view lasts.
		while (!sceneControllerScript.fpsTransitionComplete || sceneControllerScript.fpsView)
		{
			xAxis.position = xAxisMarker.position;
			fpsTransform.position = xAxisMarker.position;
			yield return null;
		}
	}
	public override void EnterFirstPersonView()
	{
		angleIndicatorScript.chargeLevel = 1f;
		
		StartCoroutine_Auto(AxesTrackAnimation());
		
		bool needTarget = false;
		// Aims at the first live local enemy. If there is none, it aims at the last enemy, and if
		// that is gone too, at the maze start marker.
		if ((localEnemies.Length > 0) && (localEnemies[0]) && (localEnemies[0].objectAlive))
		{
			towerInfo.AimUsingPrediction(fpsTransform, localEnemies[0], sceneControllerScript.transitionTime);
			needTarget = true;
		}
		if (!needTarget)
		{
			if ((enemyListScript.lastEnemy) && (enemyListScript.lastEnemy.objectAlive))
			{
				towerInfo.AimUsingPrediction(fpsTransform, enemyListScript.lastEnemy, sceneControllerScript.transitionTime);
				needTarget = true;
			}
			if (!needTarget)
			{
				fpsTransform.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
			}
		}
	}
}
