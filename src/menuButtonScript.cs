/*
 * Drives one menu button from pointer and key input and shows its state through a tint and a
 * fading highlight. Four flags combine: buttonActive gates input, mouseOver tracks the cursor,
 * selected marks a press in progress, and prepped marks a press dragged off the button.
 * HighlightButton turns these flags into one of the shared static colours. A release that
 * completes a press sends action with argument to menuControllerScript.mc through SendMessage.
 * Entering and leaving also set the shared mouseOverMenu flag and show or hide the display box.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class menuButtonScript : MonoBehaviour
{
	//Object Properties
	public string action;
	public int argument;
	public string inputKeyName;
	public bool acceptKeyInput = false;
	public Color mainColor = Color.white;
	public static Color deselectedColor = new Color(1f,1f,1f,1f);
	public static Color selectedColor = new Color(0.25f,0.25f,0.25f,1f);
	public static Color highlightedColor = new Color(0.4f,0.4f,0.4f,1f);
	public static Color disabledColor = new Color(0.6f,0.6f,0.6f,1f);
	
	//Object Components
	public GUIText textGraphics; //object containing text it should display
	public GUITexture textureGraphics; //object containing image
	public GUITexture highlightTexture; //object to be faded in when object is highlighted
	public GUIText secondaryText;
	public GameObject displayBox;
	public generalBox boxControl;
	
	//Fade Properties
	public static float highlightFadeInRate = 9f; //opacity gained per second when fading in
	public static float highlightFadeOutRate = 5f; //opacity lost per second when fading out
	public static float hlMaxOpacity = 0.7f;
	
	public bool displayWhenInactive = true;
	
	//State Properties
	[HideInInspector]
	public bool buttonActive;
	[HideInInspector]
	public bool affectMouseOverMenu = true;
	/// <summary>
	/// Set when the cursor leaves while a press is held; returning turns it back into selected.
	/// </summary>
	private bool prepped;
	private bool selected;
	private bool mouseOver;
	/// <summary>
	/// Generation counter for highlight fades: each fade or forced hide bumps it, and a running
	/// fade stops once the value no longer matches the one it captured.
	/// </summary>
	private int shrIndex = 0;
	
	//Outside Control Functions
	public void Awake(){
		//if an action is missing, this will assure that it's treated as null
		//so the action isn't attempted
		if(action.Length == 0){
			action = null;
		}
	}

	public void OnEnable(){
		ButtonActiveDetails(true);
	}
	
	public void OnDisable(){
		ButtonActiveDetails(false);
	}
	//End Outside Control Functions

	
	//Input Handling Functions
	public void ButtonActive(bool state){
		// Enabling an already active button is skipped so its hover state survives; disabling
		// always resets.
		if(state){
			if(!buttonActive){
				ButtonActiveDetails(true);
			}
		}else{
			ButtonActiveDetails(false);
		}
	}
	
	public void ButtonActiveDetails(bool state){
		if(state){
			selected = false;
		}else{
			// mouseOver is cleared below, so a later OnMouseExit would skip this cleanup of the
			// shared flag and display box.
			if(mouseOver || prepped){
				if(affectMouseOverMenu){
					menuControllerScript.mouseOverMenu = false;
				}
				if(displayBox){
					if(displayWhenInactive || buttonActive){
						sceneControllerScript.ButtonDisplayBox(null);
					}
				}
			}
		}
		buttonActive = state;
		mouseOver = false;
		prepped = false;
		HighlightButton();
	}
	//End Input Handling Functions
	
	//Graphic Handling Functions
	public void HighlightButton(){
		if(buttonActive){
			ShowHighlightRenderer(mouseOver || prepped);
			if(mouseOver){
				if(selected || prepped){
					ElementSelectedColor(selectedColor);
				}else{
					ElementSelectedColor(highlightedColor);
				}
			}else if(prepped){
				ElementSelectedColor(highlightedColor);
			}else{
				ElementSelectedColor(deselectedColor);
			}
		}else{
			ElementSelectedColor(disabledColor);
			ShowHighlightRenderer(false);
		}
	}
	
	public void ShowHighlightRenderer(bool state){
		if(highlightTexture){
			if(buttonActive){
				StartCoroutine(FadeHighlightRenderer(state));
			}else{
				// Bumping shrIndex stops any running fade before the highlight is hidden at once.
				shrIndex++;
				Color whiteColor = highlightTexture.color;
				whiteColor.a = 0;
				highlightTexture.color = whiteColor;
				highlightTexture.enabled = false;
			}
		}
	}
	
	public IEnumerator FadeHighlightRenderer(bool state){
		shrIndex++;
		int nsIndext = shrIndex;
		
		//render and make visible if appearing
		if(state){
			highlightTexture.enabled = true;
			//fade in
			float currentOpacityIn = highlightTexture.color.a;
			// At 9 per second, a fade from zero reaches 0.7 in about 0.08 seconds. Only the fade
			// that is still the latest snaps to the final value.
			while(currentOpacityIn < hlMaxOpacity && nsIndext == shrIndex){
				currentOpacityIn += highlightFadeInRate * gameControllerScript.realTimeDelta;
				float newOpacityIn = Mathf.Clamp(currentOpacityIn, 0, hlMaxOpacity);
				Color whiteColorIn = highlightTexture.color;
				whiteColorIn.a = newOpacityIn;
				highlightTexture.color = whiteColorIn;
				yield return null;
			}
			if(nsIndext == shrIndex){
				float tgtOpacity = hlMaxOpacity;
				Color whiteColorSet = highlightTexture.color;
				whiteColorSet.a = tgtOpacity;
				highlightTexture.color = whiteColorSet;
			}
		//fade and make invisible if disappearing
		}else{
			//fade out
			float currentOpacityOut = highlightTexture.color.a;
			// At 5 per second, a fade from 0.7 reaches zero in 0.14 seconds.
			while(currentOpacityOut > 0 && nsIndext == shrIndex){
				currentOpacityOut -= highlightFadeOutRate * gameControllerScript.realTimeDelta;
				float newOpacityOut = Mathf.Clamp(currentOpacityOut, 0, hlMaxOpacity);
				Color whiteColorOut = highlightTexture.color;
				whiteColorOut.a = newOpacityOut;
				highlightTexture.color = whiteColorOut;
				yield return null;
			}
			if(nsIndext == shrIndex){
				Color whiteColor = highlightTexture.color;
				whiteColor.a = 0;
				highlightTexture.color = whiteColor;
				highlightTexture.enabled = false;
			}
		}
	}
	//End Graphic Handling Functions
	
	//Mouse Input Functions
	public void Update(){
		if(buttonActive && acceptKeyInput){
			// A key press acts as a full click: selected is set, then OnMouseUp sends the action.
			if(Input.GetKeyDown(inputKeyName)){
				selected = true;
				OnMouseUp();
			}
		}
	}

	public void OnMouseOver(){
		// This callback runs every frame while the cursor is over the button, so the mouseOver
		// check makes the entry logic run once. While Fire1 is held, only a press that started
		// here counts, so dragging in from elsewhere doesn't highlight the button.
		if(Screen.showCursor && Application.isPlaying){
			if(mouseOver == false){
				if(!Input.GetButton("Fire1") || selected || prepped){
					// Coming back to a held press resumes it without replaying the enter sound or
					// the display box.
					if(prepped){
						prepped = false;
						selected = true;
					}else if(mouseOver == false){
						if(buttonActive){
							menuControllerScript.mc.MouseEnterSound();
						}
						if(displayBox){
							if(displayWhenInactive || buttonActive){
								sceneControllerScript.ButtonDisplayBox(displayBox);
							}
						}
					}
					if(affectMouseOverMenu){
						menuControllerScript.mouseOverMenu = true;
					}
					mouseOver = true;
					HighlightButton();
				}
			}
		}
	}
	
	public void OnMouseExit(){
		if(Application.isPlaying){
			if(mouseOver == true){
				mouseOver = false;
				// While a press is held, the box and flag stay, because prepped keeps the press
				// alive.
				if(selected == false){
					if(affectMouseOverMenu){
						menuControllerScript.mouseOverMenu = false;
					}
					if(displayBox){
						if(displayWhenInactive || buttonActive){
							sceneControllerScript.ButtonDisplayBox(null);
						}
					}
				}
				prepped = selected;
				selected = false;
				HighlightButton();
			}
		}
	}

	public void OnMouseDown(){
		if(Screen.showCursor && Application.isPlaying){
			selected = true;
			HighlightButton();
		}
	}
	
	public void OnMouseUp(){
		// Unity sends OnMouseUp to the button where the press began. A release while prepped
		// cancels the click and clears the leftover hover state.
		if(Application.isPlaying){
			if(selected){
				selected = false;
				if(action != null && buttonActive){
					menuControllerScript.mc.MouseUpSound(true);
					menuControllerScript.mc.SendMessage(action, argument);
				}
			}else if(prepped){
				prepped = false;
				if(affectMouseOverMenu){
					menuControllerScript.mouseOverMenu = false;
				}
				if(displayBox){
					if(displayWhenInactive || buttonActive){
						sceneControllerScript.ButtonDisplayBox(null);
					}
				}
			}
			HighlightButton();
		}
	}
	//End Mouse Input Functions
	
	//Text Modification Functions
	public void ElementSelectedColor(Color currentColor){
		// Colours multiply per channel: selectedColor with a white mainColor gives 0.25 grey text,
		// and the texture gets half of that, 0.125.
		if(textGraphics){
			textGraphics.material.color = currentColor * mainColor;
		}
		if(textureGraphics){
			textureGraphics.color = 0.5f * currentColor * mainColor;
		}
		if(secondaryText){
			secondaryText.material.color = currentColor * mainColor;
		}
	}
	
	public void SetText(string str){
	
		if(textGraphics){
			textGraphics.text = str;
		}
	}
	public void SetSecondaryText(string str){
		if(secondaryText){
			secondaryText.text = str;
		}
	}
	
	public void SetBoxText(string l1, string l2, string l3){
		if(boxControl){
			boxControl.description = l1;
			boxControl.line2 = l2;
			boxControl.line3 = l3;
		}
	}
	//End Text Modification Functions
}
