using UnityEngine;
using TNet;

/// <summary>
/// One window panel open at a time, with a history of the panels it replaced.
/// Showing a panel hides the current one and remembers it, so GoBack can return to it.
/// </summary>

static public class UIWindow
{
	/// <summary>
	/// Sounds played when a window is shown or hidden (set by GameAudio).
	/// </summary>

	static public AudioClip showSound;
	static public AudioClip hideSound;

	static UIPanel mCurrent;
	static List<UIPanel> mHistory = new List<UIPanel>();

	/// <summary>
	/// Window that is currently open, or null when none is.
	/// </summary>

	static public UIPanel current { get { return mCurrent; } }

	/// <summary>
	/// Show the specified window, hiding the current one and adding it to the history.
	/// </summary>

	static public void Show (UIPanel panel)
	{
		if (panel == null) return;

		if (mCurrent != panel)
		{
			if (mCurrent != null)
			{
				mCurrent.gameObject.SetActive(false);
				mHistory.Remove(mCurrent);
				mHistory.Add(mCurrent);
			}

			mHistory.Remove(panel);
			mCurrent = panel;
		}
		else if (panel.gameObject.activeSelf) return;

		panel.gameObject.SetActive(true);
		NGUITools.PlaySound(showSound);
	}

	/// <summary>
	/// Hide the specified window. If it's the current one, the previous window comes back.
	/// </summary>

	static public void Hide (UIPanel panel)
	{
		if (panel == null) return;
		if (mCurrent == panel) GoBack(true);
		else
		{
			mHistory.Remove(panel);
			panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Go back to the previous window, or close the current one if there is none.
	/// </summary>

	static public void GoBack (bool playSound)
	{
		if (mCurrent != null)
		{
			mCurrent.gameObject.SetActive(false);
			if (playSound) NGUITools.PlaySound(hideSound);
		}

		mCurrent = null;

		// Panels destroyed since (with their scene) are skipped
		while (mHistory.size > 0)
		{
			UIPanel p = mHistory.Pop();

			if (p != null)
			{
				mCurrent = p;
				p.gameObject.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// Close the current window and clear the history.
	/// </summary>

	static public void Close ()
	{
		if (mCurrent != null)
		{
			mCurrent.gameObject.SetActive(false);
			NGUITools.PlaySound(hideSound);
		}
		mCurrent = null;
		mHistory.Clear();
	}

	/// <summary>
	/// Close the window that contains the specified object. A panel opened without
	/// UIWindow is simply hidden.
	/// </summary>

	static public void Close (GameObject go)
	{
		UIPanel first = null;

		for (Transform t = (go != null) ? go.transform : null; t != null; t = t.parent)
		{
			UIPanel p = t.GetComponent<UIPanel>();
			if (p == null) continue;

			if (p == mCurrent)
			{
				Close();
				return;
			}

			if (mHistory.Contains(p))
			{
				Hide(p);
				return;
			}
			if (first == null) first = p;
		}
		if (first != null) first.gameObject.SetActive(false);
	}
}
