/*
 * Sealed letter to be exchanged at another town. On first init the owner picks a random town
 * (not the closest one when there is a choice) as the target, sets a gold reward and announces it;
 * the base quest's trigger completes it on arrival.
 */
using UnityEngine;

/// <summary>
/// Quest that asks to deliver a sealed letter to a town in exchange for a reward.
/// </summary>

public class QuestExchange : Quest
{
	protected override void OnInit ()
	{
		if (stage == -1 && item != null && MyPlayer.ownedShip == mUnit && GameTown.list.size > 0)
		{
			stage = 0;

			GameTown here = GameTown.FindClosest(mUnit.position, 0f);
			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			if (town == here && GameTown.list.size > 1)
			{
				while (town == here) town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];
			}

			if (here != null) source = here.name;
			target = town.name;
			rewards.SetChild("gold", GameZone.rewardMultiplier * GameConfig.random.Range(40f, 60f));

			item.name = FormatObjective(GetType() + " Item Name", source, target);
			item.info = FormatDescription(GetType().ToString(), source, target, GetType() + " Item Info");

			UIDialogWindow.Show(item.name, FormatDescription(GetType().ToString(), source, target, null), rewards, null, null);
			NGUITools.PlaySound(GameAudio.instance.questComplete);
			Track();

			MyPlayer.syncNeeded = true;
			MyPlayer.saveNeeded = true;
		}
	}
}
