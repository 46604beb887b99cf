/*
 * Loops a pulsing guide graphic while the object is enabled. After initDelay it eases in over
 * sceneControllerScript.buttonShowTime, holds for displayTime, eases out over buttonHideTime, then
 * waits hideTime before repeating. Each OnEnable increments runIndex and starts a new Animator, so
 * older Animators and their in and out steps stop at their next index check.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Guide : MonoBehaviour
{
	public Vector3 minInScale;

	public Vector3 minOutScale;

	public Vector3 maxScale;

	public float initDelay;

	public GUITexture graphicsTex;

	public Transform thisTransform;

	static public float displayTime;

	static public float hideTime;

	private int runIndex;

	public Guide()
	{
		this.minInScale = Vector3.zero;
		this.minOutScale = Vector3.zero;
		this.maxScale = Vector3.one;
		this.initDelay = 0;
		this.runIndex = 0;
	}

	static Guide()
	{
		Guide.displayTime = 1;
		Guide.hideTime = 0.3f;
	}

	public void OnEnable()
	{
		// Sets t to 0 before the first frame, so the graphic starts black at zero scale.
		this.UpdateGraphics(0, Vector3.zero);
		this.runIndex++;
		this.StartCoroutine_Auto(this.Animator(this.runIndex));
	}

	public IEnumerator Animator(int callIndex)
	{
		// This wait uses scaled time, unlike the realTimeDelta loops below.
		yield return new WaitForSeconds(this.initDelay);
		while ((callIndex == this.runIndex))
		{
			yield return this.StartCoroutine_Auto(this.AnimateIn(callIndex));
			float time = 0;
			while ((time < Guide.displayTime && callIndex == this.runIndex))
			{
				time += gameControllerScript.realTimeDelta;
				yield return null;
			}
			yield return this.StartCoroutine_Auto(this.AnimateOut(callIndex));
			time = 0;
			while ((time < Guide.hideTime && callIndex == this.runIndex))
			{
				time += gameControllerScript.realTimeDelta;
				yield return null;
			}
		}
		yield break;
	}

	public IEnumerator AnimateIn(int callIndex)
	{
		float amount;
		float greyAmount;
		amount = 0;
		while ((amount < sceneControllerScript.buttonShowTime && callIndex == this.runIndex))
		{
			amount += gameControllerScript.realTimeDelta;
			greyAmount = RenteRa.EasyEase(Mathf.InverseLerp(0, sceneControllerScript.buttonShowTime, amount));
			this.UpdateGraphics(greyAmount, this.minInScale);
			yield return null;
		}
		yield break;
	}

	public IEnumerator AnimateOut(int callIndex)
	{
		float amount;
		float greyAmount;
		// Counts down from buttonHideTime, so t falls from 1 toward 0 and the graphic shrinks
		// toward minOutScale.
		for (amount = sceneControllerScript.buttonHideTime; (amount > 0 && callIndex == this.runIndex); )
		{
			amount -= gameControllerScript.realTimeDelta;
			greyAmount = RenteRa.EasyEase(Mathf.InverseLerp(0, sceneControllerScript.buttonHideTime, amount));
			this.UpdateGraphics(greyAmount, this.minOutScale);
			yield return null;
		}
		yield break;
	}

	public void UpdateGraphics(float t, Vector3 scale)
	{
		this.graphicsTex.color = Color.Lerp(Color.black, Color.gray, t);
		Color tempColor = this.graphicsTex.color;
		// Alpha is set to half of EaseIn(t), replacing the alpha from the colour lerp.
		tempColor.a = 0.5f * RenteRa.EaseIn(t);
		this.graphicsTex.color = tempColor;
		// Separate minInScale and minOutScale let the graphic grow from one size and shrink to
		// another.
		this.thisTransform.localScale = (Vector3.Lerp(scale, this.maxScale, t));
	}
}
