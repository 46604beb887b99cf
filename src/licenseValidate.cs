/*
 * Shows a centred registration-key dialog with Unity's immediate-mode GUI, checks the typed key
 * offline on every edit, and sends the Unlock, Play Demo and Get Now choices to the menu and game
 * controllers. Initialize counts launches in PlayerPrefs and turns on a bonus message on some of
 * them. After each GUI change the key is cut at its first newline, stripped of spaces and
 * upper-cased. ValidateLicense then splits it into a product code and bracketed text, rebuilds the
 * expected key with GenerateLicense and compares the two ignoring case. A match enables Unlock,
 * focuses it and plays a sound.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public class licenseValidate : MonoBehaviour
{
    public GUIStyle buttonGuiStyle;
    public Color buttonColor;
    public GUIStyle bkgGuiStyle;
    public GUIStyle textGuiStyle;
    public GUIStyle bonusGuiStyle;
    public GUIStyle textFieldGuiStyle;
    public GUIStyle logoGuiStyle;
    public GUIStyle benefitsGuiStyle;
    public GUIStyle benefitTextGuiStyle;
    public Texture logoTexture;
    public Vector4 bkgRect;
    public float textFieldHeight = 30.0f;
    public float textFieldMargin = 30.0f;
    public float buttonHeight = 60.0f;
    public float buttonMargin = 30.0f;
    public float buttonWidth = 90.0f;
    public string messageText = "Select Get Now... to visit the web to obtain a registration key\nor select Play Demo to play the trial version of WidgetTD.";
    public string benefitsText = "Unlockable random and unlimited play modes infinitely extend the gameplay\nEasy, Hard, and Impossible mazes for 4x the fun\nOver 25 new types of enemy invaders including 6 all new species\n4 additional original music tracks\nFree product updates (Auto-notification requires active internet connection)";
    public AudioClip unlockActivate;
	
	public static char leftSquareBracket = '[';
	public static char rightSquareBracket = ']';
	public static string salt = "SALT_PLACEHOLDER";	// this is just something to scramble the key
	public static string messageTitle = "Registration Key Entry";
	public static string benefitsTitle = "Benefits of Registration include:";
	public static bool bonus;
	public static string bonusText;
	public static string registrantInfo;
	private string license;
	private string trimLicense;
	private bool enableValidateButton;
	private bool firstChange;
	private bool setFocus;
	/// <summary>
	/// The stored count defaults to 1, so the first call sees 1 and each call stores one more. For
	/// example, a stored 10 sets bonus, reports 10 plays and saves 11; counts 10 through 49
	/// qualify. Because messageTitle is static, clearing it here leaves it empty for the rest of
	/// the session.
	/// </summary>
	public static void Initialize() {
		int nol = PlayerPrefs.GetInt("numberOfLaunches",1);
		bonus = nol > 9 && nol < 50;
		if (bonus) {
			bonusText = "You played the Trial Version "+nol+" times in total. If you would like to get the Full Version, please select 'Get Now...'";
			messageTitle = "";
		}
		nol ++;
		PlayerPrefs.SetInt("numberOfLaunches",nol);
	}
	
	/// <summary>
	/// Resets entry state each time the dialog is enabled: the placeholder button shows, Unlock is
	/// disabled and focus is pending.
	/// </summary>
	public void OnEnable() {
		license = "";
		trimLicense = "";
		enableValidateButton = false;
		firstChange = true;
		setFocus = true;
	}
	public void OnGUI() {
		licenseValidate lv = this;
		GUI.BeginGroup(new Rect((0.5f*Screen.width)-bkgRect.x,(0.5f*Screen.height)-bkgRect.y,bkgRect.z,bkgRect.w));
		GUI.backgroundColor = Color.white;
		GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), messageTitle, bkgGuiStyle);
		GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), messageText, textGuiStyle);
		GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), logoTexture, logoGuiStyle);
		if (bonus) GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), bonusText, bonusGuiStyle);
		// Until firstChange clears, a button styled like the field stands in for it. A click or a
		// Tab key event swaps in the real text field on the next pass.
		if (firstChange) {
			if ((GUI.Button(new Rect(textFieldMargin, textFieldHeight, bkgRect.z-(2.0f*textFieldMargin), 20), "Type or paste your registration key here", textFieldGuiStyle) 
				|| Event.current.Equals(Event.KeyboardEvent("tab")) ))
				firstChange = false;
		}
		else {
			GUI.SetNextControlName("textEntry");
			license = GUI.TextField(new Rect(textFieldMargin, textFieldHeight, bkgRect.z-(2.0f*textFieldMargin), 20), license, textFieldGuiStyle);
			// Focus is forced only once after the field appears, so later passes don't pull focus
			// back to it.
			if (setFocus) {
				setFocus = false;
				GUI.FocusControl("textEntry");
			}
		}
		GUI.backgroundColor = buttonColor;
		// Unlock is enabled only while the current key validates, Get Now only while it doesn't,
		// and Play Demo always.
		GUI.enabled = enableValidateButton;
		GUI.SetNextControlName("okButton");
		if (GUI.Button(new Rect(bkgRect.z-buttonWidth-buttonMargin, buttonHeight, buttonWidth, 25), "Unlock!"))
			lv.OKButtonPressed(trimLicense.ToUpper());
		GUI.enabled = true;
		if (GUI.Button(new Rect(buttonMargin, buttonHeight, buttonWidth, 25), "Play Demo"))
			lv.DemoButtonPressed();
		GUI.enabled = !(enableValidateButton);
		GUI.SetNextControlName("getButton");
		if (GUI.Button(new Rect(0.5f*(bkgRect.z-buttonWidth), buttonHeight, buttonWidth, 25),"Get Now..."))
			lv.BuyButtonPressed();
		GUI.enabled = true;
		GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), benefitsTitle, benefitsGuiStyle);
		GUI.Box(new Rect(0,0,bkgRect.z,bkgRect.w), benefitsText, benefitTextGuiStyle);
		GUI.EndGroup();
		// Keeps focus on Get Now until the field is opened, so Enter there starts a purchase.
		if (firstChange) GUI.FocusControl("getButton");
		if (GUI.changed) {
			// A pasted key may bring extra lines: Trim drops outer whitespace, then everything
			// from the first remaining platform newline on is cut.
			if (license.Contains(Environment.NewLine)) {
				license = license.Trim();
				int eol = license.IndexOf(Environment.NewLine);
				if (eol != -1) license = license.Substring(0,eol);	// trim off stuff after the EOL character
			}
			// Spaces inside the brackets go too, and validation hashes the upper-cased result. So
			// only keys generated from upper-case, space-free info text can match.
			trimLicense = license.Replace(" ","");		// first remove all the spaces
			if (trimLicense.Length > 0) {
				enableValidateButton = ValidateLicense(trimLicense.ToUpper());
			}
			else {
				enableValidateButton = false;
				GUI.FocusControl("getButton");
			}
			if (enableValidateButton) lv.OKButtonBecameActive();
		}
		// Enter acts on key release by focused control. With a valid key and focus elsewhere, it
		// refocuses Unlock and replays the sound rather than pressing it.
		if (Event.current.type == EventType.KeyUp && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)) {
			if (GUI.GetNameOfFocusedControl() == "getButton")
				lv.BuyButtonPressed();
			else if (GUI.GetNameOfFocusedControl() == "okButton")
				lv.OKButtonPressed(trimLicense.ToUpper());
			else if (enableValidateButton)
				lv.OKButtonBecameActive();
		}
	}
	
	public void OKButtonBecameActive() {
		GUI.FocusControl("okButton");
		menuControllerScript.mc.buttonSource.PlayOneShot(unlockActivate);
	}
	public void OKButtonPressed(string l) {
		menuControllerScript.mc.EnteredValidLicense(l);
	}
	public void DemoButtonPressed() {
		menuControllerScript.mc.EnterDemoMode();
	}
	public void BuyButtonPressed() {
		gameControllerScript.gc.OpenPurchaseURL();
	}

	/// <summary>
	/// Sets registrantInfo for any key with brackets in order, even when the comparison then fails.
	/// </summary>
	public static bool ValidateLicense(string lic) {
		userInformation wtdInfo = new userInformation();
		wtdInfo = RetrieveUserInfo(lic);
		string proposedValidLicense;
		if (wtdInfo.valid) {
			registrantInfo = wtdInfo.info;
			proposedValidLicense = GenerateLicense(wtdInfo.info, wtdInfo.productCode);
		}
		else return false;
		return (string.Compare(proposedValidLicense, lic, true) == 0);
	}
	/// <summary>
	/// Uses the first '[' and the first ']', and takes the key's first character as the product
	/// code. For example, "A123-4567[JOE]8901-2345" gives "JOE" and "A". A key without both
	/// brackets in order comes back invalid.
	/// </summary>
	public static userInformation RetrieveUserInfo(string lic) {
		int bLeft = lic.IndexOf(leftSquareBracket);
		int bRight = lic.IndexOf(rightSquareBracket);
		userInformation regInfo = new userInformation();
		regInfo.valid = false;
		if (bLeft == -1 || bRight == -1 || bRight < bLeft) return regInfo;
		regInfo.info = lic.Substring(bLeft+1,bRight-bLeft-1);
		regInfo.productCode = lic.Substring(0,1);
		regInfo.valid = true;
		return regInfo;
	}
	/// <summary>
	/// Hashes salt, product code and info together, then takes each of the 16 hash bytes modulo 10.
	/// For example, byte 200 gives 0 and byte 255 gives 5. The key is the code, 3 digits, '-', 4
	/// digits, the bracketed info, 4 digits, '-' and 4 digits.
	/// </summary>
	public static string GenerateLicense(string to_enc, string productCode) {
		MD5 md5 = MD5.Create();
		byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(salt+productCode+to_enc));	// next use the built-in function to hash it after adding the salt
		int[] number = new int[16];
		// here I convert the output to an array of ints so it's easier to build the license
		for (int i = 0; i < 16; i++) {
			number[i] = hash[i];			// this creates an array of integers 0-255 based on the MD5 hash
			number[i] = number[i] % 10;		// just want these from 0-9
		}
		StringBuilder sb = new StringBuilder();
		sb.Append(productCode);
		sb.Append(number[0]);	// contruct a string based on the hash of characters to make a nice long license
		sb.Append(number[1]);
		sb.Append(number[2]);
		sb.Append("-");
		sb.Append(number[3]);
		sb.Append(number[4]);
		sb.Append(number[5]);
		sb.Append(number[6]);
		sb.Append(leftSquareBracket);
		sb.Append(to_enc);
		sb.Append(rightSquareBracket);
		sb.Append(number[7]);
		// Digits 8 and 9 share one place, for example 7 and 6 give 3, so the key carries 15
		// digits.
		sb.Append((number[8]+number[9])%10);
		sb.Append(number[10]);
		sb.Append(number[11]);
		sb.Append("-");
		sb.Append(number[12]);
		sb.Append(number[13]);
		sb.Append(number[14]);
		sb.Append(number[15]);
		return sb.ToString();
	}
}
