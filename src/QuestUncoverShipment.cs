/*
 * Chain quest. On first init it picks a random town and resource, raises the town's demand for it,
 * stores the resource under "need" and announces the quest. Advance is possible while any town
 * exists, but it only succeeds while docked at the target town; there it reveals the shipment,
 * raises the town's production of that resource and completes.
 */
using TNet;
using UnityEngine;

/// <summary>
/// This chain quest picks a specific resource, makes its demand high at one of the cities, and tasks the player with uncovering it.
/// </summary>

public class QuestUncoverShipment : Quest
{
	public override bool canAdvance { get { return (GameTown.list.size > 0); } }

	/// <summary>
	/// Choose the town and the resource it needs.
	/// </summary>

	protected override void OnInit ()
	{
		// Stage -1 marks a fresh quest. Setting it to 0 stops a later init from choosing a town
		// and resource again.
		if (stage == -1)
		{
			stage = 0;

			// Determine the town resources based on the regional climate
			string townResources = GameConfig.GetTownResources(GameWorld.regionalClimate);

			// Find a random town
			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			if (town == null)
			{
				Complete(false);
				return;
			}

			List<string> list = new List<string>();

			// Low-challenge zones and small towns only use resources marked 'x' in the town resources
			// string. Otherwise every index is eligible, and each is named "Res" plus its index,
			// such as "Res3".
			if (GameZone.challengeLevel < 5 || town.townSize < 5)
			{
				for (int i = 0, imax = townResources.Length; i < imax; ++i)
				{
					if (townResources[i] == 'x') list.Add("Res" + i);
				}
			}
			else
			{
				// Add all resources
				for (int i = 0, imax = townResources.Length; i < imax; ++i)
					list.Add("Res" + i);
			}

			// Choose a random resource
			string res = list[GameConfig.random.Range(list.size)];
			Set("need", res);

			// Choose a reward
			rewards.SetChild("gold", GameZone.rewardMultiplier * GameConfig.random.Range(40f, 60f));

			// Set the demand to maximum at the selected town
			town.SetDemand(res, GameConfig.random.Range(3, 5));

			// Set the name and description
			target = town.name;
			string rs = Localization.Get(res);
			item.name = Localization.Format("QuestUncoverShipment", town.name, rs);
			item.info = Localization.Format(GetType() + " Item Info", town.name, rs);

			string text = Localization.Format(GetType() + " 0", target, rs);
			UIDialogWindow.Show(item.name, text, rewards, null, null);

			NGUITools.PlaySound(GameAudio.instance.questComplete);

			// Only the owner unlocks the achievement, while the dialog and sound above play for
			// any instance that runs this branch.
			if (MyPlayer.ownedShip == mUnit)
			{
				Steam.UnlockAchievement("Chain Quest", true);
			}
		}
	}

	/// <summary>
	/// Take a hint if the player is in the desired town (uncovers the shipment).
	/// </summary>

	public override bool Advance ()
	{
		GameTown targetTown = GameTown.Find(target);

		// When not docked, or docked at another town, it only shows which town is needed and
		// returns false.
		if (MyPlayer.dockedTown == null || MyPlayer.dockedTown != targetTown)
		{
			UIStatusBar.Show(Localization.Format("Town needed", target));
		}
		else
		{
			string rs = Get<string>("need");
			string text = Localization.Format(GetType() + " 1", target, Localization.Get(rs));
			UIDialogWindow.Show(Localization.Get("QuestUncoverShipment"), text);
			targetTown.SetProduction(rs, GameConfig.random.Range(3, 5));

			Complete(true);
			return true;
		}
		return false;
	}
}
