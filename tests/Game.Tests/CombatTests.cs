using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat jobs J16-J22: cannons, targeted and self skills, buffs, damage and loot, building, area effects.
/// </summary>

public class CombatTests
{
	/// <summary>
	/// Spawn a pirate sloop (faction 0) beside the player's ship through the game's NPC creator; returns it once it exists.
	/// It comes on the side farther from the zone's edge: the ship may spawn at the edge, and loot past it is removed.
	/// </summary>

	static GameShip SpawnPirate (float hp = 1f, string name = "Test Pirate")
	{
		GameShip me = MyPlayer.ownedShip;
		Vector3 a = me.position + me.transform.right * 8f, b = me.position - me.transform.right * 8f;
		bool inner = Mathf.Max(Mathf.Abs(a.x), Mathf.Abs(a.z)) < Mathf.Max(Mathf.Abs(b.x), Mathf.Abs(b.z));
		GameShip.Create(name, "Sloop", 0, inner ? a : b, 0f, 1, hp);
		GameShip pirate = null;
		Assert.True(GameFixture.RunUntil(() => (pirate = GameShip.Find(name)) != null, 2f), "The pirate did not spawn");

		// It holds still, so that every shot can be checked
		pirate.GetComponent<AIShip>().enabled = false;
		pirate.GetComponent<Rigidbody>().isKinematic = true;
		GameFixture.RunUntil(() => me.isInCombat, 2f);
		return pirate;
	}

	/// <summary>
	/// Attach the script to the player's ship as the talents and items do, and let it start.
	/// </summary>

	static T Give<T> () where T : Attachable
	{
		bool changed = false;
		T t = (T)MyPlayer.ownedShip.Attach(typeof(T), null, ref changed);
		Engine.Step();
		return t;
	}

	/// <summary>
	/// Click the skill's icon on the skill bar (named after the skill), as the player does.
	/// </summary>

	static void ClickIcon (GameSkill skill)
	{
		GameObject icon = GameObject.Find(skill.GetType().ToString());
		Assert.True(icon != null, "The skill bar shows no " + skill.GetType());
		UICamera.Click(icon);
	}

	/// <summary>
	/// Equip a tool that grants the skill, as items do; returns the skill once the skill bar shows its icon.
	/// </summary>

