using UnityEngine;
using TNet;
using System.Text;
using System.Text.RegularExpressions;
using NamedIntList = System.Collections.Generic.List<NamedInt>;

/// <summary>
/// Common functions and constants shared by the game's scripts: stat names, stat curves, formatting and world queries.
/// </summary>

static public class GameTools
{
	// Stat names: the keys of the ship stat lists, the config's "Multipliers", ship "Stats" and stat talents.
	public const string statHull = "Hull";
	public const string statSails = "Sails";
	public const string statDamage = "Damage";
	public const string statDiplomacy = "Diplomacy";
	public const string statSpeed = "Speed";
	public const string statMobility = "Mobility";
	public const string statAccuracy = "Accuracy";
	public const string statCrit = "Crit";
	public const string statRange = "Range";
	public const string statArmor = "Armor";
	public const string statPiercing = "Piercing";

	// Resistances: "Res" + damage type (GameConfig.AdjustDamage falls back to that form).
	public const string statResHeat = "ResHeat";
	public const string statResCold = "ResCold";
	public const string statResAcid = "ResAcid";
	public const string statResEle = "ResEle";
	public const string statResNether = "ResNether";

	// Damage type flags carried by ammunition and items.
	public const string statHeat = "Heat";
	public const string statCold = "Cold";
	public const string statAcid = "Acid";
	public const string statEle = "Ele";
	public const string statNether = "Nether";
	public const string statCorrosive = "Corrosive";

	// Special ammunition flags.
	public const string statExplosive = "Explosive";
	public const string statShredding = "Shredding";
	public const string statSticky = "Sticky";
	public const string statWater = "Water";

	// Specialization stats (the "Stats" node also holds a literal "Support").
	public const string specDefense = "Defense";
	public const string specOffense = "Offense";
	public const string specSupport = "Support";

	/// <summary>
	/// The value of a base stat: 100 means 100%.
	/// </summary>

	public const float baseStatValue = 100f;

	/// <summary>
	/// Sound priorities, passed in PlaySound's priority slot (0 is the highest).
	/// </summary>

	static public class priority
	{
		public const int Always = 0;
	}

#region Stat lists

	/// <summary>
	/// Find the named entry in the stat list, or null.
	/// </summary>

	static NamedInt Find (NamedIntList list, string name)
	{
		if (list == null || name == null) return null;
		for (int i = 0; i < list.Count; ++i) if (list[i].name == name) return list[i];
		return null;
	}

	/// <summary>
	/// Value of the named stat, 0 if the list doesn't have it.
	/// </summary>

	static public int GetStat (NamedIntList list, string name)
	{
		NamedInt ni = Find(list, name);
		return (ni != null) ? ni.value : 0;
	}

	/// <summary>
	/// Set the named stat, adding it if needed.
	/// </summary>

	static public void SetStat (NamedIntList list, string name, int value)
	{
		NamedInt ni = Find(list, name);
		if (ni != null) ni.value = value;
		else list.Add(new NamedInt(name, value));
	}

	/// <summary>
	/// Add to the named stat, adding it if needed.
	/// </summary>

	static public void AddStat (NamedIntList list, string name, int value)
	{
		NamedInt ni = Find(list, name);
		if (ni != null) ni.value += value;
		else list.Add(new NamedInt(name, value));
	}

	/// <summary>
	/// Multiply the named stat, rounding the result. An absent stat stays absent.
	/// </summary>

	static public void MultiplyStat (NamedIntList list, string name, float mult)
	{
		NamedInt ni = Find(list, name);
		if (ni != null) ni.value = Mathf.RoundToInt(ni.value * mult);
	}
#endregion
#region Stat curves (the plainest forms that give 1 at the base stat of 100)

	/// <summary>
	/// Hit points given by the hull (or sails) stat: 10 per point.
	/// </summary>

	static public float HullToHealth (float hull) { return hull * 10f; }

	/// <summary>
	/// Inverse of HullToHealth.
	/// </summary>

	static public float HealthToHull (float health) { return health * 0.1f; }

	/// <summary>
	/// Maximum movement speed given by the speed stat: 5 at 100 (the caller soft-caps it at 7).
	/// </summary>

	static public float GetMovementSpeed (float speed) { return Mathf.Max(0f, speed) * 0.05f; }

	/// <summary>
	/// Mobility factor given by the mobility stat: 1 at 100.
	/// </summary>

	static public float GetMobilityFactor (float mobility) { return Mathf.Max(0f, mobility) * 0.01f; }

	/// <summary>
	/// Range (and projectile velocity) multiplier given by the range stat: 0.5 at 0, 1 at 100, 1.5 at 200.
	/// </summary>

