/*
 * On enable, builds this object's GUIText from the maze's saved scores and records completion in
 * mazeComplete.
 */
using UnityEngine;
using System;

[Serializable]
public class highScoreScript : MonoBehaviour
{
	public mazeInfoScript mazeInfo;

	public int mazeNumber;

	static public bool[] mazeComplete;
	static highScoreScript()
	{
		mazeComplete = new bool[6];
	}

	public void OnEnable()
	{
		GUIText thisText;
		thisText = guiText;
		thisText.text = string.Empty;
		int value = PlayerPrefs.GetInt(mazeInfo.mazeName, 0);
		thisText.enabled = value != 0;
		if (thisText.enabled)
		{
			int mazeLength = mazeInfo.waveList.Length;
			// A maze counts as complete when the stored value is the wave count plus one. With 5
			// waves, a stored 6 shows "(5/5)" and a stored 3 shows "3/5".
			highScoreScript.mazeComplete[mazeNumber] = value == mazeLength + 1;
			if (highScoreScript.mazeComplete[mazeNumber])
				thisText.text += "(" + mazeLength + "/" + mazeLength + ")";
			else
				thisText.text += value + "/" + mazeLength;
		}
		value = PlayerPrefs.GetInt(mazeInfo.mazeName + "Unlimited", 0);
		// The Unlimited score is appended after a comma, and the text shows if either value is
		// nonzero.
		if (value != 0)
		{
			if (thisText.enabled)
				thisText.text += ", ";
			thisText.enabled = true;
			thisText.text += value;
		}
	}
}
