// Stand-in for NGUI's UITextList: paragraphs shown in a label, newest last.
using UnityEngine;

/// <summary>
/// Text list: keeps the last paragraphs and shows them in its label (on the same object by default).
/// Works while inactive.
/// </summary>

public class UITextList : MonoBehaviour
{
	/// <summary>
	/// Label showing the paragraphs.
	/// </summary>

	public UILabel textLabel;

	/// <summary>
	/// Paragraphs kept.
	/// </summary>

	public int paragraphHistory = 100;

	[System.NonSerialized] public BetterList<string> paragraphs = new BetterList<string>();

	/// <summary>
	/// Add a paragraph.
	/// </summary>

	public void Add (string text)
	{
		paragraphs.Add(text);
		while (paragraphs.size > paragraphHistory && paragraphs.size > 0) paragraphs.RemoveAt(0);
		Rebuild();
	}

	/// <summary>
	/// Remove every paragraph.
	/// </summary>

	public void Clear ()
	{
		paragraphs.Clear();
		Rebuild();
	}

	void Rebuild ()
	{
		if (textLabel == null) textLabel = GetComponent<UILabel>();
		if (textLabel != null) textLabel.text = string.Join("\n", paragraphs.ToArray());
	}
}
