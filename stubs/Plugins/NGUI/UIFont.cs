// Stand-in for NGUI's UIFont: a bitmap font, of which only the size is used.
using UnityEngine;

/// <summary>
/// Bitmap font.
/// </summary>

public class UIFont : MonoBehaviour
{
	[SerializeField] int mSize = 16;

	/// <summary>
	/// Font size in pixels.
	/// </summary>

	public int defaultSize { get { return mSize; } set { mSize = value; } }
}
