/*
 * Editor button that decides, each time it is enabled, whether the cell at
 * sceneControllerScript.indexG may change to the type in the first character of buildTypeChar, and
 * applies that change when performed.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class customButtonScript : MonoBehaviour
{
    public string buildTypeChar;

	[HideInInspector]
	public bool canBuild;
	
	public virtual void OnEnable ()
	{
		char status = buildTypeChar[0];
		char oldStatus = (char) MazeGenerator.editorMazeData[sceneControllerScript.indexG];
		// Rebuilding the same type, or changing the path start cell, is never allowed.
		if ( oldStatus == status || oldStatus == MazeGenerator.pathStart )
		{
			canBuild = false;
		}
		else
		{
			if ( status == MazeGenerator.mazeMelee )
			{
				canBuild = true;
			}
			else if ( status == MazeGenerator.pathPath )
			{
				canBuild = MazeGenerator.CanBuildPath(sceneControllerScript.indexG);
			}
			else if ( status == MazeGenerator.mazeEmpty )
			{
				canBuild = true;
			}
			else if ( status == MazeGenerator.pathStart )
			{
				// A start may replace an end or a path cell; otherwise CanBuildPath decides.
				canBuild = (((oldStatus == MazeGenerator.pathEnd || oldStatus == MazeGenerator.pathPath) || MazeGenerator.CanBuildPath(sceneControllerScript.indexG)));
			}
			else if ( status == MazeGenerator.pathEnd )
			{
				canBuild = ((oldStatus == MazeGenerator.pathPath || MazeGenerator.CanBuildPath(sceneControllerScript.indexG)));
			}
			else
			{
				canBuild = false;
			}
		}
	}
	
	public virtual void PerformAction ()
	{
		MazeGenerator.EditorApplyChange(sceneControllerScript.indexG, buildTypeChar[0]);
	}
	
	public virtual bool CanPerformAction ()
	{
		return canBuild;
	}
	
	/// <summary>
	/// Left empty but needed, because buttonScript invokes Select by name.
	/// </summary>
	public virtual void Select ( bool state  )
	{
	}
	
}
