using System;
using UnityEngine;
using TNet;
using Xunit;

/// <summary>
/// Economy and quests (J26-J31): towns, trade, items, town quests and their types, routes, world map editing.
/// </summary>

public class EconomyTests
{
	/// <summary>
	/// Boot and travel into the zone where the faction has the most towns, as the play button does.
	/// </summary>

	static void EnterHomeZone (int faction = 1)
	{
		GameFixture.Boot();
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
	/// J26/J28/J29 (Trade): docking opens the town window; its offer row accepts the quest into cargo,
	/// with the offered rewards; docking at the target town completes it and pays them.
	/// </summary>

	[Fact]
	public void TradeQuestPaysOnDockingAtTarget ()
	{
		EnterHomeZone();
		GameTown source = null;
		GameTown.QuestEntry entry = null;
		Assert.True(GameFixture.RunUntil(() =>
		{
			foreach (GameTown t in GameTown.list)
				if (t.factionID == 1) foreach (var q in t.quests) if (q.data.name == "QuestTrade") { source = t; entry = q; return true; }
			return false;
		}, 120f), "No town offers a trade quest");

		Dock(source);
		Assert.True(UITown.isVisible, "The town window did not open");
		int gold = MyPlayer.GetResource("gold");
		int reward = entry.rewards.GetChild<int>("gold");
		UIQuestListing offer = null;
		foreach (UIQuestListing ql in UITown.instance.questGrid.GetComponentsInChildren<UIQuestListing>())
			if (ql.iconSprite != null && ql.summaryLabel.text == Localization.Get("QuestTrade")) offer = ql;
		Assert.NotNull(offer);
		UICamera.Click(offer.gameObject);
		GameFixture.RunUntil(() => false, 0.1f);
		UICamera.Click(GameObject.Find("Yes"));
		GameFixture.RunUntil(() => false, 0.5f);
		Quest quest = MyPlayer.ownedShip.GetComponent<QuestTrade>();
		Assert.NotNull(quest);
		Assert.Equal(reward, quest.item.quest.GetChild("rewards").GetChild<int>("gold"));
		Assert.DoesNotContain(entry, source.quests);

		Undock();
		Dock(GameTown.Find(entry.target));
		Assert.False(quest.isValid, "The quest did not complete at its target");
		Assert.Equal(gold + reward, MyPlayer.GetResource("gold"));
	}
}
