using UnityEngine;
using TNet;
using System.Collections.Generic;

/// <summary>
/// Responsible for spawning ships based on faction size. This how the game achieves dynamic difficulty adjustment.
/// The larger player groups end up playing in more difficult worlds with more ships, while smaller groups end up
/// playing in worlds with fewer ships.
/// </summary>

public class TeamManager : TNBehaviour
{
    public static TeamManager instance;

    public static bool pirateRaidInProgress
    {
        get
        {
            if (instance != null)
            {
                long time = TNManager.serverTime / 1000;
                return instance.mRaidStart < time && instance.mRaidEnd > time;
            }
            return false;
        }
    }

    [ContextMenu("Pause")]
    void Pause () { isPaused = true; }

    [ContextMenu("Unpause")]
    void Unpause () { isPaused = false; }

    bool mPaused = false;

    public bool isPaused
    {
        get
        {
            return mPaused || GameZone.Get<bool>("noRespawn");
        }
        set
        {
            if (mPaused != value)
            {
                SetPause(value);
                tno.Send("SetPause", Target.OthersSaved, value);
            }
        }
    }

    [RFC] void SetPause (bool val) { mPaused = val; }

    int mFactionCount = 0;
    int[] mTowns = null;
    int[] mShips = null;
    int[] mPlayers = null;
    TNet.List<GameTown> mRespawnList = new TNet.List<GameTown>();
    long mNextPirateTime = 0;
    long mRaidStart = 0;
    long mRaidEnd = 0;

    /// <summary>
    /// Start the raids.
    /// </summary>

    public static void StartRaid ()
    {
        if (!pirateRaidInProgress)
        {
            if (MyPlayer.ownedShip != null && MyPlayer.ownedShip.isActive)
            {
                NGUITools.AddMissingComponent<QuestRaid>(MyPlayer.ownedShip.gameObject);
                if (UIQuestLog.instance != null) UIQuestLog.instance.Refresh();
            }
            ResetPirateRaidTimer(0);
        }
    }

    /// <summary>
    /// Reset the pirate raid timer.
    /// </summary>

    public static void ResetPirateRaidTimer (int delay = -1)
    {
        if (instance != null)
        {
            if (delay < 0)
            {
                delay = UnityEngine.Random.Range(1500, 2100);
                int players = GamePlayer.CountNonObservers();
                if (players > 1) delay /= players;
                if (delay < 300) delay = 300;
            }
            instance.mRaidStart = TNManager.serverTime / 1000 + delay;
            instance.mRaidEnd = instance.mRaidStart + 30u;
            instance.tno.Send("SetRaidTime", Target.OthersSaved, instance.mRaidStart, instance.mRaidEnd);
            instance.mNextPirateTime = instance.mRaidStart;
        }
    }

    /// <summary>
    /// Set the timestamps for the raids.
    /// </summary>

    [RFC] protected void SetRaidTime (long start, long end)
    {
        mRaidStart = start;
        mRaidEnd = end;
    }

    /// <summary>
    /// Set the static instance.
    /// </summary>

    void Awake () { instance = this; }

    /// <summary>
    /// Wait for the zone to finish loading and for players to be ready, then set the repeating
    /// function that will adjust difficulty over time.
    /// </summary>

    System.Collections.IEnumerator Start ()
    {
        ResetPirateSpawnTimer();

        while (TNManager.isJoiningChannel || UILoadingScreen.isVisible ||
            Pathfinding.instance == null || !Pathfinding.instance.isValid)
            yield return null;

        const float maxTime = 3f;
        float end = Time.time + maxTime;

        mMaxAllies = Mathf.Max(3, Mathf.RoundToInt(5f * ZoneCreator.sizeMultiplier));
        mMaxPirates = Mathf.Max(3, Mathf.RoundToInt(GameConfig.maxPirates * ZoneCreator.sizeMultiplier));

        while (end > Time.time)
        {
            bool isReady = false;

            for (int i = 0; i < GamePlayer.list.size; ++i)
            {
                GamePlayer p = GamePlayer.list[i];

                if (p.isObserver) continue;
                if (p.isReadyToRespawn)
                {
                    isReady = true;
                    break;
                }

            }
            if (isReady) break;
            yield return null;
        }

        InvokeRepeating("PeriodicUpdate", 0.001f, 1f);
    }

    /// <summary>
    /// Reset the timer for the next pirate replacement.
    /// </summary>

    void ResetPirateSpawnTimer ()
    {
        float seconds = UnityEngine.Random.Range(0.8f, 1.2f) * 2f;
        mNextPirateTime = TNManager.serverTime / 1000 + Mathf.RoundToInt(seconds);
    }

    /// <summary>
    /// Collect all towns safe to spawn in at this time.
    /// </summary>

