using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class ghostScript:MonoBehaviour{

	public Renderer[] ghostRenderers;		//tower disc and gun
	public Renderer[] rangeRenderers;	//collider circles;
	public string colorType="_Color";			//  "_Color" or "_TintColor"
	public float ghostMaxAlpha=.75f;
	[HideInInspector] public Color instanceColor;

	public static float ghostFadeRate=4;			//constants
	public static float ghostPulsateRate=5;

	public static Color ghostColor=new Color(.85f,.85f,1,1);
	public static float oscAmp=.08f;

	private Transform thisTransform;
	private float fadeT;	//0-1 fade parameter
	private int routineIndex;
	private Material rangeMaterial;				//instanced
	private Material[] towerMaterials;			//tower materials

	private Color rangeColor=new Color(.25f,.25f,.25f,1);						//lerp b/w black and response color for images

	private bool ghostActive;
	private bool rangeActive;

	public void Awake() {thisTransform=transform;}

	public void Start(){
		routineIndex=0;
		ZeroFade();
		instanceColor=ghostColor;
		instanceColor.a=0;					//start transparent

		UnityScript.Lang.Array a=new UnityScript.Lang.Array();
		foreach(Renderer gr in ghostRenderers)
			foreach(Material m in gr.materials)
				 a.Add(m);
		towerMaterials=(Material[])a.ToBuiltin(typeof(Material));

		 // A single instanced copy is shared by every range renderer, so one SetColor tints all
		 // circles and the shared asset stays unchanged.
		 rangeMaterial=(Material)Instantiate(rangeRenderers[0].sharedMaterial);		//instantiate collider circle material
		 rangeMaterial.SetColor("_TintColor",Color.black);
		foreach(Renderer rr in rangeRenderers)
			rr.material=rangeMaterial;

		SetGhostRangeActive(true,true);
		ShowRenderers(false);			//this object's appearance and collider not active to outside objects...but active to tower and bullet releases
	}

	public void SetGhostRangeActive(bool ghostAct,bool rangeAct){
		ghostActive=ghostAct;
		rangeActive=rangeAct;
	}

	public void SetTransform(Vector3 pos,Quaternion rot){
		pos.y=0;
		thisTransform.position=pos;		//position gets set to 0 height
		thisTransform.rotation=rot;
	}

	public void ZeroFade(){
		fadeT=0;
	}
	public IEnumerator ShowHideRoutine(bool state){

		int i;		//local inc index for this routine call
		// Each call takes a new index, and any older routine still running sees the mismatch and
		// stops. Only the latest show or hide call drives fadeT.
		routineIndex++;
		i=routineIndex;

 		if(state){	//showing
 		 ShowRenderers(true);
 		 while(fadeT<1 && i==routineIndex){
 		 fadeT+=ghostFadeRate*gameControllerScript.realTimeDelta;
 		 GraphicsColor();
 		 yield return null;
 		 }
 		 float osc=0;
 		 while(i==routineIndex){
 		  osc+= ghostPulsateRate*gameControllerScript.realTimeDelta;
 		  // The pulse stays between 1-2*oscAmp and 1. With oscAmp .08, cos=1 gives 1 and cos=-1
 		  // gives .84.
 		  fadeT=1+ oscAmp*(Mathf.Cos(osc)-1);
 		  GraphicsColor();
 		  yield return null;
		  }
		}

		else{	//hiding
 		 while(fadeT>0 && i==routineIndex){
 		 fadeT-=ghostFadeRate*gameControllerScript.realTimeDelta;
 		 GraphicsColor();
 		 yield return null;
 		 }
 		 // Renderers are switched off only if no newer show call took over during the fade.
 		 if(i==routineIndex){
 		 fadeT=0;
 		 ShowRenderers(false);
 		 }
		}
 	  }

 	public void SetRangeColor(Color col){				//set tower collider image color
 		rangeColor=.5f*col;
	}

	public void GraphicsColor(){
	   // fadeT can overshoot 0 or 1 by one step, but Mathf.Lerp and Color.Lerp clamp it.
	   instanceColor.a=Mathf.Lerp(0,ghostMaxAlpha,fadeT);
	   foreach(Material m in towerMaterials)
		m.SetColor(colorType,instanceColor);					//"_Color" stored in Editor

	    Color temp=Color.Lerp(Color.black,rangeColor,fadeT);
		temp.a=.5f;
			rangeMaterial.SetColor("_TintColor",temp);
	}

	public void ShowRenderers(bool state){

	  foreach(Renderer gr in ghostRenderers)
		gr.enabled= state && ghostActive;
	  foreach(Renderer rr in rangeRenderers)
		rr.enabled= state && rangeActive ;
	 	  }
}
