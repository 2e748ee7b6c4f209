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
	/// Lift the AI pirates that are airships out of their town's dock and sink them: TeamManager sends others once
	/// it has room for them, in the zone and in the docks (which count the ships inside them).
	/// </summary>

	static void SinkPirateAirships ()
	{
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip s = GameShip.list[i];

			if (s && s.factionID == 0 && s.isActive && s.GetComponent<AIShip>() != null && s is GameAirShip)
			{
				s.transform.position = s.position + Vector3.up * 50f;
				s.rigidbody.position = s.transform.position;
				s.isActive = false;
			}
		}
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
	/// As GameFixture.EnterZone, for faction 1 into the first open zone whose town counts per faction pass the test.
	/// </summary>

	static void EnterZone (Func<byte[], bool> towns)
	{
		GameFixture.Boot();
		ZoneData zone = null;
		foreach (ZoneData z in GameWorld.zones) if (!z.isBlocked && towns(z.factions)) { zone = z; break; }
		MyPlayer.factionID = 1;
		MyPlayer.TravelTo(zone.id);
		Assert.True(GameFixture.RunUntil(() => GameZone.isReady && MyPlayer.ownedShip != null, 30f), "The ship did not spawn in the zone");
	}

	[Fact]
	public void PirateSailsToThePlayerAndFires ()
	{
		GameFixture.EnterZone();
		// TeamManager picks each pirate's ship at random, and all the pirates it allows at once can be airships:
		// those are sunk until it sends a sailing one
		Assert.True(GameFixture.RunUntil(() => { SinkPirateAirships(); return Pirate() != null; }, 120f), "TeamManager spawned no pirate");
		GameShip pirate = Pirate(), me = MyPlayer.ownedShip;
		Assert.NotNull(GameTown.FindClosest(pirate.position, 0f));

		// The player's ship in sight of the pirate, out of its cannons' reach
		MoveMyShip(pirate.position + new Vector3(10f, 0f, 10f));
		float start = GameTools.GetFlatDistance(pirate.position, me.position);

		// The pirate asks the pathfinding worker for a path to the player's ship, then follows it
		AIShip ai = pirate.GetComponent<AIShip>();
		Assert.True(GameFixture.Answered(() => ai.hasPath && GameTools.GetFlatDistance(ai.pathTarget, me.position) < 5f), "The pirate found no path to the player");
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
		EnterZone(f => f[0] > 0 && f[1] > 0);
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
		Assert.Equal(string.Format(Localization.Get("Controlled by"), Localization.Get("Fac" + GameTown.GetDominantFaction(false))), label.text);

		// The player's ship at the town's capture point: control falls, then the town joins faction 1
		MoveMyShip(town.respawnPos);
		Capturable cap = town.GetComponent<CapturableTown>();
		Assert.True(GameFixture.RunUntil(() => cap.control < 0.5f, 15f), "Control did not fall");
		Assert.Equal(0, town.factionID);
		Assert.True(GameFixture.RunUntil(() => town.factionID == 1, 15f), "The town was not captured");
		Engine.Step();
		Assert.Equal((200 * (towns[0] - 1) / total) + " " + (200 * (towns[1] + 1) / total), Bars());
	}

	/// <summary>
	/// Number of ships of the faction in the zone.
	/// </summary>

	static int Ships (int faction)
	{
		int n = 0;
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].factionID == faction) ++n;
		return n;
	}

	[Fact]
	public void PirateRaidInAZoneWithoutPirates ()
	{
		EnterZone(f => f[0] == 0 && f[1] > 0);
		Assert.True(GameFixture.RunUntil(() => Ships(1) > 2, 10f), "TeamManager spawned no faction ships");
		Assert.Equal(0, Ships(0));
		TeamManager.StartRaid();
		Assert.NotNull(MyPlayer.ownedShip.GetComponent<QuestRaid>());
		Assert.True(GameFixture.RunUntil(() => Ships(0) >= 3, 15f), "No raiders");
		Assert.True(TeamManager.pirateRaidInProgress);
	}

	/// <summary>
	/// Type a line into the chat, as the player does: Return selects the input.
	/// </summary>

	static void Chat (string text)
	{
		Engine.SetKey(KeyCode.Return, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Return, false);
		Engine.Step();
		Assert.True(UIInput.Type(text));
		Engine.Step();
	}

	/// <summary>
	/// Enter a zone shared with the pirates, lower the starting white flag (flagged ships take no part in events)
	/// and, as the admin, let events start with four players.
	/// </summary>

	static GameShip EnterEventZone ()
	{
		EnterZone(f => f[0] > 0 && f[1] > 0);
		Assert.True(GameFixture.RunUntil(() => MyPlayer.ownedShip.HasBuff<BuffWhiteFlag>(), 5f), "No white flag; always at war: " + GameConfig.alwaysAtWar + ", admin: " + TNManager.isAdmin);
		MyPlayer.RemoveItem(MyPlayer.GetEquippedItem("Flag"));
		MyPlayer.Sync();
		Chat("/set eventPlayerRequirement = 4");
		Assert.True(GameFixture.RunUntil(() => !MyPlayer.ownedShip.HasBuff<BuffWhiteFlag>(), 2f), "The white flag stays");
		return MyPlayer.ownedShip;
	}

	/// <summary>
	/// The events read only the size of GamePlayer.list: run the steps with the one player listed four times.
	/// </summary>

	static void WithFourPlayers (Action steps)
	{
		GamePlayer p = GamePlayer.list[0];
		while (GamePlayer.list.size < 4) GamePlayer.list.Add(p);

		try { steps(); }
		finally
		{
			while (GamePlayer.list.size > 1) GamePlayer.list.RemoveAt(1);
			Juggernaut.isActive = false;
			CTF.isActive = false;
		}
	}

	[Fact]
	public void AdminChatStartsJuggernaut ()
	{
		GameShip me = EnterEventZone();
		Chat("/juggernaut");
		GameFixture.RunUntil(() => false, 1f);
		Assert.False(me.isGhost);
		WithFourPlayers(delegate
		{
			Assert.True(GameFixture.RunUntil(() => me.isGhost, 2f), "No juggernaut");
			Assert.Equal(0, me.factionID);
			Assert.True(me.HasBuff<BuffDamage>() && TeamManager.instance.isPaused);
			Chat("/juggernaut");
			Assert.True(GameFixture.RunUntil(() => !me.isActive, 2f), "The juggernaut did not end");
			Assert.False(TeamManager.instance.isPaused);
		});
	}

	[Fact]
	public void AdminChatStartsCaptureTheFlag ()
	{
		GameShip me = EnterEventZone();
		WithFourPlayers(delegate
		{
			Chat("/ctf");
			Assert.True(GameFixture.RunUntil(() => GameObject.Find("Green HL") != null && me.factionID == 0, 3f), "CTF did not begin");
			AttachableTarget red = GameObject.Find("Red HL").GetComponent<AttachableTarget>();
			AttachableTarget green = GameObject.Find("Green HL").GetComponent<AttachableTarget>();

			// Team 0 sails into the other team's flag, then carries it home: a score
			MoveMyShip(green.position);
			Assert.True(GameFixture.RunUntil(() => green.target == me, 2f), "The flag was not picked up");
			MoveMyShip(red.position);
			Assert.True(GameFixture.RunUntil(() => green.target == null, 2f), "No score");
			Assert.Contains(Localization.Format("CTF Score", GameConfig.GetFactionName(0), GameConfig.GetFactionName(2)) + "   (", string.Join("\n", UILabel.GetVisibleTexts()));
		});
	}

	[Fact]
	public void BossSpawnsAddsAsItsHealthFalls ()
	{
		EnterZone(f => f[0] > 0 && f[1] > 0);
		TeamManager.instance.isPaused = true;
		GameShip.Create("Boss", "Sloop", 0, GameTown.list[0].respawnPos, 0f, 1, 1f, 1f, 5);
		GameShip boss = null;
		Assert.True(GameFixture.RunUntil(() => (boss = (GameShip)GameUnit.Find("Boss")) != null, 2f));
		System.Collections.Generic.HashSet<GameShip> seen = new System.Collections.Generic.HashSet<GameShip>();
		Func<int> count = delegate () { for (int i = 0; i < GameShip.list.size; ++i) seen.Add(GameShip.list[i]); return seen.Count; };
		int n = count();

		// Adds (2 to 10) spawn each time its health crosses 75 %, 50 % and 25 %, not in between
		foreach (float hp in new float[] { 0.7f, 0.6f, 0.45f, 0.2f })
		{
			boss.AdjustHP(hp - boss.health);
			GameFixture.RunUntil(() => count() < 0, 0.5f);
			Assert.True(hp == 0.6f ? count() == n : count() >= n + 2, "Adds at " + hp);
			n = count();
		}

		// One hit across all three drops the loot of each
		GameShip.Create("Boss 2", "Sloop", 0, GameTown.list[0].respawnPos, 0f, 1, 1f, 1f, 5);
		Assert.True(GameFixture.RunUntil(() => (boss = (GameShip)GameUnit.Find("Boss 2")) != null, 2f));
		int drops = UnityEngine.Object.FindObjectsOfType<FloatingLoot>().Length;
		boss.AdjustHP(0.2f - boss.health);
		Assert.Equal(drops + 3, UnityEngine.Object.FindObjectsOfType<FloatingLoot>().Length);
	}

	[Fact]
	public void GuardTowerFiresOnPirates ()
	{
		GameFixture.EnterZone();
		Assert.True(GameFixture.RunUntil(() => Pirate() != null, 30f), "TeamManager spawned no pirate: towns " + GameTown.list.size + " ships " + GameShip.list.size + " zone " + TNManager.channelID);
		GameShip pirate = Pirate();
		GameBuilding.Create("Prefabs/Guard Tower S1", pirate.position + new Vector3(6f, 0f, 0f), 0f, 0f, 0f, 1, 1f);
		GameBuilding tower = null;
		Assert.True(GameFixture.RunUntil(() => (tower = UnityEngine.Object.FindObjectOfType<GuardTower>()) != null, 2f));
		Assert.True(GameFixture.RunUntil(() => HasFired(tower), 3f), "The tower did not fire");
		Assert.True(GameFixture.RunUntil(() => pirate.health < 1f, 3f), "The pirate took no damage");
	}

	/// <summary>
	/// J24: docked at a town of the zone's dominant faction, in a zone free of pirates and with the white flag lowered,
	/// the button over the top middle offers an embassy; once it is established the zone's shares are published and
	/// the button offers the contest at once, whose dialog's Yes starts the ten-minute contest.
	/// </summary>

	[Fact]
	public void EmbassyThenContestButtonStartsAContest ()
	{
		EnterZone(f => f[0] == 0 && f[1] == 0 && f[2] > 2);
		GameShip me = MyPlayer.ownedShip;
		Assert.True(GameFixture.RunUntil(() => me.HasBuff<BuffWhiteFlag>(), 5f));
		MyPlayer.RemoveItem(MyPlayer.GetEquippedItem("Flag"));
		MyPlayer.Sync();
		GameTown town = null;
		foreach (GameTown t in GameTown.list) if (t.factionID == 2) town = t;
		me.transform.position = town.dockPos;
		Assert.True(GameFixture.RunUntil(() => MyPlayer.dockedTown == town, 2f), "Not docked");
		Engine.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height - 10f, 0f);
		Assert.True(GameFixture.RunUntil(() => Contest() == Localization.Get("Establish an Embassy"), 5f), "No embassy button");
		UICamera.Click(GameObject.Find("Contest"));
		UICamera.Click(GameObject.Find("Yes"));
		Assert.Equal(1, town.factionID);
		Assert.Equal(1, GameWorld.region.factions[1]);

		Assert.True(GameFixture.RunUntil(() => Contest() == Localization.Get("Contest the Area"), 5f), "No contest button");
		UICamera.Click(GameObject.Find("Contest"));
		UICamera.Click(GameObject.Find("Yes"));
		Assert.True(GameZone.isContested && GameZone.contestedTime > 590f);
	}

	/// <summary>
	/// The contest button's label while it shows, else null.
	/// </summary>

	static string Contest ()
	{
		GameObject go = GameObject.Find("Contest");
		return (go != null) ? go.GetComponentInChildren<UILabel>().text : null;
	}
}
