using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat jobs J16-J22: cannons, skills, buffs, damage and loot, building, area effects.
/// </summary>

public class CombatTests
{
	/// <summary>
	/// Spawn a pirate (faction 0) beside the player's ship as the game's own creator does; returns it once it exists.
	/// </summary>

	static GameShip SpawnPirate (float side = 8f, string name = "Test Pirate")
	{
		GameShip me = MyPlayer.ownedShip;
		Vector3 pos = me.position + me.transform.right * side;
		GameShip.Create(name, "Sloop", 0, pos, 0f, 1);
		GameShip pirate = null;
		Assert.True(GameFixture.RunUntil(() => (pirate = GameShip.Find(name)) != null, 2f), "The pirate did not spawn");
		return pirate;
	}

	[Fact]
	public void Explore ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(); bool changed = false;
		GameFixture.RunUntil(() => false, 1f);
		me.Attach(typeof(SkillNormalVolley), null, ref changed);
		GameFixture.RunUntil(() => false, 0.2f);
		Console.WriteLine("use " + me.GetComponent<SkillNormalVolley>().Use(pirate));
		foreach (var s in me.GetComponents<GameSkill>()) Console.WriteLine("SKILL " + s.GetType() + " usable " + s.isUsable + " cd " + s.activeCooldown);
		Console.WriteLine("me combat " + me.isInCombat + " hp " + me.health + " pos " + me.position + " pirate " + pirate.position + " hp " + pirate.health + " reaction " + GameConfig.GetReaction(me, pirate));
		var crew = me.GetComponent<GunnerCrew>();
		Console.WriteLine("cannons " + crew.cannons.size + " range " + crew.maxRange + " dmg " + crew.baseDamage);
		for (int i = 0; i < 40; ++i) { GameFixture.RunUntil(() => false, 0.25f); var ps = UnityEngine.Object.FindObjectsOfType<Projectile>(); Console.WriteLine("t " + Time.time + " proj " + ps.Length + (ps.Length > 0 ? " at " + ps[0].transform.position + " v " + ps[0].GetComponent<Rigidbody>().velocity : "") + " pirate " + pirate.position + " hp " + pirate.health + " mine " + me.health); }
		Console.WriteLine("after: pirate hp " + pirate.health + " me hp " + me.health);
	}
}
