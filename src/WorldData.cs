/*
 * Stores a square map of zones in row-major order (index = x + y × size) and can build one from a
 * seed. Generate blocks random outer cells and places up to eight faction start zones that can
 * path to the centre. ExploreTheWorld and AdvanceFaction then spread those factions, and the
 * result is copied to ZoneData. GrowFactions then flood-fills per-faction distances, sets faction
 * presence, challenge levels and pirate strength, and can also be rerun on an existing map.
 * ToArray/FromArray and Serialize/Deserialize write seed, size and zones in a fixed order.
 */
using System.IO;
using UnityEngine;
using TNet;

/// <summary>
/// Serializable version of the world zone data. Basically just a different way of storing and looking at the data.
/// </summary>

[System.Serializable]
public class WorldData : IBinarySerializable
{
	/// <summary>
	/// Row-major zones; holds size × size entries once generated or deserialized, null before that.
	/// </summary>
	[SerializeField] ZoneData[] mZones;
	/// <summary>
	/// Also seeds the per-zone pirate rolls in GrowFactions, so one seed always yields the same
	/// pirate layout.
	/// </summary>
	[SerializeField] int mSeed = 1371987201;
	[SerializeField] int mSize = 9;

	public int seed { get { return mSeed; } }
	public int size { get { return mSize; } }
	public ZoneData[] zones { get { return mZones; } }

	/// <summary>
	/// Retrieve data on the requested zone.
	/// </summary>

	public ZoneData GetZone (int x, int y)
	{
		if (x < 0 || y < 0) return null;
		if (x >= size || y >= mSize) return null;
		int i = x + y * mSize;
		return (mZones != null && i < mZones.Length) ? mZones[i] : null;
	}

	/// <summary>
	/// Retrieve data on the specified zone by its ID.
	/// </summary>

	public ZoneData GetZone (int id, bool createIfMissing = false)
	{
		// Any id outside 0..length−1 returns null; mZones must already exist.
		ZoneData zone = (id > -1 && id < mZones.Length) ? mZones[id] : null;
		return zone;
	}

	/// <summary>
	/// Retrieve the owner of the specified zone.
	/// </summary>

	public int GetZoneOwner (int x, int y)
	{
		if (x < 0 || y < 0) return 0;
		if (x >= size || y >= mSize) return 0;
		return mZones[x + y * mSize].zoneOwner;
	}

	/// <summary>
	/// Retrieve the owner of the specified zone.
	/// </summary>

	public int GetZoneOwner (int id)
	{
		ZoneData zone = GetZone(id, false);
		return zone != null ? zone.zoneOwner : 0;
	}

	/// <summary>
	/// Is the sepcified position a blocked zone?
	/// </summary>

	public bool IsBlocked (int x, int y)
	{
		// Off-map cells count as blocked, so neighbour checks can probe x±1 and y±1 without bounds
		// tests.
		if (x < 0 || x >= mSize) return true;
		if (y < 0 || y >= mSize) return true;
		var zone = mZones[x + y * mSize];
		return zone.isBlocked;
	}

	/// <summary>
	/// Count the number of non-blocked neighbours the specified zone has.
	/// </summary>

	public int CountNeighbours (int x, int y)
	{
		if (IsBlocked(x, y)) return 0;
		int count = 0;
		if (!IsBlocked(x - 1, y)) ++count;
		if (!IsBlocked(x + 1, y)) ++count;
		if (!IsBlocked(x, y - 1)) ++count;
		if (!IsBlocked(x, y + 1)) ++count;
		return count;
	}

	/// <summary>
	/// Is the specified zone usable as a starting point? It must have only one neighbour, and that neighbour must have only one or two neighbours itself.
	/// </summary>

	public bool IsValidStartingPoint (int x, int y)
	{
		// A blocked or off-map neighbour reports 0, so in effect this only requires a dead-end
		// zone whose single open neighbour has at most two open neighbours.
		if (CountNeighbours(x, y) != 1 || CountNeighbours(x - 1, y) > 2 ||
			CountNeighbours(x + 1, y) > 2 || CountNeighbours(x, y - 1) > 2 ||
			CountNeighbours(x, y + 1) > 2) return false;
		return true;
	}

