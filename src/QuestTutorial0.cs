/*
 * First tutorial capture. The owner checks the target town, builds a fixed gold reward and a
 * generated item, and shows them in a dialog. On success, "tutorial0" is stored in the player data
 * and a save is requested.
 */
using TNet;

/// <summary>
/// Tutorial version of the quest, where the player doesn't need to pay for it.
/// Unlike other quests, tutorial will end automatically after being complete.
/// Tutorial completion status is saved locally and should never be added again using this quest.
/// </summary>

public class QuestTutorial0 : QuestCapture
{
	protected override void OnInit ()
	{
		if (MyPlayer.ownedShip == mUnit)
		{
			string val = target;

			if (string.IsNullOrEmpty(val))
			{
				Complete(false);
				return;
			}

			GameUnit unit = GameTown.Find(val);

			if (unit == null)
			{
				Complete(false);
				return;
			}

			RandomGenerator ran = new RandomGenerator();
			// The item's generator is seeded from the player name's hash plus a constant, not from
			// the shared random generator.
			ran.SetSeed((uint)TNManager.playerName.GetHashCode() + 52787);

			rewardItem = GameConfig.GenerateRandomItem(0, false, 11, ran, PlayerItem.DamageType.Direct);
			rewards.SetChild("gold", 250f);

			string info = Localization.Get("QuestTutorial0 Info");
			UIDialogWindow.Show(objectiveText, info, rewards, rewardItem);
		}
	}

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);

		if (success && (MyPlayer.ownedShip == mUnit))
		{
			MyPlayer.Set("tutorial0", true);
			MyPlayer.saveNeeded = true;
		}
	}
}
