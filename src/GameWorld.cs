using UnityEngine;
using TNet;

/// <summary>
/// The server's world map: the zones that can be sailed to. It's generated once, kept in the server
/// options, and locked once play starts.
/// </summary>

static public class GameWorld
{
	/// <summary>
	/// Called when the world map changes. Never null.
	/// </summary>

	static public System.Action onMapChanged = delegate () { };

	static WorldData mWorld;

	/// <summary>
	/// The world map. Created on first use: read from the server's options, or generated and published.
	/// </summary>

	static public WorldData worldMap
	{
		get
		{
			if (mWorld == null)
			{
				byte[] bytes = TNManager.GetServerOption<byte[]>("World");

				if (bytes != null)
				{
					mWorld = WorldData.FromArray(bytes);
				}
				else
				{
					// Set first: listeners notified during generation see the map being built
					mWorld = new WorldData();
					mWorld.Generate(mWorld.seed, mWorld.size, 40, 4);

					if (mWorld.zones != null) Sync();
					else mWorld = null;
				}
			}
			return mWorld;
		}
	}

	/// <summary>
	/// Seed of the world. Player data is kept per world seed.
	/// </summary>

	static public int seed { get { return (worldMap != null) ? mWorld.seed : 0; } }

	/// <summary>
	/// All zones of the world, or null if there is no world.
	/// </summary>

	static public ZoneData[] zones { get { return (worldMap != null) ? mWorld.zones : null; } }

	/// <summary>
	/// Zone of the current channel, or null when not in a world zone.
	/// </summary>

	static public ZoneData region { get { return TNManager.isInChannel ? GetZone(TNManager.channelID, false) : null; } }

	/// <summary>
	/// Climate of the current zone.
	/// </summary>

	static public ZoneData.Climate regionalClimate
	{
		get
		{
			var zone = region;
			return (zone != null) ? zone.climate : ZoneData.Climate.Maritime;
		}
	}

	/// <summary>
	/// A locked world can no longer be edited.
	/// </summary>

	static public bool isLocked
	{
		get { return TNManager.GetServerOption<bool>("World Locked", false); }
		set { TNManager.SetServerOption("World Locked", value); }
	}

	/// <summary>
	/// Zone at the specified map coordinates, or null.
	/// </summary>

	static public ZoneData GetZone (int x, int y)
	{
		var map = worldMap;
		return (map != null) ? map.GetZone(x, y) : null;
	}

	/// <summary>
	/// Zone with the specified ID, or null.
	/// </summary>

	static public ZoneData GetZone (int id, bool createIfMissing)
	{
		var map = worldMap;
		if (map == null || map.zones == null) return null;
		return map.GetZone(id, createIfMissing);
	}

	/// <summary>
	/// Publish the world map to the server and notify the listeners.
	/// </summary>

	static public void Sync ()
	{
		if (mWorld == null) return;
		TNManager.SetServerOption("World", mWorld.ToArray());
		onMapChanged();
	}
}
