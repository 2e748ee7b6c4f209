/*
 * Runs one map icon, created and placed by UIGameMap, which calls UpdateSprite every map tick.
 * UpdateSprite tints the icon with its unit's faction colour, plays a scale and colour tween when
 * the icon first appears or its faction changes, clamps its size, and adds or removes a selection
 * ring. Mouse events sent to the icon drive interaction: a click picks a respawn town, opens a
 * Set/Unset/Send popup, or toggles the target. A hover builds a tooltip whose text depends on
 * whether the unit is the player's ship, a town or a building.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Attached to the icons that pop up on the game map.
/// </summary>

[RequireComponent(typeof(UISprite))]
[AddComponentMenu("Map/Game Map Icon")]
public class UIGameMapIcon : MonoBehaviour
{
	[System.NonSerializedAttribute] public GameUnit unit;
	/// <summary>
	/// -1 means no colour has been applied yet; after the first UpdateSprite it holds the faction
	/// whose colour the sprite shows.
	/// </summary>
	[System.NonSerializedAttribute] public int factionID = -1;
	[System.NonSerializedAttribute] public bool isValid = false;
	[System.NonSerializedAttribute] public bool isNew = true;
	[System.NonSerializedAttribute] public UILabel label;
	[System.NonSerializedAttribute] public UISprite sprite;

	/// <summary>
	/// Shared by every icon, so "You" is localized only once.
	/// </summary>
	static string mYou = null;

	UISprite mSelection;

	public void UpdateSprite (int width, int height, bool highlight)
	{
		bool me = (unit == MyPlayer.ship);
		bool isShip = (unit is GameShip);

		// Non-ships are darkened to 65% (a red channel of 1.0 becomes 0.65), and the player's own
		// ship is blended halfway to white (0.2 becomes 0.6).
		Color c = GameConfig.GetFactionColor(unit.factionID);

		if (!isShip)
		{
			c.r *= 0.65f;
			c.g *= 0.65f;
			c.b *= 0.65f;
		}
		else if (me)
		{
			c = Color.Lerp(c, Color.white, 0.5f);
		}

		// On the first call the colour is set directly, and an icon drawn for the first time pops
		// in from three times its size over half a second, unless it is the player's own ship.
		if (factionID == -1)
		{
			factionID = unit.factionID;
			if (sprite == null) sprite = GetComponent<UISprite>();
			sprite.color = c;

			if (isNew && !me)
			{
				TweenScale tw = TweenScale.Begin(gameObject, 0.5f, Vector3.one);
				tw.from = Vector3.one * 3f;
				tw.method = UITweener.Method.EaseOut;
			}
		}
		else if (factionID != unit.factionID)
		{
			// When the unit switches faction, both the scale pop and a colour fade to the new
			// faction colour play.
			factionID = unit.factionID;

			TweenScale tsc = TweenScale.Begin(gameObject, 0.5f, Vector3.one);
			tsc.from = Vector3.one * 3f;
			tsc.method = UITweener.Method.EaseOut;

			TweenColor tc = TweenColor.Begin(gameObject, 0.5f, c);
			tc.method = UITweener.Method.EaseOut;
		}

		// MakePixelPerfect restores the atlas size on every call, so the clamp below is reapplied
		// each tick rather than compounding.
		sprite.MakePixelPerfect();

		// Clamp the sprite to the maximum allowed dimensions (the player's own ship is left as-is).
		if (!me && sprite != null && width > 0 && height > 0)
		{
			// If either side is over the limit, both sides are forced to the limit, so a 48x40
			// sprite with a 30x30 limit becomes 30x30.
			if (sprite.width > width ||
				sprite.height > height)
			{
				sprite.width = width;
				sprite.height = height;
			}
		}

		if (highlight)
		{
			if (mSelection == null)
			{
				// The ring is a child widget at depth 16.
				mSelection = NGUITools.AddWidget<UISprite>(gameObject, 16);
				mSelection.atlas = sprite.atlas;
				mSelection.spriteName = "Map Icon - Selection";
				mSelection.name = "Selection";
				mSelection.color = new Color32(234, 206, 151, 255);
			}

			mSelection.MakePixelPerfect();

			if (width > 0 && height > 0)
			{
				// The ring shrinks by the same factor as the icon: an atlas width of 48 shown at
				// 30 gives a ratio of 0.625, so a 64-pixel ring becomes 40.
				float ratio = (float)sprite.width / sprite.GetAtlasSprite().width;

				mSelection.width = Mathf.RoundToInt(mSelection.width * ratio);
				mSelection.height = Mathf.RoundToInt(mSelection.height * ratio);
			}
		}
		else if (mSelection != null)
		{
			Destroy(mSelection.gameObject);
			mSelection = null;
		}

		if (label != null)
		{
			if (mYou == null) mYou = Localization.Get("You");
			label.text = me ? mYou : unit.name;
		}
	}

	void OnClick ()
	{
		GameShip ship = MyPlayer.ship;

		// Clicking on a town while not at sea chooses it as the respawn point
		if (unit is GameTown && MyPlayer.respawnTown != unit)
		{
			if (ship == null || !ship.isActive)
			{
				GameTown town = unit as GameTown;
				GameConfig.Reaction reaction = MyPlayer.GetReaction(unit);

				if (reaction != GameConfig.Reaction.Hostile)
				{
					NGUITools.PlaySound(GameAudio.instance.tap);
					MyPlayer.respawnTown = town;
					MyPlayer.target = null;
				}
				else
				{
					NGUITools.PlaySound(GameAudio.instance.error);
				}
				return;
			}
		}

		// When a popup list exists, the choice is made in OnPopup; the direct target toggle below
		// only runs when there is no popup list.
		if (ShowPopup()) return;

		if (MyPlayer.target == unit)
		{
			MyPlayer.target = null;
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else
		{
			MyPlayer.target = unit;
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
	}

	bool ShowPopup ()
	{
		UIPopupList popup = UIGameWindow.popupList;
		if (popup == null) return false;

		NGUITools.PlaySound(GameAudio.instance.tap);

		popup.Clear();

		GameShip ship = MyPlayer.ship;

		if (ship != null && ship.followerCount > 0)
		{
			popup.AddItem(Localization.Get("Send follower"), "Send");
		}

		if (MyPlayer.target != unit)
		{
			popup.AddItem(Localization.Get("Set Target"), "Set");
		}
		else
		{
			popup.AddItem(Localization.Get("Unset Target"), "Unset");
		}

		if (popup.items.Count > 0)
		{
			// OnPopup is set as the popup's change handler each time the popup opens, so the
			// choice applies to the icon that opened it.
			EventDelegate.Set(popup.onChange, OnPopup);
			popup.Show();
			UIGameTooltip.Hide();
			return true;
		}
		return false;
	}

	void OnPopup ()
	{
		// The popup can outlive the icon's unit, so a destroyed unit ends the handler.
		if (!unit) return;

		// The data strings match the keys given to AddItem in ShowPopup.
		string result = UIPopupList.current.data as string;

		if (result == "Set")
		{
			MyPlayer.target = unit;
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else if (result == "Unset")
		{
			MyPlayer.target = null;
			NGUITools.PlaySound(GameAudio.instance.tap);
		}
		else if (result == "Send")
		{
			UIProTip.Hide(22, true);

			GameShip myShip = MyPlayer.ship;

			if (myShip && myShip.isActive)
			{
				// Destination is either the town's respawn position, or the unit's own position
				GameTown town = unit as GameTown;
				// Towns send the follower to their respawn position rather than the town's own
				// position.
				Vector3 dest = (town != null) ? town.respawnPos : unit.position;

				// First follower gets sent to the destination
				GameShip follower = myShip.firstFollower;

				if (follower != null)
				{
					// A random number from GameConfig.random.Range(3) is appended to the
					// "Understood" key, which varies the follower's reply.
					follower.AddHudText("Understood" + GameConfig.random.Range(3), Color.white, 3f, true);
					follower.GetComponent<AIShip>().NavigateTo(dest, 0);
					GameTools.PlaySound(GameAudio.instance.dismiss, 1f, 1f, follower.position, false, 128);
					UIWindow.Close();
					return;
				}
			}
			
			// Play errors on error
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("No followers");
		}
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			int faction = unit.factionID;
			GameShip ship = MyPlayer.ship;

			// The player's own ship gets a fixed green-flag tooltip and skips the reaction logic.
			if (unit == ship)
			{
				UIGameTooltip.Show("Skill - Green Flag", GameConfig.GetFactionColor(faction), unit.name, Localization.Get("You"), null, null, false);
				return;
			}

			GameConfig.Reaction reaction = MyPlayer.GetReaction(unit);
			string reactText = Localization.Get(reaction.ToString());

			string header = null;
			string body = string.Empty;

			if (unit is GameTown)
			{
				GameTown town = unit as GameTown;
				int size = town.townSize;
				int maxSize = town.maxSize;

				// A town at its maximum size shows its faction and size, and a growing town shows
				// its size, maximum and tasks needed, e.g. 3, 5 and the task count.
				if (size == maxSize)
				{
					header = string.Format(Localization.Get("Town Info"), Localization.Get("Fac" + town.factionID), size);
				}
				else
				{
					header = string.Format(Localization.Get("Town Info 2"), size, maxSize, town.tasksNeeded);
				}

				// Abundance and shortage lists are shown only for towns that are not hostile, and
				// each list is included only if it has at least one resource with a positive
				// count.
				if (MyPlayer.GetReaction(town) != GameConfig.Reaction.Hostile)
				{
					List<TownResource> prod = town.production;
					List<TownResource> dem = town.demand;

					bool first = true;

					foreach (TownResource res in prod)
					{
						if (res.count > 0)
						{
							if (first)
							{
								first = false;
								body = "[u]" + Localization.Get("Abundance") + "[/u]:\n";
							}
							else body += "\n";

							if (res.count == 1)
							{
								body += "- " + Localization.Get(res.name);
							}
							else
							{
								body += "- " + Localization.Get(res.name) + " (x" + res.count + ")";
							}
						}
					}

					if (!first) body += "\n\n";
					first = true;

					foreach (TownResource res in dem)
					{
						if (res.count > 0)
						{
							if (first)
							{
								first = false;
								body += "[u]" + Localization.Get("Shortage") + "[/u]:\n";
							}
							else body += "\n";

							if (res.count == 1)
							{
								body += "- " + Localization.Get(res.name);
							}
							else
							{
								body += "- " + Localization.Get(res.name) + " (x" + res.count + ")";
							}

							PlayerItem item = MyPlayer.FindShipmentItem(res.name);

							if (item != null)
							{
								// A shortage the player holds a shipment item for is marked with
								// three asterisks.
								body += " ***";
							}
						}
					}

					if (MyPlayer.respawnTown == town)
					{
						body += "\n\n" + Localization.Get("Respawn Info");
					}
				}
			}
			else if (unit is GameBuilding)
			{
				GameBuilding building = unit as GameBuilding;
				header = string.Format(Localization.Get(unit.unitType + " Info"), reactText);

				if (building.secondaryHealth < 1f)
				{
					// A building still under construction shows its construction percentage
					// (secondaryHealth 0.42 shows 42), and a finished one shows its health
					// percentage.
					body = string.Format(Localization.Get("Construction Stat"), Mathf.RoundToInt(building.secondaryHealth * 100f));
				}
				else
				{
					body = string.Format(Localization.Get("Condition Stat"), Mathf.RoundToInt(building.health * 100f));
				}
			}
			else
			{
				header = string.Format(Localization.Get(unit.unitType + " Info"), reactText);
			}

			if (unit.isMyQuestUnit)
			{
				body += "\n\n";
				body += Localization.Get("Quest target");
				// Trim removes the leading blank lines added just above when the body was empty,
				// as for plain ships.
				body = body.Trim();
			}

			// Figure out the flag
			string flag = "Skill - Green Flag";

			// Hostile units get a black flag, neutral ones a yellow flag, and all other reactions
			// keep the green flag.
			if (reaction == GameConfig.Reaction.Hostile) flag = "Skill - Black Flag";
			else if (reaction == GameConfig.Reaction.Neutral) flag = "Skill - Yellow Flag";

			UIGameTooltip.Show(flag, GameConfig.GetFactionColor(faction), unit.name, header, body, null, false);
		}
		else UIGameTooltip.Hide();
	}
}