	static T Tool<T> (string name) where T : GameSkill
	{
		PlayerItem tool = new PlayerItem { type = "Tool", name = name, quality = 10 };
		typeof(PlayerItem).GetField("attachables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(tool, new string[] { typeof(T).ToString() });
		MyPlayer.EquipItem(tool);
		Assert.True(GameFixture.RunUntil(() => GameObject.Find(typeof(T).ToString()) != null, 15f), "The skill bar shows no " + typeof(T));
		Engine.Step();
		return MyPlayer.ownedShip.GetComponent<T>();
	}

	/// <summary>
	/// Whether the unit's floating text shows the line.
	/// </summary>

	static bool Said (GameUnit unit, string text)
	{
		foreach (HUDText.Entry e in unit.hudText.entries) if (e.text == text) return true;
		return false;
	}

	static string Hud (GameUnit u) { string s = ""; foreach (HUDText.Entry e in u.hudText.entries) s += "|" + e.text; return s; }

	/// <summary>
	/// Sum of the damage (absolute hull points) the unit takes from the source while the condition is checked.
	/// </summary>

	static List<float> Hits (GameUnit target, GameUnit source)
	{
		var hits = new List<float>();
		target.onDamage += (p, s, src) => { if (p < 0f && src == source.tno.uid) hits.Add(-p * target.maxHealth); };
		return hits;
	}

	[Fact]
	public void J16_VolleyAndAutoFireHitAHostilePirateByTheStats ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(50f);
		GunnerCrew guns = me.GetComponent<GunnerCrew>();

		// Each hit as a multiple of one cannonball as the stats give it now, after the damage rules
		var hits = new List<float>();
		pirate.onDamage += (p, s, src) =>
		{
			float ball = -guns.baseDamage;
			GameConfig.AdjustDamage(ref ball, me, pirate, PlayerItem.DamageType.Physical);
			if (p < 0f && src == me.tno.uid) hits.Add(p * pirate.maxHealth / ball);
		};

		// In combat the gunners fire by themselves: ±15%, or twice that on a crit
		Assert.True(GameFixture.RunUntil(() => hits.Count >= 2, 4f), "The gunners did not hit the pirate");
		foreach (float h in hits) Assert.InRange(h, 0.85f, 2.3f);

		// Armor lowers a cannonball's damage
		float plain = -10f, armored = -10f;
		GameConfig.AdjustDamage(ref plain, me, pirate, PlayerItem.DamageType.Physical);
		pirate.AdjustBaseStat(GameTools.statArmor, 100);
		GameConfig.AdjustDamage(ref armored, me, pirate, PlayerItem.DamageType.Physical);
		Assert.InRange(armored / plain, 0.4f, 0.8f);

		// A click on open water is refused: the volley needs a hostile unit
		var volley = Give<SkillNormalVolley>();
		Assert.False(volley.Use(me.position + me.transform.right * 8f + me.transform.forward * 8f));
		Assert.True(Said(me, "Target required"));

		// The volley fires every cannon that bears at 2.5 times the damage, ±15% or twice that on a crit
		// (a volley may miss: up to six); the gunners hold their fire, so that every hit is the volley's
		guns.canFire = false;
		Engine.RunFor(1f);
		hits.Clear();

		for (int i = 0; i < 6 && hits.Count == 0; ++i)
		{
			Assert.True(volley.Use(pirate), "The volley was refused");
			GameFixture.RunUntil(() => hits.Count != 0, 2f);
		}
		Assert.True(hits.Count != 0, "No volley hit");
		foreach (float h in hits) Assert.InRange(h, 2.12f, 5.75f);
	}

	/// <summary>
	/// J16: explosive ammo (as the Explosive Ammo item gives it): the cannonballs burst into a fire area where they land.
	/// </summary>

	[Fact]
	public void J16_ExplosiveAmmoLeavesAFireArea ()
	{
		GameFixture.EnterZone();
		SpawnPirate(50f);
		MyPlayer.ownedShip.AdjustBaseStat(GameTools.statExplosive, 1);
		Assert.True(GameFixture.RunUntil(() => UnityEngine.Object.FindObjectOfType<DamageAOE>() != null, 5f), "No fire area");
	}

	[Fact]
	public void J17_TargetedSkillsCheckTheTargetAndStrike ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(50f);
		MyPlayer.AddResources(new NamedInt[] { new NamedInt("powder", 50) });
		var hits = Hits(pirate, me);

		// Talent points grant the inferno and poison skills
		GamePlayer.me.data.GetChild("Talents", true).SetChild("Inferno", 3);
		GamePlayer.me.data.GetChild("Talents", true).SetChild("Poison", 3);
		me.UpdateStatsAndTalents();
		GamePlayer.me.AttachScripts();
		Engine.Step();

		Assert.True(me.GetComponent<SkillInferno>().Use(pirate), "The inferno was refused" + Hud(me));
		Assert.True(GameFixture.RunUntil(() => pirate.GetComponent<DebuffDOT>() != null, 4f), "The inferno left no fire");
		Assert.True(me.GetComponent<SkillPoison>().Use(pirate), "The poison was refused" + Hud(me) + pirate.position + me.position + pirate.aimPosition + pirate.movementVelocity);
		Assert.True(GameFixture.RunUntil(() => pirate.HasBuff<BuffPoison>(), 4f), "The poison left no poison " + pirate.health + " " + UnityEngine.Object.FindObjectsOfType<PoisonEffect>().Length + " " + pirate.position + " " + me.position + Hud(me));

