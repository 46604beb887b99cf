/*
 * Tints this object's material with highlightColor while the mouse is over it during play, and
 * sets originalColor at start and on mouse exit.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class exitFirstPersonScript : MonoBehaviour
{
	public Color originalColor;
	public Color highlightColor;
	
	public virtual void Start ()
	{
		renderer.material.color = originalColor;
	}
	
	public virtual void OnMouseOver ()
	{
		if (Application.isPlaying)
		{
			renderer.material.color = highlightColor;
		}
	}
	
	public virtual void OnMouseExit ()
	{
		if (Application.isPlaying)
		{
			renderer.material.color = originalColor;
		}
	}
	
}
