/*
 * Fills a resolution popup and applies saved screen settings. Awake lists the modes and lets a
 * "-res" command-line argument overwrite the saved prefs. It then calls Load, which applies the
 * prefs and shows the current screen in the controls. Save writes the chosen mode and full-screen
 * flag back to prefs and applies them if they differ from the current screen.
 */
using UnityEngine;

/// <summary>
/// Resolution selection list.
/// </summary>

public class UIResolutionSelection : MonoBehaviour
{
	static public UIResolutionSelection instance;

	public UIPopupList resolutionList;
	public UIToggle fullScreenToggle;

	void Awake ()
	{
		instance = this;

		if (resolutionList != null)
		{
			resolutionList.Clear();
			Resolution[] resolutions = Screen.resolutions;

			// The resolution list has a lot of duplicates, such as 1920x1080, 1920x1080@50Hz, 1920x1080@60Hz.
			// Find the highest refresh rate and skip everything below it.
			int maxHz = 0;

			for (int i = 0; i < resolutions.Length; ++i)
			{
				Resolution res = resolutions[i];
				if (res.refreshRate > maxHz) maxHz = res.refreshRate;
			}

			for (int i = 0; i < resolutions.Length; ++i)
			{
				Resolution res = resolutions[i];
				// A size offered only at lower refresh rates is dropped entirely.
				if (res.refreshRate < maxHz) continue;
				if (res.width < 1280) continue; // UI is designed for no less than 720p
				if (res.height < 720) continue;
				resolutionList.AddItem(res.width + " x " + res.height, res);
			}
		}

		string[] args = System.Environment.GetCommandLineArgs();

		if (args != null)
		{
			for (int i = 0; i < args.Length; ++i)
			{
				string val = args[i];

				if (val == "-res" && i + 1 < args.Length)
				{
					// Accepts "WIDTHxHEIGHT" or "WIDTHxHEIGHTxFULL"; for example, "1600x900x0"
					// saves 1600, 900 and windowed. A part that fails to parse is stored as 0,
					// because TryParse overwrites the default on failure.
					string[] vals = args[i + 1].Split('x');

					if (vals.Length == 2)
					{
						int x = 1920;
						int y = 1080;
						int.TryParse(vals[0], out x);
						int.TryParse(vals[1], out y);

						PlayerPrefs.SetInt("Screen Width", x);
						PlayerPrefs.SetInt("Screen Height", y);
						PlayerPrefs.SetInt("FullScreen", 1);
					}
					else if (vals.Length == 3)
					{
						int x = 1920;
						int y = 1080;
						int full = 1;

						int.TryParse(vals[0], out x);
						int.TryParse(vals[1], out y);
						int.TryParse(vals[2], out full);

						PlayerPrefs.SetInt("Screen Width", x);
						PlayerPrefs.SetInt("Screen Height", y);
						PlayerPrefs.SetInt("FullScreen", full);
					}
				}
			}
		}

		// Load the last saved value
		Load();
	}

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Load the settings from prefs.
	/// </summary>

	public void Load ()
	{
		int width = PlayerPrefs.GetInt("Screen Width", Screen.width);
		int height = PlayerPrefs.GetInt("Screen Height", Screen.height);
		bool full = PlayerPrefs.GetInt("FullScreen", Screen.fullScreen ? 1 : 0) == 1;

		// In windowed mode, only a change of the full-screen flag triggers SetResolution; a saved
		// size that differs from the window is applied only in full screen.
		if (full != Screen.fullScreen || (full && (width != Screen.width || height != Screen.height)))
		{
			Screen.SetResolution(width, height, full);
		}

		// The value is built in the same "W x H" form as the list items, so it selects the
		// matching entry.
		if (resolutionList != null) resolutionList.value = Screen.width + " x " + Screen.height;
		if (fullScreenToggle != null) fullScreenToggle.value = Screen.fullScreen;
	}

	/// <summary>
	/// Save the settings in prefs.
	/// </summary>

	public void Save ()
	{
		if (resolutionList != null)
		{
			bool full = fullScreenToggle.value;
			int width = Screen.width, height = Screen.height;

			// With no selected item, the current screen size is kept and only the full-screen flag
			// can change.
			if (resolutionList.data != null)
			{
				Resolution res = (Resolution)resolutionList.data;
				width = res.width;
				height = res.height;
			}

			PlayerPrefs.SetInt("Screen Width", width);
			PlayerPrefs.SetInt("Screen Height", height);
			PlayerPrefs.SetInt("FullScreen", full ? 1 : 0);

			if (full != Screen.fullScreen || width != Screen.width || height != Screen.height)
			{
				Screen.SetResolution(width, height, full);
			}
		}
	}
}