	static public float GetRangeMultiplier (int range) { return 0.5f + 0.005f * Mathf.Max(0, range); }

	/// <summary>
	/// Damage multiplier given by the armor (or piercing) stat: 2 at 0, 1 at 100, 0.5 at 300.
	/// </summary>

	static public float GetDamageReduction (int armor) { return 200f / (100f + Mathf.Max(0, armor)); }

	/// <summary>
	/// Price multiplier given by the diplomacy stat: 1 up to 100, then falling (0.5 at 300).
	/// </summary>

	static public float GetPriceReduction (int diplomacy) { return Mathf.Min(1f, 200f / (100f + Mathf.Max(0, diplomacy))); }

	/// <summary>
	/// Cannon spread in degrees given by the accuracy stat: 10 at 0, 5 at 100, 2.5 at 300.
	/// </summary>

	static public float GetDeviationAngle (int accuracy) { return 1000f / (100f + Mathf.Max(0, accuracy)); }

	/// <summary>
	/// Experience multiplier for a zone's stat scale (0.8 to 1.2): weaker-scaled races gain more.
	/// </summary>

	static public float GetXpGainRate (float scale) { return 1f / Mathf.Max(0.01f, scale); }

	/// <summary>
	/// Level that the talent points give: 3 points per level.
	/// </summary>

	static public int TalentPointsToLevel (int tp) { return tp / 3; }

	/// <summary>
	/// Talent points needed for the level.
	/// </summary>

	static public int LevelToTalentPoints (int level) { return level * 3; }
#endregion
#region Text

	/// <summary>
	/// Gold amount as text, optionally colored and with the gold symbol.
	/// </summary>

	static public string FormatGold (int gold, bool colored = false, bool symbol = false)
	{
		string s = gold.ToString("N0");
		if (symbol) s = "(G) " + s;
		return colored ? "[c][ffcc00]" + s + "[-][/c]" : s;
	}

	/// <summary>
	/// List of resources as text: "(G) 100, (W) 50".
	/// </summary>

