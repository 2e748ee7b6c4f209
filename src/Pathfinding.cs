using UnityEngine;
using System.Threading;

/// <summary>
/// Generic Pathfinding implementation, completely abstracted from the logic that uses it.
/// </summary>

[AddComponentMenu("Common/Pathfinding")]
public class Pathfinding : MonoBehaviour
{
	static public Pathfinding instance;

	BetterList<PFQuery> mUnused = new BetterList<PFQuery>();
	BetterList<PFQuery> mWaiting = new BetterList<PFQuery>();
	BetterList<PFQuery> mFinished = new BetterList<PFQuery>();
	BetterList<PFNode> mOpen = new BetterList<PFNode>();
	BetterList<PFNode> mClosed = new BetterList<PFNode>();

	/// <summary>
	/// Whether this pathfinding object should be set as the global instance.
	/// </summary>

	public bool globalPathfinding = false;

	public bool showNodes = false;

	/// <summary>
	/// Which layers will block the path.
	/// </summary>

	public LayerMask layerMask = -1;
	
	/// <summary>
	/// Size of the map. Should be as small as possible for better performance.
	/// </summary>

	public Vector2 size = new Vector2(40, 40);

	/// <summary>
	/// Space between grid positions. The greater values help to speed up pathfinding execution.
	/// </summary>

	public int spacing = 3;

	/// <summary>
	/// Set this to false if you don't want to use diagonal means to get to the path. Diagonal movement incurs a slight performance penalty.
	/// </summary>

	public bool diagonalMovement = true;

	/// <summary>
	/// Used for the advanced pathfinding: Starting point. This is the ground position where the non-patrolling objects originate from.
	/// </summary>

	public Vector3 startingPos = Vector3.zero;

	/// <summary>
	/// Minimum height that units can reach.
	/// </summary>

	public float reachableMinHeight = float.MinValue;

	/// <summary>
	/// Maximum height that units can reach.
	/// </summary>

	public float reachableMaxHeight = float.MaxValue;

	int mCountX = 0;
	int mCountY = 0;
	PFNode[,] mNodes = null;
	Vector2 mHalfSize = Vector2.zero;
	PFNode mStart = null;
	PFNode mEnd = null;
	bool mQueriesWaiting = false;
	bool mQueriesReady = false;
	bool mGenerate = false;
	Vector3 cachedPosition = Vector3.zero;

	// Terrain object and cached terrain offset
	Terrain mTerrain = null;
	bool mHasTerrain = false;
	float mTerrainOffset = 0f;

	// Whether the grid is currently simple and nodes are not subject to fancy height restrictions
	[System.NonSerialized] bool mSimple = true;
	
	// Shared lock object
	public static object mLock = 0;

	// Thread responsible for queries
	Thread mThread;

	/// <summary>
	/// Whether the grid is valid to use.
	/// </summary>

	public bool isValid { get { return mNodes != null && mNodes.Length > 0; } }

	/// <summary>
	/// Whether the grid is fully enclosed.
	/// </summary>

