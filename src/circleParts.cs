/*
 * Holds the transforms that circleBastoidBehavior shrinks one by one.
 */
using System;
using UnityEngine;

[Serializable]
public class circleParts : MonoBehaviour
{
	public Transform[] partsList;
}
