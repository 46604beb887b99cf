using UnityEngine;

[System.Serializable]
public class trackAnimation : MonoBehaviour
{
	// Set by sceneControllerScript at each wave start from the enemy's move speed.
	public static float animationSpeed;
	
	public float scrollRatioX = 0.0f;	// texture offset per second, per unit of animationSpeed
	public float scrollRatioY = 1.0f;
	public string textureName = "_MainTex";  // Material texture
	
	Material theMaterial;
	Vector2 offset;
	
	public void Start ()
	{
		// Read in Start: Pathwalk gives the tracks the enemy's own material copy before this runs.
		theMaterial = renderer.material;
		offset = new Vector2 (0.0f,0.0f);
	}
	
	public void Update ()
	{
		// The material is gone once the dying enemy has destroyed it.
		if (theMaterial)
		{
			// Game time, so the tracks stop with the enemies when the game is paused.
			offset += animationSpeed * Time.deltaTime * new Vector2(scrollRatioX, scrollRatioY);
			// Wrapping into [0,1) keeps the offset small; a tiling texture looks the same after a
			// whole-unit shift.
			offset.x = Mathf.Repeat (offset.x, 1.0f);
			offset.y = Mathf.Repeat (offset.y, 1.0f);
			
			// Set, not added to the material's offset, so two track pieces sharing the material
			// do not scroll it twice as fast.
			theMaterial.SetTextureOffset(textureName, offset);
		}
	}
}
