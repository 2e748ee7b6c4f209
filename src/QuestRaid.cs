/*
 * Raid-clearing quest that isn't lost on death. It succeeds when a kill leaves no Crew-faction
 * ships while no pirate raid is in progress. On init, the owning ship rolls gold, items and XP
 * scaled by the zone's loot level, plus a reward item.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Quest that tasks the player with destroying all the raiding pirates.
/// </summary>

public class QuestRaid : Quest
{
	/// <summary>
	/// Different description is necessary here.
	/// </summary>

	public override string description { get { return Localization.Get("QuestCombatInstance Detail"); } }
	public override bool lostOnDeath { get { return false; } }

	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		// A kill made while TeamManager.pirateRaidInProgress is set never completes the quest.
		if (!TeamManager.pirateRaidInProgress)
		{
			if (unit.factionID == GameFaction.Crew)
			{
				if (GameShip.CountFaction(GameFaction.Crew) == 0)
				{
					Complete(true);
				}
			}
		}
	}

	/// <summary>
	/// Generate the reward.
	/// </summary>

	protected override void OnInit ()
	{
		if (MyPlayer.ownedShip == mUnit)
		{
			RandomGenerator ran = GameConfig.random;
			// Base quality is 2 plus a random roll. Heroic and Raid regions replace it with a
			// fixed 14 or 15.
			int quality = 2 + GameConfig.GetRandomQuality(4f, ran);

			float rewardMul = GameConfig.GetRewardMultiplier(GameZone.lootLevel, true);
			NamedInt[] list = GameTools.GenerateRandomReward(20f * rewardMul, ran);
			
			for (int i = 0; i < list.Length; ++i)
				rewards.AddChild(list[i].name, list[i].value);

			// XP is 150 × multiplier × 0.85–1.15. For example, a multiplier of 2 gives 255 to 345.
			rewards.AddChild("xp", 150f * rewardMul * ran.Range(0.85f, 1.15f));

			if (GameZone.regionType == GameZone.RegionType.Heroic)
			{
				quality = (int)PlayerItem.Quality.Legendary;
			}
			else if (GameZone.regionType == GameZone.RegionType.Raid)
			{
				quality = (int)PlayerItem.Quality.Unique;
			}

			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, ran, PlayerItem.DamageType.Direct);
		}
	}
}
