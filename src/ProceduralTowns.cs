using UnityEngine;
using TNet;

/// <summary>
/// Uses A* pathfinding to automatically figure out where the towns should be. Town locations need to be close to other towns, land, and there needs to be a connection by sea.
/// </summary>

public class ProceduralTowns : MonoBehaviour
{
	public static ProceduralTowns instance;

	public LayerMask sphereCheckLayers = 1;
	public List<TownSpot> spots = new List<TownSpot>();

	bool mRebuild = false;
	List<int> mOpen = new List<int>();
	List<int> mClosed = new List<int>();

	/// <summary>
	/// Name of the prefab to create when a town should be created.
	/// </summary>

	public string prefabName
	{
		get
		{
			var clim = GameWorld.regionalClimate;

			switch (clim)
			{
				case ZoneData.Climate.Arctic:		return "Towns/Nordic";
				case ZoneData.Climate.Boreal:		return "Towns/Nordic";
				case ZoneData.Climate.Subarctic:	return "Towns/European";
				case ZoneData.Climate.Maritime:		return GameWorld.region == null || GameWorld.region.x <= 5 ? "Towns/European" : "Towns/Asian";
				case ZoneData.Climate.Mediterranean:return "Towns/Asian";
				case ZoneData.Climate.Subtropical:	return GameWorld.region == null || GameWorld.region.x >= 3 ? "Towns/Tropical" : "Towns/Asian";
				case ZoneData.Climate.Monsoon:		return "Towns/Tropical";
				case ZoneData.Climate.Savanna:		return "Towns/Middle Eastern";
				case ZoneData.Climate.Arid:			return "Towns/Middle Eastern";
			}
			return "Towns/European";
		}
	}

	void Awake ()
	{
		instance = this;
		ZoneCreator.onTerrainModified += InvalidateSpots;
	}

	void OnDestroy()
	{
		ZoneCreator.onTerrainModified -= InvalidateSpots;
		instance = null;
	}

	static public void InvalidateSpots ()
	{
		if (instance != null) instance.mRebuild = true;

		if (GameTown.list.size > 0)
		{
			// We're not going to need these anymore
			for (int i = 0; i < GameTown.list.size; ++i) GameTown.list[i].InvalidateSpots();
		}
	}

	[ContextMenu("Determine Spots")]
	public void DetermineSpots ()
	{
		mRebuild = false;
		spots.Clear();

		// Ensure that the pathfinding is valid
		if (!Pathfinding.instance.isValid) Pathfinding.instance.Generate(false);

		// Center the A* pathfinding map
		Vector3 center = Pathfinding.instance.transform.position;
		transform.position = center;

		// Figure out the boundaries
		int w = ZoneCreator.terrainSize;
		int h = ZoneCreator.terrainSize;

		PFNode nodeMin = Pathfinding.instance.GetClosestNode(center.x - w * 0.5f, center.z - h * 0.5f);
		PFNode nodeMax = Pathfinding.instance.GetClosestNode(center.x + w * 0.5f, center.z + h * 0.5f);

		int maxX = nodeMax.x;
		int maxY = nodeMax.y;

		// Iterate through valid locations
		for (int y = nodeMin.y; y < maxY; ++y)
		{
			for (int x = nodeMin.x; x < maxX; ++x)
			{
				// Grab the node
				var node = Pathfinding.instance.GetNode(x, y);

				// All calculations with previous town spots should be done first
				if (GameTown.IsCloseToTown(node.pos)) continue;

				// First set of conditions are reasonably fast -- check the node, see if it's surrounded by land
				AddSpot(node);
			}
		}
	}

	/// <summary>
	/// Add a town spot at the specified node, if it's a valid spot.
	/// </summary>

