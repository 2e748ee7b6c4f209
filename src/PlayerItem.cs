using UnityEngine;
using System.IO;
using TNet;

/// <summary>
/// Player item.
/// </summary>

[System.Serializable]
public class PlayerItem : IDataNodeSerializable, IBinarySerializable
{
	public enum DamageType
	{
		Physical,
		Direct,
		Heat,
		Cold,
		Acid,
		Electricity,
		Nether,
	}

	/// <summary>
	/// Item rarity, stored in 'quality' as an int (10 to 15, in the order GameConfig.GetRandomQuality rolls them).
	/// </summary>

	public enum Quality
	{
		Normal = 10,
		Rare,
		Mythic,
		Epic,
		Legendary,
		Unique,
	}

	/// <summary>
	/// Base item gold cost.
	/// </summary>

	[System.NonSerialized] int mGold = 0;

	/// <summary>
	/// The item's name.
	/// </summary>

	public string name = "Junk";

	/// <summary>
	/// Description of the slot where the item can be equipped into.
	/// </summary>

	public string type;

	/// <summary>
	/// Icon name if the system doesn't know how to recognize the type.
	/// </summary>

	public string icon = "Item - Crates";

	/// <summary>
	/// Item quality.
	/// </summary>

	public int quality = 0;

	/// <summary>
	/// Item display information.
	/// </summary>

	public string info = null;

	/// <summary>
	/// List of stats.
	/// </summary>

	internal Resource[] stats;

	/// <summary>
	/// List of resources that this item can be disassembled into.
	/// </summary>

	internal Resource[] salvage;

	/// <summary>
	/// List of attachable scripts. Used for inventory filtering.
	/// </summary>

	internal string[] attachables;

	/// <summary>
	/// Customizable data associated with the item.
	/// </summary>

	internal DataNode data = null;

	/// <summary>
	/// Quest script if the item represents a quest.
	/// </summary>

	public DataNode quest = null;

	[System.NonSerialized] private List<GlobalManager.Mod> mRequiredMods = null;

	public PlayerItem ()
	{
		 mRequiredMods = GlobalManager.assemblyMods;
	}

	/// <summary>
	/// Item's gold cost.
	/// </summary>

	public int gold
	{
		get { return mGold; }
		set {
			if (hasRequiredMods)
			{
				mGold = Mathf.Min(65535, value);
				mRequiredMods = GlobalManager.assemblyMods;
				if (mRequiredMods != null && mRequiredMods.size == 0) mRequiredMods = null;
			}
		}
	}

	public bool hasRequiredMods { get { return true; } }

	/// <summary>
	/// Whether this item can be traded or deleted.
	/// </summary>

	public bool canBeGiven
	{
		get
		{
			bool bound = Get("bound", false);
			if (bound) return false;

			if (quest != null) return false;
			return true;
		}
		set
		{
			Set("bound", !value);
		}
	}

	/// <summary>
	/// Whether the item is soul bound to another character.
	/// </summary>

