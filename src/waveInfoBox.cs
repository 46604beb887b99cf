/*
 * On Start, shows this wave's name, speed and description, along with the static HP and credit
 * strings that every instance shares, in the typewriterText panel.
 */
using UnityEngine;

[System.Serializable]
public class waveInfoBox : MonoBehaviour {
    public string enemyName;
    public static string enemyHP;
    public static string enemyCredit;
    public string enemySpeed;
    public string description;

	public void Start () {
        typewriterText.tt.DisplayWaveInfo(enemyName, enemyHP, enemyCredit, enemySpeed, description);
	}
}
