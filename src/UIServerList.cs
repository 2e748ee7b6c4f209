/*
 * Shows the lobby's known public servers as a grid of entry rows while enabled. Enabling registers
 * OnChange with the lobby client, turns the client on and clears old rows. Each change sorts the
 * list, filters entries by name, reuses existing rows by index, and creates or destroys rows to
 * match. Clicking a row calls ConnectTo, which fades in the background and connects 0.2 seconds
 * later.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Displays the list of known public servers.
/// </summary>

public class UIServerList : MonoBehaviour
{
	public TNLobbyClient client;
	public UIGrid grid;
	public GameObject prefab;
	public UILabel noServersLabel;
	public GameObject background;

	[System.NonSerialized] TNet.ServerList.Entry mConnectTo;

	void OnEnable ()
	{
		TNLobbyClient.onChange = OnChange;
		client.enabled = true;
		noServersLabel.enabled = true;
		noServersLabel.text = Localization.Get("Connecting");
		NGUITools.DestroyChildren(grid.transform);
	}

	void OnDisable () { client.enabled = false; }

	/// <summary>
	/// Update the visible list of servers.
	/// </summary>

	void OnChange ()
	{
		var trans = grid.transform;

		// The shared list stays locked while it is sorted, filtered and drawn, because entries are
		// removed from it directly.
		lock (TNLobbyClient.knownServers.list)
		{
			var list = TNLobbyClient.knownServers;

			if (list.list.size == 0)
			{
				noServersLabel.text = Localization.Get("No servers");
				noServersLabel.enabled = true;
			}
			else
			{
				noServersLabel.enabled = false;
			}

			list.SortByPlayers();

			for (int i = 0; i < list.list.size; )
			{
				TNet.ServerList.Entry ent = list.list[i];

				// Entries whose names contain any listed word, ignoring case, are removed from the
				// shared list without advancing the index.
				if (ent.name.IndexOf("fuck", System.StringComparison.OrdinalIgnoreCase) != -1) { list.list.RemoveAt(i); continue; }
				if (ent.name.IndexOf("bitch", System.StringComparison.OrdinalIgnoreCase) != -1) { list.list.RemoveAt(i); continue; }
				if (ent.name.IndexOf("nigger", System.StringComparison.OrdinalIgnoreCase) != -1) { list.list.RemoveAt(i); continue; }
				if (ent.name.IndexOf("cunt", System.StringComparison.OrdinalIgnoreCase) != -1) { list.list.RemoveAt(i); continue; }
				if (ent.name.IndexOf("shit", System.StringComparison.OrdinalIgnoreCase) != -1) { list.list.RemoveAt(i); continue; }

				// Names containing one of these three fragments are kept only when the external
				// address starts with one of the two listed prefixes.
				if (ent.name.IndexOf("arenmook", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					string addr = ent.externalAddress.Address.ToString();
					if (!addr.StartsWith("203.0.113.10") && !addr.StartsWith("203.0.113.2")) { list.list.RemoveAt(i); continue; }
				}

				if (ent.name.IndexOf("aren mook", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					string addr = ent.externalAddress.Address.ToString();
					if (!addr.StartsWith("203.0.113.10") && !addr.StartsWith("203.0.113.2")) { list.list.RemoveAt(i); continue; }
				}

				if (ent.name.IndexOf("drararix", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					string addr = ent.externalAddress.Address.ToString();
					if (!addr.StartsWith("203.0.113.10") && !addr.StartsWith("203.0.113.2")) { list.list.RemoveAt(i); continue; }
				}

				// Rows are reused by position, so row i is refilled with entry i, and a new row is
				// created only past the existing children; only a row newly created for index 0
				// starts selected for key navigation.
				if (trans.childCount > i)
				{
					UIServerListEntry row = trans.GetChild(i).GetComponent<UIServerListEntry>();
					row.Set(ent);
				}
				else
				{
					GameObject go = NGUITools.AddChild(grid.gameObject, prefab);
					UIServerListEntry row = go.GetComponent<UIServerListEntry>();
					if (i == 0) row.GetComponent<UIKeyNavigation>().startsSelected = true;
					row.Set(ent);
				}
				++i;
			}

			// Destroy extra entries
			for (int i = trans.childCount; i > list.list.size;)
			{
				NGUITools.Destroy(trans.GetChild(--i).gameObject);
			}
		}
		grid.Reposition();
	}

	public void ConnectTo (TNet.ServerList.Entry ent)
	{
		mConnectTo = ent;
		TweenAlpha.Begin(background, 0.2f, 1f).delay = 0f;
		// Repeated clicks restart the delay, so only the last chosen server is connected to.
		CancelInvoke("ConnectToContinue");
		Invoke("ConnectToContinue", 0.2f);
	}

	void ConnectToContinue () { GlobalManager.instance.ConnectTo(mConnectTo); }

	/// <summary>
	/// Called after the network connection attempt completes.
	/// </summary>

	void OnNetworkConnect (bool success, string msg)
	{
		if (!success) UIStatusBar.Show(msg);
	}
}
