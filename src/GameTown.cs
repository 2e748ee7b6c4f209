using UnityEngine;
using TNet;

/// <summary>
/// A town: ships dock in it to trade and take on quests, and it can be captured.
/// </summary>

public class GameTown : GameUnit
{
	/// <summary>
	/// A quest offered by the town.
	/// </summary>

	public class QuestEntry
	{
		/// <summary>
		/// The quest's config node (named after the quest class), with the offered "rewards" added.
		/// </summary>

		public DataNode data;

		/// <summary>
		/// Town or ship the quest is about, if any.
		/// </summary>

		public string target;

		/// <summary>
		/// Offered resources (gold, xp ...).
		/// </summary>

		public DataNode rewards;

		/// <summary>
		/// Offered item, if any.
		/// </summary>

		public PlayerItem rewardItem;

		/// <summary>
		/// Bonus objectives.
		/// </summary>

		public List<Quest.Bonus> bonusList = new List<Quest.Bonus>();
	}

	/// <summary>
	/// The town's dock: the ships inside its trigger.
	/// </summary>

	public class Dock
	{
		/// <summary>
		/// Ships currently in the dock.
		/// </summary>

		public List<Ship> ships = new List<Ship>();

		/// <summary>
		/// Number of ships in the dock.
		/// </summary>

		public int shipCount { get { return ships.size; } }

		/// <summary>
		/// A dock is blocked while a ship hostile to the town is in it.
		/// </summary>

		public bool isBlocked
		{
			get
			{
				for (int i = 0; i < ships.size; ++i)
					if (ships[i] != null && GameConfig.GetReaction(town, ships[i]) == GameConfig.Reaction.Hostile)
						return true;
				return false;
			}
		}

		public GameTown town;
	}

	// Towns in the list
	static public new List<GameTown> list = new List<GameTown>();

	/// <summary>
	/// Towns can't be placed closer than this to each other.
	/// </summary>

	static public float minimumPlacementDistance = 36f;

	// Required overrides
	public override bool isActive { get { return true; } }
	public override bool canBeAttacked { get { return false; } }
	public override Visibility mapVisibility { get { return Visibility.OnceVisited; } }
	public override string mapIcon { get { return "Map Icon - Town"; } }
	public override string unitType { get { return "Town"; } }
	public override float sightRange { get { return 30f; } }

	/// <summary>
	/// Building models, placed on the building spots as the town grows.
	/// </summary>

	public GameObject[] buildingPrefabs;

	/// <summary>
	/// Radius of the dock's trigger.
	/// </summary>

	public float dockRadius = 6f;

	[System.NonSerialized] public int townSize = 1;
	[System.NonSerialized] public int maxSize = 10;
	[System.NonSerialized] public string owner;
	[System.NonSerialized] public Dock dock = new Dock();
	[System.NonSerialized] public List<TownResource> production = new List<TownResource>();
	[System.NonSerialized] public List<TownResource> demand = new List<TownResource>();
	[System.NonSerialized] public List<QuestEntry> quests = new List<QuestEntry>();

	[System.NonSerialized] Vector3[] mSpots;
	[System.NonSerialized] int mBuilt = 0;
	[System.NonSerialized] bool mPosValid = false;
	[System.NonSerialized] Vector3 mDockPos;
	[System.NonSerialized] Vector3 mRespawnPos;
	[System.NonSerialized] float mNextQuest = 0f;
	[System.NonSerialized] RandomGenerator mRand;
	[System.NonSerialized] SphereCollider mTrigger;

	/// <summary>
	/// Number of completed tasks the town needs to grow.
	/// </summary>

	public int tasksNeeded { get { return townSize * 3; } }

	/// <summary>
	/// Whether the town can spawn ships right now.
	/// </summary>

	public bool canCreateShips { get { return dock.shipCount < 3 && !dock.isBlocked; } }

	/// <summary>
	/// Where ships dock: the closest sea in front of the town.
	/// </summary>

	public Vector3 dockPos { get { if (!mPosValid) UpdatePositions(); return mDockPos; } }

	/// <summary>
	/// Where ships respawn: deep water in front of the town that leads to the open sea.
	/// </summary>

	public Vector3 respawnPos { get { if (!mPosValid) UpdatePositions(); return mRespawnPos; } }

	/// <summary>
	/// Respawned ships face away from the town.
	/// </summary>

	public float respawnAngle { get { return transform.eulerAngles.y; } }

	/// <summary>
	/// Find the dock and respawn positions with the pathfinding grid.
	/// </summary>

