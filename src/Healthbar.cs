/*
 * Draws a health bar with a numeric label and a separate fading indicator texture, both driven by
 * callers. Initialize must run first: it sizes the bar, creates the indicator instance and hides
 * everything. TrackPosition then moves the bar and shows or hides it, UpdateHealth resizes and
 * recolors it, and ShowIndicator fades the indicator in and out as a coroutine.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 

public class Healthbar : MonoBehaviour {
	public GUITexture healthBar;
	public GUITexture bkgBar;
	public GUIText textInd;
	public GUIText[] textOutline;
	public GameObject indicatorObject;
	[HideInInspector]
	public GUITexture indicator;
	
	/// <summary>
	/// Display mode shared by every bar and applied by ToggleHealth: 0 hides, 1 shows the bar only,
	/// 2 also shows the text.
	/// </summary>
	public static int showing = 0;
 	public static Color originalBarColor = Color.green;
 	public static Color damagedBarColor = Color.red;
    public static float relWidth = 7.5f; 
    
    private Transform thisTransform;
    private bool visible = false;
    private int originalWidth;
	private float maxOpacity;
	private int showIndicatorIndex = 0;
	private Transform indicatorTransform;
	private GameObject indicatorInstObject;
	private float indicatorAlpha;
	
	public void Initialize(float hitPoints){
		// Width grows with the logarithm of hit points; for example, 100 hit points gives 7.5 * 2
		// = 15 pixels, a bar xMin of -8, and a background starting at -9 with width 17.
		originalWidth = Mathf.RoundToInt(relWidth * Mathf.Log10(hitPoints));
		Rect barInset = healthBar.pixelInset;
		barInset.xMin = Mathf.RoundToInt(0.5f * originalWidth)*-1;
		healthBar.pixelInset = barInset;
		Rect bkgInset = bkgBar.pixelInset;
		bkgInset.xMin = healthBar.pixelInset.xMin - 1;
		bkgBar.pixelInset = bkgInset;
		bkgInset = bkgBar.pixelInset;
		bkgInset.width = originalWidth + 2;
		bkgBar.pixelInset = bkgInset;
		thisTransform = transform;
		indicatorInstObject = (GameObject)Instantiate(indicatorObject, Vector3.zero, Quaternion.identity);
		indicatorTransform = indicatorInstObject.transform;
		indicator = indicatorInstObject.guiTexture;
		
		for(int i = 0; i < textOutline.Length; i++)
			textOutline[i].material = menuControllerScript.outlineMaterial;
			
		// ToggleHealth does nothing while visible is false, so visible is set briefly to force the
		// bar hidden.
		visible = true;
		ToggleHealth(0);
		visible = false;
		// The prefab's alpha becomes the ceiling that UpdateIndicator scales toward.
		maxOpacity = indicator.color.a;
		indicatorAlpha = 0;
		UpdateIndicator();
		indicator.enabled = false;
		showIndicatorIndex = 0;
	}
	
	public void ToggleHealth(int index){
		if(visible){
		   	switch(index){
		   		case 0: healthBar.enabled = false;
		   				bkgBar.enabled = false;
		   				ShowTextInd(false);
		   				break;
		   				
		   		case 1: healthBar.enabled = true;
		   				bkgBar.enabled = true;
		   				ShowTextInd(false);
		   				break;
		   				
		   		case 2: healthBar.enabled = true;
		   				bkgBar.enabled = true;
		   				ShowTextInd(true);
		   				break;
		   				
		   		default: healthBar.enabled = false;
		   				 bkgBar.enabled = false;
		   				 ShowTextInd(false);
		   				 break;
		   	}
		}
	}
	
	public void ShowTextInd(bool state){
		textInd.enabled = state;
		for(int i = 0; i < textOutline.Length; i++)
			textOutline[i].enabled = state;
	}
	
	public void TrackPosition(Vector3 pos){
		// Only a positive z moves the bar, and the mode is reapplied only on a change of
		// visibility, not every call.
		if(pos.z > 0){
	    	thisTransform.position = pos;
	    	if(!visible){
	    		visible = true;
	    		ToggleHealth(showing);
	    	}
	    }
	    else{
	    	if(visible){
	    		ToggleHealth(0);
	    		visible = false;
	    	}
	    }
	}
	
	public void UpdateHealth(int hp, float relHealth){
		// The clamp keeps at least one pixel visible; for example, 0.5 of width 15 rounds to 8.
		int newWidth = Mathf.Clamp(Mathf.RoundToInt(relHealth*originalWidth), 1, originalWidth);
		Rect barInset = healthBar.pixelInset;
	    barInset.width = newWidth;
	    healthBar.pixelInset = barInset;
	    healthBar.color = Color.Lerp(damagedBarColor, originalBarColor, relHealth);
		string hpText = hp.ToString("#,##0");
		textInd.text = hpText;
		
		for(int i = 0; i < textOutline.Length; i++)
			textOutline[i].text = hpText;
	}
	
	public IEnumerator ShowIndicator(bool state){
		// Each call takes a new ticket, and any older coroutine exits its loops once it sees a
		// newer value.
		showIndicatorIndex += 1;
		int tempIndex = showIndicatorIndex;
		
		if(state){
			indicator.enabled = true;
			while(indicatorAlpha < sceneControllerScript.maxHUDOpacity && tempIndex == showIndicatorIndex && sceneControllerScript.fpsView == true){
				indicatorAlpha += sceneControllerScript.pauseHUDFadeRate * gameControllerScript.realTimeDelta;
				UpdateIndicator();
				yield return null;
			}
			while(tempIndex == showIndicatorIndex && sceneControllerScript.fpsView == true){
				indicatorAlpha = sceneControllerScript.maxHUDOpacity;
				UpdateIndicator();
				yield return null;
			}
			// When fpsView turns off, the coroutine starts a fade-out if no newer call has
			// replaced it.
			if(tempIndex == showIndicatorIndex)
				StartCoroutine(ShowIndicator(false));
		}
		else{
			while(indicatorAlpha > 0 && tempIndex == showIndicatorIndex){
				indicatorAlpha -= sceneControllerScript.pauseHUDFadeRate * gameControllerScript.realTimeDelta;
				UpdateIndicator();
				yield return null;
			}
			if(tempIndex == showIndicatorIndex){
				indicatorAlpha = 0;
				indicator.enabled = false;
			}
		}
	}
	
	public void UpdateIndicator(){
		Color temp = indicator.color;
		// The eased alpha is scaled by the prefab's original opacity.
		temp.a = RenteRa.EasyEase(indicatorAlpha) * maxOpacity;
		indicator.color = temp;
	}
	
	public void IndicatorPosition(Vector3 pos){
		indicatorTransform.position = pos;
	}
	
	public void CleanUp(){
		// The indicator is a separate instance, so it is destroyed along with the bar.
		Destroy(indicatorInstObject);
		Destroy(gameObject);
	}
}
