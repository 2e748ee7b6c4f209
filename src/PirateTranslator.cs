/*
 * Rewrites chat text into pirate speak in a single regex pass that matches bracketed markup, http
 * or https links and runs of letters and apostrophes, swapping only words found in the lookup
 * table and keeping their capitalization.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Turns chat text into pirate speak, word by word. Markup in [brackets] and web addresses are left alone.
/// </summary>

static public class PirateTranslator
{
	/// <summary>
	/// Keys are lowercase; matched words are lowercased before lookup, so "Hello" and "HELLO" both
	/// find "hello".
	/// </summary>
	static Dictionary<string, string> mWords = new Dictionary<string, string>()
	{
		{ "hello", "ahoy" }, { "hi", "ahoy" }, { "hey", "ahoy" }, { "yes", "aye" }, { "yeah", "aye" },
		{ "no", "nay" }, { "my", "me" }, { "you", "ye" }, { "your", "yer" }, { "you're", "ye be" },
		{ "is", "be" }, { "are", "be" }, { "am", "be" }, { "friend", "matey" }, { "friends", "mateys" },
		{ "the", "th'" }, { "of", "o'" }, { "and", "an'" }, { "stop", "avast" }, { "money", "booty" },
		{ "gold", "doubloons" }, { "treasure", "booty" }, { "boy", "lad" }, { "girl", "lass" },
		{ "wow", "blimey" }, { "ship", "vessel" }, { "enemy", "scallywag" }, { "enemies", "scallywags" },
		{ "everyone", "all hands" }, { "guys", "mateys" }, { "look", "weigh" }, { "drink", "grog" },
		{ "food", "grub" }, { "stupid", "addled" }, { "bad", "scurvy" }, { "lol", "yo ho ho" },
	};

	/// <summary>
	/// The text in pirate speak.
	/// </summary>

	static public string Translate (string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		// At each position, markup and links are tried before letters, so "[b]" or a link is
		// matched whole rather than split into words.
		return Regex.Replace(text, @"\[[^\]]*\]|https?://[^\s\[\]]+|[A-Za-z']+", delegate (Match m)
		{
			string word = m.Value, rep;
			// Markup, links and words missing from the table come back unchanged.
			if (word[0] == '[' || word.Contains("://") || !mWords.TryGetValue(word.ToLowerInvariant(), out rep)) return word;
			// All-caps words of two or more letters give an all-caps replacement, such as "YOU"
			// becoming "YE".
			if (word.Length > 1 && word.ToUpperInvariant() == word) return rep.ToUpperInvariant();
			// Otherwise only the first letter's case carries over, such as "Friend" becoming
			// "Matey".
			return char.IsUpper(word[0]) ? char.ToUpperInvariant(rep[0]) + rep.Substring(1) : rep;
		});
	}
}
