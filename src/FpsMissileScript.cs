/*
 * Drives a missile that homes on the fixed point targetPos. Start attaches the graphics and runs
 * three coroutines that share the alive and seeking flags. Launch fades the light in, SeekTarget
 * speeds up and turns toward targetPos on each physics step, and DistanceCheck clears seeking near
 * the point so the missile then flies straight. alive drops after lifeTime or on a trigger hit,
 * and SeekTarget then hides the mesh, removes the collider, fades the light, waits for the sound
 * and destroys the object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 
public class fpsMissileScript : MonoBehaviour {
	
	public float finalVelocity=4;
	public float relRotationSpeed=0.5f;
	public float rotPow=4;
	public float accel=2;
	public float launchTime=0.5f;
	public float explosionForce=10;
	public float explosionRadius=1;
	public float explosionDepth=1;
	public float freezeFrac=0.5f;
	public float freezeTime=2;
	public float defrostTime=1.0f;
	public float lifeTime=10;
	/// <summary>
	/// This is a squared distance, so the default 0.04 stops steering at 0.2 units from targetPos.
	/// </summary>
	public float minDistanceSqr=0.04f;
	public GameObject missileGraphics;
	public GameObject coldSparks;

	public Vector3 targetPos;
	public Collider towerCollider;
	[HideInInspector]
	public int attackNumber;
	
	float originalIntensity;
	Transform thisTransform;
	bool alive;
	bool seeking;
	
	public IEnumerator Start () {
		thisTransform=transform;
		originalIntensity=light.intensity;
		light.intensity=0;
		alive=true;
		seeking=true;
		GameObject graphics=(GameObject)Instantiate(missileGraphics,Vector3.zero,Quaternion.identity);
		Transform gx=graphics.transform;
		gx.parent=thisTransform;
		gx.localPosition=Vector3.zero;
		gx.localRotation=Quaternion.identity;
		StartCoroutine(Launch());
		StartCoroutine(SeekTarget());
		StartCoroutine(DistanceCheck());
		yield return new WaitForSeconds(lifeTime);
		alive=false;
	
	}
	
	public void OnTriggerEnter(Collider other){
		// A tower other than the launching one only makes sparks and ends the flight. The
		// launching tower's own collider falls through to the Pathwalk check.
		if(other.CompareTag("tower")&&other!=towerCollider){
			Instantiate(coldSparks,thisTransform.position,thisTransform.rotation);
			alive=false;
		}else{
			Pathwalk hitPath=(Pathwalk)other.GetComponent(typeof(Pathwalk));
			if(hitPath){
				Instantiate(coldSparks,thisTransform.position,thisTransform.rotation);
				// The matrix is read as a flat row-major table: with numTowers 4, damageNumber 2
				// and attackNumber 1, the index is 4*2+1 = 9.
				int dmgIndex=sceneControllerScript.numTowers*hitPath.damageNumber+attackNumber;
				hitPath.ApplyDamage(Damage.damageMatrix[dmgIndex],explosionForce,thisTransform.position,explosionRadius,explosionDepth);
				hitPath.StartCoroutine(hitPath.Freeze(freezeFrac,freezeTime,defrostTime,0,hitPath.freezeInfo.freezeT));
				audio.Play();
				alive=false;
			}
		}
	}
	
	public IEnumerator Launch(){
		float launchFrac=0;
		while(launchFrac<launchTime){
			launchFrac+=Time.deltaTime;
			light.intensity=originalIntensity*Mathf.InverseLerp(0,launchTime,launchFrac);
			yield return null;
		}
	}
	
	public IEnumerator SeekTarget(){
		float vFrac=0;
		while(alive){
			
			// The turn rate grows with vFrac raised to rotPow: at half speed with the defaults it
			// is 0.5^4*0.5*4 = 0.125.
			if(seeking)RotateObject(relRotationSpeed*Mathf.Pow(vFrac,rotPow)*finalVelocity);
			
			thisTransform.Translate(vFrac*finalVelocity*Time.deltaTime*Vector3.forward);
			yield return new WaitForFixedUpdate();
			// Raises the speed fraction by accel per second of elapsed time, so the default accel
			// of 2 reaches full speed after 0.5 s.
			vFrac+=Time.deltaTime*accel;
			vFrac=Mathf.Clamp(vFrac,0,1);
			
		}
		
		MeshRenderer gRender=(MeshRenderer)GetComponentInChildren(typeof(MeshRenderer));
		gRender.enabled=false;
		
		float trailTime=((TrailRenderer)GetComponentInChildren(typeof(TrailRenderer))).time;
		// Removing the collider stops further trigger hits while the trail and the light fade out.
		Destroy((Object)collider);
		
		float trailFrac=0;
		while(trailFrac<trailTime){
			trailFrac+=Time.deltaTime;
			light.intensity=originalIntensity*Mathf.InverseLerp(trailTime,0,trailFrac);
			yield return null;
		}
		
		while(audio.isPlaying){
			yield return null;
		}
		
		Destroy (gameObject);
		yield break;
	}
	
	public IEnumerator DistanceCheck(){
		float distSqr;
		while(seeking){
			distSqr=(thisTransform.position-targetPos).sqrMagnitude;
			if(distSqr<minDistanceSqr)seeking=false;
			yield return new WaitForFixedUpdate();
		}
	}
	
	public void RotateObject(float rotationSpeed){
		Vector3 aimVec=targetPos-thisTransform.position;
		if(aimVec.sqrMagnitude<0.001f)return;
		thisTransform.rotation=Quaternion.Lerp(thisTransform.rotation,Quaternion.LookRotation(aimVec),rotationSpeed*Time.deltaTime);
	}
}
