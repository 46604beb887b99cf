/*
 * Runs a menu button's hover, press and release states, and fades its background and highlight
 * alpha to match. The behavior component is found by the name in buttonType and called by name for
 * CanPerformAction, Select, PerformAction and canBuild. Update polls CanPerformAction each frame
 * and calls ButtonActive only when the answer changes. ButtonActive resets the mouse flags and
 * calls HighlightButton, which sets the background alpha and asks ShowHighlightRenderer to fade
 * the highlight through the FadeHighlightRenderer coroutine. The mouse handlers move mouseOver,
 * selected and prepped, and write the shared statics sceneControllerScript.selectedButton and
 * menuControllerScript.mouseOverMenu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class buttonScript : MonoBehaviour
{
    /// <summary>
    /// Written to sceneControllerScript.selectedButton while this button is hovered or pressed, and
    /// -1 there means no button, so a real button should not use -1.
    /// </summary>
    public int number = 0;
    /// <summary>
    /// Looked up with GetComponent in Awake, so it must name a component on this object that has
    /// the members invoked by name below.
    /// </summary>
    public string buttonType = "genButtonScript";
    public GameObject displayBox;
    public GameObject invalidBox;
    public GUITexture buttonGraphics;
    public GUITexture highlight;

	[HideInInspector]
	public bool buttonActive;
	
	private object behaviorScript;
	private bool prepped;
	/// <summary>
	/// True while the mouse went down here and is still over the button.
	/// </summary>
	private bool selected;
	/// <summary>
	/// prepped marks a press that left the button while still held: coming back over resumes it as
	/// selected, and a release elsewhere cancels it.
	/// </summary>
	private bool mouseOver;
	/// <summary>
	/// Counts fades: every new fade and every disable increments it, and a running fade stops once
	/// the value it captured is out of date, so only the newest fade writes alpha.
	/// </summary>
	private int fhrIndex = 0;
	
	/// <summary>
	/// Scales every alpha this class writes, so while it stays at 0 the button and highlight alphas
	/// all come out 0.
	/// </summary>
	public static float maxAlpha = 0f;
	public static float deselectedAlpha = 0f;
	public static float selectedAlpha = 0.15f;
	public static float highlightedAlpha = 0.05f;
    public static float disabledAlpha = 0.35f;
	
	/// <summary>
	/// Unscaled highlight level, kept between fades so a reversed fade continues from where the
	/// previous one stopped.
	/// </summary>
	private float curHighlightAlpha;
	private bool fadingHighlightIn;
	private bool fadingHighlightOut;
	private GameObject thisObject;

    public virtual void Awake()
    {
        behaviorScript = GetComponent(buttonType);
        thisObject = gameObject;
    }
    public virtual void OnEnable ()
	{
		buttonGraphics.enabled = true;
        this.ButtonActive(true);
	}
	
	public virtual void OnDisable ()
	{
        this.ButtonActive(false);
		buttonGraphics.enabled = false;
	}
	
	/// <summary>
	/// On deactivation the shared selection is released only if this button held it through hover
	/// or a pending press. Either way mouseOver and prepped are cleared before the redraw.
	/// </summary>
	public virtual void ButtonActive ( bool state  )
	{
		buttonActive = state;
		if ( state )
		{
			selected = false;
		}
		else
		{
			if ( (mouseOver || prepped) )
			{
				sceneControllerScript.selectedButton = -1;
				menuControllerScript.mouseOverMenu = false;
			}
		}
		mouseOver = false;
		prepped = false;
		this.HighlightButton();
	}
	
	public virtual void Update ()
	{
        // Only a change in the answer calls ButtonActive, so the mouse flags are not reset every
        // frame.
        if (RuntimeServices.ToBool(RuntimeServices.Invoke(this.behaviorScript, "CanPerformAction", new object[0])))
        {
            if (!(this.buttonActive))
            {
                this.ButtonActive(true);
            }
        }
        else
        {
            if (this.buttonActive)
            {
                this.ButtonActive(false);
            }
        }
    }
	
	public virtual void HighlightButton ()
	{
		if ( buttonActive )
		{
			this.ShowHighlightRenderer(((mouseOver || prepped)));
			if ( mouseOver )
			{
				// Background alpha as a fraction of maxAlpha: hovered and pressed 0.15, hovered
				// only 0.05, pending press off the button 0.05, idle 0, inactive 0.35. For
				// example, with maxAlpha 1 a hovered press gives 0.15.
				if ( ((selected || prepped)) )
				{
					Color col = buttonGraphics.color;
					col.a = maxAlpha * selectedAlpha;
					buttonGraphics.color = col;
				}
				else
				{
					Color col = buttonGraphics.color;
					col.a = maxAlpha * highlightedAlpha;
					buttonGraphics.color = col;
				}
			}
			else
			{
				if ( prepped )
				{
					Color col = buttonGraphics.color;
					col.a = maxAlpha * highlightedAlpha;
					buttonGraphics.color = col;
				}
				else
				{
					Color col = buttonGraphics.color;
					col.a = maxAlpha * deselectedAlpha;
					buttonGraphics.color = col;
				}
			}
		}
		else
		{
			this.ShowHighlightRenderer(false);
			Color col = buttonGraphics.color;
			col.a = maxAlpha * disabledAlpha;
			buttonGraphics.color = col;
		}
    }
	
	public virtual void ShowHighlightRenderer ( bool state  )
	{
		if ( buttonActive )
		{
			if ( state )
			{
				// Also restarts when a fade-out is running: the new coroutine bumps fhrIndex, the
				// fade-out stops, and the fade-in resumes from curHighlightAlpha.
				if ( !(highlight.enabled) || fadingHighlightOut )
				{
					StartCoroutine_Auto(FadeHighlightRenderer(true));
				}
				else
				{
					// When the highlight is already fully shown, the alpha is only reapplied,
					// which picks up any change to maxAlpha.
					if ( (highlight.enabled && !(fadingHighlightIn)) && !(fadingHighlightOut) )
					{
						Color col = highlight.color;
						col.a = maxAlpha * curHighlightAlpha;
						highlight.color = col;
					}
				}
			}
			else
			{
				// A fade-out starts when the highlight is visible and either fading in or steady,
				// never a second time while one is already running.
				if ( highlight.enabled && ((fadingHighlightIn || !(fadingHighlightOut))) )
				{
					StartCoroutine_Auto(FadeHighlightRenderer(false));
				}
			}
		}
		else
		{
			// Inactive buttons stop any running fade through the counter and hide the highlight at
			// once.
			++fhrIndex;
			fadingHighlightIn = false;
			fadingHighlightOut = false;
			curHighlightAlpha = 0;
			Color col = highlight.color;
			col.a = 0;
			highlight.color = col;
			highlight.enabled = false;
		}
		// Runs only when a behavior component was found. It passes the highlight state to it, and
		// if this button owns the shared selection it copies the behavior's canBuild into the grid
		// flag.
		if ( RuntimeServices.ToBool(this.behaviorScript) )
		{
			UnityRuntimeServices.Invoke(this.behaviorScript, "Select", new object[]{state}, typeof(MonoBehaviour));
			if ( sceneControllerScript.selectedButton == this.number )
			{
                sceneControllerScript.gridCanBuild = RuntimeServices.UnboxBoolean(RuntimeServices.GetProperty(this.behaviorScript, "canBuild"));
			}
		}
    }
	
	/// <summary>
	/// Each frame moves the level by rate times realTimeDelta. For example, a rate of 2 with a 0.1
	/// s delta adds 0.2 per frame, clamped to 0..hlMaxOpacity, until the limit is reached or a
	/// newer fade or disable changes fhrIndex.
	/// </summary>
	public virtual IEnumerator FadeHighlightRenderer ( bool state  )
	{
		float newAlpha = 0;
		++fhrIndex;
		// The captured value identifies this run; a later increment makes every loop and flag
		// update below stand down.
		int firstIndex = fhrIndex;
		fadingHighlightOut = !(state);
		fadingHighlightIn = state;
		if ( state )
		{
			highlight.enabled = true;
			newAlpha = curHighlightAlpha;
			while ( (newAlpha < menuButtonScript.hlMaxOpacity) && firstIndex == fhrIndex )
			{
				newAlpha += (menuButtonScript.highlightFadeInRate * gameControllerScript.realTimeDelta);
				curHighlightAlpha = Mathf.Clamp(newAlpha, 0, menuButtonScript.hlMaxOpacity);
				Color col = highlight.color;
				col.a = maxAlpha * curHighlightAlpha;
				highlight.color = col;
				yield return null;
			}
			// Flags are cleared only if no newer fade took over, because that fade has set its own
			// flags.
			if ( firstIndex == fhrIndex )
			{
				fadingHighlightIn = false;
			}
		}
		else
		{
			newAlpha = curHighlightAlpha;
			while ( (newAlpha > 0) && firstIndex == fhrIndex )
			{
				newAlpha -= (menuButtonScript.highlightFadeOutRate * gameControllerScript.realTimeDelta);
				curHighlightAlpha = Mathf.Clamp(newAlpha, 0, menuButtonScript.hlMaxOpacity);
				Color col = highlight.color;
				col.a = maxAlpha * curHighlightAlpha;
				highlight.color = col;
				yield return null;
			}
			if ( firstIndex == fhrIndex )
			{
				fadingHighlightOut = false;
				// The highlight is hidden only by a fade-out that finished unopposed.
				highlight.enabled = false;
			}
		}
	}
	
	public virtual void OnMouseOver ()
	{
		if ( !(mouseOver) )
		{
			// Entering while Fire1 is held for a press that began elsewhere is ignored. mouseOver
			// stays false, and since OnMouseOver fires every frame over the collider, entry is
			// accepted once the button is released.
			if ( !(((Input.GetButton("Fire1") && !(selected)) && !(prepped))) )
			{
				// Returning over the button with a pending press turns it back into an active
				// press.
				if ( prepped )
				{
					prepped = false;
					selected = true;
				}
				else
				{
					if ( (buttonActive && !(mouseOver)) )
					{
						menuControllerScript.mc.MouseEnterSound();
					}
				}
				sceneControllerScript.selectedButton = this.number;
				menuControllerScript.mouseOverMenu = true;
				mouseOver = true;
				this.HighlightButton();
			}
		}
	}
	
	public virtual void OnMouseExit ()
	{
		if ( mouseOver )
		{
			mouseOver = false;
			if ( !(selected) )
			{
				sceneControllerScript.selectedButton = -1;
				menuControllerScript.mouseOverMenu = false;
			}
			// Leaving mid-press keeps the press pending and keeps the shared selection, so it can
			// be resumed or cancelled on release.
			prepped = selected;
			selected = false;
			this.HighlightButton();
		}
	}
	
	public virtual void OnMouseDown ()
	{
		selected = true;
		this.HighlightButton();
	}
	
	/// <summary>
	/// Unity sends OnMouseUp to the collider that got the mouse-down, even when the release happens
	/// elsewhere. A release over the button after a press performs the action, and a release after
	/// leaving cancels the pending press.
	/// </summary>
	public virtual void OnMouseUp ()
	{
		if ( selected )
		{
			selected = false;
			menuControllerScript.mc.MouseUpSound(buttonActive);
			if ( buttonActive )
			{
				sceneControllerScript.sc.HideButtons(false);
				UnityRuntimeServices.Invoke(this.behaviorScript, "PerformAction", new object[0], typeof(MonoBehaviour));
				// Deactivating the object runs OnDisable, which marks the button inactive and
				// hides its graphics.
				thisObject.active = false;
			}
		}
		else
		{
			if ( prepped )
			{
				prepped = false;
				sceneControllerScript.selectedButton = -1;
				menuControllerScript.mouseOverMenu = false;
			}
		}
		this.HighlightButton();
	}
}
