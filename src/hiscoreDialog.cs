/*
 * Shows a paged leaderboard of high waves for the current maze. It also lets the player post their
 * own wave under a typed name when the wave reached is above 1 and the game is not a demo.
 * OnEnable resets the dialog's state and starts LoadHighWaves, which fetches one page through
 * serverController and passes the response lines to FormatLeaderboard to build three column
 * strings that OnGUI draws. OnGUI also cleans the typed name, checks it for banned words and
 * starts SendButtonPressed. After a successful post, HideSubmitWave collapses the panel through
 * UpdateContentPosition and the board reloads at page 1. The cur* rects, pageNum and the shared
 * GUI styles hold the state that these steps read and change.
 */
using System;
using System.Collections;

using UnityEngine;
using Boo.Lang.Runtime;

// =================================================================================
// class hiscoreDialog
//
// The main hiscore dialog GUI
// =================================================================================
[ExecuteInEditMode]
[Serializable]
public class hiscoreDialog : MonoBehaviour
{
	public GUIStyle buttonGuiStyle;
	public Color buttonColor;
	
	public GUIStyle bkgGuiStyle;
	
	public GUIStyle mazeNameGUIStyle;
	
	public GUIStyle textGuiStyle;
	public GUIStyle scoreGuiStyle;
	/// <summary>
	/// Base top padding of the score columns; UpdateContentPosition adds the collapse offset to it.
	/// </summary>
	public int scoreTopPad = 85;
	public GUIStyle warningGuiStyle;
	public GUIStyle textFieldGuiStyle;
	public GUIStyle waveGUIStyle;
	
	public GUIStyle pageGuiStyle;
	public float pageVertOffset = 357;
	
	public GUIStyle logoGuiStyle;
	public Texture logoTexture;
	
	public Rect bkgRect;
	/// <summary>
	/// Layout of the background once the submit area is hidden; its height minus bkgRect.height
	/// gives collapseDistance.
	/// </summary>
	public Rect bkgCollapse;
	public Rect okButton;
	public Rect submitButton;
	public Rect textFieldRect;
	public Rect rightButton;
	public Rect leftButton;
	
	public Texture rightImage;
	public Texture leftImage;
	
	public GUIStyle lineGuiStyle;
	public Rect lineRect1;
	public Rect lineRect2;
	
	public float nameHSpacing = 20;
	public float waveHSpacing = 60;
	
	/// <summary>
	/// One-based page index sent to the server; it is static, so it is shared by every instance of
	/// the dialog.
	/// </summary>
	public static int pageNum = 1;
	
	public static String messageTitle = "High Waves:";
	public static String mazeNameText = "current maze name";
	
	public String defaultMessageText = "Enter name and select 'Submit'";
	private String warningText;
	private String messageText;
	private String submitName;
	private String trimSubmitName;
		
	public static float animationTime = 0.6f;
	
	/// <summary>
	/// Responses are split on commas in Awake, so a single response must not contain a comma.
	/// </summary>
	public static String badWordResponses =
		"Please keep your display name clean.,"+ 
		"I don't know about that kind of language...,"+ 
		"Use a nice name please.,"+ 
		"Please keep WidgetTD rated 'G'.,"+ 
		"How about trying a cleaner sounding name?";
	private String[] badWordWarnings;

	private bool enableSendButton;
	private bool enableSubmit;
	private bool firstChange;
	private bool setFocus;
	
	private int shareAttemptNumber;

	private String latestMessageText;
	private String latestWarningText;
	
	private String scoreRankText;
	private String scoreNameText;
	private String scoreWaveText;
	
	private String pageNumText;
	
	public static String scoreText = 
		"first name\t1\n" + 
		"second name\t2\n" +
		"third name\t3\n" +
		"next name\t#\n" +
		"next name\t#\n" + 
		"next name\t#\n" + 
		"next name\t#\n" + 
		"next name\t#\n" + 
		"next name\t#\n" + 
		"next name\t#";
	
