/*
 * Holds the in-game window's panels behind a static instance, so other code can open the town,
 * town creation, who list and popup list without a reference. Each static entry point does
 * nothing, or returns false or null, while no window exists.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Generic game window that offers access to most of the in-game interface.
/// </summary>

public class UIGameWindow : MonoBehaviour
{
	static public UIGameWindow instance;

	public UITown town;
	public UICreateTown createTown;
	public UIPanel menu;
	public UIPopupList popup;
	public UIWhoList who;
	public GameObject inventory;
	public UIPanel mapWindow;
    public UIPanel talentWindow;

	static public UIPopupList popupList { get { return (instance != null) ? instance.popup : null; } }

	void Awake () { instance = this; }
	void OnDestroy () { if (instance == this) instance = null; }

	// Update is called once per frame
	void Update ()
	{
		// Escape first drops focus from a text input, then closes the open window, and opens the
		// menu only when neither applies.
		if (menu != null && Input.GetKeyDown(KeyCode.Escape))
        {
            if (UIInput.selection != null) UICamera.selectedObject = null;
            else if (UIWindow.current != null) UIWindow.Close();
            else UIWindow.Show(menu);
        }
	}

	void OnApplicationFocus (bool focus)
	{
	}

    static public void PauseGame ()
    {
        // Opens the menu only while a local TNet server runs with exactly one player and the
        // loaded scene's build index is 2.
        if (instance != null && TNServerInstance.isActive && TNServerInstance.playerCount == 1 && Application.loadedLevel == 2) UIWindow.Show(instance.menu);
    }

    static public bool ShowCreateTown (Vector3 pos, UICreateTown.OnBuildCallback callback)
	{
        if (instance != null && instance.createTown != null)
        {
            return instance.createTown.Show(pos, callback);
        }
        return false;
    }

    static public void ShowTownUI (GameTown town)
    {
        if (instance != null && instance.town != null) instance.town.Show(town);
    }

	/// <summary>
	/// Callable from the component's context menu in the inspector.
	/// </summary>
	[ContextMenu("Show Summary")]
	void ShowSummary ()
	{
		UISummaryScreen.Show();
	}

    static public void ShowWho (int channelID = -1)
    {
        if (instance != null) instance.who.Show(channelID);
    }

    static public void ShowWho (string userName)
    {
        if (instance != null) instance.who.Show(userName);
    }
}
