/*
 * Grows a shockwave from minScale to maxScale over lifeTime while its tint darkens toward black.
 * It uses a private material copy, which is destroyed along with the object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 
public class shockwaveAutoDestruct : MonoBehaviour {
	public Vector3 minScale;
	public Vector3 maxScale;
	public float lifeTime= 1.0f;
	public float mathPower= 2.0f;
	public Color initialColor;
	public Transform shockTransform;
	public Renderer shockRenderer;
	
	public IEnumerator Start () {
		Material myMat =(Material)Instantiate(shockRenderer.sharedMaterial);
		shockRenderer.sharedMaterial=myMat;
		float cFrac=0.0f;
	    	while (cFrac < lifeTime) {
			cFrac += Time.deltaTime;
			float xFrac=Mathf.InverseLerp(0,lifeTime,cFrac);
			// Eases the progress: with mathPower 2, half the lifetime gives 0.25 of the growth and
			// fade.
			float eFrac=Mathf.Pow(xFrac,mathPower);
		shockTransform.localScale = Vector3.Lerp(minScale,maxScale,eFrac);
		Color newColor=Color.Lerp(initialColor,Color.black,eFrac);
		myMat.SetColor("_TintColor", newColor);
		yield return null;
		}
		Destroy(myMat);
		Destroy (gameObject);
		yield break;
	}
	
}
