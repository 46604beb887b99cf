/*
 * Holds tuning values for one maze. Initialize must run first: it stores the start rotations and
 * the end count, which ChooseRandomRoute and MazeValid then use.
 */
using UnityEngine;
using System;

[Serializable]
public class mazeInfoScript : MonoBehaviour {
	public string mazeName;
	public float mazeDifficulty = 1f;
	public float randomDifficulty = 1f;
	public int initialCredit = 15;
	public float waveSlope = 13;
	public float waveNonlinear = 1f;
	public int numRandomWaves = 50;
	public float towerSaleRatio = 0.9f;
	public float countdownTime = 29.9f;
	[HideInInspector]
	public Transform startMarkerTransform;
	[HideInInspector]
	public int startIndex;
	int numStartRoutes = 0;
	int numEndPoints = 0;
	int[] startRotationList;	
	public waveScript[] waveList;
	public GameObject originalVictoryBox;	

	// ---------------
	// Class Functions
	// ---------------
	
	public void Initialize(int[] rotList, int numEnds) 
	{
		startRotationList = rotList;
		numStartRoutes = rotList.Length;
		numEndPoints = numEnds;
	}
	
	public int ChooseRandomRoute()
	{
		// With the int overload the upper bound is excluded, so 3 routes give an index of 0, 1 or
		// 2.
		int randomIndex = UnityEngine.Random.Range(0,numStartRoutes);
		// Turns the start marker to the chosen entry before returning that entry.
		startMarkerTransform.rotation = MazeGenerator.StartRotations(startRotationList[randomIndex]);
		
		return startRotationList[randomIndex];
	}
	
	public bool MazeValid()
	{
		// Is true only with at least one start route and one end point. For example, 2 routes and
		// 0 ends give false.
		bool mazeValid = numStartRoutes > 0;
		if (mazeValid) mazeValid = numEndPoints > 0;
		return mazeValid;
	}
}
