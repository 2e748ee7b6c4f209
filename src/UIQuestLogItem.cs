/*
 * Shows one active quest in the log and handles its clicks and tooltip. A touch, right-click or
 * joystick-button press opens a popup of Advance, Track and Abandon, offering only the actions the
 * quest allows. A plain click advances when possible and tracks otherwise. The checkmark is on
 * when the player's target is the quest's destination.
 */
using UnityEngine;

/// <summary>
/// Quest log item script.
/// </summary>

public class UIQuestLogItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel infoLabel;
	public UIWidget checkmark;

	[System.NonSerialized] public Quest quest;
	[System.NonSerialized] public bool isValid;

	/// <summary>
	/// Click event.
	/// </summary>

	void OnClick ()
	{
		NGUITools.PlaySound(GameAudio.instance.tap);

		if (quest)
		{
			if (UICamera.currentScheme == UICamera.ControlScheme.Touch ||
				UICamera.currentKey == KeyCode.Mouse1 ||
				UICamera.currentKey == KeyCode.JoystickButton0)
			{
				var pl = UIGameWindow.popupList;
				pl.Clear();
				if (quest.canAdvance) pl.AddItem(Localization.Get("Advance"), "Advance");
				pl.AddItem(Localization.Get("Track"), "Track");
				if (quest.item != null) pl.AddItem(Localization.Get("Abandon"), "Abandon");

				// The handler reads the chosen action from the popup's data; any value other than
				// Advance or a valid Abandon falls through to Track.
				EventDelegate.Set(pl.onChange, delegate()
				{
					string action = UIPopupList.current.data as string;

					if (action == "Advance")
					{
						NGUITools.PlaySound(GameAudio.instance.tap);
						quest.Advance();
					}
					else if (quest.item != null && action == "Abandon")
					{
						NGUITools.PlaySound(GameAudio.instance.trashCan);
						MyPlayer.RemoveItem(quest.item);
						MyPlayer.Sync();
					}
					else
					{
						NGUITools.PlaySound(GameAudio.instance.tap);
						quest.Track();
					}
				});

				pl.Show();
			}
			else if (!quest.canAdvance || !quest.Advance())
			{
				quest.Track();
			}
		}
	}

	/// <summary>
	/// Will refresh the label values.
	/// </summary>

	public void Refresh ()
	{
		if (quest)
		{
			string txt = quest.objectiveText;
			// Objective text longer than 100 characters is replaced by the localized "Consignment"
			// label.
			if (txt.Length > 100) txt = Localization.Get("Consignment");
			nameLabel.text = txt;
			infoLabel.text = quest.description;

			checkmark.enabled = (MyPlayer.target && MyPlayer.target == quest.destination);
		}
	}

	public void UpdateCheckmark ()
	{
		checkmark.enabled = (quest && MyPlayer.target && MyPlayer.target == quest.destination);
	}

	/// <summary>
	/// Tooltip display. Show the tooltip for the quest item.
	/// </summary>

	void OnTooltip (bool show)
	{
		if (show && quest && quest.item != null)
		{
			string info = quest.item.info;
			string extra = quest.extraTooltipText;

			// Extra text is joined after a blank line, and mouse users also get the right-click
			// tip.
			if (!string.IsNullOrEmpty(extra))
			{
				if (!string.IsNullOrEmpty(info)) info += "\n\n";
				info += extra;
			}

			if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
				info += "\n\n" + Localization.Get("RC Tip");

			UIGameTooltip.Show(quest.item.icon, quest.item.color, quest.item.name, quest.item.caption, info, null, false);
		}
		else
		{
			UIGameTooltip.Hide();
		}
	}
}
