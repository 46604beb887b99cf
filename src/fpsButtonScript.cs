/*
 * Button behavior that can always act. When performed, it starts the scene controller's
 * first-person coroutine with -1; its Select does nothing.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class fpsButtonScript : MonoBehaviour
{
	public static bool canBuild;
	
	public virtual void OnEnable ()
	{
		canBuild = true;
	}
	
	public virtual void PerformAction ()
	{
		sceneControllerScript.sc.StartCoroutine_Auto(sceneControllerScript.sc.EnterFirstPersonView(-1));
	}
	
	public virtual bool CanPerformAction ()
	{
		return true;
	}
	
	public virtual void Select ( bool state  )
	{
	}
	
}
