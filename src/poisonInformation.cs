/*
 * Holds a poison flag, damage, timing values and a material.
 */
using UnityEngine;

[System.Serializable] 

public class poisonInformation{
	public bool poisoned = false;
	public int damage;
	public float timer;
	public float poisonTime;
	public float interval;
	public Material poisonMat;
}
