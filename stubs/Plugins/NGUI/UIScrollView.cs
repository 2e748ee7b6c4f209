// Stand-in for NGUI's UIScrollView: a scrollable area (nothing scrolls here).
using UnityEngine;

/// <summary>
/// Scroll view.
/// </summary>

public class UIScrollView : MonoBehaviour
{
	/// <summary>
	/// Move the content back within bounds. Nothing is laid out, so nothing moves.
	/// </summary>

	public bool RestrictWithinBounds (bool instant) { return false; }
}
