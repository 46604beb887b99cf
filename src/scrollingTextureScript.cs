/*
 * Each frame, slides the named texture of the assigned material at a fixed speed and makes its
 * tiling scale swing, timed by the game controller's real-time values.
 */
using UnityEngine;

[System.Serializable]
public class scrollingTextureScript : MonoBehaviour
{
	public float 	scrollSpeedX      = 0.5f;
	public float	scrollSpeedY      = 0.5f;
	public float	scaleSpeed        = 1f;
	public float 	scaleAmplitude    = 1f;
	public string	textureName       = "_MainTex";  // Material texture
	public Material theMaterial;  // Material to scroll
	
	Vector2 offset;
	
	public void Start ()
	{
		offset = new Vector2 (0.0f,0.0f);
	}

	public void Update ()
	{
		Vector2 scale = new Vector2();

		if (theMaterial) 
		{			
			offset += gameControllerScript.realTimeDelta * new Vector2(scrollSpeedX, scrollSpeedY);
			// Wrapping to 0–1 keeps the offset from growing without bound; 1.2 becomes 0.2, the
			// same position for a repeating texture.
			offset.x = Mathf.Repeat (offset.x, 1.0f);
			offset.y = Mathf.Repeat (offset.y, 1.0f);
			
			theMaterial.SetTextureOffset(textureName, offset);
			
			// X and y swing out of phase between 0.5 and 1.5 times scaleAmplitude; at elapsed 0, x
			// is 1.5 times and y is 1 times.
			scale.x = scaleAmplitude * (Mathf.Cos (scaleSpeed * gameControllerScript.realTimeElapsed ) * 0.5f + 1.0f);
			scale.y = scaleAmplitude * (Mathf.Sin (scaleSpeed * gameControllerScript.realTimeElapsed ) * 0.5f + 1.0f);
			theMaterial.SetTextureScale(textureName, scale);
		}
	}
}
