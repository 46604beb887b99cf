using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;

[Serializable]
public class mazeGraphicsScript : MonoBehaviour {
	public Light spawnLight;
	public Light[] leakLights;
	public Material[] levelMaterials;
	public Material bkgMaterial;
	public GameObject bkgObject;
	public bool generateGraphics = false;
	public float pathGraphicHeight = 0.38f * -1;
	public Transform pathGraphic;	
	public float startGraphicHeight = 0.28f * -1;
	public Transform startGraphic;
	public float endGraphicHeight = 0.28f * -1;
	public Transform endGraphic;
	public float meleeGraphicHeight = 0.52f * -1;
	public Transform meleeGraphic;
	public Transform startLight;
	public float maxSpawnIntensity = 4f;
	public Transform endLight;
	public float maxLeakIntensity = 3f;
	Renderer[] renList;
	int selectIndex;
	float fadeT;
	public static float fadeTime = 0.15f;
	public static float relBkgFadeTime = 2f; // 2x 
	Renderer bkgRenderer;
	int fadeBackgroundIndex;
	Transform[] grfxTransforms;
	Transform[] lightTransforms;
	Transform thisTransform;
	public static float spawnLevel = 0f;
	public static float relOscIntensity = 0.7f; // Only activates during chase mode
	public static float relSpawnIntensity = 0.3f; // Should probably keep this constant both just to be safe
	public static float lightHeight = 0.334f; //raytest: hardcoded now, but was originally startGrahpicHeight - 0.054f, for some reason, that fails the little particles.
	
	bool renListRefreshed = false;
	
