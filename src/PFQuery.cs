using UnityEngine;
using TNet;

/// <summary>
/// A path request and its result: the path's nodes, from the start to the end.
/// </summary>

public class PFQuery
{
	public delegate void OnStartCallback (bool active);
	public delegate void OnPathCallback (PFQuery q);

	public Vector3 start;
	public Vector3 end;
	public float minHeight = float.MinValue;
	public float maxHeight = float.MaxValue;
	public bool ignoreObstacles = false;
	public bool simpleHeightCheck = false;
	public bool reachableCheck = false;

	/// <summary>
	/// Whether the path leads all the way to the end.
	/// </summary>

	public bool canReachTarget = false;

	/// <summary>
	/// Called with 'true' before the query runs and with 'false' after, on the thread that runs it.
	/// </summary>

	public OnStartCallback onStart;

	/// <summary>
	/// Called on the main thread when the path is ready.
	/// </summary>

	public OnPathCallback callback;

	List<PFNode> mNodes = new List<PFNode>();

	public PFQuery (Vector2 halfSize, int spacing, Vector3 origin) { }

	/// <summary>
	/// Number of nodes on the path.
	/// </summary>

	public int nodeCount { get { return mNodes.size; } }

	/// <summary>
	/// Remove the path.
	/// </summary>

	public void Clear ()
	{
		mNodes.Clear();
		canReachTarget = false;
	}

	/// <summary>
	/// Add a node. The path is traced from the end, so each node goes in front. Returns 'false' to stop
	/// tracing once the path loops back on itself.
	/// </summary>

	public bool AddNode (PFNode node)
	{
		if (mNodes.size > 0 && mNodes.Contains(node)) return false;
		mNodes.Insert(0, node);
		return true;
	}

	/// <summary>
	/// Node at the index: the first one for a negative index, null past the end.
	/// </summary>

	public PFNode GetNode (int index)
	{
		if (index < 0) index = 0;
		return (index < mNodes.size) ? mNodes[index] : null;
	}

	/// <summary>
	/// Index of the node closest to the position on the flat plane, or -1 if the path is empty.
	/// </summary>

	public int GetClosestIndex (Vector3 pos)
	{
		int best = -1;
		float min = float.MaxValue;

		for (int i = 0; i < mNodes.size; ++i)
		{
			float dist = GameTools.GetFlatSqrDistance(mNodes[i].pos, pos);

			if (dist < min)
			{
				min = dist;
				best = i;
			}
		}
		return best;
	}
}
