using System;
using UnityEngine;
using TNet;
using Xunit;

/// <summary>
/// Economy and quests (J26-J31): towns, trade, items, town quests and their types, routes, world map editing.
/// </summary>

public class EconomyTests : IDisposable
{
	/// <summary>
	/// The ship choice is throttled by game time, which restarts with each test: lift the throttle.
	/// </summary>

	static void ResetShipChoice ()
	{
		typeof(MyPlayer).GetField("mNextChoice", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0f);
	}

	public void Dispose () { ResetShipChoice(); }

	/// <summary>
	/// Boot (again in the same data folder, as a new start after Quit) and travel into the zone where the faction
	/// has the most towns, as the play button does.
	/// </summary>

	static void EnterHomeZone (int faction = 1, bool restart = false)
	{
		ResetShipChoice();
		GameFixture.Boot("Captain", restart);
		ZoneData zone = null;
		foreach (ZoneData z in GameWorld.zones) if (!z.isBlocked && (zone == null || z.factions[faction] > zone.factions[faction])) zone = z;
		MyPlayer.factionID = faction;
		MyPlayer.TravelTo(zone.id);
		Assert.True(GameFixture.RunUntil(() => GameZone.isReady && MyPlayer.ownedShip != null && GameTown.list.size > 1, 30f), "The ship did not spawn in the zone");
	}

	/// <summary>
	/// Put the player's ship on the town's dock and let the trigger fire.
	/// </summary>

	static void Dock (GameTown town)
	{
		GameShip ship = MyPlayer.ownedShip;
		ship.transform.position = town.dockPos;
		ship.GetComponent<Rigidbody>().velocity = Vector3.zero;
		GameFixture.RunUntil(() => MyPlayer.dockedTown == town, 2f);
	}

	/// <summary>
	/// Sail away from the town until the ship is no longer docked.
	/// </summary>

	static void Undock ()
	{
		MyPlayer.ownedShip.transform.position = new Vector3(0f, 0f, 0f);
		GameFixture.RunUntil(() => MyPlayer.dockedTown == null, 2f);
	}

	/// <summary>
	/// Dock at a town of the player's faction that offers the quest type, click its offer row and accept
	/// the dialog. Returns the offer; the town is its source.
	/// </summary>

	static GameTown.QuestEntry Accept (string type, out GameTown source)
	{
		GameTown town = null;
		GameTown.QuestEntry entry = null;
		Assert.True(GameFixture.RunUntil(() =>
		{
			foreach (GameTown t in GameTown.list)
				if (t.factionID == MyPlayer.factionID) foreach (var q in t.quests) if (q.data.name == type) { town = t; entry = q; return true; }
			return false;
		}, 300f), "No town offers " + type);

		Dock(town);
		Assert.True(UITown.isVisible, "The town window did not open");
		UIQuestListing offer = null;
		foreach (UIQuestListing ql in UITown.instance.questGrid.GetComponentsInChildren<UIQuestListing>())
			if (ql.summaryLabel.text == Quest.FormatObjective(type, town.name, entry.target)) offer = ql;
		UICamera.Click(offer.gameObject);
		UICamera.Click(GameObject.Find("Yes"));
		GameFixture.RunUntil(() => false, 0.2f);
		source = town;
		return entry;
	}

	/// <summary>
	/// The quest log's row of the quest.
	/// </summary>

	static UIQuestLogItem LogRow (Quest quest)
	{
		foreach (UIQuestLogItem row in UIQuestLog.instance.grid.GetComponentsInChildren<UIQuestLogItem>(true))
			if (row.quest == quest) return row;
		return null;
	}

	/// <summary>
	/// J26/J28/J29 (Trade): docking opens the town window; offers are accepted into cargo with the offered
	/// rewards, and the window follows the town's offers; the log tracks one and abandons another from its popup;
	/// after Quit and a new start the zone's towns are back as they were; docking at the trade's target town
	/// completes it, pays the rewards and the source town's reputation, and "/info" counts the quest.
	/// </summary>

