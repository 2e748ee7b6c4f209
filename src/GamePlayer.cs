using UnityEngine;
using System.Collections;
using TNet;

/// <summary>
/// Common network player, be it local or remote.
/// </summary>

public class GamePlayer : TNBehaviour
{
	static public TNet.List<GamePlayer> list = new TNet.List<GamePlayer>();

	public TNet.Player netPlayer;
	[System.NonSerialized] public GameShip ship;

	[System.NonSerialized] public string steamID;
	[System.NonSerialized] public string steamUser;
	[System.NonSerialized] public string ipAddress;
	[System.NonSerialized] public bool isVACBanned = false;

	// Last ship item
	[System.NonSerialized] TNet.DataNode mShipItem = null;
	[System.NonSerialized] int mCargoSlots = 0;
	[System.NonSerialized] string mCountryCode = null;
	[System.NonSerialized] bool mAFK = false;
	[System.NonSerialized] int mCombatSeconds = 0;

	/// <summary>
	/// Current player.
	/// </summary>

	static public GamePlayer me { get; private set; }

	/// <summary>
	/// Last ship data (Read-only).
	/// </summary>

	public TNet.DataNode shipItem
	{
		get
		{
			if (mShipItem == null)
			{
				string shipName = netPlayer.dataNode.GetChild<string>("ship");

				if (string.IsNullOrEmpty(shipName))
				{
					// Legacy support
					PlayerItem item = netPlayer.dataNode.GetChild<PlayerItem>("Ship");

					if (item != null)
					{
						shipName = item.name;
						netPlayer.dataNode.RemoveChild("Ship");
					}
				}

				if (!string.IsNullOrEmpty(shipName))
				{
					SetShip(shipName);
				}
			}
			return mShipItem;
		}
		set { mShipItem = value; }
	}

	/// <summary>
	/// Number of cargo slots availabe on this ship.
	/// </summary>

	public int cargoSlots { get { return mCargoSlots; } }

	/// <summary>
	/// Prefab name of the ship.
	/// </summary>

	public string shipPrefab
	{
		get
		{
			var dataNode = netPlayer.dataNode;

			// Temporary ship always takes precedence
			string temp = dataNode.GetChild<string>("tempShip");
			if (!string.IsNullOrEmpty(temp)) return temp;
			return dataNode.GetChild<string>("ship", "Sloop");
		}
	}

	static OnLoadCallback mOnLoad;

	/// <summary>
	/// Country where this player is currently from.
	/// </summary>

	public string countryCode { get { return mCountryCode; } }

	/// <summary>
	/// Whether this player is in observer mode.
	/// </summary>

	public bool isObserver { get { return Get<bool>("observer"); } }

	/// <summary>
	/// Experience of the player.
	/// </summary>

	public int xp { get { return GetResource("xp"); } }

	/// <summary>
	/// Get the specified resource by name.
	/// Since we've changed resources to be obfuscated, the only way to get them is by going through this function.
	/// </summary>

	public int GetResource (string name)
	{
		var dataNode = data;
		var resources = dataNode.GetChild("Resources");
		if (resources == null) return 0;
		var value = resources.GetChild(name);

		if (value == null)
		{
			if (name == "xp")
			{
				// Legacy support
				TNet.DataNode oldXP = dataNode.GetChild("xp");
				if (oldXP == null) return 0;
				int val = oldXP.Get<int>();
				resources.SetChild("xp", new ObsInt(val));
				dataNode.RemoveChild("xp");
				return val;
			}
			return 0;
		}
		return value.Get<int>();
	}

	/// <summary>
	/// Gold that this player has.
	/// </summary>

	public int gold { get { return GetResource("gold"); } }

	/// <summary>
	/// Wood that this player has.
	/// </summary>

	public int wood { get { return GetResource("wood"); } }

	/// <summary>
	/// Stone that this player has.
	/// </summary>

	public int stone { get { return GetResource("stone"); } }

	/// <summary>
	/// Powder that this player has.
	/// </summary>

	public int powder { get { return GetResource("powder"); } }

	/// <summary>
	/// Sync Steam user data with the other players.
	/// </summary>

	void SyncSteamData ()
	{
		steamID = Steam.steamID;
		steamUser = Steam.username;
		ipAddress = TNet.Tools.externalAddress.ToString();
		tno.Send("SetUserData", Target.OthersSaved, steamID, steamUser, ipAddress);
	}

	[RFC]
	void SetUserData (string id, string user, string address)
	{
		steamID = id;
		steamUser = user;
		ipAddress = address;
	}

	[RFC]
	void SetVAC (bool val) { isVACBanned = val; }

	/// <summary>
	/// Choose a ship to use on the next respawn.
	/// </summary>

	public void SetShip (string shipType)
	{
		TNet.DataNode ship = GameConfig.GetShipData(shipType);

		if (ship == null)
		{
			Debug.LogError("Unable to choose ship " + shipType);
			return;
		}

		mShipItem = ship.Clone();
		mCargoSlots = ship.GetChild<int>("cargo", 2);
		netPlayer.dataNode.SetChild("ship", shipType);
	}

	/// <summary>
	/// Whether this player object represents the current player.
	/// </summary>

	public bool isMe { get { return netPlayer == TNManager.player; } }

	/// <summary>
	/// Convenience property that grabs the player's data.
	/// </summary>

	public TNet.DataNode data { get { return (netPlayer != null) ? netPlayer.dataNode : null; } }

	/// <summary>
	/// Player's world data. Old world data used to be stored as "World #", so this is for backwards compatibility.
	/// </summary>

	public TNet.DataNode worldData
	{
		get
		{
			TNet.DataNode dataNode = data;
			TNet.DataNode worlds = dataNode.GetChild("Worlds", false);
			if (worlds != null) return worlds.GetChild(GameWorld.seed.ToString(), true);

			// One-time only call to upgrade the data format.
			if (GamePlayer.me == this)
			{
				worlds = dataNode.AddChild("Worlds");

				for (int i = 0; i < dataNode.children.size; )
				{
					TNet.DataNode child = dataNode.children[i];

					if (child.name.StartsWith("World "))
					{
						dataNode.children.RemoveAt(i);
						worlds.children.Add(child);
						child.name = child.name.Substring(6);
					}
					else ++i;
				}
				return worlds.GetChild(GameWorld.seed.ToString(), true);
			}
			return dataNode.GetChild("World " + GameWorld.seed, true);
		}
	}

	/// <summary>
	/// Town the player last respawned in.
	/// </summary>

	public GameTown respawnTown
	{
		get
		{
			string name = worldData.GetChild<string>("town", null);
			return string.IsNullOrEmpty(name) ? null : GameTown.Find(name);
		}
	}

	/// <summary>
	/// Actual respawn position, regardless of the respawn town.
	/// </summary>

	public Vector3 respawnPos
	{
		get
		{
			GameTown town = respawnTown;
			return (town != null) ? town.respawnPos : worldData.GetChild<Vector3>("pos", Vector3.zero);
		}
	}

	/// <summary>
	/// Actual respawn angle, regardless of the respawn town.
	/// </summary>

	public float respawnAngle
	{
		get
		{
			GameTown town = respawnTown;
			return (town != null) ? town.respawnAngle : worldData.GetChild<float>("angle", 0f);
		}
	}

	/// <summary>
	/// Last respawn side in the random spawn position mode.
	/// </summary>

	public int respawnSide { get { return worldData.GetChild<int>("side", -1); } }

	/// <summary>
	/// Active faction ID. If the player has an active ship (IsActive), this is the value most commonly used,
	/// as the player is considered to be adopting their active ship's faction of choice.
	/// </summary>

	public int activeFaction { get { return (ship != null) ? ship.factionID : factionID; } }

	/// <summary>
	/// Faction ID. Might be different from the one governing the ship, depending on who (who's loaded it).
	/// </summary>

	public int factionID { get { return (GameZone.regionType == GameZone.RegionType.Duel ||
		GameZone.regionType == GameZone.RegionType.Battle ||
		GameZone.Get<bool>("lockTeams")) ? mStartingFaction : worldData.GetChild<int>("faction", TNManager.isConnected ? -1 : 2); } }

	[System.NonSerialized] int mStartingFaction = 1;

	/// <summary>
	/// Starting faction in the team battle. Set when the player joins the channel.
	/// </summary>

	public int startingFaction
	{
		get { return mStartingFaction; }
		set { mStartingFaction = value; }
	}

	/// <summary>
	/// Player's name, convenience function.
	/// </summary>

	public string name { get { return netPlayer.name; } }

	/// <summary>
	/// Time (in seconds) required to respawn.
	/// </summary>

	public float respawnDelay
	{
		get { return Mathf.Max(GameZone.respawnDelay, GetRegional<float>("respawnDelay")); }
		set
		{
			if (GetRegional<float>("respawnDelay") != value)
			{
				SetRegional("respawnDelay", value);
			}
		}
	}

