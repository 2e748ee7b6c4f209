/*
 * Raid boss quest. The owning ship generates rewards scaled by challenge level and map size, then
 * checks every second for the zone's "boss" entry; once that resolves to a ship, it becomes the
 * target and its onDeath completes the quest. Success is downgraded to failure unless there are at
 * least 4 towns and 6 players.
 */
using TNet;
using UnityEngine;

/// <summary>
/// Quest that tasks the player with defeating the boss of a raid.
/// </summary>

public class QuestRaidInstance : Quest
{
	/// <summary>
	/// Different description is necessary here.
	/// </summary>

	public override string description { get { return (targetUnit != null) ? base.description : Localization.Get(GetType() + " Detail"); } }
	public override bool lostOnDeath { get { return false; } }

	/// <summary>
	/// Generate the reward.
	/// </summary>

	protected override void OnInit ()
	{
		if (MyPlayer.ownedShip == mUnit)
		{
			RandomGenerator ran = GameConfig.random;

			float rewardMul = GameConfig.GetRewardMultiplier(MyPlayer.desiredChallengeLevel, true);
			// Rewards scale with the square of expectedSize/256. A size of 512 gives 2, so rewards
			// are ×4; a size of 128 gives ×0.25.
			float expectedMul = ZoneCreator.expectedSize / 256f;
			rewardMul *= expectedMul * expectedMul;

			NamedInt[] list = GameTools.GenerateRandomReward(50f * rewardMul, ran);

			for (int i = 0; i < list.Length; ++i)
				rewards.AddChild(list[i].name, list[i].value);

			rewards.AddChild("xp", 500f * rewardMul * ran.Range(0.85f, 1.15f));
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, 15, ran, PlayerItem.DamageType.Nether);

			InvokeRepeating("PeriodicCheck", 1f, 1f);
		}
	}

	/// <summary>
	/// Update the quest's target after init is needed.
	/// </summary>

	void PeriodicCheck ()
	{
		// The boss name may be set after init, so the check repeats until it resolves to a
		// GameShip. Until targetUnit exists, the description shows the generic detail text.
		string ship = GameZone.Get<string>("boss");

		if (!string.IsNullOrEmpty(ship))
		{
			target = ship;
			GameShip gameShip = targetUnit as GameShip;

			if (UIQuestLog.instance != null)
			{
				UIQuestLog.instance.Refresh();
			}

			if (gameShip != null)
			{
				// This handler is added only once, because the check is cancelled right after.
				gameShip.onDeath += OnKillBoss;
				CancelInvoke("PeriodicCheck");
			}
		}
	}

	/// <summary>
	/// Boss has died -- mission accomplished.
	/// </summary>

	void OnKillBoss (GameUnit t)
	{
		Complete(true);
	}

	/// <summary>
	/// Success only counts with enough ports and players.
	/// </summary>

	protected override void OnComplete (bool success)
	{
		if (success)
		{
			// We need at least 4 ports to return to
			if (GameTown.list.size < 4)
			{
				success = false;
			}
			else
			{
				// Don't let the quest be completed if there aren't enough players
				int pc = TNManager.players.size + 1;
				// pc is one more than the size of TNManager.players. For example, 5 entries give
				// 6, the minimum that still counts.
				if (pc < 6) success = false;
			}
		}

		base.OnComplete(success);
	}
}
