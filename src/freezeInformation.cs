/*
 * Holds a freeze flag with its fraction and timing values.
 */
using UnityEngine;

[System.Serializable] 

public class freezeInformation{
	public bool frozen = false;
	public float frac;
	public float inTime;
	public float outTime;
	public float timer;
	public float freezeT;
}
