using UnityEngine;
using System;

[System.Serializable]
public class MazeGenerator : MonoBehaviour {
	
	public Transform infoGraphic;
	public Transform markerTransform, pathEndTransform;
	public Transform wallUnit;
	public Transform	groundPlane;
	public Transform	buildCollider, pathCollider;
	public Color[]  mazeColors;
	
	public menuButtonScript[]  colorPathButtons, colorBuildButtons;
	public menuButtonScript    customButton;
	public Material			   customBkgMaterial;
	public float			   mazeDifficultyM = 0.42222f, mazeDifficultyN = 0.33333f;
	
	public static MazeGenerator  mg;
	
	public static int   gridSizeX = 9, gridSizeZ = 10, gridSize,
			   			gridShiftX, gridShiftZ, 
			   			pathEast = 0, pathNorth = 1, pathWest = 2, pathSouth = 3;
	
	public static float localGridSpacingX, localGridSpacingZ,     // The amount each square is shifted when the controller is shifted.
		  				inverseLocalGridSpacingX, inverseLocalGridSpacingZ;
	
	public static bool[] gridPath, gridEmpty, gridMelee;  // check if they are a path grid
	
	public static char[] pathMap;
	
	public static char  pathUnevaluated = '0',  path1Way = '1',  path2Way = '2',
						path3Way = '3',  path4Way = '4',  mazeMelee = 'b',
						pathPath = 'p',  mazeEmpty = 'n',  pathStart = 's',
						pathEnd = 'e',  path3WayL = 'l',  path3WayT= 't',
						path4WayL = 'L',  path4WayT= 'T',  path4WayX = 'X';
	
	
	public static int[] pathDirection, pathNodeOrder, pathGridOrder;
	
	public static Transform[] pathTransforms;
	
	public static int[] xSteps, zSteps;  // 4 cardinal E, N, W, S, 4 diagonals NE, NW, SW, SE.
	
	public static float wallOffset = 0.25f, oneOverThree;
	
	public static char[]	editorMazeData;

	public static string	editorMazeString,  editorMazeName, editorMazeColor;  // colored by device if mazeWasEdited, Unity.PlayerPrefs key and value pair. 
	
	public static mazeGraphicsScript   editorGraphics;
	
	public static int	numPathSquares, numEndPoints;
	
	public static int	easyMazeIndex = 0, normalMazeIndex = 1, hardMazeIndex = 2, impossibleMazeIndex = 3,
						tutorialMazeIndex = 4, userMazeIndex = 5;
	
	public static bool   mazeWasEdited;

	public static float			fieldTurnScale = 4.5f, // values below 1 result in bowtie, above 3 prolate spheroid
								mazeDiff_m = 0.6695f, mazeDiff_n = 0.262f;
	
  
	public static string	userMazeNameKey = "myMaze";


	
	// Use this for initialization
	public void  Awake() {
		
		mg = this;
		
		mazeDiff_m = mazeDifficultyM;
		mazeDiff_n = mazeDifficultyN;
	
		
	}
	
	public void  Start() {  // setup the maze colors and pass them along to the buttons.  Also mark the disabled color buttons.
		
		// colorPathButtons and colorBuildButtons must each be at least as long as mazeColors.
		for(int i = 0; i < mazeColors.Length; i++) {
			colorPathButtons[i].mainColor = mazeColors[i];
			colorBuildButtons[i].mainColor = mazeColors[i];
		}
	
		SetEditorMazeColor(editorMazeColor);
	
	}
	
	public void  DisablePathColorButton() {  // disable the current path color and build color in the maze select and editor menus.
		
		// Color codes outside a–h map to index 0 through ColorCodeCharToInt, so the first button
		// is disabled.
		int indexToDisable = ColorCodeCharToInt(editorMazeColor[0]);
		DisableButtonInList(colorPathButtons, indexToDisable);
		
	}
	
	
	public void DisableBuildColorButton() {
	
		int indexToDisable = ColorCodeCharToInt(editorMazeColor[1]);
		DisableButtonInList(colorBuildButtons, indexToDisable);
	
	}
	
	public static void DisableButtonInList(menuButtonScript[] theButtons, int indexToDisable) {
		
		int i = 0;
		
		// Re-enables every button first, so exactly one button ends up disabled, the one at
		// indexToDisable.
		for (i = 0; i < theButtons.Length; i++) {
			
			if ( !theButtons[i].buttonActive ) {
				theButtons[i].ButtonActive(true);
			}
			
		}
		
		theButtons[indexToDisable].ButtonActive(false);
		
	}
	
	public int IndexWorldPosition(Vector3 worldPos) {
		
		Vector3 localPos = groundPlane.InverseTransformPoint(worldPos);
		
		return Index(localPos);
		
	}
	