	/// <summary>
	/// Set again by RestorePreviousText, so one random warning is picked per run of rejected names
	/// instead of a new one on every keystroke.
	/// </summary>
	private bool resetBadWordResponse;
	private int badWordResponseIndex;
	
	private bool isReservedMap;
	private String mapString;
	private String waveStr;
	
	public static int maxPerPage = 10;
	
	/// <summary>
	/// Counts LoadHighWaves calls, so a load that finishes after a newer one has started can tell
	/// that it is stale and drop its result.
	/// </summary>
	private int loadHighWavesIndex = 0;
	
	private bool prevButtonActive;
	private bool nextButtonActive;
	
	/// <summary>
	/// Page to return to when a page load fails.
	/// </summary>
	private int previousPageNum;
	
	/// <summary>
	/// Working copies that are moved during the collapse; the public rects keep the expanded layout
	/// that interpolation starts from.
	/// </summary>
	private Rect curBkgRect;
	private Rect curOkButton;
	private Rect curPrevButton;
	private Rect curNextButton;
	private Rect curLine2;
	
	private bool showSubmitWave;
	
	private bool animating;
	/// <summary>
	/// Added to the y of moved elements as the collapse goes from 0 to 1; with heights 400 and 300
	/// it is -100, so they rise by 100.
	/// </summary>
	private float collapseDistance;
	
	public void Awake()
	{
		badWordWarnings = badWordResponses.Split(","[0]);
	}
	
	public void OnEnable()
	{	
		submitName = String.Empty;
		trimSubmitName = String.Empty;
		
		enableSendButton = false;
		// In demo mode the name entry, wave label and Submit button are drawn disabled.
		enableSubmit = !gameControllerScript.demo;
		
		mapString = MazeGenerator.GetMazeString(sceneControllerScript.currentMazeIndex);
		mazeNameText = MazeGenerator.GetMazeName(sceneControllerScript.currentMazeIndex);
		
		firstChange = true;
		setFocus = true;
		
		animating = false;
		
		if (gameControllerScript.demo)
		{
			messageText = "Posting High Waves is only available in the full version of WidgetTD";
			warningText = String.Empty;
		}
		else
		{
			messageText = defaultMessageText;
			warningText = String.Empty;
		}
		
		// Snapshots the starting message so RestorePreviousText can bring it back once a
		// banned-word warning clears.
		RecordLatestText();
		
		shareAttemptNumber = 0;
		
		resetBadWordResponse = true;
		badWordResponseIndex = 0;
		
		loadHighWavesIndex = 0;
		
		// Shows empty column headers with "Loading..." under Rank until the page arrives.
		StatusMessage("Loading...");
		
		waveStr = sceneControllerScript.waveNum.ToString();
		
		// Copies are taken so that animating leaves the configured rects untouched.
		curBkgRect = new Rect (bkgRect.x, bkgRect.y, bkgRect.width, bkgRect.height);
		curOkButton = new Rect (okButton.x, okButton.y, okButton.width, okButton.height);
		curPrevButton = new Rect (leftButton.x, leftButton.y, leftButton.width, leftButton.height);
		curNextButton = new Rect (rightButton.x, rightButton.y, rightButton.width, rightButton.height);
		curLine2 = new Rect (lineRect2.x, lineRect2.y, lineRect2.width, lineRect2.height);
		
		// The styles are shared objects that an earlier collapse may have shifted, so their
		// offsets are reset on every enable.
		scoreGuiStyle.padding.top = scoreTopPad;
		
		Vector2 pageOffset = pageGuiStyle.contentOffset;
		pageOffset.y = pageVertOffset;
		pageGuiStyle.contentOffset = pageOffset;
		
		collapseDistance = bkgCollapse.height - bkgRect.height;
		
		previousPageNum = 1;		
		pageNum = 1;
		
		pageNumText = String.Empty;
		
		// In edit mode no coroutines run and no request is made; the expanded layout is shown for
		// editing.
		if (Application.isPlaying)
		{
			// At wave 1 or lower there is nothing to post, so the panel collapses at once with no
			// animation.
			showSubmitWave = (sceneControllerScript.waveNum > 1);
			
			if (!showSubmitWave)
				StartCoroutine(HideSubmitWave(false));
			
			StartCoroutine(LoadHighWaves(false));
		}
		else
			showSubmitWave = true;
	}
	
