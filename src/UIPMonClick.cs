/*
 * Handles clicks on a player-name label: a plain click starts a private message, a right-click
 * opens a popup of actions for any name other than the local player's. OnPopupItem reads the
 * chosen action string and strips "[i]" from the name before acting.
 */
using UnityEngine;

/// <summary>
/// Clicking on this object starts a private message to the named player, or shows a menu of player actions on right-click.
/// </summary>

public class UIPMonClick : MonoBehaviour
{
	public UILabel nameLabel;
	/// <summary>
	/// -1 means no known region, and Observe then shows an error.
	/// </summary>
	[System.NonSerialized] public int regionID = -1;

	void OnClick ()
	{
		if (nameLabel == null) return;

		// NGUI reports the right mouse button as touch ID -2.
		if (UICamera.currentTouchID == -2)
		{
			var popup = UIGameWindow.popupList;

			if (popup != null && TNManager.playerName != nameLabel.text)
			{
				popup.Clear();
				popup.AddItem(Localization.Get("PM"), "PM");

				// The open world offers Duel; every other region type offers Invite.
				if (GameZone.regionType == GameZone.RegionType.World)
				{
					popup.AddItem(Localization.Get("Duel"), "Duel");
				}
				else popup.AddItem(Localization.Get("Invite"), "Invite");

				// Join is offered only for region IDs above 10000, and it works by sending the
				// player a "join" message.
				if (regionID != -1 && regionID > 10000)
				{
					popup.AddItem(Localization.Get("Join"), "Join");
				}
				popup.AddItem(Localization.Get("Observe"), "Observe");

				EventDelegate.Set(popup.onChange, OnPopupItem);
				popup.Show();
			}
		}
		else UIGameChat.PM(nameLabel.text, "");
	}

	void OnPopupItem ()
	{
		if (nameLabel != null)
		{
			var action = UIPopupList.current.data as string;

			if (action == "PM")
			{
				UIGameChat.PM(nameLabel.text.Replace("[i]",""), "");
			}
			else if (action == "Invite")
			{
				UIGameChat.Invite(nameLabel.text.Replace("[i]", ""));
			}
			else if (action == "Duel")
			{
				MyPlayer.Duel(nameLabel.text.Replace("[i]", ""), true);
			}
			else if (action == "Join")
			{
				GameChat.SendPM(nameLabel.text.Replace("[i]", ""), "join");
			}
			else if (action == "Observe")
			{
				if (regionID != -1)
				{
					MyPlayer.Observe(regionID);
				}
				else UIStatusBar.ShowLocalized("Observer err");
			}
			// Clears the UI selection after every action so the label does not keep focus.
			UICamera.selectedObject = null;
		}
	}
}
