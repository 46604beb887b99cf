/*
 * Sends its three text lines to typewriterText.tt when it starts. If defaultGraphic is set, it
 * also shows the general logo then and hides it again on disable.
 */
using UnityEngine;
using System;

[Serializable]
public class generalBox : MonoBehaviour
{
	public string description;

	public string line2;

	public string line3;

	public bool defaultGraphic;

	public generalBox()
	{
		this.defaultGraphic = true;
	}

	public void Start()
	{
		typewriterText.tt.DisplayGeneralInfo(this.description, this.line2, this.line3);
		if (this.defaultGraphic)
		{
			typewriterText.tt.UpdateGeneralLogo(true);
		}
	}

	public void OnDisable()
	{
		if (this.defaultGraphic)
		{
			typewriterText.tt.UpdateGeneralLogo(false);
		}
	}
}