	/// <summary>
	/// lines[0] is the count header and entries start at lines[1], so numLines must not exceed
	/// lines.Length-1; null with 0 yields only the headers. A line that lacks exactly two tab
	/// fields is skipped but still uses up one count. Ranks are computed only on page 1, and equal
	/// waves share a rank: waves 30, 30, 25 give ranks 1, 1, 3. Later pages show "-".
	/// </summary>
	public void FormatLeaderboard(String[] lines, int numLines)
	{
		scoreRankText = "Rank\n\n";
		scoreNameText = "Name\n\n";
		scoreWaveText = "Wave\n\n";
		
		String rankStr = "-";
		
		int index = 0;
		
		String lastValue = String.Empty;
		
		for (int i=0; i<numLines; i++)
		{
			String[] dataAtLine = lines[i+1].Split("\t"[0]);
			
			if (dataAtLine.Length == 2)
			{
				index++;
				
				if (pageNum == 1 && dataAtLine[1] != lastValue)
				{
					lastValue = dataAtLine[1];
					rankStr = index.ToString();
				}
				
				scoreRankText += "    " + rankStr + "\n";
				scoreNameText += dataAtLine[0] + "\n";
				scoreWaveText += "    " + dataAtLine[1] + "\n";
			}	
		}
	}
	
