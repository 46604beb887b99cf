using UnityEngine;
using System;

//*****FIRST PERSON TOWER ATTACK***
//local player defensive view
[Serializable]
public class fpsTower:MonoBehaviour{

	public bool turning;	//look towards muzzle, defensive player combat camera possible

	Transform fpsTransform;		//camera transform  that will point towards muzzle
	Transform fpsTransformParent;	//same as parent camera transform, to be tucked under this.transform later

	public void Awake(){

		fpsTransform=((towerInfo)GetComponent(typeof(towerInfo))).fpsTransform;
		// The original parent is cached so EnterFirstPersonView can return the camera to it after
		// ExitFirstPersonView moves it under this transform.
		fpsTransformParent=fpsTransform.parent;
	}

	public void EnterFirstPersonView()		//triggered by defending player's HUD button call
 {	if(turning){
		fpsTransform.parent = fpsTransformParent;
		fpsTransform.localPosition = Vector3.zero;
		fpsTransform.localRotation = Quaternion.identity;
	   }
	 else if(enemyListScript.lastEnemy) fpsTransform.LookAt(enemyListScript.lastEnemy.thisTransform);
	 else fpsTransform.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
 }

	public void ExitFirstPersonView()		//triggered by defending player's HUD button call
 { if(turning) fpsTransform.parent = transform;
 }


}
