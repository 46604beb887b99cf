/*
 * Tracks Pathwalk enemies inside the tower's trigger. It adds each one on enter without duplicates
 * and removes it on exit, calling UpdateTargets after every change; the other overrides do
 * nothing.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class basicTowerScript : transparencyControl
{

	protected UnityScript.Lang.Array enemyList;


	public override void UpdateTargets() 
	{
		Debug.Log("basicTowerScript: UpdateTargets");
	}

	public override void EnterFirstPersonView()
	{
	}

	public override void MouseLook(bool state)
	{
	}

	public override IEnumerator SellTower(bool upgrade)
	{
		return null;
	}

	public void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("enemy"))
		{
			var nextCheck = (Pathwalk)other.GetComponent(typeof(Pathwalk));
			if (nextCheck)
			{
				// The linear scan returns early for an enemy already listed, so re-entering the
				// trigger adds no duplicate.
				foreach (Pathwalk localVar in enemyList)
				{
					if (localVar == nextCheck)
						return;
				}
				enemyList.Add(nextCheck);
				this.UpdateTargets();
			}
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("enemy"))

		{
			var nextCheck = (Pathwalk)other.GetComponent(typeof(Pathwalk));
			if (nextCheck) this.RemoveTarget(nextCheck);
		}
	}
	public void RemoveTarget(Pathwalk target)
	{
		var k = 0;
		// Removes only the first match and stops; an unlisted target skips UpdateTargets.
		foreach (Pathwalk localVar in enemyList)
		{
			if (localVar == target)
			{
				enemyList.RemoveAt(k);
				this.UpdateTargets();
				break;
			}
			k = k + 1;
		}
	}
}
