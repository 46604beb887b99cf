/*
 * Each frame, shows the smoothed frame rate and the fixed physics timestep in two on-screen text
 * labels.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

[Serializable]
public class FPSCounter : MonoBehaviour {
	public GUIText frameInd;
	public GUIText fixedDeltaInd;

	public void Update() {
			// Takes the reciprocal of the smoothed frame time, so 0.02 s shows as 50.0.
			float fps = 1/Time.smoothDeltaTime;
			frameInd.text = "frame rate = " + fps.ToString("#,##0.0");
			fixedDeltaInd.text = "fixed delta = " + Time.fixedDeltaTime.ToString("#,##0.000");
	}
}
