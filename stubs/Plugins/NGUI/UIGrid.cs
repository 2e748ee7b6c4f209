// Stand-in for NGUI's UIGrid: lays its active children out in rows and columns.
using UnityEngine;

/// <summary>
/// Grid layout of the children, in child order.
/// </summary>

public class UIGrid : MonoBehaviour
{
	/// <summary>
	/// Direction the children are placed in.
	/// </summary>

	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine = 0;
	public bool hideInactive = true;

	void Start () { Reposition(); }

	/// <summary>
	/// Place the children: along the arrangement, wrapping after maxPerLine; x grows right, y grows down.
	/// </summary>

	public void Reposition ()
	{
		Transform t = transform;
		int x = 0;
		int y = 0;

		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (hideInactive && !child.gameObject.activeSelf) continue;

			float depth = child.localPosition.z;
			child.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
