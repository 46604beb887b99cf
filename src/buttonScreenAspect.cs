/*
 * Captures the object's authored local position and scale in Awake, and on each enable passes
 * those originals to gameControllerScript to adjust the transform.
 */
using UnityEngine;

[System.Serializable]
public class buttonScreenAspect : MonoBehaviour
{
	[HideInInspector]
	public Vector3 originalScale;

	[HideInInspector]
	public Vector3 originalPosition;

	public void Awake()
	{
		this.originalScale = transform.localScale;
		this.originalPosition = transform.localPosition;
	}

	public void OnEnable()
	{
		gameControllerScript.AdjustPosition(transform, this.originalPosition);
		gameControllerScript.AdjustScale(transform, this.originalScale);
	}
}
