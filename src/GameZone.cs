using UnityEngine;
using TNet;

/// <summary>
/// Properties of the zone the player is in: its type, level, flags and contest state. One per zone
/// scene; the host sets it up when the channel is first joined and everyone else receives it.
/// </summary>

public class GameZone : TNBehaviour
{
	/// <summary>
	/// Kind of zone. World and Normal are both the persistent world zones.
	/// </summary>

	public enum RegionType : byte
	{
		World = 0,
		Normal = World,
		Combat,
		Duel,
		Heroic,
		Raid,
		Battle,
		Questing,
		Isle,
	}

	/// <summary>
	/// Zone instance in the current scene.
	/// </summary>

	static public GameZone instance;

	/// <summary>
	/// Region type to use for the next zone that gets created. Set before joining a channel.
	/// </summary>

	static public RegionType desiredRegionType = RegionType.World;

	/// <summary>
	/// Challenge level to use for the next instance that gets created. Set before joining a channel.
	/// </summary>

	static public int initialLevel = 1;

	/// <summary>
	/// Type of the current zone.
	/// </summary>

	static public RegionType regionType = RegionType.World;

	/// <summary>
	/// Challenge level of the current zone.
	/// </summary>

	static public int challengeLevel = 0;

	/// <summary>
	/// Set by ZoneCreator once the zone has been fully built.
	/// </summary>

	static public bool isReady = false;

	// Flags set on the zone (boss, bossDead, lockTeams, battle, noRespawn, ffa, open, safe...)
	static DataNode mFlags = new DataNode("Flags");

	// Server time (ms) at which the contest ends and the zone lock after it ends
	static long mContestEnd = 0;
	static long mLockEnd = 0;

	// Ban votes: target player ID -> IDs of the players who voted
	static System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> mVotes =
		new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();

	/// <summary>
	/// Channel ID of the zone.
	/// </summary>

	static public int id { get { return TNManager.channelID; } }

	/// <summary>
	/// Seconds left: above 0 while contested, below 0 while locked after a contest, 0 otherwise.
	/// </summary>

	static public float contestedTime
	{
		get
		{
			long now = TNManager.serverTime;
			if (now < mContestEnd) return (mContestEnd - now) * 0.001f;
			if (now < mLockEnd) return (now - mLockEnd) * 0.001f;
			return 0f;
		}
	}

	/// <summary>
	/// Whether a contest for the zone is under way.
	/// </summary>

	static public bool isContested { get { return TNManager.serverTime < mContestEnd; } }

	/// <summary>
	/// Safe zones can't be contested.
	/// </summary>

	static public bool isSafe { get { return Get<bool>("safe"); } set { Set("safe", value); } }

	/// <summary>
	/// Free-for-all: everyone is hostile to everyone.
	/// </summary>

	static public bool isFFA { get { return Get<bool>("ffa"); } }

	/// <summary>
	/// Whether PvP can't be avoided here (white flags don't protect).
	/// </summary>

	static public bool isForcedPvP
	{
		get
		{
			return isFFA || GameConfig.alwaysAtWar || regionType == RegionType.Duel ||
				regionType == RegionType.Battle || Get<bool>("battle");
		}
	}

	/// <summary>
	/// Whether the zone is at war.
	/// </summary>

	static public bool isInCombat { get { return isContested || Get<bool>("battle"); } }

	/// <summary>
	/// Pirates are defeated once the first pirate town has been lost, or if there are none.
	/// </summary>

	static public bool piratesDefeated { get { return Get<bool>("pd") || (isReady && GameTown.Count(0) == 0); } }

	/// <summary>
	/// Whether there is room for another player.
	/// </summary>

	static public bool canInvite { get { return GamePlayer.CountNonObservers() < Mathf.Max(15, ZoneCreator.terrainSize * 15 / 256); } }

	/// <summary>
	/// Level of the loot dropped in this zone.
	/// </summary>

