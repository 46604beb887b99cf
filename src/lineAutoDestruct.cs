/*
 * Flashes a shot line, fading the alpha of a random material copy and dimming shotLight by the
 * same RenteRa.EaseOut factor, then destroys the copy and the object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 
public class lineAutoDestruct : MonoBehaviour {
	public float lifeTime= 0.2f;
	public Light shotLight;
	public Renderer thisRenderer;
	public Material[] thisMaterials;
	public Color lineColor= Color.gray;
	
	public IEnumerator Start () {
		int matNum = Random.Range(0, thisMaterials.Length);
		// Copying the material keeps tint changes off the shared asset, so the copy is destroyed
		// explicitly at the end.
		Material myMat = (Material) Instantiate(thisMaterials[matNum]);
		thisRenderer.material = myMat;
		
		float origI = shotLight.intensity;
	    float frac= 0;
		while (frac < lifeTime) {
			frac += Time.deltaTime;
			float invl = RenteRa.EaseOut(Mathf.InverseLerp(lifeTime, 0,frac));
				
			lineColor.a = 0.5f*invl;
			myMat.SetColor("_TintColor", lineColor);
				shotLight.intensity = origI*invl;
				yield return null;
		}
		Destroy(myMat);
		Destroy(gameObject);
		yield break;
	}
	
}
