/*
 * Shows a paged, sortable list of mazes fetched from the server. ReloadBrowser and
 * IncrementBrowserPage set the page and sort state, then start LoadMazeBrowser. LoadMazeBrowser
 * disables the controls, waits on serverController, and reads a newline-separated reply: the first
 * line is the total count and each later line is one tab-separated record. PopulateBrowser fills
 * the static per-slot arrays, labels each slot button through LoadStats and builds a maze model
 * under the matching marker. Slot arrays, buttons, prefabs and markers share indices, so each
 * needs at least maxPerPage entries.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class mazeBrowser : MonoBehaviour
{
	public static mazeBrowser mb;
	public GUIText statusText;
	public GUIText messageText;
	public static int maxPerPage = 6;
	public static int maxNameLength = 14;
	public int maxMessageLength = 20;
	public GameObject[] mazeButtons;
	public menuButtonScript[] mazeButtonScripts;
	public Transform[] mazeGraphicsObj;
	public static int pageNum;
	public menuButtonScript nextButton;
	public menuButtonScript prevButton;
	
	public static string[] mazeMapList;
	public static string[] mazeNameList;
	public static string[] mazeColorList;
	public static string[] errorMessage;
	public static string[] responseData;
	private Transform[] mazeObjectList;
	private int[] loadStatsIndex;
	
	public Transform[] markerList;
	
	public static int orderParameter; //0 = id, 1 = total, 2 = wave, 3 = name
	public menuButtonScript[] sortingButtons;
	/// <summary>
	/// Page to fall back to when a load fails, so a bad request leaves the browser on the last page
	/// that loaded.
	/// </summary>
	private int previousPageNum;
	
	public void Awake(){
		mb = this;
		mazeMapList = new string[maxPerPage];
		mazeNameList = new string[maxPerPage];
		mazeColorList = new string[maxPerPage];
		errorMessage = new string[maxPerPage];
		responseData = new string[maxPerPage];
		mazeObjectList = new Transform[maxPerPage];
		
		loadStatsIndex = new int[maxPerPage];
		
		for(int i = 0; i < maxPerPage; i++){
			loadStatsIndex[i] = 0;
		}
		
		// Gives every marker the local position, rotation and scale of marker 0, so each slot's
		// model is placed the same way relative to its marker's parent.
		int nm = markerList.Length;
		for(int z = 1; z < nm; z++){
			markerList[z].localPosition = markerList[0].localPosition;
			markerList[z].localRotation = markerList[0].localRotation;
			markerList[z].localScale = markerList[0].localScale;
		}
	}
	
	public void OnEnable(){
		messageText.text = "Loading...";
		ReloadBrowser(0);
		// LoadMazeBrowser only runs until its first yield inside ReloadBrowser, so the slot
		// buttons are hidden here before any page arrives; PopulateBrowser shows them again slot
		// by slot.
		DeactivateMazeButtons();
	}
	
	public void OnDisable(){
		RemoveAllMazes();
	}
	
	public void ReloadBrowser(int op){
		orderParameter = op;
		previousPageNum = 1;
		pageNum = 1;
		StartCoroutine(LoadMazeBrowser());	
	}
	
	public void IncrementBrowserPage(int dir){
		previousPageNum = pageNum;
		pageNum += Mathf.Clamp(dir, -1, 1);
		StartCoroutine(LoadMazeBrowser());
	}
	
	public IEnumerator LoadMazeBrowser(){
		int numPages = 0;
		int numMazes = 0;
		TurnOffMazeButtons();
		UpdateOrderButtons(false);
		nextButton.ButtonActive(false);
		prevButton.ButtonActive(false);
		
		StatusMessage("Loading...");
		yield return serverController.sc.StartCoroutine(serverController.sc.GetMaps(pageNum, maxPerPage, OrderColumnName()));
		messageText.text = "";
		
		// A reply with a transport error is not parsed, and a first line that does not parse to a
		// count of zero or more is treated as a server error.
		if(serverController.errorMessage.Length == 0){
			string[] recArray = serverController.responseData.Split('\n');
			int recTotal = stringHelper.TryParseInt(recArray[0]);
			if(recTotal > -1){
				if(recTotal == 0){
					StatusMessage("No mazes were found.");
					pageNum = 1;
					numPages = 1;
				}else{
					// Rounds up: 14 records at 6 per page gives 2.33, so 3 pages. Page 3 takes the
					// last-page branch, 14 - 6*2 = 2 mazes, while page 1 gets min(14, 6) = 6.
					numPages = Mathf.CeilToInt(recTotal * (1f / maxPerPage));
					StatusMessage(pageNum + " of " + numPages);
					
					if(pageNum < numPages){
						numMazes = recTotal;
					}else{
						numMazes = recTotal - maxPerPage * (numPages - 1);
					}
					numMazes = Mathf.Min(numMazes, maxPerPage);
					// Record i sits on line i + 1, so this keeps the reads within the lines
					// actually returned.
					numMazes = Mathf.Min(numMazes, recArray.Length - 1);
					
					PopulateBrowser(recArray, numMazes);
				}
			}else{
					if(Application.isEditor){
						StatusMessage(serverController.responseData);
					}else{
						StatusMessage("Error occured.");
					}
					
					// Restoring the previous page and setting numPages to it leaves the next
					// button disabled.
					pageNum = previousPageNum;
					numPages = pageNum;
			}
		}else{
		
			if(Application.isEditor){
				StatusMessage(serverController.errorMessage);
			}else{
				StatusMessage("Error occured. Please check internet connection");
			}
		
			pageNum = previousPageNum;
			numPages = pageNum;
		}
		
		prevButton.ButtonActive(pageNum > 1);
		nextButton.ButtonActive(pageNum < numPages);
		UpdateOrderButtons(true);
	}
	
	/// <summary>
	/// Values of orderParameter outside 0 to 3 fall back to id.
	/// </summary>
	public static string OrderColumnName(){
		string columnName;
		switch(orderParameter){
			case 0: 
				columnName = "id";
				break;
			case 1: 
				columnName = "total";
				break;
			case 2: 
				columnName = "wave";
				break;
			case 3: 
				columnName = "name";
				break;
			default:
				columnName = "id";
				break;
		}
		return columnName;
	}
	
	public void StatusMessage(string str){
		// With maxMessageLength 20, a 25-character message becomes its first 18 characters plus
		// "...".
		if(str.Length > maxMessageLength){
			statusText.text = str.Substring(0, maxMessageLength - 2) + "...";
		}else{
			statusText.text = str;
		}
	}
	
	/// <summary>
	/// Hides every button and destroys the old models, then rebuilds. Each record line with exactly
	/// six tab fields fills slot i, and a line with any other field count leaves that slot hidden.
	/// </summary>
	public void PopulateBrowser(string[] nameMazeList, int numElements){
		DeactivateMazeButtons();
		RemoveAllMazes();
		for(int i = 0; i < numElements; i++){
			string[] recArray = nameMazeList[i + 1].Split('\t');
			if(recArray.Length == 6){
				mazeNameList[i] = recArray[0];
				mazeMapList[i] = recArray[1];
				mazeColorList[i] = recArray[2];
				LoadStats(i, recArray[3], recArray[4], recArray[5]);
				mazeButtons[i].SetActiveRecursively(true);
				//Build maze
				mazeObjectList[i] = (Transform)Instantiate(mazeGraphicsObj[i], Vector3.zero, Quaternion.identity);
				mazeGraphicsScript mgs = mazeObjectList[i].GetComponent<mazeGraphicsScript>();
				mgs.Initialize(MazeGenerator.ConvertStringToMaze(recArray[1]), recArray[2]);
				mgs.StartCoroutine(mgs.Select(true));
				
				// Reparenting and resetting the local transform places the model exactly on the
				// slot's marker.
				mazeObjectList[i].parent = markerList[i];
				mazeObjectList[i].localPosition = Vector3.zero;
				mazeObjectList[i].localRotation = Quaternion.identity;
				mazeObjectList[i].localScale = Vector3.one;
				mazeObjectList[i].gameObject.AddComponent<CombineChildren>();

			}
		}
	}
	
	public void LoadStats(int n, string totalRecStr, string leader, string highWave){
		string nameStr;
		// A 16-character name shows its first 12 characters plus "..."; the display box still gets
		// the full name.
		if(mazeNameList[n].Length >  maxNameLength){
			nameStr = mazeNameList[n].Substring(0, maxNameLength - 2) + "...";
		}else{
			nameStr = mazeNameList[n];
		}
		mazeButtonScripts[n].SetText(nameStr);
		int recTotal = stringHelper.TryParseInt(totalRecStr);
		if(recTotal > -1){
			if(recTotal == 0){
				mazeButtonScripts[n].SetSecondaryText("no records");
				mazeButtonScripts[n].SetBoxText(mazeNameList[n], "No records have been submitted\nfor this maze yet.", "");
			}else{
				// For example, 1 gives "1 record found for this maze" and 3 gives "3 records found
				// for this maze".
				string recStr = recTotal + " record";
				if(recTotal != 1){
					recStr += "s";
				}
				recStr += " found for this maze";
				mazeButtonScripts[n].SetSecondaryText("High Wave: " + highWave);
				string leaderMessage = "Top player:  " + leader;
				mazeButtonScripts[n].SetBoxText(mazeNameList[n], leaderMessage, recStr);
			}
		}else{
			mazeButtonScripts[n].SetSecondaryText("High Wave: --");
			mazeButtonScripts[n].SetBoxText(mazeNameList[n], "An error occured.", "");
		}
	}
	
	public void DeactivateMazeButtons(){
		foreach(GameObject button in mazeButtons){
			button.SetActiveRecursively(false);
		}
	}
	
	public void TurnOffMazeButtons(){
		foreach(menuButtonScript button in mazeButtonScripts){
			button.ButtonActive(false);
		}
	}
	
	/// <summary>
	/// With state true, every sorting button is enabled except the one whose position matches
	/// orderParameter, so the current sort can't be picked again. The array order must match the 0
	/// to 3 codes.
	/// </summary>
	public void UpdateOrderButtons(bool state){
		int i = 0;
		foreach(menuButtonScript button in sortingButtons){
			bool bst = state;
			if(state){
				bst = (i != orderParameter);
			}
			button.ButtonActive(bst);
			i++;
		}
	}
	
	public void RemoveAllMazes(){
		// Destroyed entries stay in the array, but Unity treats them as false, so a repeat call
		// skips them.
		foreach(Transform maze in mazeObjectList){
			if(maze){
				Destroy(maze.gameObject);
			}
		}
	}
}
