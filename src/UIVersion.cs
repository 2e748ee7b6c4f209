/*
 * Shows the build number on the attached label with a "v." prefix, formatting seven-digit numbers
 * as a date plus edition.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIVersion : MonoBehaviour
{
	void Start ()
	{
		var lbl = GetComponent<UILabel>();
		lbl.text = "v." + Format(GameConfig.version);
	}

	/// <summary>
	/// Convert the integer-based date into a more readable format.
	/// </summary>

	static public string Format (int version)
	{
		string s = version.ToString();
		int length = s.Length;

		// Only seven-digit values are split, e.g. 1406152 becomes 2014-06-15.2; any other length
		// is returned unchanged.
		if (length == 7)
		{
			string text = "20" + s.Substring(0, 2);  // Year
			text += "-" + s.Substring(2, 2);		  // Month
			text += "-" + s.Substring(4, 2);		  // Day
			text += "." + s[6];						  // Edition
			return text;
		}
		return version.ToString();
	}
}