	static public int lootLevel { get { return challengeLevel; } }

	/// <summary>
	/// Multiplier applied to rewards.
	/// </summary>

	static public float rewardMultiplier
	{
		get
		{
			if (regionType == RegionType.Raid) return 2f;
			if (regionType == RegionType.Heroic) return 1.5f;
			return 1f;
		}
	}

	/// <summary>
	/// Multiplier applied to the cost of items and repairs.
	/// </summary>

	static public float itemCostMultiplier { get { return 1f + challengeLevel * 0.25f; } }

	/// <summary>
	/// Multiplier applied to the resource cost of skills.
	/// </summary>

	static public float skillCostMultiplier { get { return 1f + challengeLevel * 0.25f; } }

	/// <summary>
	/// Minimum time before a dead player can respawn.
	/// </summary>

	static public float respawnDelay { get { return isContested ? 15f : 5f; } }

	/// <summary>
	/// Damage type of the zone's bosses.
	/// </summary>

	static public PlayerItem.DamageType damageType { get { return (PlayerItem.DamageType)Get<int>("damage", (int)PlayerItem.DamageType.Direct); } }

	/// <summary>
	/// Retrieve a zone flag.
	/// </summary>

	static public T Get<T> (string key) { return mFlags.GetChild<T>(key); }

	/// <summary>
	/// Retrieve a zone flag.
	/// </summary>

	static public T Get<T> (string key, T def) { return mFlags.GetChild<T>(key, def); }

	/// <summary>
	/// Set a zone flag on all players.
	/// </summary>

	static public void Set (string key, object val)
	{
		if (instance != null) instance.tno.Send("OnSetFlag", Target.AllSaved, key, val);
		else mFlags.SetChild(key, val);
	}

	[RFC] void OnSetFlag (string key, object val) { mFlags.SetChild(key, val); }

	/// <summary>
	/// Whether the specified faction may capture towns of this zone and keep them.
	/// </summary>

	static public bool CanCaptureToOwn (int faction) { return CanCaptureToOwn(TNManager.channelID, faction); }

	/// <summary>
	/// Whether the specified faction may capture towns of the specified zone and keep them: it must be
	/// present there or hold a neighbouring zone, unless it can capture anywhere. Pirates always can.
	/// </summary>

	static public bool CanCaptureToOwn (int zoneID, int faction)
	{
		if (faction <= 0) return true;
		ZoneData zone = GameWorld.GetZone(zoneID, false);
		if (zone == null) return true;
		if (faction < zone.factions.Length && zone.factions[faction] > 0) return true;

		var fac = GameConfig.GetFaction(faction);
		if (fac != null && fac.GetChild<bool>("capAnywhere")) return true;

		return IsHeldBy(GameWorld.GetZone(zone.x - 1, zone.y), faction) ||
			IsHeldBy(GameWorld.GetZone(zone.x + 1, zone.y), faction) ||
			IsHeldBy(GameWorld.GetZone(zone.x, zone.y - 1), faction) ||
			IsHeldBy(GameWorld.GetZone(zone.x, zone.y + 1), faction);
	}

	static bool IsHeldBy (ZoneData zone, int faction) { return zone != null && !zone.isBlocked && zone.dominantPlayerFaction == faction; }

	/// <summary>
	/// Start a contest for the zone (10 minutes).
	/// </summary>

	static public void BeginContest ()
	{
		if (instance == null || contestedTime != 0f) return;
		instance.tno.Send("OnContest", Target.AllSaved, TNManager.serverTime + 600000L, 0L);
	}

	/// <summary>
	/// End the contest once a single player faction holds all the towns, locking the zone for 30 minutes.
	/// </summary>

	static public void EndWarIfPossible ()
	{
		if (instance == null || !isContested || !TNManager.isHosting) return;
		if (GameTown.GetFactions(false).size > 1) return;
		EndWar();
	}

