/*
 * Holds the local player's lasting state as a static facade over TNet's player data node, plus a
 * separate vault node shared across all worlds. Per-world values (faction, zone, reputation,
 * respawn spot, unlocked factions) live under Worlds/<seed> and are reached through worldData.
 * Resources, options, counters, inventory and equipment sit directly on the player node. Mutators
 * set syncNeeded or saveNeeded: Sync sends the node to the server and turns a pending sync into a
 * pending save, and Save writes to disk and clears the flag. Travel methods set zone properties,
 * clear or set respawn data, sync and save, then join the target channel.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using TNet;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Main player class.
/// </summary>

static public class MyPlayer
{
	/// <summary>
	/// Called when one of the player's resources changes.
	/// </summary>

	public delegate void OnResourceChanged (string name, int val);

	/// <summary>
	/// Generic notification callback.
	/// </summary>

	public delegate void VoidDelegate ();

	/// <summary>
	/// Event triggered when the player's items change.
	/// </summary>

	static public VoidDelegate onSync;

	/// <summary>
	/// Event triggered when the player's stats change.
	/// </summary>

	static public VoidDelegate onStatsChanged;

	/// <summary>
	/// Event triggered when the player's active skills change.
	/// </summary>

	static public VoidDelegate onSkillsChanged;

	/// <summary>
	/// Ship owned by this player.
	/// </summary>

	static public GameShip ownedShip;

	/// <summary>
	/// Current ship the player is controlling.
	/// </summary>

	static public GameShip controlledShip;

	/// <summary>
	/// The player's currently selected target.
	/// </summary>

	static public GameUnit target;

	/// <summary>
	/// Event triggered when player's resource amounts change.
	/// </summary>

	static public OnResourceChanged onResourceChanged;

	/// <summary>
	/// Dirty flags: saveNeeded asks for a disk write through Save, and syncNeeded asks for a server
	/// update. Sync converts a pending sync into a pending save, so one change eventually reaches
	/// both.
	/// </summary>
	static public bool saveNeeded = false;
	static public bool syncNeeded = false;

	/// <summary>
	/// Vault node is outside the player's node -- it's global among all of their worlds.
	/// </summary>

	static public DataNode vault = new DataNode("Version", GameConfig.version);
	/// <summary>
	/// Channel id of the last region or instance entered while not observing. The isObserver setter
	/// compares it with the current channel to tell whether the player is still inside the instance
	/// they entered.
	/// </summary>
	static public int lastEnteredRegionID = 0;
	/// <summary>
	/// Reputation cache keyed by faction index and filled only by CacheRep. GetReputation reads
	/// nothing else, so a faction that has never been cached reports 0.
	/// </summary>
	static Dictionary<int, float> mRep = new Dictionary<int, float>();

	/// <summary>
	/// Kill points and followers carried over into the next region.
	/// </summary>

	static public int carryOverFollowers = 0;
	/// <summary>
	/// Set only by the positioned TravelTo overload, from the owned ship's kill count and its
	/// escorting AI ships; every other travel path resets both to zero.
	/// </summary>
	static public int carryOverKillPoints = 0;

	/// <summary>
	/// Pairs an equipped item with a snapshot of its level, so LevelUpItems can sort the candidates
	/// by that number.
	/// </summary>
	class ItemEntry
	{
		public PlayerItem item;
		public int level;
	}

	/// <summary>
	/// Current ship owned by the player.
	/// </summary>

	static public GameShip ship
	{
		get
		{
			// An owned ship wins over a controlled one, and an inactive ship counts as absent, so
			// callers get null instead of a disabled ship.
			if (ownedShip && ownedShip.isActive) return ownedShip;
			if (controlledShip && controlledShip.isActive) return controlledShip;
			return null;
		}
	}

	/// <summary>
	/// Shortcut to the player's unique ID.
	/// </summary>

	static public int id { get { return TNManager.playerID; } }

	/// <summary>
	/// Number of cargo slots available to the player.
	/// </summary>
	
	static public int cargoSlots { get { return GamePlayer.me != null ? GamePlayer.me.cargoSlots : 0; } }

	/// <summary>
	/// A shortcut to the player's node.
	/// </summary>

	static public DataNode data { get { return TNManager.playerDataNode; } }

	/// <summary>
	/// Player's item inventory.
	/// </summary>

	static public DataNode inventory { get { return TNManager.playerDataNode.GetChild("Inventory", true); } }

	/// <summary>
	/// Player's equipment.
	/// </summary>

	static public DataNode equipment { get { return TNManager.playerDataNode.GetChild("Equipment", true); } }

	/// <summary>
	/// The details about the world that this player has already visited.
	/// </summary>

	static public DataNode worldData
	{
		get
		{
			// Returns the node for the current world seed and creates it if missing. The first
			// access on an older layout moves top-level children named like 'World 12345' under a
			// new Worlds node and renames them to '12345'; Substring(6) drops the six-character
			// prefix. Later reads then take the fast path above.
			var dataNode = data;

			// Get the "Worlds" key
			var worldsKey = dataNode.GetChild("Worlds", false);

			// Return the world node right away if the key already exists
			if (worldsKey != null)
			{
				return worldsKey.GetChild(GameWorld.seed.ToString(), true);
			}

			// Create the Worlds key
			worldsKey = dataNode.AddChild("Worlds");

			// Transfer all world entries into the Worlds key
			for (int i = 0; i < dataNode.children.size; )
			{
				// The index only advances when nothing was removed, because RemoveAt shifts the
				// next child into slot i.
				var key = dataNode.children[i];

				// Worlds are stored with a "World " prefix, so remove the prefix.
				if (key.name.StartsWith("World "))
				{
					dataNode.children.RemoveAt(i);
					worldsKey.children.Add(key);
					key.name = key.name.Substring(6);
				}
				else ++i;
			}

			// Return the selected world node
			return worldsKey.GetChild(GameWorld.seed.ToString(), true);
		}
	}

	/// <summary>
	/// Player's current level, based on talent points.
	/// </summary>

	static public int level { get { return GameTools.TalentPointsToLevel(talentPoints); } }

	/// <summary>
	/// Whether the player is to remain anonymous to others.
	/// </summary>

	static public bool isAnonymous
	{
		get { return Get<bool>("anon"); }
		set { Set("anon", value); }
	}

	/// <summary>
	/// Returns the average item level of the player's equipped gear.
	/// </summary>

	static public int averageItemLevel
	{
		get
		{
			// Items whose level is -1 are skipped and left out of the divisor. Integer division
			// truncates: levels 10, 11 and -1 give 21 / 2 = 10. With nothing counted the result is
			// 0 rather than a division by zero.
			int rv = 0;
			int count = 0;
			DataNode eq = equipment;

			if (eq != null)
			{
				for (int i = 0; i < eq.children.size; ++i)
				{
					PlayerItem item = eq.children[i].Get<PlayerItem>();
					if (item == null) continue;
					int lvl = item.level;
					if (lvl != -1)
					{
						rv += lvl;
						++count;
					}
				}
			}
			return (count == 0) ? 0 : rv / count;
		}
	}

	/// <summary>
	/// Challenge level used when entering a zone: the smaller of average item level plus one and
	/// the talent-based level, capped by GameConfig.maximumChallengeLevel. For level 20 with
	/// average gear of 12 the result is 13.
	/// </summary>
	static public int desiredChallengeLevel
	{
		get
		{
			var playerLevel = Mathf.Min(averageItemLevel + 1, level);
			return Mathf.Min(playerLevel, GameConfig.maximumChallengeLevel);
		}
	}

	/// <summary>
	/// Currently selected faction.
	/// </summary>

	static public int factionID
	{
		// This simply modifies the player's ship's faction
		get { return activeFaction; }
		set
		{
			// Writes both the live ship's faction and the per-world saved faction. The
			// activeFaction setter does nothing without a ship, so in that case only the saved
			// value changes.
			activeFaction = value;
			savedFaction = value;
		}
	}

	/// <summary>
	/// Player's saved faction.
	/// </summary>

	static public int savedFaction
	{
		get { return worldData.GetChild<int>("faction", -1); }
		set
		{
			// Only a real change touches the world node. A value of -1 removes the key, so the
			// getter falls back to its -1 default; any other value is stored and requests a save.
			if (savedFaction != value)
			{
				var w = worldData;

				if (value == -1) w.RemoveChild("faction");
				else
				{
					w.SetChild("faction", value);
					saveNeeded = true;
				}
			}
		}
	}

	/// <summary>
	/// Currently active faction -- the one that defines our ship color and so on.
	/// </summary>

	static public int activeFaction
	{
		get
		{
			// Fallback chain: the current ship's faction, then the networked player's, then the
			// saved per-world value (-1 if none), so an answer exists while dead or between zones.
			var ms = ship;
			if (ms != null) return ms.factionID;
			if (GamePlayer.me != null) return GamePlayer.me.factionID;
			return savedFaction;
		}
		set
		{
			var ms = ship;
			if (ms != null) ms.ChangeFaction(value);
		}
	}

	/// <summary>
	/// Whether the player is an observer.
	/// </summary>

	static public bool isObserver
	{
		get { return Get<bool>("observer"); }
		set
		{
			// Turning observer mode on applies at once and then destroys the owned ship. Turning
			// it off depends on location: in the saved region it just clears the flag; in the
			// instance last entered it first checks capacity; anywhere else it clears the flag and
			// travels back to the saved region.
			if (isObserver != value)
			{
				if (value)
				{
					UIGameChat.AddMisc(Localization.Get(value ? "Observer on" : "Observer off"), Color.white);

					Set("observer", value);
					Sync();

					GameFOW.Refresh();

					if (ownedShip)
					{
						ownedShip.DestroySelf();
						ownedShip = null;
					}
				}
				else
				{
					var regionId = regionID;

					if (regionId == TNManager.channelID)
					{
						UIGameChat.AddMisc(Localization.Get(value ? "Observer on" : "Observer off"), Color.white);

						Set("observer", value);
						Sync();

						GameFOW.Refresh();
					}
					else if (lastEnteredRegionID == TNManager.channelID)
					{
						// Capacity for non-observers is the larger of 17 and terrainSize * 15 /
						// 256. A terrain size of 512 gives 30, while 256 gives 15, so the floor of
						// 17 applies.
						if (GamePlayer.CountNonObservers() >= Mathf.Max(17, ZoneCreator.terrainSize * 15 / 256))
						{
							UIGameChat.AddCurrent(Localization.Get("Instance full"), Color.yellow);
						}
						else
						{
							UIGameChat.AddMisc(Localization.Get(value ? "Observer on" : "Observer off"), Color.white);

							Set("observer", value);
							Sync();

							GameFOW.Refresh();
						}
					}
					else
					{
						UIGameChat.AddMisc(Localization.Get(value ? "Observer on" : "Observer off"), Color.white);

						Set("observer", value);
						Sync();

						TravelTo(regionId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Convenience function that returns 'true' if the player is either an observer or is dead.
	/// </summary>

	static public bool isObserverOrDead { get { return isObserver || (ship == null && GamePlayer.me != null && !GamePlayer.me.isReadyToRespawn); } }

	/// <summary>
	/// Recorded number of kills from Steam.
	/// </summary>

	static public int recordedKills { get { return Steam.GetInt("kills", 0); } }

	/// <summary>
	/// Recorded number of quests complete from Steam.
	/// </summary>

	static public int recordedQuests { get { return Steam.GetInt("quests", 0); } }

	/// <summary>
	/// Recorded number of trades from Steam.
	/// </summary>

	static public int recordedTrades { get { return Steam.GetInt("trades", 0); } }

	/// <summary>
	/// Recorded number of deaths from Steam.
	/// </summary>

	static public int recordedDeaths { get { return Steam.GetInt("deaths", 0); } }

	/// <summary>
	/// Recorded number of contributions from Steam.
	/// </summary>

	static public int recordedContribution { get { return Steam.GetInt("part", 0); } }

	/// <summary>
	/// Whether the player already has the specified item.
	/// </summary>

	static public bool HasItem (string itemName)
	{
		// Searches equipment, then inventory, then the shared vault by item name, and stops at the
		// first match. In the vault, only children whose value is a PlayerItem are read.
		var node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			var item = child.Get<PlayerItem>();
			if (item != null && item.name == itemName) return true;
		}

		node = inventory;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			var item = child.Get<PlayerItem>();
			if (item != null && item.name == itemName) return true;
		}

		node = vault;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			if (child.value != null && child.value is PlayerItem)
			{
				var item = child.Get<PlayerItem>();
				if (item != null && item.name == itemName) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the player already has the specified item.
	/// </summary>

	static public bool HasItemInfo (string itemInfo)
	{
		// Same three-container search as HasItem, but it matches on the item's info text rather
		// than its name.
		var node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			var item = child.Get<PlayerItem>();
			if (item != null && item.info == itemInfo) return true;
		}

		node = inventory;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			var item = child.Get<PlayerItem>();
			if (item != null && item.info == itemInfo) return true;
		}

		node = vault;

		for (int i = 0; i < node.children.size; ++i)
		{
			var child = node.children[i];
			if (child.value is PlayerItem)
			{
				var item = child.Get<PlayerItem>();
				if (item != null && item.info == itemInfo) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Current region ID.
	/// </summary>

	static public int regionID
	{
		get { return worldData.GetChild<int>("zone", -1); }
		set
		{
			// Only values from -1 to 9999 are stored. Instance channel ids of 10000 and above are
			// ignored, so the saved zone stays a world region. A value of -1 removes the key.
			if (regionID != value && value >= -1 && value < 10000)
			{
				if (value == -1) worldData.RemoveChild("zone");
				else worldData.SetChild("zone", value);
				saveNeeded = true;
			}
		}
	}

	/// <summary>
	/// The effect of the current equipped "shops" talent.
	/// </summary>

	static public float GetDiplomacyEffect ()
	{
		// Price factor taken from the owned ship's diplomacy stat; without a ship the factor is a
		// neutral 1.
		if (ownedShip != null)
		{
			int stat = ownedShip.GetStat(GameTools.statDiplomacy);
			return GameTools.GetPriceReduction(stat);
		}
		return 1f;
	}

	/// <summary>
	/// The price modifier (1 = normal) that would be applied to shops.
	/// </summary>

	static public float GetPriceModifier (int faction)
	{
		if (ownedShip != null)
		{
			// Multiplies the reputation factor by the diplomacy factor. For a rank 3 faction
			// (0.97) and a diplomacy factor of 0.9, prices are scaled by 0.873.
			return GetRepPriceAdjustment(faction) * GetDiplomacyEffect();
		}
		return 1f;
	}

	/// <summary>
	/// Quickly cache all of the player's reputation stats.
	/// </summary>

	static public void CacheRep ()
	{
		// Reads rep0 through repN-1 from the current world node into mRep, one entry per
		// configured faction. It must run after the world changes or after any write to a rep key,
		// or GetReputation keeps returning old values.
		var wd = worldData;
		for (int i = 0, imax = GameConfig.factions.children.size; i < imax; ++i)
			mRep[i] = wd.GetChild<float>("rep" + i, 0f);
	}

	/// <summary>
	/// Retrieve the current reputation value.
	/// </summary>

	static public int GetReputation (int factionID)
	{
		// Retrieve the saved value
		float val = 0;
		mRep.TryGetValue(factionID, out val);
		// Rounds to the nearest integer, so 24.6 reports as 25 and already counts as rank 1.
		return Mathf.RoundToInt(val);
	}

	/// <summary>
	/// Maps reputation onto ranks -2 to 6 using the lower bounds 10000, 2500, 1000, 250, 100, 25,
	/// -50 and -250; anything below -250 is -2. A value of 300 falls in the 250 band, so the rank
	/// is 3.
	/// </summary>
	static public int GetReputationRank (int factionID)
	{
		int val = GetReputation(factionID);
		if (val >= 10000) return 6;
		if (val >= 2500) return 5;
		if (val >= 1000) return 4;
		if (val >= 250) return 3;
		if (val >= 100) return 2;
		if (val >= 25) return 1;
		if (val >= -50) return 0;
		if (val >= -250) return -1;
		return -2;
	}

	/// <summary>
	/// Gives the fraction through the current rank band, using the same bounds as
	/// GetReputationRank. A value of 300 lies in 250..1000, giving (300 - 250) / 750 ≈ 0.067. The
	/// top rank reports 1 and the bottom rank reports 0.
	/// </summary>
	static public float GetReputationProgress (int factionID)
	{
		int val = GetReputation(factionID);
		if (val >= 10000) return 1f;
		if (val >= 2500) return (val - 2500) / 7500f;
		if (val >= 1000) return (val - 1000) / 1500f;
		if (val >= 250) return (val - 250) / 750f;
		if (val >= 100) return (val - 100) / 150f;
		if (val >= 25) return (val - 25) / 75f;
		if (val >= -50) return (val + 50) / 75f;
		if (val >= -250) return (val + 250) / 200f;
		return 0f;
	}

	/// <summary>
	/// How the specified faction would adjust prices.
	/// </summary>

	static public float GetRepPriceAdjustment (int factionID)
	{ 
		// Price factor per rank, from 2 (double prices) at rank -2 down to 0.93 at rank 6; any
		// other rank falls through to 1.
		var rank = GetReputationRank(factionID);

		switch (rank)
		{
			case -2: return 2;
			case -1: return 1.25f;
			case  0: return 1f;
			case  1: return 0.99f;
			case  2: return 0.98f;
			case  3: return 0.97f;
			case  4: return 0.96f;
			case  5: return 0.95f;
			case  6: return 0.93f;
		}
		return 1f;
	}

	/// <summary>
	/// Add to the current reputation. Negative value means unfriendly.
	/// </summary>
	/// <returns>The new reputation value, rounded to an integer.</returns>

	static public int AdjustReputation (int factionID, float amount)
	{
		// Skip this func if no ship has been created/loaded just yet, or the reputation adjustment is disabled
		if (ownedShip == null || factionID == -1) return 0;

		// Losses apply only in World, Combat, Heroic and Raid regions; gains apply in any region
		// type.
		GameZone.RegionType type = GameZone.regionType;

		if (amount < 0f && type != GameZone.RegionType.World && type != GameZone.RegionType.Combat && 
			type != GameZone.RegionType.Heroic && type != GameZone.RegionType.Raid)
		{
			return 0;
		}

		// Zones flagged ffa ignore reputation changes entirely.
		if (GameZone.Get<bool>("ffa")) return 0;

		// Grab the current challenge level
		amount *= GameConfig.GetRewardMultiplier(Mathf.Min(level, GameZone.challengeLevel), true);

		// Apply the diplomacy effect
		amount /= GetDiplomacyEffect();

		// Retrieve the saved value
		var node = worldData.GetChild("rep" + factionID, true);

		if (node == null) return 0;

		// Before this point, amount was scaled by the reward multiplier and divided by the
		// diplomacy factor, so a factor of 0.9 turns 10 into about 11.1. The raw float is stored
		// so fractions accumulate, and diff compares rounded values: 10.4 plus 0.3 gives 10.7, and
		// 11 - 10 = 1 point is shown.
		float val = node.Get<float>(0f);
		float next = amount + val;
		int diff = Mathf.RoundToInt(next) - Mathf.RoundToInt(val);
		node.value = next;

		// Only popup the message and also save the player's faction if the reputation adjustment is meaningful
		if (diff > 0)
		{
			UIProTip.Show(28);
		}

		if (diff != 0)
		{
			// Only whole-point changes request a save and show floating text. Smaller changes are
			// written to the node but do not request a save on their own.
			saveNeeded = true;

			if (ownedShip && ownedShip.isActive)
			{
				if (diff > 0)
				{
					ownedShip.hudText.Add("[sup]+" + diff + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionTextColor(factionID), 0f);
				}
				else if (diff < 0)
				{
					ownedShip.hudText.Add("[sup]" + diff + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionTextColor(factionID), 0f);
				}
			}
		}

		// Don't unlock the faction if the player is setting reputation > 0 for their own faction
		if (factionID != 0 && amount > 0f && activeFaction != factionID)
		{
			// A faction unlocks once the stored value reaches its rep threshold (default 50) and
			// the player has its tp requirement (default 0). Faction 0 and the active faction are
			// never unlocked here, and only gains trigger the check.
			var fac = GameConfig.GetFaction(factionID);

			// If the faction is not unlocked, see if it now qualifies to be unlocked
			if (fac != null && next >= fac.GetChild<float>("rep", 50f) && talentPoints >= fac.GetChild<int>("tp", 0))
			{
				// The player is now qualified to join this faction
				UnlockFaction(factionID);
			}
		}

		// Cache each reputation integer to make checking values quick
		CacheRep();

		// CacheRep has already run above, so the rank check below sees the value just written.
		int realAmount = Mathf.RoundToInt(next);

		// Exalted with the faction
		if (GetReputationRank(factionID) == 6)
		{
			// Reaching rank 6 always requests the achievement. The pennant becomes Double only
			// when no pennant is set or it is still Triangle; any other chosen pennant is kept.
			Steam.UnlockAchievement("Admiral");

			var key = data.GetChild("Custom", true).GetChild("pennant", true);

			if (key.value == null || key.Get<string>("Triangle") == "Triangle")
			{
				key.value = "Double";
				if (ownedShip != null) ownedShip.pennantTex = "Double";
				saveNeeded = true;
				Sync();
			}
		}

		// Return the new reputation value
		return realAmount;
	}

	/// <summary>
	/// Whether the player meets the level requirement.
	/// </summary>

	static public bool MeetsLevelRequirement () { return MeetsLevelRequirement(GameZone.challengeLevel, 0); }

	/// <summary>
	/// Whether the player meets the level requirement, taking into consideration the specified level bonus.
	/// </summary>

	static public bool MeetsLevelRequirement (int playerLevelBonus) { return MeetsLevelRequirement(GameZone.challengeLevel, playerLevelBonus); }

	/// <summary>
	/// Whether the player meets the talent requirement.
	/// </summary>

	static public bool MeetsTalentRequirement (int requiredTalents)
	{
		// Allows a shortfall of up to three points, so a requirement of 150 passes with 147 talent
		// points. A requirement of zero or less always passes. On failure the requirement is shown
		// in the status bar.
		if (requiredTalents > 0 && talentPoints < requiredTalents - 3)
		{
			UIStatusBar.Show(Localization.Format("Requires TP Action", requiredTalents));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Whether the player is high enough level for the specified level. This doesn't account for items or effects that may change the max available level.
	/// </summary>
	/// <param name="reqLevel">Level requirement.</param>
	/// <param name="playerLevelBonus">Level bonus to apply to the player.</param>
	/// <returns>'true' if the player meets the level requirement.</returns>

	static public bool MeetsLevelRequirement (int reqLevel, int playerLevelBonus)
	{
		// The player's effective level is reqLevel - bonus
		int reqTalents = GameTools.LevelToTalentPoints(reqLevel - playerLevelBonus);
		// The bonus lowers the level that is converted to talent points: zone level 10 with a
		// bonus of 2 checks the talent points for level 8.
		return MeetsTalentRequirement(reqTalents);
	}

	/// <summary>
	/// Which factions the player has unlocked so far.
	/// </summary>

	static public int[] unlockedFactions
	{
		get
		{
			var node = worldData.GetChild("Factions", true);
			int[] array = node.Get<int[]>();
			// A missing list is created holding the current faction and then stored, so reading
			// this property can write to world data.
			if (array == null) node.value = array = new int[] { factionID };
			return array;
		}
	}

	/// <summary>
	/// Unlock the specified faction.
	/// </summary>

	static public void UnlockFaction (int factionID, bool notify = true)
	{
		var node = worldData.GetChild("Factions", true);
		// Keeps the list sorted and free of duplicates. An existing id returns early without a
		// notification; otherwise the array grows by one and is re-sorted, so {1, 4} plus 2
		// becomes {1, 2, 4}.
		int[] array = node.Get<int[]>();

		// Don't re-sort if it's already there
		if (array == null)
		{
			array = new int[] { factionID };
			node.value = array;
		}
		else
		{
			for (int i = 0; i < array.Length; ++i)
				if (array[i] == factionID) return;

			System.Array.Resize(ref array, array.Length + 1);
			array[array.Length - 1] = factionID;
			System.Array.Sort(array);
			node.value = array;
		}

		if (notify)
		{
			UIStatusBar.Show(Localization.Format("Flag Reward", NGUIText.EncodeColor(GameConfig.GetFactionName(factionID), GameConfig.GetFactionTextColor(factionID))));
		}
	}

	/// <summary>
	/// Whether the player is currently docked in a town.
	/// </summary>

	static public bool isDocked { get { return (ownedShip != null && ownedShip.dockedTown != null); } }

	/// <summary>
	/// Town the player is currently docked to.
	/// </summary>

	static public GameTown dockedTown { get { return (ownedShip != null ? ownedShip.dockedTown : null); } }

	/// <summary>
	/// Whether the player is allowed to evaluate items.
	/// </summary>

	static public bool canEvaluateItems { get { return true; } }

	/// <summary>
	/// Whether the player has a nearby region under their control.
	/// </summary>

	static float mNextRespawnCheck = 0f;
	/// <summary>
	/// Cached answer of hasNearbyRegionUnderControl; mNextRespawnCheck limits recomputing it to
	/// once every four seconds.
	/// </summary>
	static bool mCanRespawn = false;

	static public bool hasNearbyRegionUnderControl
	{
		get
		{
			// Checks the current zone and its four orthogonal neighbours for a non-zero factions
			// entry for the active faction. Faction 0 always succeeds. Between recomputations the
			// cached flag is returned.
			if (mNextRespawnCheck < Time.time)
			{
				mCanRespawn = false;
				mNextRespawnCheck = Time.time + 4f;

				var zone = GameWorld.region;
				if (zone == null || zone.factions == null)
				{
					mCanRespawn = true;
					return false;
				}

				var fac = activeFaction;
				
				if (fac == 0 || zone.factions[fac] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				var zn = GameWorld.GetZone(zone.x - 1, zone.y);
				if (zn != null && zn.factions[fac] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zn = GameWorld.GetZone(zone.x + 1, zone.y);
				if (zn != null && zn.factions[fac] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zn = GameWorld.GetZone(zone.x, zone.y - 1);
				if (zn != null && zn.factions[fac] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zn = GameWorld.GetZone(zone.x, zone.y + 1);
				if (zn != null && zn.factions[fac] != 0)
				{
					mCanRespawn = true;
					return true;
				}
			}
			return mCanRespawn;
		}
	}

	static public int FindClosestRespawnRegion()
	{
		// Without a world region the current channel is returned. If the active faction is 0 or is
		// present in the current zone, that zone's id is returned.
		var zone = GameWorld.region;
		if (zone == null) return TNManager.channelID;

		var fac = activeFaction;

		if (fac == 0 || zone.factions[fac] != 0) return zone.id;

		// Find the nearest region that's under our control
		int dist = int.MaxValue;
		int selection = -1;
		var zones = GameWorld.zones;

		// Chooses by squared grid distance, and ties keep the earlier zone because the comparison
		// is strict. From (5,5), a zone at (6,5) scores 1 and one at (3,4) scores 5, so the first
		// wins. The result is the loop index into GameWorld.zones, or -1 when no other zone has
		// the faction present.
		for (int i = 0, imax = zones.Length; i < imax; ++i)
		{
			var z = zones[i];
			if (z == zone || z.factions[fac] == 0) continue;

			int dx = z.x - zone.x;
			int dy = z.y - zone.y;
			int d = dx * dx + dy * dy;

			if (d < dist)
			{
				dist = d;
				selection = i;
			}
		}
		return selection;
	}

	/// <summary>
	/// Whether we have true sight (gets around stealth, avoids detection by ActiveSonar).
	/// </summary>

	static public bool hasTrueSight
	{
		get { return (ownedShip != null && ownedShip.hasTrueSight); }
	}

	/// <summary>
	/// Town the player will respawn at.
	/// </summary>

	static public GameTown respawnTown
	{
		get
		{
			// An empty or missing name yields null; otherwise the town is looked up by name on
			// every read.
			string townName = worldData.GetChild<string>("town", null);
			if (string.IsNullOrEmpty(townName)) return null;
			return GameTown.Find(townName);
		}
		set
		{
			// Choosing a town clears the stored position and angle, so the next respawn uses the
			// town instead of the last coordinates.
			if (respawnTown != value)
			{
				var w = worldData;
				w.RemoveChild("pos");
				w.RemoveChild("angle");

				if (value != null) w.SetChild("town", value.name);
				else w.RemoveChild("town");
				Sync();
			}
		}
	}

	/// <summary>
	/// Clear all respawn-related information from the node.
	/// </summary>

	static public void ClearRespawnInfo ()
	{
		// Removes every respawn hint and flags both sync and save without sending anything.
		// ClearRespawnPosition clears the same keys but syncs immediately.
		var w = worldData;
		w.RemoveChild("pos");
		w.RemoveChild("angle");
		w.RemoveChild("town");
		w.RemoveChild("side");
		syncNeeded = true;
		saveNeeded = true;
	}

	/// <summary>
	/// Flag PVP cooldown.
	/// </summary>

	static public int flagCooldown
	{
		get
		{
			// flagCD holds an absolute expiry in server seconds; serverTime is in milliseconds,
			// hence the division. The remaining time never goes below zero, and a missing key
			// means no cooldown.
			long cd = worldData.GetChild<long>("flagCD", 0);
			if (cd == 0) return 0;
			return Mathf.Max(0, (int)(cd - TNManager.serverTime / 1000L));
		}
	}

	/// <summary>
	/// Reset flag PVP cooldown.
	/// </summary>

	static public void ResetFlagCooldown (int bonus = 0)
	{
		// The cooldown is 3600 seconds when alwaysAtWar is set and 300 otherwise, plus the bonus.
		// With a bonus of 60 and no war, the expiry is now + 360.
		long val = TNManager.serverTime / 1000L + (GameConfig.alwaysAtWar ? 3600 : 300) + bonus;
		worldData.SetChild("flagCD", val);
	}

	/// <summary>
	/// Current number of talent points.
	/// </summary>

	static public int talentPoints
	{
		get
		{
			// Don't allow the public talent point calculation to exceed 750
			int tp, baseXP, neededXP;
			// Talent points are derived from XP on every read and capped at 750. SpendTalentPoints
			// works with the uncapped tp.
			GameConfig.GetPointsFromXP(xp, out tp, out baseXP, out neededXP);
			return Mathf.Min(750, tp);
		}
	}

	/// <summary>
	/// Current amount of experience points.
	/// </summary>

	static public int xp
	{
		get { return GetResource("xp"); }
		set
		{
			// Also copies the value into the obscured mDummyXP field, then stores it as an ObsInt
			// resource.
			mDummyXP = value;
			SetResource("xp", value);
		}
	}

	/// <summary>
	/// Current amount of gold coins.
	/// </summary>

	static public int gp
	{
		get { return GetResource("gold"); }
		set
		{
			mDummyGold = value;
			SetResource("gold", value);
		}
	}

	static internal ObscuredInt mDummyXP = 0;
	static internal ObscuredInt mDummyGold = 0;

	/// <summary>
	/// Spend talent points.
	/// </summary>

	static public bool SpendTalentPoints (int count = 1)
	{
		// Refuses unless count is positive and tp exceeds 100 + count, so spending 5 needs at
		// least 106. Each loop pass calls GetPointsFromXP again with one less than the baseXP it
		// last returned. XP is then set to the final baseXP + 1, and the message shows curXP - baseXP
		// as the XP removed.
		int curXP = xp;
		int tp, baseXP, neededXP;
		GameConfig.GetPointsFromXP(curXP, out tp, out baseXP, out neededXP);

		if (count > 0 && tp > 100 + count)
		{
			for (int i = 0; i < count; ++i)
				GameConfig.GetPointsFromXP(baseXP - 1, out tp, out baseXP, out neededXP);

			xp = baseXP + 1;

			var msg = NGUIText.EncodeColor("-" + (curXP - baseXP) + " (XP)", new Color(0.2f, 0.67f, 1f));
			UIStatusBar.Show(msg);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Current affinity.
	/// </summary>

	static public string affinity
	{
		get
		{
			// Affinity is a string from the selected faction's config; with no faction config it
			// is null and no XP bonus can match it.
			var fac = GameConfig.GetFaction(factionID);
			return fac != null ? fac.GetChild<string>("affinity") : null;
		}
	}

	/// <summary>
	/// Notification that the player has successfully finished whatever they were doing.
	/// The Player class takes this and awards XP, increases reputation and whatnot.
	/// </summary>

	static public void AwardXP (float val, string type)
	{
		// A matching affinity raises the award by 15% for Combat and 20% for any other type, so
		// 100 Trading XP with Trading affinity becomes 120.
		if (affinity == type)
		{
			val *= (type == "Combat") ? 1.15f : 1.20f;
		}
		AwardXP(val);
	}

	/// <summary>
	/// Notification that the player has successfully finished whatever they were doing.
	/// The Player class takes this and awards XP, increases reputation and whatnot.
	/// </summary>

	static public void AwardXP (float val)
	{
		// No XP is given outside World regions for faction 0, and none while observing.
		if (GameZone.regionType != GameZone.RegionType.World && factionID == 0) return;
		if (isObserver) return;

		// The faction multiplier applies before rounding. The floating text appears even at the
		// level cap, where the check below stops the XP from being added.
		int award = Mathf.RoundToInt(val * GameConfig.GetFactionXpMultiplier(factionID));
		
		if (ownedShip != null && ownedShip.hudText != null)
		{
			ownedShip.hudText.Add("+" + award + " (XP)", new Color(0.2f, 0.67f, 1f), 0f);
		}

		// Grab the Talent Point value
		int oldTp = talentPoints;

		// Don't bother with the stuff below if we're at the level cap
		if (oldTp > 749) return;

		// Add the new value
		xp = xp + award;
		saveNeeded = true;

		// Grab the new Talent Point value
		int newTp = talentPoints;

		// A talent point gain plays a sound, shows tips and tries LevelUpItems. It then walks the
		// factions from index 1 and unlocks each one whose rep and tp requirements are now met;
		// faction 0 is never considered. Without a gain, a 1% roll still tries LevelUpItems.
		if (oldTp < newTp)
		{
			// Just leveled up
			syncNeeded = true;
			NGUITools.PlaySound(GameAudio.instance.talentClick);

			if (ownedShip != null && ownedShip.hudText != null)
			{
				ownedShip.hudText.Add("+" + (newTp - oldTp) + " (TP)", new Color(0.0f, 0.75f, 0.0f), 0f);
			}

			// Show the relevant tips
			UIProTip.Show(12);
			UIProTip.Show(27);
			if (newTp > 500) UIProTip.Show(19);
			LevelUpItems();

			// See if a new faction can now be unlocked
			var list = GameConfig.factions;

			for (int i = 1; i < list.children.size; ++i)
			{
				var fac = list.children[i];
				// Factions already unlocked pass through UnlockFaction without effect, since it
				// returns before notifying when the id is present.
				if (fac.GetChild<int>("rep") > GetReputation(i)) continue;
				if (fac.GetChild<int>("tp") > talentPoints) continue;
				UnlockFaction(i);
			}
		}
		else if (GameConfig.random.value < 0.01f)
		{
			LevelUpItems();
		}
	}

	/// <summary>
	/// Sort the entries by level.
	/// </summary>

	static int CompareItemEntries (ItemEntry a, ItemEntry b) { return a.level.CompareTo(b.level); }

	/// <summary>
	/// Level up the currently active equipment the player has but only to the player's level.
	/// </summary>

	static public bool LevelUpItems ()
	{
		// Only the Captain, Crew and Specialist slots take part, and only items with a real level
		// (not -1) below the player's level. The lowest one is raised by at most two levels, so
		// one call upgrades at most one item.
		var items = new TNet.List<ItemEntry>();
		PlayerItem item = equipment.GetChild<PlayerItem>("Captain");
		int playerLevel = level;

		// Don't allow the items to go higher than the player's level or max challenge level
		if (item != null && item.level != -1 && item.level < playerLevel)
			items.Add(new ItemEntry() { item = item, level = item.level });

		item = equipment.GetChild<PlayerItem>("Crew");
		if (item != null && item.level != -1 && item.level < playerLevel)
			items.Add(new ItemEntry() { item = item, level = item.level });

		item = equipment.GetChild<PlayerItem>("Specialist");
		if (item != null && item.level != -1 && item.level < playerLevel)
			items.Add(new ItemEntry() { item = item, level = item.level });

		// No items can be leveled up
		if (items.size == 0) return false;

		// Sort the items by level
		items.Sort(CompareItemEntries);

		// The lowest item is the first one in the list now
		item = items[0].item;

		// An item at level 5, with player level 10 in a level 6 zone, becomes min(7, min(10, 6)) =
		// 6. In a level 4 zone newLevel is 4, nothing changes and the method returns false.
		int itemLevel = item.level;

		// The next level is +2 at best
		int newLevel = Mathf.Min(itemLevel + 2, Mathf.Min(playerLevel, GameZone.challengeLevel));

		// If the item can be leveled up, do it
		if (itemLevel < newLevel)
		{
			item.MakeLevel(newLevel);
			syncNeeded = true;
			Sync();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Luck multiplier based on the owned ship's Luck talent.
	/// </summary>

	static public float GetLuckMultiplier ()
	{
		// Each point of Luck talent strength adds 1%, so a strength of 15 gives 1.15.
		return (ownedShip != null) ? 1f + 0.01f * ownedShip.GetTalentStrength("Luck") : 1f;
	}

	/// <summary>
	/// Player's talent points saved for the specified talent.
	/// </summary>

	static public int GetTalentPoints (string name)
	{
		// Returns 0 when no Talents node exists yet. SetTalentPoints creates that node on first
		// write but flags neither sync nor save.
		var tNode = TNManager.playerDataNode.GetChild("Talents");
		if (tNode == null) return 0;
		return tNode.GetChild<int>(name, 0);
	}

	/// <summary>
	/// Set the talent points associated with the specified talent.
	/// </summary>

	static public void SetTalentPoints (string name, int val)
	{
		var node = TNManager.playerDataNode.GetChild("Talents", true);
		node.SetChild(name, val);
	}

	/// <summary>
	/// Find the first empty slot available for a shipment.
	/// </summary>

	static public DataNode FindEmptyCargoSlot ()
	{
		// Scans Cargo0 through Cargo(cargoSlots - 1) and creates any missing slot node on the way.
		// Returns null when every slot is filled, or when cargoSlots is 0 because there is no
		// GamePlayer.me.
		var node = equipment;
		int cargoMax = cargoSlots;

		for (int pos = 0; pos < cargoMax; ++pos )
		{
			var key = "Cargo" + pos;
			var slot = node.GetChild(key, true);
			if (slot.value == null) return slot;
		}
		return null;
	}

	/// <summary>
	/// Find a shipment with the specified resource.
	/// </summary>

	static public DataNode FindShipmentByResource (string resName)
	{
		var node = equipment;
		int cargoMax = cargoSlots;

		for (int pos = 0; pos < cargoMax; ++pos)
		{
			// Unlike FindEmptyCargoSlot, missing slots are skipped rather than created. A shipment
			// matches when its stat for the resource name is positive.
			var slotNode = node.GetChild("Cargo" + pos);
			if (slotNode == null) continue;

			var item = slotNode.Get<PlayerItem>();
			if (item == null) continue;

			if (item.type == "Shipment" && item.GetStat(resName, 0) > 0)
			{
				return slotNode;
			}
		}
		return null;
	}

	/// <summary>
	/// Find a shipment with the specified resource.
	/// </summary>

	static public PlayerItem FindShipmentItem (string resName)
	{
		var node = FindShipmentByResource(resName);
		return (node != null) ? node.Get<PlayerItem>() : null;
	}

	/// <summary>
	/// Remove the specified item.
	/// </summary>

	static public bool RemoveItem (PlayerItem item)
	{
		if (item == null) return false;
		var eq = equipment;

		for (int i = 0; i < eq.children.size; ++i)
		{
			var key = eq.children[i];

			// Matches by reference and only within equipment. The whole slot node is removed
			// rather than emptied.
			if (key.value == item)
			{
				eq.children.RemoveAt(i);
				UIItemSlot.UpdateSlot(key.name);
				syncNeeded = true;
				saveNeeded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the specified key is bound to something.
	/// </summary>

	static public bool HasBoundKey (KeyCode key)
	{
		// Compares the stored binding strings with the KeyCode's enum name, so KeyCode.Space
		// matches the string 'Space'.
		var node = TNManager.playerDataNode.GetChild("Keybindings", false);
		if (node == null || node.children.size == 0) return false;

		var str = key.ToString();

		for (int i = 0; i < node.children.size; ++i)
		{
			var kid = node.children[i];
			if (kid.Get<string>() == str) return true;
		}
		return false;
	}

	/// <summary>
	/// Retrieve the specified option.
	/// </summary>

	static public bool GetOption (string name, bool defaultValue = false)
	{
		var node = TNManager.playerDataNode.GetChild("Options");
		if (node == null) return defaultValue;
		return node.GetChild<bool>(name, defaultValue);
	}

	/// <summary>
	/// Set the specified option.
	/// </summary>

	static public void SetOption (string name, bool val)
	{
		var node = TNManager.playerDataNode.GetChild("Options", true);
		node.SetChild(name, val);
		UIGameChat.AddCurrent(name + ": " + val, Color.yellow);
		syncNeeded = true;
	}

	/// <summary>
	/// Retrieve the specified player resource's value.
	/// </summary>

	static public int GetResource (string name)
	{
		// Picks the container first. Without assembly mods only Resources is read; with mods,
		// Modded Resources is preferred and Resources is the fallback until the first write
		// creates the modded copy. A missing container or entry reads as 0.
		var node = TNManager.playerDataNode;
		DataNode res = null;

		// When mods are active, resources are stored in "Modded Resources", otherwise in "Resources".

		if (GlobalManager.assemblyMods.size == 0)
		{
			res = node.GetChild("Resources");
		}
		else
		{
			res = node.GetChild("Modded Resources") ?? node.GetChild("Resources");
		}

		if (res == null) return 0;

		var child = res.GetChild(name);

		if (child == null)
		{
			// Older data kept xp directly on the player node. The first read moves it into the
			// resource container as an ObsInt, deletes the old key and returns the moved value.
			if (name == "xp")
			{
				var oldChild = node.GetChild("xp");
				if (oldChild != null)
				{
					var oldxp = oldChild.Get<int>();
					res.SetChild("xp", new ObsInt(oldxp));
					node.RemoveChild("xp");
					return oldxp;
				}
			}
			// By default resources should be initialized to zero
			return 0;
		}
		return child.Get<int>();
	}

	/// <summary>
	/// Set the specified player resource value.
	/// </summary>

	static public void SetResource (string name, int val)
	{
		DataNode res = null;
		var node = TNManager.playerDataNode;

		// With mods present, the first write clones the whole Resources node into Modded
		// Resources. Modded play therefore starts from the current vanilla amounts and never
		// writes to Resources afterwards.
		if (GlobalManager.assemblyMods.size != 0)
		{
			res = node.GetChild("Modded Resources");

			// Vanilla resources (Gold, Wood, ...) are stored in "Resources" key, and mods should not save resources in that node.
			// Instead, it should store its resources under "Modded Resources" node.
			if (res == null)
			{
				// Clone the new node based on the old "Resources" set.
				res = node.GetChild("Resources", true).Clone();

				// Rename our new node
				res.name = "Modded Resources";

				// Add our new node to the player's data.
				node.children.Add(res);
			}
		}
		else
		{
			res = node.GetChild("Resources", true);
		}

		// Values are wrapped in ObsInt, and every write flags both sync and save.
		res.SetChild(name, new ObsInt(val));
		syncNeeded = true;
		saveNeeded = true;
	}

	/// <summary>
	/// Adjust the specified player resource value, updating the node.
	/// </summary>

	static public int ModifyResource (string name, int value, bool notify = true)
	{
		// A change that would go below zero is not applied; the negative total is returned
		// instead, which Buy uses as its failure signal. With 50 gold and a value of -80, the call
		// returns -30 and gold stays 50. onResourceChanged fires only when the change was applied.
		int cur = GetResource(name);
		int fin = value + cur;
		if (fin < 0) return fin;
		SetResource(name, fin);

		if (notify)
		{
			var sb = new StringBuilder();
			sb.Append(value < 0 ? "[ff3300]" : "[66ff00]+");
			sb.Append(value);
			sb.Append(" ");
			sb.Append(GameTools.GetResourceSymbol(name));

			ShowMessage(sb.ToString(), Color.white, 0f);
			if (value > 0) NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
		}
		if (onResourceChanged != null) onResourceChanged(name, fin);
		return fin;
	}

	/// <summary>
	/// Applies only non-null entries with positive values. xp goes through AwardXP, with its
	/// multipliers and cap, and hp heals the owned ship relative to maxHealth; neither appears in
	/// the message. Other resources are added directly and joined into one message, with two spaces
	/// between entries.
	/// </summary>
	static public void AddResources (NamedInt[] resources)
	{
		if (resources == null || resources.Length == 0) return;
		var sb = new StringBuilder();
		bool spacing = false;

		for (int i = 0; i < resources.Length; ++i)
		{
			var res = resources[i];
			if (res == null) continue;
			if (res.value < 1) continue;

			if (res.name == "xp")
			{
				AwardXP(res.value);
				continue;
			}

			if (res.name == "hp")
			{
				if (ownedShip != null)
				{
					ownedShip.AdjustHP(res.value / ownedShip.maxHealth, 0f, null);
				}
				continue;
			}

			// Adjust the resource
			int fin = GetResource(res.name) + res.value;
			SetResource(res.name, fin);

			// Append a spacing
			if (spacing) sb.Append("  ");
			spacing = true;

			// Append the actual change
			sb.Append((res.value < 0 ) ? "[ff3300]" : "[66ff00]+");
			sb.Append(res.value);
			sb.Append(" ");
			sb.Append(GameTools.GetResourceSymbol(res.name));

			if (onResourceChanged != null) onResourceChanged(res.name, fin);
		}

		// If something ended up added, print the message
		if (sb.Length > 0)
		{
			ShowMessage(sb.ToString(), Color.white, 0f);
		}
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// Same flow as the NamedInt overload, but each amount comes from the entry's value.revealed.
	/// </summary>
	static public void AddResources (Resource[] resources)
	{
		if (resources == null || resources.Length == 0) return;
		var sb = new StringBuilder();
		bool spacing = false;

		for (int i = 0; i < resources.Length; ++i)
		{
			Resource res = resources[i];
			var revealed = res.value.revealed;
			if (revealed < 1) continue;

			if (res.name == "xp")
			{
				AwardXP(revealed);
				continue;
			}

			if (res.name == "hp")
			{
				if (ownedShip != null)
				{
					ownedShip.AdjustHP(revealed / ownedShip.maxHealth, 0f, null);
				}
				continue;
			}

			// Adjust the resource
			int fin = GetResource(res.name) + revealed;
			SetResource(res.name, fin);

			// Append a spacing
			if (spacing) sb.Append("  ");
			spacing = true;

			// Append the actual change
			sb.Append((revealed < 0) ? "[ff3300]" : "[66ff00]+");
			sb.Append(revealed);
			sb.Append(" ");
			sb.Append(GameTools.GetResourceSymbol(res.name));

			if (onResourceChanged != null) onResourceChanged(res.name, fin);
		}

		// If something ended up added, print the message
		if (sb.Length > 0)
		{
			ShowMessage(sb.ToString(), Color.white, 0f);
		}
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// Checks every requirement first, so the subtraction is all or nothing: one shortfall returns
	/// false with nothing removed. Null or empty input returns true, and entries below 1 are
	/// skipped.
	/// </summary>
	static public bool SubtractResources(NamedInt[] resources)
	{
		if (resources != null && resources.Length > 0)
		{
			if (!HasRequiredResources(resources)) return false;
			var sb = new StringBuilder();
			bool spacing = false;

			for (int i = 0; i < resources.Length; ++i)
			{
				var res = resources[i];
				if (res.value < 1) continue;

				// Subtract the resource
				int fin = GetResource(res.name) - res.value;
				SetResource(res.name, fin);

				// Append a spacing
				if (spacing) sb.Append("  ");
				spacing = true;

				// Append the actual change
				sb.Append((res.value > 0) ? "[ff3300]" : "[66ff00]+");
				sb.Append(-res.value);
				sb.Append(" ");
				sb.Append(GameTools.GetResourceSymbol(res.name));

				if (onResourceChanged != null) onResourceChanged(res.name, fin);
			}

			// If something ended up removed, print the message
			if (sb.Length > 0)
			{
				ShowMessage(sb.ToString(), Color.white, 0f);
			}
		}
		return true;
	}

	/// <summary>
	/// Whether the player already has at least the specified amount.
	/// </summary>

	static public bool HasResource (string resName, int amount = 1)
	{
		return GetResource(resName) >= amount;
	}

	/// <summary>
	/// Whether the player meets the required resource level.
	/// </summary>

	static public bool HasRequiredResources (NamedInt[] resources)
	{
		// Null counts as no requirement. Every entry must be met, and one shortfall returns false.
		if (resources == null) return true;

		for (int i = 0; i < resources.Length; ++i)
		{
			var res = resources[i];
			if (GetResource(res.name) < res.value) return false;
		}
		return true;
	}

	/// <summary>
	/// Show a floating text message. Standard use: item prices. Fallback if hudText is not available is the status bar.
	/// </summary>

	static public void ShowMessage (string msg, float duration = 3f)
	{
		ShowMessage(msg, Color.white, duration);
	}

	/// <summary>
	/// Floating text over the owned ship is used only while no UIWindow is open; otherwise the
	/// message goes to the status bar with the same duration.
	/// </summary>
	static public void ShowMessage (string msg, Color c, float duration)
	{
		// Use the HUD text if we can (but not if some dialog is currently visible)
		if (ownedShip != null && ownedShip.hudText != null && UIWindow.current == null)
		{
			ownedShip.hudText.Add(msg, c, duration);
		}
		else
		{
			UIStatusBar.Show(msg, duration);
		}
	}

	static public void ShowLocalized (string msg, float duration = 3f)
	{
		ShowLocalized(msg, Color.white, duration);
	}

	static public void ShowLocalized (string msg, Color c, float duration)
	{
		if (ownedShip != null && ownedShip.hudText != null && UIWindow.current == null)
		{
			ownedShip.hudText.AddLocalized(msg, c, duration);
		}
		else
		{
			UIStatusBar.ShowLocalized(msg, duration);
		}
	}

	/// <summary>
	/// Create a new instance.
	/// </summary>

	static public void CreatePrivateInstance (GameZone.RegionType type)
	{
		// Private instances can only be created from a world region
		if (TNManager.channelID < 10000)
		{
			// Allowed only from world channels, whose ids are below 10000. The new id is 10001
			// plus a random offset, which keeps it above the world range. It is recorded as
			// lastEnteredRegionID, so leaving observer mode inside it counts as being in one's own
			// instance.
			int id = 10001 + GameConfig.random.Range(100000000);
			lastEnteredRegionID = id;
			SetRegionProperties(id, type);
			carryOverKillPoints = 0;
			carryOverFollowers = 0;
			GameZone.UpdateChannelInfo(true);
			target = null;

			// Clear the respawn town and position
			var w = worldData;
			// Respawn hints are cleared before saving, so the stored data carries no position from
			// the zone being left.
			w.RemoveChild("pos");
			w.RemoveChild("angle");
			w.RemoveChild("town");
			w.RemoveChild("side");

			Sync();
			Save();
			TNManager.SetTimeout(30);
			TNManager.JoinChannel(id, "3. Procedural", false, 128);
			UILoadingScreen.ShowLocalized("Loading");
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Create a new duel instance if the player is not in one already.
	/// </summary>

	static public void Duel (string targetPlayerName, bool invite = false)
	{
		if (ownedShip == null || ownedShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			NGUITools.PlaySound(GameAudio.instance.error);
			return;
		}

		if (TNManager.channelID < 10000)
		{
			// An invite uses a random id, so each invite opens a new instance. A direct challenge
			// derives the id from the target name's hash modulo 10,000,000 plus 10001, so repeated
			// challenges to the same name pick the same channel id. Both kinds of id stay above
			// the world range.
			int id = invite ? UnityEngine.Random.Range(10001, 100000000) : 10001 + Mathf.Abs(targetPlayerName.GetHashCode() % 10000000);
			lastEnteredRegionID = id;
			if (invite) UIGameChat.Invite(targetPlayerName, id, 18, GameZone.RegionType.Duel);
			TravelTo(id, GameZone.RegionType.Duel);
		}
		else
		{
			UIStatusBar.ShowLocalized("Not in instance");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Observe an instance by ID.
	/// </summary>

	static public void Observe (int id)
	{
		// Observing the current channel only switches the flag. Otherwise observing is refused
		// during combat. The flag is set before TravelTo, so TravelTo leaves lastEnteredRegionID
		// and the saved region unchanged.
		if (id == TNManager.channelID)
		{
			isObserver = true;
			return;
		}

		if (ownedShip == null || !ownedShip.isInCombat)
		{
			if (id == TNManager.channelID)
			{
				isObserver = true;

				if (ownedShip != null) ownedShip.DestroySelf();
				if (onSkillsChanged != null) onSkillsChanged();
				if (UIObserver.instance != null) UIObserver.instance.Refresh();
			}
			else
			{
				isObserver = true;
				TravelTo(id);
			}
		}
		else
		{
			UIStatusBar.ShowLocalized("FT combat");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Call this function before joining a channel to set the proper level and region properties.
	/// </summary>

	static void SetRegionProperties (int regionID, GameZone.RegionType type)
	{
		// Must run before joining a channel so the zone gets the right type and level. World ids
		// below 10000 use desiredChallengeLevel, duels are fixed at 18, and other instances use
		// desiredChallengeLevel but never less than 1.
		GameZone.desiredRegionType = type;

		if (regionID < 10000)
		{
			// World regions simply have the same level
			GameZone.initialLevel = desiredChallengeLevel;
		}
		else
		{
			// Special instances have a special level
			if (type == GameZone.RegionType.Duel)
			{
				GameZone.initialLevel = 18;
			}
			else
			{
				GameZone.initialLevel = Mathf.Max(1, desiredChallengeLevel);
			}
		}
	}

	/// <summary>
	/// Join the specified region.
	/// </summary>

	static public void TravelTo (int regionID, GameZone.RegionType type = GameZone.RegionType.World)
	{
		// Returns at once if already in the target channel. Ids 0 to 9999 are world regions and
		// are joined as persistent channels; a World type aimed at any other id becomes Combat.
		if (TNManager.channelID == regionID) return;
		bool isRegion = (regionID >= 0 && regionID < 10000);

		if (type == GameZone.RegionType.World && !isRegion) type = GameZone.RegionType.Combat;

		GameZone.UpdateChannelInfo(true);
		SetRegionProperties(regionID, type);
		carryOverKillPoints = 0;
		carryOverFollowers = 0;
		target = null;

		if (!isObserver)
		{
			// Only set the lastEnteredRegionID if the player is not an observer
			lastEnteredRegionID = regionID;
			MyPlayer.regionID = regionID;
		}

		// Position, angle and side are cleared so the arriving player does not reuse coordinates
		// from the zone being left; a chosen respawn town stays set.
		var w = worldData;
		w.RemoveChild("pos");
		w.RemoveChild("angle");
		w.RemoveChild("side");

		if (TNManager.channelID != 10000)
		{
			Sync();
			Save();
		}

		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", isRegion, 128);
		UILoadingScreen.ShowLocalized("Loading");
	}

	/// <summary>
	/// Enter the specified region at a specific location. Assumes the destination region is a world region.
	/// </summary>

	static public void TravelTo (int regionID, Vector3 arrivingPosition, float arrivingAngle, int arrivingSide)
	{
		// Kill points carry over in full. Followers are the larger of killCount / 3 and the number
		// of same-faction AI ships targeting the owned ship, capped at 2. For example, 7 kills
		// give 2 by division; 4 kills give 1, but three such AI ships raise it to 3, which the cap
		// lowers to 2.
		if (ownedShip != null)
		{
			// Carry over kill points and followers
			carryOverKillPoints = ownedShip.killCount;
			carryOverFollowers = carryOverKillPoints / 3;
			int followers = 0;

			// Count the number of followers and see if it's greater than the killcount-based count
			for (int i = 0; i < GameShip.list.size; ++i)
			{
				var ship = GameShip.list[i];
				// Ships with a player attached are skipped, so only AI ships of the owner's
				// faction count.
				if (ship.player != null || ship.factionID != ownedShip.factionID) continue;
				var ai = ship.GetComponent<AIShip>();
				if (ai != null && ai.currentTarget == ownedShip) ++followers;
			}

			carryOverFollowers = Mathf.Max(followers, carryOverFollowers);
			if (carryOverFollowers > 2) carryOverFollowers = 2;
		}
		else
		{
			carryOverKillPoints = 0;
			carryOverFollowers = 0;
		}

		SetRegionProperties(regionID, GameZone.RegionType.World);
		GameZone.UpdateChannelInfo(true);
		target = null;
		lastEnteredRegionID = regionID;
		MyPlayer.regionID = regionID;

		// Unlike the other overload, this one stores the arrival position, angle and side and
		// removes the town, so the destination spawns the player at the given spot.
		var w = worldData;
		w.RemoveChild("town");
		w.SetChild("pos", arrivingPosition);
		w.SetChild("angle", arrivingAngle);
		w.SetChild("side", arrivingSide);

		Sync();
		Save();
		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", true, 128);
		UILoadingScreen.ShowLocalized("Loading");
	}

	/// <summary>
	/// Clear any and all respawn position information.
	/// </summary>

	static public void ClearRespawnPosition ()
	{
		var w = worldData;
		w.RemoveChild("pos");
		w.RemoveChild("angle");
		w.RemoveChild("town");
		w.RemoveChild("side");
		Sync();
	}

	/// <summary>
	/// Whether the player can dive for items. This is a level requirement and a cooldown.
	/// </summary>

	static public bool canDiveForItems
	{
		get
		{
			// Requires level 4 or higher and a stored Salvage time in seconds that is already
			// past. A missing key reads as 0, which allows diving.
			if (level < 4) return false;
			long last = Get<long>("Salvage");
			long current = TNManager.serverTime / 1000L;
			return last < current;
		}
		set
		{
			if (!value)
			{
				// Marking diving as used sets the next allowed time 600 to 899 seconds ahead,
				// since the int Random.Range upper bound is exclusive. Setting it to true clears
				// the cooldown.
				long current = TNManager.serverTime / 1000L;
				Set("Salvage", current + UnityEngine.Random.Range(600, 900));
			}
			else Set("Salvage", 0);
		}
	}

	/// <summary>
	/// Whether the specified key exists.
	/// </summary>

	static public bool Has (string key) { return (TNManager.playerDataNode.GetChild(key) != null); }

	/// <summary>
	/// Retrieve the specified player's value.
	/// </summary>

	static public T Get<T>(string key) { return TNManager.playerDataNode.GetChild<T>(key); }

	/// <summary>
	/// Retrieve the specified player's value.
	/// </summary>

	static public T Get<T> (string key, T def) { return TNManager.playerDataNode.GetChild(key, def); }

	/// <summary>
	/// Set the specified key's value.
	/// </summary>

	static public void Set(string key, object val)
	{
		// Writes go to the root player node and flag a sync but not a save; Sync later turns that
		// into a pending save.
		TNManager.playerDataNode.SetChild(key, val);
		syncNeeded = true;
	}

	/// <summary>
	/// Delete the specified key.
	/// </summary>

	static public void Delete(string key)
	{
		TNManager.playerDataNode.RemoveChild(key);
		syncNeeded = true;
	}

	/// <summary>
	/// Send player data to the server if it has changed.
	/// </summary>

	static public void Sync ()
	{
		// TNManager.SyncPlayerData is called even when nothing is flagged; the flag only decides
		// whether a save becomes pending.
		if (syncNeeded)
		{
			syncNeeded = false;
			saveNeeded = true;
		}
		TNManager.SyncPlayerData();
	}

	/// <summary>
	/// Save the player's data to disk.
	/// </summary>

	static public void Save(bool encoded = true)
	{
		// The flag is cleared before GlobalManager.Save runs, so changes flagged during the save
		// stay pending.
		saveNeeded = false;
		GlobalManager.Save(encoded);
	}

	/// <summary>
	/// Get the reaction the player has toward the specified unit.
	/// </summary>

	static public GameConfig.Reaction GetReaction (GameUnit unit)
	{
		// The reaction uses the active faction, which follows the current ship rather than the
		// saved faction.
		return GameConfig.GetReaction(activeFaction, unit.factionID);
	}

	/// <summary>
	/// Give a gift to the specified player.
	/// </summary>

	static public bool GiveAward (string targetPlayer, int quality)
	{
		// Quality is clamped to 12 through 15, and each step above 12 adds 75 to a base talent
		// requirement of 150, giving 150, 225, 300 and 375. Gifts to oneself, to AFK players or to
		// unknown names fail. The cooldown key is per quality and stores an absolute expiry in
		// server seconds.
		quality = Mathf.Clamp(quality, 12, 15);
		int awardLevel = quality - 12;
		if (!MeetsTalentRequirement(150 + awardLevel * 75)) return false;
		if (targetPlayer == TNManager.playerName) return false;

		long last = Get<long>("award" + quality, 0L);
		long current = TNManager.serverTime / 1000L;

		if (last < current)
		{
			GamePlayer player = GamePlayer.Find(targetPlayer);
			if (player != null && player.isAFK) return false;
			if (player == GamePlayer.me) return false;

			if (player != null)
			{
				// Per-target cooldowns are 900, 1800, 3600 and 7200 seconds for qualities 12 to
				// 15. The item is generated at the recipient's level and sent with OnGive; the
				// sender id is -1 when anonymous.
				int rest = 900;
				if (quality == 15) rest = 7200;
				else if (quality == 14) rest = 3600;
				else if (quality == 13) rest = 1800;
				Set("award" + quality, current + rest);
				var gift = GameConfig.GenerateRandomItem(player.level, false, quality, null, PlayerItem.DamageType.Direct);
				player.tno.Send("OnGive", player.netPlayer, gift, isAnonymous ? -1 : GamePlayer.me.netPlayer.id);
				return true;
			}
			else UIGameChat.AddCurrent(Localization.Format("Player not found", targetPlayer), Color.yellow);
		}
		else UIGameChat.AddCurrent(Localization.Format("Please wait", last - current), Color.yellow);
		return false;
	}

	/// <summary>
	/// Sends one item to every other non-AFK player who is not observing or still has a ship, each
	/// generated at that player's level. The cooldown of 1800, 3600, 7200 or 18000 seconds for
	/// qualities 12 to 15 starts only if at least one gift went out.
	/// </summary>
	static public bool GiveAward (int quality)
	{
		quality = Mathf.Clamp(quality, 12, 15);
		int awardLevel = quality - 12;
		if (!MeetsTalentRequirement(150 + awardLevel * 75)) return false;

		long last = Get<long>("award" + quality, 0L);
		long current = TNManager.serverTime / 1000L;

		if (last < current)
		{
			bool success = false;

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer player = GamePlayer.list[i];
				if (player == GamePlayer.me) continue;
				if (player && !player.isAFK)
				{
					if (!player.isObserver || GameShip.Find(player) != null)
					{
						success = true;
						var gift = GameConfig.GenerateRandomItem(player.level, false, quality, null, PlayerItem.DamageType.Direct);
						player.tno.Send("OnGive", player.netPlayer, gift, isAnonymous ? -1 : GamePlayer.me.netPlayer.id);
					}
				}
			}

			if (success)
			{
				int rest = 1800;
				if (quality == 15) rest = 18000;
				else if (quality == 14) rest = 7200;
				else if (quality == 13) rest = 3600;
				Set("award" + quality, current + rest);
			}
		}
		else UIGameChat.AddCurrent(Localization.Format("Please wait", last - current), Color.yellow);
		return false;
	}

	/// <summary>
	/// Spawns an allied ship near the player, subject to a size-based cooldown.
	/// </summary>

	static public bool SummonShip (int size, int faction)
	{
		// Size is clamped to 0 through 4 and needs 150 + 75 * size talent points; the faction must
		// be a valid index. The cooldown per size is 300 * (size + 1) seconds, 1500 for size 4,
		// and starts only when a spawn position is found.
		size = Mathf.Clamp(size, 0, 4);
		if (size == 0 && !MeetsTalentRequirement( 150)) return false;
		if (size == 1 && !MeetsTalentRequirement( 225)) return false;
		if (size == 2 && !MeetsTalentRequirement( 300)) return false;
		if (size == 3 && !MeetsTalentRequirement( 375)) return false;
		if (size == 4 && !MeetsTalentRequirement( 450)) return false;
		if (faction < 0 || faction >= GameConfig.factions.children.size) return false;

		long last = Get<long>("summon" + size, 0L);
		long current = TNManager.serverTime / 1000L;

		if (last < current)
		{
			Vector3 spot;
			float angle;
			if (GameShip.GetRandomSpawnPosition(out spot, out angle, true, false))
			{
				Set("summon" + size, current + 300 * (size + 1));
				// The challenge passed is half the challenge level, capped at 5: a level 14 zone
				// gives 5 and a level 6 zone gives 3.
				int challenge = Mathf.Min(GameZone.challengeLevel / 2, 5);
				GameShip.CreateRandom(spot, angle, faction, size, challenge, false, null);
			}
		}
		else UIGameChat.AddCurrent(Localization.Format("Please wait", last - current), Color.yellow);
		return false;
	}

	/// <summary>
	/// Whether there is room in the player's inventory to pick up another item.
	/// </summary>

	static public bool hasInventorySpace { get { return countInventorySpace > 0; } }

	/// <summary>
	/// How many inventory slots are free.
	/// </summary>

	static public int countInventorySpace
	{
		get
		{
			// Capacity is fixed at 25 slots. Each child with a non-null value uses one slot, and
			// the result never drops below zero.
			int inventoryMax = 25;
			var inven = inventory;
			if (inven != null)
			{
				for (int i = 0; i < inven.children.size; ++i)
					if (inven.children[i].value != null) --inventoryMax;
			}
			return inventoryMax < 0 ? 0 : inventoryMax;
		}
	}

	/// <summary>
	/// Whether the item can be either added to the bag or shipped.
	/// </summary>

	static public bool CanPickup (PlayerItem item)
	{
		// A null item is treated as pickable. Shipments need an empty cargo slot among the first
		// cargoSlots; everything else needs free inventory space.
		if (item == null) return true;

		if (item.type == "Shipment")
		{
			var eq = equipment;
			int cargoMax = cargoSlots;

			for (int pos = 0; pos < cargoMax; ++pos )
			{
				var key = "Cargo" + pos;
				item = eq.GetChild<PlayerItem>(key);
				if (item == null) return true;
			}
		}
		else return hasInventorySpace;
		return false;
	}

	/// <summary>
	/// Throw the item into the vault.
	/// </summary>

	static public bool AddToVault (PlayerItem item)
	{
		if (item == null) return false;
		// The vault has 120 slots named '0' to '119', and the item goes into the first slot
		// without an item, creating missing slot nodes on the way. Only saveNeeded is set, since
		// the vault is a node separate from the player data.
		int vaultSlots = 120;

		var vlt = vault;

		if (vlt != null)
		{
			// Add inventory slots
			for (int slot = 0; slot < vaultSlots; ++slot)
			{
				string name = slot.ToString();
				DataNode key = vlt.GetChild(name, true);
				if (key.Get<PlayerItem>() != null) continue;
				key.value = item;
				UIItemSlot.UpdateSlot(name);
				if (UITown.isVisible) UITown.instance.vaultCount.text = Mathf.Max(0, vault.children.size - 3).ToString();
				saveNeeded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Add the specified item.
	/// </summary>

	static public bool AddItem (PlayerItem item, bool notify = true, bool ignoreDuplicates = false, bool sync = true)
	{
		// Shipments go into the first empty cargo slot and other items into the first empty of 25
		// inventory slots; both paths create missing slot nodes. Returns false when there is no
		// room. The sync argument only controls the onSync callback.
		if (item == null) return false;

		// Shipments are handled differently
		var eq = equipment;

		if (item.type == "Shipment")
		{
			int cargoMax = cargoSlots;

			for (int pos = 0; pos < cargoMax; ++pos )
			{
				var key = "Cargo" + pos;
				var slot = eq.GetChild(key, true);

				if (slot.Get<PlayerItem>() == null)
				{
					slot.value = item;
					UIItemSlot.UpdateSlot(key);
					saveNeeded = true;

					if (notify)
					{
						ShowMessage("+" + NGUIText.EncodeColor(item.name, item.color), Color.white, 0f);
						NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
					}

					if (UITown.isVisible) UITown.instance.vaultCount.text = Mathf.Max(0, vault.children.size - 3).ToString();
					if (sync && onSync != null) onSync();
					return true;
				}
			}
		}
		else
		{
			int inventoryMax = 25;
			var inven = inventory;

			if (inven != null)
			{
				// With ignoreDuplicates, an item worth no gold that the player already owns in
				// equipment, inventory or vault is reported as added without being stored.
				if (ignoreDuplicates && item.gold == 0 && HasItem(item.name) == true) return true;

				// Add inventory slots
				for (int slot = 0; slot < inventoryMax; ++slot)
				{
					string name = slot.ToString();
					DataNode key = inven.GetChild(name, true);
					if (key.Get<PlayerItem>() != null) continue;
					key.value = item;
					UIItemSlot.UpdateSlot(name);
					saveNeeded = true;

					if (notify)
					{
						ShowMessage("+" + item.name, Color.white, 0f);
						NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
						UIProTip.Show(32);
					}
					if (UITown.isVisible) UITown.instance.vaultCount.text = Mathf.Max(0, vault.children.size - 3).ToString();
					if (sync && onSync != null) onSync();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Get the equipped item of the specified type.
	/// </summary>

	static public PlayerItem GetEquippedItem (string type)
	{
		if (!string.IsNullOrEmpty(type))
		{
			var eq = equipment;

			// Cargo and Shipment both return the first occupied cargo slot, and other types read
			// the slot named after the type. Both paths create missing slot nodes.
			if (type == "Cargo" || type == "Shipment")
			{
				int cargoMax = cargoSlots;

				for (int pos = 0; pos < cargoMax; ++pos )
				{
					var key = "Cargo" + pos;
					var tNode = eq.GetChild(key, true);
					var item = tNode.Get<PlayerItem>();
					if (item != null) return item;
				}
			}
			else
			{
				var tNode = eq.GetChild(type, true);
				return tNode.Get<PlayerItem>();
			}
		}
		return null;
	}

	/// <summary>
	/// Whether the specified equipment can be equipped.
	/// </summary>

	static public bool CanEquip (PlayerItem item)
	{
		// Runs EquipItem as a test run. EquipItem returns the item itself whenever it cannot place
		// it, so any other result means the item fits.
		return (item != EquipItem(item, null, false, true));
	}

	static public void EquipItems (TNet.List<PlayerItem> items, bool sync = true)
	{
		var eq = equipment;

		for (int i = 0; i < items.size; ++i)
		{
			// Any item pushed out of its slot goes back into inventory without notification or
			// onSync. Effects, callbacks and flags are handled once after the loop.
			var item = EquipItem(items[i], eq, false, false);

			if (item != null)
			{
				AddItem(item, false, false, false);
			}
		}

		Effect.CreatePlayerEffects();

		if (onSync != null) onSync();
		saveNeeded = true;
		syncNeeded = true;
		if (sync) Sync();
	}

	/// <summary>
	/// Create a bundle out of player's currently equipped items. Equipped bundles should be destroyed.
	/// </summary>

	static public PlayerItem CreateBundle()
	{
		// Every equipped item that canBeBundled adds its stats to the list and has its slot value
		// set to null, while the node stays. The bundle keeps the removed items in its quest node,
		// is named after the highest non-Level stat, and lists the item names in its info, one per
		// line, each prefixed with '- '.
		var eq = equipment;
		var items = new TNet.List<PlayerItem>();
		var stats = new System.Collections.Generic.List<NamedInt>();

		// Clear
		for (int i = 0; i < eq.children.size; ++i)
		{
			var ch = eq.children[i];
			var item = ch.Get<PlayerItem>();
			if (item == null) continue;

			if (item.canBeBundled)
			{
				item.AddStats(stats, item.level, -1);
				items.Add(item);
				ch.value = null;
			}
		}

		// Create the bundle out of the collected items
		if (items.size > 0 && stats.Count > 0)
		{
			string stat = GetHighestStat(stats);

			PlayerItem bundle = new PlayerItem();
			bundle.name = Localization.Format("X Bundle", Localization.Get(stat));
			bundle.quest = new DataNode("Quest", items);
			var sb = new StringBuilder();

			for (int i = 0; i < items.size; ++i)
			{
				if (i != 0) sb.Append("\n- ");
				else sb.Append("- ");
				sb.Append(items[i].name);
			}

			bundle.info = sb.ToString();
			
			syncNeeded = true;
			saveNeeded = true;
			if (onSync != null) onSync();
			if (onStatsChanged != null) onStatsChanged();
			return bundle;
		}
		return null;
	}

	static private string GetHighestStat (System.Collections.Generic.List<NamedInt> stats)
	{
		if (stats != null)
		{
			// Level entries are ignored, and ties keep the first stat seen because the comparison
			// is strict. Returns null for a null list or one with only Level entries.
			int max = int.MinValue;
			string maxName = null;

			for (int i = 0, len = stats.Count; i < len; ++i)
			{
				var st = stats[i];
				if (st.name == "Level") continue;

				if (st.value > max)
				{
					max = st.value;
					maxName = st.name;
				}
			}
			return maxName;
		}
		return null;
	}

	/// <summary>
	/// Equip the item. Returns the item that was replaced to make way for our own.
	/// If successful, the item is removed from the inventory.
	/// </summary>

	static public PlayerItem EquipItem (PlayerItem item, DataNode eq = null, bool refreshEffects = true, bool testRun = false)
	{
		// Return protocol: the item itself means it was not equipped (no type, level too low, no
		// free slot or already in place). Null or another item means it was equipped, and any
		// other item is the one displaced, which the caller must store. With testRun nothing is
		// written.
		if (item == null) return null;

		if (!string.IsNullOrEmpty(item.type))
		{
			if (!item.meetsLevelRequirement)
				return item;

			if (eq == null) eq = equipment;

			if (item.type == "Cargo" || item.type == "Shipment")
			{
				int cargoMax = cargoSlots;

				// Cargo only fills empty slots, so the old item returned here is always null; a
				// full hold returns the item itself.
				for (int pos = 0; pos < cargoMax; ++pos )
				{
					var key = "Cargo" + pos;
					var tNode = eq.GetChild(key, true);
					var oldItem = tNode.Get<PlayerItem>();
					if (oldItem != null) continue;

					if (!testRun)
					{
						tNode.value = item;
						UIItemSlot.UpdateSlot(key);
						saveNeeded = true;
						syncNeeded = true;
						if (refreshEffects) Effect.CreatePlayerEffects();
					}
					return oldItem;
				}
				return item;
			}
			else if (item.type == "Paint")
			{
				Steam.UnlockAchievement("Customize");

				// Paint and Dye use two slots each (Paint0 and Paint1, Dye0 and Dye1) and never
				// replace an occupied one. When both are full, the item itself is returned at the
				// end of the method.
				for (int pos = 0; pos < 2; ++pos)
				{
					var key = "Paint" + pos;
					var tNode = eq.GetChild(key, true);
					var oldItem = tNode.Get<PlayerItem>();
					if (oldItem != null) continue;

					if (!testRun)
					{
						tNode.value = item;
						UIItemSlot.UpdateSlot(key);
						saveNeeded = true;
						syncNeeded = true;
					}
					return oldItem;
				}
			}
			else if (item.type == "Dye")
			{
				Steam.UnlockAchievement("Customize");

				for (int pos = 0; pos < 2; ++pos )
				{
					var key = "Dye" + pos;
					var tNode = eq.GetChild(key, true);
					var oldItem = tNode.Get<PlayerItem>();
					if (oldItem != null) continue;

					if (!testRun)
					{
						tNode.value = item;
						UIItemSlot.UpdateSlot(key);
						saveNeeded = true;
						syncNeeded = true;
					}
					return oldItem;
				}
			}
			else
			{
				if (item.type == "Symbol") Steam.UnlockAchievement("Customize");
				// Other types occupy the slot named after their type and replace whatever is
				// there; the replaced item is returned for the caller to store.
				var tNode = eq.GetChild(item.type, true);
				var oldItem = tNode.Get<PlayerItem>();

				// This item has already been equipped -- nothing to do here
				if (oldItem == item) return item;

				if (!testRun)
				{
					tNode.value = item;
					UIItemSlot.UpdateSlot(item.type);
					saveNeeded = true;
					syncNeeded = true;
					if (refreshEffects) Effect.CreatePlayerEffects();

					// Check for any possible equipment bonuses
					UnlockEquipmentAchievements(item);
				}
				return oldItem;
			}
		}
		return item;
	}

	/// <summary>
	/// Get the specified counter value.
	/// </summary>

	static public int GetCounter (string name)
	{
		// Keeps Counters as the first child of the player node. If it is not first already, it is
		// fetched or created and moved to index 0, so later calls find it without a search. An
		// empty player node returns 0 without creating anything.
		var node = TNManager.playerDataNode;

		if (node.children.size == 0) return 0;
		var child = node.children[0];

		if (child.name != "Counters")
		{
			child = node.GetChild("Counters", true);
			node.children.Remove(child);
			node.children.Insert(0, child);
		}
		return child.GetChild<int>(name);
	}

	/// <summary>
	/// Increment the specified counter.
	/// </summary>

	static public int IncrementCounter (string name)
	{
		// Creates Counters and the named counter when missing; a missing counter starts at 0, so
		// the first call returns 1.
		var counter = TNManager.playerDataNode.GetChild("Counters", true).GetChild(name, true);
		int amount = counter.Get<int>() + 1;
		counter.value = amount;
		saveNeeded = true;
		return amount;
	}

	/// <summary>
	/// Unlock any achievements that result from the specified item.
	/// </summary>

	static public void UnlockEquipmentAchievements(PlayerItem item)
	{
		// Needs the owned ship because the stat check reads its current totals: hull, damage or
		// diplomacy above 999 qualifies.
		var ms = ownedShip;

		if (ms != null && item != null)
		{
			// Item quality above Epic
			if (item.quality > (int)PlayerItem.Quality.Epic)
			{
				Steam.UnlockAchievement("Gearing Up");
			}

			// One Stat > 999
			if (ms.GetStat(GameTools.statHull) > 999 || ms.GetStat(GameTools.statDamage) > 999 || ms.GetStat(GameTools.statDiplomacy) > 999)
			{
				Steam.UnlockAchievement("Triple Digits");
			}

			// Customization items
			if (item.type == "Paint" || item.type == "Dye" || item.type == "Symbol")
				Steam.UnlockAchievement("Customize");
		}
	}

	/// <summary>
	/// Whether the specified key has been unlocked.
	/// </summary>

	static public bool IsUnlocked(string key)
	{
		// Reading creates an empty Unlocks node if there is none.
		var node = TNManager.playerDataNode.GetChild("Unlocks", true);
		return node.GetChild<bool>(key, false);
	}

	/// <summary>
	/// A key that is already unlocked returns early, so achievements are only evaluated on a new
	/// unlock. Afterwards every ship in GameConfig.ships is counted as unlocked or locked by
	/// looking up its name among the unlocks.
	/// </summary>
	static public void Unlock(string key)
	{
		var unlocks = TNManager.playerDataNode.GetChild("Unlocks", true);
		var entry = unlocks.GetChild(key, true);
		if (entry.Get<bool>(false)) return;

		if (key == "Sloop of War" || key == "Schooner") UIProTip.Hide(26, true);

		entry.value = true;
		saveNeeded = true;
		int unlocked = 0;
		int locked = 0;

		// Ship unlocks
		var ships = GameConfig.ships.children;

		// Count the unlocked and locked ships
		for (int i = 0, imax = ships.size; i < imax; ++i)
		{
			var shipUnlock = unlocks.GetChild(ships[i].name);

			if (shipUnlock != null && shipUnlock.Get<bool>(false)) ++unlocked;
			else locked++;
		}

		// Unlock achievements
		if (unlocked > 1 && key != "Sloop")
		{
			// More than one unlocked ship, with a key other than Sloop, grants Ship Upgrade. All
			// Ships needs either no locked ships or more than 10 unlocked; otherwise progress is
			// shown out of 11, so 6 unlocked shows 6/11.
			Steam.UnlockAchievement("Ship Upgrade", false);

			if (locked == 0 || unlocked > 10)
			{
				Steam.UnlockAchievement("All Ships", false);
			}
			else
			{
				Steam.ShowAchievementProgress("All Ships", unlocked, 11, false);
			}
		}

		if (key == "Zeppelin")
		{
			Steam.UnlockAchievement("Ship10", false);
		}

		// Stats and achievements are synced with Steam once, after all the calls above.
		Steam.SyncStatsAndAchievements();
	}

	public static void Lock(string key)
	{
		// Does nothing when no Unlocks node exists; removing the key makes IsUnlocked report false
		// again.
		var unlocks = TNManager.playerDataNode.GetChild("Unlocks", false);
		if (unlocks == null) return;
		unlocks.RemoveChild(key);
		saveNeeded = true;
	}

	/// <summary>
	/// New ship, based on player's saved settings.
	/// </summary>

	static public void ResetShip ()
	{
		// Proceeds only if ChooseShip succeeded, which it may not do while throttled. Starting
		// resources then come from the faction's config, with affinity-based defaults: 250 gold
		// for Trading or else 100, 100 wood for Combat or else 50, plus 25 stone and 15 powder.
		// ModifyResource adds these to the current amounts rather than replacing them.
		if (!ChooseShip(null)) return;

		var fac = GameConfig.GetFaction(activeFaction);
		if (fac == null) return;

		var aff = affinity;
		ModifyResource("gold",  fac.GetChild<int>("gold",  (aff == "Trading") ? 250 : 100), false);
		ModifyResource("wood",  fac.GetChild<int>("wood",  (aff == "Combat") ? 100 : 50),   false);
		ModifyResource("stone", fac.GetChild<int>("stone", 25),                             false);
		ModifyResource("powder",fac.GetChild<int>("powder",15),                             false);
		Sync();
	}

	/// <summary>
	/// Choose a new ship to use.
	/// </summary>

	static float mNextChoice = 0f;

	static public bool ChooseShip (string shipType)
	{
		// Throttled to once every five seconds. The timer is set before the ship data is checked,
		// so a failed lookup also blocks the next attempt for that time.
		if (mNextChoice > Time.time) return false;
		mNextChoice = Time.time + 5f;

		var shipData = GameConfig.GetShipData(shipType);
		if (shipData == null) { Debug.LogError("Unable to load ship data"); return false; }

		if (shipData.name == "Zeppelin") Steam.UnlockAchievement("Ship10");

		// Reset the ship
		GamePlayer.me.SetShip(shipData.name);
		GamePlayer.me.SafeRespawn();
		saveNeeded = true;
		return true;
	}
	
	/// <summary>
	/// Buy something for the specified cost in gold.
	/// </summary>

	static public bool Buy (int price)
	{
		// Relies on ModifyResource leaving gold unchanged and returning a negative total when the
		// price cannot be covered; on success its notification shows the deduction.
		if (ModifyResource("gold", -price, true) < 0)
		{
			string wantGold = GameTools.FormatGold(price, false, true);
			string haveGold = GameTools.FormatGold(gp, false, true);
			UIStatusBar.Show(Localization.Format("Can't afford", wantGold, haveGold), 3f);
			NGUITools.PlaySound(GameAudio.instance.error);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Complete the quest, awarding XP and reputation.
	/// </summary>

	static public bool CompleteQuest<T>(bool success = true) where T : Quest
	{
		// Acts on the first T component on the owned ship. The player's target is cleared first if
		// it was that quest's target unit.
		var ms = ownedShip;

		if (ms == null) return false;

		Quest quest = ms.GetComponent<T>();

		if (quest != null)
		{
			if (target == quest.targetUnit) target = null;
			quest.Complete(success);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Complete a quest of specified type and target.
	/// </summary>

	static public bool CompleteQuest<T>(string target, bool success = true) where T : Quest
	{
		var ms = ownedShip;
		if (ms == null) return false;
		bool applied = false;

		// Completes every T quest with a matching target, not just the first, and reports whether
		// any matched.
		var quests = ms.GetComponents<T>();

		for (int i = 0, len = quests.Length; i < len; ++i)
		{
			T quest = quests[i];

			if (quest.target == target)
			{
				if (MyPlayer.target == quest.targetUnit)
					MyPlayer.target = null;

				quest.Complete(success);
				applied = true;
			}
		}
		return applied;
	}

	/// <summary>
	/// Complete a specified bonus type for all quests that match it.
	/// </summary>

	static public bool CompleteBonus (Quest.Bonus bonus, bool success = true, Quest ignore = null)
	{
		var ms = ownedShip;
		if (ms == null) return false;
		bool applied = false;

		int curFrame = Time.frameCount;

		// The GetComponents result is cached per frame and shared by both CompleteBonus overloads,
		// so several bonus completions in one frame scan the ship once. The cache is rebuilt on a
		// new frame or when it has not been built yet.
		if (mCachedQuests == null || mQuestFrame != curFrame)
		{
			mCachedQuests = ms.GetComponents<Quest>();
			mQuestFrame = curFrame;
		}

		for (int i = 0, len = mCachedQuests.Length; i < len; ++i)
		{
			Quest quest = mCachedQuests[i];
			// The ignore quest is skipped, and applied becomes true if any quest accepted the
			// bonus.
			if (quest != ignore && quest.CompleteBonus(bonus, success)) applied = true;
		}
		return applied;
	}

	static Quest[] mCachedQuests = null;
	static int mQuestFrame = -1;

	/// <summary>
	/// Complete a specified bonus type for all quests that match it.
	/// </summary>

	static public bool CompleteBonus (Quest.Bonus bonus, string target, bool success = true, Quest ignore = null)
	{
		var ms = ownedShip;
		if (ms == null) return false;
		bool applied = false;

		int curFrame = Time.frameCount;

		if (mCachedQuests == null || mQuestFrame != curFrame)
		{
			mCachedQuests = ms.GetComponents<Quest>();
			mQuestFrame = curFrame;
		}

		for (int i = 0, len = mCachedQuests.Length; i < len; ++i)
		{
			Quest quest = mCachedQuests[i];

			if (quest != ignore && quest.target == target && quest.CompleteBonus(bonus, success))
				applied = true;
		}
		return applied;
	}

	/// <summary>
	/// Find the quest of specified type.
	/// </summary>

	static public T GetQuest<T>() where T : Quest
	{
		var ms = ownedShip;
		if (ms == null) return null;
		var q = ms.GetComponent<T>();
		// A quest that exists but is not valid is reported as null.
		return (q && q.isValid) ? q : null;
	}

	/// <summary>
	/// Find the quest of specified type. Returns 'null' if the quest in question is not valid.
	/// </summary>

	static public T GetQuest<T>(string target) where T : Quest
	{
		var ms = ownedShip;
		if (ms == null) return null;
		var qts = ms.GetComponents<T>();

		for (int i = 0, imax = qts.Length; i < imax; ++i)
		{
			T q = qts[i];
			if (q && q.isValid && q.target == target) return q;
		}
		return null;
	}

	/// <summary>
	/// Find the quest associated with this item.
	/// </summary>

	static public Quest GetQuest (PlayerItem item)
	{
		// Matches by item reference, so only the exact PlayerItem instance tied to a quest is
		// found.
		var ms = ownedShip;
		if (ms == null) return null;
		Quest[] qts = ms.GetComponents<Quest>();

		for (int i = 0, imax = qts.Length; i < imax; ++i)
		{
			Quest q = qts[i];
			if (q && q.item == item) return q;
		}
		return null;
	}

	/// <summary>
	/// Whether it's possible to immediately fast-travel to the specified region.
	/// </summary>

	static public bool CanFastTravelTo (int regionID)
	{
		// The rules run in order: no combat, a world region id, an explored zone, a saved faction,
		// a met level requirement and a known faction config. After that, a zone where the faction
		// is present is always allowed and alwaysAtWar forbids all others. NPC-held zones are
		// allowed only when the saved region is not an explored zone, and player-held zones only
		// for factions with capAnywhere.
		if (ownedShip != null && ownedShip.isInCombat) return false;

		// Only world regions can be traveled to this way
		if (regionID < 0 || regionID > 10000) return false;

		// Make sure the zone has already been explored
		ZoneData zone = GameWorld.GetZone(regionID, false);
		if (zone == null) return false;

		// Player must be in a faction to fast-travel
		int facID = savedFaction;
		if (facID == -1) return false;

		// The player's level must be higher than the region's level
		if (!MeetsLevelRequirement(zone.challengeLevel, 0)) return false;

		// Get the faction
		var fac = GameConfig.GetFaction(facID);
		if (fac == null) return false;

		// If the faction controls the specified zone, it's always okay to travel
		if (zone.factions[facID] > 0) return true;
		if (GameConfig.alwaysAtWar) return false;

		// See who controls the zone in question
		int control = zone.dominantPlayerFaction;

		// If the area is under NPC control, only allow it if the player's current region is not a known zone
		if (control == 0) return (GameWorld.GetZone(MyPlayer.regionID, false) == null);

		// If the player's faction is capable of capping anywhere, it's always okay
		return fac.GetChild<bool>("capAnywhere");
	}

	/// <summary>
	/// Reads the previous stamp before writing the new one. Bound items in vault, inventory and
	/// equipment whose stamp equals that previous value, or is missing and so defaults to it, get
	/// the current server time; items with any other stamp keep theirs.
	/// </summary>
	static internal void UpdateBoundItems ()
	{
		long oldStamp = Get<long>("stamp");
		long newStamp = TNManager.serverTime;

		UpdateBoundItem(vault, oldStamp, newStamp);
		UpdateBoundItem(inventory, oldStamp, newStamp);
		UpdateBoundItem(equipment, oldStamp, newStamp);

		TNManager.playerDataNode.SetChild("stamp", newStamp);
	}

	static void UpdateBoundItem (DataNode node, long oldStamp, long newStamp)
	{
		// Walks the children backwards. Only PlayerItem values are considered, and SetSilent
		// writes the new stamp.
		for (int i = node.children.size; i > 0; )
		{
			var child = node.children[--i];
			if (child.value == null || !(child.value is PlayerItem)) continue;
			var item = child.Get<PlayerItem>();

			if (item != null && item.Get<bool>("bound") && item.Get<long>("stamp", oldStamp) == oldStamp)
			{
				item.SetSilent("stamp", newStamp);
			}
		}
	}
}
