using UnityEngine;

/// <summary>
/// Row of the mod list: shows a mod and enables or disables it with its toggle.
/// This is where a mod gets enabled, before the enabled mods are loaded.
/// </summary>

public class UIModItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel versionLabel;
	public UIToggle toggle;

	[System.NonSerialized] GlobalManager.Mod mMod;

	/// <summary>
	/// Show the specified mod.
	/// </summary>

	internal void SetMod (GlobalManager.Mod mod)
	{
		mMod = mod;
		nameLabel.text = mod.name;
		if (versionLabel != null) versionLabel.text = mod.version.ToString();
		toggle.value = mod.isEnabled;
		EventDelegate.Set(toggle.onChange, OnToggle);
	}

	/// <summary>
	/// The toggle changed: enable or disable the mod.
	/// </summary>

	void OnToggle ()
	{
		if (mMod != null) mMod.isEnabled = toggle.value;
	}
}
