/*
 * Build button for an electric tower. FindPartners requires the selected cell to be a melee cell.
 * For each direction whose adjacent cell is a path and whose cell two away is in bounds,
 * InspectSquare fills a ghost slot with a position, a rotation facing the selected cell, a colour
 * and whether a shared range is shown. Electric neighbours are gathered in NeighborhoodPartners.
 * These results are static, so every instance shares the latest call. OnEnable applies the slots
 * to the ghost controls, CanPerformAction also requires enough credit, and Select shows or hides
 * the ghosts.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class elecButtonScript : MonoBehaviour
{
    public GameObject tower;
    public towerInfo towerInformation;

    public ghostScript mainGhost;
    public ghostScript[] ghostControls;
    public static UnityScript.Lang.Array NeighborhoodPartners = new UnityScript.Lang.Array();
    /// <summary>
    /// One slot per direction; numGhosts holds the last filled index, or -1 when no slot is filled.
    /// </summary>
    public static Vector3[] ghostPositions = new Vector3[(3 + 1)];
    public static Quaternion[] ghostRotations = new Quaternion[(3 + 1)];
    public static Color[] ghostColors = new Color[(3 + 1)];
    public static Color[] rangeColors = new Color[(3 + 1)];
    public static bool[] rangeActive = new bool[(3 + 1)];
	
	public static Color ghostColor = new Color(0.18F, 0.18F, 0.18F, 1);
	public static Color occupiedColor = new Color(0.4F, 0, 0, 1);
	
	public static bool canBuild;
	public static int numGhosts;
	
	private bool ghostState;
	private bool canPerformAction;

    public virtual void OnEnable()
    {
        FindPartners(sceneControllerScript.indexG, this.towerInformation);
        if (canBuild)
        {
            this.mainGhost.SetRangeColor(sceneControllerScript.CurrentTowerColor(this.towerInformation));
            this.mainGhost.SetTransform(sceneControllerScript.groundMarkTransform.position, Quaternion.identity);
            this.mainGhost.SetGhostRangeActive(true, false);
        }
        // Loops up to numGhosts inclusive, so ghostControls needs at least numGhosts + 1 entries,
        // and at most 4 can be filled.
        for (int i = 0; i <= numGhosts; i++)
        {
            if (rangeActive[i])
            {
                this.ghostControls[i].SetRangeColor(rangeColors[i]);
            }
            this.ghostControls[i].SetTransform(ghostPositions[i], ghostRotations[i]);
            this.ghostControls[i].instanceColor = ghostColors[i];
            this.ghostControls[i].SetGhostRangeActive(!(rangeActive[i]), rangeActive[i]);
        }
        this.ghostState = false;
    }
	
	public static void FindPartners ( int index, towerInfo thisTowerInfo  )
	{
		// canBuild starts as the selected cell's melee flag and ends true only if at least one
		// melee partner cell is found.
		numGhosts = -1;
        NeighborhoodPartners.Clear();
        canBuild = MazeGenerator.gridMelee[index];
        if (canBuild)
        {
            canBuild = false;
            int indX = MazeGenerator.GetX(index);
            int indZ = MazeGenerator.GetZ(index);
            // A partner sits two cells away, with a path cell between it and the selected cell.
            if (MazeGenerator.NorthInBounds(indZ + 2) && MazeGenerator.gridPath[MazeGenerator.Index(indX, indZ + 1)])
            {
                InspectSquare(indX, indZ + 2, thisTowerInfo);
            }
            if (MazeGenerator.EastInBounds(indX + 2) && MazeGenerator.gridPath[MazeGenerator.Index(indX + 1, indZ)])
            {
                InspectSquare(indX + 2, indZ, thisTowerInfo);
            }
            if (MazeGenerator.SouthInBounds(indZ - 2) && MazeGenerator.gridPath[MazeGenerator.Index(indX, indZ - 1)])
            {
                InspectSquare(indX, indZ - 2, thisTowerInfo);
            }
            if (MazeGenerator.WestInBounds(indX - 2) && MazeGenerator.gridPath[MazeGenerator.Index(indX - 1, indZ)])
            {
                InspectSquare(indX - 2, indZ, thisTowerInfo);
            }
        }
    }
	
	public static void InspectSquare ( int indX, int indZ, towerInfo thisTowerInfo  )
	{
		int indG = MazeGenerator.Index(indX, indZ);
		if ( MazeGenerator.gridMelee[indG] )
		{
			sceneControllerScript.groundMarkHelperTransform.localPosition = MazeGenerator.LocalPositionXZ(indX, indZ);
			numGhosts++;
			ghostPositions[numGhosts] = sceneControllerScript.groundMarkHelperTransform.position;
			// The ghost at the partner cell is turned to face the selected cell.
			ghostRotations[numGhosts] = Quaternion.LookRotation(sceneControllerScript.groundMarkTransform.position - ghostPositions[numGhosts]);
			canBuild = true;

            if (sceneControllerScript.gridOccupied[indG])
			{
				int otherNum = ((towerInfo)sceneControllerScript.gridTower[indG]).attackNumber;
                // An electric neighbour gets the plain ghost colour. If it carries an
                // elecTowerScript, it is recorded and its range is shown in a colour halfway
                // between the two towers' colours.
                if (otherNum == Damage.electricA || otherNum == Damage.electricB || otherNum == Damage.electricC)
                {
					ghostColors[numGhosts] = ghostColor;
					elecTowerScript tempE = (elecTowerScript) ((towerInfo)sceneControllerScript.gridTower[indG]).GetComponent(typeof(elecTowerScript));
					if ( tempE )
					{
						NeighborhoodPartners.Add(tempE);
						rangeActive[numGhosts] = true;
						Color thisColor = sceneControllerScript.CurrentTowerColor(thisTowerInfo);
						Color otherColor = sceneControllerScript.CurrentTowerColor(sceneControllerScript.gridTower[indG]);
						rangeColors[numGhosts] = Color.Lerp(thisColor, otherColor, 0.5f);
					}
					else
					{
						rangeActive[numGhosts] = false;
					}
				}
				else
				{
					// Any other tower marks the slot with the dark red occupied colour and no
					// range.
					ghostColors[numGhosts] = occupiedColor;
					rangeActive[numGhosts] = false;
				}
			}
			else
			{
				ghostColors[numGhosts] = ghostColor;
				rangeActive[numGhosts] = false;
			}
		}
	}
	
	public virtual void PerformAction ()
	{
		sceneControllerScript.BuildTower(tower);
	}
	
	public virtual bool CanPerformAction ()
	{
		// Cached because Select uses the last result, and buttonScript polls this method every
		// frame.
		canPerformAction = ((canBuild && sceneControllerScript.credit >= Damage.towerCost[towerInformation.attackNumber]));
		return canPerformAction;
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
		// Acts only on a change of state, so repeated Select calls do not restart the show or hide
		// coroutines.
		if ( !(ghostState == state) )
		{
			ghostState = state;
			for(int i = 0; i <= numGhosts; i++)
			{
				ghostControls[i].StartCoroutine_Auto(ghostControls[i].ShowHideRoutine(state));
			}
			// The main ghost is shown only when canBuild is true, matching OnEnable, which sets it
			// up only in that case.
			if ( canBuild )
			{
				mainGhost.StartCoroutine_Auto(mainGhost.ShowHideRoutine(state));
			}
		}
	}
	
}