	static public string FormatResources (NamedInt[] list)
	{
		StringBuilder sb = new StringBuilder();

		if (list != null)
		{
			for (int i = 0; i < list.Length; ++i)
			{
				if (sb.Length != 0) sb.Append(", ");
				sb.Append(GetResourceSymbol(list[i].name));
				sb.Append(' ');
				sb.Append(list[i].value.ToString("N0"));
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Seconds as "m:ss", or "h:mm:ss" past an hour.
	/// </summary>

	static public string FormatTime (int seconds)
	{
		int h = seconds / 3600, m = (seconds / 60) % 60, s = seconds % 60;
		return (h > 0) ? string.Format("{0}:{1:00}:{2:00}", h, m, s) : string.Format("{0}:{1:00}", m, s);
	}

	/// <summary>
	/// Player level as shown in the who list, given in talent points.
	/// </summary>

	static public string FormatLevel (int tp) { return "(TP) " + tp.ToString("N0"); }

	/// <summary>
	/// Localized name of the specialization (PlayerClass.Spec).
	/// </summary>

	static public string GetSpecialization (int spec) { return Localization.Get(((PlayerClass.Spec)spec).ToString()); }

	/// <summary>
	/// Font symbol of the resource, or its localized name when it has none.
	/// </summary>

	static public string GetResourceSymbol (string name)
	{
		switch (name)
		{
			case "gold": return "(G)";
			case "wood": return "(W)";
			case "stone": return "(S)";
			case "powder": return "(P)";
			case "xp": return "(XP)";
			case "tp": return "(TP)";
			case "hp": return "(H)";
		}
		return Localization.Get(name);
	}

	/// <summary>
	/// Turn the web addresses in the text into clickable links (not ones that already are).
	/// </summary>

	static public void ReplaceLinks (ref string text)
	{
		if (string.IsNullOrEmpty(text)) return;
		text = Regex.Replace(text, @"(?<![=\]\w])https?://[^\s\[\]]+", "[url=$0][u]$0[/u][/url]");
	}

	/// <summary>
	/// Clickable link to the player's Steam profile.
	/// </summary>

	static public string GetLinkToSteamProfile (string steamID)
	{
		string url = "https://steamcommunity.com/profiles/" + steamID;
		return "[url=" + url + "][u]" + url + "[/u][/url]";
	}
#endregion
#region World

	/// <summary>
	/// Distance on the horizontal (XZ) plane.
	/// </summary>

	static public float GetFlatDistance (Vector3 a, Vector3 b) { return Mathf.Sqrt(GetFlatSqrDistance(a, b)); }

	/// <summary>
	/// Squared distance on the horizontal (XZ) plane.
	/// </summary>

	static public float GetFlatSqrDistance (Vector3 a, Vector3 b)
	{
		float x = a.x - b.x, z = a.z - b.z;
		return x * x + z * z;
	}

	/// <summary>
	/// Signed angle in degrees (-180 to 180) from one direction to the other on the XZ plane; positive is to the right.
	/// </summary>

	static public float GetFlatAngle (Vector3 from, Vector3 to)
	{
		float angle = (Mathf.Atan2(to.x, to.z) - Mathf.Atan2(from.x, from.z)) * Mathf.Rad2Deg;
		return Mathf.DeltaAngle(0f, angle);
	}

	/// <summary>
	/// Height of the terrain at the position: deep water (-10) where there is no terrain.
	/// </summary>

	static public float SampleHeight (Vector3 pos)
	{
		Terrain t = ZoneCreator.terrain;
		return (t != null) ? t.SampleHeight(pos) + t.transform.position.y : -10f;
	}

	/// <summary>
	/// Closest valid pathfinding node within the height range, or null if there is none within maxDistance.
	/// </summary>

	static public PFNode FindClosestValidNode (Vector3 pos, float minHeight, float maxHeight, float maxDistance,
		bool simpleHeightCheck, bool mustBeReachable, bool ignoreObstacles)
	{
		Pathfinding pf = Pathfinding.instance;
		if (pf == null) return null;
		PFNode node = pf.FindClosestValidNode(pos, minHeight, maxHeight, simpleHeightCheck, mustBeReachable, ignoreObstacles);
		return (node == null || GetFlatSqrDistance(node.pos, pos) > maxDistance * maxDistance) ? null : node;
	}

	/// <summary>
	/// Random resources: one or two of gold, wood, stone and powder, each about "Loot Resources" x multiplier. Never null.
	/// </summary>

	static public NamedInt[] GenerateRandomReward (float multiplier, RandomGenerator rg = null)
	{
		if (rg == null) rg = GameConfig.random;
		DataNode loot = GameConfig.data != null ? GameConfig.data.GetChild("Loot Resources") : null;
		string[] names = { "gold", "wood", "stone", "powder" };
		int[] defaults = { 15, 8, 6, 4 };

		int first = rg.Range(4);
		int count = (rg.value < 0.5f) ? 1 : 2;
		NamedInt[] list = new NamedInt[count];

		for (int i = 0; i < count; ++i)
		{
			int index = (first + i) % 4;
			int amount = (loot != null) ? loot.GetChild<int>(names[index], defaults[index]) : defaults[index];
			list[i] = new NamedInt(names[index], Mathf.Max(1, Mathf.RoundToInt(amount * multiplier * rg.Range(0.8f, 1.2f))));
		}
		return list;
	}

	/// <summary>
	/// Play the clip at the position, scaled by the sound volume. Returns the source, which is destroyed when done unless looping.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch, Vector3 pos, bool loop = false, int priority = 128)
	{
		if (clip == null) return null;
		GameObject go = new GameObject("Sound");
		go.transform.position = pos;
		AudioSource src = go.AddComponent<AudioSource>();
		src.clip = clip;
		src.volume = volume * NGUITools.soundVolume;
		src.pitch = pitch;
		src.loop = loop;
		src.priority = priority;
		src.Play();
		if (!loop) Object.Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.1f);
		return src;
	}
#endregion
#region Files and admin

	/// <summary>
	/// Append a time-stamped line to the file in the documents folder.
	/// </summary>

	static public void Log (string text, string relativeFile)
	{
		string path = Tools.GetDocumentsPath(relativeFile);
		string dir = System.IO.Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
		System.IO.File.AppendAllText(path, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + text + "\n");
	}

	static string mAdminKey;

	/// <summary>
	/// This machine's admin key (see GetAdminKey).
	/// </summary>

	static public string adminKey { get { return GetAdminKey(); } }

	/// <summary>
	/// Load this machine's admin key from the server's admin list in the documents folder, creating it there if needed,
	/// so that the local server accepts it.
	/// </summary>

	static public string GetAdminKey ()
	{
		if (mAdminKey == null)
		{
			string path = Tools.GetDocumentsPath("ServerConfig/admin.txt");

			if (System.IO.File.Exists(path))
			{
				foreach (string line in System.IO.File.ReadAllLines(path))
				{
					string s = line.Trim();
					if (s.Length != 0) { mAdminKey = s; break; }
				}
			}

			if (mAdminKey == null)
			{
				mAdminKey = System.Guid.NewGuid().ToString("N");
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				System.IO.File.AppendAllText(path, mAdminKey + "\n");
			}
		}
		return mAdminKey;
	}
#endregion
}
