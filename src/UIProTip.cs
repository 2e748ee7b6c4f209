using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Displays pro tips, remembering which ones have already been seen.
/// </summary>

public class UIProTip : MonoBehaviour
{
	static UIProTip mInst;

	public UILabel label;
	public UISprite sprite;
	public UIButton closeButton;

	static Dictionary<int, int> mDict = new Dictionary<int, int>();
	bool mVisible = false;
	int mKey = 0;

	void Awake ()
	{
		mInst = this;
		label.alpha = 0f;
		mVisible = false;
		EventDelegate.Set(closeButton.onClick, Close);
	}

	// Internally hide the tip, marking the tip as seen in the process
	void Close ()
	{
		Increment(mKey);
		TweenAlpha.Begin(label.gameObject, 0.2f, 0f);
		mVisible = false;
	}

	void OnDestroy () { mInst = null; }

	/// <summary>
	/// Returns the number of times the tip was displayed.
	/// </summary>

	static int Get (int key)
	{
		int val;

		if (!mDict.TryGetValue(key, out val))
		{
			val = PlayerPrefs.GetInt("ProTip" + key, 0);
			mDict[key] = val;
		}
		return val;
	}

	/// <summary>
	/// Sets the internal count for the tip.
	/// </summary>

	static void Set (int key, int val)
	{
		mDict[key] = val;
		PlayerPrefs.SetInt("ProTip" + key, val);
	}

	/// <summary>
	/// Mark the pro-tip as seen.
	/// </summary>

	static void Increment (int key)
	{
		int val = Get(key);
		if (val == 0) Set(key, ++val);
	}

	/// <summary>
	/// Show the specified tip.
	/// </summary>

	static public void Show (int key, string icon = null, int expected = 0)
	{
		if (GameZone.challengeLevel > 2) return;

		if (mInst != null)
		{
			if (mInst.mVisible && mInst.mKey == key) return;
			int val = Get(key);
			if (val > expected) return;

			var tw = mInst.label.GetComponent<TypewriterEffect>();
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			mInst.mKey = key;
			mInst.sprite.spriteName = icon ?? "Skill - Help";
			mInst.label.text = Localization.Get("ProTip" + key);
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	static public void Show (string text, string icon = null, int expected = 0)
	{
		if (mInst != null)
		{
			if (mInst.mVisible && mInst.label.text == text) return;

			var tw = mInst.label.GetComponent<TypewriterEffect>();
			if (tw != null) tw.Finish();

			mInst.mVisible = true;
			mInst.mKey = -1;
			mInst.sprite.spriteName = icon ?? "Skill - Help";
			mInst.label.text = text;
			mInst.label.ProcessText();
			mInst.label.BroadcastMessage("ResetAndUpdateAnchors");
			if (tw != null) tw.ResetToBeginning();
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 1f);
		}
	}

	static public void ShowKey (string key)
	{
		int index;
		if (int.TryParse(key.Substring(6), out index)) Show(index);
	}

	// Hide the currently visible tip
	static public bool Hide ()
	{
		if (mInst != null && mInst.mVisible)
		{
			mInst.Close();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hide the visible tip, but only if it has the matching key.
	/// </summary>

	static public void Hide (int key, bool permanently = true)
	{
		if (mInst != null && mInst.mVisible && mInst.mKey == key)
		{
			if (permanently) Increment(key);
			TweenAlpha.Begin(mInst.label.gameObject, 0.15f, 0f);
			mInst.mVisible = false;
		}
	}

	static public void HideKey (string key, bool permanently = true)
	{
		int index;
		if (int.TryParse(key.Substring(6), out index)) Hide(index, permanently);
	}
}
