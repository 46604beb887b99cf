/*
 * Forwards the mouse over, exit, down and up events that reach this object's collider to the
 * assigned buttonScript, so that button reacts as if it had been hit itself.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class buttonRelayScript : MonoBehaviour
{
	public buttonScript theButton;
	
	public virtual void OnMouseOver ()
	{
		theButton.OnMouseOver();
	}
	
	public virtual void OnMouseExit ()
	{
		theButton.OnMouseExit();
	}
	
	public virtual void OnMouseDown ()
	{
		theButton.OnMouseDown();
	}
	
	public virtual void OnMouseUp ()
	{
		theButton.OnMouseUp();
	}
	
}
