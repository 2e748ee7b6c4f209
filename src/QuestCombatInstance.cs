/*
 * Combat instance quest, added by code in Combat and Heroic zones and kept on death. The owner's
 * rewards are rolled on init, scaled by the zone's loot level. It succeeds when a kill leaves no
 * pirate ships and no pirate towns; the first success also finishes the combat tutorial.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Quest that tasks the player with clearing the instance of pirates.
/// </summary>

public class QuestCombatInstance : Quest
{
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
		if (MyPlayer.ownedShip == mUnit && unit.factionID == GameFaction.Crew)
		{
			if (GameShip.CountFaction(GameFaction.Crew) == 0 && GameTown.Count(GameFaction.Crew) == 0)
				Complete(true);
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
			float rewardMul = GameConfig.GetRewardMultiplier(GameZone.lootLevel, true);
			NamedInt[] list = GameTools.GenerateRandomReward(20f * rewardMul, ran);

			for (int i = 0; i < list.Length; ++i)
				rewards.AddChild(list[i].name, list[i].value);

			rewards.AddChild("xp", 150f * rewardMul * ran.Range(0.85f, 1.15f));

			int quality = (GameZone.regionType == GameZone.RegionType.Heroic) ? 14 : GameConfig.GetRandomQuality(4f, 2, ran);
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, ran, PlayerItem.DamageType.Direct);
		}
	}

	/// <summary>
	/// Clearing an instance finishes the combat tutorial.
	/// </summary>

	protected override void OnComplete (bool success)
	{
		if (success && MyPlayer.ownedShip == mUnit && MyPlayer.Get<int>("tutorial1") == 1)
		{
			MyPlayer.Set("tutorial1", 2);
			MyPlayer.saveNeeded = true;
		}
		base.OnComplete(success);
	}
}
