/*
 * Holds a pending resolution and full-screen flag in static fields and applies them through the
 * SetWindowRes coroutine. Initialize copies the current pixelRes into the pending state, and
 * IncrementResolution and ToggleFullScreen then edit that pending state. Resolution lists come
 * from Screen.resolutions, sorted tallest first, then widest first, with duplicates dropped. In
 * windowed mode, pending sizes are snapped to that list and capped at the desktop height.
 */
using System;

using UnityEngine;

using System.Collections;

using System.Collections.Generic;

[Serializable]
public class ScreenMethods : MonoBehaviour
{
	public static Resolution pixelRes;
	public static Resolution nextPixelRes;
	public static bool nextFullScreen;
	public static int desktopHeight;
	public static float inverseNativeHeight = 0.0013020834f;
	public static float windowAspect = 0.8f;
	public static ScreenMethods sm;
	public void Awake()
	{
		sm = this;
	}
	public IEnumerator SetWindowRes()
	{
		// pixelRes takes the pending value before applying, so readers see the requested size.
		pixelRes = nextPixelRes;
		Screen.SetResolution(GetHorizontalResolution(), nextPixelRes.height, nextFullScreen);
		// Waiting one frame lets Screen.currentResolution reflect the change before the desktop
		// height is read.
		yield return null;
		desktopHeight = Screen.currentResolution.height;
		if (ResolutionCorrection())
		{
			// If snapping changed the height, the coroutine runs again with the snapped size.
			yield return this.StartCoroutine_Auto(this.SetWindowRes());
		}
	}
	public static void Initialize()
	{
		CopyPixelRes();
		nextFullScreen = Screen.fullScreen;
	}
	public static void UpdatePixelRes(int pxWidth, int pxHeight)
	{
		pixelRes.width = pxWidth;
		pixelRes.height = pxHeight;
	}
	public static void CopyPixelRes()
	{
		nextPixelRes = pixelRes;
	}
	public static int GetHorizontalResolution()
	{
		// The windowed width comes from the aspect, e.g. height 900 × 0.8 gives 720.
		return ((nextFullScreen) ? nextPixelRes.width : Mathf.RoundToInt(windowAspect * nextPixelRes.height));
	}
	public static bool ResolutionCorrection()
	{
		int oldHeight = nextPixelRes.height;
		if (!nextFullScreen)
		{
			Resolution[] res = GetAppropriateList();
			int total = GetClosestIndex(res);
			nextPixelRes = res[total];
		}
		// Reports whether snapping moved the height, which makes the caller reapply.
		return !(oldHeight == nextPixelRes.height);
	}
	public static void IncrementResolution(int increment)
	{
		Resolution[] res = GetAppropriateList();
		int total = GetClosestIndex(res);
		// The list is tallest first, so a positive increment lowers the index toward larger sizes,
		// clamped at 0, and a negative one raises it, clamped at the last entry.
		if (increment > 0)
		{
			total = Mathf.Max(total - increment, 0);
		}
		else
		{
			if (increment < 0)
			{
				total = Mathf.Min(total - increment, res.Length - 1);
			}
		}
		nextPixelRes = res[total];
	}
	public static void ToggleFullScreen()
	{
		nextFullScreen = !nextFullScreen;
	}
	public static Resolution[] GetSortedResolutions()
	{
		Resolution[] resol = Screen.resolutions;
		int len = resol.Length;
		int i = 1;
		while (i < len)
		{
			int j = 0;
			while (j < len - i)
			{
				if (resol[j].height < resol[j + 1].height)
				{
					Resolution temp = resol[j];
					resol[j] = resol[j + 1];
					resol[j + 1] = temp;
				}
				j++;
			}
			i++;
		}
		i = 1;
		while (i < len)
		{
			int j = 0;
			while (j < len - i)
			{
				// This pass swaps only equal heights, so it orders widths within each height and
				// keeps the height order.
				if (resol[j].height == resol[j + 1].height && resol[j].width < resol[j + 1].width)
				{
					Resolution temp = resol[j];
					resol[j] = resol[j + 1];
					resol[j + 1] = temp;
				}
				j++;
			}
			i++;
		}
		List<Resolution> listRes = new List<Resolution>
		{
			resol[0]
		};
		// The first element equals the seed entry and is skipped, so each width and height pair is
		// kept once.
		int curSize = 0;
		foreach (Resolution resolution in resol)
		{
			if (resolution.width != listRes[curSize].width || resolution.height != listRes[curSize].height)
			{
				listRes.Add(resolution);
				curSize++;
			}
		}
		return listRes.ToArray();
	}
	public static Resolution[] GetAppropriateList()
	{
		Resolution[] resol = GetSortedResolutions();
		if (nextFullScreen)
		{
			return resol;
		}
		// In windowed mode, only heights up to the desktop height are kept. With entries 1080,
		// 1080, 900 and a desktop height of 1080, the wider 1080 and then 900 are kept.
		int curHeight = ((!Screen.fullScreen) ? (Screen.currentResolution.height + 1) : 1000000);
		List<Resolution> listRes = new List<Resolution>();
		foreach (Resolution resolution in resol)
		{
			if (resolution.height < curHeight)
			{
				curHeight = resolution.height;
				listRes.Add(resolution);
			}
		}
		return listRes.ToArray();
	}
	public static int GetClosestIndex(Resolution[] sortedResolutions)
	{
		Resolution minRes = default(Resolution);
		// The nearest height wins, and on a tie the earlier, taller entry wins. For 1080, 900, 720
		// and a pending 800, the result is 720.
		int minDif = 1000000;
		int curDif;
		foreach (Resolution resolution in sortedResolutions)
		{
			curDif = Mathf.Abs(resolution.height - nextPixelRes.height);
			if (curDif < minDif)
			{
				minDif = curDif;
				minRes.height = resolution.height;
			}
		}
		int minWid = 0;
		if (nextFullScreen)
		{
			minDif = 1000000;
			foreach (Resolution re in sortedResolutions)
			{
				if (re.height == minRes.height)
				{
					curDif = Mathf.Abs(re.width - nextPixelRes.width);
					if (curDif < minDif)
					{
						minDif = curDif;
						minWid = re.width;
					}
				}
			}
		}
		int total = 0;
		foreach (Resolution i in sortedResolutions)
		{
			// In full screen the index must also match the nearest width; otherwise the first
			// entry with that height is taken.
			if (i.height == minRes.height && (!nextFullScreen || i.width == minWid))
			{
				break;
			}
			total++;
		}
		return total;
	}
}
