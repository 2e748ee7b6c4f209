/*
 * Fills one town quest row and, when clicked, shows an offer dialog whose accept path turns the
 * quest into a cargo item. Set must run first: it caches the formatted texts, the reward symbol,
 * the town and the entry that OnClick and OnAccept read later. OnAccept checks again that the town
 * still lists the quest and that a cargo slot is free before it equips the item, syncs the player
 * and puts the quest on cooldown.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Quest listing entry script.
/// </summary>

public class UIQuestListing : MonoBehaviour
{
	public UILabel summaryLabel;
	public UILabel bonusLabel;
	public UISprite iconSprite;

	string mQuestTitle;
	string mQuestInfo;

	string mQuestItemName;
	string mQuestItemInfo;

	GameTown mTown;
	GameTown.QuestEntry mQuest;
	string mSymbol;

	/// <summary>
	/// Set the quest entry.
	/// </summary>

	public void Set (GameTown town, GameTown.QuestEntry quest)
	{
		mTown = town;
		mQuest = quest;

		string raw = quest.data.name;
		string target = string.IsNullOrEmpty(quest.target) ? "???" : quest.target;

		mQuestTitle = Quest.FormatObjective(raw, town.name, target);
		mQuestInfo = Quest.FormatDescription(raw, town.name, target, null);
		// Whichever of the two formatted strings is shorter becomes the row title, and the longer
		// one becomes the dialog text.
		if (mQuestInfo.Length < mQuestTitle.Length) { string s = mQuestTitle; mQuestTitle = mQuestInfo; mQuestInfo = s; }

		mQuestItemName = Quest.FormatObjective(raw + " Item Name", town.name, target);
		mQuestItemInfo = Quest.FormatDescription(raw, town.name, target, raw + " Item Info");

		summaryLabel.text = mQuestTitle;

		DataNode resources = GameConfig.data.GetChild("Loot Resources");
		DataNode rewards = mQuest.rewards;
		mSymbol = null;

		// Picks the reward whose amount divided by its "Loot Resources" divisor (default 1) is
		// largest: 300 over 100 gives 3 and beats 20 over 10 giving 2. If every amount is zero,
		// mSymbol stays null and OnClick passes no rewards to the dialog.
		float max = 0f;

		for (int i = 0, imax = rewards.children.size; i < imax; ++i)
		{
			DataNode dn = rewards.children[i];
			int amount = dn.Get<int>();
			if (amount == 0) continue;
			float div = amount / (float)resources.GetChild<int>(dn.name, 1);
			if (max < div)
			{
				max = div;
				mSymbol = GameTools.GetResourceSymbol(dn.name);
			}
		}

		if (mQuest.data != null) iconSprite.spriteName = mQuest.data.GetChild<string>("icon");

		if (bonusLabel.text != null)
		{
			var sb = new System.Text.StringBuilder();
			var bonusList = quest.bonusList;

			if (bonusList.size > 0)
			{
				foreach (var bonus in bonusList)
				{
					if (sb.Length != 0) sb.Append(", ");
					sb.Append(Localization.Get(bonus.ToString()));
				}
			}
			bonusLabel.text = sb.ToString();
		}
	}

	/// <summary>
	/// Click event.
	/// </summary>

	void OnClick ()
	{
		if (mQuest != null)
		{
			string desc = mQuestInfo;
			var bonusList = mQuest.bonusList;

			if (bonusList.size > 0)
			{
				desc += "\n";

				foreach (var bonus in bonusList)
				{
					desc += "\n- [i]" + Localization.Get("Bonus") + "[/i]: " + Localization.Get(bonus + " Info");
				}
			}

			UIDialogWindow.Show(
				Localization.Get("Commission Offer"),
				desc, string.IsNullOrEmpty(mSymbol) ? null : mQuest.rewards,
				mQuest.rewardItem, OnAccept, null);
		}
	}

	void OnAccept ()
	{
		bool found = false;
		var questList = mTown.quests;

		// Matches by quest data name, so the town must still list a quest of the same name;
		// otherwise the offer is treated as gone.
		for (int i = 0; i < questList.size; ++i)
		{
			GameTown.QuestEntry entry = questList[i];
			if (entry.data.name == mQuest.data.name)
			{
				found = true;
				break;
			}
		}

		if (!found)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("Quest gone");
			return;
		}

		if (MyPlayer.FindEmptyCargoSlot() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("No cargo space");
			return;
		}

		// Accept the quest
		PlayerItem it = new PlayerItem();
		it.name = mQuestItemName;
		it.info = mQuestItemInfo;
		it.icon = mQuest.data.GetChild<string>("icon");
		it.attachables = mQuest.data.GetChild<string[]>("Attach");
		it.quality = 10;
		it.type = "Shipment";
		// The item carries a clone of the quest data renamed to "Quest", with its old name moved
		// into the value, the offer-only children stripped, and the accept time, source town and
		// optional target added.
		it.quest = mQuest.data.Clone();
		it.quest.value = it.quest.name;
		it.quest.name = "Quest";
		it.quest.RemoveChild("townSize");
		it.quest.RemoveChild("reward");
		it.quest.RemoveChild("xp");
		it.quest.RemoveChild("Attach");
		it.quest.RemoveChild("faction");
		it.quest.RemoveChild("reputation");
		it.quest.RemoveChild("chance");
		it.quest.AddChild("time", TNManager.serverTime);
		it.quest.SetChild("source", mTown.name);

		if (!string.IsNullOrEmpty(mQuest.target))
			it.quest.SetChild("target", mQuest.target);

		// EquipItem returning the same item counts as failure; only on success is the player
		// synced and the quest cooled down in the town.
		if (MyPlayer.EquipItem(it, null, true, false) == it)
		{
			Debug.LogError("Failed to equip the quest item");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.acceptQuest);
			MyPlayer.Sync();
			mTown.CooldownQuest(mQuest);
			UIProTip.Show(16, null, 0);
		}
	}
}