	[Fact]
	public void TownQuestAcceptTrackAbandonComplete ()
	{
		EnterHomeZone();
		GameTown source;
		GameTown.QuestEntry entry = Accept("QuestTrade", out source);
		Quest quest = MyPlayer.ownedShip.GetComponent<QuestTrade>();
		Assert.NotNull(quest);
		int reward = entry.rewards.GetChild<int>("gold");
		Assert.Equal(reward, quest.item.quest.GetChild("rewards").GetChild<int>("gold"));
		Assert.DoesNotContain(entry, source.quests);

		// The town window follows the offers: the taken one's row goes, and an offer added while docked comes
		Func<UIQuestListing[]> rows = () => UITown.instance.questGrid.GetComponentsInChildren<UIQuestListing>();
		Assert.Equal(source.quests.size, rows().Length);
		Assert.DoesNotContain(rows(), ql => ql.summaryLabel.text == Quest.FormatObjective("QuestTrade", source.name, entry.target));
		int offers = source.quests.size;
		Assert.True(GameFixture.RunUntil(() => rows().Length > offers, 120f), "No new offer in the window");
		Assert.Equal(source, MyPlayer.dockedTown);
		Assert.Equal(source.quests.size, rows().Length);

		// A second offer of the same town, dropped through the log's popup
		GameFixture.RunUntil(() => source.quests.size > 0 && source.quests[0].data.name != "QuestTrade", 120f);
		GameTown.QuestEntry other = source.quests[0];
		Undock();
		Accept(other.data.name, out source);
		Quest dropped = (Quest)MyPlayer.ownedShip.GetComponent(typeof(Quest).Assembly.GetType(other.data.name));
		UICamera.Click(LogRow(dropped).gameObject, true);
		UIGameWindow.popupList.value = Localization.Get("Abandon");
		GameFixture.RunUntil(() => false, 0.2f);
		Assert.False(dropped != null && dropped.isValid, "The abandoned quest is still valid");
		Assert.Null(LogRow(dropped));

		// Quit, then start again with the same data folder: the towns keep their names and factions
		System.Func<string> towns = () => { string s = ""; foreach (GameTown t in GameTown.list) s += t.name + " " + t.factionID + ", "; return s; };
		string before = towns(), sourceName = source.name;
		Undock();
		Engine.SetKey(KeyCode.Escape, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Escape, false);
		UICamera.Click(GameObject.Find("Quit"));
		Assert.True(Engine.quit);
		EnterHomeZone(1, true);
		Assert.Equal(before, towns());
		source = GameTown.Find(sourceName);
		Assert.True(GameFixture.RunUntil(() => (quest = MyPlayer.ownedShip.GetComponent<QuestTrade>()) != null, 2f), "The quest was not kept");
		int rep = MyPlayer.GetReputation(source.factionID);

		// Track the trade from its row, then deliver
		UIQuestLogItem row = LogRow(quest);
		Assert.Equal(quest.objectiveText, row.nameLabel.text);
		UICamera.Click(row.gameObject);
		Assert.Equal(GameTown.Find(entry.target), MyPlayer.target);
		int gold = MyPlayer.GetResource("gold");
		Undock();
		Dock(GameTown.Find(entry.target));
		Assert.False(quest.isValid, "The quest did not complete at its target");
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));
		Assert.True(MyPlayer.GetReputation(source.factionID) > rep, "No reputation with the source town");
		Assert.Equal(1, MyPlayer.recordedQuests);
		Assert.Null(MyPlayer.target);
	}

	/// <summary>
	/// J26: the town window sells the town's produce at the price scaled by reputation and diplomacy, as a
	/// shipment in cargo (the second row too, as input reaches it; "/info" counts the trade), and its ship shop
	/// buys, unlocks and chooses a ship.
	/// </summary>

	[Fact]
	public void TownTradeAndShipShop ()
	{
		EnterHomeZone();
		GameTown town = GameTown.list[0];
		foreach (GameTown t in GameTown.list) if (t.factionID == MyPlayer.factionID) town = t;
		GameFixture.RunUntil(() => false, 5f);
		MyPlayer.SetResource("gold", 1000);
		MyPlayer.AdjustReputation(town.factionID, 5000f);
		Assert.True(MyPlayer.GetPriceModifier(town.factionID) < 1f, "Reputation did not lower the prices");
		Dock(town);

		TownResource good = town.production[0];
		int price = Mathf.RoundToInt(GameConfig.GetResourcePrice(good.name) * MyPlayer.GetPriceModifier(town.factionID));
		Transform row = UITown.instance.tradeGrid.transform.GetChild(0);
		Assert.Equal(Localization.Get(good.name), row.GetComponentInChildren<UILabel>().text);
		UICamera.Click(row.GetComponentInChildren<UIButton>().gameObject);
		Assert.Equal(1000 - price, MyPlayer.GetResource("gold"));
		Assert.NotNull(MyPlayer.FindShipmentItem(good.name));
		Assert.Equal(1, MyPlayer.recordedTrades);

		// The second row of the list, as input reaches it ("click Trade Row/Trade #2")
		TownResource second = town.production[1];
		price += Mathf.RoundToInt(GameConfig.GetResourcePrice(second.name) * MyPlayer.GetPriceModifier(town.factionID));
		UICamera.Click(Program.Find("Trade Row/Trade #2"));
		Assert.Equal(1000 - price, MyPlayer.GetResource("gold"));
		Assert.NotNull(MyPlayer.FindShipmentItem(second.name));

		UIShipItem zeppelin = null;
		foreach (UIShipItem si in UITown.instance.shipGrid.GetComponentsInChildren<UIShipItem>())
			if (si.nameLabel.text == Localization.Get("Zeppelin")) zeppelin = si;
		int shipPrice = Mathf.RoundToInt(500 * MyPlayer.GetPriceModifier(town.factionID));
		Assert.Equal(GameTools.FormatGold(shipPrice, false, true), zeppelin.priceLabel.text);
		UICamera.Click(zeppelin.buyButton.gameObject);
		Assert.True(MyPlayer.IsUnlocked("Zeppelin"));
		Assert.Equal(1000 - price - shipPrice, MyPlayer.GetResource("gold"));
		Assert.Equal("Zeppelin", GamePlayer.me.shipItem.name);
	}

	/// <summary>
	/// J27: a better quality gives a stronger item from the same seed; an item goes into the inventory and,
	/// equipped, takes the slot and is handed back when displaced; the talent requirement refuses an item;
	/// gold pays only what it covers; the inventory window (I) shows the equipped items and quest cargo, and an
	/// admin's pennant clicked in the inventory replaces the White Flag.
	/// </summary>

	[Fact]
	public void ItemsInventoryEquipmentResources ()
	{
		EnterHomeZone();
		PlayerItem normal = GameConfig.GenerateRandomHull(1, (int)PlayerItem.Quality.Normal, new RandomGenerator(7));
		PlayerItem legendary = GameConfig.GenerateRandomHull(1, (int)PlayerItem.Quality.Legendary, new RandomGenerator(7));
		Assert.True(legendary.statSum > normal.statSum, "Quality did not raise the stats");

		Assert.True(MyPlayer.AddItem(legendary));
		Assert.Contains(MyPlayer.inventory.children.ToArray(), n => n.Get<PlayerItem>() == legendary);
		Assert.Null(MyPlayer.EquipItem(legendary));
		Assert.Same(legendary, MyPlayer.equipment.GetChild<PlayerItem>("Hull"));
		Assert.Same(legendary, MyPlayer.EquipItem(normal));

		// Above the player's talent points an item can't be worn
		PlayerItem strong = GameConfig.GenerateRandomHull(3, (int)PlayerItem.Quality.Normal, new RandomGenerator(7));
		Assert.Same(strong, MyPlayer.EquipItem(strong));

		MyPlayer.SetResource("gold", 100);
		Assert.False(MyPlayer.Buy(101));
		Assert.True(MyPlayer.Buy(100));
		Assert.Equal(0, MyPlayer.GetResource("gold"));

		// The inventory key opens the window: the equipped items and the cargo taken on a quest
		Quest quest = Give("QuestTrade", GameTown.list[0], GameTown.list[1]);
		Engine.SetKey(KeyCode.I, true);
		Engine.Step();
		Engine.SetKey(KeyCode.I, false);
		Engine.Step();
		Assert.Equal(normal.name, Program.Find("Equipment/Hull").GetComponent<UIItemSlot>().label.text);
		Assert.Equal(quest.item.name, Program.Find("Cargo/Cargo0").GetComponent<UIItemSlot>().label.text);
		PlayerItem flag = MyPlayer.GetEquippedItem("Flag");
		Assert.Equal(flag.name, Program.Find("Equipment/Flag").GetComponent<UIItemSlot>().label.text);
		Assert.True(GameFixture.RunUntil(() => MyPlayer.ownedShip.HasBuff<BuffWhiteFlag>(), 5f), "No white flag");

		// The admin's pennant, clicked in the inventory, replaces the White Flag, which takes its slot
		Engine.SetKey(KeyCode.Return, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Return, false);
		Engine.Step();
		Assert.True(UIInput.Type("/createPennant Jolly"), "The chat input was not selected");
		UIItemSlot slot = null;
		foreach (UIItemSlot s in Program.Find("Inventory Window/Inventory").GetComponentsInChildren<UIItemSlot>())
			if (s.item != null && s.item.info == "Jolly") slot = s;
		PlayerItem pennant = slot.item;
		UICamera.Click(slot.gameObject);
		Assert.Same(pennant, MyPlayer.GetEquippedItem("Flag"));
		Assert.Same(flag, slot.item);
		Assert.Equal(pennant.name, Program.Find("Equipment/Flag").GetComponent<UIItemSlot>().label.text);
		Assert.True(GameFixture.RunUntil(() => !MyPlayer.ownedShip.HasBuff<BuffWhiteFlag>(), 2f), "The white flag stays");
	}

	/// <summary>
	/// Put a quest item of the type into cargo, as an accepted offer does; returns the quest it attaches.
	/// </summary>

	static Quest Give (string type, GameTown source, GameTown target) { return Give(type, source, target.name); }

	/// <summary>
	/// Put a quest item of the type into cargo with the named target.
	/// </summary>

	static Quest Give (string type, GameTown source, string target)
	{
		PlayerItem it = new PlayerItem();
		it.name = type;
		it.type = "Shipment";
		it.quest = new DataNode("Quest", type);
		it.quest.SetChild("source", source.name);
		it.quest.SetChild("target", target);
		it.quest.GetChild("rewards", true).SetChild("gold", 10);
		Assert.Null(MyPlayer.EquipItem(it));
		MyPlayer.Sync();
		GameFixture.RunUntil(() => false, 0.2f);
		return (Quest)MyPlayer.ownedShip.GetComponent(typeof(Quest).Assembly.GetType(type));
	}

	/// <summary>
	/// J29, arrival quests: Roundtrip completes back at its source, Smuggle on arrival out of combat,
	/// Sightseeing after its detours; a Capture offer names a town of another faction and completes once that
	/// town is the player's; Wreck beside a wreck.
	/// </summary>

	[Fact]
	public void ArrivalQuestsComplete ()
	{
		EnterHomeZone();
		GameTown a = GameTown.list[0], b = GameTown.list[1];

		Quest q = Give("QuestRoundtrip", a, b);
		Dock(b);
		Undock();
		Assert.True(q.isValid);
		Assert.Equal(a.name, q.target);
		Dock(a);
		Undock();
		Assert.False(q.isValid, "Roundtrip");

		q = Give("QuestSmuggle", a, b);
		Dock(b);
		Undock();
		Assert.False(q.isValid, "Smuggle");

		q = Give("QuestSightseeing", a, b);
		for (int i = 0; i < 3 && q.isValid; ++i)
		{
			Dock(GameTown.Find(q.target));
			Undock();
		}
		Assert.False(q.isValid, "Sightseeing");

		// A town that changes hands makes new offers at once: until the first town, the player's, offers a Capture
		if (b.factionID == MyPlayer.factionID) b.ChangeFaction(0);
		GameFixture.RunUntil(() => { foreach (var e in a.quests) if (e.data.name == "QuestCapture") return true; a.ChangeFaction(MyPlayer.factionID); return false; }, 60f);
		GameTown from;
		GameTown.QuestEntry capture = Accept("QuestCapture", out from);
		GameTown target = GameTown.Find(capture.target);
		Assert.NotEqual(MyPlayer.factionID, target.factionID);
		q = MyPlayer.ownedShip.GetComponent<QuestCapture>();
		Assert.Equal(target.name, q.target);
		Undock();
		GameFixture.RunUntil(() => false, 2f);
		Assert.True(q.isValid);
		target.ChangeFaction(MyPlayer.factionID);
		Assert.True(GameFixture.RunUntil(() => !q.isValid, 2f), "Capture");

		q = Give("QuestWreck", a, b);
		Shipwreck wreck = Shipwreck.GetClosest(1000f);
		MyPlayer.ownedShip.transform.position = new Vector3(wreck.pos2d.x, 0f, wreck.pos2d.y);
		Assert.True(GameFixture.RunUntil(() => !q.isValid, 2f), "Wreck");
	}

	/// <summary>
	/// J29, hunts: Pirate and SmallBoss spawn their named pirate, which can be sunk once found; sinking it completes them.
	/// </summary>

	[Fact]
	public void HuntQuestsComplete ()
	{
		EnterHomeZone();
		foreach (string type in new string[] { "QuestPirate", "QuestSmallBoss" })
		{
			Quest q = Give(type, GameTown.list[0], type + " Target");
			GameShip pirate = null;
			Assert.True(GameFixture.Answered(() => (pirate = QuestPirate.FindPirate(type + " Target")) != null), type + " spawned no pirate");
			// An undiscovered quest pirate can't be hurt until the player is close
			MyPlayer.ownedShip.transform.position = pirate.position + new Vector3(8f, 0f, 0f);
			GameFixture.RunUntil(() => false, 1f);
			pirate.ApplyDirectDamage(MyPlayer.ownedShip, 1e6f, 0f, PlayerItem.DamageType.Direct);
			Assert.True(GameFixture.RunUntil(() => !q.isValid, 3f), type);
		}
	}

	/// <summary>
	/// J28/J29, letters and the first tutorial: UncoverShipment advances from its log row only while docked
	/// at its target, which then produces the good; Exchange completes at the town it picks; Tutorial0
	/// completes once its town is the player's, paying its gold and item.
	/// </summary>

	[Fact]
	public void LetterAndTutorialQuestsComplete ()
	{
		EnterHomeZone();
		GameTown a = GameTown.list[0], b = GameTown.list[1];

		Quest q = Give("QuestUncoverShipment", a, b);
		GameTown target = GameTown.Find(q.target);
		string need = q.Get<string>("need");
		GameTown elsewhere = (target == a) ? b : a;
		Dock(elsewhere);
		UICamera.Click(LogRow(q).gameObject);
		Assert.True(q.isValid);
		Undock();
		Dock(target);
		UICamera.Click(LogRow(q).gameObject);
		Assert.False(q.isValid, "UncoverShipment");
		Assert.Contains(target.production.ToArray(), r => r.name == need && r.count >= 3);
		Undock();

		q = Give("QuestExchange", a, b);
		Dock(GameTown.Find(q.target));
		Undock();
		Assert.False(q.isValid, "Exchange");

		GameTown pirate = b;
		pirate.ChangeFaction(0);
		QuestTutorial0 tut = MyPlayer.ownedShip.gameObject.AddMissingComponent<QuestTutorial0>();
		tut.targetUnit = pirate;
		GameFixture.RunUntil(() => false, 0.5f);
		int gold = MyPlayer.GetResource("gold");
		int items = MyPlayer.inventory.children.size;
		pirate.ChangeFaction(MyPlayer.factionID);
		Assert.True(GameFixture.RunUntil(() => !tut || !tut.isValid, 2f), "Tutorial0");
		Assert.True(MyPlayer.Get<bool>("tutorial0"));
		Assert.Equal(gold + 250, MyPlayer.GetResource("gold"));
		Assert.True(MyPlayer.inventory.children.size > items, "No reward item");
	}

	/// <summary>
	/// J29, clearing: Raid and CombatInstance complete when a kill leaves no pirate ships (and, for the
	/// instance, no pirate towns); Tutorial1 marks the combat tutorial begun, and the cleared instance ends it.
	/// </summary>

	[Fact]
	public void ClearingQuestsComplete ()
	{
		EnterHomeZone();
		foreach (GameTown t in GameTown.list) if (t.factionID == 0) t.ChangeFaction(MyPlayer.factionID);
		MyPlayer.ownedShip.gameObject.AddMissingComponent<QuestTutorial1>();
		GameFixture.RunUntil(() => false, 0.2f);
		Assert.Equal(1, MyPlayer.Get<int>("tutorial1"));

		foreach (Type type in new Type[] { typeof(QuestRaid), typeof(QuestCombatInstance) })
		{
			QuestPirate.CreatePirate("Raider", GameTown.list[0].respawnPos, 0f);
			Assert.True(GameFixture.RunUntil(() => QuestPirate.FindPirate("Raider") != null, 2f));
			Quest q = (Quest)MyPlayer.ownedShip.gameObject.AddComponent(type);
			GameFixture.RunUntil(() => false, 0.5f);

			for (int i = GameShip.list.size; i-- > 0; )
			{
				GameShip ship = GameShip.list[i];
				if (ship.factionID != 0) continue;
				MyPlayer.ownedShip.transform.position = ship.position + new Vector3(8f, 0f, 0f);
				GameFixture.RunUntil(() => false, 0.2f);
				ship.ApplyDirectDamage(MyPlayer.ownedShip, 1e6f, 0f, PlayerItem.DamageType.Direct);
			}
			Assert.True(GameFixture.RunUntil(() => !q || !q.isValid, 3f), type.Name);
		}
		Assert.Equal(2, MyPlayer.Get<int>("tutorial1"));
	}

	/// <summary>
	/// J30: targeting a town makes PlayerPath draw a SplinePath along the pathfinding route to its dock.
	/// </summary>

	[Fact]
	public void PathToTargetTown ()
	{
		EnterHomeZone();
		GameTown town = null;
		foreach (GameTown t in GameTown.list) if (town == null || (t.dockPos - MyPlayer.ownedShip.position).sqrMagnitude > (town.dockPos - MyPlayer.ownedShip.position).sqrMagnitude) town = t;
		MyPlayer.target = town;
		// The path comes from the pathfinding's worker thread
		SplinePath path = null;
		Assert.True(GameFixture.Answered(() =>
		{
			GameObject go = GameObject.Find("Spline Path 0");
			path = (go != null) ? go.GetComponent<SplinePath>() : null;
			return path != null && path.path.list.Count > 1;
		}), "No path was drawn");
		Vector3 end = path.path.end;
		Assert.True(Vector3.Distance(end, MyPlayer.ownedShip.position) < Vector3.Distance(town.dockPos, MyPlayer.ownedShip.position), "The path leads away from the town");
	}

	/// <summary>
	/// J31: with the edit buttons, a press on a zone blocks it (stage 1); a click on a faction's zone takes
	/// that faction off the map, and a click on a free zone gives it the faction back (stage 2).
	/// </summary>

	[Fact]
	public void EditWorldMap ()
	{
		GameFixture.Boot();
		UIZoneInfo open = null, home = null;
		foreach (UIZoneInfo zi in UnityEngine.Object.FindObjectsOfType<UIZoneInfo>())
		{
			if (zi.zone.isBlocked) continue;
			if (zi.zone.dominantPlayerFaction == 1) home = zi;
			else if (zi.zone.dominantPlayerFaction == 0 && open == null) open = zi;
		}

		UICamera.Click(GameObject.Find("Block Zones"));
		UICamera.Click(open.gameObject);
		Assert.True(open.zone.isBlocked);
		UICamera.Click(open.gameObject);
		Assert.False(open.zone.isBlocked);

		UICamera.Click(GameObject.Find("Place Factions"));
		UICamera.Click(home.gameObject);
		Assert.DoesNotContain(GameWorld.zones, z => z.factions[1] != 0);
		UICamera.Click(open.gameObject);
		Assert.Equal(1, open.zone.dominantPlayerFaction);
		UICamera.Click(GameObject.Find("Choose Zone"));
	}

	/// <summary>
	/// Sink the ship from close by, as the hunts do.
	/// </summary>

	static void Sink (GameShip ship)
	{
		MyPlayer.ownedShip.transform.position = ship.position + new Vector3(8f, 0f, 0f);
		GameFixture.RunUntil(() => false, 1f);
		ship.ApplyDirectDamage(MyPlayer.ownedShip, 1e6f, 0f, PlayerItem.DamageType.Direct);
	}

	/// <summary>
	/// J29, building and escort: the Tower and Lighthouse offers attach their build skill, and the quests
	/// complete when it builds beside the source town; Subdue turns its pirate below a quarter of its health,
	/// and a quest resumed after that escorts it home; ZPL goes through its stages to the zeppelin; RaidInstance ends with its boss, but
	/// pays nothing with too few players.
	/// </summary>

	[Fact]
	public void BuildAndEscortQuestsComplete ()
	{
		EnterHomeZone();
		GameShip me = MyPlayer.ownedShip;
		GameTown a = GameTown.list[0], b = GameTown.list[1];
		MyPlayer.AddResources(new NamedInt[] { new NamedInt("wood", 1000), new NamedInt("stone", 1000), new NamedInt("powder", 1000) });

		foreach (string type in new string[] { "QuestTower", "QuestLighthouse" })
		{
			// A town that changes hands makes new offers at once: until the first town, the player's, offers the quest
			GameFixture.RunUntil(() => { foreach (var e in a.quests) if (e.data.name == type) return true; a.ChangeFaction(MyPlayer.factionID); return false; }, 60f);
			Undock();
			GameTown from;
			GameTown.QuestEntry offer = Accept(type, out from);
			Quest q = (Quest)me.GetComponent(typeof(Quest).Assembly.GetType(type));
			SkillBuildStructure build = null;
			Assert.True(GameFixture.RunUntil(() => (build = (SkillBuildStructure)me.GetComponent(typeof(Quest).Assembly.GetType("SkillBuild" + type.Substring(5)))) != null, 1f), type + " attached no build skill");
			Undock();
			GameFixture.RunUntil(() => me.globalCooldown == 0f && !me.isInCombat, 10f);
			int gold = MyPlayer.GetResource("gold");
			for (int i = 0; i < 1600 && q.isValid; ++i)
			{
				Vector3 dir = Quaternion.Euler(0f, i * 9f, 0f) * Vector3.forward;
				Vector3 pos = a.position + dir * (4f + (i / 40) * 0.75f);
				pos.y = Mathf.Max(0f, ZoneCreator.terrain.SampleHeight(pos) + ZoneCreator.terrain.transform.position.y);
				me.transform.position = new Vector3(pos.x, 0f, pos.z) + dir * 4f;
				build.Use(pos);
			}
			Assert.False(q.isValid, type);
			Assert.True(MyPlayer.GetResource("gold") >= gold + offer.rewards.GetChild<int>("gold"), type + " paid no reward");
		}

		Quest sq = Give("QuestSubdue", a, "Subdue Target");
		GameShip pirate = null;
		Assert.True(GameFixture.Answered(() => (pirate = QuestPirate.FindPirate("Subdue Target")) != null), "Subdue spawned no pirate");
		me.transform.position = pirate.position + new Vector3(8f, 0f, 0f);
		GameFixture.RunUntil(() => false, 1f);
		while (pirate.health > 0.2f) pirate.ApplyDirectDamage(me, pirate.maxHealth * 0.05f, 0f, PlayerItem.DamageType.Direct);
		Assert.True(GameFixture.RunUntil(() => pirate.factionID == me.factionID, 3f), "Not subdued");
		// Attached anew, as on a new ship, the quest finds its pirate subdued and takes up the escort
		UnityEngine.Object.Destroy(sq);
		GameFixture.RunUntil(() => false, 0.2f);
		GamePlayer.me.AttachScripts();
		GameFixture.RunUntil(() => false, 1f);
		sq = me.GetComponent<QuestSubdue>();
		Assert.Same(a, sq.destination);
		int g = MyPlayer.GetResource("gold");
		pirate.transform.position = a.respawnPos;
		Assert.True(GameFixture.RunUntil(() => !sq.isValid, 3f), "Subdue");
		Assert.Equal(g + 10, MyPlayer.GetResource("gold"));

		Quest z = Give("QuestZPL", a, "");
		GameZone.challengeLevel = 12;
		a.townSize = 10;
		MyPlayer.AddResources(new NamedInt[] { new NamedInt("gold", 500000), new NamedInt("wood", 10000), new NamedInt("stone", 5000), new NamedInt("powder", 3000) });
		Dock(a);
		foreach (string res in new string[] { null, null, "Res1", "Res19", "Res23", "Res16" })
		{
			if (res != null)
			{
				PlayerItem cargo = new PlayerItem();
				cargo.name = res;
				cargo.type = "Shipment";
				cargo.SetStat(res, z.stage - 1);
				// A good some climate produces, so a town may sell it
				Assert.NotEmpty(GameConfig.GetResourceClimates(res));
				Assert.Null(MyPlayer.EquipItem(cargo));
			}
			Assert.True(z.Advance(), "ZPL stage " + z.stage);
		}
		// The ten minutes of stage 6 are over
		z.item.quest.SetChild("done", 0L);
		// Only a town with a free dock can be taken: while AI ships fill them, try again later
		int tries = 0;
		while (!z.Advance() && ++tries < 60) GameFixture.RunUntil(() => false, 1f);
		Assert.True(tries < 60, "ZPL stage 6");
		Undock();
		Sink(GameShip.Find(z.target));
		Assert.True(GameFixture.RunUntil(() => !z.isValid, 3f), "ZPL");
		Assert.True(MyPlayer.IsUnlocked("Zeppelin"));

		QuestPirate.CreatePirate("Boss", b.respawnPos, 0f);
		GameZone.Set("boss", "Boss");
		QuestRaidInstance r = me.gameObject.AddMissingComponent<QuestRaidInstance>();
		Assert.True(GameFixture.RunUntil(() => r.targetUnit != null, 3f));
		int items = MyPlayer.inventory.children.size;
		Sink((GameShip)r.targetUnit);
		Assert.True(GameFixture.RunUntil(() => !r || !r.isValid, 3f), "RaidInstance");
		Assert.Equal(items, MyPlayer.inventory.children.size);
	}
}
