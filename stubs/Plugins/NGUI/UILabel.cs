// Stand-in for NGUI's UILabel: a text widget (text with NGUI markup kept as set).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text widget. Keeps its text and style; nothing is drawn.
/// </summary>

public class UILabel : UIWidget
{
	/// <summary>
	/// Text effect.
	/// </summary>

	public enum Effect { None, Shadow, Outline, Outline8 }

	/// <summary>
	/// What happens when the text does not fit.
	/// </summary>

	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	static List<UILabel> mList = new List<UILabel>();

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;

	public UIFont bitmapFont;
	public Object ambigiousFont;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public int spacingY = 0;
	public NGUIText.SymbolStyle symbolStyle = NGUIText.SymbolStyle.Normal;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;

	/// <summary>
	/// Label text, markup included.
	/// </summary>

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>
	/// Font size in pixels.
	/// </summary>

	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }

	/// <summary>
	/// Size of the printed text, estimated from the longest line and the line count.
	/// </summary>

	public Vector2 printedSize
	{
		get
		{
			string[] lines = NGUIText.StripSymbols(mText).Split('\n');
			int longest = 0;
			foreach (string s in lines) longest = Mathf.Max(longest, s.Length);
			return new Vector2(longest * mFontSize * 0.5f, lines.Length * (mFontSize + spacingY));
		}
	}

	/// <summary>
	/// Resize to the text where the overflow method asks for it.
	/// </summary>

	public void ProcessText ()
	{
		Vector2 size = printedSize;
		if (overflowMethod == Overflow.ResizeFreely) width = Mathf.CeilToInt(size.x);
		if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight) height = Mathf.CeilToInt(size.y);
	}

	/// <summary>
	/// The url of the link under the position. Without layout this is the last [url=] link in the text
	/// (the newest line of a text list), or null when there is none.
	/// </summary>

	public string GetUrlAtPosition (Vector3 worldPos)
	{
		int i = mText.LastIndexOf("[url=");
		if (i < 0) return null;
		int end = mText.IndexOf(']', i);
		return (end < 0) ? null : mText.Substring(i + 5, end - i - 5);
	}

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	/// <summary>
	/// Text (markup removed) of every label that would be seen, in the order they were enabled.
	/// </summary>

	static public List<string> GetVisibleTexts ()
	{
		List<string> texts = new List<string>();

		foreach (UILabel lbl in mList)
		{
			if (lbl == null || !lbl.isVisible) continue;
			string s = NGUIText.StripSymbols(lbl.mText);
			if (!string.IsNullOrEmpty(s)) texts.Add(s);
		}
		return texts;
	}
}
