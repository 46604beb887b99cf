/*
 * Upgrade button that, on enable, caches whether the tower in the selected grid cell can upgrade
 * and what its next level costs; CanPerformAction checks credit against that cost.
 */
using UnityEngine;

public class upgradeButtonScript : MonoBehaviour {
	public static bool canBuild;
	public static Quaternion lastLocalRotation;
	int upgradeCost;
	
	void OnEnable()
	{
		towerInfo tower = sceneControllerScript.gridTower[sceneControllerScript.indexG] as towerInfo;
		
		if (tower)
		{
			canBuild = tower.canUpgrade;
		}
		else
		{
			canBuild = false;
		}
	
		if(canBuild)
		{
			upgradeCost = Damage.upgradeCost[tower.attackNumber+1];
		}
		else
		{
			// The huge cost keeps the credit check failing when no upgrade applies.
			upgradeCost = 1000000;
		}
	}
	
	public void PerformAction()
	{
		sceneControllerScript.UpgradeTower(upgradeCost);
	}
	
	public bool CanPerformAction()
	{
		bool canPerformAction = canBuild;
		if(canPerformAction) 
		{	//can't afford upgrade?
			canPerformAction = (sceneControllerScript.credit >= upgradeCost);
		}
		return canPerformAction;
	}
	
	public void Select(bool state)
    {
    }
}
