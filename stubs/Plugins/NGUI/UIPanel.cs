// Stand-in for NGUI's UIPanel: a group of widgets with its own alpha and depth.
using UnityEngine;

/// <summary>
/// Panel: alpha and depth for the widgets under it.
/// </summary>

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;

	/// <summary>
	/// Panel alpha.
	/// </summary>

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>
	/// Draw order.
	/// </summary>

	public int depth { get { return mDepth; } set { mDepth = value; } }
}