	public bool boundToAnother
	{
		get
		{
			bool isBound = Get("bound", false);

			if (isBound)
			{
				long playerStamp = MyPlayer.Get<long>("stamp");
				long itemStamp = Get("stamp", playerStamp);
				if (itemStamp != playerStamp) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether this is '<item type="" /> actually a bundle of items'.
	/// </summary>

	public bool isBundle
	{
		get
		{
			return quest != null &&
				quest.value is List<PlayerItem> &&
				(string.IsNullOrEmpty(type) || type == "Cargo");
		}
	}

	/// <summary>
	/// Color based on the quality.
	/// </summary>

	public Color color
	{
		get
		{
			switch (quality)
			{
				case 7: return new Color(0.4f, 0.4f, 0.4f);
				case 8: return new Color(0.6f, 0.6f, 0.6f);
				case 9: return new Color(0.8f, 0.8f, 0.8f);
				case 10: return Color.white;
				case 11: return new Color32(167, 255, 0, 255);
				case 12: return new Color32(000, 255, 181, 255);
				case 13: return new Color32(000, 128, 255, 255);
				case 14: return new Color32(197, 64, 255, 255);
				case 15: return new Color32(255, 130, 000, 255);
			}
			return new Color(0.75f, 0.75f, 0.75f);
		}
	}

	/// <summary>
	/// Get the caption for this item.
	/// </summary>

	public string caption
	{
		get
		{
			if (!string.IsNullOrEmpty(type))
			{
				if (type == "Symbol") return string.Empty;

				if (type == "Dye" || type == "Paint")
				{
					Color c = NGUIText.ParseColor(info, 0);
					return c.ToString();
				}
				else if (type == "Cargo")
				return Localization.Get("Cargo");
				else if (type == "Shipment")
				return Localization.Get("Shipment");
				else if (type == "Tool")
				return Localization.Get("Tool");
				else if (type == "Flag")
				return Localization.Get("Flag");
				else
				{
					int lq = quality - 10;
					string cap = Localization.Format(type + " Item", Localization.Get(type + quality));
					int lvl = level;

					if (lvl != -1)
					{
						cap = "(TP) " + talentPointRequirement + " " + cap;
					}

					if (quality > 10) cap += " (+" + lq + ")";

					// Easier to notice the vastly more powerful items.
					if (lvl > MyPlayer.talentPoints / 3)
					{
						cap = "[c][840000]" + cap;
					}
					return cap;
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Returns the highest non-level stat.
	/// </summary>

	public string highestStat
	{
		get
		{
			if (stats != null && hasRequiredMods)
			{
				int val = int.MinValue;
				string bestStat = null;

				for (int i = 0, imax = stats.Length; i < imax; ++i)
				{
					Resource s = stats[i];
					if (s.name == "Level") continue;

					if (s.value > val)
					{
						val = s.value.revealed;
						bestStat = s.name;
					}
				}
				return bestStat;
			}
			return null;
		}
	}

	/// <summary>
	/// Helper function that calculates the gold required to upgrade a quality to another from the given base value.
	/// </summary>

	static public int CalculateGoldToUpgrade (int quality, int statSum, int level)
	{
		float mult = 3f;
		float val = statSum * 2f;

		for (int q = 10; q < quality; ++q)
		{
			val *= 1f + mult;
			mult *= 0.8f;
		}

		int lvlCap = MyPlayer.talentPoints / 3;
		int diff = lvlCap - level;
		val = Mathf.Lerp(val * 0.2f, val, diff * 0.1f);

		return Mathf.RoundToInt(val);
	}

	/// <summary>
	/// Estimate how much it would require in terms of gold to upgrade this item to the next quality.
	/// </summary>

	public int goldToUpgrade { get { return CalculateGoldToUpgrade(quality, statSum, level); } }

	/// <summary>
	/// Whether this item can be bundled.
	/// </summary>

	public bool canBeBundled
	{
		get
		{
			return hasRequiredMods && (
				type == "Hull"			||
				type == "Sails"			||
				type == "Cannons"		||
				type == "Ammo"			||
				type == "Crew"			||
				type == "Captain"		||
				type == "Specialist"	);
		}
	}

	/// <summary>
	/// Determine how many talent points it would take to upgrade this item.
	/// </summary>

	public int talentPointsToUpgrade { get { return 1; } }

	/// <summary>
	/// Add together all stat values.
	/// </summary>

	public int statSum
	{
		get
		{
			int sum = 0;

			if (stats != null && hasRequiredMods)
			{
				for (int i = 0; i < stats.Length; ++i)
				{
					Resource s = stats[i];
					if (s.value == 0 || s.name == "Level") continue;
					sum += s.value.revealed;
				}
			}
			return sum;
		}
	}

	/// <summary>
	/// Estimate item level based on its stats.
	/// </summary>

	public int level
	{
		get
		{
			float baseStatSum = GameConfig.GetBaseItemStatSum(type);
			if (baseStatSum == 1f) return -1;
			return GameConfig.GetItemLevel(statSum, quality, baseStatSum);
		}
	}

	/// <summary>
	/// Gets the number of talent points required to equip this item.
	/// </summary>

	public int talentPointRequirement { get { return GameTools.LevelToTalentPoints(level); } }

	/// <summary>
	/// Get a child field from this item's data.
	/// </summary>

	public T Get<T> (string name) { return data != null ? data.GetChild<T>(name) : default(T); }

	/// <summary>
	/// Get a child field from this item's data.
	/// </summary>

	public T Get<T> (string name, T def) { return data != null ? data.GetChild<T>(name, def) : def; }

	/// <summary>
	/// Set a field in this item's data.
	/// </summary>

	public void Set (string name, object val)
	{
		if (hasRequiredMods)
		{
			if (data == null) data = new DataNode("Data");
			data.SetChild(name, val);
		}
	}

	/// <summary>
	/// Take the specified item and level it to the specified existing level.
	/// </summary>

	public void MakeLevel (int lvl)
	{
		if (hasRequiredMods)
		{
			float baseStatSum = GameConfig.GetBaseItemStatSum(type);
			if (baseStatSum == 1f || stats == null) return;

			int cl = GameConfig.GetItemLevel(statSum, quality, baseStatSum);

			float oldMult = GameConfig.GetItemStatMultiplier(cl, quality, baseStatSum);
			float newMult = GameConfig.GetItemStatMultiplier(lvl, quality, baseStatSum);

			// Go through all stats and match their level.
			for (int i = 0; i < stats.Length; ++i)
			{
				Resource res = stats[i];
				if (res.value.revealed < 10) continue;

				int val = res.value.revealed;
				if (val > 5) val = Mathf.FloorToInt((val * newMult) / oldMult);
				res.value = new ObsInt(val);
			}
		}
	}

	/// <summary>
	/// Removes useless or illegal stats.
	/// </summary>

	public int Validate ()
	{
		int changes = 0;

		// Ensure that offense/support/defense specialization stat is present
		int spec0 = GetStat(GameTools.specOffense, 0);
		int spec1 = GetStat(GameTools.specSupport, 0);
		int spec2 = GetStat(GameTools.specDefense, 0);

		if (spec0 + spec1 + spec2 != 0 || Mathf.Abs(spec0) > 1 || Mathf.Abs(spec1) > 1 || Mathf.Abs(spec2) > 1)
		{
			SetStat(GameTools.specOffense, 0);
			SetStat(GameTools.specSupport, 0);
			SetStat(GameTools.specDefense, 0);
			++changes;
		}
		else if (quest != null && quest.value is List<PlayerItem>)
		{
			List<PlayerItem> list = quest.Get<List<PlayerItem>>();

			foreach (PlayerItem i in list)
			{
				spec0 = i.GetStat(GameTools.specOffense, 0);
				spec1 = i.GetStat(GameTools.specSupport, 0);
				spec2 = i.GetStat(GameTools.specDefense, 0);

				if (spec0 + spec1 + spec2 != 0 || Mathf.Abs(spec0) > 1 || Mathf.Abs(spec1) > 1 || Mathf.Abs(spec2) > 1)
				{
					i.SetStat(GameTools.specOffense, 0);
					i.SetStat(GameTools.specSupport, 0);
					i.SetStat(GameTools.specDefense, 0);
					++changes;
				}
			}
		}

		// Check the resistances to ensure that it's not too powerful
		int res0 = GetStat(GameTools.statResHeat, 0);
		int res1 = GetStat(GameTools.statResCold, 0);
		int res2 = GetStat(GameTools.statResAcid, 0);
		int res3 = GetStat(GameTools.statResEle, 0);
		int res4 = GetStat(GameTools.statResNether, 0);

		if (res0 + res1 + res2 + res3 + res4 > 2)
		{
			SetStat(GameTools.statResHeat,	0);
			SetStat(GameTools.statResCold,	0);
			SetStat(GameTools.statResAcid,	0);
			SetStat(GameTools.statResEle,	0);
			SetStat(GameTools.statResNether, 0);
			++changes;
		}

		// Update corrosive to acid damage (both have the same purpose)
		int corrosive = GetStat(GameTools.statCorrosive, 0);

		if (corrosive > 0)
		{
			RemoveStat(GameTools.statCorrosive);
			SetStat(GameTools.statAcid, 1);
		}

		return changes;
	}

	/// <summary>
	/// Clear all lists.
	/// </summary>

	public void Clear () { stats = null; salvage = null; attachables = null; data = null; mRequiredMods = null; }

	/// <summary>
	/// Helper function used by GetStat(name) and SetStat(name, value).
	/// </summary>

	static Resource Get (ref Resource[] list, string name, bool createIfMissing)
	{
		if (string.IsNullOrEmpty(name)) return null;

		if (list != null)
		{
			for (int i = 0, imax = list.Length; i < imax; ++i)
				if (list[i].name == name)
					return list[i];
		}

		if (!createIfMissing) return null;

		Resource res = new Resource(name, 0);

		if (list == null)
		{
			list = new Resource[1];
			list[0] = res;
		}
		else
		{
			System.Array.Resize(ref list, list.Length + 1);
			list[list.Length - 1] = res;
		}
		return res;
	}

	/// <summary>
	/// Debug check to ensure that the local player meets the equip requirements.
	/// </summary>

	public bool meetsLevelRequirement { get {

		int req = talentPointRequirement;
		return req == 0 || MyPlayer.MeetsTalentRequirement(req);
	}}

	/// <summary>
	/// Retrieves value of a stat at the specified index.
	/// Note: Use support for index to later customize the order. It would be sorted by index, not stat name.
	/// </summary>

	public int GetStatValue (int index)
	{
		return (stats != null && index < stats.Length && hasRequiredMods) ? stats[index].value.revealed : 0;
	}

	/// <summary>
	/// Get the specified stat value.
	/// </summary>

	public int GetStat (string statName, int defaultValue = 0)
	{
		if (!hasRequiredMods) return defaultValue;
		Resource res = Get(ref stats, statName, false);
		return (res != null) ? res.value.revealed : defaultValue;
	}

	/// <summary>
	/// Set the specified stat value.
	/// </summary>

	public void SetStat (string statName, int value)
	{
		if (hasRequiredMods)
		{
			Get(ref stats, statName, true).value.revealed = value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Remove the specified stat.
	/// </summary>

	public void RemoveStat (string statName)
	{
		if (hasRequiredMods)
		{
			Resource res = Get(ref stats, statName, false);
			if (res == null) return;
			res.value.revealed = 0;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Add to the specified stat value.
	/// </summary>

	public void AddStat (string statName, int value)
	{
		if (hasRequiredMods)
		{
			Get(ref stats, statName, true).value.revealed += value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Set the specified salvageable resource value.
	/// </summary>

	public void SetSalvage (string resName, int value)
	{
		if (hasRequiredMods)
		{
			Get(ref salvage, resName, true).value.revealed = value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Create a clone of this item.
	/// </summary>

	public PlayerItem Clone ()
	{
		PlayerItem copy	= new PlayerItem();
		copy.name		= name;
		copy.type		= type;
		copy.icon		= icon;
		copy.info		= info;
		copy.mGold		= mGold;
		copy.quality	= (quality == 0) ? 10 : quality;

		if (stats != null)
			for (int i = 0; i < stats.Length; ++i)
				copy.SetStat(stats[i].name, stats[i].value.revealed);

		if (salvage != null)
			for (int i = 0; i < salvage.Length; ++i)
				copy.SetSalvage(salvage[i].name, salvage[i].value.revealed);

		if (attachables != null)
		{
			copy.attachables = new string[attachables.Length];
			for (int i = 0; i < attachables.Length; ++i) copy.attachables[i] = attachables[i];
		}

		if (data != null) copy.data = data.Clone();
		if (quest != null) copy.quest = quest.Clone();
		return copy;
	}

	/// <summary>
	/// Add a stat to the specified list of named values.
	/// </summary>

	static void AddStat (List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0; i < list.size; ++i)
		{
			NamedInt mbr = list[i];

			if (mbr.name == statName)
			{
				mbr.value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Add a stat to the specified list of named values.
	/// </summary>

	static public void AddStat (System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			NamedInt mbr = list[i];

			if (mbr.name == statName)
			{
				mbr.value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Add all stats to the specified list.
	/// </summary>

	public void AddStats (System.Collections.Generic.List<NamedInt> list, int playerLevel, int ignoreStatsAbove = -1)
	{
		if (stats != null)
		{
			if (stats != null)
			{
				int lvl = level;
				bool forceScale = GameConfig.forceScaleStats;

				if (lvl != -1)
				{
					if (forceScale || GameConfig.capPlayerStats)
					{
						int zoneLevel = GameZone.challengeLevel;

						// Notably more powerful than the challenge level -- level up!
						if (forceScale || lvl > zoneLevel + 1)
						{
							float mult  = GameConfig.GetItemCostMultiplier(lvl);
							float limit = GameConfig.GetItemCostMultiplier(zoneLevel);

							// Lowering the level means raising the stats -- lower level items are naturally weaker.
							float diff = limit / mult;

							for (int i = 0, imax = stats.Length; i < imax; ++i)
							{
								int val = GetStatValue(i);
								if (val > 5) val = Mathf.RoundToInt(val * diff);
								AddStat(list, stats[i].name, val);
							}
							return;
						}
					}
					else if (lvl > playerLevel)
					{
						// Level -> multiplier conversion
						float lvlMult  = GameConfig.GetItemCostMultiplier(lvl);
						float playMult = GameConfig.GetItemCostMultiplier(playerLevel);

						// Reduce the bonus to match the player's level
						for (int i = 0, imax = stats.Length; i < imax; ++i)
						{
							int val = GetStatValue(i);
							if (val > 5) val = Mathf.RoundToInt((val / lvlMult) * playMult);
							AddStat(list, stats[i].name, val);
						}
						return;
					}
				}
			}

			// Level is low enough to not worry about it
			for (int i = 0, imax = stats.Length; i < imax; ++i)
			{
				AddStat(list, stats[i].name, GetStatValue(i));
			}
		}
	}

	/// <summary>
	/// Change the specified item's attachability status.
	/// </summary>

	public void SetAttachable (string scriptName, bool present)
	{
		if (hasRequiredMods)
		{
			if (attachables != null)
			{
				for (int i = 0, imax = attachables.Length; i < imax; ++i)
				{
					if (attachables[i] == scriptName)
					{
						if (!present)
						{
							List<string> list = new List<string>();

							foreach (string s in attachables)
							{
								if (s != scriptName) list.Add(s);
							}

							attachables = (list.size == 0) ? null : list.ToArray();
						}
						return;
					}
				}

				if (present)
				{
					System.Array.Resize(ref attachables, attachables.Length + 1);
					attachables[attachables.Length - 1] = scriptName;
				}
			}
			else if (present)
			{
				attachables = new string[] { scriptName };
			}
		}
	}

	/// <summary>
	/// Check if the item can be attached to a specific game script.
	/// </summary>

	public bool HasAttachable (string scriptName)
	{
		if (attachables != null)
		{
			for (int i = 0, imax = attachables.Length; i < imax; ++i)
				if (attachables[i] == scriptName)
					return true;
		}
		return false;
	}

	#region Serialization

	/// <summary>
	/// Serialize the item to the specified stream.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(name);
		writer.Write(string.IsNullOrEmpty(type) ? string.Empty : type);
		writer.Write(string.IsNullOrEmpty(icon) ? string.Empty : icon);
		writer.Write(string.IsNullOrEmpty(info) ? string.Empty : info);
		writer.Write((ushort)mGold);
		writer.Write((byte)quality);

		int count = (stats != null) ? stats.Length : 0;
		Serialization.WriteInt(writer, count);

		for (int i = 0; i < count; ++i)
		{
			Resource res = stats[i];
			writer.Write(res.name);
			Serialization.WriteInt(writer, res.value.revealed);
		}

		count = (salvage != null) ? salvage.Length : 0;
		Serialization.WriteInt(writer, count);

		for (int i = 0; i < count; ++i)
		{
			Resource res = salvage[i];
			writer.Write(res.name);
			Serialization.WriteInt(writer, res.value.revealed);
		}

		count = (attachables != null) ? attachables.Length : 0;
		Serialization.WriteInt(writer, count);

		for (int i = 0; i < count; ++i)
		{
			writer.Write(attachables[i]);
		}

		if (mRequiredMods != null && mRequiredMods.size > 0)
		{
			if (data == null) data = new DataNode("Data");
			data.SetChild("Mods", mRequiredMods);
		}
		else if (data != null)
		{
			data.RemoveChild("Mods");
			if (data.children.size == 0) data = null;
		}

		// Optional fields
		if (data != null)
		{
			Serialization.WriteInt(writer, -1);
			Serialization.WriteObject(writer, data);
		}
		else Serialization.WriteInt(writer, 0);

		Serialization.WriteObject(writer, quest);
	}

	/// <summary>
	/// Get the item from the specified reader.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		name		= reader.ReadString();
		type		= reader.ReadString();
		icon		= reader.ReadString();
		info		= reader.ReadString();
		mGold		= reader.ReadUInt16();
		quality		= reader.ReadByte();

		int count = Serialization.ReadInt(reader);

		if (count > 0)
		{
			stats = ReadResources(reader, count);
		}
		else stats = null;

		count = Serialization.ReadInt(reader);

		if (count > 0)
		{
			salvage = ReadResources(reader, count);
		}
		else salvage = null;

		count = Serialization.ReadInt(reader);

		if (count > 0)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < count; ++i) list.Add(reader.ReadString());
			attachables = list.ToArray();
		}
		else attachables = null;

		mRequiredMods = null;

		count = Serialization.ReadInt(reader);

		if (count == -1)
		{
			data = Serialization.ReadObject<DataNode>(reader);
			RestoreMods();
		}
		else if (count > 0)
		{
			// DEPRECATED -- backwards compatibility
			for (int i = 0; i < count; ++i) reader.ReadString();
		}

		quest = Serialization.ReadObject<DataNode>(reader);
	}

	/// <summary>
	/// Read the specified number of resources, growing the list only as entries are actually read.
	/// </summary>

	static Resource[] ReadResources (BinaryReader reader, int count)
	{
		List<Resource> list = new List<Resource>();
		for (int i = 0; i < count; ++i) list.Add(new Resource(reader.ReadString(), Serialization.ReadInt(reader)));
		return list.ToArray();
	}

	/// <summary>
	/// Restore the mods list from the serialized data.
	/// </summary>

	void RestoreMods ()
	{
		if (data != null && !isBundle)
		{
			mRequiredMods = Get<List<GlobalManager.Mod>>("Mods");
			if (mRequiredMods != null) data.RemoveChild("Mods");
		}
		else mRequiredMods = null;
	}

	/// <summary>
	/// Save to the specified data node.
	/// </summary>

	public void Serialize (DataNode node)
	{
		node.AddChild("name", name);
		if (!string.IsNullOrEmpty(type)) node.AddChild("type", type);
		if (!string.IsNullOrEmpty(icon)) node.AddChild("icon", icon);
		if (!string.IsNullOrEmpty(info)) node.AddChild("info", info);
		if (gold > 0) node.AddChild("gold", (ushort)gold);
		if (quality != 0) node.AddChild("quality", (byte)quality);

		if (stats != null && stats.Length > 0)
		{
			DataNode stat = node.AddChild("Stats");

			for (int i = 0, imax = stats.Length; i < imax; ++i)
			{
				Resource res = stats[i];
				stat.AddChild(res.name, res.value.revealed);
			}
		}

		if (salvage != null && salvage.Length > 0)
		{
			DataNode stat = node.AddChild("Salvage");

			for (int i = 0, imax = salvage.Length; i < imax; ++i)
			{
				Resource res = salvage[i];
				stat.AddChild(res.name, res.value.revealed);
			}
		}

		if (attachables != null && attachables.Length > 0)
		{
			node.AddChild("Attach", attachables);
		}

		if (mRequiredMods != null && mRequiredMods.size > 0 && !isBundle)
		{
			if (data == null) data = new DataNode("Data");
			data.SetChild("Mods", mRequiredMods);
		}
		else if (data != null)
		{
			data.RemoveChild("Mods");
			if (data.children.size == 0) data = null;
		}

		// Optional fields
		if (data != null) node.children.Add(data.Clone());
		if (quest != null) node.children.Add(quest.Clone());
	}

	/// <summary>
	/// Get the item from the specified reader.
	/// </summary>

	public void Deserialize (DataNode node)
	{
		name		= node.GetChild<string>("name");
		type		= node.GetChild<string>("type");
		icon		= node.GetChild<string>("icon", icon);
		info		= node.GetChild<string>("info");
		mGold		= node.GetChild<ushort>("gold", 0);
		quality		= node.GetChild<byte>("quality", 0);

		DataNode stat = node.GetChild("Stats");

		if (stat != null)
		{
			stats = new Resource[stat.children.size];
			for (int i = 0, imax = stat.children.size; i < imax; ++i)
			{
				DataNode child = stat.children[i];
				stats[i] = new Resource(child.name, child.Get<int>());
			}
		}

		bool hasXp = false;
		stat = node.GetChild("Salvage");

		if (stat != null)
		{
			salvage = new Resource[stat.children.size];
			for (int i = 0, imax = stat.children.size; i < imax; ++i)
			{
				DataNode child = stat.children[i];
				salvage[i] = new Resource(child.name, child.Get<int>());

				if (child.name == "xp") hasXp = true;
			}
		}

		attachables = node.GetChild<string[]>("Attach", null);
		
		// Optional fields
		data = node.GetChild("Data");
		quest = node.GetChild("Quest");

		// Restore the mods list
		RestoreMods();

		// Ensure the stats are legal
		Validate();

		// In rare instances, a corrupted item state made it into the database (specifically xp needed to level further).
		// If this happens, the item should not be tradeable as the corrupted version would propagate once another player gets it.
		if (hasXp)
		{
			SetSilent("bound", true);

			if (string.IsNullOrEmpty(Get<string>("boundTo")))
			{
				SetSilent("boundTo", TNManager.player.name);
			}
		}
	}

	internal void SetSilent (string name, object val)
	{
		if (data == null) data = new DataNode("Data");
		data.SetChild(name, val);
	}

	#endregion

	/// <summary>
	/// Textual representation of this item.
	/// </summary>

	public override string ToString ()
	{
		DataNode node = new DataNode("Item");
		Serialize(node);
		return node.ToString();
	}
}
