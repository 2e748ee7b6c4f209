/*
 * Fills one server row with its player count, name and a country flag, and joins that server on
 * click. The flag code comes from a static per-address cache, then from player prefs, and
 * otherwise from a coroutine. That coroutine queries a web service until it succeeds and stores
 * the code in both places.
 */
using UnityEngine;
using TNet;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Single entry in the server list.
/// </summary>

public class UIServerListEntry : MonoBehaviour
{
	public UILabel players;
	public UILabel serverName;
	public UISprite country;
	public UISprite tash;

	ServerList.Entry mEntry;

	static Dictionary<string, string> mCodes = new Dictionary<string, string>();

	public void Set (ServerList.Entry entry)
	{
		// Stops any lookup started for an earlier entry, since rows are reused for other servers.
		StopCoroutine("GetCountry");

		string addr = entry.externalAddress.Address.ToString();

		mEntry = entry;
		players.text = entry.playerCount.ToString();
		serverName.text = entry.name;
		tash.enabled = addr.StartsWith("203.0.113.10") || addr.StartsWith("203.0.113.20");

		string country;

		if (mCodes.TryGetValue(addr, out country))
		{
			SetCode(country);
			return;
		}
		
		country = PlayerPrefs.GetString(addr);
				
		if (!string.IsNullOrEmpty(country))
		{
			// Prefs hits are copied into the static cache so later rows skip the prefs read.
			mCodes.Add(addr, country);
			SetCode(country);
			return;
		}
		
		this.country.enabled = false;
		StartCoroutine("GetCountry", addr);
	}

	void OnDisable () { StopCoroutine("GetCountry"); }

	IEnumerator GetCountry (string addr)
	{
		// After a failed request, retries every 0.4 to 0.6 seconds until one succeeds or the row
		// is disabled or reassigned.
		for (;;)
		{
			string url = "http://ipinfo.io/" + addr + "/country";
			WWW www = new WWW(url);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				string code = www.text.Trim();
				SetCode(code);
				if (!mCodes.ContainsKey(addr)) mCodes.Add(addr, code);
				PlayerPrefs.SetString(addr, code);
				break;
			}
			yield return new WaitForSeconds(Random.Range(0.4f, 0.6f));
		}
	}

	void SetCode (string code)
	{
		if (string.IsNullOrEmpty(code))
		{
			code = "??";
			country.enabled = false;
		}
		else
		{
			country.spriteName = code;
			country.enabled = true;
		}
	}

	/// <summary>
	/// Click event: Join the specified game.
	/// </summary>

	void OnClick ()
	{
		// Clicks wait for the license check and then need online permission; the row connects
		// through its parent list when there is one, otherwise directly.
		if (!Steam.licenseCheckDone)
		{
			UIStatusBar.Show("Please wait...");
		}
		else if (GameConfig.canPlayOnline)
		{
			UIStatusBar.ShowLocalized("Connecting");
			Steam.SetPublicStatus("Playing on a public server", mEntry.externalAddress);
			UIServerList list = NGUITools.FindInParents<UIServerList>(gameObject);
			if (list != null) list.ConnectTo(mEntry);
			else TNManager.Connect(mEntry.externalAddress, mEntry.internalAddress);
		}
		else
		{
			UIStatusBar.ShowLocalized("Permissions");
		}
	}
}
