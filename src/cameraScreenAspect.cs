/*
 * Maps a camera's designed viewport rect into a sub-region of the screen, used for pillarboxing or
 * letterboxing. OnEnable applies the region stored in gameControllerScript.newRect.
 */
using System;

using UnityEngine;

[Serializable]
public class cameraScreenAspect : MonoBehaviour
{
	public Rect originalCameraRect;
	[HideInInspector]
	public Rect currentRect;
	[HideInInspector]
	public Rect currentPixRect;
	public void OnEnable()
	{
		SetAspectRatio(gameControllerScript.newRect);
	}
	public void SetAspectRatio(Rect viewPort)
	{
		currentRect = CalculateNewRect(originalCameraRect, viewPort);
		if (camera)
		{
			camera.rect = currentRect;
		}
		// Converts the normalized rect into pixels using the current screen size.
		currentPixRect = new Rect(Screen.width * currentRect.x, Screen.height * currentRect.y, Screen.width * currentRect.width, Screen.height * currentRect.height);
	}
	public static Rect CalculateNewRect(Rect oldRect, Rect newRect)
	{
		Rect ret = new Rect(0f, 0f, 1f, 1f);
		// In a narrow region, only x and width are scaled. For example, a region of (0.1, 0, 0.8,
		// 1) with an old rect of (0, 0, 0.5, 1) gives x 0.1 and width 0.4.
		if (newRect.width < newRect.height)
		{
			ret.x = newRect.x + oldRect.x * newRect.width;
			ret.y = oldRect.y;
			ret.width = oldRect.width * newRect.width;
			ret.height = oldRect.height;
		}
		else
		{
			ret.x = oldRect.x;
			ret.y = newRect.y + oldRect.y * newRect.height;
			ret.width = oldRect.width;
			ret.height = oldRect.height * newRect.height;
		}
		return ret;
	}
}