	public void OnGUI()
	{ 
		// curBkgRect.x/y are offsets back from the screen centre: on a 1024x768 screen with x=200,
		// y=250 the group starts at (312, 134).
		Rect bkg = new Rect (0.5f*Screen.width - curBkgRect.x,
							 0.5f*Screen.height - curBkgRect.y,
		 				   	 curBkgRect.width, curBkgRect.height);
		
		GUI.BeginGroup(bkg);
		
		GUI.backgroundColor = Color.white;
		
		// Every label shares the full-panel rect; each style's padding and offset place its text.
		Rect pos = new Rect(0, 0, curBkgRect.width, curBkgRect.height);
		GUI.Label(pos, messageTitle, bkgGuiStyle);
		GUI.Label(pos, mazeNameText, mazeNameGUIStyle);
		
		if (showSubmitWave)
		{
			GUI.Label(pos, messageText, textGuiStyle);
			GUI.Label(pos, warningText, warningGuiStyle);
			
			GUI.Label(lineRect1, String.Empty, lineGuiStyle);
			
			GUI.enabled = enableSubmit;
		
			GUI.Label(pos, "Wave: " + waveStr, waveGUIStyle);
		}
		
		GUI.enabled = true;
		
		GUI.Label(pos, logoTexture, logoGuiStyle);
		
		GUI.Label(curLine2, String.Empty, lineGuiStyle);
		
		GUI.Label(pos, scoreRankText, scoreGuiStyle);
		
		GUI.Label(pos, pageNumText, pageGuiStyle);
		
		// Offsets add up, so the wave column sits at nameHSpacing + waveHSpacing, which is 80 by
		// default.
		pos.x += nameHSpacing;
		GUI.Label(pos, scoreNameText, scoreGuiStyle);
		
		pos.x += waveHSpacing;
		GUI.Label(pos, scoreWaveText, scoreGuiStyle);
		
		if (showSubmitWave)
		{
			GUI.enabled = enableSubmit;
			
			// A placeholder button stands in for the field until it is clicked or Tab is pressed;
			// the real field then takes focus once, through setFocus.
			if (firstChange)
			{
				if (GUI.Button(textFieldRect, "Enter name", textFieldGuiStyle) || 
					Event.current.Equals(Event.KeyboardEvent("tab")))
				firstChange = false;
			}
			else
			{
				GUI.SetNextControlName("textEntry");
				submitName = GUI.TextField(textFieldRect, submitName, textFieldGuiStyle);
				
				if (setFocus)
				{
					setFocus = false;
				    GUI.FocusControl("textEntry");
				}
			}
		}
		
		GUI.backgroundColor = buttonColor;
		
		// LoadHighWaves clears both page flags while a request is in flight, so paging is blocked
		// until it completes and also during the collapse.
		GUI.enabled = nextButtonActive && !animating;
		if (GUI.Button(curNextButton, rightImage))
			IncrementPressed(1);
		
		GUI.enabled = prevButtonActive && !animating;
		if (GUI.Button(curPrevButton, leftImage))
			IncrementPressed(-1);
		
		if (showSubmitWave)
		{
			GUI.enabled = enableSendButton && enableSubmit;
			
			GUI.SetNextControlName("sendButton");
			if (GUI.Button(submitButton, "Submit"))
				StartCoroutine(SendButtonPressed(trimSubmitName));
		}
		
		GUI.enabled = !animating;
		if (GUI.Button(curOkButton, "OK"))
			CancelButtonPressed();
	
		GUI.enabled = true;
		
		GUI.EndGroup();
		
		// check the submit dialog text entry
		// this is done here because the dialog handles both the input and output of the text
		if  (showSubmitWave && GUI.changed)
		{
			// Checked only when the GUI changed this frame: the name is cut to the length limit,
			// then trimmed and cut at its first newline.
			if (submitName.Length > typewriterText.maxNameLength)
				submitName = submitName.Substring(0, typewriterText.maxNameLength);
			
			if (submitName.Contains(Environment.NewLine))
			{
				submitName = submitName.Trim();
				int newlineIndex = submitName.IndexOf(Environment.NewLine);
				if (newlineIndex != -1)
					submitName = submitName.Substring(0, newlineIndex);
			}

			submitName = stringHelper.MakeLegal(submitName);
			// trimSubmitName is the value that gets posted, while submitName keeps the spaces
			// typed around it so editing stays natural.
			trimSubmitName = submitName.Trim();
			
			// update text / submit button
			if (trimSubmitName.Length > 0)
			{
				if (stringHelper.ContainsBannedWords(trimSubmitName))
				{	
					enableSendButton = false;
					
					messageText = String.Empty;
					// The warning index is drawn only once, until RestorePreviousText sets the
					// flag again.
					if (resetBadWordResponse)
					{
						resetBadWordResponse = false;
						badWordResponseIndex = UnityEngine.Random.Range(0, badWordWarnings.Length);
					}
						
					warningText = badWordWarnings[badWordResponseIndex];
				}
				else
				{
					enableSendButton = true;
					RestorePreviousText();
				}
			}
			else
			{
				enableSendButton = false;
				RestorePreviousText();
			}		
		}
		
		if (showSubmitWave &&
			Event.current.type == EventType.KeyDown)
		{
			if ( (Event.current.keyCode == KeyCode.Return ||
				  Event.current.keyCode == KeyCode.KeypadEnter) )
			{
				// The first Enter moves focus to Submit, and only when the name is acceptable. A
				// second Enter while Submit has focus sends the name, while Submit is enabled.
				if (GUI.GetNameOfFocusedControl() == "sendButton" && enableSendButton && enableSubmit)
					StartCoroutine(SendButtonPressed(trimSubmitName));
				else
				{
					if (enableSendButton)
						GUI.FocusControl("sendButton");
				}
			}
		}
	}
	
	/// <summary>
	/// RestorePreviousText copies these values back after the name becomes empty or acceptable
	/// again.
	/// </summary>
	public void RecordLatestText()
	{
		latestMessageText = messageText;
		latestWarningText = warningText;
	}
	
	public void RestorePreviousText()
	{
		messageText = latestMessageText;
		warningText = latestWarningText;
		resetBadWordResponse = true;
	}
	