	/// <summary>
	/// Generation-time faction state. id is 1-based. pathToCenter leads to the map centre, and
	/// explorationIndex is the next path node, or −1 once the faction leaves the path. zones[0] is
	/// always the start zone.
	/// </summary>
	class GenFaction
	{
		public int id;
		public int influence;
		public PFQuery pathToCenter;
		public int explorationIndex = -1;
		public List<int> zones = new List<int>();
		public bool canExpand = true;
	}

	/// <summary>
	/// Generation-time zone. factions and distance have one slot per faction id − 1; 0 in factions
	/// means absent, and 255 in distance means unset.
	/// </summary>
	class GenZone
	{
		public int x, y;
		public bool isBlocked;
		public int factionCount;
		public bool isUsable;
		public byte[] factions = new byte[8];
		public byte[] distance = new byte[]{255, 255, 255, 255, 255, 255, 255, 255};
		public bool isNeutral	{ get { return factionCount == 0; } }
		public bool isContested	{ get { return factionCount > 1; } }

		public bool HasFaction (int id)
		{
			// Ids 1 to 8 map to slots 0 to 7.
			--id;
			if (isBlocked) return false;
			return (factions[id] != 0);
		}

		public bool SetFaction (int id, int towns, int dist)
		{
			--id;
			if (isBlocked) return false;
			// The first claim by a faction stands; a second claim by the same faction is refused.
			if (factions[id] != 0) return false;

			factions[id] = (byte)towns;
			distance[id] = (byte)dist;

			// Refresh the faction count
			factionCount = 0;
			// Any claim makes a zone usable; zones no faction ever reaches become blocked in the
			// final map.
			isUsable = true;

			for (int i = 0; i < factions.Length; ++i)
			{
				if (factions[i] != 0) ++factionCount;
			}
			return true;
		}
	}

	/// <summary>
	/// Randomly generate a new world.
	/// </summary>

