/*
 * Build button for a melee tower. On enable it reads whether the selected cell is a melee cell and
 * places the ghost there in the tower's colour. It can act only with that flag and enough credit,
 * and when performed it builds the tower.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class meleeButtonScript : MonoBehaviour
{
    public GameObject tower;
    public towerInfo towerInformation;
    public ghostScript ghostControl;

	[HideInInspector]
	public bool canBuild;
	
	private bool canPerformAction;
	private bool ghostState;

    public virtual void OnEnable()
    {
        this.canBuild = MazeGenerator.gridMelee[sceneControllerScript.indexG];
        this.ghostControl.SetRangeColor(sceneControllerScript.CurrentTowerColor(this.towerInformation));
        this.ghostControl.SetTransform(sceneControllerScript.groundMarkTransform.position, Quaternion.identity);
        this.ghostControl.SetGhostRangeActive(true, true);
        this.ghostState = false;
    }
	
	public virtual bool CanPerformAction ()
	{
		// Cached because Select, which buttonScript invokes by name, uses the last result polled
		// by Update.
		canPerformAction = ((canBuild && sceneControllerScript.credit >= Damage.towerCost[towerInformation.attackNumber]));
		return canPerformAction;
	}
	
	public virtual void PerformAction ()
	{
		sceneControllerScript.BuildTower(tower);
	}
	
	public virtual void Select ( bool state  )
	{
		if ( canPerformAction )
		{
			this.SetGhostState(state);
		}
		else
		{
			this.SetGhostState(false);
		}
	}
	
	public virtual void SetGhostState ( bool state  )
	{
		// Only a change of state starts ShowHideRoutine, so repeated calls with the same state do
		// not restart it.
		if ( !(ghostState == state) )
		{
			ghostState = state;
			ghostControl.StartCoroutine_Auto(ghostControl.ShowHideRoutine(state));
		}
	}
	
}
