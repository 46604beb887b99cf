/*
 * Gives each tower its own copies of its renderers' materials and fades them. SetShader swaps
 * every material between its shader and the "Transparent/" version of it, and SetTransparency
 * writes an alpha value into each material's colour. Both walk towerMaterials, so Awake runs
 * Initialize before anything else.
 */
using System;

[Serializable]
public class transparencyControl : towerInfo
{
	public UnityEngine.Renderer[] towerRenderers;
	public int mainMaterialIndex;
	protected UnityEngine.Material[] towerMaterials;
	protected bool transparencyState;

	public transparencyControl() //Constructor, a place to initialize variables before MonoBehaviour instance
	{
		mainMaterialIndex = 0;
	}
	public override void UpdateTargets()
	{
		UnityEngine.Debug.Log("transparencyControl: UpdateTargets");
	}
	public override void EnterFirstPersonView()
	{
	}
	public override void MouseLook(bool state)
	{
	}
	public override System.Collections.IEnumerator SellTower(bool upgrade)
	{
		return null;
	}
	public virtual void Awake()
	{
		Initialize();
		SetTransparency(1f, 0f, false);
	}
	public virtual void Initialize()
	{
		// False means the materials still use their plain, non-"Transparent/" shaders.
		transparencyState = false;
		UnityScript.Lang.Array materialArray = new UnityScript.Lang.Array();
		// Renderer.materials returns instances owned by this renderer, so later shader and colour
		// changes touch only this tower; they are flattened into one array in renderer order.
		foreach (UnityEngine.Renderer currentRenderer in towerRenderers)
		{
			foreach (UnityEngine.Material currentMaterial in currentRenderer.materials)
			{
				materialArray.Add(currentMaterial);
			}
		}
		towerMaterials = (UnityEngine.Material[])materialArray.ToBuiltin(typeof(UnityEngine.Material));
	}
	public void OnDisable() //Called when the tower is destroyed during upgrade->destroy sequence
	{
		// The instanced copies from Initialize are destroyed here.
		if (towerRenderers.Length > 0)
		{
			foreach (UnityEngine.Material currentMaterial in towerMaterials)
			{
				Destroy(currentMaterial);
			}
		}
	}
	public override void SetShader(bool fadeOut)
	{
		// Acting only on a change keeps a repeated fade-out from adding "Transparent/" twice.
		if (transparencyState != fadeOut)
		{
			transparencyState = fadeOut;
			string currentShaderName;
			for (int i=0; i < towerMaterials.Length; i++)
			{
				currentShaderName = towerMaterials[i].shader.name;
				// Fading back strips the 12-character "Transparent/" prefix, e.g.
				// "Transparent/Diffuse" becomes "Diffuse".
				if (fadeOut == true)
				{
					towerMaterials[i].shader = UnityEngine.Shader.Find("Transparent/" + currentShaderName);
				}
				else towerMaterials[i].shader = UnityEngine.Shader.Find(currentShaderName.Substring(12));
			}
		}
	}
	public override void SetTransparency(float t, float tFPS, bool theFPSTower)
	{
		float transparencyLevel;
		
		// The first-person tower takes tFPS and others take t; Awake passes t = 1, leaving a new
		// tower opaque.
		if (theFPSTower) transparencyLevel = tFPS; else transparencyLevel = t;
		
		for (int i=0; i < towerMaterials.Length; i++)
		{
			UnityEngine.Color tempColor = towerMaterials[i].color;
			tempColor.a = transparencyLevel;
			towerMaterials[i].color = tempColor;
		}
	}
}