	public void Generate (int seed, int size, int desiredZones, int blockedChance)
	{
		if (GameConfig.data == null)
		{
			Debug.LogWarning("Game data not present -- forcing it to load");
			GameConfig.Load();
			// Generation stops after starting the load, so the caller must call Generate again
			// once data is present.
			return;
		}

		// Factions are needed to generate the zone data
		var factionList = GameConfig.data.GetChild("Factions");

		if (factionList == null)
		{
			Debug.LogError("Unable to find the 'Factions' section in the config file");
			return;
		}

		// Start assigning all the values
		mSeed = seed;
		mSize = size;

		var genFactions = new List<GenFaction>();
		int mapSize = size * size;
		var zones = new GenZone[mapSize];
		// Centre of the map. Example: size 9 gives halfSize 4, the zone at (4, 4).
		int halfSize = size >> 1;

		// Create a pathfinder that we can use to ensure that all zones generated are reachable
		var go = new GameObject("PF");
		var pf = go.AddComponent<Pathfinding>();
		pf.globalPathfinding = false;
		pf.diagonalMovement = false;

		var random = new RandomGenerator((uint)mSeed);

		// 2D version of the world
		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				var zone = new GenZone();
				zone.x = x;
				zone.y = y;

				if (blockedChance > 0)
				{
					// Only cells the pathfinder estimates as more than 10 steps from the centre
					// may be blocked, which keeps the middle open.
					if (pf.GetOverestimate(x, y, halfSize, halfSize) > 10)
					{
						if (random.Range(20) % blockedChance == 0) zone.isBlocked = true;
					}
				}

				zones[x + y * size] = zone;
			}
		}

		// Make at least the center 9 zones unblocked
		int center = halfSize + halfSize * size;
		zones[center].isBlocked = false;
		zones[center - 1].isBlocked = false;
		zones[center - 2].isBlocked = false;
		zones[center + 1].isBlocked = false;
		zones[center + 2].isBlocked = false;
		zones[center - size].isBlocked = false;
		zones[center + size].isBlocked = false;
		zones[center - size - size].isBlocked = false;
		zones[center + size + size].isBlocked = false;

		// Tell A* where the zones are
		bool[,] grid = new bool[mSize, mSize];

		for (int y = 0; y < mSize; ++y)
		{
			for (int x = 0; x < mSize; ++x)
			{
				grid[x, y] = !zones[x + y * size].isBlocked;
			}
		}

		// The grid is indexed [x, y], with true meaning walkable.
		pf.SetGrid(grid);

		{
			var keys = new List<int>();
			for (int i = 0; i < 8; ++i) keys.Add(i);

			int a = Mathf.RoundToInt(size * 0.33333f);
			// Cuts the map into thirds. Example: size 9 gives a = 3 and b = 6. The eight regions
			// are the outer blocks of a 3 × 3 split; the centre block is left out.
			int b = Mathf.RoundToInt(size * 0.66667f);
			int max = size;

			bool quayCheckLeft = false;
			bool quayCheckRight = false;

			for (int i = 0; i < 8; ++i)
			{
				// Draws and removes a random region, so each faction slot i + 1 gets a different
				// region.
				int listIdx = (int)(random.GenerateUint() % keys.size);
				int region = keys[listIdx];
				keys.RemoveAt(listIdx);

				// Try to pick a location in the map. Fails if it isn't reachable.
				for (int test = 0; test < 100; ++test)
				{
					int x, y;

					if (region == 0) { x = random.Range(0, a-1); y = random.Range(0, a-1); }
					else if (region == 1) { x = random.Range(a, b); y = random.Range(0, a-1); }
					else if (region == 2) { x = random.Range(b+1, max); y = random.Range(0, a-1); }
					else if (region == 3) { x = random.Range(0, a-1); y = random.Range(a, b); }
					else if (region == 4) { x = random.Range(b+1, max); y = random.Range(a, b); }
					else if (region == 5) { x = random.Range(0, a-1); y = random.Range(b+1, max); }
					else if (region == 6) { x = random.Range(a, b); y = random.Range(b+1, max); }
					else { x = random.Range(b+1, max); y = random.Range(b+1, max); }

					// Special rules
					bool leftQuay = false;
					bool rightQuay = false;

					// Left quay must not be blocked
					if (!quayCheckLeft && region == 1)
					{
						leftQuay = true;
						y = 0;
					}

					// Right quay must not be blocked
					if (!quayCheckRight && region == 6)
					{
						rightQuay = true;
						y = size - 1;
					}

					int index = x + y * size;
					if (zones[index].isBlocked || !zones[index].isNeutral) continue;

					// The path from the candidate to the centre is kept and later walked by
					// ExploreTheWorld.
					var query = pf.ExecuteQuery(x, y, halfSize, halfSize, null, null, false);

					// If it can reach the center, make it the faction's starting zone
					if (query.canReachTarget)
					{
						var zone = zones[index];
						int fID = i + 1;
						var fac = new GenFaction();
						fac.id = fID;
						fac.influence = 8;
						fac.zones.Add(index);
						// Exploration starts at path node 1, skipping node 0.
						fac.explorationIndex = 1;
						fac.pathToCenter = query;
						zone.SetFaction(fID, 8, 0);
						genFactions.Add(fac);

						// Left quay must not be blocked
						if (leftQuay) quayCheckLeft = true;

						// Right quay must not be blocked
						if (rightQuay) quayCheckRight = true;
						break;
					}
				}
			}
		}

		// Begin exploring the world
		ExploreTheWorld(zones, genFactions, random, desiredZones);

		// Destroy the A* object
		NGUITools.Destroy(go);

		// Create the final world map
		mZones = new ZoneData[zones.Length];

		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				var genZone = zones[x + y * size];
				var zone = new ZoneData();
				zone.id = x + y * size;
				zone.x = x;
				zone.y = y;
				// Zones that were never claimed are blocked.
				zone.isBlocked = !genZone.isUsable || genZone.isBlocked;
				mZones[zone.id] = zone;
			}
		}

		// Only keep the factions that start at a valid starting point
		{
			int index = 0;

			// Runs after mZones is built because GetZone and IsValidStartingPoint read it. It
			// drops factions whose start is not a valid dead end, or that go past the configured
			// faction count.
			for (int i = 0; i < genFactions.size; )
			{
				var faction = genFactions[i];
				var zone = GetZone(faction.zones[0]);

				if (i < factionList.children.size && IsValidStartingPoint(zone.x, zone.y))
				{
					// This generated faction will receive a zone assignment
					++index;
					++i;
				}
				else
				{
					// This faction is discarded
					genFactions.RemoveAt(i);
				}
			}

			if (index > factionList.children.size - 1) index = factionList.children.size - 1;
		}
		// Passing the generation list makes each faction's start zones[0] rather than its
		// strongest region.
		GrowFactions(genFactions);
	}

	/// <summary>
	/// Retrieve the index of the zone with the lowest challenge level that belongs to the specified faction.
	/// </summary>
	
	public int GetFactionHome (int factionID)
	{
		// Among zones where the faction is present, the lowest challenge level wins; ties keep the
		// first zone. Returns −1 if there is none.
		int lowestChallenge = 1000;
		int homeZone = -1;

		if (mZones != null)
		{
			for (int i = 0, imax = mZones.Length; i < imax; ++i)
			{
				var zone = mZones[i];
				if (zone == null || zone.factions[factionID] == 0) continue;

				int challenge = zone.challengeLevel;

				if (challenge < lowestChallenge)
				{
					lowestChallenge = challenge;
					homeZone = i;
				}
			}
		}
		return homeZone;
	}

	/// <summary>
	/// Grow all faction territories.
	/// </summary>

	public void GrowFactions () { GrowFactions(null); }

	/// <summary>
	/// Returns 'true' if a faction can be playable.
	/// </summary>

	static internal bool IsPlayable (DataNode faction, int id)
	{
		if (faction == null) return false;

		// Factions with a tech point requirement are not playable
		if (faction.GetChild<int>("tp", 0) > 0) return false;

		// Minimum reputation is another way of ensuring that the faction is not playable
		float rep = faction.GetChild<float>("rep", 0f);
		// Reputation only gates above 100. Example: rep 150 needs a player reputation with faction
		// id of at least 150.
		if (rep > 100f && rep > MyPlayer.GetReputation(id)) return false;
		return true;
	}

	/// <summary>
	/// Get the index of the zone where the specified faction has the highest presence.
	/// </summary>

	public int GetLargestFactionRegion (int factionID)
	{
		// Returns the zone with the highest presence for the faction, keeping the first on ties,
		// or −1 if the faction is present nowhere.
		int bestScore = 0;
		int index = -1;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];
			if (zone.factions[factionID] == 0) continue;
			int score = zone.factions[factionID];

			if (score > bestScore)
			{
				bestScore = score;
				index = i;
			}
		}
		return index;
	}

	/// <summary>
	/// Grow all faction territories.
	/// </summary>

	void GrowFactions (List<GenFaction> genFactions)
	{
		if (mZones == null) return;
		var factionList = GameConfig.factions;
		int factionCount = factionList.children.size;

		// Count the number of playable factions
		int playableFactions = 0;

		for (int i = 0; i < factionCount; ++i)
		{
			if (IsPlayable(factionList.children[i], i)) ++playableFactions;
		}

		// Reset the distance structure
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];

			for (int b = 0, bmax = zone.factions.Length; b < bmax; ++b)
				zone.distance[b] = 255;
		}

		{
			// The n-th playable config faction takes slot n (ib + 1), and its start zone gets
			// presence 8 and distance 0.
			int ib = 0;

			for (int f = 0; f < factionCount; ++f)
			{
				if (genFactions != null && ib >= genFactions.Count) break;
				if (!IsPlayable(factionList.children[f], f)) continue;
				int largest = (genFactions != null) ? genFactions[ib].zones[0] : GetLargestFactionRegion(ib + 1);

				if (largest != -1)
				{
					mZones[largest].factions[ib + 1] = 8;
					mZones[largest].distance[ib + 1] = 0;
				}
				++ib;
			}
		}

		for (int i = 0; i < playableFactions; )
		{
			if (genFactions != null && i >= genFactions.Count) { ++i; continue; }

			// Find the largest piece of territory that the faction has
			int start = (genFactions != null) ? genFactions[i].zones[0] : GetLargestFactionRegion(i + 1);
			if (start == -1) { ++i; continue; }

			// Mark all zones with a distance value
			var zone = mZones[start];
			// i is incremented before the flood, so distance[i] addresses the faction's 1-based
			// slot. Example: the first faction uses slot 1.
			++i;

			var open = new List<ZoneData>();
			open.Add(zone);

			// Breadth-first flood through unblocked zones. Each zone takes its parent's distance +
			// 1 the first time it is reached, and a FIFO queue makes that first value the
			// shortest.
			while (true)
			{
				if (open.size == 0) break;
				var node = open[0];
				open.RemoveAt(0);

				int x = node.x;
				int y = node.y;
				ZoneData adj;

				if (x > 0)
				{
					adj = mZones[x - 1 + y * size];

					if (!adj.isBlocked)
					{
						if (adj.distance[i] == 255)
						{
							adj.distance[i] = (byte)(node.distance[i] + 1);
							open.Add(adj);
						}
						else adj.distance[i] = (byte)Mathf.Min(adj.distance[i], node.distance[i] + 1);
					}
				}

				if (x < size - 1)
				{
					adj = mZones[x + 1 + y * size];

					if (!adj.isBlocked)
					{
						if (adj.distance[i] == 255)
						{
							adj.distance[i] = (byte)(node.distance[i] + 1);
							open.Add(adj);
						}
						else adj.distance[i] = (byte)Mathf.Min(adj.distance[i], node.distance[i] + 1);
					}
				}

				if (y > 0)
				{
					adj = mZones[x + (y - 1) * size];

					if (!adj.isBlocked)
					{
						if (adj.distance[i] == 255)
						{
							adj.distance[i] = (byte)(node.distance[i] + 1);
							open.Add(adj);
						}
						else adj.distance[i] = (byte)Mathf.Min(adj.distance[i], node.distance[i] + 1);
					}
				}

				if (y < size - 1)
				{
					adj = mZones[x + (y + 1) * size];

					if (!adj.isBlocked)
					{
						if (adj.distance[i] == 255)
						{
							adj.distance[i] = (byte)(node.distance[i] + 1);
							open.Add(adj);
						}
						else adj.distance[i] = (byte)Mathf.Min(adj.distance[i], node.distance[i] + 1);
					}
				}
			}
		}

		// For each zone, we now have the distance by faction ID
		// Let's fill out the faction's scores by proximity
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];
			if (zone.isBlocked) continue;

			for (int b = 0; b < factionCount; ++b)
			{
				int nearest = int.MaxValue;

				// Calculate proximity for each faction
				for (int f = 0; f < factionCount; ++f)
				{
					int fid = f + 1;
					int dist = zone.distance[fid];

					if (dist == 1) zone.factions[fid] = 4;
					else if (dist == 2) zone.factions[fid] = 2;
					nearest = Mathf.Min(nearest, dist);
				}
				zone.distance[0] = (byte)nearest;
			}
		}

		// Challenge level based on the distance between zones
		float[] curve = GameConfig.data.GetChild<float[]>("challengeCurve");
		if (curve == null) curve = new float[] { 0f, 1f };
		int len = curve.Length;
		var spline = new AnimationCurve();
		// Config values are keyed evenly over 0..1. Example: three values sit at 0, 0.5 and 1.
		// Without config the curve is linear 0 to 1.
		for (int i = 0; i < len; ++i) spline.AddKey((float)i/(float)(len-1), curve[i]);

		int min = 0;
		int max = 39;
		string challengeMinPref = PlayerPrefs.GetString("ChMin");
		string challengeMaxPref = PlayerPrefs.GetString("ChMax");
		if (!string.IsNullOrEmpty(challengeMinPref)) int.TryParse(challengeMinPref, out min);
		if (!string.IsNullOrEmpty(challengeMaxPref)) int.TryParse(challengeMaxPref, out max);
		// Preference values are divided by 3 and clamped. Example: the default max of 39 becomes
		// 13 unless the game maximum is lower.
		min = Mathf.Clamp(min / 3, 0, GameConfig.maximumChallengeLevel);
		max = Mathf.Clamp(max / 3, 0, GameConfig.maximumChallengeLevel);

		int nearestDist = int.MaxValue;
		int farthestDist = int.MinValue;

		// Finds the farthest reachable distance; unreachable zones (255) are skipped.
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];
			if (zone.isBlocked) continue;
			int dist = zone.distance[0];
			if (dist == 255) continue;

			if (dist < nearestDist) nearestDist = dist;
			if (dist > farthestDist) farthestDist = dist;
		}

		// Turns distance into a challenge level in distance[0]; start zones stay 0 and unreachable
		// zones take the far end. Example: min 0, max 13, farthest 6, dist 2 gives 0.333, then
		// 4.33 on a linear curve, then 4. A nonzero min shifts distances down one step.
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];
			if (zone.isBlocked) continue;
			int dist = zone.distance[0];
			if (dist == 0) continue;

			float wdist = dist;
			float fdist;

			if (dist == 255)
			{
				wdist = farthestDist;
				fdist = 1f;
			}
			else
			{
				fdist = (min == 0) ? (wdist / farthestDist) : ((wdist - 1f) / farthestDist);
			}

			// Take the spline into consideration
			fdist = spline.Evaluate(fdist);

			// Lerp the distance
			float f = Mathf.Lerp(min, max, fdist);
			zone.distance[0] = (byte)Mathf.RoundToInt(f);
		}

		// Now we can fill out the world by faction proximity
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			// distance[0] now holds the challenge level from the step above, not a step count.
			var zone = mZones[i];
			if (zone.isBlocked) continue;
			int distance = zone.distance[0];
			if (distance == 0) continue;

			// Each zone gets its own generator from seed + id × 7, so results do not depend on the
			// order zones are visited.
			RandomGenerator rand = new RandomGenerator((uint)(seed + zone.id * 7));
			// Higher pirate presence raises the minimum pirate strength. Example: 0.25 gives
			// Lerp(1, 8, 0.25) = 2.75, rounded to 3.
			int minFactionStrength = Mathf.RoundToInt(Mathf.Lerp(1f, 8f, GameConfig.piratePresence));

			// Above challenge 3 pirates take the zone and all faction presence is cleared.
			// Otherwise the pirate roll is reduced by the factions' total presence, but not below
			// 0.
			if (distance > 3)
			{
				zone.factions[0] = (byte)rand.Range(minFactionStrength, 9);

				for (int f = 1, fmax = zone.factions.Length; f < fmax; ++f)
					zone.factions[f] = 0;
			}
			else
			{
				int neutralInterest = 0;

				for (int f = 1, fmax = zone.factions.Length; f < fmax; ++f)
					neutralInterest += zone.factions[f];

				zone.factions[0] = (byte)Mathf.Max(0, (byte)rand.Range(minFactionStrength, 9) - neutralInterest);
			}

			// Have a chance of a zone not having a pirate presence
			if (rand.value > GameConfig.piratePresence) zone.factions[0] = 0;
		}
		// Listeners are told once the whole map has been refilled.
		if (GameWorld.onMapChanged != null) GameWorld.onMapChanged();
	}

	/// <summary>
	/// Generate zones based on territory size.
	/// </summary>

	void ExploreTheWorld (GenZone[] zones, List<GenFaction> factions, RandomGenerator random, int zoneCount)
	{
		// Works in rounds in which every faction takes at most one step, and stops after a round
		// where nobody moved. Path exploration comes first and ignores the zone budget; once the
		// budget is spent, factions stop spreading.
		bool exploring = true;

		while (exploring)
		{
			exploring = false;

			for (int i = 0; i < factions.size; ++i)
			{
				var faction = factions[i];

				// Exploring state -- obviously takes priority over all else
				if (faction.explorationIndex != -1 && faction.explorationIndex < faction.pathToCenter.nodeCount)
				{
					var node = faction.pathToCenter.GetNode(faction.explorationIndex);
					int index = node.x + node.y * mSize;
					var zone = zones[index];

					if (zone.isNeutral)
					{
						// Influence halves with each path zone claimed.
						faction.influence = faction.influence >> 1;
						zone.SetFaction(faction.id, random.Range(faction.influence/2, faction.influence+1), 255);
						faction.zones.Add(index);
						++faction.explorationIndex;
						--zoneCount;
					}
					else
					{
						// If the faction has any influence, make it a load-bearing zone
						zone.SetFaction(faction.id, faction.influence == 0 ? 0 : 1, 255);
						faction.zones.Add(index);

						// Disable the path to center marker so the rest of the factions grow towards their own center
						faction.explorationIndex = -1;
					}
					exploring = true;
				}
				else if (zoneCount < 1)
				{
					faction.canExpand = false;
				}
				else if (faction.canExpand)
				{
					faction.canExpand = AdvanceFaction(zones, factions, random, faction);
					if (faction.canExpand)
					{
						exploring = true;
						--zoneCount;
					}
				}
			}
		}
	}

	/// <summary>
	/// Expand the faction into a zone adjacent to its territory. Returns 'false' if it can no longer expand.
	/// </summary>

	bool AdvanceFaction (GenZone[] zones, List<GenFaction> factions, RandomGenerator random, GenFaction f)
	{
		// A random starting zone and direction, then a cyclic scan of every owned zone and all
		// four directions, so every possibility is tried before giving up. Contested zones never
		// spread.
		int startIndex = (int)(random.GenerateUint() % f.zones.size);
		int dirIndex = (int)(random.GenerateUint() % 4);

		for (int b = 0; b < f.zones.size; ++b)
		{
			int idx = NGUIMath.RepeatIndex(b + startIndex, f.zones.size);
			idx = f.zones[idx];
			GenZone owned = zones[idx];
			if (owned.isContested) continue;

			for (int i = 0; i < 4; ++i)
			{
				int dir = NGUIMath.RepeatIndex(dirIndex + i, 4);

				int x = owned.x;
				int y = owned.y;

				if (dir == 0) --x;
				else if (dir == 1) ++x;
				else if (dir == 2) --y;
				else ++y;

				// Clamping sends an off-edge step back onto an edge zone the faction already owns,
				// which SetFaction then refuses.
				GenZone zone = zones[Mathf.Clamp(x, 0, mSize - 1) + Mathf.Clamp(y, 0, mSize - 1) * mSize];
				int infl = f.influence >> 1;

				if (zone.SetFaction(f.id, infl, 255))
				{
					idx = zone.x + zone.y * mSize;
					f.influence = infl;
					f.zones.Add(idx);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Save the world to a memory stream.
	/// </summary>

	public byte[] ToArray()
	{
		var ms = new System.IO.MemoryStream();
		var bw = new System.IO.BinaryWriter(ms);
		Serialization.WriteObject(bw, this);
		return ms.ToArray();
	}

	/// <summary>
	/// Retrieve a world map instance from a memory stream.
	/// </summary>

	static public WorldData FromArray (byte[] bytes)
	{
		// A null array is read from an empty stream.
		var ms = (bytes != null) ? new System.IO.MemoryStream(bytes) : new System.IO.MemoryStream();
		var br = new System.IO.BinaryReader(ms);
		return Serialization.ReadObject<WorldData>(br);
	}

	/// <summary>
	/// TNet serialization, so the world can be sent out via RCC.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		// The field order must match Deserialize exactly.
		Serialization.WriteInt(writer, mSeed);
		Serialization.WriteInt(writer, mSize);
		Serialization.WriteObject(writer, mZones);
	}

	/// <summary>
	/// TNet serialization, so the world can be sent out via RCC.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		mSeed = Serialization.ReadInt(reader);
		mSize = Serialization.ReadInt(reader);
		mZones = Serialization.ReadObject<ZoneData[]>(reader);
	}
}
