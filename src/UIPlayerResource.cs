/*
 * Shows the symbol and amount of one resource with N0 grouping, e.g. symbol plus " 12,345".
 * onResourceChanged updates the label only for the matching resource name.
 */
using UnityEngine;

/// <summary>
/// Displays the player's amount of the specified resource on the UI.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerResource : MonoBehaviour
{
	public string resourceName;

	UILabel mLabel;
	string mPrefix;
	bool mStarted = false;

	void Awake () { mLabel = GetComponent<UILabel>(); }

	void OnEnable ()
	{
		mPrefix = GameTools.GetResourceSymbol(resourceName);
		// Unity calls Start only once, so each re-enable after the first calls it by hand to
		// refresh the text.
		if (mStarted) Start();
		MyPlayer.onResourceChanged += OnChange;
	}

	void Start ()
	{
		mStarted = true;
		mLabel.text = mPrefix + " " + MyPlayer.GetResource(resourceName).ToString("N0");
	}

	void OnDisable () { MyPlayer.onResourceChanged -= OnChange; }

	void OnChange (string name, int val)
	{
		if (name == resourceName) mLabel.text = mPrefix + " " + val.ToString("N0");
	}

	void OnTooltip (bool show)
	{
		if (show)
		{
			UIGameTooltip.Show("Item - Crates", Color.white,
				Localization.Get(resourceName), Localization.Get("Resource"),
				Localization.Get(resourceName + " Info"), null);
		}
		else UIGameTooltip.Hide();
	}
}
