/*
 * Shows and hides a loading screen during a level change. FadeIn makes a private copy of the text
 * material so changing its alpha leaves the shared asset alone, and keeps the object across the
 * load. FadeOut reverses the fade and destroys both the copy and the object. FadeIn must run
 * first, because SetOpacity uses the copy.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;

[Serializable]
public class Loading : MonoBehaviour
{
	public float fadeTime = 0.25F;
	public GUITexture loadingTexture;
	public GUIText loadingText;
	public Material textMaterial;
	private Material instTextMaterial;
	
	public IEnumerator  FadeIn()
	{
		instTextMaterial = (Material)Instantiate(textMaterial);
		loadingText.material = instTextMaterial;
		DontDestroyOnLoad(instTextMaterial);
		DontDestroyOnLoad(gameObject);
		var i = 0.000000F;
		while (i < fadeTime) {
			i = i + gameControllerScript.realTimeDelta;
			SetOpacity(i);
			yield return null;
		}
	}
	
	public IEnumerator  FadeOut()
	{
		var i = fadeTime;
		while (i > 0) {
			i = i - gameControllerScript.realTimeDelta;
			SetOpacity(i);
			yield return null;
		}
		Destroy(instTextMaterial);
		Destroy(gameObject);
	}
	
	public void  SetOpacity(float timer)
	{
		// The background reaches half opacity while the text reaches full opacity.
		var interp = RenteRa.EasyEase(Mathf.InverseLerp(0, fadeTime, timer));
		var fadeTo = 0.5F * interp;
		var c = loadingTexture.color;
		c.a = fadeTo;
		loadingTexture.color = c;
		var fadeTo2 = interp;
		var c2 = instTextMaterial.color;
		c2.a = fadeTo2;
		instTextMaterial.color = c2;
	}
}
