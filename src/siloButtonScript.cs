/*
 * Build button for one tower type: enabling it resets the ghost preview at the ground mark,
 * CanPerformAction checks credit against the tower's cost, and Select shows the ghost only when
 * affordable.
 */
using UnityEngine;

public class siloButtonScript : MonoBehaviour {
	public GameObject tower;
	public towerInfo towerInformation;
	public ghostScript ghostControl;
    public static bool canBuild;
	bool ghostState;
	bool canPerformAction;
	
	void OnEnable()
	{
		canBuild = true;
		ghostControl.SetRangeColor( sceneControllerScript.CurrentTowerColor(towerInformation) );
		ghostControl.SetTransform(sceneControllerScript.groundMarkTransform.position, Quaternion.identity);
		ghostControl.SetGhostRangeActive(true, true);
		ghostState = false;
	}
	
	public void PerformAction()
	{
		sceneControllerScript.BuildTower(tower);
	}
	
	public bool CanPerformAction()
	{
		canPerformAction = (sceneControllerScript.credit >= Damage.towerCost[towerInformation.attackNumber]);
		return canPerformAction;
	}
	
	public void Select(bool state)
	{
		sceneControllerScript.gridCanBuild = true;
		// Reads the value cached by the last CanPerformAction call, so that call must come first;
		// before it, the field is false and the ghost stays hidden.
		if(canPerformAction)
		{
			SetGhostState(state);
		}
		else
		{
			SetGhostState(false);
		}
	}
	
	public void SetGhostState(bool state) 
	{
		// Only a real change starts the show/hide coroutine.
		if(ghostState != state)
		{
			ghostState = state;
			ghostControl.StartCoroutine(ghostControl.ShowHideRoutine(state));
		}
	}
}
