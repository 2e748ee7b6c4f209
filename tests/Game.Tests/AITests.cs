using System;
using UnityEngine;
using Xunit;

/// <summary>
/// J23-J25: AI ships, bosses, capture and contest, events.
/// </summary>

public class AITests
{
	/// <summary>
	/// The first AI pirate (a sailing ship) in the zone.
	/// </summary>

	static GameShip Pirate ()
	{
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];
			if (s && s.factionID == 0 && s.GetComponent<AIShip>() != null && !(s is GameAirShip)) return s;
		}
		return null;
	}

	/// <summary>
	/// Whether a cannonball fired by the unit is in flight.
	/// </summary>

	static bool HasFired (GameUnit unit)
	{
		foreach (Projectile p in UnityEngine.Object.FindObjectsOfType<Projectile>()) if (p.source == unit) return true;
		return false;
	}

	/// <summary>
	/// Move the player's ship onto open water near the position.
	/// </summary>

	static void MoveMyShip (Vector3 pos)
	{
		PFNode node = Pathfinding.instance.FindClosestValidNode(pos, float.MinValue, -3f, true);
		GameShip me = MyPlayer.ownedShip;
		me.transform.position = new Vector3(node.pos.x, 0f, node.pos.z);
		me.rigidbody.position = me.transform.position;
	}

	/// <summary>
	/// As GameFixture.EnterZone, for faction 1 into the first zone it shares with the pirates.
	/// </summary>

	static void EnterSharedZone ()
	{
		GameFixture.Boot();
		ZoneData zone = null;
		foreach (ZoneData z in GameWorld.zones) if (!z.isBlocked && z.factions[0] > 0 && z.factions[1] > 0) { zone = z; break; }
		MyPlayer.factionID = 1;
		MyPlayer.TravelTo(zone.id);
		Assert.True(GameFixture.RunUntil(() => GameZone.isReady && MyPlayer.ownedShip != null, 30f), "The ship did not spawn in the zone");
	}

	[Fact]
	public void PirateSailsToThePlayerAndFires ()
	{
		GameFixture.EnterZone();
		Assert.True(GameFixture.RunUntil(() => Pirate() != null, 30f), "TeamManager spawned no pirate");
		GameShip pirate = Pirate(), me = MyPlayer.ownedShip;
		Assert.NotNull(GameTown.FindClosest(pirate.position, 0f));

		// The player's ship in sight of the pirate, out of its cannons' reach
		MoveMyShip(pirate.position + new Vector3(10f, 0f, 10f));
		float start = GameTools.GetFlatDistance(pirate.position, me.position);
		Assert.True(GameFixture.RunUntil(() => GameTools.GetFlatDistance(pirate.position, me.position) < start - 4f, 30f), "The pirate did not close in");
		Assert.True(GameFixture.RunUntil(() => HasFired(pirate), 10f), "The pirate did not fire");
		Assert.Equal(AIShip.State.Combat, pirate.GetComponent<AIShip>().state);
	}

	/// <summary>
	/// Widths of the zone control bar's faction sprites, in faction order.
	/// </summary>

	static string Bars ()
	{
		string s = "";
		foreach (UISprite sp in GameObject.Find("Bars").GetComponentsInChildren<UISprite>()) s += sp.width + " ";
		return s.Trim();
	}

	[Fact]
	public void HostileShipCapturesTownAndTheBarFollows ()
	{
		EnterSharedZone();
		TeamManager.instance.isPaused = true;
		for (int i = GameShip.list.size; i-- > 0; ) if (GameShip.list[i].player == null) GameShip.list[i].isActive = false;
		GameTown town = null;
		for (int i = 0; i < GameTown.list.size; ++i) if (GameTown.list[i].factionID == 0) town = GameTown.list[i];
		int[] towns = GameTown.CountAll(false);
		int total = GameTown.list.size;
		Engine.Step();
		Assert.Equal((200 * towns[0] / total) + " " + (200 * towns[1] / total), Bars());

		// The label shows while the mouse is over the top middle of the screen
		Engine.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height - 10f, 0f);
		UILabel label = GameObject.Find("Zone Control").transform.FindChild("Label").GetComponent<UILabel>();
		Assert.True(GameFixture.RunUntil(() => label.alpha == 1f, 2f));
		Assert.Equal(Localization.Get("Controlled by"), label.text);

		// The player's ship at the town's capture point: control falls, then the town joins faction 1
		MoveMyShip(town.respawnPos);
		Capturable cap = town.GetComponent<CapturableTown>();
		Assert.True(GameFixture.RunUntil(() => cap.control < 0.5f, 15f), "Control did not fall");
		Assert.Equal(0, town.factionID);
		Assert.True(GameFixture.RunUntil(() => town.factionID == 1, 15f), "The town was not captured");
		Engine.Step();
		Assert.Equal((200 * (towns[0] - 1) / total) + " " + (200 * (towns[1] + 1) / total), Bars());
	}
}
