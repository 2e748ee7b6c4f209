// Stand-in for NGUI's UIBasicSprite: the sprite draw type.
using UnityEngine;

/// <summary>
/// Base of sprite widgets.
/// </summary>

public abstract class UIBasicSprite : UIWidget
{
	/// <summary>
	/// How the sprite is drawn.
	/// </summary>

	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	[SerializeField] protected Type mType = Type.Simple;

	/// <summary>
	/// Draw type.
	/// </summary>

	public Type type { get { return mType; } set { mType = value; } }
}
