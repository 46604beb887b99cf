/*
 * Button behavior that can always act and, when performed, sells the tower through
 * sceneControllerScript; its Select does nothing.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class sellButtonScript : MonoBehaviour
{
	public static bool canBuild;
	
	public virtual void OnEnable ()
	{
		canBuild = true;
	}
	
	public virtual void PerformAction ()
	{
		sceneControllerScript.SellTower();
	}
	
	public virtual bool CanPerformAction ()
	{
		return true;
	}
	
	public virtual void Select ( bool state  )
	{
	}
	
}
