/*
 * Dims shotLight from its starting intensity over lifeTime, scaling it by RenteRa.EaseOut of the
 * remaining fraction, and leaves the object in place.
 */
using UnityEngine;
using System.Collections;

[System.Serializable] 
public class lightFadeOut : MonoBehaviour {
	public float lifeTime= 0.2f;
	public Light shotLight;
	
	public IEnumerator Start () {
		float origI=shotLight.intensity;
	    	float frac= 0;
			while (frac < lifeTime) {
			frac += Time.deltaTime;
			shotLight.intensity =origI* RenteRa.EaseOut(Mathf.InverseLerp(lifeTime, 0,frac));
			yield return null;
		}
	}
}
