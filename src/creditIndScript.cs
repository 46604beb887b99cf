/*
 * Floating credit-change label. Start builds the signed text with instantiated material copies and
 * raises worldPosition by vertOffset. Each LateUpdate advances the timer, projects worldPosition
 * to the viewport, then lifts and fades the texts; after fadeTime it destroys the materials and
 * the object. The timer uses real time when ignorePause is set and scaled time otherwise.
 */
using UnityEngine;

[System.Serializable]
public class creditIndScript : MonoBehaviour
{
	public float fadeTime;

	public float vertDistance;

	public float vertOffset;

	public GUIText thisText;

	public GUIText[] thisOutline;

	public Transform thisTransform;

	public Material positiveMaterial;

	public Material negativeMaterial;

	public Material outlineMaterial;

	[HideInInspector]
	public Vector3 worldPosition;

	[HideInInspector]
	public int creditAmount;

	[HideInInspector]
	public bool ignorePause;

	private bool visible;

	private float timer;

	private Material instMaterial;

	private Material instOutline;

	public creditIndScript()
	{
		this.fadeTime = 1;
		this.vertDistance = 0.1f;
		this.vertOffset = 0.5f;
	}

	public void Start()
	{
		string str = null;
		this.visible = true;
		// Zero takes the negative branch and shows "0". Negative values already carry their minus
		// sign, so only positives get a "+".
		if (this.creditAmount > 0)
		{
			str = "+" + creditAmount;
			this.instMaterial = (Material) Object.Instantiate(this.positiveMaterial);
		}
		else
		{
			str = creditAmount.ToString();
			this.instMaterial = (Material) Object.Instantiate(this.negativeMaterial);
		}
		this.thisText.material = instMaterial;
		this.thisText.text = str;
		// One outline copy is shared by every outline text, so a single alpha write fades them
		// all.
		this.instOutline = (Material) Object.Instantiate(this.outlineMaterial);
		GUIText outline;
		int i = 0;
		GUIText[] outlines = this.thisOutline;
		for (int count = outlines.Length; i < count; i++)
		{
			outline = outlines[i];
			outline.material = instOutline;
			outline.text = str;
		}
		this.worldPosition += this.vertOffset * Vector3.up;
		this.timer = 0;
	}

	public void LateUpdate()
	{
		if (this.ignorePause)
		{
			this.timer += gameControllerScript.realTimeDelta;
		}
		else
		{
			this.timer += Time.deltaTime;
		}
		if (this.timer < this.fadeTime)
		{
			this.AdjustIndicator();
		}
		else
		{
			// The instantiated materials are separate assets, so they are destroyed explicitly
			// along with the object.
			Object.Destroy(this.instOutline);
			Object.Destroy(this.instMaterial);
			Object.Destroy(this.gameObject);
		}
	}

	public void AdjustIndicator()
	{
		Vector3 viewPos = sceneControllerScript.mainCamera.WorldToViewportPoint(this.worldPosition);
		// Behind the camera z is not positive, so the texts stay hidden until the point is in
		// front again.
		if (viewPos.z > 0)
		{
			if (!this.visible)
			{
				this.visible = true;
				this.thisText.enabled = true;
				for (int i = 0; i < this.thisOutline.Length; i++)
				{
					this.thisOutline[i].enabled = true;
				}
			}
			float progress = Mathf.InverseLerp(0, this.fadeTime, this.timer);
			viewPos.y = viewPos.y + RenteRa.EaseOut(progress) * this.vertDistance;
			// The viewport point, lifted by EaseOut(progress) times vertDistance, becomes the
			// GUIText position.
			this.thisTransform.position = viewPos;
			float alpha = Mathf.Clamp01(RenteRa.Envelope(progress));
			Color tempColor = this.instMaterial.color;
			tempColor.a = alpha;
			this.instMaterial.color = tempColor;
			Color outlineColor = this.instOutline.color;
			outlineColor.a = alpha;
			this.instOutline.color = outlineColor;
		}
		else if (this.visible)
		{
			this.visible = false;
			this.thisText.enabled = false;
			for (int i = 0; i < this.thisOutline.Length; i++)
			{
				this.thisOutline[i].enabled = false;
			}
		}
	}
}