	public void UpdatePathInfo( Pathwalk pw ) {
		
		Vector3 localAxis;
		Vector3 localPos;
		Vector3 extVec;
		Vector3 newDir;
		float boundY;
		float lerpAmt;
		
		int newIndex = IndexWorldPosition(pw.thisTransform.position);
		
		if (newIndex != pw.gridIndex) {
			
			int changeX = GetX(newIndex) - GetX(pw.gridIndex);
			int changeZ = GetZ(newIndex) - GetZ(pw.gridIndex);
			
			// Converts the grid step into a direction index matching xSteps/zSteps: (1,0)→0 east,
			// (0,1)→1 north, (-1,0)→2 west, (0,-1)→3 south. The diagonal (1,1) gives 0, the same
			// as east, and C# % keeps the sign, so a step of (2,1) would give -1.
			pw.moveIndex = (1 - changeX + changeZ * (changeZ - 1)) % 4;
			
			pw.gridIndex = newIndex;
		}
		
		if (gridPath[newIndex] ) {
			
			char newMapChar = pathMap[newIndex];
			
			if (newMapChar == path1Way) {
				
				newDir = pathTransforms[newIndex].TransformDirection(Vector3.forward);
				
				
				
			}
			else if (newMapChar == path2Way) {
				
				// For a 2-way tile the flow follows the tangent of a circle around the marker's
				// pivot. The pivot is moved to a tile corner by the -0.5 Translate, so walkers
				// turn around that corner.
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				localPos.y = 0;
				localAxis = Vector3.Cross(localPos, Vector3.up);
				newDir = pathTransforms[newIndex].TransformDirection(localAxis); 
				newDir.Normalize();
				
			}
			else if (newMapChar == path3WayT) {
				
				
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				
				// Splits the T tile at its midline and mirrors the far half, so the two halves
				// bend away from each other toward the two outlets.
				if (localPos.x < 0.5f) {
					extVec = new Vector3(2 * localPos.x, 0, localPos.z);
				}
				else {
					extVec = new Vector3(2 * (1 - localPos.x), 0, -1 * localPos.z);
				}
				
				localAxis = Vector3.Cross(extVec, Vector3.up);
				// pathDirection here is the signed in/out balance left by EvaluateCompleted3Way.
				// Its sign flips the swirl direction.
				newDir = pathTransforms[newIndex].TransformDirection( pathDirection[newIndex] * localAxis );
				newDir.Normalize();
				
				
			}
			else if (newMapChar == path3WayL) {
				
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				
				// Below z = 1 the flow blends from a curve into straight forward past the boundary
				// ellipse. At or above z = 1 it is straight forward.
				if (localPos.z < 1) {
					extVec = new Vector3(fieldTurnScale * localPos.x, 0, localPos.z);
					Vector3 vec1 = Vector3.Cross(extVec, Vector3.up);
					// With scale 1/3 the boundary is at x ≈ 0.333 when z is 0 and shrinks to 0
					// when z is 1. Past it, lerpAmt goes from 0 to 1 toward the tile edge.
					boundY = BoundaryCurve(localPos.z, oneOverThree);
					if ( localPos.x > boundY) {
						lerpAmt = (localPos.x - boundY)/(1 - boundY);
						localAxis = localPos.z * lerpAmt * Vector3.forward + (1 - localPos.z) * (1 - lerpAmt) * vec1;
					}
					else {
						localAxis = vec1;
					}
				}
				else {
					localAxis = Vector3.forward;
				}
				
				newDir = pathTransforms[newIndex].TransformDirection( pathDirection[newIndex] * localAxis );
				newDir.Normalize();
				
			}
			else if (newMapChar == path4WayT) { // localPos width is measured between indecies, so it runs 0.0 to 1.0 within the local tile space.
				
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				
				// Each quadrant's vector points toward its own corner, so the cross product swirls
				// around the nearest corner.
				if (localPos.x > 0.5f) {
					if (localPos.z > 0.5f) {
						extVec = new Vector3(1 - localPos.x, 0f, 1 - localPos.z);
					}
					else { // localPos.z < 0.5f
						extVec = new Vector3(localPos.x - 1, 0f, localPos.z);
					}
				}
				else { // localPos.x < 0.5f
					if (localPos.z > 0.5f) {
						extVec = new Vector3(localPos.x, 0f, localPos.z - 1);
					}
					else { // localPos.z < 0.5f
						extVec = new Vector3(localPos.x * -1, 0f, localPos.z * -1);
					}
				}
				
				localAxis = Vector3.Cross(extVec, Vector3.up);
				newDir = pathTransforms[newIndex].TransformDirection(localAxis); 
				newDir.Normalize();
				
			}
			else if (newMapChar == path4WayL) {

				
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				
				if (localPos.z < 1) {
					
					extVec = new Vector3(fieldTurnScale * localPos.x, 0, localPos.z);
					Vector3 vec1 = Vector3.Cross(extVec, Vector3.up);

					extVec = new Vector3(fieldTurnScale * (1 - localPos.x), 0, localPos.z * -1); // NorthWard 
					Vector3 vec2 = Vector3.Cross(extVec, Vector3.up);
					
					boundY = BoundaryCurve(localPos.z, oneOverThree);
					float mirrorBoundY = 1 - boundY;
					
					// Mirrors the 3-way L field on both sides. Left of boundY it follows vec1,
					// right of 1 - boundY it follows vec2, and in between it blends both with the
					// forward direction.
					if ( localPos.x > mirrorBoundY) {
						localAxis = vec2;	
					}
					else if ( localPos.x > boundY) {
						lerpAmt = (localPos.x - boundY)/(mirrorBoundY - boundY);
						float mirrorLerpAmt = 1 - lerpAmt;
						localAxis = localPos.z * lerpAmt * mirrorLerpAmt * Vector3.forward + (1 - localPos.z) * ((1 - lerpAmt) * mirrorLerpAmt * vec1 + (1 - mirrorLerpAmt) * lerpAmt * vec2);
					}
					else {
						localAxis = vec1;
					}
				}
				else {
					localAxis = Vector3.forward;
				}
				
				newDir = pathTransforms[newIndex].TransformDirection(pathDirection[newIndex] * localAxis); 
				newDir.Normalize();
				
			}
			else if (newMapChar == path4WayX) {
				
				localPos = pathTransforms[newIndex].InverseTransformPoint(pw.thisTransform.position);
				
				// A walker entering along the stored axis or against it sees the tile rotated a
				// quarter-turn. Swapping and mirroring x and z reuses the same L-shaped field, and
				// the result is rotated back below.
				bool flipBool = ( (pw.moveIndex == pathDirection[newIndex]) || (pw.moveIndex == ReverseDirectionIndex(pathDirection[newIndex])) ); // see if the moveIndex differes from pathDir.  It just entered, so change curves accordingly.
				
				if (flipBool) {
					
					extVec = new Vector3(1 - localPos.z, 0f, 1 - localPos.x);
					localPos = extVec;
					
				}
				
				if (localPos.z < 1) {
					extVec = new Vector3(fieldTurnScale * localPos.x, 0, localPos.z);
					Vector3 vec1 = Vector3.Cross(extVec, Vector3.up);
					boundY = BoundaryCurve(localPos.z, oneOverThree);
					if ( localPos.x > boundY) {
						lerpAmt = (localPos.x - boundY)/(1 - boundY);
						localAxis = localPos.z * lerpAmt * Vector3.forward + (1 - localPos.z) * (1 - lerpAmt) * vec1;
					}
					else {
						localAxis = vec1;
					}
				}
				else {
					localAxis = Vector3.forward;
				}
				
				if (flipBool) {
					
					// Undoes the swap made by the flip above, putting the direction back in the
					// tile's frame.
					Vector3 tempV = new Vector3 ( localAxis.z * -1, 0, localAxis.x * -1);
					localAxis = tempV;
					
				}
				
				newDir = pathTransforms[newIndex].TransformDirection(localAxis); 
				newDir.Normalize();

				
			}
			else {
				newDir = pw.pathDir;
			}

		}
		else {
			newDir = pw.pathDir;
		}
		
		
		pw.pathDir = newDir;
		
	}
		
	public float  BoundaryCurve(float xPos, float scale) { // elliptical curve scaled to the periphery of the unit grid.
	
		 // Quarter ellipse: for xPos = 0.6 and scale 1/3 this gives 0.267. xPos outside -1..1
		 // gives NaN.
		 return scale * Mathf.Sqrt(1 - xPos * xPos);
	
	}
	