	/// <summary>
	/// Clearing enableSubmit first blocks a second post while this one is in flight. A post
	/// succeeds when errorMessage and responseData are both empty, and any response text is treated
	/// as a server-side error. On success the coroutine waits for the collapse, then reloads page 1
	/// with stats updated; on failure it counts the attempt, enables Submit again and recaptures
	/// focus.
	/// </summary>
	public IEnumerator SendButtonPressed(String theName)
	{
		enableSubmit = false;
		warningText = String.Empty;
		
		String trimName = stringHelper.MakeLegal(theName);
		
		// The key sent with the score is the lowercased registrant info, passed through the same
		// MakeLegal cleanup as the name.
		String theKey = licenseValidate.registrantInfo.ToLower();
		theKey = stringHelper.MakeLegal(theKey);
		
		yield return serverController.sc.StartCoroutine(
			serverController.sc.PostScore(trimName, mapString, waveStr, theKey));
		
		if (serverController.errorMessage.Length == 0)
		{
			if (serverController.responseData.Length == 0)
			{
				yield return StartCoroutine(HideSubmitWave(true));
				
				StartCoroutine(LoadHighWaves(true));
			}
			else
			{
				messageText = String.Empty;
				shareAttemptNumber++;
				
				warningText = "Error occured (Attempt " + shareAttemptNumber + ")";;
				if (Application.isEditor)
					warningText += ": " + serverController.responseData;
				
				enableSubmit = true;
			}
		}
		else
		{
			messageText = String.Empty;
			shareAttemptNumber++;
			
			warningText = "Error occured. Please check internet connection (Attempt " 
				          + shareAttemptNumber + ")";;
			if (Application.isEditor)
				warningText += ": " + serverController.errorMessage;
			
			enableSubmit = true;
		}
		
		// Only failures reach here with enableSubmit set; recording the error as the latest text
		// keeps it shown after a later RestorePreviousText.
		if (enableSubmit)
		{
			RecordLatestText();
			setFocus = true;
		}
	}
	
	public void CancelButtonPressed()
	{
		menuControllerScript.mc.CancelDialog();
	}
	
	/// <summary>
	/// dir is clamped to one step either way, and the old page is kept so that a failed load can
	/// roll back to it.
	/// </summary>
	public void IncrementPressed(int dir)
	{
		previousPageNum = pageNum;
		
		pageNum = pageNum + Mathf.Clamp(dir, -1, 1);
		
		StartCoroutine(LoadHighWaves(false));
	}
	
	/// <summary>
	/// Submit controls are hidden at once, while the layout eases over animationTime seconds;
	/// InverseLerp clamps t to 0..1, so at 0.6s an et of 0.3 gives t=0.5. Page and OK buttons stay
	/// disabled while animating.
	/// </summary>
	public IEnumerator HideSubmitWave(bool withAnimation)
	{
		showSubmitWave = false;
		
		if (withAnimation)
		{
			animating = true;
			
			float et = 0;
			while (et < animationTime)
			{
				et += Time.deltaTime;
				
				float t = Mathf.InverseLerp(0, animationTime, et);
				float easeT = RenteRa.EasyEase(t);
				
				UpdateContentPosition(easeT);
				
				yield return null;
			}
			
			animating = false;
		}
		else
		{
			UpdateContentPosition(1);
		}
	}
	
	/// <summary>
	/// t=0 gives the expanded layout and t=1 the collapsed one; only y values and heights change.
	/// </summary>
	public void UpdateContentPosition(float t)
	{				
		// position of background
		curBkgRect.height = Mathf.Lerp(bkgRect.height, bkgCollapse.height, t);
		curBkgRect.y = Mathf.Lerp(bkgRect.y, bkgCollapse.y, t);
		
		// position of other GUI elements
		float upwardOffset = Mathf.Lerp(0, collapseDistance, t);
		
		// move up the buttons
		curOkButton.y = okButton.y + upwardOffset;
		curPrevButton.y = leftButton.y + upwardOffset;
		curNextButton.y = rightButton.y + upwardOffset;
		curLine2.y = lineRect2.y + upwardOffset;
		
		// move up the high waves text
		scoreGuiStyle.padding.top = (int)(scoreTopPad + upwardOffset);
		
		// move up the page text;
		Vector2 pageOffset = pageGuiStyle.contentOffset;
		pageOffset.y = pageVertOffset + upwardOffset;
		pageGuiStyle.contentOffset = pageOffset;
	}
	
