/*
 * Lets the player pick a private instance type and request it. The choice is kept in PlayerPrefs
 * under "Desired Instance", defaulting to "Combat", and the type property reads it back as a
 * region type. OnEnable rebuilds the list each time the dialog is shown, with Heroic and Raid
 * gated by talent points, then restores the saved choice. OnChange is attached only while enabled,
 * and it saves each new pick.
 */
using UnityEngine;

/// <summary>
/// Dialog used to choose and create a private instance.
/// </summary>

public class UIInstanceDialog : MonoBehaviour
{
	public UIPopupList popup;
	public UILabel text;
	public UIButton acceptButton;

	string savedValue { get { return PlayerPrefs.GetString("Desired Instance", "Combat"); } }

	/// <summary>
	/// Any key not matched below, including "Combat" itself, yields Combat.
	/// </summary>
	GameZone.RegionType type
	{
		get
		{
			string val = savedValue;

			if (val == "Quest") return GameZone.RegionType.Questing;
			if (val == "Duel") return GameZone.RegionType.Duel;
			if (val == "Heroic") return GameZone.RegionType.Heroic;
			if (val == "Raid") return GameZone.RegionType.Raid;
			if (val == "Battle") return GameZone.RegionType.Battle;
			return GameZone.RegionType.Combat;
		}
	}

	void Start ()
	{
		EventDelegate.Set(acceptButton.onClick, delegate()
		{
			// Creation is refused with an error sound when the faction ID is 0 or the owned ship
			// is in combat.
			if (MyPlayer.factionID == 0)
			{
				UIStatusBar.ShowLocalized("FT pirate");
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else if (MyPlayer.ownedShip != null && MyPlayer.ownedShip.isInCombat)
			{
				UIStatusBar.ShowLocalized("Not combat skill");
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else
			{
				MyPlayer.CreatePrivateInstance(type);
			}
		});
	}

	void OnEnable ()
	{
		string quest = Localization.Get("Questing / Trading");
		string combat = Localization.Get("Combat");
		string heroic = Localization.Get("Heroic");
		string raid = Localization.Get("Raid");
		string battle = Localization.Get("Battle");
		
		popup.Clear();
		popup.AddItem(quest, "Quest");
		popup.AddItem(combat, "Combat");

		// The comparisons are strict, so Heroic needs at least 39 talent points and Raid at least
		// 101.
		if (MyPlayer.talentPoints > 38)
		{
			popup.AddItem(heroic, "Heroic");
		}

		if (MyPlayer.talentPoints > 100)
		{
			popup.AddItem(raid, "Raid");
		}

		popup.AddItem(battle, "Battle");
		
		string val = savedValue;

		// If the saved key is not listed, such as "Raid" after talent points drop to 100, nothing
		// matches and the popup value and info text are left as they were.
		for (int i = 0; i < popup.itemData.Count; ++i)
		{
			string key = (string)popup.itemData[i];

			if (key == val)
			{
				popup.value = popup.items[i];
				UpdateInfo(key);
				break;
			}
		}
		EventDelegate.Add(popup.onChange, OnChange);
	}

	void OnDisable () { EventDelegate.Remove(popup.onChange, OnChange); }

	void OnChange ()
	{
		PlayerPrefs.SetString("Desired Instance", (string)popup.data);
		UpdateInfo((string)popup.data); 
	}

	/// <summary>
	/// "Combat" and any unrecognized key take the final branch.
	/// </summary>
	void UpdateInfo (string type)
	{
		if (type == "Heroic")
		{
			text.text = Localization.Get("Heroic Info");
		}
		else if (type == "Raid")
		{
			text.text = Localization.Get("Raid Info");
		}
		else if (type == "Quest" )
		{
			text.text = Localization.Get("Instance Quest") + "\n\n(" + Localization.Get("Instance Note") + ")";
		}

		else if (type == "Battle")
		{
			text.text = Localization.Get("Instance Battle") + "\n\n(" + Localization.Get("Instance Note") + ")";
		}
		else
		{
			text.text = Localization.Get("Instance Combat") + "\n\n(" + Localization.Get("Instance Note") + ")";
		}
	}
}