	public void  AddWalls (Transform mazeTransform) {
		
		int index;
		int neighborIndex;
		
		GameObject wallJunction = new GameObject("wall parent");
		Transform wallTrans = wallJunction.transform;
		wallTrans.parent = mazeTransform;
		
		// A wall is placed only once per non-path neighbour, even when several path squares touch
		// it.
		bool[] neighbors = new bool[gridSize];
		
		for (index = 0; index < gridSize; index++) {
			neighbors[index] = false;
		}
		
		
		for (index = 0; index < gridSize; index++) { // traveling around a path, look at each perpendicular path and place a wall unit facing it.
			
			if ( gridPath[index] ) {
				
				int xInd = GetX(index);
				int zInd = GetZ(index);

				if ( NorthInBounds(zInd + 1)) {
					neighborIndex = Index(xInd, zInd + 1);
					if (  !(gridPath[neighborIndex]) && !(neighbors[neighborIndex]) ) {
						neighbors[neighborIndex] = true;
						InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd, zInd + 1, Quaternion.identity); // north
					}
				}
				else {
					// Squares beyond the grid edge always get a wall. They are not tracked in
					// neighbors, so an edge can be walled more than once.
					InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd, zInd + 1, Quaternion.identity);
				}
				
				if ( EastInBounds(xInd + 1)) {
					neighborIndex = Index(xInd + 1, zInd);
					
					if ( !(gridPath[neighborIndex]) && !(neighbors[neighborIndex]) ) {
						neighbors[neighborIndex] = true;
						InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd + 1, zInd, Quaternion.identity); // east
					}
				}
				else {
					InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd + 1, zInd, Quaternion.identity);
				}
				
				if ( SouthInBounds(zInd - 1)) {
					neighborIndex = Index(xInd, zInd - 1);
					if ( !(gridPath[neighborIndex])  && !(neighbors[neighborIndex])) {
						neighbors[neighborIndex] = true;
						InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd, zInd - 1, Quaternion.identity); // south
					}
				}
				else {
					InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd, zInd - 1, Quaternion.identity);
				}
				
				if ( WestInBounds(xInd - 1)) {
					neighborIndex = Index(xInd - 1, zInd);
					if (  !(gridPath[neighborIndex])  && !(neighbors[neighborIndex])) {
						neighbors[neighborIndex] = true;
						InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd - 1, zInd, Quaternion.identity); // west
					}
				}
				else {
					InstantiateAtXZ(wallTrans, wallUnit, wallOffset, xInd - 1, zInd, Quaternion.identity);
				}
				
				
				
			}
		}
		
		
		
	}
	
	public Transform  InstantiateAtXZ(Transform mazeTrans, Transform theTrans, float offset, int index, Quaternion theRot) {
		
		return InstantiateAtXZ(mazeTrans, theTrans, offset, GetX(index), GetZ(index), theRot);
		
	}
	
	
	public Transform  InstantiateAtXZ(Transform mazeTrans, Transform theTrans, float offset, int theX, int theZ, Quaternion theRot) {
		
		Vector3 localPos;
		Vector3 groundPos;
		
		localPos = LocalPositionXZ(theX, theZ);
		
		groundPos = groundPlane.TransformPoint(localPos);
		groundPos.y = offset;
		
		
		Transform newObject;
		newObject = (Transform)Instantiate(theTrans, groundPos, theRot);
		
		newObject.parent = mazeTrans;
		
		return newObject;
		
	}
	
	
	public bool  AddPathMarkers (Transform mazeTransform, mazeInfoScript mi) { // construct the pipes and create direction markers along edge of maze path.  Extension of order construction for start markers.
		// first mark the beginning and end posts  radiating in the direction of the path
		UnityScript.Lang.Array cIndices = null;   // complete indices
		int unevaI = 0;  // number of times through while loop
		bool keepGoing = true;  //  once a complete node is found, re-evaluate the entire maze.
		
		
		// Must run first: routes traced outward from the ends fix the direction of the pipes, and
		// the junction in/out counts below depend on those directions.
		SetUpEndPoints(mazeTransform);  // place the pointy end cones in the directions from end markers.  This is done first so the path junctions known to have one input and two output are known.
		
		while (keepGoing) { // keeping going until all of the pipes are evaluated, breaks pipes to evaluate them in order of desired difficulty.
			keepGoing = false;
			
			
			unevaI++;
			// The cap stops the loop spinning when some junction never reaches a counted in/out
			// pattern. A return of true tells the caller the maze failed.
			if (unevaI > 1000) {  // if the while loop goes more than 1000 times, there are something like isolated islands off of the main path, report an error and restart the maze.
				
				return( true );
				
			}
			
			cIndices = new UnityScript.Lang.Array();
			// Junctions that already have all their ins and outs known are resolved first. The
			// partial patterns after them fix the order in which the rest are resolved, and with
			// it how the routes are numbered.
			cIndices = cIndices.Concat(GetCompletedIndices(path3Way, 2, 1));
			cIndices = cIndices.Concat(GetCompletedIndices(path3Way, 1, 2));
			cIndices = cIndices.Concat(GetCompletedIndices(path4Way, 3, 1));
			cIndices = cIndices.Concat(GetCompletedIndices(path4Way, 1, 3));
			cIndices = cIndices.Concat(GetCompletedIndices(path4Way, 2, 2));
			
			if (cIndices.length > 0) {
				
				EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
				keepGoing = true;
				continue;
			}
			else {
				cIndices = GetCompletedIndices(path3Way, 2, 0);
				if (cIndices.length > 0) {
					EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
					keepGoing = true;
					continue;
				}
				else {
					cIndices = GetCompletedIndices(path4Way, 3, 0); 		// two way now has speedier ability.
					if (cIndices.length > 0) {
						EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
						keepGoing = true;
						continue;
					}
					else {
						cIndices = GetCompletedIndices(path3Way, 1, 0); 		// two way now has speedier ability.
						if (cIndices.length > 0) {
							EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
							keepGoing = true;
							continue;
						}
						else {
							cIndices = GetCompletedIndices(path4Way, 2, 0); 		// two way now has speedier ability.
							if (cIndices.length > 0) {
								EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
								keepGoing = true;
								continue;
							}
							else {
								cIndices = GetCompletedIndices(path3Way, 1, 1); 		// two way now has speedier ability.
								if (cIndices.length > 0) {
									EvaluateCompletedNode(cIndices, unevaI, mazeTransform);
									keepGoing = true;
									continue;
								}
							}
						}
					}
				}
			}
			
		}
		
		
		// The start is marked with the final pass count, so it always has the highest node order.
		SetUpStartPoint(mi, unevaI, mazeTransform);  // place the bubble in the direction from start point.
		
		cIndices.Clear(); // just a sanity check, there should not be any remaining ways
		// A true result means a 3- or 4-way junction is still unevaluated, with all of its
		// branches counted one way.
		cIndices = cIndices.Concat(GetCompletedIndices(path3Way, 3, 0));
		cIndices = cIndices.Concat(GetCompletedIndices(path3Way, 0, 3));
		cIndices = cIndices.Concat(GetCompletedIndices(path4Way, 4, 0));
		cIndices = cIndices.Concat(GetCompletedIndices(path4Way, 0, 4));
		
		return(cIndices.length > 0);
		
	}


	

	public void  SetUpStartPoint(mazeInfoScript mi, int nOrder, Transform mazeTrans) {
		
		int indexCounter;
		int xInd, zInd;
		UnityScript.Lang.Array startDirArray;
		
		for (indexCounter = 0; indexCounter < gridSize; indexCounter++) {
			if (pathMap[indexCounter] == pathStart) {
				
				pathNodeOrder[indexCounter] = nOrder;
				pathGridOrder[indexCounter] = 0;
				
				mi.startIndex = indexCounter;
				mi.startMarkerTransform = InstantiateAtXZ(mazeTrans, markerTransform, 0, indexCounter, Quaternion.identity);
				
				xInd = GetX(indexCounter);
				zInd = GetZ(indexCounter);
				
				startDirArray = new UnityScript.Lang.Array();
				
				for(int dirIndex = 0; dirIndex < 4; dirIndex ++ ) {
					// Only resolved neighbours become selectable start directions.
					if ( OnPath(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex]) && (pathMap[Index(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex])] != pathUnevaluated) ) {
						startDirArray.Add(dirIndex);
					}
				}

				mi.Initialize((int[])startDirArray.ToBuiltin(typeof(int)), numEndPoints); // send this information to the doorway to allow for key press selection
				
				break;
			}
		}
	}

	
	public void  SetUpEndPoints(Transform mazeTrans) {
		
		int indexCounter;
		int xInd, zInd;
		
		GameObject endJunction = new GameObject("end parent");
		Transform endTrans = endJunction.transform;
		endTrans.parent = mazeTrans;
		
		
		for (indexCounter = 0; indexCounter < gridSize; indexCounter++) { // go through each grid item, and if it is an end, put the cone marker on it and send paths radiating from it for each open pipe.
			if (pathMap[indexCounter] == pathEnd) {
				
				numEndPoints +=1;
				
				pathNodeOrder[indexCounter] = 0;
				pathGridOrder[indexCounter] = 0;
				
				xInd = GetX(indexCounter);
				zInd = GetZ(indexCounter);
				
				InstantiateAtXZ(endTrans, pathEndTransform, wallOffset, indexCounter, Quaternion.identity);

				int directionIndex;
				
				for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid.
					if ( OnPath(xInd + xSteps[directionIndex], zInd + zSteps[directionIndex]) ) {
						SetupRoute(endTrans, xInd, zInd, directionIndex, 0);
					}
				}
				
			}
			
		}
		
		
		
	}
	
	
	/// <summary>
	/// Counts ins and outs among a junction's neighbours. A start counts as an in, while ends and
	/// already-resolved 3-way junctions count as outs. 1-way and 2-way pipes count by whether their
	/// stored direction points back at the junction. Unevaluated and 4-way neighbours are not
	/// counted.
	/// </summary>
	public UnityScript.Lang.Array GetCompletedIndices(char junctionType, int numOuts, int numIns) {
		
		UnityScript.Lang.Array completedList = new UnityScript.Lang.Array();
		
		int index, junX, junZ, neighborIndex;
		int numOutCount, numInCount;
		
		for (index = 0; index < gridSize; index++) {  // go through each grid item, and if it is a junction of the given type, count its ins and outs.
			if (pathMap[index] == junctionType) {
				
				junX = GetX(index);
				junZ = GetZ(index);
				numOutCount = 0;
				numInCount = 0;
				
				for(int directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid
					if ( OnPath(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]) ) {
						
						neighborIndex = Index(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]);
						
						if (pathMap[neighborIndex] == pathStart) {
							numInCount += 1;
						}
						else if ((pathMap[neighborIndex] == pathEnd) || (pathMap[neighborIndex] == path3WayL) || (pathMap[neighborIndex] == path3WayT)) {
							numOutCount += 1;
						}
						else if ((pathMap[Index(junX + xSteps[directionIndex], junZ + zSteps[directionIndex])] == path1Way) || (pathMap[Index(junX + xSteps[directionIndex], junZ + zSteps[directionIndex])] == path2Way)) {
							if ( pathDirection[neighborIndex] == ReverseDirectionIndex(directionIndex) ) {
								numInCount += 1;
							}
							else {
								numOutCount += 1;
							}
						}
						
					}
				}
								
				
				if ( (numOutCount == numOuts) && (numInCount == numIns) ) {
					
					completedList.Add(index);
					
				}
				
			}
			
		}
		

		// A Fisher–Yates shuffle, so that when several junctions qualify together the one resolved
		// first is chosen at random.
		int j = completedList.length;
		while (j > 1) {
            int k = UnityEngine.Random.Range(0, j);
            j--;
            int temp = (int)completedList[j];
            completedList[j] = completedList[k];
            completedList[k] = temp;
        }
		
		return(completedList);
		
	}
	
	
	public void EvaluateCompletedNode(UnityScript.Lang.Array indices, int nOrder, Transform parentTrans) {
		
		// Only the first shuffled index is resolved on each pass. The rest are found again on the
		// next pass.
		int junIndex = (int)indices[0];
		
		GameObject junctionJunction = new GameObject("junction 3 parent" + nOrder);
		Transform junctionTrans = junctionJunction.transform;
		junctionTrans.parent = parentTrans;
		
		if (pathMap[junIndex] == path3Way) {
			EvaluateCompleted3Way(junIndex, nOrder, junctionTrans);
		}
		else if (pathMap[junIndex] == path4Way) {
			EvaluateCompleted4Way(junIndex, nOrder, junctionTrans);
		}
	}
	
	public void  EvaluateCompleted3Way(int junIndex, int nOrder, Transform mazeTrans) {
		
		Vector3 junctionDirVec = Vector3.zero;
		Quaternion inQuat = new Quaternion();
		bool[] isOutFlags = new bool[4];
		int junX, junZ, directionIndex, neighborIndex, outPathIndex;
		
		pathNodeOrder[junIndex] = nOrder;
		pathGridOrder[junIndex] = 0;
				
		
		junX = GetX(junIndex);
		junZ = GetZ(junIndex);
		
		for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid.
			
			
			if ( OnPath(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]) ) { // create the pipe guide for each path within the grid.
				
				SetupRoute(mazeTrans, junX, junZ, directionIndex, nOrder);
				
				neighborIndex = Index(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]);
				
				if ((pathMap[neighborIndex] == pathStart) || (pathMap[neighborIndex] == path3Way)) {
					isOutFlags[directionIndex] = false;
				}
				else if ((pathMap[neighborIndex] == pathEnd) || (pathMap[neighborIndex] == path3WayL) || (pathMap[neighborIndex] == path3WayT)) {
					isOutFlags[directionIndex] = true;
				}
				else if ((pathMap[neighborIndex] == path1Way) || (pathMap[neighborIndex] == path2Way)) {
					isOutFlags[directionIndex] = ( pathDirection[neighborIndex] != ReverseDirectionIndex(directionIndex) );
				}
				
				
			}
			
		}
		
		
		for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid.
			if ( OnPath(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]) ) { // create the pipe guide for each path within the grid.
				
				if (isOutFlags[directionIndex]) {
					// Each out adds one and each in subtracts one, so the sign tells whether this
					// junction splits flow or merges it.
					pathDirection[junIndex] = pathDirection[junIndex] + 1;
				}
				else {
					pathDirection[junIndex] = pathDirection[junIndex] - 1;
				}
			}
		}
		
		
		

		// The branch in the minority group, an in when the outs lead or an out when the ins lead,
		// is the one the marker is oriented around.
		bool isOutFlag = (pathDirection[junIndex] < 0);
		
		for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) {
			 if ( OnPath(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]) &&   isOutFlags[directionIndex] == isOutFlag) { // create the pipe guide for each path within the grid.
				
				inQuat = Quaternion.LookRotation(new Vector3(xSteps[directionIndex], 0,  zSteps[directionIndex]));
				
				if ( OnPath(junX + xSteps[ReverseDirectionIndex(directionIndex)], junZ + zSteps[ReverseDirectionIndex(directionIndex)])) { // if there is an in on the opposite width, it is the longer pipe (3way L), else it has to be (3way T)
					
					// If the opposite side is path, the minority branch lies on the straight run,
					// which makes the junction an L. The outlet is the side branch that is there.
					outPathIndex = (directionIndex + 1) % 4;
					if ( !OnPath(junX + xSteps[outPathIndex], junZ + zSteps[outPathIndex]) ) outPathIndex = (directionIndex + 3) % 4;

					pathMap[junIndex] = path3WayL;

				}
				else { // the other way nothing ther is 0 { or 2.  Go right with 1, left with 3.
					outPathIndex = ReverseDirectionIndex( (ReverseDirectionIndex(directionIndex) + 4 - 1) % 4);
					pathMap[junIndex] = path3WayT;
				}
				
				// Gives ±up depending on the turn between the two branches. This sets the marker's
				// handedness through the LookRotation up vector.
				junctionDirVec = ((ReverseDirectionIndex(directionIndex) - outPathIndex + 4) % 4 - 2) * Vector3.up;
				
				break;
				
			}
		}
		
		Quaternion rot = Quaternion.LookRotation(inQuat * Vector3.forward, junctionDirVec); // have to account for the fact that the points toward (0, 0), it has to line up with vector3.forward.
		
		pathTransforms[junIndex] = InstantiateAtXZ(mazeTrans, markerTransform, 0, junIndex, rot);
		// The marker's pivot is at a tile corner, so the local 0..1 coordinates used by
		// UpdatePathInfo span the tile.
		pathTransforms[junIndex].Translate(0.5f * -1, 0, 0.5f * -1); // translate it back half a unit, so that it is centered.
		

	}
		
 
	public void  EvaluateCompleted4Way(int junIndex, int nOrder, Transform mazeTrans) {
		
		Quaternion inQuat = new Quaternion();
		bool[] isInFlag = new bool[4];
		int junX, junZ, directionIndex, neighborIndex;
		
		
		pathNodeOrder[junIndex] = nOrder;
		pathGridOrder[junIndex] = 0;
				
		junX = GetX(junIndex);
		junZ = GetZ(junIndex);
		
		for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid.
			
			// Routes are traced from every side before the neighbours are classified, so each
			// neighbour already holds its direction when it is read.
			SetupRoute(mazeTrans, junX, junZ, directionIndex, nOrder);  // have to do this first, in case there is a three way on an end path, and THEN a four way, to ensure it evaluates first.
			
			// A 4-way junction has path on all four sides, so this index stays in bounds.
			neighborIndex = Index(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]);
			
			if (pathMap[neighborIndex] == pathStart) {
				isInFlag[directionIndex] = false;
			}
			else if (pathMap[neighborIndex] == pathEnd) {
				isInFlag[directionIndex] = true;
			}
			else {
				isInFlag[directionIndex] = (directionIndex == pathDirection[neighborIndex]);
			}
			
		}
		
		
		for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { 
			 if ( isInFlag[directionIndex] ) {
				pathDirection[junIndex] = pathDirection[junIndex] + 1;
			} else {
				pathDirection[junIndex] = pathDirection[junIndex] - 1;
			 }
		}
		
		
		// A zero balance means two ins and two outs. The junction is a T when opposite sides match
		// and an X when they alternate.
		if (pathDirection[junIndex] == 0) {
			
			if ( (isInFlag[0] && isInFlag[2]) || (!isInFlag[0] && !isInFlag[2]) ) {
				
				pathMap[junIndex] = path4WayT;
				
				for(directionIndex = 0; directionIndex < 2; directionIndex ++ ) {
					if ( isInFlag[directionIndex] ) {
						
						inQuat = Quaternion.LookRotation(new Vector3(xSteps[directionIndex], 0,  zSteps[directionIndex]));
						
						break;
						
					}
				}
				
			} else {
				
				pathMap[junIndex] = path4WayX;
				
				if (isInFlag[0]) {
					
					if (isInFlag[1]) { // isIn[0] && isIn[1]
						pathDirection[junIndex] = 0;
					} else { // isIn[0] && !isIn[1]
						pathDirection[junIndex] = 3;
					}
				} else  {
					
					if (isInFlag[1]) { // !isIn[0] && isIn[1]
						pathDirection[junIndex] = 1;
					} else { // !isIn[0] && !isIn[1]
						pathDirection[junIndex] = 2;
					}
				
				}
				
				inQuat = Quaternion.LookRotation(new Vector3(xSteps[pathDirection[junIndex]] * -1, 0,  zSteps[pathDirection[junIndex]] * -1));
				
			}
			
		}
		else { 
			
			pathMap[junIndex] = path4WayL;
			
			bool inFlag;
			
			// After this the L only keeps the sign of the balance, which UpdatePathInfo uses to
			// mirror the flow.
			if (pathDirection[junIndex] > 0) {
				pathDirection[junIndex] = 1;
				inFlag = false;
			}
			else { // (pathDirection[junIndex] < 0)
				pathDirection[junIndex] = -1;
				inFlag = true;
			}
			
			for(directionIndex = 0; directionIndex < 4; directionIndex ++ ) { 
				if ( isInFlag[directionIndex] == inFlag ) {
					
					inQuat = Quaternion.LookRotation(new Vector3(xSteps[directionIndex], 0,  zSteps[directionIndex] ));
					
					break;
						
				}
			}
			

			
		}
		
		pathTransforms[junIndex] = InstantiateAtXZ(mazeTrans, markerTransform, 0, junIndex, inQuat);
		pathTransforms[junIndex].Translate(0.5f * -1, 0, 0.5f * -1); // translate it back half a unit, so that it is centered.
		

	}
	
	
	public void  AddMazeColliders (Transform mazeTransform) {
		
		int indexCounter;

		GameObject colliderJunction = new GameObject("collider parent");
		Transform colliderTrans = colliderJunction.transform;
		colliderTrans.parent = mazeTransform;
		
	
		for (indexCounter = 0; indexCounter < gridSize; indexCounter++) { // place a path collider on each path square and a build collider on each buildable square.
			
			if ( gridPath[indexCounter] ) {
				
				InstantiateAtXZ(colliderTrans, pathCollider, 0, indexCounter, Quaternion.identity);

			}
			else if ( !(gridEmpty[indexCounter]) ) {

				InstantiateAtXZ(colliderTrans, buildCollider, 0, indexCounter, Quaternion.identity);
				
			}
		}
		
		
		
	}
	
	public void DisplayInfo (Transform mazeTransform) {
		
		int indexCounter;
		
		GameObject infoJunction = new GameObject("info holder");
		Transform infoTrans = infoJunction.transform;
		infoTrans.parent = mazeTransform;
		
	
		for (indexCounter = 0; indexCounter < gridSize; indexCounter++) { // place an info label on each path square.
			
			if ( gridPath[indexCounter] ) {
				
				Transform newInfo = InstantiateAtXZ(infoTrans, infoGraphic, 0, indexCounter, Quaternion.identity);
				
				TextMesh infoMesh = newInfo.GetComponentInChildren(typeof(TextMesh)) as TextMesh;
				// Debug label showing node order, step order, map character and direction for each
				// path square.
				infoMesh.text = pathNodeOrder[indexCounter] + "," + pathGridOrder[indexCounter] + "\n" + pathMap[indexCounter] + "," + pathDirection[indexCounter];

			}
		}
		
		
		
	}
	
	

	
	public static int  ReverseDirectionIndex(int n) {

		return (n + 2) % 4;
	
	}
	
	public void  SetupRoute(Transform mazeTrans, int theX, int theZ, int dirIndex, int node) {
		
		
		Vector3 dirVec;
		Quaternion rot;
		char newPathChar;
		int newPathDir;
		int index = 0;
		
		bool keepGoing = true;
		
		while (keepGoing) {
			
			keepGoing = false;
			
			index+= 1;
			
			theX += xSteps[dirIndex];
			theZ += zSteps[dirIndex];
			
			
			int currentGridIndex = Index(theX, theZ);
			
			
			// Squares already evaluated end the trace, so the routes from different junctions
			// never overwrite each other.
			if ( pathMap[currentGridIndex] == pathUnevaluated) { //  if this grid item hasn't been visited yet, give it the proper mark and rotate it properly
				
				numPathSquares +=1;  // count up the number of pathSquares for a measure of difficulty.
				
				int pathDirCount = 0; // count how many outward paths there are.  Notice, not all known paths leading out are counted, because some of them will not have been initialized due to teh recursive nature of the pipe construction.
				int theOnlyDir = 0;
				
				for (int directionIndex = 0; directionIndex < 4; directionIndex ++ ) { // find all paths within the grid.
					
					// The square just came from is left out, so the count covers forward branches
					// only: 1 continues the pipe, 2 or 3 make it a junction where the trace stops.
					if ( directionIndex != ReverseDirectionIndex(dirIndex) ) { // once a pipe is built, it has to consider count the pipe coming in, but not that pipe leaving as a path, so it doesn't loop back in on itself.
						if ( OnPath(theX + xSteps[directionIndex], theZ + zSteps[directionIndex]) ) { 
							pathDirCount +=1;
							theOnlyDir = directionIndex;
						}
					}
				}
				
				switch(pathDirCount) {

					case 1: // jump out of switch to program a 1 way path.
						// A straight run carries on in the same direction. Otherwise the pipe is a
						// bend and the walk turns toward the single exit.
						if ( dirIndex == theOnlyDir) {
							newPathChar = path1Way;
							// The stored direction points back toward where the trace came from,
							// which is the rule GetCompletedIndices uses to count an in.
							newPathDir= ReverseDirectionIndex(dirIndex);
							
							dirVec = new Vector3(xSteps[dirIndex], 0,  zSteps[dirIndex]);
							rot = Quaternion.LookRotation(dirVec);
							
						}
						else  {
							newPathChar = path2Way;
							newPathDir = ReverseDirectionIndex(dirIndex);
							
							dirVec = new Vector3(xSteps[theOnlyDir], 0 , zSteps[theOnlyDir]);
							// With exit 1 (north) entered heading 0 (east) this gives (1 - 0 + 4)
							// % 4 - 2 = -1, so up is -Y. Heading 3 (south) gives 0, so up is +Y.
							// The sign sets which way the bend marker curves.
							Vector3 dirVec2 = ((theOnlyDir - dirIndex + 4) % 4 - 2) * Vector3.up; // find the normal direction by subtracting then mod-4ing the two directions, then subtract two to get the circular vector.
							rot = Quaternion.LookRotation(dirVec, dirVec2);
							dirIndex = theOnlyDir;
							
						}
						
						pathTransforms[Index(theX, theZ)] = InstantiateAtXZ(mazeTrans, markerTransform, 0, theX, theZ, rot);
						pathTransforms[Index(theX, theZ)].Translate(0.5f * -1, 0, 0.5f * -1); // translate it back half a unit, so that it is centered.
						keepGoing = true;
						
						break;
					 case 2: // jump out of switch to program a 3 way path.
						newPathChar = path3Way;
						newPathDir = pathDirection[currentGridIndex];
						
						break;
					 case 3: // jump out of switch to program a 4 way path.
						newPathChar = path4Way;
						newPathDir = pathDirection[currentGridIndex];
						
						break;
					// No forward branch means a dead end, so the square keeps its state and the
					// trace stops.
					default:
						newPathChar = pathMap[currentGridIndex];
						newPathDir = pathDirection[currentGridIndex];
						break;
				}
				
				pathMap[currentGridIndex] = newPathChar;
				pathDirection[currentGridIndex] = newPathDir;
				pathNodeOrder[currentGridIndex] = node;
				// index counts steps from the node the trace started at, so it records the order
				// of squares along each route.
				pathGridOrder[currentGridIndex] = index;
				
			}
		}
		
	}
	
	
	public static void  Initialize (Vector3 pos) {
		
		
		oneOverThree = 1/3.0f;
		
		gridSize = gridSizeX * gridSizeZ;
		// X is floored and Z is rounded, so a 9x10 grid gives shifts of 4 and 5. That makes x run
		// -4..4 and z run -5..4, which is what the In-Bounds checks assume.
		gridShiftX = Mathf.FloorToInt(0.5f * gridSizeX);
		gridShiftZ = Mathf.RoundToInt(0.5f * gridSizeZ);
		
		// Spacing spreads the grid across twice pos; gridSizeX of 1 would divide by zero here and
		// again in the inverse below.
		localGridSpacingX = 2 * pos.x / (gridSizeX - 1.0f);
		localGridSpacingZ = 2 * pos.z / (gridSizeZ - 1.0f);
		
		inverseLocalGridSpacingX = 1 / localGridSpacingX;
		inverseLocalGridSpacingZ = 1 / localGridSpacingZ;
		
		gridPath = new bool[gridSize];
		gridEmpty = new bool[gridSize];
		pathMap = new char[gridSize];
		pathDirection = new int[gridSize];
		pathNodeOrder = new int[gridSize];
		pathGridOrder = new int[gridSize];
		pathTransforms = new Transform[gridSize];
		editorMazeData = new char[gridSize];
		
		// Saved maps are used as gridSize characters in row order. A stored string of any other
		// length will overrun or underfill the grid arrays in CreateMaze.
		editorMazeString = PlayerPrefs.GetString(userMazeNameKey, "bbbbbbbbbbbbbbbbebbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbsbbbbbbbbbbbbbbbb"); // default map is the "trivial" empty map, as described in the GDD
		editorMazeName = PlayerPrefs.GetString(userMazeNameKey + "Name", "unnamed maze");
		// The colour code has two letters. The first is the path colour and the second the build
		// colour, as read by DisablePathColorButton and DisableBuildColorButton.
		SetEditorMazeColor(PlayerPrefs.GetString(userMazeNameKey + "Color", "aa"));
		
		
		// The first four entries must stay in E, N, W, S order. ReverseDirectionIndex's +2 and the
		// moveIndex formula both rely on that order.
		xSteps = new int[8];
		zSteps = new int[8];
		
		xSteps[0] = 1; zSteps[0] =  0;
		xSteps[1] = 0; zSteps[1] =  1;
		xSteps[2] =-1; zSteps[2] =  0;
		xSteps[3] = 0; zSteps[3] = -1;
		
		xSteps[4] =  1; zSteps[4] = 1;
		xSteps[5] = -1; zSteps[5] = 1;
		xSteps[6] = -1; zSteps[6] = -1;
		xSteps[7] = 1;  zSteps[7] = -1;

		
	}
	
	public static void  CreateMaze(int n) {
		
		CreateMaze(GetMazeData(n));
		
	}	
	
	public static void  CreateMaze(char[] mazeData) {
		
		int index = 0;
		
		// Starts at 1 so that the start square counts toward path length; SetupRoute adds one for
		// each square it marks.
		numPathSquares = 1;
		numEndPoints = 0;
		
		for (index = 0; index < gridSize; index++) {
			
			// Start and end squares count as path for walking and for walls. Only they keep their
			// character in pathMap; everything else begins unevaluated for SetupRoute.
			gridPath[index] = ( (mazeData[index] == pathPath) || (mazeData[index] == pathStart) || (mazeData[index] == pathEnd) );
			gridEmpty[index] = ( mazeData[index] == mazeEmpty );
			
			pathDirection[index] = 0;
			if ((mazeData[index] == pathStart)  || (mazeData[index] == pathEnd)) {
				pathMap[index] = mazeData[index];
			}
			else {
				pathMap[index] = pathUnevaluated;
			}
		}
		
		// Melee squares are buildable squares touching a path in any of the 8 directions,
		// diagonals included.
		gridMelee = new bool[gridSize];
		
		for (index = 0; index < gridSize; index++) {
			
			if ( !(gridPath[index]) && !(gridEmpty[index]) ) {
				
				int junX = GetX(index);
				int junZ = GetZ(index);
				
				for (int directionIndex = 0; directionIndex < 8; directionIndex ++ ) { 
					if ( OnPath(junX + xSteps[directionIndex], junZ + zSteps[directionIndex]) ) {
						gridMelee[index] = true;
						break;
					}
				}
				
			}
			else {
				
				gridMelee[index] = false;	
			}
			
		}

		
	}
	
	public static bool  CanBuildPath(int l) {
		
		bool[] canBuild = new bool[8]; 
		
		int x = GetX(l);
		int z = GetZ(l);
		
		
		for(int i = 0; i < 8; i++ ) { // check grid spaces were you can begin the path around.
			
			canBuild[i] = InBounds(x + xSteps[i], z + zSteps[i]);
			
			if ( canBuild[i] ) {
				
				canBuild[i] = ( (editorMazeData[Index(x + xSteps[i], z + zSteps[i])] == pathPath) || (editorMazeData[Index(x + xSteps[i], z + zSteps[i])] == pathStart) || (editorMazeData[Index(x + xSteps[i], z + zSteps[i])] == pathEnd) );
	
			}
			
		}
		
		// Refuses a path square that would close a 2x2 block of path with any orthogonal neighbour
		// pair and the diagonal between them. Such a block would break the one-square-wide
		// corridors that the flow rules assume.
		return !(  ( canBuild[0] && canBuild[4] && canBuild[1] ) || 
				 ( canBuild[1] && canBuild[5] && canBuild[2] ) || 
				 ( canBuild[2] && canBuild[6] && canBuild[3] ) || 
				 ( canBuild[3] && canBuild[7] && canBuild[0] ) );
		
		
	}

	public static bool  AdjacentPath(int l) {
		
		int x = GetX(l);
		int z = GetZ(l);

		int dirIndex;
		
		for (dirIndex = 0; dirIndex < 4; dirIndex++ ) {
			
			if ( InBounds( (x + xSteps[dirIndex]),(z + zSteps[dirIndex]) ) ) {
				if (( editorMazeData[Index((x + xSteps[dirIndex]),(z + zSteps[dirIndex]))] == pathPath) || (editorMazeData[Index((x + xSteps[dirIndex]),(z + zSteps[dirIndex]))] == pathStart) || (editorMazeData[Index((x + xSteps[dirIndex]),(z + zSteps[dirIndex]))] == pathEnd) ) {
					return true;
				}
			}
			
		}
		
		return false;		
	}
	
	public static void  EditorApplyChange(int l, char gridType) {
		
		// Any older start is turned into plain path before the new one is written, so at most one
		// start remains.
		if (gridType == pathStart) { // ensures there is only one start
			for (int i = 0; i < gridSize; i++) {
				if (editorMazeData[i] == pathStart) {
					editorMazeData[i] = pathPath; 
					editorGraphics.ChangeAtIndex(i, pathPath);
				}
			}
		}
		
		if (!mazeWasEdited) {
			
			// Once true, this stays true until the flag is reset elsewhere. An edit that writes
			// the same type never sets it.
			mazeWasEdited = !(editorMazeData[l] == gridType); // if the grid didn't change, do not count this as an edited map.
			
		}
		
		editorMazeData[l] = gridType;
		editorGraphics.ChangeAtIndex(l, gridType);
		
	}
	
	public static void  EditorResetMaze(char gridType) {
		
		for (int l = 0; l < gridSize; l++) {
			// Start squares are left untouched, so a reset keeps the maze's entry point.
			if (!(editorMazeData[l] == pathStart) && !(editorMazeData[l] == gridType)) {
				EditorApplyChange(l, gridType);
			}
		}
	}
	
	
	public static void LoadMazeInfo(string newMap, string newName, string newColor) {
		
		// Loads the currently saved user maze into the editor, so the loop below only repaints the
		// squares that differ from the map being loaded.
		editorMazeData = GetMazeData(userMazeIndex);  // start out by saving the current maze as the "user maze" map.
		SaveLoadedMaze(newMap, newName, newColor);   // save maze info states everything.
		

		char[] mazeToLoad = GetMazeData(userMazeIndex);  // load from the newly saved maze data.
		
		for (int i = 0; i < gridSize; i++) {  // apply the custom grid
			
			char newGridType = mazeToLoad[i];
			
			if (editorMazeData[i] != newGridType) {
				EditorApplyChange(i, newGridType);
			}
		}
		
		EditorApplyColor(newColor);
		
        
	}

	public static void EditorApplyColor(string colorCode) {
		
		SetEditorMazeColor(colorCode);
		editorGraphics.SetMaterialColors(colorCode);
		
	}

	public static int  GetX(Vector3 pos) {
		
		int returnVal;
		
		returnVal = Mathf.RoundToInt(pos.x * inverseLocalGridSpacingX);
		
		// Clamping means any point off the ground plane still maps to an edge cell, so
		// IndexWorldPosition never returns an out-of-range index.
		returnVal = Mathf.Clamp(returnVal, (gridShiftX * -1), gridSizeX - gridShiftX - 1);

		return returnVal;
		
	}
	
	public static int  GetZ(Vector3 pos) {
		
		int returnVal;
		
		// Z is floored while X in GetX is rounded. This matches LocalPositionXZ placing row
		// centres at (z + 0.5) spacing, so a position anywhere inside a row maps to that row.
		returnVal = Mathf.FloorToInt(pos.z * inverseLocalGridSpacingZ); //  remember the local transform is dependent on a starting index of (0,0). remember, maze positions are moving down toward negative z. 	z = 0 + gridShiftZ * -.5f ... 0 + (gridShiftZ - .5f) *  -.5f
		
		returnVal = Mathf.Clamp(returnVal, (gridShiftZ * -1), gridSizeZ - gridShiftZ - 1);

		return returnVal;
		
	}
	
	public static int  GetX(int index) {
		int returnVal;

		// With gridSizeX 9 and gridShiftX 4, index 47 gives column 2 and x -2. Grid x therefore
		// runs from -4 to 4.
		returnVal = (index % gridSizeX) - gridShiftX;
		
		return returnVal;
		
	}
	
	public static int  GetZ(int index) {
		int returnVal;

		// index/gridSizeX is already integer division, so FloorToInt only converts it. With
		// gridSizeX 9 and gridShiftZ 5, index 47 gives row 5 and z 0.
		returnVal = Mathf.FloorToInt(index/gridSizeX) - gridShiftZ;
		
		return returnVal;
		
	}
	
	public static Vector3  LocalPositionXZ(int indX, int indZ) {

		Vector4 fourVector = new Vector4();
		Vector3 returnVal;
		
		fourVector.x = indX * localGridSpacingX;
		// The half-row offset puts the position at the centre of the row that GetZ floors into.
		fourVector.y = (indZ + 0.5f) * localGridSpacingZ;
		
		returnVal = new Vector3(fourVector.x, 0, fourVector.y);
		return returnVal;
		
	}
	
	public static Vector3  LocalPositionXZ(int index) {

		
		int indX = GetX(index);
		int indZ = GetZ(index);
		
		return LocalPositionXZ(indX, indZ);
		
	}
	
	
	public static int  Index(int indX, int indZ) {
		
		
		// Inverse of GetX/GetZ for in-bounds cells only. Out-of-range x wraps into the
		// neighbouring row rather than failing, so callers check InBounds first.
		return ((indX + gridShiftX) + gridSizeX * (indZ + gridShiftZ));
		
	}
	
	public static int  Index(Vector3 pos) {

		
		int indX = GetX(pos);
		int indZ = GetZ(pos);

		return Index(indX, indZ);
		
	}
	
	public static Quaternion StartRotations(int dirIndex) {
		
		Quaternion newQuat;
		
		if (dirIndex == pathEast) {
			newQuat = Quaternion.LookRotation(-Vector3.right);
		}
		else if (dirIndex == pathNorth) {
			newQuat = Quaternion.LookRotation(-Vector3.forward);
		}
		else if (dirIndex == pathWest) {
			newQuat = Quaternion.LookRotation(Vector3.right);
		}
		else if (dirIndex == pathSouth) {
			newQuat = Quaternion.LookRotation(Vector3.forward);
		}
		else {
		    newQuat = Quaternion.LookRotation(-Vector3.right);
		}
		
		return newQuat;
		
	}
	
	public static bool  OnPath(int xIndex, int zIndex) {
		
		bool retVal = InBounds(xIndex, zIndex);
		
		if (retVal) {
			retVal = gridPath[Index(xIndex, zIndex)];
		}
		
		return retVal;
		
	}

	public static bool  InBounds(int xIndex, int zIndex) {
		
		bool retVal = EastInBounds(xIndex);
		if (retVal) {
			retVal = WestInBounds(xIndex);
		}
		if (retVal) {
			retVal = NorthInBounds(zIndex);
		}
		if (retVal) {
			retVal = SouthInBounds(zIndex);
		}
		
		return retVal;
		
	}
	
	public static bool  NorthInBounds(int n) {
		return ( n < (gridSizeZ - gridShiftZ) );
	}
	
	public static bool  EastInBounds(int n) {
		return ( n < (gridSizeX - gridShiftX) );
	}
	
	public static bool  SouthInBounds(int n) {
		return ( n >= (gridShiftZ * -1) );
	}
	
	public static bool  WestInBounds(int n) {
		return ( n >= (gridShiftX * -1) );
	}
	
	public static char[]  GetMazeData(int n) {
	
		return ConvertStringToMaze(GetMazeString(n));
	
	}
	
	public static string GetMazeString(int n) {
		
		string retVal;
		
		if (n == easyMazeIndex) {
			retVal = "bbbbbbbbbbpppbpppbbpbpbpbpbbpbpbpbpbbebpppbpbbbbbbbbpbbsbpppbpbbpbpbpbpbbpppbpppbbbbbbbbbb";
		}
		else if (n == normalMazeIndex) {
			retVal = "bbbbbbbbbbpppbbbebbpbpbbbpbbpbpbpppbbpbpbpbbbbpbpbpppbbpbpbbbpbbpbpbbbpbbsbpppppbbbbbbbbbb";
		}
		else if (n == hardMazeIndex) {
		 	retVal = "bbbbbbbbbbbppppebbbbpbbbbbbbbpbpppbbbbpbpbpbbbbpbpbpbbbbpppbpbbbbbbbbpbbbbsppppbbbbbbbbbbb";
		}
		else if (n == impossibleMazeIndex) {
			retVal = "nnnbbbbbbnnnbpppebnnnbpbbbbnnnbpbnnnnbnbpbnnnnnnbpbnbnnnnbpbnnnbbbbpbnnnbspppbnnnbbbbbbnnn";
		}
		else if (n == tutorialMazeIndex) {
			retVal = "bbbbbbbbbbpppbpppbbpbpbpbpbbpbpbpbpbbebpppbpbbbbbbbbpbbsbpppbpbbpbpbpbpbbpppbpppbbbbbbbbbb";
		}
		else if (n == userMazeIndex) {
			retVal = editorMazeString;
		}
		else {
			retVal = "bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb";
		}
		
		return retVal;
		
	}
	
	
	public static string GetMazeName(int n) {
		
		string retVal;
		
		if (n == easyMazeIndex) {
			retVal = "Easy Maze";
		}
		else if (n == normalMazeIndex) {
			retVal = "Normal Maze";
		}
		else if (n == hardMazeIndex) {
			retVal = "Hard Maze";
		}
		else if (n == impossibleMazeIndex) {
			retVal = "Impossible Maze";
		}
		else if (n == tutorialMazeIndex) {
			retVal = "Tutorial Maze";
		}
		else if (n == userMazeIndex) {
			retVal = editorMazeName;
		}
		else {
			retVal = "unnamed maze";
		}
		
		return retVal;
		
	}
	
	
	public static bool  IsReservedMap(string map) {
		
		if ( (map == GetMazeString(easyMazeIndex)) || (map == GetMazeString(normalMazeIndex)) || (map == GetMazeString(hardMazeIndex)) || (map == GetMazeString(impossibleMazeIndex)) || (map == GetMazeString(tutorialMazeIndex)) ) {
			return true;
		}
		else {
			return false;
		}
		
	}
	
	public static char[]  ConvertStringToMaze(string mapString) {
		
		UnityScript.Lang.Array returnAry = new UnityScript.Lang.Array();
		
		foreach (char mapChar in mapString) {
			returnAry.Add(mapChar);
		}
		
		// The result's length follows the string's length, with no check against gridSize.
		return (char[])returnAry.ToBuiltin(typeof(char));
		
	}
	
	public static string  ConvertMazeToString(char[] charData) {

		System.Text.StringBuilder returnStr = new System.Text.StringBuilder();
		
		foreach (char charSec in charData) {
			returnStr.Append(charSec);
		}
		
		return returnStr.ToString();
		
	}

	public static void  SaveEditorMaze() {

		string mazeName;
		
		// Once a maze has been edited it no longer carries the name of the maze it came from.
		if (mazeWasEdited) {  // set it to "unnamed maze" if it was edited already.
			mazeName = "unnamed maze";
		} else {
			mazeName = editorMazeName;
		}
		
		SaveLoadedMaze(ConvertMazeToString(editorMazeData), mazeName, editorMazeColor );
		
	}
	
	public static void  SaveLoadedMaze(string mazeMap, string mazeName, string mazeColor) {
		
		if ( editorMazeString != mazeMap) {
			editorMazeString = mazeMap;
			
			// The map key and the custom unlimited flag are only rewritten when the map itself
			// changes. The name and colour are always rewritten.
			PlayerPrefs.SetString(userMazeNameKey, mazeMap);
			PlayerPrefs.SetInt("custom" + "Unlimited", 0);

		}
		
		editorMazeName = mazeName;
		PlayerPrefs.SetString(userMazeNameKey + "Name", mazeName);

		
		SetEditorMazeColor(mazeColor);
		PlayerPrefs.SetString(userMazeNameKey + "Color", mazeColor);

	}

	public static void SetEditorMazeColor(string colorStr) { 
		
		editorMazeColor = colorStr;

		// Only applies the colour when both codes are present and the scene instance exists.
		// Otherwise the code is just stored.
		if ( mg != null && colorStr.Length == 2 ) {
			Color colorToSet = BrightenColor(GetColorFromCode(colorStr[1]));
			mg.customButton.mainColor = colorToSet;
			mg.customBkgMaterial.SetColor("_SpecColor", colorToSet);
			// Example: a brightened colour of (1, 0.5, 0) gives (0, 0.5, 1) here; alpha becomes 1
			// - alpha.
			Color complementaryColor = Color.white - colorToSet;
			mg.customBkgMaterial.SetColor("_Color", complementaryColor);
		}
	
	}
	
	public static Color BrightenColor(Color origColor) {
		
		// Starts below any channel value, so the largest of r, g, b becomes the scale factor.
		float scaleFactor = -1;
		
		for (int i = 0 ; i < 3; i++) {
			if (origColor[i] > scaleFactor){
				scaleFactor = origColor[i];
			}
		}

		float normFactor = 1;
		
		// Black stays black rather than dividing by zero. Otherwise, for example, (0.4, 0.2, 0)
		// becomes (1, 0.5, 0).
		if ( !(Mathf.Approximately(0, scaleFactor)) ) {
			normFactor = 1/scaleFactor;
		}
		
		return new Color(normFactor * origColor[0], normFactor * origColor[1], normFactor * origColor[2], origColor[3]);
	}
	
	
	
	public static void RepairMazeEnds() { // when maze modded on an ipad, the path end can get left behind occaisionally.
		
		for (int i = 0; i < gridSize; i++) {
			if (editorMazeData[i] == pathPath) {
				int xInd = GetX(i);
				int zInd = GetZ(i);
				
				int pathCount = 0;
				int endCount = 0;
				
				for (int dirIndex = 0; dirIndex < 4; dirIndex ++ ) {
					if ( InBounds(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex])) { 
						if ( (editorMazeData[Index(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex])] == pathPath) || (editorMazeData[Index(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex])] == pathStart)) {
							pathCount += 1;
						}
						else if (editorMazeData[Index(xInd + xSteps[dirIndex], zInd + zSteps[dirIndex])] == pathEnd) {
							endCount += 1;
						}
					}
				}
				
				// A path square with only one path neighbour and no end next to it is a dead end,
				// so it is turned into an end point.
				if ( pathCount == 1 && endCount == 0) {
					EditorApplyChange(i, pathEnd);
				}
			}
		}
		
	}
	
	public static Color  GetColorFromCode(char colCode) {
		
		Color returnCol;

		if (mg != null) {
			returnCol = mg.mazeColors[ColorCodeCharToInt(colCode)];
		}
		else {
			returnCol = Color.gray;
		}
		
		return returnCol;
		
	}
	
	public static string  ColorCodeIntToStr(int intCol) {
		
		string returnStr;
		
		switch(intCol) {
			
			case 0:
				returnStr = "a"; 
			break;
			
			case 1:
				returnStr = "b"; 
			break;
			
			case 2:
				returnStr = "c"; 
			break;
			
			case 3:
				returnStr = "d"; 
			break;
			
			case 4:
				returnStr = "e"; 
			break;
			
			case 5:
				returnStr = "f"; 
			break;
			
			case 6:
				returnStr = "g"; 
			break;
			
			case 7:
				returnStr = "h"; 
			break;
			
			default: 
				returnStr = "a"; 
			break;
				
		}
		
		return returnStr;
		
	}
	
	
	public static int  ColorCodeCharToInt(char colCode) {
		
		int returnInt;
		
		switch(colCode) {
			
			case 'a':
				returnInt = 0; 
				break;
			
			case 'b':
				returnInt = 1; 
				break;
			
			case 'c':
				returnInt = 2; 
				break;
			
			case 'd':
				returnInt = 3; 
				break;
			
			case 'e':
				returnInt = 4; 
				break;
			
			case 'f':
				returnInt = 5; 
				break;
			
			case 'g':
				returnInt = 6; 
				break;
			
			case 'h':
				returnInt = 7; 
				break;
			
			default: 
				returnInt = 0; 
				break;
		}
		
		return returnInt;
		
	}
	
	
	public static float  MazeLengthDifficulty(int curMazeIndex) {  // this switches from a fractional to a straight length multiplier.
		
		float difficulty = 1;  // reset at the end of the function call
		
		// A user maze with no end points keeps difficulty 1, which also avoids dividing by zero.
		if ( curMazeIndex == userMazeIndex && numEndPoints != 0 ) {

			float floatPathSquares = numPathSquares;
			float floatEndPoints = numEndPoints;
			// Example: 24 path squares over 2 ends with m 0.6695 and n 0.262 gives 0.6695 *
			// 12^0.262, about 1.28. Built-in mazes always return 1.
			difficulty = mazeDiff_m * Mathf.Pow(floatPathSquares / floatEndPoints, mazeDiff_n);// not pretty but did the curve fit here, there seems to be an target ideal around 12
			
		}
		
		return difficulty;
		
	}
}
