/*
 * Lists online users in a grid. The Show methods set a channel or username filter and open the
 * panel. OnEnable clears the grid and sends a who request, and each reply calls AddWhoListEntry to
 * add or update a row. OnDisable unhooks the callback and clears the rows again.
 */
using UnityEngine;

/// <summary>
/// Window that lists the connected users.
/// </summary>

public class UIWhoList : MonoBehaviour
{
	public GameObject rowPrefab;
	public UIScrollView scrollview;
	public UIGrid grid;
	[System.NonSerialized] string mUsername;
	/// <summary>
	/// -1 means no channel filter; each Show overload resets the other filter, so only one filter
	/// is ever set.
	/// </summary>
	[System.NonSerialized] int mChannelID = -1;

	/// <summary>
	/// Show who is online on all channels.
	/// </summary>

	[ContextMenu("Show who's online")]
	public void ShowWhoAll ()
	{
		if (UICamera.currentTouchID != -2)
		{
			UICamera.selectedObject = null;
			mUsername = null;
			mChannelID = -1;
			var p = GetComponent<UIPanel>();

			if (UIWindow.current == p) UIWindow.Hide(p);
			else UIWindow.Show(p);
		}
	}

	/// <summary>
	/// Show who is on the specified channel.
	/// </summary>

	public void Show (int channelID = -1)
	{
		mUsername = null;
		mChannelID = channelID;

		var p = GetComponent<UIPanel>();

		// The panel is already current, so OnEnable would not run again; calling it directly
		// clears the grid and re-requests with the new filter.
		if (UIWindow.current == p) OnEnable();
		else UIWindow.Show(p);
	}

	/// <summary>
	/// Show who is online for the specified user.
	/// </summary>

	public void Show (string username)
	{
		mChannelID = -1;
		mUsername = username;

		var p = GetComponent<UIPanel>();

		if (UIWindow.current == p) OnEnable();
		else UIWindow.Show(p);
	}

	void OnEnable ()
	{
		NGUITools.DestroyChildren(grid.transform);
		GameChat.onWho = AddWhoListEntry;
		GameChat.SendWho(mChannelID, mUsername);
	}

	void OnDisable ()
	{
		GameChat.onWho = null;
		NGUITools.DestroyChildren(grid.transform);
	}

	/// <summary>
	/// Add a new entry to the who list.
	/// </summary>

	void AddWhoListEntry (string name, int faction, int level, int spec, int region, int ping, int version, bool obs, bool afk, GameZone.RegionType type)
	{
		var trans = grid.transform;
		// A child already found under this name is reused; otherwise a new row is added and the
		// grid laid out again.
		var child = trans.FindChild(name);

		if (child == null)
		{
			var go = NGUITools.AddChild(grid.gameObject, rowPrefab);
			go.name = name;
			child = go.transform;
			grid.Reposition();
		}

		// Non-admins get region -1 for players of other factions when alwaysAtWar is set.
		if (!TNManager.isAdmin && GameConfig.alwaysAtWar && faction != MyPlayer.savedFaction)
			region = -1;

		var row = child.GetComponent<UIWhoListItem>();

		// The row number shown is the grid's current child count.
		row.Set(trans.childCount, name, faction, level, spec, region, ping, version, obs, afk, type);
		scrollview.RestrictWithinBounds(true);
	}
}