	/// <summary>
	/// Talent points this level represents.
	/// </summary>

	public int talentPoints
	{
		get
		{
			int points, baseXP, neededXP;
			GameConfig.GetPointsFromXP(xp, out points, out baseXP, out neededXP);
			return Mathf.Min(750, points);
		}
	}

	/// <summary>
	/// Same as talent points, just without a cap, so it can be used in dev testing without being confusing.
	/// </summary>

	internal int uncappedTalentPoints
	{ 
		get 
		{
			int points, baseXP, neededXP;
			GameConfig.GetPointsFromXP(xp, out points, out baseXP, out neededXP);
			return points;
		} 
	}

	/// <summary>
	/// Player's level.
	/// </summary>

	public int level { get { return GameTools.TalentPointsToLevel(talentPoints); } }

	/// <summary>
	/// Whether this player is anonymous.
	/// </summary>

	public bool isAnonymous { get { return Get<bool>("anon"); } }

	/// <summary>
	/// Whether this player is AFK.
	/// </summary>

	public bool isAFK
	{
		get { return mAFK; }
		set
		{
			if (mAFK != value && !TNManager.isJoiningChannel)
			{
				mAFK = value;
				tno.Send("SetAFK", Target.AllSaved, value);
			}
		}
	}

	protected void GoObserver () { MyPlayer.isObserver = true; }

	[RFC]
	protected void SetAFK (bool val)
	{
		mAFK = val;

		if (!isObserver && !isAnonymous)
			UIGameChat.AddMisc(Localization.Format(val ? "AFK On" : "AFK Off", netPlayer.name), Color.gray);

		if (this == me && !TNServerInstance.isActive)
		{
			if (val)
			{
				var zoneType = GameZone.regionType;

				if (zoneType != GameZone.RegionType.Questing)
				{
					float delay = (zoneType == GameZone.RegionType.Normal) ? 240f : 90f;
					Invoke("GoObserver", Mathf.Max(respawnDelay + 5f, delay));
				}
			}
			else CancelInvoke("GoObserver");
		}
	}

	/// <summary>
	/// What the player had specialized in the previous game (or characters).
	/// </summary>

	public int specialization { get { return ((talentPoints > 25) ? Get<int>("spec") : -1); } }

	/// <summary>
	/// Convenience function that returns the specified value.
	/// </summary>

	public T Get<T> (string key) { return netPlayer.dataNode.GetChild<T>(key); }
	public T Get<T> (string key, T def) { return netPlayer.dataNode.GetChild<T>(key, def); }

	/// <summary>
	/// Get an option for this player. Options are under the current player's data under the "Options" heading.
	/// </summary>

	public bool GetOption (string name, bool defaultValue = false)
	{
		TNet.DataNode node = netPlayer.dataNode.GetChild("Options");
		if (node == null) return defaultValue;
		return node.GetChild<bool>(name, defaultValue);
	}

	/// <summary>
	/// Convenience function that returns the data node containing player's inventory. Creates one if it doesn't exist.
	/// </summary>

	public TNet.DataNode inventory { get { return netPlayer.dataNode.GetChild("Inventory", true); } }

	/// <summary>
	/// Convenience function that returns the data node containing the player's equipment. Creates one if it doesn't exist.
	/// </summary>

	public TNet.DataNode equipment { get { return netPlayer.dataNode.GetChild("Equipment", true); } }

	const int maxInventorySlots = 25;

	/// <summary>
	/// Whether this player has inventory space.
	/// </summary>

	public bool hasInventorySpace
	{
		get
		{
			var inv = inventory;

			for (int i = maxInventorySlots; i > 0; )
			{
				string name = (--i).ToString();
				TNet.DataNode child = inv.GetChild(name);
				if (child == null || child.value == null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Adversary's name.
	/// </summary>

	public string adversaryName
	{
		get
		{
			RandomGenerator rnd = new RandomGenerator();
			rnd.SetSeed((uint)name.GetHashCode());
			string captainName = GameConfig.GenerateRandomName(rnd);
			if (GameZone.challengeLevel < 13) captainName = Localization.Format("Captain X", captainName);
			else captainName = Localization.Format("Pirate Lord", captainName);
			return captainName;
		}
	}

	/// <summary>
	/// Count the number of active players who are not observing.
	/// </summary>

	static public int CountNonObservers ()
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p && !p.isObserver) ++count;
		}
		return count;
	}

	/// <summary>
	/// Whether this player has enough of the specified resource.
	/// </summary>

	public bool HasResource (string name, int amount)
	{
		TNet.DataNode resources = data.GetChild("Resources");
		if (resources == null) return false;
		return resources.GetChild<int>(name) >= amount;
	}

	/// <summary>
	/// Award experience to this player.
	/// </summary>

	public void AwardXP (float xp)
	{
		if (tno.isMine) OnXP(xp);
		else tno.Send("OnXP", netPlayer, xp);
	}

	/// <summary>
	/// Award experience to this player, giving faction-affinity bonus.
	/// </summary>

	public void AwardXP (float xp, string type)
	{
		TNet.DataNode faction = GameConfig.GetFaction(factionID);

		if (faction != null)
		{
			if (faction.GetChild<string>("affinity") == type)
				xp *= (type == "Combat") ? 1.15f : 1.2f;
		}

		if (tno.isMine) OnXP(xp);
		else tno.Send("OnXP", netPlayer, xp);
	}

	[RFC]
	protected void OnXP (float xp)
	{
		if (isMe)
		{
			// Award experience
			MyPlayer.AwardXP(xp);
		}
		else Debug.LogError("OnXP called on the wrong player!");
	}

	void Awake ()
	{
		netPlayer = TNManager.GetPlayer(TNManager.objectOwnerID);

		if (netPlayer == null)
		{
			Debug.LogError("Null player? My ID: " + TNManager.playerID, this);
			return;
		}

		if (TNManager.player == netPlayer)
		{
			me = this;
			RandomGenerator rnd = GameConfig.random;
			InvokeRepeating("PeriodicSync", rnd.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicSave", 5f + rnd.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicStatUpdate", rnd.Range(1f, 5f), 5f);
			InvokeRepeating("RecordCombatTime", rnd.Range(0f, 1f), 1f);
		}

		base.name = "Player: " + netPlayer.name;
		TNManager.onPlayerSync += SyncPlayer;
	}

	[System.NonSerialized] public int ping = -1;

	/// <summary>
	/// TalentSkill_IWIN last stand skill can be activated upon 10 minutes in combat. This function records time and activates the skill when ready.
	/// </summary>

	public bool shouldHaveIWIN
	{
		get { return mCombatSeconds > 600; }
		set { if (!value) mCombatSeconds = 0; }
	}

	void RecordCombatTime ()
	{
		if (ship != null && ship.isInCombat)
		{
			if (++mCombatSeconds == 600)
			{
				if (ship.hudText != null) ship.hudText.AddLocalized("IWIN ready", Color.yellow, 3f);
				ship.gameObject.AddComponent<SkillIWIN>();
				if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
			}
		}
	}

	void PeriodicSave ()
	{
		if (MyPlayer.saveNeeded && (MyPlayer.ownedShip == null || !MyPlayer.ownedShip.isInCombat))
		{
			MyPlayer.Save(false);
		}
	}

	void PeriodicSync () { if (MyPlayer.syncNeeded) MyPlayer.Sync(); }

	void SyncPlayer (TNet.Player p)
	{
		bool skillsChanged = false;

		if (p == netPlayer && ship != null)
		{
			ship.UpdateCustomColors();
			skillsChanged = AttachScripts();
			ship.UpdateStatsAndTalents();
		}

		if (p == TNManager.player)
		{
			MyPlayer.CacheRep();
			if (MyPlayer.onSync != null) MyPlayer.onSync();
			if (MyPlayer.onStatsChanged != null) MyPlayer.onStatsChanged();
			if (ship != null && ship == MyPlayer.ownedShip && skillsChanged && MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
		}
	}

	protected override void OnEnable () { base.OnEnable(); list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void OnDestroy ()
	{
		TNManager.onPlayerSync -= SyncPlayer;
		if (me == this) me = null;
	}

	static float mFatalExit = 0f;

	/// <summary>
	/// Notify the server of an "infraction". The server will then send out a message to the other clients.
	/// Players who receive enough infractions will be banned.
	/// </summary>

	static internal void IncreaseInfraction (string reason, bool isSerious = false, bool canBan = false)
	{
		// A fatal exit is already pending
		if (mFatalExit != 0f)
		{
			if (mFatalExit < Time.time) Application.Quit();
			return;
		}

		Steam.IncrementStat("in2", true);
		int inf = Steam.GetInt("in2", 0);

		if (!reason.Contains("HP"))
			UIGameChat.AddCurrent("Don't use cheats or cheated characters in multiplayer or you will be banned. Strike " + inf + ".", Color.red);

		GamePlayer player = me;
		int gold = (player != null) ? player.GetResource("gold") : -1;
		int talentPts = (player != null) ? player.talentPoints : -1;
		int recordedKills = MyPlayer.recordedKills;
		int recordedQuests = MyPlayer.recordedQuests;
		int recordedTrades = MyPlayer.recordedTrades;

		GameConfig.instance.tno.Send("CW", Target.Admin, TNManager.playerName, reason, gold, talentPts, MyPlayer.recordedKills, MyPlayer.recordedQuests, MyPlayer.recordedTrades, inf, Steam.steamID, SystemInfo.deviceUniqueIdentifier);

		string msg = "Infraction #" + inf + " (" + reason + ")";
		Debug.Log(msg);
		UIStatusBar.Show(msg, 5f);
		TNManager.Log("Infraction #" + inf + " (" + reason + ") by " + TNManager.playerName + " : " + gold.ToString("N0") + ", TP: " + talentPts + ", Kills: " + recordedKills + ", Quests: " + recordedQuests + ", Trades: " + recordedTrades);

		if (inf > 2)
		{
			if (canBan)
			{
				MyPlayer.Set("in2", inf);
				TNManager.BeginSend(TNet.Packet.RequestBan).Write(Steam.steamID);
				TNManager.EndSend();
			}
			else if (me != null)
			{
				mFatalExit = Time.time + 3f;
				me.Invoke("DelayedQuit", 3f);
				if (GameAudio.instance != null) NGUITools.PlaySound(GameAudio.instance.error);
			}
			else Application.Quit();
		}
	}

	void DelayedQuit () { Application.Quit(); }

	/// <summary>
	/// Count the number of players in each faction. The returned array self-resizes.
	/// </summary>

	static public TNet.List<int> CountFactions (bool ignorePirates = false)
	{
		TNet.List<int> counts = new TNet.List<int>();

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			int id = p.factionID;
			if (id < 0 || (ignorePirates && id == 0)) continue;

			while (counts.size <= id) counts.Add(0);
			++counts[id];
		}
		return counts;
	}

	/// <summary>
	/// Count the specified factions.
	/// </summary>

	static public TNet.List<int> Count (TNet.List<int> filter)
	{
		TNet.List<int> counts = new TNet.List<int>();
		while (counts.size <= filter.size) counts.Add(0);

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p.isObserver) continue;
			int id = p.factionID;
			int ind = filter.IndexOf(id);
			if (ind != -1) ++counts[ind];
		}
		return counts;
	}