		var chain = Give<SkillChainShot>();
		Assert.True(chain.Use(pirate), "The chain shot was refused");
		Assert.True(GameFixture.RunUntil(() => pirate.HasBuff<BuffChainShot>(), 4f), "No chain shot " + pirate.health + " " + pirate.isActive + chain.IsInvoking("ApplyChain") + Hud(pirate));

		var water = Give<SkillWater>();
		Assert.True(water.Use(me.position + me.transform.forward * 5f), "The water barrel was refused" + Hud(me));

		var fog = Give<SkillFog>();
		GameFixture.RunUntil(() => me.globalCooldown == 0f, 2f);
		ClickIcon(fog);
		Assert.True(GameFixture.RunUntil(() => UnityEngine.Object.FindObjectOfType<FogEffect>() != null, 2f), "No fog");

		var sand = Give<SkillClearSand>();
		Assert.False(sand.Use(me.position + me.transform.forward));
		Assert.True(Said(me, "Too close"), "Clear sand" + Hud(me));

		var mortar = Give<SkillMortar>();
		Assert.False(mortar.Use(me.position + me.transform.right * 30f));
		Assert.True(Said(me, "Too far"), "Mortar" + Hud(me));
		hits.Clear();
		Assert.True(mortar.Use(pirate), "The mortar was refused" + Hud(me));
		Assert.True(GameFixture.RunUntil(() => hits.Count > 0, 4f), "The mortar did not hit");
	}

	[Fact]
	public void J18_SelfSkillsRepairAndBuff ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		me.RemoveBuff("BuffInvulnerable");
		Engine.Step();
		me.AdjustHP(-0.5f, 0f);
		me.isInCombat = false;
		var repair = Give<SkillRepair>();
		GameFixture.RunUntil(() => repair.isUsable, 10f);
		Assert.True(repair.Use(me), "Repair refused " + Hud(me));
		Assert.True(GameFixture.RunUntil(() => me.health > 0.6f, 3f), "No repairs");

		foreach (GameSkill s in new GameSkill[] { Give<SkillHaste>(), Give<SkillDeflect>(), Give<SkillImprove>() })
		{
			GameFixture.RunUntil(() => me.globalCooldown == 0f, 2f);
			ClickIcon(s);
		}
		Assert.True(me.HasBuff<BuffHaste>() && me.HasBuff<BuffDeflect>() && me.HasBuff<BuffImprove>());
	}

	[Fact]
	public void J19_BuffsChangeStatsAndExpire ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		me.RemoveBuff("BuffControlBonus");
		Engine.Step();
		int dmg = me.GetStat(GameTools.statDamage);
		me.AddBuff("BuffDamage", 10f, 1f, me);
		Engine.Step();
		Assert.True(me.GetStat(GameTools.statDamage) > dmg, "No damage buff");
		Assert.True(GameFixture.RunUntil(() => !me.HasBuff<BuffDamage>(), 3f), "The buff did not expire");
		Assert.Equal(dmg, me.GetStat(GameTools.statDamage));
	}

	/// <summary>
	/// Resources and items the player owns, summed.
	/// </summary>

	static int Owned ()
	{
		int n = MyPlayer.inventory.children.size + MyPlayer.equipment.children.size;
		foreach (string r in new string[] { "gold", "wood", "stone", "powder" }) n += MyPlayer.GetResource(r);
		return n;
	}

	[Fact]
	public void J20_KillCreditXPLootAndPickup ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate();

		// Nether damage drains: the source regains 40% of the hull damage dealt and a fifth of the sail damage
		UnityEngine.Object.DestroyImmediate(me.GetComponent<BuffInvulnerable>());
		me.AdjustHP(-0.5f, -0.5f);
		float hull = me.health, sails = me.secondaryHealth, theirHull = pirate.health, theirSails = pirate.secondaryHealth;
		pirate.ApplyDirectDamage(me, 10f, 10f, PlayerItem.DamageType.Nether);
		Assert.Equal((theirHull - pirate.health) * pirate.maxHealth * 0.4f, (me.health - hull) * me.maxHealth, 2);
		Assert.Equal((theirSails - pirate.secondaryHealth) * pirate.maxSailHealth * 0.2f, (me.secondaryHealth - sails) * me.maxSailHealth, 2);
		int xp = MyPlayer.xp, owned = Owned();
		pirate.ApplyDirectDamage(me, pirate.maxHealth * 10f, 0f, PlayerItem.DamageType.Direct);
		Assert.True(GameFixture.RunUntil(() => !pirate.isActive, 2f), "The pirate did not die");
		Assert.Equal(1, me.killCount);
		Assert.Equal(1, MyPlayer.recordedKills);
		Assert.True(MyPlayer.xp > xp, "No XP for the kill");

		FloatingLoot loot = null;
		Assert.True(GameFixture.RunUntil(() => (loot = UnityEngine.Object.FindObjectOfType<FloatingLoot>()) != null, 10f), "No loot");

		// A click from afar is refused; the loot floats, and sailing onto it hands the contents to the player
		loot.SendMessage("OnClick");
		Assert.True(Said(me, "Too far"));
		GameFixture.RunUntil(() => false, 20f);
		Vector3 at = loot.transform.position;
		Assert.True(at.y > -1f, "The loot sank to " + at.y);
		me.transform.position = new Vector3(at.x, 0f, at.z);
		Assert.True(GameFixture.RunUntil(() => !loot || !loot.gameObject.activeInHierarchy, 2f), "The loot was not picked up");
		Assert.True(Owned() > owned, "The loot was not added");

		// Resources come in their own amount, as the player has no Luck
		int wood = MyPlayer.GetResource("wood");
		FloatingLoot.Create(me.position, new NamedInt[] { new NamedInt("wood", 10) });
		Assert.True(GameFixture.RunUntil(() => MyPlayer.GetResource("wood") != wood, 5f), "The resources were not picked up");
		Assert.Equal(wood + 10, MyPlayer.GetResource("wood"));
	}

	[Fact]
	public void J21_BuildATowerNearTheShore ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;

		// Construction supplies in the cargo grant the build skills
		PlayerItem supplies = new PlayerItem();
		supplies.type = "Cargo";
		supplies.quality = 11;
		supplies.name = "Construction Supplies";
		typeof(PlayerItem).GetField("attachables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(supplies, new string[] { "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" });
		if (MyPlayer.cargoSlots == 0) GamePlayer.me.SetShip(me.prefabName);
		MyPlayer.AddResources(new NamedInt[] { new NamedInt("wood", 1000), new NamedInt("stone", 1000), new NamedInt("powder", 1000) });
		Assert.True(MyPlayer.EquipItem(supplies) == null, "Not equipped: level " + supplies.meetsLevelRequirement + " slots " + MyPlayer.cargoSlots + " " + MyPlayer.equipment.GetChild("Cargo0") + MyPlayer.equipment.GetChild("Cargo1"));
		GamePlayer.me.AttachScripts();
		SkillBuildTower build = null;
		Assert.True(GameFixture.RunUntil(() => (build = me.GetComponent<SkillBuildTower>()) != null, 3f), "No build skill");
		GameFixture.RunUntil(() => !me.isInCombat && me.globalCooldown == 0f && me.hudText != null, 10f);

		// Open water is no place for a tower
		Assert.False(build.Use(me.position + me.transform.forward * 4f));
		Assert.True(Said(me, "Invalid location"), Hud(me));

		// On the ground beside a town, where the mouse would hit it, with the ship a few steps out
		bool built = false;
		Vector3 town = GameTown.list[0].position;

		for (int i = 0; i < 1600 && !built; ++i)
		{
			Vector3 dir = Quaternion.Euler(0f, i * 9f, 0f) * Vector3.forward;
			Vector3 pos = town + dir * (4f + (i / 40) * 0.75f);
			pos.y = Mathf.Max(0f, ZoneCreator.terrain.SampleHeight(pos) + ZoneCreator.terrain.transform.position.y);
			me.transform.position = new Vector3(pos.x, 0f, pos.z) + dir * 4f;
			built = build.Use(pos);
		}
		Assert.True(built, "No place to build" + Hud(me));
		Assert.True(GameFixture.RunUntil(() => UnityEngine.Object.FindObjectOfType<GuardTower>() != null, 2f), "No tower");
	}

	[Fact]
	public void J22_AreaEffectsAndCurse ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(50f);
		var hits = Hits(pirate, me);

		// A fire area burns who is inside it, on behalf of its source
		Effect.Create("DamageAOE", pirate.position, 0.5f, 3f, me, false);
		Assert.True(GameFixture.RunUntil(() => hits.Count > 0, 3f), "The fire did no damage");
		Assert.NotNull(pirate.GetComponent<DebuffDOT>());

		// A curse that ends with no ally close leaves the cursed unit flawless
		me.AddBuff("DebuffCurse", 1f, 5f, pirate);
		Assert.True(GameFixture.RunUntil(() => me.GetComponent<Curse>() != null, 1f), "No curse");
		Assert.True(GameFixture.RunUntil(() => me.HasBuff<BuffFlawless>(), 7f), "No flawless after the curse");
	}

	[Fact]
	public void J17_StrikeWhereTheTurretBearsAndBreathBurnsAhead ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(50f);
		MyPlayer.AddResources(new NamedInt[] { new NamedInt("powder", 50) });
		int sails = 0;
		pirate.onDamage += (p, s, src) => { if (s < 0f && src == me.tno.uid) ++sails; };

		// Aiming turns the turret toward the marker: the strike waits until the barrel bears on it
		var strike = Tool<SkillStrike>("Turret");
		ClickIcon(strike);
		Func<bool> aimed = () => { Engine.mousePosition = Camera.main.WorldToScreenPoint(pirate.position); return strike.isUsable; };
		aimed();
		Engine.Step();
		Engine.Step();
		Assert.False(aimed());
		Assert.True(GameFixture.RunUntil(aimed, 3f), "The turret did not bear");
		Assert.True(strike.Use(pirate), "The strike was refused" + Hud(me));
		Assert.True(GameFixture.RunUntil(() => sails > 0, 1f), "The strike did not hit");

		// The breath burns what is ahead of the bow, not beside it, and goes out
		var breath = Tool<SkillFireBreath>("Fire Breath");
		GameFixture.RunUntil(() => me.globalCooldown == 0f, 2f);
		ClickIcon(breath);
		Assert.True(breath.breath.isActive, "No breath");
		GameFixture.RunUntil(() => false, 1f);
		Assert.Null(pirate.GetComponent<DebuffDOT>());
		Vector3 ahead = breath.breath.fireCenter.position;
		pirate.transform.position = new Vector3(ahead.x, 0f, ahead.z);
		Assert.True(GameFixture.RunUntil(() => pirate.GetComponent<DebuffDOT>() != null, 1f), "The breath did not burn");
		Assert.True(GameFixture.RunUntil(() => !breath.breath.isActive, 5f), "The breath did not stop");
	}

	[Fact]
	public void J20_ADivingSuitSalvagesAWreckOnce ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		Assert.True(Shipwreck.list.size > 0, "The zone has no wrecks");

		// The diving suit, a tool, grants the skill; it needs a wreck within reach
		var suit = Tool<SkillDivingSuit>("Diving Suit");
		Assert.False(suit.isUsable, "Usable far from wrecks");

		// Over a wreck away from hostiles (salvage is for peace time) the dive brings up loot that the ship takes
		Shipwreck wreck = null;
		float best = 0f;

		foreach (Shipwreck w in Shipwreck.list)
		{
			float d = 1000f;
			foreach (GameUnit u in GameUnit.list)
				if (GameConfig.GetReaction(me, u) == GameConfig.Reaction.Hostile) d = Mathf.Min(d, Vector2.Distance(w.pos2d, new Vector2(u.position.x, u.position.z)));
			if (d > best) { best = d; wreck = w; }
		}
		me.transform.position = new Vector3(wreck.pos2d.x, 0f, wreck.pos2d.y);
		Assert.True(GameFixture.RunUntil(() => suit.isUsable, 10f), "Not usable over the wreck");
		int owned = Owned();
		ClickIcon(suit);
		Assert.True(GameFixture.RunUntil(() => Owned() > owned, 4f), "No loot from the wreck");
		Assert.False(wreck.canBeSalvaged);
		Assert.False(suit.isUsable);
	}

	[Fact]
	public void J22_MinesBlowUpUnderHostilesAndLanternsLightAtNight ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameShip pirate = SpawnPirate(50f);

		// Nothing lays mines: one created as the network creates objects, laid by the player nearer the middle
		Vector3 at = pirate.position - pirate.position.normalized * 10f;
		TNManager.Create(Resources.Load<GameObject>("Prefabs/Explosive Mine"), at, Quaternion.identity);
		ExplosiveMine mine = UnityEngine.Object.FindObjectOfType<ExplosiveMine>();
		mine.source = me;
		mine.factionID = me.factionID;

		// Its layer sails over it unharmed; the pirate sets it off
		me.transform.position = at;
		GameFixture.RunUntil(() => false, 1f);
		Assert.True(mine, "The mine went off under its layer");
		float hp = pirate.health;
		me.transform.position = pirate.position - pirate.transform.right * 8f;
		pirate.transform.position = at;
		Assert.True(GameFixture.RunUntil(() => !mine, 1f), "The mine did not go off");
		Assert.True(pirate.health < hp, "The mine did no damage");

		// A lantern on the equipment follows the ship and lights up at night only
		PlayerItem lamp = new PlayerItem { type = "Tool", name = "Lantern", quality = 10 };
		lamp.Set("effects", new string[] { "LanternEffect" });
		MyPlayer.EquipItem(lamp);
		LanternEffect lantern = null;
		Assert.True(GameFixture.RunUntil(() => (lantern = UnityEngine.Object.FindObjectOfType<LanternEffect>()) != null, 1f), "No lantern");
		GameFixture.RunUntil(() => false, 1f);
		Assert.False(lantern.lightSource.enabled, "Lit by day");
		GameObject.Find("Sun").GetComponent<TNObject>().Send("SetStartTime", TNet.Target.All, TNManager.serverTime - 90000L);
		Assert.True(GameFixture.RunUntil(() => lantern.lightSource.enabled, 2f), "Not lit at night");
	}

	[Fact]
	public void J23_TheTargetDummyReportsTheDPS ()
	{
		GameFixture.EnterZone();
		GameShip me = MyPlayer.ownedShip;
		GameBuilding.Create("Prefabs/Target Dummy", me.position + me.transform.right * 8f, 0f, 0f, 0f, 0, 1f);
		TargetDummy dummy = null;
		Assert.True(GameFixture.RunUntil(() => (dummy = UnityEngine.Object.FindObjectOfType<TargetDummy>()) != null, 1f), "No dummy");

		// The damage of ten seconds is summed per attacker and shown as damage per second
		dummy.ApplyDirectDamage(me, 1000f, 0f, PlayerItem.DamageType.Direct);
		Assert.True(GameFixture.RunUntil(() => me.hudText != null && Hud(me).Contains("DPS: "), 11f), "No DPS" + Hud(me));
		Assert.True(dummy.health > 0.99f);
	}
}
