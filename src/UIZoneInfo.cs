/*
 * Each world map zone button registers itself in a static list while enabled and reacts to NGUI
 * hover, press, drag, click and scroll events on its ZoneData. UIEditWorldMap.stage picks the
 * mode. At 0, a click picks a start zone through Choose. At 1, a press toggles a zone's blocked
 * state and a drag paints that state. At 2, a click reassigns faction ownership. ShowInfo writes
 * the region text on the map, and edits end in GameWorld.onMapChanged or GameWorld.Sync, which are
 * refused while GameWorld.isLocked.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Regional info script. Attached to the world map zone buttons.
/// </summary>

public class UIZoneInfo : MonoBehaviour
{
	/// <summary>
	/// Holds all enabled buttons; OnClick searches it for the button of a faction's home zone.
	/// </summary>
	static TNet.List<UIZoneInfo> mList = new TNet.List<UIZoneInfo>();
	/// <summary>
	/// The blocked value set by the last press; OnDragOver copies it to each zone dragged over, so
	/// one drag paints a uniform state.
	/// </summary>
	static bool mPaintBlocked = false;

	// Selection variables
	static public int chosenFaction = -1;
	static public int chosenZoneID = -1;
	[System.NonSerialized] public ZoneData zone;

	[System.NonSerialized] public UIWorldMap map;
	[System.NonSerialized] public GameObject button;
	[System.NonSerialized] public UISprite highlight;
	[System.NonSerialized] public UISprite player;

	/// <summary>
	/// Needs fast travel to the zone. On channel 10000 with factionID -1, it also needs a nonzero
	/// dominant player faction that exists and is playable.
	/// </summary>
	bool canBeChosen
	{
		get
		{
			if (zone != null && MyPlayer.CanFastTravelTo(zone.id))
			{
				if (TNManager.channelID == 10000 && MyPlayer.factionID == -1)
				{
					int f = zone.dominantPlayerFaction;
					if (f == 0) return false;
					DataNode faction = GameConfig.GetFaction(f);
					if (faction == null) return false;
					if (!WorldData.IsPlayable(faction, f)) return false;
				}
				return true;
			}
			return false;
		}
	}

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); }

	void OnHover (bool isOver)
	{
		// Blocked zones show info only when they contain towns.
		if (isOver && zone != null && (!zone.isBlocked || zone.townCount > 0))
		{
			ShowInfo();
		}
		else
		{
			map.ResetRegionInfo();
		}
	}

	void OnPress (bool isPressed)
	{
		if (isPressed && zone != null && UIEditWorldMap.stage == 1 && !GameWorld.isLocked)
		{
			zone.isBlocked = !zone.isBlocked;
			mPaintBlocked = zone.isBlocked;
			GameWorld.onMapChanged();
		}
	}

	void OnDragOver ()
	{
		if (GameWorld.isLocked) return;

		if (UIEditWorldMap.stage == 1 && zone != null)
		{
			zone.isBlocked = mPaintBlocked;
			GameWorld.onMapChanged();
		}
	}

	void OnClick ()
	{
		if (zone != null) ShowInfo();

		if (zone == null)
		{
			NGUITools.PlaySound(map.errorSound);
		}
		else if (UIEditWorldMap.stage == 0)
		{
			int dominantFaction = zone.dominantPlayerFaction;

			// A player with no saved faction who clicks a zone held by a player faction gets that
			// faction's home zone chosen instead; if no home button is found, the error sound
			// plays.
			if (MyPlayer.savedFaction == -1 && dominantFaction > 0)
			{
				// Select the dominant faction's home zone when clicked on
				int zoneID = GameWorld.worldMap.GetFactionHome(dominantFaction);

				if (zoneID > -1)
				{
					for (int i = 0; i < mList.size; ++i)
					{
						if (mList[i].zone.id == zoneID)
						{
							mList[i].Choose();
							// On a controller, focus moves to the accept button once a zone is
							// chosen.
							if (UIPlayButton.canPlay && UICamera.currentScheme == UICamera.ControlScheme.Controller &&
								UIWorldMap.instance != null && UIWorldMap.instance.acceptButton != null)
								UICamera.hoveredObject = UIWorldMap.instance.acceptButton;
							return;
						}
					}
				}
				NGUITools.PlaySound(map.errorSound);
			}
			else
			{
				Choose();
			}

			if (UIPlayButton.canPlay && UICamera.currentScheme == UICamera.ControlScheme.Controller &&
				UIWorldMap.instance != null && UIWorldMap.instance.acceptButton != null)
				UICamera.hoveredObject = UIWorldMap.instance.acceptButton;
		}
		else
		{
			if (GameWorld.isLocked)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else if (UIEditWorldMap.stage == 2)
			{
				if (!zone.isBlocked)
				{
					int dominantFaction = zone.dominantPlayerFaction;

					// A zone with a dominant player faction loses that faction across every zone,
					// gets factions[0] set to 8, and GrowFactions runs.
					if (dominantFaction != 0)
					{
						for (int i = 0; i < GameWorld.zones.Length; ++i)
						{
							GameWorld.zones[i].factions[dominantFaction] = 0;
						}
						zone.factions[0] = 8;
						GameWorld.worldMap.GrowFactions();

						GameWorld.Sync();
						NGUITools.PlaySound(GameAudio.instance.tap);
					}
					else
					{
						bool foundFree = false;
						int faction = 1;

						// Finds the lowest faction index from 1 that is absent from every zone.
						// For example, if 1 and 2 are in use and 3 is not, it stops at 3; if every
						// index is in use, foundFree stays false and the error sound plays.
						while (faction < GameConfig.factions.children.size)
						{
							bool found = false;

							for (int i = 0; i < GameWorld.zones.Length; ++i)
							{
								if (GameWorld.zones[i].factions[faction] != 0)
								{
									found = true;
									++faction;
									break;
								}
							}

							if (!found)
							{
								foundFree = true;
								break;
							}
						}

						if (foundFree)
						{
							zone.factions[faction] = 8;
							zone.factions[0] = 0;
							GameWorld.worldMap.GrowFactions();

							GameWorld.Sync();
							NGUITools.PlaySound(GameAudio.instance.tap);
						}
						else
						{
							NGUITools.PlaySound(map.errorSound);
						}
					}
				}
				else
				{
					NGUITools.PlaySound(map.errorSound);
				}
			}
		}
	}

	void OnScroll (float delta)
	{
		if (!GameWorld.isLocked)
		{
			// Scroll edits work only on channel 10000.
			if (TNManager.channelID != 10000) return;

			if (delta == 0) return;

			// Guarantee some change
			if (delta < 0 && delta > -1) delta = -1;
			if (delta > 0 && delta < 1) delta = 1;

			// Change the challenge level
			int level = zone.challengeLevel + Mathf.RoundToInt(delta);
			if (level < 0) level = 0;
			if (level > GameConfig.maximumChallengeLevel) level = GameConfig.maximumChallengeLevel;

			zone.challengeLevel = level;
			ShowInfo();

			GameWorld.Sync();
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else NGUITools.PlaySound(GameAudio.instance.error);
	}

	void Choose ()
	{
		// Uses dominantFaction, which can be 0, unlike the dominantPlayerFaction checks in
		// OnClick.
		int faction = zone.dominantFaction;
		chosenZoneID = zone.id;
		chosenFaction = faction;
		DataNode fData = GameConfig.GetFaction(faction);
		
		if (UIWorldMap.instance.factionTitle != null) 
			UIWorldMap.instance.factionTitle.text = Localization.Get(fData.name);

		if (UIWorldMap.instance.factionInfo != null) 
			UIWorldMap.instance.factionInfo.text = Localization.Get(fData.name + " Info");

		UIPlayButton.Refresh();
		// The sound tells whether the choice left the play button enabled after the refresh.
		NGUITools.PlaySound( UIPlayButton.canPlay ? map.clickSound : GameAudio.instance.error );
		UIWorldMap.UpdatePlayerZone();
	}

	/// <summary>
	/// Show information for this zone.
	/// </summary>

	public void ShowInfo ()
	{
		// Temperature
		Vector2 temp = zone.temperature;
		int min = Mathf.RoundToInt(temp.x);
		int max = Mathf.RoundToInt(temp.y);
		string strC = "[sup]o[/sup]C";
		string info = "";

		// Climate type
		info += "* " + Localization.Get("Climate") + ": " + Localization.Get(zone.climate.ToString());
		info += "\n";
		info += "* " + string.Format(Localization.Get("Temperature"), min + strC, max + strC);

		// Faction control
		string control = Localization.Get("FactionControl");
		int total = 0;

		// Shares are taken against the sum of all faction values. For example, values {0, 6, 2}
		// give 75% and 25%, and the zero entry is skipped.
		for (int i = 0; i < zone.factions.Length; ++i) total += zone.factions[i];

		for (int i = 0; i < zone.factions.Length; ++i)
		{
			int amount = zone.factions[i];
			if (amount == 0) continue;
			DataNode faction = GameConfig.GetFaction(i);
			if (faction == null) { Debug.LogError("This shouldn't happen... unable to retrieve the faction #" + i); continue; }

			int percent = (total > 0 ? Mathf.RoundToInt(Mathf.Clamp01((float)amount / total) * 100f) : 0);
			info += "\n";
			info += "* " + string.Format(control, percent, Localization.Get(faction.name));
		}

		// Challenge level
		int neededTalentPoints = GameTools.LevelToTalentPoints(zone.challengeLevel);
		int talentPoints = MyPlayer.talentPoints;

		// The requirement is colored when the player lacks the talent points it needs.
		if (neededTalentPoints > talentPoints)
		{
			string colorCode = "[ff3300]";
			info += "\n* [c]" + colorCode + Localization.Get("Requires") + "[-] (TP) " + colorCode + neededTalentPoints + "[-][/c]";
		}
		else
		{
			info += "\n* " + Localization.Get("Requires") + " [c](TP)[/c] " + neededTalentPoints;
		}

		// Player count
		int count = zone.playerCount;

		// When alwaysAtWar is set, the player count appears only for the zone matching the current
		// channel.
		if (count > 0 && (!GameConfig.alwaysAtWar || zone.id == TNManager.channelID))
		{
			info += "\n* " + Localization.Format(count == 1 ? "X player" : "X players", count);
		}

		// Region being contested
		if (zone.contestedTime > 0f)
		{
			int seconds = Mathf.RoundToInt(zone.contestedTime);
			info += "\n* " + Localization.Format("Contested", GameTools.FormatTime(seconds));
		}

		// If the player is in a ship, let them see if the action for this regin
		if (MyPlayer.ownedShip != null)
		{
			// Choosing a region with a player will disable this info
			if (MyPlayer.savedFaction > 0 && zone.factions[MyPlayer.savedFaction] > 0)
				info += "\n* " + Localization.Get("Can FT");

			// Capture notes appear only outside alwaysAtWar; the player's own dominant zone gets
			// none.
			if (!GameConfig.alwaysAtWar)
			{
				if (zone.dominantFaction == MyPlayer.savedFaction)
				{
					// Player's own zone -- no capture disclaimers
				}
				else if (GameZone.CanCaptureToOwn(zone.id, MyPlayer.savedFaction))
				{
					info += "\n* " + Localization.Get("Can capture");
				}
				else
				{
					info += "\n* " + Localization.Format("Can't capture", Localization.Get("Fac" + MyPlayer.savedFaction));
				}
			}
		}

		map.regionInfo.text = info;
		if (map.regionTitle != null) map.regionTitle.text = Localization.Get("Region") + " #" + zone.id;
	}
}