	static void EndWar ()
	{
		long now = TNManager.serverTime;
		instance.tno.Send("OnContest", Target.AllSaved, now, now + 1800000L);
		UpdateChannelInfo(false);
	}

	[RFC] void OnContest (long contestEnd, long lockEnd)
	{
		mContestEnd = contestEnd;
		mLockEnd = lockEnd;
	}

	/// <summary>
	/// Vote to ban the specified player. The host kicks the player once most of the others agree.
	/// </summary>

	static public void BeginBanVote (int playerID)
	{
		if (instance != null) instance.tno.Send("OnBanVote", Target.Host, playerID, TNManager.playerID);
	}

	[RFC] void OnBanVote (int playerID, int voterID)
	{
		System.Collections.Generic.HashSet<int> votes;
		if (!mVotes.TryGetValue(playerID, out votes)) mVotes[playerID] = votes = new System.Collections.Generic.HashSet<int>();
		votes.Add(voterID);

		// Everyone but the player in question counts
		if (votes.Count * 2 > TNManager.players.size)
		{
			mVotes.Remove(playerID);
			GameConfig.instance.tno.Send("Kick", playerID);
		}
	}

	/// <summary>
	/// Reward everyone present for a pirate kill. Called by the host.
	/// </summary>

	static public void AwardPirateXP ()
	{
		if (instance != null) instance.tno.Send("OnPirateXP", Target.All);
	}

	[RFC] void OnPirateXP ()
	{
		if (MyPlayer.ownedShip == null) return;
		MyPlayer.AwardXP(2f * rewardMultiplier);
		if (MyPlayer.activeFaction > 0) MyPlayer.AdjustReputation(MyPlayer.activeFaction, 1f);
	}

	/// <summary>
	/// Publish the zone's state (players, contest, towns) on the world map.
	/// Pass 'true' when the local player is about to leave.
	/// </summary>

	static public void UpdateChannelInfo (bool leaving = false)
	{
		ZoneData zone = GameWorld.region;
		if (zone == null) return;

		zone.playerCount = TNManager.players.size + (leaving ? 0 : 1);
		zone.contestedTime = contestedTime;

		if (isReady)
		{
			int[] towns = GameTown.CountAll(false);
			for (int i = 0; i < zone.factions.Length; ++i)
				zone.factions[i] = (byte)((i < towns.Length) ? towns[i] : 0);
		}
		GameWorld.Sync();
	}

	void Awake ()
	{
		instance = this;
		isReady = false;
		mFlags = new DataNode("Flags");
		mContestEnd = 0;
		mLockEnd = 0;
		mVotes.Clear();
	}

	void OnDestroy ()
	{
		if (instance == this)
		{
			instance = null;
			isReady = false;
		}
	}

	/// <summary>
	/// The host decides the zone's type and level when the channel is first joined; the others get them.
	/// </summary>

	void OnNetworkJoinChannel (bool success, string msg)
	{
		// Zones set up earlier have already received their info with the saved calls
		if (!success || Get<bool>("init")) return;

		regionType = desiredRegionType;
		ZoneData zone = GameWorld.region;
		challengeLevel = (zone != null) ? zone.challengeLevel : initialLevel;

		if (TNManager.isHosting)
		{
			if (regionType == RegionType.Heroic || regionType == RegionType.Raid)
				Set("damage", (int)PlayerItem.DamageType.Heat + GameConfig.random.Range(5));

			tno.Send("OnZoneInfo", Target.AllSaved, (byte)regionType, challengeLevel);
			Set("init", true);
		}
	}

	[RFC] void OnZoneInfo (byte type, int level)
	{
		regionType = (RegionType)type;
		challengeLevel = level;
	}

	/// <summary>
	/// The host ends contests that ran out of time.
	/// </summary>

	void Update ()
	{
		if (mContestEnd != 0 && TNManager.isHosting && mLockEnd == 0 && !isContested) EndWar();
	}
}
