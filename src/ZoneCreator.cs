using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Builds the zone when the zone scene is entered: generates the terrain, sets up the global
/// pathfinding grid, places the towns, then marks the zone as ready and hides the loading screen.
/// </summary>

public class ZoneCreator : MonoBehaviour
{
	/// <summary>
	/// Terrain of the current zone.
	/// </summary>

	static public Terrain terrain;

	/// <summary>
	/// Width of the playable area.
	/// </summary>

	static public int terrainSize = 256;

	/// <summary>
	/// Side where ships enter the zone: 0 = -x, 1 = +z, 2 = +x, 3 = -z.
	/// </summary>

	static public int openSide = 0;

	/// <summary>
	/// Called after the terrain's heights were changed.
	/// </summary>

	static public System.Action onTerrainModified;

	/// <summary>
	/// Size of the zone about to be built, by its region type: raids get larger zones.
	/// </summary>

	static public int expectedSize { get { return (GameZone.regionType == GameZone.RegionType.Raid) ? 384 : 256; } }

	/// <summary>
	/// Size of the zone relative to a regular one.
	/// </summary>

	static public float sizeMultiplier { get { return terrainSize / 256f; } }

	/// <summary>
	/// Terrain generator of the scene.
	/// </summary>

	public CreateMaskedTerrain generator;

	/// <summary>
	/// Town placer of the scene.
	/// </summary>

	public ProceduralTowns towns;

	/// <summary>
	/// Pathfinding grid spacing.
	/// </summary>

	public int spacing = 2;

	IEnumerator Start ()
	{
		GameZone.isReady = false;

		// The global pathfinding grid is there from the start, empty until generated: the channel's objects, made
		// as it is joined, look paths up while the zone is built. Reachable cells are those connected by water to
		// the open side.
		var go = new GameObject("Pathfinding");
		go.transform.parent = transform;
		var pf = go.AddComponent<Pathfinding>();
		pf.globalPathfinding = true;
		pf.layerMask = 1;
		Pathfinding.instance = pf;
		while (TNManager.isJoiningChannel) yield return null;

		int seed = GameWorld.seed + TNManager.channelID * 7;
		var rand = new RandomGenerator((uint)seed);
		terrainSize = expectedSize;
		openSide = ChooseOpenSide(rand);

		// Terrain: the transform is its corner, so the playable area is centred on the origin
		terrain = generator.terrain;
		float full = terrainSize + generator.terrainPadding * 2;
		TerrainData td = terrain.terrainData;
		td.size = new Vector3(full, td.size.y, full);
		terrain.transform.position = new Vector3(-full * 0.5f, terrain.transform.position.y, -full * 0.5f);

		generator.seed = seed;
		generator.terrainSize = terrainSize;
		yield return StartCoroutine(generator.ContinueGeneration(GameConfig.terrainMaskLimit, 0.1f, 0.8f, true));

		// The global pathfinding grid
		UILoadingScreen.Show("Finding paths...", 0.85f);
		yield return null;

		pf.size = new Vector2(terrainSize, terrainSize);
		pf.spacing = spacing;
		pf.reachableMaxHeight = -0.5f;
		pf.startingPos = GetSidePosition(openSide, terrainSize * 0.5f - 4f);
		pf.Generate(false);

		// Towns, placed by the host unless the channel already has them
		if (TNManager.isHosting && GameTown.list.size == 0)
		{
			UILoadingScreen.Show("Placing towns...", 0.9f);
			yield return null;

			if (towns == null) towns = gameObject.AddComponent<ProceduralTowns>();
			towns.DetermineSpots();
			towns.PlaceRandomTowns(seed, GetTownsPerFaction(), new List<Vector3>(), new List<int>());
		}

		GameZone.isReady = true;
		UILoadingScreen.Hide();
	}

	void OnDestroy ()
	{
		terrain = null;
		GameZone.isReady = false;
	}

	/// <summary>
	/// Ships enter from a side that faces an open neighbouring zone, if there is one.
	/// </summary>

