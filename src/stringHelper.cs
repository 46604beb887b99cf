using System;
using System.Globalization;
using System.Text;

// Text helpers for what is typed into and read back from the high-score and maze servers.
public static class stringHelper
{
	// The banned words as shipped, comma separated. They are searched for anywhere in a name, so
	// short words that sit inside ordinary names (e.g. "ass" in "Cassandra") are left out.
	private static string bannedWordString = "fuck,shit,cunt,bitch,asshole,bastard,wanker,twat,pussy,whore,slut,penis,vagina,dildo,porn,nigger,nigga,faggot,retard";
	private static string[] bannedWords;
	
	public static void Initialize()
	{
		// Lower-cased once here, so ContainsBannedWords only has to lower-case the name.
		bannedWords = bannedWordString.ToLowerInvariant().Split(","[0]);
	}
	
	/// <summary>
	/// Returns text without the characters the servers cannot take as they are: control characters
	/// (tabs and line breaks among them, which would split the tab- and line-separated replies),
	/// the Unicode line and paragraph separators, and halves of surrogate pairs that have lost their
	/// partner (they cannot be encoded for the request).
	/// </summary>
	public static string MakeLegal(string text)
	{
		StringBuilder legal = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (char.IsSurrogate(c))
			{
				// Only a whole pair is kept; it stands for one character outside the basic plane.
				if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					legal.Append(c);
					legal.Append(text[i + 1]);
					i++;
				}
				continue;
			}
			if (char.IsControl(c)) continue;
			UnicodeCategory category = char.GetUnicodeCategory(c);
			if (category == UnicodeCategory.LineSeparator || category == UnicodeCategory.ParagraphSeparator) continue;
			legal.Append(c);
		}
		return legal.ToString();
	}
	
	/// <summary>
	/// True when any banned word appears in name, in any case, also inside a longer word.
	/// </summary>
	public static bool ContainsBannedWords(string name)
	{
		string lowerName = name.ToLowerInvariant();
		foreach (string word in bannedWords)
		{
			if (word.Length > 0 && lowerName.Contains(word)) return true;
		}
		return false;
	}
	
	/// <summary>
	/// The whole number in text (surrounding white space allowed, so a "\r" left by splitting a
	/// CR LF reply on "\n" does no harm), or -1 when text is not one.
	/// </summary>
	public static int TryParseInt(string text)
	{
		int value;
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return value;
		return -1;
	}
}
