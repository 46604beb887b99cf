using UnityEngine;

/// <summary>
/// Caches the authored layout once, then reapplies it adjusted for the screen aspect each time the
/// object is enabled.
/// </summary>
[System.Serializable]
public class buttonScreenAspect : MonoBehaviour
{
	[HideInInspector]
	public Vector3 originalScale;

	[HideInInspector]
	public Vector3 originalPosition;

	public buttonScreenAspect()
	{
	}

	public void Awake()
	{
		// Awake runs before OnEnable, so the adjustment always starts from the unadjusted values
		// rather than compounding.
		this.originalScale = base.transform.localScale;
		this.originalPosition = base.transform.localPosition;
	}

	public void OnEnable()
	{
		gameControllerScript.AdjustPosition(base.transform, this.originalPosition);
		gameControllerScript.AdjustScale(base.transform, this.originalScale);
	}
}