    void CollectRespawnTowns (int factionID)
    {
        mRespawnList.Clear();

        for (int i = 0; i < GameTown.list.size; ++i)
        {
            GameTown town = GameTown.list[i];

            // Skip factions that we're hostile towards
            if (GameConfig.GetReaction(town.factionID, factionID) == GameConfig.Reaction.Hostile) continue;

            // Can't respawn a town that can't create ships
            if (town.canCreateShips)
            {
                float time = 0f;

                // Town is available if it's not on cool-down
                if (!mCooldowns.TryGetValue(town, out time) || time < Time.time) mRespawnList.Add(town);
            }
            else
            {
                float time = Time.time + (town.factionID == 0 ? 15f : 10f);
                if (mCooldowns.ContainsKey(town)) mCooldowns[town] = Mathf.Max(mCooldowns[town], time);
                else mCooldowns.Add(town, time);
            }
        }
    }

    Dictionary<GameTown, float> mCooldowns = new Dictionary<GameTown, float>();
    int mMaxPirates = 5;
    int mMaxAllies = 5;

    void CooldownTown (GameTown town, bool increasedCooldown)
    {
        float limit = increasedCooldown ? Mathf.Max(10f, ((mTowns[town.factionID] > 2) ? 25f : 15f)
            - GameZone.challengeLevel * 2) : 10f;

        if (town.factionID == 0 && limit < 15f) limit = 15f;
        limit += Time.time;

        if (mCooldowns.ContainsKey(town)) mCooldowns[town] = Mathf.Max(mCooldowns[town], limit);
        else mCooldowns.Add(town, limit);
        mRespawnList.Remove(town);
    }

    /// <summary>
    /// Create a ship in a random location. There's an extra tier of possibility in this function.
    /// </summary>

    static public void CreateRandomShip (Vector3 pos, float rot, int faction, int size = 0)
    {
        int levelBoost = GameZone.challengeLevel;

        if (levelBoost > 12)
        {
            ++size;

            if (levelBoost > 15 && UnityEngine.Random.value < 0.025f)
            {
                ++size;

                if (faction == 0 && levelBoost > 20)
                {
                    if (UnityEngine.Random.value < 0.025f) ++size;
                }
            }
        }
        else if (levelBoost > 8)
        {
            if (UnityEngine.Random.value < (12 - levelBoost) * 0.05f) ++size;
        }

        if (size > 3) size = 3;
        if (size < 0) size = 0;

        GameShip.CreateRandom(pos, rot, faction, size, 0, false);
    }

    [System.NonSerialized]
    bool mKing = true;

    [RFC] void CreatedPirateKing () { mKing = false; }

    /// <summary>
    /// Periodically try to create new ships based on the number of players per faction.
    /// </summary>

