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
}
