// Stand-in for NGUI's EnvelopContent: sizes the widget to wrap the widgets under a target.
using UnityEngine;

/// <summary>
/// Resizes this widget to wrap the content widgets plus padding.
/// </summary>

public class EnvelopContent : MonoBehaviour
{
	public Transform targetRoot;
	public int padLeft = 0;
	public int padRight = 0;
	public int padBottom = 0;
	public int padTop = 0;

	/// <summary>
	/// Resize to the widest and tallest visible widget under the target.
	/// </summary>

	public void Execute ()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null || targetRoot == null) return;

		int width = 0;
		int height = 0;

		foreach (UIWidget c in targetRoot.GetComponentsInChildren<UIWidget>())
		{
			if (c == w) continue;
			UILabel lbl = c as UILabel;
			Vector2 size = (lbl != null) ? lbl.printedSize : new Vector2(c.width, c.height);
			width = Mathf.Max(width, Mathf.CeilToInt(size.x));
			height = Mathf.Max(height, Mathf.CeilToInt(size.y));
		}
		w.width = width + padLeft + padRight;
		w.height = height + padBottom + padTop;
	}
}
