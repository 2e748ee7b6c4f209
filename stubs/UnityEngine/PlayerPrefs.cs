// Stand-in for UnityEngine.PlayerPrefs: typed key/value preferences kept in a file under the data path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
/// <summary>Preferences persisted in &lt;persistentDataPath&gt;/PlayerPrefs.txt (one "type key value" line each, tab-separated).</summary>
public class PlayerPrefs
{
	static Dictionary<string, object> mData;
	static bool mDirty = false;

	/// <summary>
	/// This stub keeps values in a tab-separated text file under persistentDataPath, whereas Unity
	/// keeps PlayerPrefs in platform storage, such as the registry on Windows or a plist file on
	/// macOS.
	/// </summary>
	static string path { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

	static string Escape (string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

	static string Unescape (string s)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];
			if (c == '\\' && i + 1 < s.Length)
			{
				c = s[++i];
				c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	static Dictionary<string, object> data
	{
		get
		{
			if (mData != null) return mData;
			mData = new Dictionary<string, object>();
			if (!File.Exists(path)) return mData;

			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), val = Unescape(parts[2]);
				if (parts[0] == "i") mData[key] = int.Parse(val, CultureInfo.InvariantCulture);
				else if (parts[0] == "f") mData[key] = float.Parse(val, CultureInfo.InvariantCulture);
				else mData[key] = val;
			}
			return mData;
		}
	}

	static T Get<T> (string key, T def)
	{
		object o;
		return (data.TryGetValue(key, out o) && o is T) ? (T)o : def;
	}

	static void Set (string key, object val)
	{
		data[key] = val;
		mDirty = true;
	}

	static public int GetInt (string key, int defaultValue = 0) { return Get(key, defaultValue); }
	static public float GetFloat (string key, float defaultValue = 0f) { return Get(key, defaultValue); }
	static public string GetString (string key, string defaultValue = "") { return Get(key, defaultValue); }
	static public void SetInt (string key, int value) { Set(key, value); }
	static public void SetFloat (string key, float value) { Set(key, value); }
	static public void SetString (string key, string value) { Set(key, value ?? ""); }
	static public bool HasKey (string key) { return data.ContainsKey(key); }

	static public void DeleteKey (string key)
	{
		if (data.Remove(key)) mDirty = true;
	}

	static public void DeleteAll ()
	{
		data.Clear();
		mDirty = true;
	}

	/// <summary>Write the file now.</summary>
	static public void Save ()
	{
		if (mData == null) return;
		var sb = new StringBuilder();

		foreach (var p in mData)
		{
			string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
			string val = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
			sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(val)).Append('\n');
		}
		File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
		mDirty = false;
	}

	/// <summary>Write the file if something changed (end of each frame).</summary>
	internal static void Flush () { if (mDirty) Save(); }

	/// <summary>Write pending changes, then forget the cached values (read again from the file on next use).</summary>
	internal static void Reset ()
	{
		Flush();
		mData = null;
		mDirty = false;
	}
}
}
