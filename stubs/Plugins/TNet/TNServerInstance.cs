// Stand-in for TNet's TNServerInstance: the game server in this process. No sockets are opened;
// it keeps the server options, the objects created and the saved remote calls of each channel, and the admin list.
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

	/// <summary>
	/// A persistent object created in a channel, made again for players who join it later.
	/// </summary>

	internal class SavedObject
	{
		public uint uid;
		public int rccID;
		public string path;
		public object[] args;
	}

	static bool mActive = false;
	static bool mLocal = false;
	static DataNode mOptions = new DataNode("Options");
	static System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedRFC>> mSaved =
		new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedRFC>>();
	static System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedObject>> mObjects =
		new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SavedObject>>();
	static System.Collections.Generic.HashSet<int> mPersistent = new System.Collections.Generic.HashSet<int>();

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
			if (data != null) LoadChannels(data);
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
		mObjects.Clear();
		mPersistent.Clear();
	}

	/// <summary>
	/// Save the server's state (its options, and the created objects and saved calls of each persistent channel) to the specified file.
	/// </summary>

	static public void SaveTo (string fileName)
	{
		if (!mActive || string.IsNullOrEmpty(fileName)) return;
		DataNode root = new DataNode("Server");
		root.children.Add(mOptions.Clone());
		SaveChannels(root);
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

	static internal System.Collections.Generic.List<SavedRFC> GetSaved (int channelID) { return GetList(mSaved, channelID); }

	/// <summary>
	/// The channel's list in the map (created on demand).
	/// </summary>

	static System.Collections.Generic.List<T> GetList<T> (System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<T>> map, int channelID)
	{
		System.Collections.Generic.List<T> list;

		if (!map.TryGetValue(channelID, out list))
		{
			list = new System.Collections.Generic.List<T>();
			map[channelID] = list;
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
	/// Forget the saved calls and the kept object of that id, or those of the whole channel when uid is 0.
	/// </summary>

	static internal void Forget (int channelID, uint uid)
	{
		if (uid == 0)
		{
			mSaved.Remove(channelID);
			mObjects.Remove(channelID);
		}
		else
		{
			GetSaved(channelID).RemoveAll(delegate (SavedRFC r) { return r.uid == uid; });
			GetObjects(channelID).RemoveAll(delegate (SavedObject o) { return o.uid == uid; });
		}
	}

	/// <summary>
	/// The channel keeps its objects and saved calls in the server's file.
	/// </summary>

	static internal void SetPersistent (int channelID) { mPersistent.Add(channelID); }

	/// <summary>
	/// Persistent objects created in the channel (created on demand).
	/// </summary>

	static internal System.Collections.Generic.List<SavedObject> GetObjects (int channelID) { return GetList(mObjects, channelID); }

	/// <summary>
	/// Keep the object created through the RCC with the arguments, to make it again when the channel is joined.
	/// </summary>

	static internal void Keep (int channelID, uint uid, int rccID, string path, object[] args)
	{
		SavedObject o = new SavedObject();
		o.uid = uid;
		o.rccID = rccID;
		o.path = path;
		o.args = args;
		GetObjects(channelID).Add(o);
	}

	/// <summary>
	/// Write each persistent channel: its objects, and the saved calls of its scene objects and kept objects
	/// (those of the players' own objects go with them).
	/// </summary>

	static void SaveChannels (DataNode root)
	{
		root.AddChild("nextUID", TNManager.nextUID);
		DataNode channels = root.AddChild("Channels");

		foreach (int id in mPersistent)
		{
			DataNode ch = channels.AddChild("Channel", id);
			DataNode objs = ch.AddChild("Objects");
			System.Collections.Generic.HashSet<uint> kept = new System.Collections.Generic.HashSet<uint>();

			foreach (SavedObject o in GetObjects(id))
			{
				DataNode n = objs.AddChild(o.path, o.args);
				n.AddChild("uid", o.uid);
				n.AddChild("rcc", o.rccID);
				kept.Add(o.uid);
			}

			DataNode rfcs = ch.AddChild("RFCs");

			foreach (SavedRFC r in GetSaved(id))
			{
				if (r.uid >= TNManager.firstUID && !kept.Contains(r.uid)) continue;
				DataNode n = rfcs.AddChild(r.name ?? "", r.args);
				n.AddChild("uid", r.uid);
				n.AddChild("id", r.id);
			}
		}
	}

	/// <summary>
	/// Read the persistent channels written by SaveChannels.
	/// </summary>

	static void LoadChannels (DataNode data)
	{
		DataNode channels = data.GetChild("Channels");
		if (channels == null) return;
		TNManager.nextUID = data.GetChild<uint>("nextUID", TNManager.nextUID);

		foreach (DataNode ch in channels.children)
		{
			int id = ch.Get<int>();
			mPersistent.Add(id);
			DataNode objs = ch.GetChild("Objects");
			DataNode rfcs = ch.GetChild("RFCs");

			if (objs != null) foreach (DataNode n in objs.children)
				Keep(id, n.GetChild<uint>("uid"), n.GetChild<int>("rcc"), n.name, n.value as object[]);

			if (rfcs != null) foreach (DataNode n in rfcs.children)
				Save(id, n.GetChild<uint>("uid"), n.GetChild<int>("id"), n.name.Length > 0 ? n.name : null, n.value as object[]);
		}
	}
}
