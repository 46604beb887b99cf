/*
 * Drives an on-screen numeric countdown drawn by two GUITexts: a static number and a
 * colour-pulsing copy on top of it. ResetCounter loads the time and the text. The CountDown
 * coroutine then drains the time each frame and calls menuControllerScript.mc.StartWave once it
 * reaches zero. CountDown and StopCountDown increment countDownIndex, and FadeFlashingText
 * increments fadeIndex, so an older loop sees its captured index go stale and quits. ZoomCounter
 * scales and fades the texts in or out, enabling them before a zoom in and disabling them after a
 * zoom out.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Countdown : MonoBehaviour
{
	public float countSpeed;

	public float fadeRate;

	public float zoomRate;

	public Vector3 textStartScale;

	public Vector3 textEndScale;

	public GUIText staticText;

	public GUIText flashingText;

	public Transform[] textTransforms;

	public Color mainColor;

	static public Countdown cd;

	static public Color hiColor = Color.white;

	static public Color loColor = Color.gray;

	private int countDownIndex;

	private int fadeIndex;

	private float countTimer;

	/// <summary>
	/// Resting scale of the texts, read in Awake. Zooms run between it and textStartScale or
	/// textEndScale.
	/// </summary>
	private Vector3 textSmallScale;

	public Countdown()
	{
		this.countSpeed = 1;
		this.fadeRate = 3;
		this.zoomRate = 6;
		this.textStartScale = Vector3.one;
		this.textEndScale = Vector3.zero;
		this.mainColor = Color.white;
	}

	public void Awake()
	{
		cd = this;
		this.countDownIndex = 0;
		this.fadeIndex = 0;
		// This must be read before SetTextScale overwrites it, and textTransforms needs at least
		// one element here.
		this.textSmallScale = this.textTransforms[0].localScale;
		this.SetTextScale(this.textStartScale);
		this.EnableText(false);
	}

	public IEnumerator CountDown()
	{
		this.StaticTextColor(menuButtonScript.deselectedColor);
		this.StartCoroutine_Auto(this.FadeFlashingText(true));
		// The captured token lets a later CountDown or StopCountDown end this loop and skip its
		// wave start.
		this.countDownIndex++;
		int index = this.countDownIndex;
		// If countTimer is already zero or below, the loop is skipped and the wave starts at once.
		while (this.countTimer > 0 && index == this.countDownIndex)
		{
			// This uses scaled time, unlike the fades, so the count halts while the time scale is
			// zero. With countSpeed 1, a timer of 3 lasts about three seconds.
			this.countTimer -= this.countSpeed * Time.deltaTime;
			Countdown.UpdateCountInd(this.countTimer, this.staticText, this.flashingText);
			Countdown.FlashingTextColor(this.countTimer, this.mainColor, this.flashingText);
			yield return null;
		}
		if (index == this.countDownIndex && menuControllerScript.mc)
		{
			menuControllerScript.mc.StartWave();
		}
		yield break;
	}

	public void StopCountDown()
	{
		this.StaticTextColor(menuButtonScript.disabledColor);
		this.countDownIndex++;
		this.StartCoroutine_Auto(this.FadeFlashingText(false));
	}

	/// <summary>
	/// Fades the flashing text's alpha up to 1 or down to 0 at fadeRate per real second, so
	/// fadeRate 3 takes about a third of a second. It starts from the current alpha, so a reversed
	/// fade continues from where the last one stopped.
	/// </summary>
	public IEnumerator FadeFlashingText(bool state)
	{
		Color tempColor;
		this.fadeIndex++;
		int index = this.fadeIndex;
		float amount = this.flashingText.material.color.a;
		if (state)
		{
			while (amount < 1 && index == this.fadeIndex)
			{
				amount += this.fadeRate * gameControllerScript.realTimeDelta;
				tempColor = this.flashingText.material.color;
				tempColor.a = Mathf.Clamp01(amount);
				this.flashingText.material.color = tempColor;
				yield return null;
			}
		}
		else
		{
			while (amount > 0 && index == this.fadeIndex)
			{
				amount -= this.fadeRate * gameControllerScript.realTimeDelta;
				tempColor = this.flashingText.material.color;
				tempColor.a = Mathf.Clamp01(amount);
				this.flashingText.material.color = tempColor;
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// True enables the texts and moves them from textStartScale to textSmallScale while fading in.
	/// False moves them toward textEndScale while fading out, then disables them. A zoomRate of 6
	/// gives about a sixth of a second.
	/// </summary>
	public IEnumerator ZoomCounter(bool inOrOut)
	{
		float amount;
		float fadeTime;
		Color tempColor;
		if (inOrOut)
		{
			this.StaticTextColor(menuButtonScript.deselectedColor);
			Countdown.FlashingTextColor(0, this.mainColor, this.flashingText);
			this.EnableText(true);
		}
		amount = 0;
		while (amount < 1)
		{
			amount += this.zoomRate * gameControllerScript.realTimeDelta;
			if (inOrOut)
			{
				fadeTime = RenteRa.EaseOut(amount);
				this.SetTextScale(Vector3.Lerp(this.textStartScale, this.textSmallScale, fadeTime));
			}
			else
			{
				fadeTime = RenteRa.EaseOut(1 - amount);
				this.SetTextScale(Vector3.Lerp(this.textEndScale, this.textSmallScale, fadeTime));
			}
			tempColor = this.staticText.material.color;
			// Only a zoom in applies this clamped alpha to the flashing text as well.
			fadeTime = tempColor.a = Mathf.Clamp01(fadeTime);
			this.staticText.material.color = tempColor;
			if (inOrOut)
			{
				tempColor = this.flashingText.material.color;
				tempColor.a = fadeTime;
				this.flashingText.material.color = tempColor;
			}
			yield return null;
		}
		if (!inOrOut)
		{
			this.EnableText(false);
		}
		yield break;
	}

	public void SetTextScale(Vector3 scale)
	{
		Transform textTransform;
		int i = 0;
		Transform[] transforms = this.textTransforms;
		for (int count = transforms.Length; i < count; i++)
		{
			textTransform = transforms[i];
			textTransform.localScale = scale;
		}
	}

	public void EnableText(bool state)
	{
		this.staticText.enabled = state;
		this.flashingText.enabled = state;
	}

	public void ResetCounter(float maxTime)
	{
		this.countTimer = maxTime;
		Countdown.UpdateCountInd(this.countTimer, this.staticText, this.flashingText);
	}

	static public void UpdateCountInd(float theTime, GUIText text1, GUIText text2)
	{
		// Rounds up, so 2.3 shows "3" and the display reads 1 until the timer reaches 0.
		string str = Mathf.CeilToInt(theTime).ToString();
		text1.text = str;
		text2.text = str;
	}

	public void StaticTextColor(Color currentColor)
	{
		this.staticText.material.color = currentColor * this.mainColor;
	}

	static public void FlashingTextColor(float theTime, Color theMainColor, GUIText theText)
	{
		Color mainColor;
		// PingPong(2t, 1) is a triangle wave that repeats every timer second: t 0.25 gives 0.5, t
		// 0.5 gives 1, and t 1 gives 0.
		mainColor = (Color.Lerp(Countdown.hiColor, Countdown.loColor, RenteRa.EasyEase(Mathf.PingPong((2) * theTime, 1))));
		theText.material.color = mainColor * theMainColor;
	}
}
