/*
 * Play button that is enabled only while canPlay holds and that travels to UIZoneInfo.chosenZoneID
 * when clicked. The static Refresh acts on the most recently awakened instance and runs on enable
 * and on each GameWorld.onMapChanged while enabled. FastTravel checks the pirate, combat and
 * download conditions again before it saves the new region and starts the trip.
 */
using UnityEngine;

/// <summary>
/// Play button that travels to the chosen zone when allowed.
/// </summary>

public class UIPlayButton : MonoBehaviour
{
	static UIPlayButton mInst;
	public UIPanel transitionPanel;

	void Awake ()
	{
		mInst = this;
		collider.enabled = false;
	}

	void OnDestroy () { mInst = null; }

	void OnEnable ()
	{
		GameWorld.onMapChanged += Refresh;
		Refresh();
	}

	void OnDisable ()
	{
		GameWorld.onMapChanged -= Refresh;
	}

	/// <summary>
	/// Rejects the current channel, IDs above 10000 and unknown zones; a return to the player's own
	/// region passes without a faction check, e.g. region 5 and zone 5.
	/// </summary>
	static public bool canPlay
	{
		get
		{
			var zoneID = UIZoneInfo.chosenZoneID;

			if (TNManager.channelID == zoneID)  return false;
			if (zoneID > 10000) return false;

			var zone = GameWorld.GetZone(zoneID, false);
			if (zone == null) return false;

			var regionID = MyPlayer.regionID;
			if (regionID == -1 && zoneID == -1) return false;
			if (regionID == zoneID) return true;

			// Verify that the player has a valid faction assignment
			int faction = MyPlayer.savedFaction;
			// An unsaved faction (-1) falls back to the chosen one, and anything below 1 blocks
			// play.
			if (faction == -1) faction = UIZoneInfo.chosenFaction;
			if (faction < 1) return false;

			// A player with no region yet depends on whether the faction is playable; otherwise
			// the fast-travel rules decide.
			if (regionID == -1)
			{
				var info = GameConfig.GetFaction(faction);
				return WorldData.IsPlayable(info, faction);
			}
			return MyPlayer.CanFastTravelTo(zoneID);
		}
	}

	static public void Refresh ()
	{
		if (mInst != null) mInst.GetComponent<UIButton>().isEnabled = canPlay;
	}

	void OnClick ()
	{
		if (canPlay)
		{
			FastTravel();
		}
	}

	void FastTravel ()
	{
		bool inWorld = (Application.loadedLevelName == "3. Procedural");

		// Piracy and fast traveling: Bad combination
		if (MyPlayer.activeFaction == 0 && inWorld && GameWorld.GetZone(MyPlayer.regionID, false) != null)
		{
			// Refused when the active faction is 0 and the player is inside a known zone of the
			// procedural scene.
			UIStatusBar.ShowLocalized("FT pirate");
			UIWindow.Close();
		}
		else if (MyPlayer.ownedShip != null && MyPlayer.ownedShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			UIWindow.Close();
		}
		else if (GlobalManager.instance.isDownloadingFiles)
		{
			UIStatusBar.ShowLocalized("Downloading");
		}
		else
		{
			if (MyPlayer.factionID == -1) MyPlayer.factionID = UIZoneInfo.chosenFaction;

			// Nothing happens for the current zone; region and respawn data are saved only when
			// the region actually changes.
			if (UIZoneInfo.chosenZoneID != GameZone.id)
			{
				GameWorld.isLocked = true;

				if (MyPlayer.regionID != UIZoneInfo.chosenZoneID)
				{
					MyPlayer.regionID = UIZoneInfo.chosenZoneID;
					MyPlayer.ClearRespawnInfo();
					MyPlayer.Sync();
					MyPlayer.Save(true);
				}

				if (inWorld) UIProTip.Hide(19);

				// The button and its panel are disabled so the trip cannot start twice while
				// loading.
				collider.enabled = false;
				GetComponentInParent<UIPanel>().gameObject.SetActive(false);
				MyPlayer.isObserver = false;
				MyPlayer.TravelTo(MyPlayer.regionID, GameZone.RegionType.World);
				UILoadingScreen.ShowLocalized("Loading", 0f);
			}
		}
	}
}
