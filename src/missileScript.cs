/*
 * Steers a missile toward a moving Pathwalk target, aiming at a predicted intercept point.
 * Initialize must run before Start, because Start parents the graphics under thisTransform and
 * only Initialize sets it. Launch fades the light in while SeekTarget speeds up and turns on each
 * physics step. A hit on the target's collider damages and freezes the target, then clears
 * theTarget, which ends the seek loop. The loop also ends once the target is no longer alive; the
 * collider is then removed, the light fades over trailTime, the sound finishes and the object is
 * destroyed.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 
public class missileScript : MonoBehaviour {
	
	public float finalVelocity=4;
	public float relRotationSpeed=0.5f;
	public float rotPow=4;
	public float accel=1;
	public float launchTime=0.5f;
	public float explosionForce=10;
	public float explosionDepth=1;
	public float freezeFrac=0.5f;
	public float freezeTime=2;
	public float defrostTime=1.0f;
	public GameObject missileGraphics;
	public GameObject coldSparks;
	
	[HideInInspector]
	public Transform thisTransform;
	
	float originalIntensity;
	int attackNumber;
	
	Pathwalk theTarget;
	Light thisLight;
	AudioSource thisAudio;
	public float trailTime= 1.0f;
	
	public void Initialize(Pathwalk newTarget, int num){
		theTarget=newTarget;
		attackNumber=num;
		thisTransform=transform;
		
	}
	
	public void Start () {
		thisAudio=audio;
		thisLight=light;
		originalIntensity=thisLight.intensity;
		thisLight.intensity=0;
		GameObject graphics=(GameObject)Instantiate(missileGraphics,Vector3.zero,Quaternion.identity);
		Transform gx=graphics.transform;
		gx.parent=thisTransform;
		gx.localPosition=Vector3.zero;
		gx.localRotation=Quaternion.identity;
		
		StartCoroutine(Launch());
		StartCoroutine(SeekTarget());
		
	}
	
	public void OnTriggerEnter(Collider other){
		// Only the collider of the assigned target counts, and only while that target is alive.
		// Clearing theTarget afterwards blocks repeat hits.
		if(theTarget!=null&&theTarget.objectAlive&&other==theTarget.collider){
			Instantiate(coldSparks,thisTransform.position,thisTransform.rotation);
			theTarget.StartCoroutine(theTarget.Freeze(freezeFrac,freezeTime,defrostTime,0,theTarget.freezeInfo.freezeT));
			int dmgIndex=sceneControllerScript.numTowers*theTarget.damageNumber+attackNumber;
			
			theTarget.ApplyDamage(Damage.damageMatrix[dmgIndex],explosionForce,thisTransform.position,0,explosionDepth);	
			theTarget=null;	
			if(thisAudio)thisAudio.Play();
		}
	}
	
	
	public IEnumerator Launch(){
		float launchFrac=0;
		while(launchFrac<launchTime){
			launchFrac+=Time.deltaTime;
			thisLight.intensity=originalIntensity*Mathf.InverseLerp(0,launchTime,launchFrac);
			yield return null;
		}
	}
	
	public IEnumerator SeekTarget(){
		float vFrac=0;
		bool seeking=true;
		while(theTarget!=null&&seeking){
			
			if(theTarget.objectAlive){
				RotateWithPrediction(relRotationSpeed*Mathf.Pow(vFrac,rotPow)*finalVelocity);
				thisTransform.Translate(vFrac*finalVelocity*Time.deltaTime*Vector3.forward);
				yield return new WaitForFixedUpdate();
				vFrac+=Time.deltaTime*accel;
				vFrac=Mathf.Clamp01(vFrac);
			}else{
				seeking=false;
			}
		}
		Destroy (collider);
		float trailFrac=0;
		while(trailFrac<trailTime){
			trailFrac+=Time.deltaTime;
			thisLight.intensity=originalIntensity*Mathf.InverseLerp(trailTime,0,trailFrac);
			yield return null;
		}
		
		while(thisAudio && thisAudio.isPlaying){
			yield return null;
		}
		
		Destroy (gameObject);
		yield break;
		
		
	}
	
	public void RotateWithPrediction(float rotationSpeed){
		Vector3 targetVel;
		float descr;
		float sol_A;
		float sol_B;
		float sol_C;
		
		Vector3 aimVec=theTarget.thisTransform.position-thisTransform.position;
		Vector3 solVec=aimVec;
		if(finalVelocity>theTarget.currentSpeed){
			// Solves |aimVec + t*targetVel| = finalVelocity*t for the intercept time t. Dividing
			// through by this negative factor gives the quadratic t^2 + sol_B*t + sol_C = 0.
			sol_A=1/(theTarget.currentSpeed*theTarget.currentSpeed-finalVelocity*finalVelocity);
			targetVel=theTarget.WorldVelocity();
			sol_B=2*sol_A*Vector3.Dot(aimVec,targetVel);
			sol_C=sol_A*aimVec.sqrMagnitude;
			descr=sol_B*sol_B-4*sol_C;
			// sol_C is negative, so the + root is the positive time. For a still target 8 units
			// away with speed 4, descr is 16 and t = 2, and the aim stays direct.
			if(descr>0)solVec+=0.5f*(Mathf.Sqrt(descr)-sol_B)*targetVel;
		}
		
		if(solVec.sqrMagnitude<0.001f)return;
		thisTransform.rotation=Quaternion.Lerp(thisTransform.rotation,Quaternion.LookRotation(solVec),rotationSpeed*Time.deltaTime);
	}
}
