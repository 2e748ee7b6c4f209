using UnityEngine;

/// <summary>
/// A cell of the pathfinding grid.
/// </summary>

public class PFNode
{
	/// <summary>
	/// Grid coordinates.
	/// </summary>

	public int x, y;

	/// <summary>
	/// World position of the cell's centre, at the terrain's height.
	/// </summary>

	public Vector3 pos;

	/// <summary>
	/// Lowest and highest terrain height within the cell.
	/// </summary>

	public float minHeight, maxHeight;

	public bool isValid = false;
	public bool isReachable = false;

	/// <summary>
	/// Number of obstacles over this cell.
	/// </summary>

	public int blockers = 0;

	// A* state
	public bool isActive = false;
	public bool isOpen = false;
	public int cost = 0;
	public int estimate = 0;
	public int total = 0;
	public PFNode previous;

	public PFNode (int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Whether the cell lies within the height range: its centre's height with the simple check, its whole extent otherwise.
	/// </summary>

	public bool IsWithinHeightRange (float min, float max, bool simple = false)
	{
		if (simple) return pos.y >= min && pos.y <= max;
		return minHeight >= min && maxHeight <= max;
	}

	/// <summary>
	/// Clear the A* state.
	/// </summary>

	public void Reset ()
	{
		isActive = false;
		isOpen = false;
		cost = 0;
		estimate = 0;
		total = 0;
		previous = null;
	}

	/// <summary>
	/// Squared grid distance to the other node.
	/// </summary>

	public int SqrDistance (PFNode node)
	{
		int dx = node.x - x;
		int dy = node.y - y;
		return dx * dx + dy * dy;
	}
}