	void AddSpot (PFNode node)
	{
		// The town may only use the specific type of terrain with no objects within specified distance
		if (CheckSpot(node.x, node.y, 0.1f, 1.5f) != 0) return;

		// Check neighbors
		int leftHeight	= CheckSpot(node.x - 1, node.y, 0.1f, 2.5f);
		int rightHeight	= CheckSpot(node.x + 1, node.y, 0.1f, 2.5f);
		int downHeight	= CheckSpot(node.x, node.y - 1, 0.1f, 2.5f);
		int upHeight	= CheckSpot(node.x, node.y + 1, 0.1f, 2.5f);

		// All negative spots must be flat
		if (leftHeight > 0 || downHeight > 0 || upHeight > 0 || rightHeight > 0) return;

		// Ensure that there is a way to this spot from the ocean
		PFNode seaNode = Pathfinding.instance.FindClosestPassableNode(node.pos, float.MinValue, -1f, true, false, true);
		if (seaNode == null || seaNode == node || !seaNode.isReachable) return;

		// This method of calculating distance is faster than a full-blown A* pathfind
		if (Pathfinding.GetEstimate(node.x, node.y, seaNode.x, seaNode.y) > 24) return;

		mClosed.Add((node.y << 16) | node.x);

		if (leftHeight == 0)	mOpen.Add((node.x - 1)	| (node.y << 16));
		if (rightHeight == 0)	mOpen.Add((node.x + 1)	| (node.y << 16));
		if (downHeight == 0)	mOpen.Add(node.x		| ((node.y - 1) << 16));
		if (upHeight == 0)		mOpen.Add(node.x		| ((node.y + 1) << 16));

		// Keep adding neighbors to spot buildings
		for (int a = 0; a < 1000 && mOpen.size > 0 && mClosed.size < 11; ++a)
		{
			int index = mOpen[0];
			mOpen.RemoveAt(0);
			mClosed.Add(index);
			AddNeighbors(index, 0.1f, 2.5f);
		}

		// Town spots require at least some buildings
		if (mClosed.size > 3)
		{
			var spot = new TownSpot();
			spot.seaNode = seaNode;
			spot.pos = node.pos;
			spot.pos.y = 0f;

			Vector3 dir = seaNode.pos - node.pos;
			dir.y = 0f;
			dir.Normalize();
			spot.angle = Quaternion.LookRotation(dir).eulerAngles.y;

			for (int a = 1; a < mClosed.size; ++a)
			{
				int index = mClosed[a];
				int x = index & 0xFFFF;
				int y = (index >> 16) & 0xFFFF;
				var n = Pathfinding.instance.GetNode(x, y);
				spot.spots.Add(n.pos);
			}

			spots.Add(spot);
		}
		mClosed.Clear();
		mOpen.Clear();
	}

	/// <summary>
	/// Add all neighbors.
	/// </summary>

	void AddNeighbors (int index, float minHeight, float maxHeight)
	{
		int x = index & 0xFFFF;
		int y = ((index >> 16) & 0xFFFF);

		AddNode(x - 1, y, minHeight, maxHeight);
		AddNode(x + 1, y, minHeight, maxHeight);
		AddNode(x, y - 1, minHeight, maxHeight);
		AddNode(x, y + 1, minHeight, maxHeight);
	}

	/// <summary>
	/// Adds the specified node to the open list if it's a valid spot.
	/// </summary>

	void AddNode (int x, int y, float minHeight, float maxHeight)
	{
		int index = x | (y << 16);
		if (mOpen.Contains(index)) return;
		if (mClosed.Contains(index)) return;

		if (CheckSpot(x, y, minHeight, maxHeight) == 0) mOpen.Add(index);
	}

	/// <summary>
	/// Ensure that the specified node is valid.
	/// </summary>

