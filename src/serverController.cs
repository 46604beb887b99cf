using System;
using System.Collections;

using UnityEngine;

// =================================================================================
// class serverController
//
// The game's client of its online server: high waves per maze and the shared mazes.
// Every request is a form POST to serverURL with an "action" field naming what is asked.
// =================================================================================
[Serializable]
public class serverController : MonoBehaviour
{
	public static serverController sc;
	
	// Set by each waited-on request when it ends: the error text of a failed request, else ""
	// and the body of the answer.
	public static String errorMessage = String.Empty;
	public static String responseData = String.Empty;
	
	// On the game's site, beside gameControllerScript.versionURL.
	public String serverURL = "http://www.studio.example/wtd/server.php";
	
	public void Awake()
	{
		sc = this;
	}
	
	/// <summary>
	/// Answers with an empty body when the score is taken, else with the reason.
	/// </summary>
	public IEnumerator PostScore(String name, String map, String wave, String key)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "postscore");
		form.AddField("name", name);
		form.AddField("map", map);
		form.AddField("wave", wave);
		form.AddField("key", key);
		return Send(form);
	}
	
	/// <summary>
	/// Answers with the map's total score count on line 0, then one "name&lt;TAB&gt;wave" line per
	/// score of the page, highest wave first.
	/// </summary>
	public IEnumerator GetHighWaves(int page, int perPage, String map)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "highwaves");
		form.AddField("page", page.ToString());
		form.AddField("perpage", perPage.ToString());
		form.AddField("map", map);
		return Send(form);
	}
	
	/// <summary>
	/// Answers with the total maze count on line 0, then one
	/// "name&lt;TAB&gt;map&lt;TAB&gt;colour&lt;TAB&gt;recordCount&lt;TAB&gt;leader&lt;TAB&gt;highWave" line per maze of
	/// the page, in the order named ("id", "total", "wave" or "name").
	/// </summary>
	public IEnumerator GetMaps(int page, int perPage, String order)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "maps");
		form.AddField("page", page.ToString());
		form.AddField("perpage", perPage.ToString());
		form.AddField("order", order);
		return Send(form);
	}
	
	/// <summary>
	/// Sends the map's new record count, leader and high wave without waiting for the answer.
	/// </summary>
	public void UpdateStats(int total, String leader, String wave, String map)
	{
		StartCoroutine(SendStats(total, leader, wave, map));
	}
	
	public IEnumerator SendStats(int total, String leader, String wave, String map)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "updatestats");
		form.AddField("total", total.ToString());
		form.AddField("leader", leader);
		form.AddField("wave", wave);
		form.AddField("map", map);
		
		WWW www = new WWW(serverURL, form);
		yield return www;
		
		// Nobody waits on this answer, so errorMessage and responseData are left to the requests
		// that are waited on.
		if (Application.isEditor)
		{
			if (www.error != null)
				Debug.Log("WWW error = " + www.error);
			else if (www.text.Length > 0)
				Debug.Log("UpdateStats: " + www.text);
		}
	}
	
	// Sends the form to the server and keeps the answer in errorMessage and responseData.
	private IEnumerator Send(WWWForm form)
	{
		WWW www = new WWW(serverURL, form);
		yield return www;
		
		if (www.error != null)
		{
			errorMessage = www.error;
			responseData = String.Empty;
		}
		else
		{
			errorMessage = String.Empty;
			responseData = www.text ?? String.Empty;
		}
	}
}