	void UpdatePositions ()
	{
		Vector3 pos = position;
		Vector3 fwd = transform.forward;
		mDockPos = pos + fwd * 6f;
		mRespawnPos = pos + fwd * 12f;
		mDockPos.y = 0f;
		mRespawnPos.y = 0f;

		var pf = Pathfinding.instance;
		if (pf == null || !pf.isValid) return;

		PFNode node = pf.FindClosestValidNode(mDockPos, float.MinValue, -1f, true);
		if (node != null) mDockPos = new Vector3(node.pos.x, 0f, node.pos.z);

		node = pf.FindClosestValidNode(mRespawnPos, float.MinValue, -2f, true, true);
		if (node != null) mRespawnPos = new Vector3(node.pos.x, 0f, node.pos.z);
		mPosValid = true;

		// A town made before the zone's grid (one the channel kept) moves its trigger onto the dock found now
		if (mTrigger != null) mTrigger.center = transform.InverseTransformPoint(mDockPos);
	}

	/// <summary>
	/// Forget the cached positions: the terrain or the buildings around the town changed.
	/// </summary>

	public void InvalidateSpots () { mPosValid = false; }

	/// <summary>
	/// Whether the specified unit is within the town's area.
	/// </summary>

	public bool InProximityTo (GameUnit unit) { return GameTools.GetFlatSqrDistance(position, unit.position) < 625f; }

	/// <summary>
	/// Create a town on all clients. A null name generates one.
	/// </summary>

	static public void Create (string prefab, Vector3 pos, float angle, Vector3[] buildingSpots, int faction, string name, int size, string owner)
	{
		// A generated name is one that no town of the zone has
		if (string.IsNullOrEmpty(name))
			for (int i = 0; i < 100 && (i == 0 || Find(name) != null); ++i) name = GameConfig.GenerateTownName();
		TNManager.CreateEx(15, true, prefab, pos, angle, buildingSpots, faction, name, size, owner ?? "");
	}

	[RCC(15)] static GameObject OnCreateTown (GameObject prefab, Vector3 pos, float angle, Vector3[] spots, int faction, string name, int size, string owner)
	{
		var go = GameRoot.AddChild(prefab, pos, Quaternion.Euler(0f, angle, 0f));
		go.name = name;
		var town = go.GetComponent<GameTown>();

		if (town != null)
		{
			town.mSpots = spots;
			town.factionID = faction;
			town.townSize = Mathf.Clamp(size, 1, town.maxSize);
			town.owner = owner;
		}
		PlaceTrees.Invalidate(pos, 12f);
		return go;
	}

	/// <summary>
	/// Grow the town by the specified number of sizes.
	/// </summary>

	public void Grow (int amount) { tno.Send("OnGrow", Target.AllSaved, Mathf.Clamp(townSize + amount, 1, maxSize)); }

	[RFC] protected void OnGrow (int size)
	{
		townSize = size;
		PlaceBuildings();
	}

	/// <summary>
	/// Place building models on the spots, one per town size.
	/// </summary>

	void PlaceBuildings ()
	{
		if (mSpots == null || buildingPrefabs == null || buildingPrefabs.Length == 0) return;

		for (int imax = Mathf.Min(townSize, mSpots.Length); mBuilt < imax; ++mBuilt)
		{
			var prefab = buildingPrefabs[mRand.Range(buildingPrefabs.Length)];
			var rot = Quaternion.Euler(0f, mRand.Range(0, 4) * 90f, 0f);
			var child = Instantiate(prefab, mSpots[mBuilt], rot) as GameObject;
			child.transform.parent = transform;
		}
	}

	/// <summary>
	/// Establish an embassy: the town's faction cedes the town to the specified faction.
	/// </summary>

	public void EstablishEmbassy (int faction) { ChangeFaction(faction); }

	[RFC] protected override void OnFaction (int id)
	{
		if (factionID == 0 && id != 0 && TNManager.isHosting) GameZone.Set("pd", true);
		factionID = id;
		// The host publishes the zone's new faction shares (the world map, the contest's checks); not for towns placed
		// or restored while the zone loads, as UpdateChannelInfo counts towns only once the zone is ready
		if (TNManager.isHosting && GameZone.isReady) GameZone.UpdateChannelInfo();
		quests.Clear();
		mNextQuest = 0f;
	}

	/// <summary>
	/// Set the town's demand for the specified good.
	/// </summary>

	public void SetDemand (string res, int level) { Set(demand, res, level); }

	/// <summary>
	/// Set the town's production of the specified good.
	/// </summary>

	public void SetProduction (string res, int level) { Set(production, res, level); }

