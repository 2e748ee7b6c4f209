// Stand-in for the HUD Text plug-in's HUDText: floating text lines above a unit, kept for a while.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floating HUD text. Each added line stays for its stay time plus a one-second fade.
/// </summary>

public class HUDText : MonoBehaviour
{
	/// <summary>
	/// One line.
	/// </summary>

	public class Entry
	{
		public string text;
		public Color color;
		public float expires;
	}

	/// <summary>
	/// Time a line takes to fade after its stay time.
	/// </summary>

	public const float fadeTime = 1f;

	List<Entry> mList = new List<Entry>();

	/// <summary>
	/// Whether any line is showing.
	/// </summary>

	public bool isVisible { get { return mList.Count != 0; } }

	/// <summary>
	/// Lines showing, oldest first.
	/// </summary>

	public List<Entry> entries { get { return mList; } }

	/// <summary>
	/// Add a line (the object's text) that stays for the time before fading.
	/// </summary>

	public void Add (object obj, Color c, float stayDuration = 0f)
	{
		if (!enabled || obj == null) return;
		Entry ent = new Entry();
		ent.text = obj.ToString();
		ent.color = c;
		ent.expires = Time.time + stayDuration + fadeTime;
		mList.Add(ent);
	}

	/// <summary>
	/// Add the localized string of the key, in white.
	/// </summary>

	public void AddLocalized (string key) { Add(Localization.Get(key), Color.white, 0f); }

	/// <summary>
	/// Add the localized string of the key.
	/// </summary>

	public void AddLocalized (string key, Color c, float stayDuration = 0f) { Add(Localization.Get(key), c, stayDuration); }

	void OnDisable () { mList.Clear(); }

	void Update ()
	{
		float time = Time.time;
		for (int i = mList.Count; i > 0; )
			if (mList[--i].expires < time) mList.RemoveAt(i);
	}
}