	static int ChooseOpenSide (RandomGenerator rand)
	{
		var zone = GameWorld.region;
		int side = rand.Range(4);
		if (zone == null) return side;

		for (int i = 0; i < 4; ++i, side = (side + 1) % 4)
		{
			ZoneData next;
			if (side == 0) next = GameWorld.GetZone(zone.x - 1, zone.y);
			else if (side == 1) next = GameWorld.GetZone(zone.x, zone.y + 1);
			else if (side == 2) next = GameWorld.GetZone(zone.x + 1, zone.y);
			else next = GameWorld.GetZone(zone.x, zone.y - 1);
			if (next != null && !next.isBlocked) return side;
		}
		return side;
	}

	/// <summary>
	/// Point in the middle of the specified side, at the specified distance from the centre.
	/// </summary>

	static Vector3 GetSidePosition (int side, float dist)
	{
		if (side == 0) return new Vector3(-dist, 0f, 0f);
		if (side == 1) return new Vector3(0f, 0f, dist);
		if (side == 2) return new Vector3(dist, 0f, 0f);
		return new Vector3(0f, 0f, -dist);
	}

	/// <summary>
	/// Towns to place per faction: the world zone's presence, or a fixed set for instances.
	/// </summary>

	static byte[] GetTownsPerFaction ()
	{
		var zone = GameWorld.region;
		if (zone != null) return (byte[])zone.factions.Clone();

		var towns = new byte[Mathf.Max(3, MyPlayer.activeFaction + 1)];
		var type = GameZone.regionType;

		if (type == GameZone.RegionType.Battle)
		{
			towns[1] = 3;
			towns[2] = 3;
		}
		else if (type != GameZone.RegionType.Duel)
		{
			towns[0] = 4;
			if (MyPlayer.activeFaction > 0) towns[MyPlayer.activeFaction] = 1;
		}
		return towns;
	}

	/// <summary>
	/// Change the terrain's heights around the position, blending over the border.
	/// </summary>

	static void Modify (Vector3 pos, float radius, float border, System.Func<float, float> change)
	{
		if (terrain == null) return;

		TerrainData td = terrain.terrainData;
		Vector3 corner = terrain.transform.position;
		Vector3 size = td.size;
		int res = td.heightmapResolution;
		float toGrid = (res - 1) / size.x;
		float outer = radius + border;

		int x0 = Mathf.Clamp(Mathf.FloorToInt((pos.x - outer - corner.x) * toGrid), 0, res - 1);
		int y0 = Mathf.Clamp(Mathf.FloorToInt((pos.z - outer - corner.z) * toGrid), 0, res - 1);
		int x1 = Mathf.Clamp(Mathf.CeilToInt((pos.x + outer - corner.x) * toGrid), 0, res - 1);
		int y1 = Mathf.Clamp(Mathf.CeilToInt((pos.z + outer - corner.z) * toGrid), 0, res - 1);

		int w = x1 - x0 + 1;
		int h = y1 - y0 + 1;
		float[,] heights = td.GetHeights(x0, y0, w, h);

		for (int y = 0; y < h; ++y)
		{
			for (int x = 0; x < w; ++x)
			{
				float wx = corner.x + (x0 + x) / toGrid - pos.x;
				float wz = corner.z + (y0 + y) / toGrid - pos.z;
				float dist = Mathf.Sqrt(wx * wx + wz * wz);
				if (dist >= outer) continue;

				float weight = (dist <= radius || border <= 0f) ? 1f : 1f - (dist - radius) / border;
				float before = corner.y + heights[y, x] * size.y;
				float after = Mathf.Lerp(before, change(before), weight);
				heights[y, x] = (after - corner.y) / size.y;
			}
		}

		td.SetHeights(x0, y0, heights);
		if (Pathfinding.instance != null) Pathfinding.instance.Invalidate();
		if (onTerrainModified != null) onTerrainModified();
	}

	/// <summary>
	/// Flatten the terrain within the radius to the height (in world units), blending over the border.
	/// </summary>

	static public void FlattenTerrain (Vector3 pos, float radius, float border, float height)
	{
		Modify(pos, radius, border, delegate (float h) { return height; });
	}

	/// <summary>
	/// Offset the terrain within the radius by 'offset', but not below 'minHeight', blending over the
	/// border. With 'onlyLower' the terrain is never raised.
	/// </summary>

	static public void ModifyTerrain (Vector3 pos, float radius, float offset, float minHeight, float border, bool onlyLower)
	{
		Modify(pos, radius, border, delegate (float h)
		{
			float target = Mathf.Max(h + offset, minHeight);
			return onlyLower ? Mathf.Min(h, target) : target;
		});
	}
}
