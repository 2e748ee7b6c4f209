// Stand-in for NGUI's UIToggle: a checkbox or, with a group, a radio button.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggle. Setting value runs onChange with current set; a toggle in a group turns the others off.
/// </summary>

public class UIToggle : MonoBehaviour
{
	/// <summary>
	/// Enabled toggles.
	/// </summary>

	static public BetterList<UIToggle> list = new BetterList<UIToggle>();

	/// <summary>
	/// Toggle whose onChange is running.
	/// </summary>

	static public UIToggle current;

	/// <summary>
	/// Radio group (0 for none).
	/// </summary>

	public int group = 0;

	/// <summary>
	/// State applied in Start.
	/// </summary>

	public bool startsActive = false;

	/// <summary>
	/// Run when the state changes.
	/// </summary>

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = false;
	bool mStarted = false;

	/// <summary>
	/// State. Before Start it sets startsActive; in a group it cannot be turned off directly.
	/// </summary>

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value) Set(value);
		}
	}

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void Start ()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick ()
	{
		if (enabled && UICamera.currentTouchID != -2) value = !value;
	}

	void Set (bool state)
	{
		if (!mStarted)
		{
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;

		if (state && group != 0)
		{
			for (int i = 0; i < list.size; ++i)
			{
				UIToggle tg = list[i];
				if (tg != this && tg.group == group) tg.Set(false);
			}
		}

		mIsActive = state;

		UIToggle old = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = old;
	}
}
