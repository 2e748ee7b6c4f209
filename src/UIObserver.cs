/*
 * Shows observer controls while the local player is observing or dead, with a popup for choosing
 * whose view to follow. UpdateList rebuilds the popup every second, and Refresh also rebuilds it
 * on player join, leave and channel join. Choosing an entry sets GameObserver.player or
 * GameObserver.ship and the label text. Update toggles the root only when visibility changes and
 * re-fits the envelope whenever the label text changes.
 */
using UnityEngine;

/// <summary>
/// Observe a selection of alive ships.
/// </summary>

public class UIObserver : MonoBehaviour
{
	public static UIObserver instance;
	public GameObject root;
	public UIPopupList popup;
	public UILabel label;
	public EnvelopContent envelop;
	public UIButton leaveButton;

	/// <summary>
	/// Last applied visibility, compared each frame so the root is toggled only on a change.
	/// </summary>
	bool mIsVisible = false;
	/// <summary>
	/// Label text; reset to "Random" whenever no player is picked.
	/// </summary>
	string mSelection = "Random";

	void Awake ()
	{
		instance = this;
		InvokeRepeating("UpdateList", 0.001f, 1f);
	}

	void OnDestroy () { instance = null; }

	void OnNetworkPlayerJoin (TNet.Player p) { Refresh(); }
	void OnNetworkPlayerLeave (TNet.Player p) { Refresh(); }

	void OnNetworkJoinChannel (bool success, string err)
	{
		Refresh();

		if (popup != null)
			EventDelegate.Set(popup.onChange, OnChooseTarget);

		if (leaveButton != null)
			EventDelegate.Add(leaveButton.onClick, delegate()
			{
				// Leaving observation requires enough talent points in heroic and raid regions
				var type = GameZone.regionType;
				var tp = MyPlayer.talentPoints;

				// Heroic regions need 25 TP and raid regions 65, e.g. 30 TP in a raid prints the
				// 65 requirement; other region types leave observation freely.
				if (type == GameZone.RegionType.Heroic && tp < 25)
				{
					UIGameChat.AddCurrent(Localization.Format("Requires TP Action", 25), Color.yellow);
				}
				else if (type == GameZone.RegionType.Raid && tp < 65)
				{
					UIGameChat.AddCurrent(Localization.Format("Requires TP Action", 65), Color.yellow);
				}
				else MyPlayer.isObserver = false;

			});
	}

	void OnChooseTarget ()
	{
		// Ships with a player carry their GamePlayer, other ships the GameShip, and the Random
		// entry null, which clears both targets.
		var p = UIPopupList.current.data as GamePlayer;

		if (p != null)
		{
			GameObserver.ship = null;
			GameObserver.player = p;
			mSelection = p.name;
		}
		else
		{
			GameObserver.ship = UIPopupList.current.data as GameShip;
			GameObserver.player = null;
			mSelection = "Random";
		}
		Refresh();
	}

	void Update ()
	{
		bool vis = MyPlayer.isObserverOrDead;

		if (mIsVisible != vis)
		{
			mIsVisible = vis;

			if (mIsVisible)
			{
				root.SetActive(true);
				label.text = mSelection;
				envelop.Execute();
			}
			else root.SetActive(false);
		}
		else if (mIsVisible && label.text != mSelection)
		{
			label.text = mSelection;
			envelop.Execute();
		}
	}

	public void Refresh ()
	{
		UpdateList();
		// Calling Update here applies the new label without waiting for the next frame.
		Update();
	}

	void UpdateList ()
	{
		popup.Clear();
		popup.AddItem(Localization.Get("Random"), null);

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			var ship = GameShip.list[i];

			// Only existing, active ships are listed, after the Random entry that is always first.
			if (ship && ship.isActive)
				popup.AddItem(ship.name, (ship.player != null) ? ship.player : (object)ship);
		}
	}
}
