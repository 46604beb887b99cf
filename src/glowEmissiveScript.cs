using UnityEngine;
using System;

[Serializable]
public class glowEmissiveScript:MonoBehaviour{

 public int materialIndex=0;		//zero index material that will respond to sceneControllerScript base color
 public Color startColor=Color.black;
 public Color endColor=Color.gray;

 private Material[] vlMaterial;	//Emission Color is set to base color

 /// <summary>
 /// renderer.materials gives this renderer its own copies, so emission changes stay local.
 /// OnDestroy destroys those copies; a disable keeps them, as Start does not run again.
 /// </summary>
 public void Start() {vlMaterial=renderer.materials;}

 public void LateUpdate(){

 	Color col=Color.Lerp(startColor,endColor,sceneControllerScript.colorLerpParameter);
	vlMaterial[materialIndex].SetColor("_Emission",col);

	 }

 public void OnDestroy(){
 	foreach(Material vlm in vlMaterial) Destroy(vlm);
 	}

}