	public bool isEnclosed
	{
		get
		{
			int x = mCountX - 1;
			int y = mCountY - 1;

			for (int i = 0; i < x; ++i)
			{
				if (mNodes[i, 0].isValid) return false;
				if (mNodes[i, y].isValid) return false;
			}

			for (int i = 0; i < y; ++i)
			{
				if (mNodes[0, i].isValid) return false;
				if (mNodes[x, i].isValid) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Invalidate the grid, causing it to be regenerated on its next use.
	/// </summary>

	public void Invalidate () { mGenerate = true; }

	/// <summary>
	/// Set the simple grid using the supplied states.
	/// </summary>

	public void SetGrid (bool[,] states)
	{
		lock (mLock)
		{
			spacing = 1;
			mHalfSize = Vector2.zero;

			// Remember the grid array size
			mCountX = states.GetLength(0);
			mCountY = states.GetLength(1);
			mNodes = new PFNode[mCountX, mCountY];
			mGenerate = false;

			// Fill in the grid
			for (int x = 0; x < mCountX; ++x)
			{
				for (int y = 0; y < mCountY; ++y)
				{
					PFNode node = new PFNode(x, y);
					node.pos = new Vector3(x, 0f, y);
					node.minHeight = 0f;
					node.maxHeight = 0f;
					node.isValid = states[x, y];
					mNodes[x, y] = node;
				}
			}
		}
	}

	/// <summary>
	/// You can force-regenerate the grid using a context menu.
	/// </summary>

	[ContextMenu("Regenerate")]
	public void GenerateGrid () { Generate(mSimple); }

	/// <summary>
	/// Regenerate the grid using either the simple method or the advanced one, which provides a moving start and has restrictions on height.
	/// </summary>

	public void Generate (bool simple)
	{
		mGenerate = false;
		cachedPosition = transform.position;
		mTerrain = ZoneCreator.terrain;

		if (mTerrain != null)
		{
			mHasTerrain = true;
			mTerrainOffset = mTerrain.transform.position.y;
		}
		else mHasTerrain = false;

		lock (mLock)
		{
			if (simple) InternalGenerateSimple();
			else InternalGenerateAdvanced(startingPos);
			mGenerate = false;
		}
	}

#region Generation and seeding
	/// <summary>
	/// Using the simple method means that the entire grid is centered on the pathfinding object.
	/// </summary>

	void InternalGenerateSimple ()
	{
		mSimple = true;
		mHalfSize = size * 0.5f;

		mCountX = Mathf.RoundToInt(size.x / spacing);
		mCountY = Mathf.RoundToInt(size.y / spacing);
		mNodes = new PFNode[mCountX, mCountY];

		// Start from the lower-left corner
		Vector3 cornerPos = cachedPosition;
		cornerPos.x -= mHalfSize.x;
		cornerPos.z -= mHalfSize.y;
		float cachedZ = cornerPos.z;

		for (int x = 0; x < mCountX; ++x)
		{
			for (int y = 0; y < mCountY; ++y)
			{
				PFNode node = new PFNode(x, y);
				node.pos = cornerPos;
				ValidateNode(node);
				mNodes[x, y] = node;
				cornerPos.z += spacing;
			}
			cornerPos.x += spacing;
			cornerPos.z = cachedZ;
		}
	}

	bool ValidateNode (PFNode node)
	{
		float hs = spacing * 0.5f;

		if (mHasTerrain)
		{
			node.pos.y = mTerrain.SampleHeight(node.pos) + mTerrainOffset;
			node.minHeight = node.pos.y;
			node.maxHeight = node.pos.y;

			if (Physics.CheckSphere(node.pos, hs, layerMask))
			{
				node.isValid = false;
				return false;
			}
		}
		else
		{
			node.maxHeight = float.MinValue;
			node.minHeight = float.MaxValue;
		}

		node.isValid = true;

		// Is the node blocked at all 
		float lx = node.pos.x - hs;
		float lz = node.pos.z - hs;
		int steps = spacing + 1;
		Vector3 p = new Vector3(0f, 15f, 0f);

		for (int x = 0; x < steps; ++x)
		{
			float nx = lx + x;

			for (int y = 0; y < steps; ++y)
			{
				float nz = lz + y;

				p.x = nx;
				p.z = nz;

				if (mHasTerrain)
				{
					// Determine the height of the ground
					float h = mTerrain.SampleHeight(p) + mTerrainOffset;
					node.minHeight = Mathf.Min(node.minHeight, h);
					node.maxHeight = Mathf.Max(node.maxHeight, h);
				}
				else
				{
					RaycastHit hit;

					// Determine the height of the ground
					if (Physics.Raycast(p, Vector3.down, out hit, 25f, layerMask))
					{
						float h = hit.point.y;
						node.minHeight = Mathf.Min(node.minHeight, h);
						node.maxHeight = Mathf.Max(node.maxHeight, h);
						node.isValid = false;
					}
				}
			}
		}
		return node.isValid;
	}

	/// <summary>
	/// Using the advanced method means that the pathfinding grid will "cover" the given origin, and all valid cells reachable from it (within the reachable height range) will be marked fit for use.
	/// </summary>

	void InternalGenerateAdvanced (Vector3 origin)
	{
		mSimple = false;
		mHalfSize = size * 0.5f;

		mCountX = Mathf.RoundToInt(size.x / spacing);
		mCountY = Mathf.RoundToInt(size.y / spacing);
		mNodes = new PFNode[mCountX, mCountY];

		// Start from the lower-left corner
		Vector3 cornerPos = cachedPosition;
		cornerPos.x -= mHalfSize.x;
		cornerPos.z -= mHalfSize.y;
		float cachedZ = cornerPos.z;

		for (int x = 0; x < mCountX; ++x)
		{
			for (int y = 0; y < mCountY; ++y)
			{
				PFNode node = new PFNode(x, y);
				node.pos = cornerPos;
				node.isReachable = false;
				ValidateNode(node);
				mNodes[x, y] = node;
				cornerPos.z += spacing;
			}
			cornerPos.x += spacing;
			cornerPos.z = cachedZ;
		}

		bool isValid = false;

		// Determine the final starting position
		bool canBeReached;
		PFNode closestNode = FindNodeInternal(origin, float.MinValue, -2f, out canBeReached, true, false, true);
		if (closestNode != null) origin = closestNode.pos;
		startingPos = origin;

		// Initial node the spreading starts from
		int startX = Mathf.RoundToInt((origin.x - cachedPosition.x + mHalfSize.x) / spacing);
		int startY = Mathf.RoundToInt((origin.z - cachedPosition.z + mHalfSize.y) / spacing);
		startX = Mathf.Clamp(startX, 0, mCountX - 1);
		startY = Mathf.Clamp(startY, 0, mCountY - 1);

		PFNode startNode = mNodes[startX, startY];
		ValidateNode(startNode);
		mOpen.Add(startNode);

		for (; ; )
		{
			if (mOpen.size == 0) break;
			PFNode node = mOpen.buffer[0];
			mOpen.RemoveAt(0);
			mClosed.Add(node);
			node.isOpen = false;

			int atX = node.x;
			int atY = node.y;

			// Process each node around the current one
			int xmin = atX - 1;
			int ymin = atY - 1;
			int xmax = atX + 2;
			int ymax = atY + 2;

			for (int y = ymin; y < ymax; ++y)
			{
				for (int x = xmin; x < xmax; ++x)
				{
					if (x == atX && y == atY) continue;
					if (x < 0 || y < 0 || x >= mCountX || y >= mCountY) continue;

					PFNode nd = mNodes[x, y];
					
					if (!nd.isActive)
					{
						// Check reachability only if it wasn't tested before
						if (nd.isValid && nd.IsWithinHeightRange(reachableMinHeight, reachableMaxHeight))
						{
							isValid = true;
							nd.isReachable = true;
							nd.isActive = true;
							nd.isOpen = true;
							mOpen.Add(nd);
						}
						else if (!isValid)
						{
							isValid = nd.isValid;
							nd.isReachable = false;
							nd.isActive = true;
							nd.isOpen = true;
							mOpen.Add(nd);
						}
					}
				}
			}
		}
	}
#endregion

	/// <summary>
	/// Get the node at the specified grid coordinates.
	/// </summary>

	public PFNode GetNode (int x, int y)
	{
		if (mGenerate) GenerateGrid();
		if (x < 0 || x >= mCountX) return null;
		if (y < 0 || y >= mCountY) return null;
		return mNodes[x, y];
	}

	/// <summary>
	/// Find the closest node on the simple grid using the specified 3D coordinates.
	/// </summary>

	public PFNode GetClosestNode (Vector3 pos)
	{
		if (mGenerate) GenerateGrid();
		int x = Mathf.RoundToInt((pos.x - cachedPosition.x + mHalfSize.x) / spacing);
		int y = Mathf.RoundToInt((pos.z - cachedPosition.z + mHalfSize.y) / spacing);
		x = Mathf.Clamp(x, 0, mCountX - 1);
		y = Mathf.Clamp(y, 0, mCountY - 1);
		return mNodes[x, y];
	}

	/// <summary>
	/// Find the closest node on the simple grid using the specified horizontal coordinates.
	/// </summary>

	public PFNode GetClosestNode (float x, float y)
	{
		if (mGenerate) GenerateGrid();
		int ix = Mathf.RoundToInt((x - cachedPosition.x + mHalfSize.x) / spacing);
		int iy = Mathf.RoundToInt((y - cachedPosition.z + mHalfSize.y) / spacing);
		ix = Mathf.Clamp(ix, 0, mCountX - 1);
		iy = Mathf.Clamp(iy, 0, mCountY - 1);
		return (mNodes != null) ? mNodes[ix, iy] : null;
	}

	/// <summary>
	/// Find the closest valid node on a simple grid.
	/// </summary>

	public PFNode FindClosestValidNode (Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck = false, bool mustBeReachable = false, bool ignoreObstacles = false)
	{
		if (mGenerate) GenerateGrid();
		lock (mLock)
		{
			bool isOk;
			return FindNodeInternal(pos, minHeight, maxHeight, out isOk, simpleHeightCheck, mustBeReachable, ignoreObstacles);
		}
	}

	/// <summary>
	/// Find the closest passable node on a simple grid.
	/// </summary>

	public PFNode FindClosestPassableNode (Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck = false, bool mustBeReachable = false, bool ignoreObstacles = false)
	{
		if (mGenerate) GenerateGrid();
		lock (mLock)
		{
			bool isOk;
			PFNode node = FindNodeInternal(pos, minHeight, maxHeight, out isOk, simpleHeightCheck, mustBeReachable, ignoreObstacles);
			return isOk ? node : null;
		}
	}

	/// <summary>
	/// Find the closest node directly on the grid.
	/// </summary>

	PFNode FindNodeInternal (Vector3 pos, float minHeight, float maxHeight, out bool isPassable, bool simpleHeightCheck, bool reachable, bool ignoreObstacles)
	{
		// No valid nodes to begin with
		if (mNodes == null || mNodes.Length == 0)
		{
			isPassable = false;
			return null;
		}

		// In order to do a quick check we need to convert the position into a relative one
		pos.x += mHalfSize.x - cachedPosition.x;
		pos.z += mHalfSize.y - cachedPosition.z;

		// Now figure out the offset within the grid
		int nx = Mathf.RoundToInt(pos.x / spacing);
		int ny = Mathf.RoundToInt(pos.z / spacing);

		int cx = Mathf.Clamp(nx, 0, mCountX - 1);
		int cy = Mathf.Clamp(ny, 0, mCountY - 1);

		// The closest node from this position
		PFNode node = mNodes[cx, cy];

		// Is this node passable?
		bool checkHeight = (minHeight != float.MinValue || maxHeight != float.MaxValue);
		isPassable = (node.isValid && (ignoreObstacles || node.blockers == 0) && (!reachable || node.isReachable));

		if (isPassable)
		{
			// If no height-based checks are needed, stop right there
			if (!checkHeight) return node;

			// If the node is within reach, stop here
			if (node.IsWithinHeightRange(minHeight, maxHeight, simpleHeightCheck)) return node;
		}

		// If this node is not passable, search the immediate neighbors as they are closest to it
		PFNode found = null;

		// Try beginning with a small box and increasing the size every iteration
		for (int radius = 1; radius < 30 && found == null; ++radius)
		{
			int xmin = cx - radius;
			int ymin = cy - radius;
			int xmax = cx + radius + 1;
			int ymax = cy + radius + 1;

			int closestSqr = int.MaxValue;

			for (int y = ymin; y < ymax; ++y)
			{
				for (int x = xmin; x < xmax; ++x)
				{
					if (x < 0 || y < 0 || x >= mCountX || y >= mCountY) continue;

					PFNode p = mNodes[x, y];
					if (!p.isValid) continue;
					if (!ignoreObstacles && p.blockers != 0) continue;
					if (reachable && !p.isReachable) continue;

					if (!checkHeight || p.IsWithinHeightRange(minHeight, maxHeight, simpleHeightCheck))
					{
						int dx = p.x - nx;
						int dy = p.y - ny;
						int distSqr = dx * dx + dy * dy;

						if (distSqr < closestSqr)
						{
							found = p;
							closestSqr = distSqr;
						}
					}
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Threaded processing of waiting queries.
	/// </summary>

	void ThreadUpdate ()
	{
		for (;;)
		{
			if (mQueriesWaiting && !mGenerate && mNodes != null && mNodes.Length > 0)
			{
				PFQuery query = null;

				lock (mWaiting)
				{
					query = mWaiting[0];
					mWaiting.RemoveAt(0);
					mQueriesWaiting = (mWaiting.size > 0);
				}

				try
				{
					ExecuteQuery(query);
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Pathfinding.ThreadUpdate: " + ex.Message + "\n" + ex.StackTrace);
				}
			}
			Thread.Sleep(1);
		}
	}

	/// <summary>
	/// Find a quick path between 2 points.
	/// </summary>

	public void ExecuteQuery (PFQuery q)
	{
		lock (mLock)
		{
			if (q == null) return;
			if (q.onStart != null) q.onStart(true);

			bool fromInReach;
			bool toInReach;

			mStart = FindNodeInternal(q.start, q.minHeight, q.maxHeight, out fromInReach, q.simpleHeightCheck, q.reachableCheck, q.ignoreObstacles);
			mEnd = FindNodeInternal(q.end, q.minHeight, q.maxHeight, out toInReach, q.simpleHeightCheck, q.reachableCheck, q.ignoreObstacles);

			mOpen.Clear();
			mClosed.Clear();
			q.Clear();

			if (mStart == null || mEnd == null || mStart == mEnd)
			{
				if (q.onStart != null) q.onStart(false);
				lock (mFinished) { mFinished.Add(q); mQueriesReady = true; }
				return;
			}

			for (int x = 0; x < mCountX; ++x)
			{
				for (int y = 0; y < mCountY; ++y)
				{
					mNodes[x, y].Reset();
				}
			}

			// Starting and finish line
			mStart.estimate = GetOverestimate(mStart.x, mStart.y, mEnd.x, mEnd.y);
			mStart.total = mStart.cost + mStart.estimate;
			mStart.isActive = true;
			mStart.isOpen = true;
			mOpen.Add(mStart);

			for (;;)
			{
				if (mOpen.size == 0)
				{
					// No path could be found. Determine what would be reachable and how close we are to it.
					TraceIncompletePath(q);
					break;
				}

				PFNode node = mOpen.buffer[0];
				mOpen.RemoveAt(0);
				mClosed.Add(node);
				node.isOpen = false;

				int atX = node.x;
				int atY = node.y;

				// Process each node around the current one
				int xmin = atX - 1;
				int ymin = atY - 1;
				int xmax = atX + 2;
				int ymax = atY + 2;

				for (int y = ymin; y < ymax; ++y)
				{
					for (int x = xmin; x < xmax; ++x)
					{
						if (x == atX && y == atY) continue;
						if (x < 0 || y < 0 || x >= mCountX || y >= mCountY) continue;
						
						if (!diagonalMovement)
						{
							if (x == xmin && (y == ymin || y + 1 == ymax)) continue;
							if (x + 1 == xmax && (y == ymin || y + 1 == ymax)) continue;
						}

						PFNode nd = mNodes[x, y];

						if (!nd.isValid) continue;
						if (!q.ignoreObstacles && nd.blockers != 0) continue;
						if (!nd.IsWithinHeightRange(q.minHeight, q.maxHeight, q.simpleHeightCheck)) continue;

						// If we are moving diagonally, score is higher
						bool diag = (x != atX && y != atY);
						int score = diag ? 14 : 10;

						if (nd.isActive)
						{
							// Already processed node
							int tScore = (nd.cost + score);

							if (tScore < node.cost)
							{
								node.previous = nd;
								node.cost = tScore;
								node.total = node.cost + node.estimate;
							}
						}
						else
						{
							// Estimate = 14 * shortestDiagonalSteps + 10 * linearSteps
							nd.previous = node;
							nd.cost = node.cost + score;
							nd.estimate = GetOverestimate(nd.x, nd.y, mEnd.x, mEnd.y);
							nd.total = nd.cost + nd.estimate;
							nd.isActive = true;
							nd.isOpen = true;
							Insert(nd);

							// Best path found so far
							if (nd == mEnd)
							{
								TracePath(q, mEnd, fromInReach && toInReach);
								if (q.onStart != null) q.onStart(false);
								return;
							}
						}
					}
				}
			}

			if (q.onStart != null) q.onStart(false);
		}
	}

	/// <summary>
	/// Add a node to its proper place within the open list.
	/// </summary>

	void Insert (PFNode near)
	{
		if (mOpen.size == 0)
		{
			mOpen.Add(near);
			return;
		}

		for (int i = 0; i < mOpen.size; ++i)
		{
			PFNode node = mOpen.buffer[i];

			if (node.total > near.total)
			{
				mOpen.Insert(i, near);
				return;
			}
		}
		mOpen.Add(near);
	}

	/// <summary>
	/// Trace the path from the end back to the beginning, filling in the passed query object.
	/// </summary>

	void TracePath (PFQuery q, PFNode node, bool canReachTarget)
	{
		PFNode atNode = node;
		q.Clear();
		q.canReachTarget = canReachTarget;

		while (atNode != null && q.AddNode(atNode))
		{
			atNode = atNode.previous;
		}
		lock (mFinished) { mFinished.Add(q); mQueriesReady = true; }
	}

	/// <summary>
	/// Determine the point in the closed list that's the closest to reaching the end point.
	/// </summary>

	void TraceIncompletePath (PFQuery q)
	{
		int id = 0;
		int minSqr = mEnd.SqrDistance(mClosed.buffer[0]);

		for (int i = 1; i < mClosed.size; ++i)
		{
			int dist = mEnd.SqrDistance(mClosed.buffer[i]);
			if (dist >= minSqr) continue;
			id = i;
			minSqr = dist;
		}
		TracePath(q, mClosed[id], false);
	}

	/// <summary>
	/// Convenience function that lets you find an immediate path.
	/// </summary>

	public PFQuery ExecuteQuery (int sx, int sy, int fx, int fy, PFQuery.OnStartCallback onStart = null,
		PFQuery.OnPathCallback callback = null, bool ignoreObstacles = false)
	{
		Vector3 from = new Vector3(sx, 0f, sy);
		Vector3 to = new Vector3(fx, 0f, fy);
		return NewQuery(true, from, to, float.MinValue, float.MaxValue, onStart, callback, ignoreObstacles);
	}

	/// <summary>
	/// Convenience function that lets you find an immediate path.
	/// </summary>

	public PFQuery ExecuteQuery (Vector3 from, Vector3 to, float minHeight = float.MinValue,
		float maxHeight = float.MaxValue, PFQuery.OnStartCallback onStart = null, PFQuery.OnPathCallback callback = null, bool ignoreObstacles = false)
	{
		return NewQuery(true, from, to, minHeight, maxHeight, onStart, callback, ignoreObstacles);
	}

	/// <summary>
	/// Create a new query to be executed next update.
	/// </summary>

	public PFQuery CreateQuery (Vector3 start, Vector3 end, float minHeight = float.MinValue, float maxHeight = float.MaxValue, PFQuery.OnStartCallback onStart = null,
		PFQuery.OnPathCallback callback = null, bool ignoreObstacles = false)
	{
		if (callback == null)
		{
			Debug.LogError("You must specify a callback to execute on finish", this);
			return null;
		}
		return NewQuery(false, start, end, minHeight, maxHeight, onStart, callback, ignoreObstacles);
	}

	/// <summary>
	/// Create a new query and optionally add it to the waiting list.
	/// </summary>

	PFQuery NewQuery (bool instant, Vector3 start, Vector3 end, float minHeight, float maxHeight, PFQuery.OnStartCallback onStart, PFQuery.OnPathCallback callback, bool ignoreObstacles)
	{
		if (!enabled)
		{
			Debug.LogError("Pathfinding query will fail -- Pathfinding is currently disabled.", this);
			return null;
		}

		// Create a new query
		PFQuery q = null;

		if (mUnused.size > 0)
		{
			q = mUnused[mUnused.size - 1];
			q.Clear();
			mUnused.RemoveAt(mUnused.size - 1);
		}
		else q = new PFQuery(mHalfSize, spacing, cachedPosition);

		q.start = start;
		q.end = end;
		q.minHeight = minHeight;
		q.maxHeight = maxHeight;
		q.onStart = onStart;
		q.callback = callback;
		q.ignoreObstacles = ignoreObstacles;
		q.simpleHeightCheck = false;

		if (instant)
		{
			if (mGenerate) GenerateGrid();
			ExecuteQuery(q);
		}
		else
		{
			lock (mWaiting) { mWaiting.Add(q); mQueriesWaiting = true; }
			if (mThread == null) { mThread = new Thread(ThreadUpdate); mThread.Start(); }
		}
		return q;
	}

	/// <summary>
	/// Recycle this query.
	/// </summary>

	public void RecycleQuery (PFQuery query)
	{
		query.Clear();
		mUnused.Add(query);
	}

	/// <summary>
	/// Thread-safe query recycling.
	/// </summary>

	public void RecycleQueryThreadSafe (PFQuery query)
	{
		lock (mLock) { query.Clear(); mUnused.Add(query); }
	}

	/// <summary>
	/// A blend of heuristics used to optimize the path
	/// </summary>

	static public int GetEstimate (int sx, int sy, int fx, int fy)
	{
		int dx = Mathf.Abs(sx - fx);
		int dy = Mathf.Abs(sy - fy);
		return (dx > dy) ? (14 * dy + 10 * (dx - dy)) : (14 * dx + 10 * (dy - dx));
	}

	public int GetOverestimate (int sx, int sy, int fx, int fy)
	{
		int dx = Mathf.Abs(sx - fx);
		int dy = Mathf.Abs(sy - fy);
		int h = (dx > dy) ? (14 * dy + 10 * (dx - dy)) : (14 * dx + 10 * (dy - dx));
		return h << 1;
	}

	/// <summary>
	/// Keep track of the global instance.
	/// </summary>

	void OnEnable ()
	{
		if (globalPathfinding) instance = this;
	}

	/// <summary>
	/// Remove the global instance.
	/// </summary>

	void OnDisable ()
	{
		if (mThread != null) { mThread.Abort(); mThread = null; }
		if (instance == this) instance = null;
	}

	/// <summary>
	/// Regenerate the grid on demand and notify finished queries.
	/// </summary>

	void Update ()
	{
		// Re-generate the grid on demand
		if (mGenerate)
		{
			if (ZoneCreator.terrain == null) return;
			GenerateGrid();
		}

		// Check finished queries
		if (mQueriesReady)
		{
			lock (mFinished)
			{
				while (mFinished.size > 0)
				{
					int id = mFinished.size - 1;
					PFQuery q = mFinished.buffer[id];
					mFinished.RemoveAt(id);
					if (q.callback != null) q.callback(q);
				}
			}
		}
	}
}