	int CheckSpot (int x, int y, float minHeight, float maxHeight)
	{
		var node = Pathfinding.instance.GetNode(x, y);
		if (node == null) return 1;

		// The town may only use the specific type of terrain with no objects within specified distance
		if (node.pos.y < minHeight) return -1;
		if (node.pos.y > maxHeight) return 1;
		if (Physics.CheckSphere(node.pos, 1f, sphereCheckLayers)) return -1;

		// Town spots need to be far away from buildings
		Vector3 p = new Vector3(node.pos.x, 0f, node.pos.z);

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			Vector3 bPos = GameBuilding.list[i].position;
			bPos.y = 0f;
			if (Vector3.SqrMagnitude(p - bPos) < 36f) return -1;
		}
		return 0;
	}

	/// <summary>
	/// Spawn a random collection of towns.
	/// </summary>

	public void PlaceRandomTowns (int seed, byte[] townsPerFaction, List<Vector3> towns, List<int> factions)
	{
		List<int> townFactions = new List<int>();
		bool added = true;

		for (int i = 0; added && i < 100; ++i)
		{
			added = false;

			for (int f = townsPerFaction.Length; --f >= 0; )
			{
				if (townsPerFaction[f] > 0)
				{
					--townsPerFaction[f];
					townFactions.Add(f);
					added = true;
				}
			}
		}

		if (townFactions.Count == 0) return;
		if (mRebuild) DetermineSpots();

		RandomGenerator rand0 = new RandomGenerator((uint)seed);
		RandomGenerator rand1 = new RandomGenerator((uint)(seed + 46253));
		int sizeToPlace = townFactions.size;
		int placed = 0;
		int tries = 0;

		while (tries < 10 && placed < sizeToPlace && spots.size > 0)
		{
			int spotIndex = rand0.Range(spots.size);
			var spot = spots.buffer[spotIndex];
			spots.RemoveAt(spotIndex);

			bool townFine = true;
			float minDist = GameTown.minimumPlacementDistance;
			minDist *= minDist;

			// Ensure that the town is far away from existing spots
			for (int i = 0; i < towns.size; ++i)
			{
				float dist = GameTools.GetFlatSqrDistance(towns[i], spot.pos);
				if (dist < minDist)
				{
					townFine = false;
					break;
				}
			}
			
			if (townFine)
			{
				mRebuild = true;
				int factionID = townFactions[placed];
				int count = rand1.Range(3, 9);
				if (GameZone.regionType == GameZone.RegionType.Battle) count = 10;
				GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), factionID, null, count, null);
				factions.Add(factionID);
				towns.Add(spot.pos);
				tries = 0;
				++placed;
			}
			else ++tries;
		}
	}

	/// <summary>
	/// Find a town spot closest to the specified world position.
	/// </summary>

	public TownSpot FindClosest (Vector3 pos)
	{
		if (mRebuild) DetermineSpots();
		float min = float.MaxValue;
		TownSpot best = null;

		for (int i = 0; i < spots.size; ++i)
		{
			TownSpot ts = spots[i];
			float dist = Vector3.SqrMagnitude(pos - ts.pos);
			if (dist < min)
			{
				min = dist;
				best = ts;
			}
		}
		return best;
	}

	/// <summary>
	/// Create a town at the specified town spot.
	/// </summary>

	public void Create (TownSpot spot, int factionID, string name)
	{
		GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), factionID, name, 1, TNManager.playerName);
		mRebuild = true;
	}

	/// <summary>
	/// Draw the pathfinding's boundaries in the editor.
	/// </summary>

	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(ZoneCreator.terrainSize, 0, ZoneCreator.terrainSize));
	}

	/// <summary>
	/// Draw the town spots in the editor.
	/// </summary>

	void OnDrawGizmosSelected ()
	{
		Vector3 size = Vector3.one;
		Gizmos.matrix = Matrix4x4.identity;

		for (int i = 0; i < spots.size; ++i)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawCube(spots[i].pos, size);
			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(spots[i].seaNode.pos, size);
		}
	}

	/// <summary>
	/// Simple town spot class that identifies the connecting sea node and town spots themselves.
	/// </summary>

	public class TownSpot
	{
		public Vector3 pos;
		public float angle;
		public PFNode seaNode;
		public List<Vector3> spots = new List<Vector3>();
	}
}
