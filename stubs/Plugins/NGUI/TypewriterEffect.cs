// Stand-in for NGUI's TypewriterEffect: reveals a label's text over time (the full text is always kept here).
using UnityEngine;

/// <summary>
/// Typewriter effect. The label keeps its whole text; this only tracks whether the effect is running.
/// </summary>

public class TypewriterEffect : MonoBehaviour
{
	/// <summary>
	/// Characters per second.
	/// </summary>

	public int charsPerSecond = 20;

	float mEnd = 0f;

	/// <summary>
	/// Whether the text is still being revealed.
	/// </summary>

	public bool isActive { get { return Time.time < mEnd; } }

	/// <summary>
	/// Start revealing the label's text again.
	/// </summary>

	public void ResetToBeginning ()
	{
		UILabel lbl = GetComponent<UILabel>();
		int len = (lbl != null) ? NGUIText.StripSymbols(lbl.text).Length : 0;
		mEnd = Time.time + len / (float)Mathf.Max(1, charsPerSecond);
	}

	/// <summary>
	/// Reveal the whole text now.
	/// </summary>

	public void Finish () { mEnd = 0f; }
}
