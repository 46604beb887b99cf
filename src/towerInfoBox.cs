using UnityEngine;

[System.Serializable]
public class towerInfoBox : MonoBehaviour {
    public string towerName;
    public int attackNumber;
    public string description;

	/// <summary>
	/// Pushes this tower's details to the shared info panel: its cost, damage and attack interval
	/// come from Damage's tables for its attack number, built by Damage.BuildArray in the scene
	/// controller's Awake.
	/// </summary>
	public void Start () {
        typewriterText.tt.DisplayTowerInfo(towerName, "" + Damage.towerCost[attackNumber], "" + Damage.damageMatrix[attackNumber], "" + Damage.attackInterval[attackNumber], description);
	}
}
