// Stand-in for NGUI's NGUIText: colour encoding and markup helpers.
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Text helpers for NGUI markup.
/// </summary>

static public class NGUIText
{
	/// <summary>
	/// How emoticon symbols are drawn.
	/// </summary>

	public enum SymbolStyle { None, Normal, Colored }

	static Regex mMarkup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|url=[^\]]*|/url)\]");

	/// <summary>
	/// Colour as "rrggbb".
	/// </summary>

	static public string EncodeColor (Color c)
	{
		Color32 c32 = c;
		return c32.r.ToString("x2") + c32.g.ToString("x2") + c32.b.ToString("x2");
	}

	/// <summary>
	/// Text wrapped in a colour tag: "[rrggbb]text[-]".
	/// </summary>

	static public string EncodeColor (string text, Color c)
	{
		return "[" + EncodeColor(c) + "]" + text + "[-]";
	}

	/// <summary>
	/// Colour from six hex digits at the offset (opaque).
	/// </summary>

	static public Color ParseColor (string text, int offset)
	{
		int r = System.Convert.ToInt32(text.Substring(offset, 2), 16);
		int g = System.Convert.ToInt32(text.Substring(offset + 2, 2), 16);
		int b = System.Convert.ToInt32(text.Substring(offset + 4, 2), 16);
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// Text without its markup tags. Null stays null.
	/// </summary>

	static public string StripSymbols (string text)
	{
		return (text == null) ? null : mMarkup.Replace(text, "");
	}
}
