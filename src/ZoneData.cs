using System.IO;
using UnityEngine;
using TNet;

/// <summary>
/// One zone of the world map: its position, faction presence and challenge level.
/// </summary>

[System.Serializable]
public class ZoneData : IBinarySerializable
{
	/// <summary>
	/// Climates from coldest to hottest. The config's "Town Production" rows are indexed by (int)climate + 4.
	/// </summary>

	public enum Climate
	{
		Arctic = -4,
		Boreal,
		Subarctic,
		Maritime,
		Mediterranean,
		Subtropical,
		Monsoon,
		Savanna,
		Arid,
	}

	// Minimum and maximum temperature of each climate, in °C
	static float[] mMinTemp = new float[] { -35f, -20f, -10f, 0f, 8f, 12f, 20f, 18f, 15f };
	static float[] mMaxTemp = new float[] { 0f, 15f, 18f, 22f, 30f, 32f, 35f, 38f, 45f };

	public int id;
	public int x;
	public int y;

	/// <summary>
	/// Towns or presence per faction slot. Slot 0 is the pirates.
	/// </summary>

	public byte[] factions;

	/// <summary>
	/// Distance from each faction's start. Slot 0 holds the challenge level once the world is grown.
	/// </summary>

	public byte[] distance;

	/// <summary>
	/// Number of players last reported in this zone.
	/// </summary>

	public int playerCount = 0;

	/// <summary>
	/// Last reported contest timer: 0 when controlled, above 0 while contested, below 0 while locked.
	/// </summary>

	public float contestedTime = 0f;

	bool mBlocked = false;

	public ZoneData ()
	{
		int count = (GameConfig.factions != null) ? GameConfig.factions.children.size + 1 : 9;
		if (count < 9) count = 9;
		factions = new byte[count];
		distance = new byte[count];
		for (int i = 0; i < count; ++i) distance[i] = 255;
	}

	/// <summary>
	/// Blocked zones can't be entered.
	/// </summary>

	public bool isBlocked { get { return mBlocked; } set { mBlocked = value; } }

	/// <summary>
	/// Challenge level of the zone, kept in distance[0].
	/// </summary>

	public int challengeLevel
	{
		get { return distance[0]; }
		set { distance[0] = (byte)Mathf.Clamp(value, 0, 255); }
	}

	/// <summary>
	/// Faction with the highest presence, pirates included.
	/// </summary>

	public int dominantFaction
	{
		get
		{
			int best = 0;
			for (int i = 1; i < factions.Length; ++i)
				if (factions[i] > factions[best]) best = i;
			return best;
		}
	}

	/// <summary>
	/// Player faction with the highest presence, or 0 if no player faction is present.
	/// </summary>

	public int dominantPlayerFaction
	{
		get
		{
			int best = 0, max = 0;

			for (int i = 1; i < factions.Length; ++i)
			{
				if (factions[i] > max)
				{
					max = factions[i];
					best = i;
				}
			}
			return best;
		}
	}

	/// <summary>
	/// Owner of the zone: its dominant faction.
	/// </summary>

	public int zoneOwner { get { return dominantFaction; } }

	/// <summary>
	/// Total number of towns in the zone.
	/// </summary>

	public int townCount
	{
		get
		{
			int count = 0;
			for (int i = 0; i < factions.Length; ++i) count += factions[i];
			return count;
		}
	}

	/// <summary>
	/// Number of towns that belong to player factions.
	/// </summary>

	public int playerTownCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < factions.Length; ++i) count += factions[i];
			return count;
		}
	}

	/// <summary>
	/// Whether a contest is under way in this zone.
	/// </summary>

	public bool isAtWar { get { return contestedTime > 0f; } }

	/// <summary>
	/// Climate of the zone, by its latitude on the world map (cold at the bottom row, hot at the top).
	/// </summary>

	public Climate climate
	{
		get
		{
			var map = GameWorld.worldMap;
			int size = (map != null) ? map.size : 9;
			int index = (size > 1) ? Mathf.RoundToInt(y * 8f / (size - 1)) : 4;
			return GetClimate(Mathf.Clamp(index, 0, 8));
		}
	}

	/// <summary>
	/// Minimum and maximum temperature in °C.
	/// </summary>

	public Vector2 temperature
	{
		get
		{
			int index = (int)climate + 4;
			return new Vector2(mMinTemp[index], mMaxTemp[index]);
		}
	}

	/// <summary>
	/// Climate for the specified index (the inverse of (int)climate + 4).
	/// </summary>

	static public Climate GetClimate (int index) { return (Climate)(index - 4); }

	/// <summary>
	/// TNet serialization.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(id);
		writer.Write(x);
		writer.Write(y);
		writer.Write(mBlocked);
		writer.Write(factions.Length);
		writer.Write(factions);
		writer.Write(distance.Length);
		writer.Write(distance);
		writer.Write(playerCount);
		writer.Write(contestedTime);
	}

	/// <summary>
	/// TNet serialization.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		id = reader.ReadInt32();
		x = reader.ReadInt32();
		y = reader.ReadInt32();
		mBlocked = reader.ReadBoolean();
		factions = reader.ReadBytes(reader.ReadInt32());
		distance = reader.ReadBytes(reader.ReadInt32());
		playerCount = reader.ReadInt32();
		contestedTime = reader.ReadSingle();
	}
}
