/*
 * Waits for workshop downloads to finish, then registers each subscribed item that has an info.txt
 * as a mod and lists the mods in a grid, or goes straight on when none are found. The first Start
 * in a process sets the close button to call Done, clears the grid and polls UpdateProgress. Later
 * instances call Done from Awake, because the static mInitDone flag stays set. Done shows the main
 * or auto-connect panel, loads the enabled mods and activates the enableWhenDone objects.
 */
using UnityEngine;
using TNet;

/// <summary>
/// List of mods installed by the user.
/// </summary>

public class UIModList : MonoBehaviour
{
	public static UIModList instance;
	public UIPanel modMenu;
	public UIPanel mainMenu;
	public UIPanel autoConnect;
	public GameObject rowPrefab;
	public UIGrid grid;
	public UIButton closeButton;
	public GameObject[] enableWhenDone;
	/// <summary>
	/// Static, so it outlives scene reloads; once the first Start sets it, every later instance
	/// skips the mod screen.
	/// </summary>
	static bool mInitDone = false;

	public void Done ()
	{
		instance = this;

		// A non-empty autoConnectString sends the player to the auto-connect panel instead of the
		// main menu.
		UIPanel p = string.IsNullOrEmpty(Steam.autoConnectString) ? mainMenu : autoConnect;
		UIWindow.Show(p);
		GlobalManager.LoadEnabledMods();

		for (int i = 0; i < enableWhenDone.Length; ++i)
			enableWhenDone[i].SetActive(true);

		UIStatusBar.Hide(false);
	}

	void Awake () { if (mInitDone) Done(); }
	void OnDestroy () { instance = null; }

	void Start ()
	{
		if (!mInitDone)
		{
			mInitDone = true;
			EventDelegate.Set(closeButton.onClick, Done);
			NGUITools.DestroyChildren(grid.transform);
			// Polls every 0.1 s, and the tiny initial delay makes the first check run almost at
			// once.
			InvokeRepeating("UpdateProgress", 0.001f, 0.1f);
		}
	}

	void UpdateProgress ()
	{
		var progress = Steam.downloadProgress;

		// The list is built only when no downloads remain; until then progress is shown, e.g.
		// 0.437 becomes "Downloading 44%".
		if (Steam.currentDownloads == 0)
		{
			CancelInvoke("UpdateProgress");

			var list = Steam.GetSubscribedItems();

			if (list != null)
			{
				for (int i = 0; i < list.Length; ++i)
				{
					var id = list[i];
					var dir = Steam.GetItemPath(id);
					var node = DataNode.Read(dir + "/info.txt", false);

					if (node != null)
					{
						// The item ID is stored as fileID before the node's value goes to AddMod;
						// the title falls back to the ID's text.
						node.SetChild("fileID", id);
						GlobalManager.AddMod(node.GetChild<string>("title", id.ToString()), dir, node.Get<int>());
					}
				}
			}

			// With no mods at all the list is skipped and Done runs at once.
			if (GlobalManager.availableMods.size != 0)
			{
				for (int i = 0; i < GlobalManager.availableMods.size; ++i)
				{
					var mod = GlobalManager.availableMods[i];
					var go = NGUITools.AddChild(grid.gameObject, rowPrefab);
					var item = go.GetComponent<UIModItem>();
					item.SetMod(mod);
				}

				grid.Reposition();
				UIWindow.Show(modMenu);
				UIStatusBar.Hide(true);
			}
			else Done();
		}
		else UIStatusBar.Show(Localization.Get("Downloading") + " " + Mathf.RoundToInt(progress * 100f) + "%");
	}
}
