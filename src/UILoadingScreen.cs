using UnityEngine;

/// <summary>
/// Full-screen loading screen with a text and a progress bar. It's shown when a region is being
/// joined and stays up, across the level load, until the zone has been built (ZoneCreator hides it).
/// The state is static so that the new scene's loading screen carries on where the old one left off.
/// </summary>

public class UILoadingScreen : MonoBehaviour
{
	static UILoadingScreen mInst;
	static bool mVisible = false;
	static string mText = "";
	static float mProgress = 0f;

	/// <summary>
	/// Object holding the screen's visible part, active only while the screen is shown.
	/// </summary>

	public GameObject content;
	public UILabel label;
	public UIProgressBar progressBar;

	/// <summary>
	/// Whether the loading screen is up. The game waits for it to go away before acting.
	/// </summary>

	static public bool isVisible { get { return mVisible; } }

	void Awake ()
	{
		mInst = this;
		Apply();
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Match the widgets to the current state.
	/// </summary>

	void Apply ()
	{
		if (mVisible)
		{
			if (label != null) label.text = mText;
			if (progressBar != null) progressBar.value = mProgress;
		}
		content.SetActive(mVisible);
	}

	/// <summary>
	/// Show the loading screen with the specified text and progress (0 to 1).
	/// </summary>

	static public void Show (string text, float progress)
	{
		mVisible = true;
		mText = text;
		mProgress = progress;
		if (mInst != null) mInst.Apply();
	}

	/// <summary>
	/// Show the loading screen with the text of the specified localization key.
	/// </summary>

	static public void ShowLocalized (string key, float progress = 0f) { Show(Localization.Get(key), progress); }

	/// <summary>
	/// Hide the loading screen.
	/// </summary>

	static public void Hide ()
	{
		mVisible = false;
		if (mInst != null) mInst.Apply();
	}
}
