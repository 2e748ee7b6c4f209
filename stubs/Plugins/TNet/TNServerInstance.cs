// Stand-in for TNet's TNServerInstance: the game server in this process. No sockets are opened;
// it keeps the server options, the saved remote calls of each channel and the admin list.
using System.IO;
using TNet;

/// <summary>
/// The server hosted by this process.
/// </summary>

public class TNServerInstance
{
	/// <summary>
	/// A remote call kept by the server for players who join the channel later.
	/// </summary>

	internal class SavedRFC
	{
		public uint uid;
		public int id;
		public string name;
		public object[] args;
	}

	static bool mActive = false;
	static bool mLocal = false;
	static DataNode mOptions = new DataNode("Options");
	static System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedRFC>> mSaved =
		new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedRFC>>();

	/// <summary>Whether the server is running.</summary>
	static public bool isActive { get { return mActive; } }

	/// <summary>Whether the server was started for this machine only (no open port).</summary>
	static public bool isLocal { get { return mActive && mLocal; } }

	/// <summary>Number of connected players.</summary>
	static public int playerCount { get { return (mActive && TNManager.isConnected) ? 1 : 0; } }

	/// <summary>The server's options (one child per option).</summary>
	static internal DataNode options { get { return mOptions; } }

	/// <summary>
	/// Start a local server that saves to the specified file; its options are restored from that file.
	/// </summary>

	static public bool Start (string fileName)
	{
		return Start(0, 0, fileName, false, true);
	}

	/// <summary>
	/// Start a server on the specified port (nothing listens here).
	/// </summary>

	static public bool Start (int tcpPort) { return Start(tcpPort, 0, null, false, false); }

	/// <summary>
	/// Start a server on the specified ports (nothing listens here).
	/// </summary>

	static public bool Start (int tcpPort, int udpPort) { return Start(tcpPort, udpPort, null, false, false); }

	/// <summary>
	/// Start a server on the specified ports that saves to the specified file.
	/// </summary>

	static public bool Start (int tcpPort, int udpPort, string fileName, bool openPort)
	{
		return Start(tcpPort, udpPort, fileName, openPort, false);
	}

	static bool Start (int tcpPort, int udpPort, string fileName, bool openPort, bool local)
	{
		Stop();
		mActive = true;
		mLocal = local;
		mOptions = new DataNode("Options");
		mSaved.Clear();

		if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
		{
			DataNode data = DataNode.Read(File.ReadAllBytes(fileName));
			DataNode opt = (data != null) ? data.GetChild("Options") : null;
			if (opt != null) mOptions = opt;
		}
		return true;
	}

	/// <summary>
	/// Stop the server (its options are dropped), disconnecting this player if connected.
	/// </summary>

	static public void Stop ()
	{
		if (!mActive) return;
		if (TNManager.isConnected) TNManager.Disconnect();
		mActive = false;
		mLocal = false;
		mOptions = new DataNode("Options");
		mSaved.Clear();
	}

	/// <summary>
	/// Save the server's state (its options) to the specified file.
	/// </summary>

	static public void SaveTo (string fileName)
	{
		if (!mActive || string.IsNullOrEmpty(fileName)) return;
		DataNode root = new DataNode("Server");
		root.children.Add(mOptions.Clone());
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		root.Write(bw, false);
		bw.Flush();
		Tools.WriteFile(fileName, ms.ToArray());
	}

	/// <summary>
	/// Whether the key is in the server's admin list (Documents/ServerConfig/admin.txt).
	/// </summary>

	static internal bool IsAdminKey (string key)
	{
		if (!mActive || string.IsNullOrEmpty(key)) return false;
		string path = Tools.GetDocumentsPath("ServerConfig/admin.txt");
		if (!File.Exists(path)) return false;
		foreach (string line in File.ReadAllLines(path)) if (line.Trim() == key) return true;
		return false;
	}

	/// <summary>
	/// Saved calls of the channel (created on demand).
	/// </summary>

	static internal System.Collections.Generic.List<SavedRFC> GetSaved (int channelID)
	{
		System.Collections.Generic.List<SavedRFC> list;

		if (!mSaved.TryGetValue(channelID, out list))
		{
			list = new System.Collections.Generic.List<SavedRFC>();
			mSaved[channelID] = list;
		}
		return list;
	}

	/// <summary>
	/// Keep the call for the channel, replacing an earlier one to the same object and function.
	/// </summary>

	static internal void Save (int channelID, uint uid, int id, string name, object[] args)
	{
		System.Collections.Generic.List<SavedRFC> list = GetSaved(channelID);
		list.RemoveAll(delegate (SavedRFC r) { return r.uid == uid && r.id == id && r.name == name; });
		SavedRFC s = new SavedRFC();
		s.uid = uid;
		s.id = id;
		s.name = name;
		s.args = args;
		list.Add(s);
	}

	/// <summary>
	/// Forget the saved calls of the object, or of the whole channel when uid is 0.
	/// </summary>

	static internal void Forget (int channelID, uint uid)
	{
		if (uid == 0) mSaved.Remove(channelID);
		else GetSaved(channelID).RemoveAll(delegate (SavedRFC r) { return r.uid == uid; });
	}
}
