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
	[System.NonSerialized] bool mSuspended = false;
	[System.NonSerialized] bool mBlocking = true;
	[System.NonSerialized] PFNode mCenter;
	[System.NonSerialized] List<PFNode> mBlocked = new List<PFNode>();

	/// <summary>
	/// Whether the obstacle blocks its cells (a flying airship doesn't).
	/// </summary>

	public bool isActive
	{
		get { return mActive; }
		set { if (mActive != value) lock (Pathfinding.mLock) { mActive = value; UpdateBlocking(); } }
	}

	/// <summary>
	/// Stop blocking the cells while the owner's own path is found. Called under Pathfinding.mLock.
	/// </summary>

	public void Deactivate ()
	{
		mSuspended = true;
		UpdateBlocking();
	}

	/// <summary>
	/// Block the cells again after the owner's path was found. Called under Pathfinding.mLock.
	/// </summary>

	public void Reactivate ()
	{
		mSuspended = false;
		UpdateBlocking();
	}

	/// <summary>
	/// Raise or lower the blocked cells' counts to match the state.
	/// </summary>

	void UpdateBlocking ()
	{
		bool blocking = mActive && !mSuspended;
		if (blocking == mBlocking) return;
		mBlocking = blocking;
		int delta = blocking ? 1 : -1;
		for (int i = 0; i < mBlocked.size; ++i) mBlocked[i].blockers += delta;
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
					if (mBlocking) ++node.blockers;
				}
			}
		}
	}

	/// <summary>
	/// Release all blocked cells.
	/// </summary>

	void Clear ()
	{
		if (mBlocking) for (int i = 0; i < mBlocked.size; ++i) --mBlocked[i].blockers;
		mBlocked.Clear();
		mCenter = null;
	}

	void OnDisable ()
	{
		lock (Pathfinding.mLock) Clear();
	}
}