	/// <summary>
	/// The response's first line is the total entry count and the rest are "name\twave" lines. A
	/// count of 23 with 10 per page gives 3 pages, and page 3 parses 23-20=3 entries, clamped to
	/// the lines actually received. A stale call changes nothing, leaving the buttons to the newer
	/// load.
	/// </summary>
	public IEnumerator LoadHighWaves(bool updateStats)
	{
		int pageCount = 0;
		int numEntries = 0;
	
		loadHighWavesIndex++;
		int myIndex = loadHighWavesIndex;
		
		prevButtonActive = false;
		nextButtonActive = false;
		
		bool notfound = true;
		
		// After a post the board jumps to page 1, so the top entry there can feed UpdateStats.
		if (updateStats)
			pageNum = 1;
		
		yield return serverController.sc.StartCoroutine(
			serverController.sc.GetHighWaves(pageNum, maxPerPage, mapString));
	
		// check if this thread has been superceded
		if (myIndex == loadHighWavesIndex)
		{
			if (serverController.errorMessage.Length == 0)
			{
				String[] parsedData = serverController.responseData.Split("\n"[0]);
				
				int intVal = stringHelper.TryParseInt(parsedData[0]);
				
				if (intVal > -1)
				{
					if (intVal == 0)
					{
						StatusMessage("No entries were found for this maze.");
						
						pageNum = 1;
						pageCount = 1;
					}
					else
					{
						pageCount = Mathf.CeilToInt(intVal * (1f/maxPerPage));
						
						pageNumText = pageNum.ToString() + " of " + pageCount.ToString();
						notfound = false;
							
						// determine how many to parse out
						if (pageNum < pageCount)
							numEntries = intVal;
						else
							numEntries = intVal  - maxPerPage*(pageCount-1);
						
						// clamp it to max per page
						numEntries = Mathf.Min(numEntries, maxPerPage);
						
						// also clamp it to the number of entries we have
						numEntries = Mathf.Min(numEntries, parsedData.Length-1);
						
						FormatLeaderboard(parsedData, numEntries);
						
						// The first line parsed is the top entry of page 1, which is passed with
						// the total count.
						if (updateStats && parsedData.Length > 1)
						{
							String[] firstLineData = parsedData[1].Split("\t"[0]);
							if (firstLineData.Length == 2)
								serverController.sc.UpdateStats(intVal,firstLineData[0], firstLineData[1], mapString);
						}
					}
				}
				else
				{
					if (Application.isEditor)
						StatusMessage(serverController.responseData);
					else
						StatusMessage("Error occured.");
					
					// On failure the previous page is restored, and pageCount equal to pageNum
					// keeps Next disabled.
					pageNum = previousPageNum;
					pageCount = pageNum;
				}
			}
			else
			{		
				if (Application.isEditor)
					StatusMessage(serverController.errorMessage);
				else
					StatusMessage("Error occured. Please check internet connection");
				
				pageNum = previousPageNum;
				pageCount = pageNum;
			}
			
			prevButtonActive = pageNum > 1;
			nextButtonActive = pageNum < pageCount;
			
			if (notfound)
				pageNumText = String.Empty;
		}
		else
		{
			yield break;
		}
	}
	
	/// <summary>
	/// Clears the columns back to their headers and shows the text under Rank in place of entries.
	/// </summary>
	public void StatusMessage(String str)
	{
		FormatLeaderboard(null,0);
		scoreRankText += str;
	}
}
