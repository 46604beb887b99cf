/*
 * Covers a scene change with a screen overlay. The overlay fades in, shows an optional loading
 * object, loads the level, waits until FinishedLoading(true) is called, and then fades out. Both
 * FadeAndLoadLevel overloads build a "Fade" object with a GUITexture and start DoFade on it. The
 * static fading flag is true while a fade runs.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class LevelLoadFade : MonoBehaviour
{
	
	public static bool fading;
	public static bool waitForLoading;
	public static int buttonLayer = 13;
	
	public static void  FadeAndLoadLevel(object level, Texture2D fadeTexture, float fadeInLength, float fadeOutLength, GameObject loadingObject)
	{
		// With no texture, the call falls through to the colour overload using plain white.
		if (fadeTexture == null) {
			FadeAndLoadLevel(RuntimeServices.UnboxInt32(level), Color.white, fadeInLength, fadeOutLength, loadingObject);
			return;
		}
		var overlay = new GameObject("Fade");
		overlay.layer = buttonLayer;
		overlay.AddComponent(typeof(LevelLoadFade));
		overlay.AddComponent(typeof(GUITexture));
		overlay.transform.position = new Vector3(0.5f, 0.5f, 100);
		overlay.guiTexture.texture = fadeTexture;
		var fader = (LevelLoadFade)overlay.GetComponent(typeof(LevelLoadFade));
		// false here leaves the caller's texture alive once the fade ends.
		fader.StartCoroutine_Auto(fader.DoFade(RuntimeServices.UnboxInt32(level), fadeInLength, fadeOutLength, false, loadingObject));
	}
	
	public static void  FadeAndLoadLevel(int level, Color color, float fadeInLength, float fadeOutLength, GameObject loadingObject)
	{
		// A 1x1 texture in the given colour fills the GUITexture, so DoFade is told to destroy it
		// afterwards.
		var fadeTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		fadeTexture.SetPixel(0, 0, color);
		fadeTexture.Apply();
		var overlay = new GameObject("Fade");
		overlay.layer = buttonLayer;
		overlay.AddComponent(typeof(LevelLoadFade));
		overlay.AddComponent(typeof(GUITexture));
		overlay.transform.position = new Vector3(0.5f, 0.5f, 100);
		overlay.guiTexture.texture = fadeTexture;
		DontDestroyOnLoad(fadeTexture);
		var fader = (LevelLoadFade)overlay.GetComponent(typeof(LevelLoadFade));
		fader.StartCoroutine_Auto(fader.DoFade(level, fadeInLength, fadeOutLength, true, loadingObject));
	}
	
	public IEnumerator  DoFade(int level, float fadeInLength, float fadeLength, bool destroyTex, GameObject loadingObject)
	{
		Loading loading = null;
		GameObject loadingInst;
		
		// The overlay is kept across the load so it can fade out in the new scene.
		DontDestroyOnLoad(gameObject);
		fading = true;
		var timer = 0.000000F;
		while (timer < fadeInLength) {
			timer = timer + gameControllerScript.realTimeDelta;
			// Alpha rises from 0 to at most 0.5; a fadeInLength of 0 skips the loop.
			var fade = 0.5F * RenteRa.EasyEase(Mathf.InverseLerp(0, fadeInLength, timer));
			var c = guiTexture.color;
			c.a = fade;
			guiTexture.color = c;
			yield return null;
		}
		if (loadingObject) {
			loadingInst = (GameObject)Instantiate(loadingObject);
			loading = (Loading)loadingInst.GetComponent(typeof(Loading));
			yield return loading.StartCoroutine_Auto(loading.FadeIn());
		}
		// Sets waitForLoading before the load, so the loop below holds until other code calls
		// FinishedLoading(true).
		FinishedLoading(false);
		Application.LoadLevel(level);
		while (waitForLoading) {
			yield return null;
		}
		if (loading) {
			yield return loading.StartCoroutine_Auto(loading.FadeOut());
		}
		timer = 0.000000F;
		while (timer < fadeLength) {
			timer = timer + gameControllerScript.realTimeDelta;
			var fade = 0.5F * RenteRa.EasyEase(Mathf.InverseLerp(fadeLength, 0, timer));
			var g = guiTexture.color;
			g.a = fade;
			guiTexture.color = g;
			yield return null;	
		}
		Destroy(gameObject);
		// Destroy is deferred to the end of the frame, so guiTexture is still reachable here.
		if (destroyTex) Destroy(guiTexture.texture);
		fading = false;
	}
	
	public static void  FinishedLoading(bool state)
	{
		waitForLoading = !state;
	}
}