	static void Set (List<TownResource> list, string res, int level)
	{
		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].name == res)
			{
				list[i].count = level;
				return;
			}
		}
		list.Add(new TownResource(res, level));
	}

	/// <summary>
	/// The quest was taken: remove it and offer a new one after a while.
	/// </summary>

	public void CooldownQuest (QuestEntry entry)
	{
		quests.Remove(entry);
		mNextQuest = Time.time + 60f;
	}

	/// <summary>
	/// Goods by climate: the town produces some of what its climate produces and demands some of the rest.
	/// </summary>

	void SetupResources ()
	{
		string mask = GameConfig.GetTownResources(GameWorld.regionalClimate);
		if (string.IsNullOrEmpty(mask)) return;

		var made = new List<int>();
		var other = new List<int>();
		for (int i = 0; i < mask.Length; ++i) (mask[i] == 'x' ? made : other).Add(i);

		for (int i = 0; i < 2 && made.size > 0; ++i)
		{
			int index = mRand.Range(made.size);
			SetProduction("Res" + made[index], mRand.Range(1, 4));
			made.RemoveAt(index);
		}

		for (int i = 0; i < 2 && other.size > 0; ++i)
		{
			int index = mRand.Range(other.size);
			SetDemand("Res" + other[index], mRand.Range(1, 4));
			other.RemoveAt(index);
		}
	}

	/// <summary>
	/// Offer a new quest from the config's "Quests", picked by weight among those this town qualifies for.
	/// </summary>

	void AddQuest ()
	{
		var all = GameConfig.data.GetChild("Quests");
		if (all == null) return;

		var candidates = new List<DataNode>();

		for (int i = 0; i < all.children.size; ++i)
		{
			var node = all.children[i];
			if (node.GetChild<int>("townSize", 0) > townSize) continue;
			int fac = node.GetChild<int>("faction", -1);
			if (fac != -1 && fac != factionID) continue;
			if (mRand.value > node.GetChild<float>("chance", 1f)) continue;

			bool taken = false;
			for (int b = 0; b < quests.size; ++b) if (quests[b].data.name == node.name) taken = true;
			if (!taken) candidates.Add(node);
		}

		if (candidates.size == 0) return;

		var data = candidates[mRand.Range(candidates.size)].Clone();
		var entry = new QuestEntry();
		entry.data = data;

		string type = data.name;

		if (type == "QuestTrade" || type == "QuestRoundtrip" || type == "QuestSmuggle" || type == "QuestSightseeing")
		{
			if (list.size < 2) return;
			GameTown other = this;
			while (other == this) other = list[mRand.Range(list.size)];
			entry.target = other.name;
		}
		else if (type == "QuestPirate" || type == "QuestSmallBoss" || type == "QuestSubdue")
		{
			entry.target = GameConfig.GenerateUniqueShipName(mRand);
		}
		else if (type == "QuestCapture")
		{
			// A town of another faction, to be taken for this one
			var others = new List<GameTown>();
			for (int i = 0; i < list.size; ++i) if (list[i].factionID != factionID) others.Add(list[i]);
			if (others.size == 0) return;
			entry.target = others[mRand.Range(others.size)].name;
		}

		float level = 1f + GameZone.challengeLevel;
		entry.rewards = data.AddChild("rewards");
		entry.rewards.AddChild("gold", Mathf.RoundToInt(data.GetChild<float>("reward", 1f) * 40f * level * mRand.Range(0.8f, 1.2f)));
		entry.rewards.AddChild("xp", Mathf.RoundToInt(data.GetChild<float>("xp", 1f) * 10f * level));

		if (mRand.value < 0.3f)
		{
			var values = System.Enum.GetValues(typeof(Quest.Bonus));
			var bonus = (Quest.Bonus)values.GetValue(mRand.Range(values.Length));
			entry.bonusList.Add(bonus);
			data.AddChild("Bonus").AddChild(bonus.ToString(), 0);
		}
		quests.Add(entry);
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
		dock.town = this;

		// Ships dock by entering this trigger
		if (mTrigger == null)
		{
			mTrigger = gameObject.AddComponent<SphereCollider>();
			mTrigger.isTrigger = true;
			mTrigger.radius = dockRadius;
		}
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		list.Remove(this);

		for (int i = 0; i < dock.ships.size; ++i)
			if (dock.ships[i] != null && dock.ships[i].dockedTown == this)
				dock.ships[i].dockedTown = null;
		dock.ships.Clear();
	}

	void Start ()
	{
		mRand = new RandomGenerator((uint)(GameWorld.seed + TNManager.channelID * 31 + Mathf.RoundToInt(position.x * 73f + position.z * 31f)));
		SetupResources();
		PlaceBuildings();

		// The trigger sits on the dock
		mTrigger.center = transform.InverseTransformPoint(dockPos);
	}

	protected override void Update ()
	{
		base.Update();

		if (quests.size < Mathf.Min(2 + townSize / 3, 5) && mNextQuest < Time.time && GameConfig.data != null)
		{
			mNextQuest = Time.time + 5f;
			AddQuest();
		}
	}

	/// <summary>
	/// Docking: a friendly or neutral ship entering the dock is docked in the town, and the player's
	/// own ship opens the town window.
	/// </summary>

	void OnTriggerEnter (Collider col)
	{
		var ship = col.GetComponentInParent<Ship>();
		if (ship == null || !dock.ships.Add(ship, true)) return;
		if (GameConfig.GetReaction(this, ship) == GameConfig.Reaction.Hostile) return;

		ship.dockedTown = this;
		if (ship == MyPlayer.ownedShip) UIGameWindow.ShowTownUI(this);
	}

	void OnTriggerExit (Collider col)
	{
		var ship = col.GetComponentInParent<Ship>();
		if (ship == null) return;
		dock.ships.Remove(ship);
		if (ship.dockedTown == this) ship.dockedTown = null;
	}

	/// <summary>
	/// Find a town by name.
	/// </summary>

	static public new GameTown Find (string name)
	{
		for (int i = 0; i < list.size; ++i)
			if (list[i].name == name) return list[i];
		return null;
	}

	/// <summary>
	/// Find a town by its ID.
	/// </summary>

	static public new GameTown Find (int id)
	{
		for (int i = 0; i < list.size; ++i)
			if (list[i].id == id) return list[i];
		return null;
	}

	/// <summary>
	/// Closest town to the position, within the distance (0 means any distance).
	/// </summary>

	static public GameTown FindClosest (Vector3 pos, float maxDistance)
	{
		GameTown best = null;
		float min = (maxDistance > 0f) ? maxDistance * maxDistance : float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			float dist = GameTools.GetFlatSqrDistance(list[i].position, pos);

			if (dist < min)
			{
				min = dist;
				best = list[i];
			}
		}
		return best;
	}

	/// <summary>
	/// Closest town of the faction where a ship could respawn.
	/// </summary>

	static public GameTown FindClosestRespawn (Vector3 pos, int faction)
	{
		GameTown best = null;
		float min = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			var t = list[i];
			if (t.factionID != faction || t.dock.isBlocked) continue;
			float dist = GameTools.GetFlatSqrDistance(t.respawnPos, pos);

			if (dist < min)
			{
				min = dist;
				best = t;
			}
		}
		return best;
	}

	/// <summary>
	/// Number of towns that belong to the faction.
	/// </summary>

	static public int Count (int faction)
	{
		int count = 0;
		for (int i = 0; i < list.size; ++i) if (list[i].factionID == faction) ++count;
		return count;
	}

	/// <summary>
	/// Number of towns per faction ID, pirates (0) included unless excluded.
	/// </summary>

	static public int[] CountAll (bool excludePirates)
	{
		int size = (GameConfig.factions != null) ? GameConfig.factions.children.size : 1;
		for (int i = 0; i < list.size; ++i) size = Mathf.Max(size, list[i].factionID + 1);

		int[] counts = new int[size];

		for (int i = 0; i < list.size; ++i)
		{
			int f = list[i].factionID;
			if (f < 0 || (f == 0 && excludePirates)) continue;
			++counts[f];
		}
		return counts;
	}

	/// <summary>
	/// Faction with the most towns (the lowest ID wins a tie).
	/// </summary>

	static public int GetDominantFaction (bool excludePirates)
	{
		int[] counts = CountAll(excludePirates);
		int best = excludePirates ? 1 : 0;

		for (int i = best; i < counts.Length; ++i)
			if (best >= counts.Length || counts[i] > counts[best]) best = i;
		return best;
	}

	/// <summary>
	/// Factions that own at least one town.
	/// </summary>

	static public List<int> GetFactions (bool excludePirates)
	{
		var factions = new List<int>();

		for (int i = 0; i < list.size; ++i)
		{
			int f = list[i].factionID;
			if (f == 0 && excludePirates) continue;
			factions.Add(f, true);
		}
		return factions;
	}

	/// <summary>
	/// Whether the position is too close to an existing town to place another one.
	/// </summary>

	static public bool IsCloseToTown (Vector3 pos)
	{
		float min = minimumPlacementDistance * minimumPlacementDistance;

		for (int i = 0; i < list.size; ++i)
			if (GameTools.GetFlatSqrDistance(list[i].position, pos) < min) return true;
		return false;
	}
}
