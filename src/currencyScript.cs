/*
 * Picks a currency symbol by an index saved under the PlayerPrefs key "Currency", cycles it on
 * request, and shows the symbol in front of the displayed credit.
 */
using UnityEngine;

[System.Serializable]
public class currencyScript : MonoBehaviour
{
	public GUIText currencyText;
	public GUIText guideCurrency;
	static public currencyScript cs;
	static public string currSymbol;

	public static int numCurrencies;
	private int currIndex;

	/// <summary>
	/// This count must match the switch cases 0 to 8.
	/// </summary>
	static currencyScript()
	{
		numCurrencies = 9;
	}

	public void Awake()
	{
		cs = this;
	}

	public void Start()
	{
		// A stored value outside 0 to 8 falls through to the default case.
		this.currIndex = PlayerPrefs.GetInt("Currency", 0);
		this.CharacterReturn(this.currIndex);
	}

	public void NextCurrencySymbol()
	{
		this.currIndex = currIndex + 1;
		// Wraps past the last symbol: index 8 becomes 9 % 9 = 0.
		this.currIndex %= numCurrencies;
		this.CharacterReturn(this.currIndex);
		sceneControllerScript.displayBoxIndex = -3;
		// Saved at once, so the choice persists across sessions.
		PlayerPrefs.SetInt("Currency", this.currIndex);
	}

	public void CharacterReturn(int n)
	{
		switch (n)
		{
			case 0:
			{
				currSymbol = "$";
				break;
			}
			case 1:
			{
				currSymbol = "˘";
				break;
			}
			case 2:
			{
				currSymbol = "ã";
				break;
			}
			case 3:
			{
				currSymbol = "~";
				break;
			}
			case 4:
			{
				currSymbol = "å";
				break;
			}
			case 5:
			{
				currSymbol = "ç";
				break;
			}
			case 6:
			{
				currSymbol = "√";
				break;
			}
			case 7:
			{
				currSymbol = "|";
				break;
			}
			case 8:
			{
				currSymbol = "{";
				break;
			}
			default:
			{
				currSymbol = "?";
				break;
			}
		}
		this.UpdateCreditIndicator();
	}

	public void UpdateCreditIndicator()
	{
		this.currencyText.text = currSymbol + sceneControllerScript.displayCredit;
		this.guideCurrency.text = currSymbol;
	}
}