    void PeriodicUpdate ()
    {
        if (!TNManager.isHosting) return;

        bool paused = isPaused;
        int levelBoost = GameZone.challengeLevel;
        mFactionCount = GameConfig.factions.children.size;

        if (mShips == null || mShips.Length != mFactionCount)
        {
            mShips = new int[mFactionCount];
            mTowns = new int[mFactionCount];
            mPlayers = new int[mFactionCount];
        }
        else
        {
            for (int i = 0; i < mFactionCount; ++i)
            {
                mTowns[i] = 0;
                mShips[i] = 0;
                mPlayers[i] = 0;
            }
        }

        for (int i = 0; i < GameTown.list.size; ++i)
        {
            GameTown t = GameTown.list[i];
            mTowns[t.factionID]++;
        }

        for (int i = 0; i < GameShip.list.size; ++i)
        {
            GameShip s = GameShip.list[i];

            if (s)
            {
                mShips[s.factionID]++;
                if (s.player != null) mPlayers[s.factionID]++;
            }
        }

        // The number of pirates may need to increase based on the number of players
        GameZone.RegionType region = GameZone.regionType;
        int playerCount = GamePlayer.CountNonObservers();
        int MAX_PIRATES = mMaxPirates;

        if (region == GameZone.RegionType.Heroic || region == GameZone.RegionType.Raid ||
            TNManager.GetServerOption<bool>("morePirates"))
        {
            MAX_PIRATES = Mathf.Max(MAX_PIRATES, playerCount / 2);
        }

        bool raidInProgress = pirateRaidInProgress;
        long time = TNManager.serverTime / 1000;

        if (mRaidEnd != 0 && mRaidEnd < time)
        {
            ResetPirateRaidTimer();
        }
        else if (!paused && mRaidStart < time && mNextPirateTime < time)
        {
            ZoneData zone = GameWorld.region;
            bool raidStarted = false;

            // The raid must only happen once the player has completed the start quest (defeat all pirates)
            if (GameZone.piratesDefeated && region == GameZone.RegionType.Normal)
            {
                if (raidInProgress || levelBoost > 0 || GameZone.isContested ||
                    playerCount >= TNManager.GetServerOption<int>("playersForRaids", 5))
                {
                    StartRaid();

                    // The redirect check only succeeds if this is not the only pirate zone, or the raid is already in progress
                    bool redirect = (zone != null && zone.playerTownCount < 4) ||
                        (raidInProgress || playerCount > 5) ||
                        GameZone.isContested;

                    if (!redirect && zone != null && !zone.isBlocked)
                    {
                        ZoneData z0 = GameWorld.GetZone(zone.x, zone.y + 1);
                        ZoneData z1 = GameWorld.GetZone(zone.x, zone.y - 1);
                        ZoneData z2 = GameWorld.GetZone(zone.x + 1, zone.y);
                        ZoneData z3 = GameWorld.GetZone(zone.x - 1, zone.y);

                        if (z0 != null && !z0.isBlocked && z0.playerTownCount < 4) redirect = true;
                        else if (z1 != null && !z1.isBlocked && z1.playerTownCount < 4) redirect = true;
                        else if (z2 != null && !z2.isBlocked && z2.playerTownCount < 4) redirect = true;
                        else if (z3 != null && !z3.isBlocked && z3.playerTownCount < 4) redirect = true;
                    }

                    if (!redirect || GameTown.Count(0) > 2)
                    {
                        ResetPirateRaidTimer();
                    }
                    else
                    {
                        ResetPirateSpawnTimer();

                        if (mShips[0] < Mathf.Max(5, playerCount))
                        {
                            Vector3 pos;
                            float rot;

                            if (GameShip.GetRandomSpawnPosition(out pos, out rot))
                            {
                                CreateRandomShip(pos, rot, 0);
                                ++mShips[0];
                            }
                        }
                        else
                        {
                            ResetPirateRaidTimer();
                        }
                    }
                    raidStarted = true;
                }
            }
            if (!raidStarted) ResetPirateRaidTimer();
        }

        // Spawn all players
        for (int i = 0; i < GamePlayer.list.size; ++i)
        {
            GamePlayer p = GamePlayer.list[i];

            if (p.ship == null && p.isReadyToRespawn && !p.isObserver)
            {
                int t = p.factionID;
                if (t == -1 || t >= mShips.Length) continue;

                // Let the player choose a town to respawn in
                if (!paused)
                {
                    CollectRespawnTowns(t);
                    GameTown town = p.ChooseRespawn(mRespawnList);
                    if (town != null) CooldownTown(town, false);

                    try
                    {
                        ++mShips[t];
                        ++mPlayers[t];
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError("Player faction " + t + " " + mShips.Length + " " + mPlayers.Length + "\n" + ex.Message);
                    }
                }
                else
                {
                    // Spawn in a random location
                    Vector3 pos;
                    float rot;

                    if (GameShip.GetRandomSpawnPosition(out pos, out rot))
                    {
                        p.ChooseRespawn(pos, rot);
                        try
                        {
                            ++mShips[t];
                            ++mPlayers[t];
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogError("Player faction " + t + " " + mShips.Length + " " + mPlayers.Length + "\n" + ex.Message);
                        }
                    }
                }
            }
        }

        int MAX_ALLIES = mMaxAllies;
        int MAX_ALLOWED = Mathf.Max(Mathf.Max(region == GameZone.RegionType.Raid ? 12 : 8,
            Mathf.RoundToInt(8 * ZoneCreator.sizeMultiplier)), playerCount);

        for (int i = 1; i < mFactionCount; ++i)
        {
            if (MAX_ALLIES < mShips[i]) MAX_ALLIES = Mathf.Min(MAX_ALLOWED, mShips[i]);
        }

        if (MAX_PIRATES > MAX_ALLOWED) MAX_PIRATES = MAX_ALLOWED;

        // Remove any ships that exceed the maximum number allowed
        for (int i = 0; i < mFactionCount; ++i)
        {
            if (mShips[i] > MAX_ALLOWED)
            {
                for (int b = 0; b < GameShip.list.size; ++b)
                {
                    GameShip s = GameShip.list[b];

                    if (s != null && s.factionID == i && s.player == null &&
                        s.isActive && !s.isQuestUnit && s.bossTier < 4)
                    {
                        s.isActive = false;
                        --mShips[i];
                        break;
                    }
                }
            }
        }

        // When paused, we don't want to spawn new ships
        if (paused) return;

        // Count the non-pirate ships
        int totalShips = 0;

        for (int i = 1; i < mFactionCount; ++i)
        {
            totalShips += mShips[i];
        }

        bool oneFactionPerURC = !GameZone.isContested && !GameConfig.alwaysAtWar;
        int adjustedALLIES = Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 5);
        int adjustedMAX = Mathf.RoundToInt(ZoneCreator.sizeMultiplier * 10);