	/// <summary>
	/// mazeData holds one char per maze cell; arrays are sized to it so index i maps directly to a
	/// cell.
	/// </summary>
	public void Initialize(char[] mazeData, string colorCode)
	{
		thisTransform = transform;
		if (MazeGenerator.mg)
		{		
			Array lightArray = new Array(); //All the gameobejcts that contain a light. Test for cheeck when adding (since we're destroying things that are not lights now)
			int mazeLength = mazeData.Length;
			
			//Only need to use the 4 graphics, iterate through maze
			grfxTransforms = new Transform[mazeLength];
			lightTransforms = new Transform[mazeLength];
			
			for (int i = 0; i < mazeLength; i++)
			{				
				if (generateGraphics)
				{
					if (mazeData[i] == MazeGenerator.pathPath)
					{											
						grfxTransforms[i] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, pathGraphic, pathGraphicHeight, i, Quaternion.identity);	
						MaterialAtIndex(0, i);						
					}
					else if (mazeData[i] == MazeGenerator.mazeMelee)
					{
						grfxTransforms[i] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, meleeGraphic, meleeGraphicHeight, i, Quaternion.identity);	
						MaterialAtIndex(1, i);
					}
					else if (mazeData[i] == MazeGenerator.pathStart)
					{
						grfxTransforms[i] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, startGraphic, startGraphicHeight, i, Quaternion.identity);
						MaterialAtIndex(0, i);						
					}
					else if (mazeData[i] == MazeGenerator.pathEnd)
					{
						grfxTransforms[i] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, endGraphic, endGraphicHeight, i, Quaternion.identity);		
						MaterialAtIndex(0, i);				
					}
				}			
				
				//Lights
				if (mazeData[i] == MazeGenerator.pathStart)
				{
					Transform spawnLightTransform = MazeGenerator.mg.InstantiateAtXZ(thisTransform, startLight, lightHeight, i, Quaternion.identity);
					lightTransforms[i] = spawnLightTransform;
					spawnLight = (Light)spawnLightTransform.GetComponent(typeof(Light));
				}
				else if (mazeData[i] == MazeGenerator.pathEnd)
				{
					lightTransforms[i] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, endLight, lightHeight, i, Quaternion.identity);
					Light tempLight = (Light)lightTransforms[i].GetComponent(typeof(Light));
					// Only end lights that actually carry a Light component go into leakLights.
					if (tempLight) lightArray.Add(tempLight);
				}
			}
			leakLights = (Light[])lightArray.ToBuiltin(typeof(Light));
			if (generateGraphics) SetMaterialColors(colorCode);
		}
		
		selectIndex = 0;
		fadeBackgroundIndex = 0;
		fadeT = 0;
		RefreshRendererList();
		
		if (bkgObject)
		{
			GameObject bkgInstance = (GameObject)Instantiate(bkgObject, Vector3.zero, Quaternion.identity);
			bkgRenderer = bkgInstance.renderer;			
		}		
	}
	
	//Calls to other components changes the number of renderers (We need a way to create renderer lists at the same time,
	//one list for background, one for the levels....
	public void RefreshRendererList()
	{		
		Array rendererArray = (Array)(GetComponentsInChildren(typeof(Renderer)));
		renList = (Renderer[])rendererArray.ToBuiltin(typeof(Renderer));
		renListRefreshed = true;
	}

	/// <summary>
	/// Replaces whatever graphic and light sit at maze index l with the ones for buildType; any
	/// other buildType just clears the cell.
	/// </summary>
	public void ChangeAtIndex(int l, char buildType)
	{
		Light oldLight = null;
		Light tempLight = null;

		// Destroy is deferred to end of frame, so the cached renderer list is marked stale and
		// rebuilt on the next EnableGraphics.
		renListRefreshed = false;
		
		if (grfxTransforms[l])
		{		
			Destroy (grfxTransforms[l].gameObject);
			grfxTransforms[l] = null;
		}
		
		if (lightTransforms[l])
		{
			oldLight = (Light)lightTransforms[l].GetComponent(typeof(Light));
			Destroy (lightTransforms[l].gameObject);
			lightTransforms[l] = null;
		}

		if (buildType == MazeGenerator.pathPath)
		{
			grfxTransforms[l] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, pathGraphic, pathGraphicHeight, l, Quaternion.identity);	
			MaterialAtIndex(0, l);						
		}
		else if (buildType == MazeGenerator.mazeMelee)
		{
			grfxTransforms[l] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, meleeGraphic, meleeGraphicHeight, l, Quaternion.identity);	
			MaterialAtIndex(1, l);
		}
		else if (buildType == MazeGenerator.pathStart)
		{
			grfxTransforms[l] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, startGraphic, startGraphicHeight, l, Quaternion.identity);
			MaterialAtIndex(0, l);			
		}
		else if (buildType == MazeGenerator.pathEnd)
		{
			grfxTransforms[l] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, endGraphic, endGraphicHeight, l, Quaternion.identity);			
			MaterialAtIndex(0, l);
		}
		
		if (buildType == MazeGenerator.pathStart)
		{		
			// Only one spawn light exists at a time; building a new start removes the previous
			// one.
			if (spawnLight) Destroy(spawnLight.gameObject);
			Transform spawnLightTransform = MazeGenerator.mg.InstantiateAtXZ(thisTransform, startLight, lightHeight, l, Quaternion.identity);
			lightTransforms[l] = spawnLightTransform;
			spawnLight = (Light)spawnLightTransform.GetComponent(typeof(Light));
		}
		else if (buildType == MazeGenerator.pathEnd)
		{
			lightTransforms[l] = MazeGenerator.mg.InstantiateAtXZ(thisTransform, endLight, lightHeight, l, Quaternion.identity);
			tempLight = (Light)lightTransforms[l].GetComponent(typeof(Light));
		}
		
		// leakLights is rebuilt only when a light was removed or an end light added, dropping the
		// old light (a spawn light is not in it) and appending the new one.
		if (oldLight || tempLight)
		{
			Array lightArray = new Array();
			for (int j = 0; j < leakLights.Length; j++)
			{
				if (leakLights[j] != oldLight)
				{
					lightArray.Add(leakLights[j]);
				}
			}
			if (tempLight) lightArray.Add(tempLight);			
			leakLights = (Light[])lightArray.ToBuiltin(typeof(Light));
		}
	}
	
	public void MaterialAtIndex(int matIndex, int l)
	{
		Renderer localRenderer = grfxTransforms[l].renderer;
		if (localRenderer)
		{
			localRenderer.material = levelMaterials[matIndex];	
		}
	}


	/// <summary>
	/// Overlapping calls are resolved by a generation counter: each call bumps selectIndex and
	/// keeps its own copy, and every loop exits once a newer call has started, so only the latest
	/// Select keeps driving fades, lights and shaders.
	/// </summary>
	public IEnumerator Select(bool state)
	{		
		int instanceSelectIndex;
		
		StartCoroutine(FadeBackground(state, relBkgFadeTime * fadeTime));	
		
		selectIndex += 1;
		instanceSelectIndex = selectIndex;
		
		if (state)
		{					
			EnableGraphics(true);
			// Resumes from the current fade position instead of zero, so reversing mid-fade
			// continues smoothly; e.g. fadeT 0.4 with fadeTime 0.15 starts at 0.06 seconds.
			float boundLimit = fadeT * fadeTime;
			while ((boundLimit < fadeTime) && (instanceSelectIndex == selectIndex))
			{
				boundLimit += Time.deltaTime;
				fadeT = Mathf.InverseLerp(0, fadeTime, boundLimit);
				AdjustGraphics();
				yield return null;	//Doesn't seem to be reliable (waiting for next update).
			}
			while ((!sceneControllerScript.playing) && (instanceSelectIndex == selectIndex))
			{
				UpdateLights(1);
				yield return null;	//seems to be faster to reinstance rather than have start waits
			}			
			// Opaque shaders are swapped in only after the fade-in finished and play started, and
			// only if no newer Select has taken over.
			if (instanceSelectIndex == selectIndex)  // Bye Bye Trancparency
			{
				foreach (Material levelMatL in levelMaterials)
				{
					levelMatL.shader = Shader.Find("Specular");
				}				
			}			
			while (instanceSelectIndex == selectIndex)
			{
				UpdateLights(1);
				yield return null;
			}			
		}
		else
		{
			//There will be two versions of the component, there's a transparent shader and a diffuse shader. No drop shadows, no nothing
			foreach (Material levelMatL in levelMaterials)
			{
				levelMatL.shader = Shader.Find("Transparent/Specular");	
			}	
			float boundLimit = fadeT * fadeTime;
			while ((boundLimit > 0) && (instanceSelectIndex == selectIndex))
			{
				boundLimit -= Time.deltaTime;
				fadeT = Mathf.InverseLerp(0, fadeTime, boundLimit);
				AdjustGraphics();
				yield return null;	//Doesn't seem to be reliable (waiting for next update).
			}
			// Graphics are hidden only when this fade-out ran to completion; a newer Select may
			// already have re-enabled them.
			if (instanceSelectIndex == selectIndex) EnableGraphics(false);
		}
	}
	
	public void UpdateLights(float t)
	{
		// colorLerpParameter scales oscillation between relOscIntensity and full; t scales
		// everything for fades, with 0 meaning dark.
		float oscillationIntensity = Mathf.Lerp(relOscIntensity, 1f, sceneControllerScript.colorLerpParameter) * t;
		// spawnLevel 0 gives relSpawnIntensity of the maximum, 1 gives the full maximum; e.g. 4 *
		// 0.3 * 0.7 = 0.84 at rest.
		if (spawnLight) spawnLight.intensity = maxSpawnIntensity * Mathf.Lerp(relSpawnIntensity, 1f, spawnLevel) * oscillationIntensity;
		foreach (Light lightL in leakLights)
		{
			if (lightL) lightL.intensity = maxLeakIntensity * oscillationIntensity;
		}	
	}	
	
	public void AdjustGraphics()
	{
		float adjustedLerpT = RenteRa.EasyEase(fadeT);
		
		UpdateLights(adjustedLerpT);
		
		foreach (Material levelMatL in levelMaterials)
		{			
			Color levelColor = levelMatL.color;
			levelColor.a = adjustedLerpT;
			levelMatL.color = levelColor;					
		}
	}

	public void EnableGraphics(bool state)
	{
		if (spawnLight) spawnLight.enabled = state;
		foreach (Light lightL in leakLights)
		{
			if (lightL) lightL.enabled = state;
		}
		if (!renListRefreshed) RefreshRendererList();
		foreach (Renderer rendererL in renList)
		{
			rendererL.enabled = state;
		}
	}

	/// <summary>
	/// Uses its own generation counter, separate from selectIndex, so a background fade can be
	/// superseded independently of the level fade.
	/// </summary>
	public IEnumerator FadeBackground(bool state, float durationTime)
	{
		if (!bkgMaterial) yield break; //No background	
		
		fadeBackgroundIndex += 1;
		int bkgId = fadeBackgroundIndex;
		
		float lerpT;
		// Starting time is derived from the material's current alpha so a reversed fade picks up
		// where the last left off; alpha 0.5 over 0.3 seconds starts at 0.15.
		float localTime = bkgMaterial.color.a * durationTime;	//if we're in the middle of something
		
		if (state)
		{			
			if (bkgRenderer) bkgRenderer.enabled = true;
			while ((localTime < durationTime) && (bkgId == fadeBackgroundIndex))
			{
				localTime += Time.deltaTime;
				lerpT = Mathf.InverseLerp(0, durationTime, localTime);
				float adjustedLerpT = RenteRa.EasyEase(lerpT);
				Color bkgColor = bkgMaterial.color;
				bkgColor.a = adjustedLerpT;
				bkgMaterial.color = bkgColor;					
				yield return null;	//seems to be faster to reinstance rather than have start waits
			}
		}
		else
		{
			while ((localTime > 0) && (bkgId == fadeBackgroundIndex))
			{
				localTime -= Time.deltaTime;
				lerpT = Mathf.InverseLerp(0, durationTime, localTime);
				float adjustedLerpT = RenteRa.EasyEase(lerpT);
				Color bkgColor = bkgMaterial.color;
				bkgColor.a = adjustedLerpT;
				bkgMaterial.color = bkgColor;					
				yield return null;	//seems to be faster to reinstance rather than have start waits
			}
			// Renderer is disabled only if this fade-out was not superseded by a newer fade.
			if ((bkgRenderer) && (bkgId == fadeBackgroundIndex)) bkgRenderer.enabled = false;
		}
	}

	public void SetMaterialColors(string colorStr)
	{
		float tempAlpha;
		Color tempColor;
		
		Color pathColor = Color.gray;
		Color specialColor = Color.gray;
		
		// Anything other than exactly two code characters leaves both colors gray.
		if (colorStr.Length == 2)
		{
			pathColor = MazeGenerator.GetColorFromCode(colorStr[0]);
			specialColor = MazeGenerator.GetColorFromCode(colorStr[1]);	
		}
		
		// Alpha is saved and restored so recoloring does not reset a fade in progress.
		if (levelMaterials.Length > 1) 
		{
			tempAlpha = levelMaterials[0].color.a;
			levelMaterials[0].color = pathColor;
			tempColor = levelMaterials[0].color; tempColor.a = tempAlpha; levelMaterials[0].color = tempColor; //Strange.. Why does the first color call return zero value, even if T = 1? someting wierd with caching?
			tempAlpha = levelMaterials[1].color.a;
			levelMaterials[1].color = specialColor;
			tempColor = levelMaterials[1].color; tempColor.a = tempAlpha; levelMaterials[1].color = tempColor;
		}
		
		//bkg recoloring handled by sceneController
	}


	/// <summary>
	/// The background instance is not a child of this object, so it has to be destroyed here
	/// explicitly.
	/// </summary>
	public void OnDisable()
	{	//No longer destroyed in scene controller because of coroutine state
		if (bkgRenderer)
		{
			Destroy(bkgRenderer.gameObject);		
		}
	}
}
