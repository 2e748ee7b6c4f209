using UnityEngine;
using TNet;

/// <summary>
/// Marks the pathfinding cells under a moving object (a ship) as blocked, so that other paths go
/// around it. The owner deactivates it while its own path is being found.
/// </summary>

public class PFObstacle : MonoBehaviour
{
	/// <summary>
	/// Radius of the blocked area.
	/// </summary>

	public float radius = 2f;

	[System.NonSerialized] bool mActive = true;
	[System.NonSerialized] PFNode mCenter;
	[System.NonSerialized] List<PFNode> mBlocked = new List<PFNode>();

	/// <summary>
	/// Whether the obstacle currently blocks its cells.
	/// </summary>

	public bool isActive { get { return mActive; } }

	/// <summary>
	/// Stop blocking the cells. Called under Pathfinding.mLock.
	/// </summary>

	public void Deactivate ()
	{
		if (!mActive) return;
		mActive = false;
		for (int i = 0; i < mBlocked.size; ++i) --mBlocked[i].blockers;
	}

	/// <summary>
	/// Block the cells again. Called under Pathfinding.mLock.
	/// </summary>

	public void Reactivate ()
	{
		if (mActive) return;
		mActive = true;
		for (int i = 0; i < mBlocked.size; ++i) ++mBlocked[i].blockers;
	}

	/// <summary>
	/// Follow the object: block the cells within the radius of its current cell.
	/// </summary>

	void Update ()
	{
		var pf = Pathfinding.instance;
		if (pf == null || !pf.isValid) return;

		Vector3 pos = transform.position;
		PFNode center = pf.GetClosestNode(pos.x, pos.z);
		if (center == mCenter) return;

		lock (Pathfinding.mLock)
		{
			Clear();
			mCenter = center;
			if (center == null) return;

			int r = Mathf.CeilToInt(radius / pf.spacing);
			float sqr = radius * radius;

			for (int y = center.y - r; y <= center.y + r; ++y)
			{
				for (int x = center.x - r; x <= center.x + r; ++x)
				{
					PFNode node = pf.GetNode(x, y);
					if (node == null) continue;
					float dx = node.pos.x - pos.x;
					float dz = node.pos.z - pos.z;
					if (dx * dx + dz * dz > sqr && node != center) continue;
					mBlocked.Add(node);
					if (mActive) ++node.blockers;
				}
			}
		}
	}

	/// <summary>
	/// Release all blocked cells.
	/// </summary>

	void Clear ()
	{
		if (mActive) for (int i = 0; i < mBlocked.size; ++i) --mBlocked[i].blockers;
		mBlocked.Clear();
		mCenter = null;
	}

	void OnDisable ()
	{
		lock (Pathfinding.mLock) Clear();
	}
}
