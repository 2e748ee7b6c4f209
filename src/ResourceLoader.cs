using UnityEngine;
using TNet;

/// <summary>
/// Loads files by resource path from the server's uploaded files, the documents folder and the Resources folder.
/// </summary>

static public class ResourceLoader
{
	static System.Collections.Generic.Dictionary<string, byte[]> mServerFiles = new System.Collections.Generic.Dictionary<string, byte[]>();

	/// <summary>
	/// Load the file: first the server's uploaded copy (fromServer), then the documents folder or the
	/// path itself (fromDocuments), then a text asset in Resources (fromResources). Null if none has it.
	/// </summary>

	static public byte[] LoadBytes (string path, bool fromServer = true, bool fromResources = true, bool fromDocuments = true)
	{
		byte[] bytes = null;

		if (fromServer && TNManager.isConnected && !mServerFiles.TryGetValue(path, out bytes))
		{
			bytes = TNManager.ReadCache(path);
			if (bytes != null) mServerFiles[path] = bytes;
		}

		if (bytes == null && fromDocuments) bytes = Tools.ReadFile(path);

		if (bytes == null && fromResources)
		{
			TextAsset ta = Resources.Load(path) as TextAsset;
			if (ta != null) bytes = ta.bytes;
		}
		return bytes;
	}

	/// <summary>
	/// Forget the server's files (after leaving the server).
	/// </summary>

	static public void Unload () { mServerFiles.Clear(); }

	/// <summary>
	/// Load a texture by path without extension: a PNG file (from the server's files too if fromServer),
	/// else a texture in Resources. If 'reuse' is given, the image is loaded into it.
	/// </summary>

	static public Texture2D LoadTexture (string path, bool fromServer, TextureWrapMode wrap, Texture2D reuse = null)
	{
		mServerFiles.Remove(path + ".png");
		byte[] bytes = LoadBytes(path + ".png", fromServer, false, true);

		if (bytes == null)
		{
			Texture2D res = Resources.Load(path) as Texture2D;
			if (res != null) res.wrapMode = wrap;
			return res;
		}

		Texture2D tex = reuse ?? new Texture2D(2, 2);
		tex.LoadImage(bytes);
		tex.wrapMode = wrap;
		return tex;
	}

	/// <summary>
	/// Upload the local file to the server and list it in the "Uploads" server option, so that players
	/// download it. Returns its contents, or null if the file can't be found.
	/// </summary>

	static public byte[] Upload (string path)
	{
		byte[] bytes = Tools.ReadFile(path);
		if (bytes == null) return null;

		TNManager.SaveFile(path, bytes);
		DataNode uploads = TNManager.GetServerOption("Uploads") ?? new DataNode("Uploads");
		uploads.SetChild(path, UnityTools.GetMD5Hash(bytes));
		TNManager.SetServerOption(uploads);
		return bytes;
	}
}