	/// <summary>
	/// Given available factions, return which one has the least number of players.
	/// </summary>

	static public int GetUnderdogFaction (TNet.List<int> factions = null)
	{
		if (factions == null) factions = GameTown.GetFactions(true);
		TNet.List<int> counts = Count(factions);
		int lowest = int.MaxValue;
		int factionID = 0;

		for (int i = 0; i < factions.size; ++i)
		{
			if (counts[i] < lowest)
			{
				factionID = factions[i];
				lowest = counts[i];
			}
		}

		return factionID;
	}

	/// <summary>
	/// Initialize the local player once the channel has been joined, and remove infracted characters.
	/// (Delayed and coroutine because we want certain values to be syncronized already with OnPlayerSync()).
	/// </summary>

	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel || UILoadingScreen.isVisible) yield return null;

		if (tno.isMine)
		{
			int fid = factionID;

			// Player's unlocked ships
			TNet.DataNode unlocks = TNManager.playerDataNode.GetChild("Unlocks", true);
			if (unlocks.children.size > 21) Steam.UnlockAchievement("All Ships", false);

			// Legacy support: convert "Ship##" to its proper name
			for (int i = 0; i < unlocks.children.size; ++i)
			{
				TNet.DataNode child = unlocks.children[i];
				if(child.name == "Ship0") child.name = "Sloop";
				else if(child.name == "Ship1") child.name = "Sloop of War";
				else if(child.name == "Ship2") child.name = "Schooner";
				else if(child.name == "Ship3") child.name = "Brigantine";
				else if(child.name == "Ship4") child.name = "Royal Brigantine";
				else if(child.name == "Ship5") child.name = "Brig of War";
				else if(child.name == "Ship6") child.name = "Galleon";
				else if(child.name == "Ship7") child.name = "Frigate";
				else if(child.name == "Ship8") child.name = "Ship of the Line";
				else if(child.name == "Ship9") child.name = "Corvette";
				else if(child.name == "Ship10") child.name = "Zeppelin";
				else if(child.name == "Ship11") child.name = "Turtle Ship";
				else if(child.name == "Ship12") child.name = "Viking Ship";
			}

			unlocks.AddMissingChild("Sloop Blueprints", true);
			unlocks.AddMissingChild("Sloop of War Blueprints", true);
			unlocks.AddMissingChild("Schooner Blueprints", true);
			unlocks.AddMissingChild("Brigantine Blueprints", true);
			unlocks.AddMissingChild("Sloop", true); // Just in case

			if (fid != 0)
			{
				TNet.DataNode factions = MyPlayer.worldData.GetChild("Factions", true);
				int[] list = factions.Get<int[]>();
				if (list == null) { MyPlayer.worldData.SetChild("Factions", new int[] { 0, fid }); MyPlayer.saveNeeded = true; }
			}
			else
			{
				TNet.DataNode factions = MyPlayer.worldData.GetChild("Factions", true);
				int[] list = factions.Get<int[]>();
				if (list == null || (list.Length == 1 && list[0] == 0)) { MyPlayer.worldData.SetChild("Factions", new int[] { 0, 1 }); MyPlayer.saveNeeded = true; }
			}

			if (!TNServerInstance.isActive)
			{
				int tp = uncappedTalentPoints;

				bool infracted = false;

				// More than 1 billion gold is considered cheated
				if (gold > 1000000000)
				{
					IncreaseInfraction("excess gold");
					MyPlayer.gp = 0;
					MyPlayer.SetResource("wood", 0);
					MyPlayer.SetResource("stone", 0);
					MyPlayer.SetResource("powder", 0);
					infracted = true;
				}

				// More talent points than the allowed maximum means a cheated character
				if (tp > 750)
				{
					IncreaseInfraction("excess XP");
					MyPlayer.xp = 0;
					infracted = true;
				}

				if (infracted)
				{
					MyPlayer.Sync();
					MyPlayer.Save(true);
				}
			}

			SyncSteamData();

			if (GameZone.regionType == GameZone.RegionType.Duel)
			{
				var eligible = new TNet.List<int>();
				for (int i = 1; i < GameConfig.factions.children.size; ++i) eligible.Add(i);
				mStartingFaction = GetUnderdogFaction(eligible);
				tno.Send("SetStartingFaction", Target.OthersSaved, mStartingFaction);
			}
			else if (GameZone.regionType == GameZone.RegionType.Battle || GameZone.Get<bool>("battle", false))
			{
				mStartingFaction = GetUnderdogFaction();
				tno.Send("SetStartingFaction", Target.OthersSaved, mStartingFaction);

				if (TNManager.isHosting && !GameZone.isContested)
				{
					GameZone.BeginContest();
				}
			}

			if ((GameZone.regionType != GameZone.RegionType.Normal) && !MyPlayer.isObserver)
			{
				if (!TNServerInstance.isActive || TNServerInstance.playerCount > 1)
					UIGameChat.AddCurrent(Localization.Get("Instance Help"), Color.yellow);
			}

			MyPlayer.CacheRep();

			if (shipItem == null)
			{
				MyPlayer.ResetShip();
			}

			RandomGenerator rg = GameConfig.random;
			InvokeRepeating("PeriodicPingUpdate", rg.Range(0f, 10f), 10f);

			while (UILoadingScreen.isVisible) yield return null;
			InvokeRepeating("RespawnCheck", rg.Range(0f, 0.25f), 0.25f);

			// Pirate "flip" logic
			int lvl = GameZone.challengeLevel;

			if (GameZone.regionType == GameZone.RegionType.Normal)
			{
				if (lvl == 0 && !MyPlayer.Get<bool>("tutorial0"))
				{
					StartCoroutine("FlipTown");
				}

				if (MyPlayer.Get<int>("tutorial1") == 0)
				{
					StartCoroutine("InstanceOffer");
				}

				if (lvl > 2)
					InvokeRepeating("AdversaryCheck", 30f, 30f);
			}
		}
	}

	[RFC]
	void SetStartingFaction (int val) { mStartingFaction = val; }

	// Helper function to find a single pirate town
	static GameTown FindPirateTown () { for (int i = 0; i < GameTown.list.size; ++i) { GameTown t = GameTown.list[i]; if (t.factionID == 0) return t; } return null; }

	// Company tutorial 0
	IEnumerator FlipTown ()
	{
		GameTown town = FindPirateTown();

		if (town == null)
		{
			// Wait for 10 mins
			yield return new WaitForSeconds(600f);
		}

		while (town == null || !MyPlayer.ownedShip)
		{
			yield return new WaitForSeconds(10f);

			if (!MyPlayer.ownedShip) continue;

			town = FindPirateTown();

			if (town == null)
			{
				// No pirate towns left -- let's convert someone
				TNet.List<GameTown> towns = new TNet.List<GameTown>();
				for (int i = 0; i < GameTown.list.size; ++i)
				{
					GameTown t = GameTown.list[i];
					if (!t || t.isPlayerClose) continue;
					towns.Add(t);
				}
				if (towns.size == 0) continue;

				float farthestDist = 0f;
				GameTown farthest = null;
				Vector3 pos = MyPlayer.ownedShip.position;

				for (int i = 0; i < towns.size; ++i)
				{
					float dist = (pos - towns[i].dockPos).sqrMagnitude;

					if (dist > farthestDist)
					{
						farthestDist = dist;
						farthest = towns[i];
					}
				}

				if (!farthest) continue;

				farthest.ChangeFaction(0);
				town = farthest;
				var sight = farthest.sightRangeList;

				// Convert all nearby buildings too
				for (int i = 0; i < sight.size; ++i)
				{
					GameUnit bu = sight[i];
					if (bu is GameBuilding) bu.ChangeFaction(0);
				}

				// Force a new announcement on the list of channels if we're the host
				GameZone.UpdateChannelInfo(false);
				break;
			}
			else break;
		}

		if (MyPlayer.ownedShip != null)
		{
			// This will set it properly
			QuestTutorial0 quest = MyPlayer.ownedShip.gameObject.AddMissingComponent<QuestTutorial0>();
			if (quest != null) quest.targetUnit = town;

			// Refresh the quest log
			if (UIQuestLog.instance != null)
				UIQuestLog.instance.Refresh();
		}
	}

	/// <summary>
	/// When a player joins a game for the first time, offer them an instanced quest.
	/// </summary>

	IEnumerator InstanceOffer ()
	{
		// Wait 2 minutes before offering, giving the player time to get grounded
		yield return new WaitForSeconds(UnityEngine.Random.Range(120f, 180f));

		// Wait until the player has accepted the company quest, and isn't engaged in combat
		while (GameZone.isInCombat || !MyPlayer.Get<bool>("tutorial0"))
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(60f, 120f));
		}

		// Just in case the player is respawning
		while (MyPlayer.ownedShip == null || MyPlayer.ownedShip.isInCombat)
		{
			yield return new WaitForSeconds(5f);
		}

		MyPlayer.ownedShip.gameObject.AddMissingComponent<QuestTutorial1>();

		// Refresh the quest log
		if (UIQuestLog.instance != null)
			UIQuestLog.instance.Refresh();
	}

	void AdversaryCheck ()
	{
		float time = data.GetChild<float>("adversary");

		if (!tno.isMine) return;
		if (factionID == 0) return; // Pirates don't get an adversary
		if (!GameZone.piratesDefeated) return; // Doesn't start respawning until the first pirate town is lost
		if (MyPlayer.ownedShip == null) return; // Don't spawn until player has a ship

		time -= 30f; // Checks are made every 30 seconds

		if (time < 0f)
		{
			string adversary = adversaryName;

			if (GameUnit.Find(adversary) == null)
			{
				Vector3 pos;
				float angle;

				// No adversary alive -- try to spawn one
				if (TeamManager.instance != null && !TeamManager.instance.isPaused && GameShip.GetRandomSpawnPosition(out pos, out angle, true, false))
				{
					float hp = GameConfig.Get<float>("captainHP", 4f);
					float dps = GameConfig.Get<float>("captainDPS", 1.25f);

					int lvl = GameZone.challengeLevel;

					if (lvl < 4)
					{
						hp *= 0.25f;
						dps *= 0.70f;
					}
					else if (lvl < 8)
					{
						hp *= 0.50f;
					}
					else if (lvl >= 13)
					{
						if (lvl < 19)
						{
							hp *= 2.0f;
							dps *= 1.50f;
						}
						else if (lvl > 25)
						{
							hp *= 4.0f;
							dps *= 3.00f;
						}
					}
					
					UIGameChat.AddCurrent(Localization.Get("Adversary notice"), new Color(1f, 0.3f, 0f));
					GameShip.CreateRandom(adversary, pos, angle, 0, 0, hp, dps, -TNManager.playerID);
				}

				// Add 120 +- 30 minutes back
				time = UnityEngine.Random.Range(1.5f, 2.5f) * 3600f;
				data.SetChild("adversary", time);
				MyPlayer.saveNeeded = true;
			}
		}
		else data.SetChild("adversary", time);
	}

	/// <summary>
	/// Rename command runs on the server.
	/// </summary>

	[RFC]
	protected void RenameSelf (string newName)
	{
		if (!IsValidFileName(newName)) return;

		TNet.Tools.DeleteFile(mPlayerFile);
		Steam.DeleteFile(mPlayerFile);

		mPlayerFile = mPlayerFile.Substring(0, mPlayerFile.LastIndexOf('/') + 1) + newName + ".player";
		TNManager.playerName = newName;
		PlayerPrefs.SetString("Username", newName);

		if (MyPlayer.ship != null)
			MyPlayer.ship.Rename(newName);

		MyPlayer.saveNeeded = true;
		MyPlayer.Save(false);
	}

	/// <summary>
	/// Whether the specified name can be used as a single file name component.
	/// </summary>

	static bool IsValidFileName (string s)
	{
		if (string.IsNullOrEmpty(s) || s == "." || s == "..") return false;
		if (s.IndexOf('/') != -1 || s.IndexOf('\\') != -1) return false;
		return s.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1;
	}
	
	/// <summary>
	/// Whether this player has the specified item.
	/// </summary>
	
	public bool HasItem (string itemName)
	{
		TNet.DataNode node = inventory;
		for (int i = 0; i < node.children.size; ++i)
		{
			TNet.DataNode child = node.children[i];
			if(child == null) continue;
			PlayerItem it = child.Get<PlayerItem>();
			if(it == null) continue;
			if (it.name == itemName) return true;
		}

		node = equipment;
		for (int i = 0; i < node.children.size; ++i)
		{
			TNet.DataNode child = node.children[i];
			if(child == null) continue;
			PlayerItem it = child.Get<PlayerItem>();
			if(it == null) continue;
			if (it.name == itemName) return true;
		}

		if (MyPlayer.vault != null && MyPlayer.vault.children != null)
		{
			for (int i = 0; i < MyPlayer.vault.children.size; ++i)
			{
				TNet.DataNode child = MyPlayer.vault.children[i];
				if(child == null) continue;
				PlayerItem it = child.Get<PlayerItem>();
				if(it == null) continue;
				if (it.name == itemName) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether this player has an item for the specified quest.
	/// </summary>

	public bool HasItemQuest (string questName)
	{
		TNet.DataNode node = inventory;
		for (int i = 0; i < node.children.size; ++i)
		{
			TNet.DataNode child = node.children[i];
			if(child == null) continue;
			PlayerItem it = child.Get<PlayerItem>();
			if(it == null || it.quest == null) continue;
			if (it.quest.Get<string>() == questName) return true;
		}

		node = equipment;
		for (int i = 0; i < node.children.size; ++i)
		{
			TNet.DataNode child = node.children[i];
			if(child == null) continue;
			PlayerItem it = child.Get<PlayerItem>();
			if(it == null || it.quest == null) continue;
			if (it.quest.Get<string>() == questName) return true;
		}
		return false;
	}

	[System.NonSerialized] bool hasPing = false;

	// Called every 10 seconds to keep the ping up to date
	void PeriodicPingUpdate ()
	{
		ping = TNManager.ping;
		if (ping == 0 && !hasPing) return;
		hasPing = true;
		tno.Send("OnSetPing", Target.OthersSaved, ping);

		// Host migration
		if (TNManager.isHosting)
		{
			int bestPing = ping;
			GamePlayer best = null;

			for (int i = 0; i < list.size; ++i)
			{
				GamePlayer gp = list[i];
				if (gp == this || gp == null || gp.ping < 1) continue;

				// Store the host with the best ping
				if (gp.ping < bestPing)
				{
					bestPing = gp.ping;
					best = gp;
				}
			}

			// If someone has a lower ping than the current player and it's significantly different,
			// migrate host duties to that player.
			if (best != null && best != this && bestPing * 1.25f < ping)
			{
				TNManager.SetHost(best.netPlayer);
			}
		}
	}

	[RFC]
	protected void OnSetPing (int val)
	{
		ping = val;
	}

	void Update ()
	{
		if (me == this)
			isAFK = Drararix.InputManager.isIdle;
	}

	/// <summary>
	/// Respawn timers don't need to run in every frame. Running this function 4 times a second is plenty accurate.
	/// </summary>

	void RespawnCheck ()
	{
		if (MyPlayer.isObserver)
		{
			mRespawnStarted = false;
			CancelInvoke("RespawnEnded");
			CancelInvoke("RespawnStarted");
			return;
		}

		if (tno.isMine && !mRespawnStarted && !isReadyToRespawn)
		{
			if (ship == null)
			{
				if (mHasShip)
				{
					mHasShip = false;
					mRespawnStarted = true;
					float delay = respawnDelay;
					UIGameChat.AddCurrent(Localization.Format("RespawnIn", delay));
					Invoke("RespawnStarted", delay);
				}
				else if (GameZone.isReady)
				{
					mRespawnStarted = true;
					float delay = respawnDelay;

					if (delay != GameZone.respawnDelay)
					{
						UIGameChat.AddCurrent(Localization.Format("RespawnIn", delay));
						Invoke("RespawnStarted", delay);
					}
					else RespawnStarted();
				}
			}
			else mHasShip = true;
		}
		else if (ship != null)
		{
			mHasShip = true;
		}
	}

	void RespawnStarted ()
	{
		respawnDelay = 0f;
		isReadyToRespawn = true;
		Invoke("RespawnEnded", 3f);
	}

	void RespawnEnded ()
	{
		if (ship != null && ship.isActive)
		{
			mRespawnStarted = false;
		}
		else Invoke("RespawnEnded", 3f);
	}

	// Used to track respawn readiness
	[System.NonSerialized] bool mReadyToRespawn = false;

	/// <summary>
	/// Whether the player is ready to respawn, but doesn't want to just yet.
	/// </summary>

	public bool isReadyToRespawn
	{
		get { return mReadyToRespawn && !mRespawning && ship == null; }
		set
		{
			mReadyToRespawn = value;
			if (!tno.isMine) return;
			mCountryCode = (MyPlayer.isAnonymous) ? ("??") : Steam.countryCode;
			tno.Send("ReadyToRespawn", Target.OthersSaved, mReadyToRespawn, mCountryCode);
		}
	}

	// Used to track respawn delay
	[System.NonSerialized] bool mRespawnStarted = false;
	[System.NonSerialized] bool mHasShip = false;

	// Used to track respawn request
	[System.NonSerialized] bool mRespawning = false;

	/// <summary>
	/// Set the ship created by the game object.
	/// </summary>

	public void SetShip (GameShip ship)
	{
		this.ship = ship;
		mRespawning = false;
	}

	[RFC]
	protected void ReadyToRespawn (bool val, string country)
	{
		mReadyToRespawn = val;
		if (!string.IsNullOrEmpty(country)) mCountryCode = country;
	}

	static GameTown FindClosest (TNet.List<GameTown> towns, Vector3 pos)
	{
		GameTown best = null;
		float bestDist = float.MaxValue;

		for (int i = 0; i < towns.size; ++i)
		{
			GameTown t = towns[i];
			float dist = (pos - t.respawnPos).sqrMagnitude;

			if (dist < bestDist)
			{
				bestDist = dist;
				best = t;
			}
		}
		return best;
	}

	/// <summary>
	/// Use a certain respawn position.
	/// </summary>

	public void ChooseRespawn (Vector3 pos, float angle)
	{
		if (tno.isMine)
		{
			Respawn(-1, pos, angle, true);
		}
		else
		{
			mRespawning = true;
			TNet.Player p = TNManager.GetPlayer(tno.ownerID);
			tno.Send("Respawn", p, -1, pos, angle, true);
		}
	}

	/// <summary>
	/// Use the closest town that we had already respawned at before, or one of the allowed towns.
	/// </summary>

	public GameTown ChooseRespawn (TNet.List<GameTown> towns)
	{
		if (mRespawning || ship != null) return null;

		// Respawn town we've respawned at before
		GameTown town = respawnTown;
		Vector3 pos = respawnPos;
		float angle = respawnAngle;
		
		int side = respawnSide;
		GameTown initialTown = town;

		// Do not handle respawn position if random spawn was enabled.
		if (town == null && side == -1)
		{
			// Select the closest town.
			town = FindClosest(towns, pos);
		}
		else if (town != null)
		{
			// Select the closest town from the list of allowed towns.
			town = FindClosest(towns, town.respawnPos);
		}

		TNet.Player pl = TNManager.GetPlayer(tno.ownerID);

		if (town != null)
		{
			pos = town.respawnPos;
			angle = town.respawnAngle;

			// If we're trying to respawn on land, re-calculate the position
			if (shipItem != null && mShipItem.GetChild<bool>("land"))
			{
				PFNode pfn = Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true, false);
				if (pfn != null) pos = pfn.pos + Vector3.up;
			}

			if (tno.isMine)
			{
				Respawn(town.id, pos, angle, town != initialTown);
			}
			else
			{
				mRespawning = true;
				tno.Send("Respawn", pl, town.id, pos, angle, town != initialTown);
			}
		}
		else
		{
			bool randomPos = side == -1 || pos == Vector3.zero;

			if (randomPos)
			{
				float halfMax = ZoneCreator.terrainSize * 0.5f - 1f;
				float half = ZoneCreator.terrainSize * 0.35f;
				float randomMax = ZoneCreator.terrainSize * 0.4f;
				RandomGenerator rand = GameConfig.random;

				// Border check
				if (ZoneCreator.openSide == 0) pos = new Vector3(-halfMax, 0f, rand.Range(-half, half));
				else if (ZoneCreator.openSide == 1) pos = new Vector3(rand.Range(-half, half), 0f, halfMax);
				else if (ZoneCreator.openSide == 2) pos = new Vector3(halfMax, 0f, rand.Range(-half, half));
				else if (ZoneCreator.openSide == 3) pos = new Vector3(rand.Range(-half, half), 0f, -halfMax);
				else pos = new Vector3(rand.Range(-randomMax, randomMax), 0f, rand.Range(-randomMax, randomMax));
			}

			// Make sure we're not inside the island
			PFNode node = (shipItem != null && mShipItem.GetChild<bool>("land")) ?
				Pathfinding.instance.FindClosestValidNode(pos, 0.5f, 1.5f, true, false) :
				Pathfinding.instance.FindClosestValidNode(pos, -20f, -3f, false, true);

			if (node != null)
			{
				pos = node.pos;
				pos.y = 0f;
			}

			// Fixed angle
			if (randomPos)
			{
				angle = Quaternion.LookRotation(-pos.normalized).eulerAngles.y;
			}

			if (tno.isMine)
			{
				Respawn(-1, pos, angle, true);
			}
			else
			{
				mRespawning = true;
				tno.Send("Respawn", pl, -1, pos, angle, true);
			}
		}
		return town;
	}

	[RFC]
	void Respawn (int townID, Vector3 pos, float angle, bool reset)
	{
		if (ship == null && !mRespawning)
		{
			// If respawning is not available, you should simply become an observer
			if (GameZone.Get<bool>("noRespawn"))
			{
				MyPlayer.isObserver = true;
				return;
			}
			
			mRespawning = true;
			isReadyToRespawn = false;

			// This is now the player's new spawn position
			if (reset)
			{
				if (townID == -1)
				{
					MyPlayer.ClearRespawnPosition();
				}
				else
				{
					MyPlayer.respawnTown = GameTown.Find(townID);
				}
			}
			GameShip.Create(this, pos, angle);
		}
	}

	/// <summary>
	/// Lookup a player by their ID.
	/// </summary>

	static public GamePlayer Find (int playerID)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p != null && p.netPlayer != null && p.netPlayer.id == playerID) return p;
		}
		return null;
	}

	/// <summary>
	/// Find a player by name, ip address, or steam ID.
	/// </summary>

	static public GamePlayer Find (string playerName)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p != null && p.netPlayer != null && p.netPlayer.name == playerName)
				return p;
		}

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p != null)
			{
				if (p.steamID == playerName || p.steamUser == playerName || p.ipAddress == playerName)
					return p;
			}
		}

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer p = list[i];
			if (p != null && p.netPlayer != null && p.netPlayer.name.IndexOf(playerName, System.StringComparison.OrdinalIgnoreCase) != -1)
				return p;
		}
		return null;
	}

	static string mPlayerFile;
	static string mVaultFile;
	static bool mServerSide = false;

	/// <summary>
	/// Save player data to disk.
	/// </summary>

	static public void Save (bool encoded)
	{
		if (string.IsNullOrEmpty(mPlayerFile)) return;
		if (!TNManager.isConnected) return;

		// Characters above level 250 outside of single player will be infracted
		if (!TNServerInstance.isActive && MyPlayer.level > 250)
		{
			IncreaseInfraction("Active trainer outside of single player");
			return;
		}

		TNet.DataNode node = TNManager.playerData as TNet.DataNode;

		if (node != null)
		{
			TNet.DataNode res = node.GetChild("Resources");
			if (res == null) return;

			MyPlayer.UpdateBoundItems();

			byte[] buffer = null;
			byte[] vaultBuffer = null;

			var interfaces = TNet.Tools.networkInterfaces;
			int deviceHash = SystemInfo.deviceUniqueIdentifier.GetHashCode();
			int steamHash = Steam.steamID.GetHashCode();

			long stamp = System.DateTime.UtcNow.Ticks / 10000L;
			node.SetChild("time", stamp);

			if (MyPlayer.vault.children.size > 0)
			{
				MyPlayer.vault.SetChild("time", stamp);
				MyPlayer.vault.SetChild("h0", deviceHash);
				MyPlayer.vault.SetChild("h1", steamHash);
				MyPlayer.vault.SetChild("h2", (interfaces.size > 0 ? interfaces[0].Id.GetHashCode() : 0));
			}

			if (GameConfig.saveInBinary)
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);

				node.SetChild("h0", deviceHash);
				node.SetChild("h1", steamHash);
				node.SetChild("h2", (interfaces.size > 0 ? interfaces[0].Id.GetHashCode() : 0));

				node.Write(writer, encoded && GameConfig.saveCompressed);
				buffer = ms.ToArray();
				writer.Close();

				if (MyPlayer.vault.children.size > 0)
				{
					ms = new System.IO.MemoryStream();
					writer = new System.IO.BinaryWriter(ms);
					MyPlayer.vault.Write(writer, encoded && GameConfig.saveCompressed);
					vaultBuffer = ms.ToArray();
					writer.Close();
				}
			}
			else
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.IO.StreamWriter writer = new System.IO.StreamWriter(ms);

				node.SetChild("h0", deviceHash);
				node.SetChild("h1", steamHash);
				node.SetChild("h2", (interfaces.size > 0 ? interfaces[0].Id.GetHashCode() : 0));

				node.Write(writer, 0);
				writer.Flush();
				buffer = ms.ToArray();
				writer.Close();

				if (MyPlayer.vault.children.size > 0)
				{
					ms = new System.IO.MemoryStream();
					writer = new System.IO.StreamWriter(ms);
					MyPlayer.vault.Write(writer, 0);
					writer.Flush();
					vaultBuffer = ms.ToArray();
					writer.Close();
				}
			}

			if (buffer != null)
			{
				if (mServerSide)
				{
					TNManager.SaveFile(mPlayerFile, buffer);

					if (vaultBuffer != null)
					{
						TNManager.SaveFile(mVaultFile, vaultBuffer);
					}
					else
					{
						TNManager.DeleteFile(mVaultFile);
					}
				}
				else
				{
					// Save a copy in Steam's cloud storage
					if (encoded && Steam.isActive)
					{
						Steam.SaveFile(mVaultFile, vaultBuffer);
						Steam.SaveFile(mPlayerFile, buffer);
					}

					// Save this player's data locally
					TNet.Tools.WriteFile(TNet.Tools.GetDocumentsPath(mPlayerFile), buffer);
					TNet.Tools.WriteFile(TNet.Tools.GetDocumentsPath(mVaultFile), vaultBuffer);

                    // Back up save files to avoid loss of data
                    string date = System.DateTime.Now.ToString("M_d_yyyy_HH");
                    string path = TNet.Tools.GetDocumentsPath("Backup/" + date + "/" + mPlayerFile);
                    if (!System.IO.File.Exists(TNet.Tools.FindFile(path, false)))
                    {
                        TNet.Tools.WriteFile(path, buffer);
                        path = TNet.Tools.GetDocumentsPath("Backup/" + date + "/" + mVaultFile);
                        TNet.Tools.WriteFile(path, vaultBuffer);
                    }
				}
			}
		}
	}

	/// <summary>
	/// Return whichever data array contains the most recent version of the file.
	/// </summary>

	static byte[] ChooseData (byte[] a, byte[] b)
	{
		TNet.DataNode aNode = TNet.DataNode.Read(a);
		TNet.DataNode bNode = TNet.DataNode.Read(b);

		if (aNode == null) return b;
		if (bNode == null) return a;

		return (aNode.GetChild<long>("time") < bNode.GetChild<long>("time")) ? b : a;
	}

	public delegate void OnLoadCallback (TNet.DataNode node);

	/// <summary>
	/// Load this player's data.
	/// </summary>

	static public void Load (OnLoadCallback callback)
	{
		// If needed, register for the event first
		if (callback != null) mOnLoad += callback;

		// Make sure the vault is empty at this point and we're not leaking data
		MyPlayer.vault = null;

		if (TNManager.isConnected && !GameConfig.allowPlayerShips)
		{
			mPlayerFile = "ServerPlayers/" + Steam.steamID + "/" + TNManager.playerName + ".player";
			mVaultFile = "ServerPlayers/" + Steam.steamID + "/Vault.vault";
			mServerSide = !TNServerInstance.isActive;
			TNManager.LoadFile(mVaultFile, OnLoadFile);
			TNManager.LoadFile(mPlayerFile, OnLoadFile);
		}
		else
		{
			mServerSide = false;
			mPlayerFile = "Players/" + TNManager.playerName + ".player";
			mVaultFile = "Vault/" + Steam.steamID + ".vault";

			string path = TNet.Tools.GetDocumentsPath(mPlayerFile);
			string vaultPath = TNet.Tools.GetDocumentsPath(mVaultFile);

			byte[] buffer = ChooseData(Steam.ReadFile(mPlayerFile), TNet.Tools.ReadFile(path));
			byte[] vaultBuffer = ChooseData(Steam.ReadFile(mVaultFile), TNet.Tools.ReadFile(vaultPath));

			OnLoadFile(mVaultFile, vaultBuffer);
			OnLoadFile(mPlayerFile, buffer);
		}
	}

	static void OnLoadFile (string filename, byte[] data)
	{
		TNet.DataNode node = (data == null || data.Length <= 4) ? null : TNet.DataNode.Read(data);

		if (node != null)
		{
			// There was actual data to load. At this point the data must be verified.
			var interfaces = TNet.Tools.networkInterfaces;
			var deviceHash = SystemInfo.deviceUniqueIdentifier.GetHashCode();
			var steamHash = Steam.steamID.GetHashCode();
			var interfaceHash = (interfaces.size > 0 ? interfaces[0].Id.GetHashCode() : 0);

			int p0 = node.GetChild<int>("h0");
			int p1 = node.GetChild<int>("h1");
			int p2 = node.GetChild<int>("h2");

			// Special case: Many old characters don't have these fields -- store them in this character then
			if (p0 == 0) p0 = deviceHash;
			if (p1 == 0) p1 = steamHash;
			if (p2 == 0) p2 = interfaceHash;

			// Last piece of protection against pirated copies of the game is seeing if the local data
			// matches at least some of the character's information it was saved under.
			if (p0 != deviceHash && p1 != steamHash && p2 != interfaceHash)
			{
				Debug.Log("Mismatched player IDs: " + p0 + " " + p1 + " " + p2 + " vs " + deviceHash + " " + steamHash + " " + interfaceHash + " -- " +
					SystemInfo.deviceUniqueIdentifier + " " + Steam.steamID + " " + (interfaces.size > 0 ? interfaces[0].Id : "<none>"));

				node = null;
			}
		}

		// Vault files are unprotected, but do include more info (such as Steam ID) just for extra protection
		if (filename == mVaultFile)
		{
			if (node == null) node = new TNet.DataNode("Version", GameConfig.version);
			else node.value = GameConfig.version;

			MyPlayer.vault = node;
		}
		else
		{
			if (node == null) node = new TNet.DataNode("Version", GameConfig.version);
			else node.value = GameConfig.version;

			// Normal player data
			TNManager.playerData = node;
			MyPlayer.UpdateBoundItems();

			if (mOnLoad != null)
			{
				mOnLoad(node);
				mOnLoad = null;
			}
		}
	}

	/// <summary>
	/// Find an equipped item that matches the specified attachable.
	/// </summary>

	static PlayerItem MatchItem (TNet.DataNode equipment, Attachable att)
	{
		if (equipment != null && att != null && att.item != null)
		{
			for (int i = 0; i < equipment.children.size; ++i)
			{
				TNet.DataNode child = equipment.children[i];
				PlayerItem item = child.Get<PlayerItem>();
				if(item == null) continue;
				if(item == att.item) return item;
			}
		}

		if (equipment != null && att != null && att.item != null)
		{
			for (int i = 0; i < equipment.children.size; ++i)
			{
				TNet.DataNode child = equipment.children[i];
				PlayerItem item = child.Get<PlayerItem>();
				if(item == null) continue;
				if (item.HasAttachable(att.GetType().ToString())) return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Check to see if the specified equipment node contains the target item.
	/// </summary>

	static bool Contains (TNet.DataNode equipment, PlayerItem item)
	{
		if (equipment != null && item != null)
		{
			for (int i = 0; i < equipment.children.size; ++i)
			{
				TNet.DataNode child = equipment.children[i];
				PlayerItem it = child.Get<PlayerItem>();
				if(it == item) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Go through the player's talents and attach the appropriate scripts.
	/// </summary>

	public bool AttachScripts ()
	{
		if (ship == null) return false;
		Buff.notifications = false;
		bool changed = false;
		TNet.List<System.Type> allowed = new TNet.List<System.Type>();

		// Innate skills
		foreach (System.Type type in ship.innateSkillTypes) allowed.Add(type, true);

		// Faction barred skills
		string[] barred = GameConfig.GetFactionSkills(factionID);

		if (barred != null)
		{
			for (int i = 0, imax = barred.Length; i < imax; ++i)
			{
				System.Type type = GlobalManager.GetType(barred[i]);
				if (type != null) allowed.Add(type, true);
			}
		}

		// Base skills
		if (GameZone.regionType == GameZone.RegionType.Normal) allowed.Add(typeof(BuffControlBonus), true);
		else allowed.Add(typeof(SkillClearSand), true);
		if (level > 2) allowed.Add(typeof(SkillChainShot), true);
		if (shouldHaveIWIN) allowed.Add(typeof(SkillIWIN), true);

		// Battles have various structures there waiting for the players to be built
		if (GameZone.regionType == GameZone.RegionType.Battle)
			allowed.Add(typeof(SkillBuildTown), true);

		// Talents that are worth something, and don't have any items affiliated with them grant skills.
		TNet.DataNode talents = data.GetChild("Talents");

		if (talents != null)
		{
			TNet.DataNode talentData = GameConfig.data.GetChild("Talents");

			for (int i = 0; i < talents.children.size; ++i)
			{
				TNet.DataNode child = talents.children[i];

				if (child.Get<int>() > 0)
				{
					child = talentData.GetChild(child.name);

					if (child == null)
					{
						talents.children.RemoveAt(i);
						--i;
					}
					else
					{
						string skillName = child.GetChild<string>("script");

						if (string.IsNullOrEmpty(skillName))
						{
							skillName = child.GetChild<string>("buff");
							if (string.IsNullOrEmpty(skillName)) continue;
						}

						System.Type type = GlobalManager.GetType(skillName);
						if (type != null) allowed.Add(type, true);
					}
				}
			}
		}

		// Destroy all scripts that should not be there.
		Attachable[] scripts = ship.GetComponents<Attachable>();
		TNet.DataNode equipment = data.GetChild("Equipment", true);

		for (int i = 0; i < scripts.Length; ++i)
		{
			Attachable script = scripts[i];

			if (script.item != null)
			{
				script.item = MatchItem(equipment, script);

				if (script.item == null)
				{
					Quest q = script as Quest;

					if (q != null)
					{
						q.isValid = false;
						if (MyPlayer.target == q.targetUnit) MyPlayer.target = null;
					}
					Destroy(script);
					scripts[i] = null;
					changed = true;
				}
			}
			else if (script is QuestTutorial0) continue;
			else if (script is QuestTutorial1) continue;
			else if (script is QuestCombatInstance) continue;
			else if (script is QuestRaidInstance) continue;
			else if (script is QuestRaid) continue;
			else if (!(script is Buff) && !allowed.Contains(script.GetType()))
			{
				Destroy(script);
				scripts[i] = null;
				changed = true;
			}
		}

		// Attach all allowed scripts
		for (int i = 0; i < allowed.size; ++i) ship.Attach(allowed[i], null, ref changed);

		// Attach faction arrows to equipped quests
		bool autoTrack = me == this && MyPlayer.target == null;

		for (int i = 0; i < equipment.children.size; ++i)
		{
			TNet.DataNode child = equipment.children[i];
			PlayerItem item = child.Get<PlayerItem>();
			if(item == null) continue;

			if (item.attachables != null && item.hasRequiredMods)
			{
				for (int b = 0, bmax = item.attachables.Length; b < bmax; ++b)
				{
					string typeName = item.attachables[b];
					if (string.IsNullOrEmpty(typeName)) continue;

					System.Type type = GlobalManager.GetType(typeName);

					// If this attachable is the "BuildTown" attachable and the item isn't a quest item, make sure it doesn't attach
					if (type == typeof(SkillBuildTown) && item.quest == null && GameZone.regionType == GameZone.RegionType.Normal && !TNManager.isAdmin)
						continue;

					if (type != null && !allowed.Contains(type))
					{
						allowed.Add(type);
						ship.Attach(type, item, ref changed);
					}
				}
			}

			if (item.quest != null)
			{
				string scriptName = item.quest.Get<string>();

				if (string.IsNullOrEmpty(scriptName))
				{
					continue;
				}
				else
				{
					System.Type type = GlobalManager.GetType(scriptName);

					if (type != null)
					{
						Attachable q = ship.Attach(type, item, ref changed);

						if (autoTrack && q != null)
						{
							Quest quest = q as Quest;

							if (quest != null)
							{
								quest.Track();
								autoTrack = false;
							}
						}
					}
				}
			}
		}

		Buff.notifications = true;
		return changed;
	}

	/// <summary>
	/// Ensure that when respawning, quests never get lost.
	/// </summary>

	public void SafeRespawn ()
	{
		if (ship != null && ship.tno.isMine && tno.isMine)
		{
			ShipSail[] sails = ship.GetComponentsInChildren<ShipSail>();
			foreach (ShipSail sail in sails) sail.DestroyCloth();

			mHasShip = false;
			isReadyToRespawn = false;
			MyPlayer.ownedShip = null;
			ship.DestroySelf();
			ship = null;
		}
	}
	
	/// <summary>
	/// Give an item to the specified player.
	/// </summary>
	
	public void GiveItem (PlayerItem item)
	{
		tno.Send("OnGive", netPlayer, item, TNManager.player.id);
	}

	public void GiveItem (PlayerItem item, int source)
	{
		tno.Send("OnGive", netPlayer, item, source);
	}

	[RFC]
	protected void OnGive (PlayerItem item, int source)
	{
		if (item == null) return;

		if (item.Get<bool>("bound"))
		{
			item.SetSilent("stamp", MyPlayer.Get<long>("stamp"));

			if (string.IsNullOrEmpty(item.Get<string>("boundTo")))
				item.SetSilent("boundTo", TNManager.player.name);
		}

		GamePlayer gp  = Find(source);
		string from = (gp != null) ? ("[c][ffcc00]" + gp.name + "[-][/c]") : "Server";

		if (MyPlayer.AddItem(item, true, false, true))
		{
			if (gp != null)
			{
				UIStatusBar.Show(Localization.Format("Item from", from, "[c][ffcc00]" + item.name + "[-][/c]"));
			}
		}
		else
		{
			UIStatusBar.Show(Localization.Format("Item from NS", from, "[c][ffcc00]" + item.name + "[-][/c]"));

			if (MyPlayer.ownedShip != null)
			{
				FloatingLoot.Create(MyPlayer.ownedShip.position + Vector3.up, item);
			}
			else if (gp != null && gp.ship != null)
			{
				FloatingLoot.Create(gp.ship.position + Vector3.up, item);
			}
		}
	}

	/// <summary>
	/// Adjust the player's reputation with the specified faction.
	/// </summary>

	public void AdjustReputation (int withFaction, int amount)
	{
		if (amount > 0f || GameZone.regionType == GameZone.RegionType.Normal)
		{
			if (tno.isMine)
			{
				AddRep(withFaction, amount);
			}
			else tno.Send("AddRep", tno.ownerID, withFaction, amount);
		}
	}

	/// <summary>
	/// Received from the server in response to someone adjusting their reputation.
	/// </summary>

	[RFC] protected void AddRep (int factionID, int amount)
	{
		summaryRep += amount;
		MyPlayer.AdjustReputation(factionID, amount);
	}

	[System.NonSerialized] int mSumDamage = 0;
	[System.NonSerialized] int mSumRepair = 0;
	[System.NonSerialized] int mSumCap = 0;
	[System.NonSerialized] int mSumDef = 0;
	[System.NonSerialized] int mSumKill = 0;
	[System.NonSerialized] int mSumDeath = 0;
	[System.NonSerialized] int mSumRep = 0;

	/// <summary>
	/// Reset all player stats.
	/// </summary>

	public void ClearSummary ()
	{
		mSumDamage = 0;
		mSumRepair = 0;
		mSumCap = 0;
		mSumDef = 0;
		mSumKill = 0;
		mSumDeath = 0;
		mSumRep = 0;
	}

	static bool keepRecords { get { return GameZone.isContested || !GameZone.piratesDefeated; } }

	/// <summary>
	/// Damage that this player dealt.
	/// </summary>

	public int summaryDamage
	{
		get { return mSumDamage; }
		set { if (keepRecords) { mSumDamage = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// Damage that this player repaired.
	/// </summary>

	public int summaryRepair
	{
		get { return mSumRepair; }
		set { if (keepRecords) { mSumRepair = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// How many buildings this player captured.
	/// </summary>

	public int summaryCapture
	{
		get { return mSumCap; }
		set { if (keepRecords) { mSumCap = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// How many times was this player within reach of a building that got captured.
	/// </summary>

	public int summaryDefend
	{
		get { return mSumDef; }
		set { if (keepRecords) { mSumDef = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// How many ships this player destroyed.
	/// </summary>

	public int summaryKills
	{
		get { return mSumKill; }
		set { if (keepRecords) { mSumKill = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// How many times this player was destroyed.
	/// </summary>

	public int summaryDeaths
	{
		get { return mSumDeath; }
		set { if (keepRecords) { mSumDeath = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// How much reputation this player gained.
	/// </summary>

	public int summaryRep
	{
		get { return mSumRep; }
		set { if (keepRecords) { mSumRep = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// Record the specified amount of damage received.
	/// </summary>

	public void RecordDamage (float val)
	{
		if (keepRecords)
		{
			int intVal = Mathf.RoundToInt(val);

			if (intVal < 0f)
			{
				summaryDamage -= intVal;
			}
			else summaryRepair += intVal;
		}
	}

	/// <summary>
	/// RPC for displaying damage; currently does nothing.
	/// </summary>

	[RFC]
	protected void OnDMG (int intDmg)
	{
	}

	/// <summary>
	/// Record a capture event.
	/// </summary>

	public void RecordCapture ()
	{
		if (keepRecords)
		{
			if (tno.isMine)
			{
				OnCap();
			}
			else tno.Send("OnCap", netPlayer);
		}
	}

	/// <summary>
	/// Record a defense event.
	/// </summary>

	public void RecordDefend ()
	{
		if (keepRecords)
		{
			if (tno.isMine)
			{
				OnDef();
			}
			else tno.Send("OnDef", netPlayer);
		}
	}

	[RFC] protected void OnCap () { ++summaryCapture; }
	[RFC] protected void OnDef () { ++summaryDefend; }

	void PeriodicStatUpdate ()
	{
		if (keepRecords)
		{
			tno.Send("OnSS", Target.Others, mSumDamage, mSumRepair, mSumCap, mSumDef, mSumKill, mSumDeath, mSumRep);
		}
	}

	[RFC]
	protected void OnSS (int damage, int repair, int capture, int defended, int kills, int deaths, int rep)
	{
		mSumDamage = damage;
		mSumRepair = repair;
		mSumCap = capture;
		mSumDef = defended;
		mSumKill = kills;
		mSumDeath = deaths;
		mSumRep = rep;
		UISummaryScreen.UpdateRow(this);
	}

	private void OnNetworkPlayerLeave (TNet.Player p)
	{
		if (TNManager.isHosting)
		{
			// This player has left the channel
			if (netPlayer == p)
			{
				// Head into the summary screen if all players are gone
				GameZone.EndWarIfPossible();

				// Force a new announcement on the list of channels
				GameZone.UpdateChannelInfo(false);
			}
		}
	}

	internal void CheckStats (int requestingPlayer)
	{
		GameShip p = ship;
		if (p != null)
		{
			System.Collections.Generic.List<NamedInt> stats = new System.Collections.Generic.List<NamedInt>();

			stats.Add(new NamedInt(GameTools.statHull, p.GetStat(GameTools.statHull, true)));
			stats.Add(new NamedInt(GameTools.statSails, p.GetStat(GameTools.statSails, true)));
			stats.Add(new NamedInt(GameTools.statDamage, p.GetStat(GameTools.statDamage, true)));
			stats.Add(new NamedInt(GameTools.statDiplomacy, p.GetStat(GameTools.statDiplomacy, true)));
			stats.Add(new NamedInt(GameTools.statSpeed, p.GetStat(GameTools.statSpeed, true)));
			stats.Add(new NamedInt(GameTools.statMobility, p.GetStat(GameTools.statMobility, true)));
			stats.Add(new NamedInt(GameTools.statAccuracy, p.GetStat(GameTools.statAccuracy, true)));
			stats.Add(new NamedInt(GameTools.statCrit, p.GetStat(GameTools.statCrit, true)));
			stats.Add(new NamedInt(GameTools.statPiercing, p.GetStat(GameTools.statPiercing, true)));
			stats.Add(new NamedInt(GameTools.statArmor, p.GetStat(GameTools.statArmor, true)));
			stats.Add(new NamedInt(GameTools.statRange, p.GetStat(GameTools.statRange, true)));

			tno.Send("OnStats", requestingPlayer, stats);
		}
	}

	[RFC] void OnStats (System.Collections.Generic.List<NamedInt> stats)
	{
		for (int i = 0; i < stats.Count; ++i)
		{
			UIGameChat.AddCurrent(stats[i].name + ": " + stats[i].value.ToString("N0"), Color.yellow);
		}
	}

	/// <summary>
	/// Get the specified counter.
	/// </summary>

	public int GetCounter (string name)
	{
		if (string.IsNullOrEmpty(name)) return 0;
		TNet.DataNode dataNode = data;
		if (dataNode.children.size == 0) return 0;
		TNet.DataNode counters = dataNode.children[0];

		if (counters.name != "Counters")
		{
			counters = dataNode.GetChild("Counters", true);
			dataNode.children.Remove(counters);
			dataNode.children.Insert(0, counters);
		}
		return counters.GetChild<int>(name);
	}

	/// <summary>
	/// Get the damage multiplier for the specified ship prefab.
	/// </summary>

	public float GetDamageMultiplier (string shipPrefab)
	{
		int counter = GetCounter(shipPrefab) - 5;

		if (counter > 0)
			return 1f + Mathf.Min(0.25f, counter * 0.005f);

		if (counter < 0)
		{
			int lvl = GameWorld.region != null ? GameWorld.region.challengeLevel : MyPlayer.level;

			if (lvl > 2)
			{
				if (level > 12)
				{
					if (counter == -5) return 0.35f;
					if (counter == -4) return 0.60f;
					if (counter == -3) return 0.80f;
					if (counter == -2) return 0.90f;
				}
				else if (level > 8)
				{
					if (counter == -5) return 0.50f;
					if (counter == -4) return 0.70f;
					if (counter == -3) return 0.85f;
					if (counter == -2) return 0.90f;
				}
				else
				{
					if (counter == -5) return 0.75f;
					if (counter == -4) return 0.85f;
					if (counter == -3) return 0.90f;
				}
				return 0.95f;
			}
		}
		return 1f;
	}

	// Regional data
	[System.NonSerialized] TNet.DataNode mRegionalData = new TNet.DataNode("RData");
	public delegate void OnRegionalDataChanged (TNet.DataNode data);
	public OnRegionalDataChanged onRegionalDataChanged;

	/// <summary>
	/// Get a specific reginal child, given its name. Zero if it doesn't exist.
	/// </summary>

	public T GetRegional<T> (string name) { return mRegionalData.GetChild<T>(name); }

	/// <summary>
	/// Get a specific reginal child, given its name. Default value if it doesn't exist.
	/// </summary>

	public T GetRegional<T> (string name, T defVal) { return mRegionalData.GetChild<T>(name, defVal); }

	/// <summary>
	/// Set a regional value. Please note that this change should only be made once. Changing regional values a lot may result in higher ping.
	/// </summary>

	public void SetRegional (string name, object val)
	{
		if (tno.isMine)
		{
			OnSetR(name, val);
		}
		else tno.Send("OnSetR", tno.ownerID, name, val);
	}

	[RFC]
	protected void OnSetR (string name, object val)
	{
		if (val == null)
		{
			mRegionalData.RemoveChild(name);
		}
		else mRegionalData.SetChild(name, val);

		OnSetR2(mRegionalData);
		tno.Send("OnSetR2", Target.OthersSaved, mRegionalData);
	}

	[RFC] protected void OnSetR2 (TNet.DataNode data)
	{
		mRegionalData = data;
		if (onRegionalDataChanged != null) onRegionalDataChanged(data);
	}
}
