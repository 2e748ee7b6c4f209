using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does (its scene builders and prefabs), in a data folder of its own.
/// </summary>

static public class GameFixture
{
	/// <summary>
	/// Fresh engine and data folder (the same one on a restart), level 0 built, then the menu's part: host a local
	/// game as the named player. Returns once the world map ("2. WorldGen") is joined.
	/// </summary>

	static public void Boot (string playerName = "Captain", bool restart = false)
	{
		Reset(restart);
		Application.LoadLevel(0);
		Engine.Step();
		Scenes.Host(playerName);
		Assert.True(RunUntil(() => Application.loadedLevelName == "2. WorldGen" && TNManager.isInChannel && !TNManager.isJoiningChannel, 10f), "The world map was not reached");
	}

	/// <summary>
	/// Boot, then travel for the faction into the first open zone of the world map, as the play button does;
	/// returns once the zone is built and the player's ship has spawned. On a restart the data folder is kept.
	/// </summary>

	static public void EnterZone (int faction = 1, bool restart = false)
	{
		Boot("Captain", restart);
		ZoneData zone = null;
		foreach (ZoneData z in GameWorld.zones) if (!z.isBlocked) { zone = z; break; }
		MyPlayer.factionID = faction;
		MyPlayer.TravelTo(zone.id);
		Assert.True(RunUntil(() => GameZone.isReady && MyPlayer.ownedShip != null, 30f), "The ship did not spawn in the zone");
	}

	/// <summary>
	/// Fresh engine and an empty data folder, with the example's scenes and prefabs registered; a restart
	/// (a new start of the program) keeps the data folder.
	/// </summary>

	static public void Reset (bool restart = false)
	{
		Engine.Reset();
		ResetStatics(typeof(GameConfig).Assembly);
		ResetStatics(typeof(UILabel).Assembly);
		if (!restart) Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		Scenes.Register();
	}

	/// <summary>
	/// Each test is a fresh run of the program: the game's static fields go back to their initial values
	/// (cleared, then the type's static initializer runs again).
	/// </summary>

	static void ResetStatics (Assembly asm)
	{
		foreach (Type t in asm.GetTypes())
		{
			if (t.IsGenericTypeDefinition) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
		}
	}

	/// <summary>
	/// Run frames until the condition holds or the time is up; returns the condition.
	/// </summary>

	static public bool RunUntil (Func<bool> condition, float seconds)
	{
		for (float end = Time.time + seconds; !condition() && Time.time < end; ) Engine.Step();
		return condition();
	}

	/// <summary>
	/// Run frames until the condition, which waits on an answer of the pathfinding worker thread, holds: bounded by
	/// a minute of the machine's time, not by game time, which a busy machine's worker can fall behind.
	/// </summary>

	static public bool Answered (Func<bool> condition)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();

		while (!condition() && clock.Elapsed.TotalSeconds < 60.0)
		{
			Engine.Step();
			System.Threading.Thread.Sleep(1);
		}
		return condition();
	}
}
