using UnityEngine;
using System;

using Object = UnityEngine.Object;

[Serializable]
public class waveScript : MonoBehaviour {
	public GameObject[] bastoids;
	public float difficulty = 1.0f;
	public bool bossWave = false;
	public float bossExplosionDelay = 3f;
	public GameObject displayBox;
	/// <summary>
	/// Multiplier on credit for this wave; 1 means unchanged.
	/// </summary>
	public float creditFactor = 1f; //10% more, 50% more, etc... Should not stack, overrides.
}