        int numPlayers = GamePlayer.CountNonObservers();

        // Create a new faction king if desired
        if (mKing)
        {
            if (region == GameZone.RegionType.Raid && GameTown.Count(0) < 2 &&
                numPlayers >= TNManager.GetServerOption<int>("kingRequirement", 11))
            {
                string king = CreateDragon(GameZone.damageType);

                if (king != null)
                {
                    mKing = false;
                    GameZone.Set("boss", king);
                    tno.Send("CreatedPirateKing", Target.OthersSaved);
                }
            }
            else if (region == GameZone.RegionType.Heroic && GameZone.challengeLevel >= 25 &&
                numPlayers >= TNManager.GetServerOption<int>("kingRequirement", 11))
            {
                // Boss is not yet defined, create one at a random location
                Vector3 pos;
                float rot;

                if (GameShip.GetRandomSpawnPosition(out pos, out rot))
                {
                    mKing = false;

                    int challenge = Mathf.Min(GameZone.challengeLevel / 2, 5);
                    string king = GameShip.CreateRandom(pos, rot, 0, 4, challenge, false);
                    GameZone.Set("boss", king);
                    tno.Send("CreatedPirateKing", Target.OthersSaved);
                }
            }
        }

        // Spawn missing ships
        for (int i = 0; i < mFactionCount; ++i)
        {
            int ships = mShips[i];
            int towns = mTowns[i];

            // Skip factions with no towns
            if (towns == 0) continue;

            // Factions with few towns are limited based on the number of players
            if (i == 0 || GameConfig.challengeScale > 1f)
            {
                // One captain / town
                if (towns == 1)
                {
                    if (ships > Mathf.Max(playerCount - 3, 2)) continue;
                }
                // Two captains / towns
                else if (towns == 2)
                {
                    if (ships > Mathf.Max(playerCount - 2, 3)) continue;
                }
            }

            // Check pirate really quick to see if we've reached the max number of ships
            if (i == 0)
            {
                // Stop respawning pirates when the max is reached
                if (ships >= MAX_PIRATES) continue;
            }
            else
            {
                // Limit the total number of allied ships
                if (oneFactionPerURC && totalShips >= MAX_ALLIES) continue;

                // Stop respawning allied factions if the number goes above the limit and there are already other factions on the map
                if (ships > mMaxAllies && ships + 1 >= MAX_ALLIES) continue;
            }

            // Collect a list of towns that this faction can respawn ships in
            CollectRespawnTowns(i);

            if (mRespawnList.size == 0) continue;

            // Pick a random town
            int townID = GameConfig.random.Range(mRespawnList.size);
            GameTown town = mRespawnList[townID];

            CooldownTown(town, i == 0);

            // Pirates get to spawn larger units when there are more allied ships
            if (i == 0)
            {
                int units = 0;

                if (totalShips > adjustedALLIES && UnityEngine.Random.value < Mathf.Min(0.5f, 0.1f * (totalShips - adjustedALLIES))) ++units;
                if (totalShips > adjustedMAX && UnityEngine.Random.value < 0.1f * (totalShips - adjustedMAX)) ++units;

                CreateRandomShip(town.respawnPos, town.respawnAngle, i, units);
            }
            else
            {
                CreateRandomShip(town.respawnPos, town.respawnAngle, i);
            }

            if (oneFactionPerURC && i != 0) ++totalShips;
            ++mShips[i];
        }
    }

    /// <summary>
    /// Create a pirate king dragon belonging to the specified damage type.
    /// </summary>

    static internal string CreateDragon (PlayerItem.DamageType type)
    {
        float scale = 1f;
        string name = null;
        string model = null;

        switch (type)
        {
            case PlayerItem.DamageType.Heat:
                name = "Crimdrac";
                model = "Dragon01";
                break;
            case PlayerItem.DamageType.Cold:
                name = "Fraezulenath";
                model = "Dragon03";
                break;
            case PlayerItem.DamageType.Acid:
                name = "Yshazithar";
                model = "Dragon02";
                break;
            case PlayerItem.DamageType.Electricity:
                name = "Sharazzi";
                model = "Dragon04";
                break;
            case PlayerItem.DamageType.Nether:
                scale = 1.25f; // Somewhat extra-big
                name = "Neshazifaen";
                model = "Dragon05";
                break;
        }

        float hpBonus = 30f * GameConfig.Get<float>("captainHP", 4f);
        float dpsBonus = 2f * GameConfig.Get<float>("captainDPS", 1.25f);

        Vector3 pos;
        float rot;

        if (GameShip.GetRandomSpawnPosition(out pos, out rot))
        {
            GameShip.Create(name, model, 0, pos, rot, GameZone.challengeLevel, hpBonus, scale * dpsBonus, 5);
            return name;
        }
        return null;
    }
}
