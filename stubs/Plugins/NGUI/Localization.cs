// Stand-in for NGUI's Localization: keyed strings per language, read from a CSV file.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Localized strings. The CSV's first row is "KEY,Language1,Language2...", each other row "key,text1,text2...".
/// </summary>

static public class Localization
{
	/// <summary>
	/// Returns the bytes of the file at the path (no extension), or null.
	/// </summary>

	public delegate byte[] LoadFunction (string path);

	/// <summary>
	/// Used to load "Localization" when a string is first needed.
	/// </summary>

	static public LoadFunction loadFunction;

	static string[] mLanguages = new string[0];
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static Dictionary<string, Dictionary<string, string>> mSets = new Dictionary<string, Dictionary<string, string>>();
	static Dictionary<string, string> mReplacement = new Dictionary<string, string>();
	static string mLanguage;
	static int mLanguageIndex = 0;
	static bool mLoaded = false;

	/// <summary>
	/// Languages of the loaded file.
	/// </summary>

	static public string[] knownLanguages { get { Load(); return mLanguages; } }

	/// <summary>
	/// Current language (pref "Language", else the file's first). Setting it broadcasts OnLocalize.
	/// </summary>

	static public string language
	{
		get
		{
			Load();
			if (mLanguage == null) SelectLanguage(PlayerPrefs.GetString("Language", (mLanguages.Length > 0) ? mLanguages[0] : "English"));
			return mLanguage;
		}
		set
		{
			Load();
			if (mLanguage == value) return;
			SelectLanguage(value);
			PlayerPrefs.SetString("Language", value);
			UIRoot.Broadcast("OnLocalize");
		}
	}

	static void SelectLanguage (string lang)
	{
		mLanguage = lang;
		mLanguageIndex = System.Array.IndexOf(mLanguages, lang);
		if (mLanguageIndex < 0) mLanguageIndex = 0;
	}

	static void Load ()
	{
		if (mLoaded) return;
		mLoaded = true;
		byte[] bytes = (loadFunction != null) ? loadFunction("Localization") : null;

		if (bytes == null)
		{
			TextAsset ta = Resources.Load("Localization") as TextAsset;
			if (ta != null) bytes = ta.bytes;
		}
		if (bytes != null) LoadCSV(bytes, false);
	}

	/// <summary>
	/// Load a CSV. With merge, its rows are added to (and override) the loaded ones.
	/// </summary>

	static public bool LoadCSV (byte[] bytes, bool merge = false)
	{
		if (bytes == null) return false;
		mLoaded = true;
		ByteReader reader = new ByteReader(bytes);
		BetterList<string> header = reader.ReadCSV();
		if (header == null || header.size < 2) return false;

		if (!merge)
		{
			mDictionary.Clear();
			mLanguages = new string[0];
		}

		// Column of the file -> index among the known languages
		int[] map = new int[header.size];

		for (int i = 1; i < header.size; ++i)
		{
			int idx = System.Array.IndexOf(mLanguages, header[i]);

			if (idx < 0)
			{
				idx = mLanguages.Length;
				System.Array.Resize(ref mLanguages, idx + 1);
				mLanguages[idx] = header[i];
			}
			map[i] = idx;
		}

		for (;;)
		{
			BetterList<string> row = reader.ReadCSV();
			if (row == null) break;
			if (row.size < 2 || string.IsNullOrEmpty(row[0])) continue;

			string[] vals;
			if (!mDictionary.TryGetValue(row[0], out vals)) vals = new string[mLanguages.Length];
			else if (vals.Length < mLanguages.Length) System.Array.Resize(ref vals, mLanguages.Length);

			for (int i = 1; i < row.size && i < map.Length; ++i) vals[map[i]] = row[i];
			mDictionary[row[0]] = vals;
		}

		SelectLanguage(mLanguage ?? PlayerPrefs.GetString("Language", mLanguages[0]));
		return true;
	}

	/// <summary>
	/// Set one string of a language.
	/// </summary>

	static public void Set (string language, string key, string text)
	{
		Dictionary<string, string> set;

		if (!mSets.TryGetValue(language, out set))
		{
			set = new Dictionary<string, string>();
			mSets[language] = set;
		}
		set[key] = text;
	}

	/// <summary>
	/// Use another text for the key until ClearReplacements.
	/// </summary>

	static public void ReplaceKey (string key, string val)
	{
		if (!string.IsNullOrEmpty(val)) mReplacement[key] = val;
		else mReplacement.Remove(key);
	}

	/// <summary>
	/// Drop every replacement.
	/// </summary>

	static public void ClearReplacements () { mReplacement.Clear(); }

	static bool TryGet (string key, out string val)
	{
		if (key == null) { val = null; return false; }
		if (mReplacement.TryGetValue(key, out val)) return true;
		string lang = language;
		Dictionary<string, string> set;
		if (mSets.TryGetValue(lang, out set) && set.TryGetValue(key, out val)) return true;

		string[] vals;

		if (mDictionary.TryGetValue(key, out vals))
		{
			val = (mLanguageIndex < vals.Length) ? vals[mLanguageIndex] : null;
			if (string.IsNullOrEmpty(val) && vals.Length > 0) val = vals[0];
			if (val != null) return true;
		}
		val = null;
		return false;
	}

	/// <summary>
	/// Whether the key has a string.
	/// </summary>

	static public bool Exists (string key) { string val; return TryGet(key, out val); }

	/// <summary>
	/// The string for the key, or the key itself when there is none.
	/// </summary>

	static public string Get (string key)
	{
		string val;
		return TryGet(key, out val) ? val : key;
	}

	/// <summary>
	/// string.Format of the key's string. When the key is missing, the key followed by the arguments.
	/// </summary>

	static public string Format (string key, params object[] parameters)
	{
		string val;
		if (TryGet(key, out val)) return string.Format(val, parameters);
		return (parameters.Length == 0) ? key : key + " " + string.Join(" ", System.Array.ConvertAll(parameters, p => (p != null) ? p.ToString() : ""));
	}
}
