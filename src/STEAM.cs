/*
 * Answers every Steam query locally with fixed values, so callers can keep their Steam calls
 * unchanged while Steam reports itself inactive. Identity comes from the device and platform.
 * Integer and float stats go through PlayerPrefs, so IncrementStat, GetInt and SetInt share one
 * store. Achievement, file, workshop and item calls do nothing or report failure. Calls that take
 * a ResultCallback invoke it synchronously, before they return.
 */
using UnityEngine;
using System.Net;

/// <summary>
/// Steam integration stub used when Steam is not available. Stats are kept in the player preferences.
/// </summary>

public class Steam : MonoBehaviour
{
	static string mAutoConnectString;

	static public bool isActive	{ get { return false; } }
	/// <summary>
	/// The ID comes from the device, so every user on the same machine gets the same value.
	/// </summary>
	static public string steamID { get { return SystemInfo.deviceUniqueIdentifier; } }
	/// <summary>
	/// This is the RuntimePlatform enum name, such as "WindowsPlayer", not a person's name.
	/// </summary>
	static public string username { get { return Application.platform.ToString(); } }

	static string mCountry = null;

	/// <summary>
	/// The first read caches an empty string, so later reads never return null.
	/// </summary>
	static public string countryCode
	{
		get
		{
			if (mCountry == null)
			{
				mCountry = string.Empty;
			}
			return mCountry;
		}
	}

	/// <summary>
	/// Null or empty URLs are ignored instead of being passed to Application.OpenURL.
	/// </summary>
	static public void OpenURL (string url) { if (!string.IsNullOrEmpty(url)) Application.OpenURL(url); }

	static public bool isKnownHacker { get { return false; } }
	static public bool allowOnlinePlay {  get { return true; } }
	static public bool isVACBanned { get { return false; } }
	static public bool licenseCheckDone { get { return true; } }
	static public bool license { get { return true; } }
	static public bool hasValidLicense { get { return true; } }
	static public bool isPrivate { get { return true; } }

	internal static string GetFriendName (string steamID) { return null; }
	internal static string autoConnectString { get { return mAutoConnectString; } }
	internal static int currentDownloads { get { return 0; } }
	internal static float downloadProgress { get { return 1f; } }

	/// <summary>
	/// GetInt defaults to 0, so the first call on a missing key stores and returns 1; a later call
	/// on a stored 4 returns 5.
	/// </summary>
	static internal int IncrementStat (string name, bool sync = true)
	{
		int newValue = GetInt(name) + 1;
		SetInt(name, newValue, sync);
		return newValue;
	}

	static internal int GetInt (string name, int val = 0) { return PlayerPrefs.GetInt(name, val); }
	static internal float GetFloat (string name, float val = 0f) { return PlayerPrefs.GetFloat(name, val); }

	/// <summary>
	/// The sync flag has no effect here; values are only written through PlayerPrefs.
	/// </summary>
	static internal void SetInt (string name, int val, bool sync = true) { PlayerPrefs.SetInt(name, val); }
	static internal void SetFloat (string name, float val, bool sync = true) { PlayerPrefs.SetFloat(name, val); }

	static internal bool UnlockAchievement (string name, bool sync = true) { return false; }

	static internal void ShowAchievementProgress (string name, int current, int max, bool sync = true) { }

	static internal void ClearAchievement (string name) { }

	static internal void SyncStatsAndAchievements () { }

	static internal bool GetAchievement (string name) { return false; }

	static internal void ShowOverlay (string type = "Friends") { }


	/// <summary>
	/// Every file call reports nothing stored: saving fails, HasFile is false, and reads and
	/// listings return null.
	/// </summary>
	static internal bool SaveFile (string filename, byte[] bytes) { return false; }

	static internal bool HasFile (string filename) { return false; }

	static internal byte[] ReadFile (string filename)
	{
		return null;
	}

	static internal void DeleteFile (string filename) { }

	static internal string[] GetFiles () { return null; }

	internal static void SetPublicStatus (string status, IPEndPoint address = null) { }

	public delegate void ResultCallback (bool success, string errMsg);

	static internal bool isUploadInProgress { get { return false; } }
	static internal float workshopUploadPercent { get { return 1f; } }

	/// <summary>
	/// Returns false with both counts at zero, matching isUploadInProgress being false.
	/// </summary>
	static internal bool GetWorkshopUploadProgress (out int current, out int total)
	{
		current = 0;
		total = 0;
		return false;
	}

	/// <summary>
	/// A null callback is allowed; a non-null one receives failure at once, with a message that
	/// differs from the other overload's.
	/// </summary>
	static internal void UploadToWorkshop (string modName, ResultCallback callback)
	{
		if (callback != null) callback(false, "Steam is not active");
	}

	static internal void UploadToWorkshop (string path, string title, string details, string previewFile, string[] tags, string note, ulong fileID, ResultCallback callback)
	{
		if (callback != null) callback(false, "Steam is not available");
	}

	static internal int subscribedItemCount { get { return 0; } }

	static internal ulong[] GetSubscribedItems () { return null; }

	static internal uint GetItemState (ulong fileID) { return 0; }

	static internal string GetItemPath (ulong fileID) { return null; }

	static internal void DownloadItem (ulong fileID, ResultCallback callback, bool force = false)
	{
		if (callback != null) callback(false, "Steam is not available");
	}

	static internal float GetItemDownloadProgress (ulong fileID) { return 1f; }

	static internal void SubscribeItem (ulong fileID) { }

	static internal void UnsubscribeItem (ulong fileID) { }

	static internal void DownloadAllItems (bool force = false) { }
}
