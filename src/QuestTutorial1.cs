/*
 * Combat tutorial that isn't lost on death. Its reward and explanation are generated only while
 * the player's "tutorial1" value is still 0.
 */
using TNet;

/// <summary>
/// The first part of the tutorial has the player do combat.
/// </summary>

public class QuestTutorial1 : Quest
{
	/// <summary>
	/// Different description is necessary here.
	/// </summary>

	public override string description { get { return Localization.Get("QuestTutorial1 Detail"); } }
	
	/// <summary>
	/// Failing this quest isn't a big deal.
	/// </summary>

	public override bool lostOnDeath { get { return false; } }

	/// <summary>
	/// Generate the reward and explain the quest, only the first time.
	/// </summary>

	protected override void OnInit ()
	{
		if (MyPlayer.ownedShip == mUnit && MyPlayer.Get<int>("tutorial1") == 0)
		{
			// The flag is set before anything else, so a later init for this player skips both the
			// reward and the dialog.
			MyPlayer.Set("tutorial1", 1);

			RandomGenerator ran = new RandomGenerator();
			// Seeded from the player name's hash like the first tutorial, with a different
			// constant.
			ran.SetSeed((uint)TNManager.playerName.GetHashCode() + 582727);

			float rewardMul = GameConfig.GetRewardMultiplier(MyPlayer.desiredChallengeLevel, true);
			NamedInt[] list = GameTools.GenerateRandomReward(20f * rewardMul, ran);

			for (int i = 0; i < list.Length; ++i)
				rewards.AddChild(list[i].name, list[i].value);

			// XP is 250 × multiplier × 0.85–1.15, and item quality starts at 3 instead of the
			// raid's 2.
			rewards.AddChild("xp", 250f * rewardMul * ran.Range(0.85f, 1.15f));
			
			int quality = 3 + GameConfig.GetRandomQuality(4f, ran);
			rewardItem = GameConfig.GenerateRandomItem(MyPlayer.desiredChallengeLevel, false, quality, ran, PlayerItem.DamageType.Direct);

			string info = Localization.Get("Instance Combat") + "\n\n" + Localization.Get("QuestTutorial1 Help");
			UIDialogWindow.Show(objectiveText, info, rewards, rewardItem);
		}
	}
}
