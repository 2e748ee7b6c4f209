// Stand-in for UnityEngine.Resources and TextAsset: registered prefabs, else text files in the Resources folder next to the program.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
/// <summary>A text or binary data file.</summary>
public class TextAsset : Object
{
	byte[] mBytes;

	public TextAsset () { mBytes = new byte[0]; }
	internal TextAsset (string name, byte[] bytes) { this.name = name; mBytes = bytes; }

	/// <summary>Raw contents.</summary>
	public byte[] bytes { get { return mBytes; } }

	/// <summary>Contents as UTF-8 text.</summary>
	public string text { get { return Encoding.UTF8.GetString(mBytes); } }

	public override string ToString () { return text; }
}

/// <summary>Loads assets by resource path.</summary>
public class Resources
{
	static readonly string[] mExtensions = { ".txt", ".csv", ".bytes", ".xml", ".json" };

	/// <summary>A prefab registered under the path, else a TextAsset from Resources/&lt;path&gt;.(txt|csv|bytes|xml|json), else null.</summary>
	static public Object Load (string path)
	{
		Object o;
		if (Engine.mPrefabs.TryGetValue(path, out o) && o) return o;
		string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

		foreach (string ext in mExtensions)
		{
			string file = Path.Combine(root, path + ext);
			if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
		}
		return null;
	}

	/// <summary>As Load(path), null unless of the type.</summary>
	static public Object Load (string path, Type type)
	{
		Object o = Load(path);
		if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
		return (o != null && type.IsInstanceOfType(o)) ? o : null;
	}

	static public T Load<T> (string path) where T : Object { return Load(path, typeof(T)) as T; }

	/// <summary>Nothing to unload.</summary>
	static public AsyncOperation UnloadUnusedAssets () { return new AsyncOperation(); }
}

/// <summary>A finished background operation.</summary>
public class AsyncOperation : YieldInstruction
{
	public bool isDone { get { return true; } }
	public float progress { get { return 1f; } }
	public bool allowSceneActivation { get; set; } = true;
}
}
