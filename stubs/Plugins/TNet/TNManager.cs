// Stand-in for TNet's TNManager: the network manager. One process hosts and plays: connecting to this
// machine reaches TNServerInstance in-process; any other address fails without opening a socket.
// Requests answer on the next frame (through this component's Update) once Create() has made it.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using TNet;

/// <summary>
/// Network manager: connection, channels, players, server options, object creation and files.
/// </summary>

public class TNManager : MonoBehaviour
{
	static TNManager mInstance;
	static GameClient mClient;
	static Player mPlayer = new Player();
	static TNet.List<Player> mPlayers = new TNet.List<Player>();
	static bool mConnected = false;
	static bool mInChannel = false;
	static bool mJoining = false;
	static bool mAdmin = false;
	static int mChannelID = 0;
	static int mObjectOwner = -1;
	const uint mFirstUID = 16777216;
	static uint mNextUID = mFirstUID;
	static uint mRestoreUID = 0;
	static System.Collections.Generic.Dictionary<int, MethodInfo> mRCCs = new System.Collections.Generic.Dictionary<int, MethodInfo>();
	static System.Collections.Generic.List<Action> mQueue = new System.Collections.Generic.List<Action>();
	static GameObject mLoadMarker;
	static bool mLoading = false;
	static MemoryStream mSendStream;

	/// <summary>Called with each object made by Create/CreateEx.</summary>
	static public Action<GameObject> onObjectCreated;

	/// <summary>Called when a player's data is synchronized.</summary>
	static public Action<Player> onPlayerSync;

	#region State

	/// <summary>The client (exists once Create() has run).</summary>
	static public GameClient client { get { return (mInstance != null) ? mClient : null; } }

	/// <summary>Whether connected to a server.</summary>
	static public bool isConnected { get { return mConnected; } }

	/// <summary>Whether in a channel (true from the start of the new channel's level load).</summary>
	static public bool isInChannel { get { return mConnected && mInChannel; } }

	/// <summary>Whether a channel join is in progress.</summary>
	static public bool isJoiningChannel { get { return mJoining; } }

	/// <summary>Whether this player hosts the channel (always, as this process is the server; true offline).</summary>
	static public bool isHosting { get { return !mConnected || mInChannel; } }

	/// <summary>Whether this player is an administrator (true offline).</summary>
	static public bool isAdmin { get { return !mConnected || mAdmin; } }

	/// <summary>Id of the current channel, or of the channel being joined (its level loads knowing it); 0 if none.</summary>
	static public int channelID { get { return (mInChannel || mJoining) ? mChannelID : 0; } }

	/// <summary>Id of the channel's host (this player).</summary>
	static public int hostID { get { return mPlayer.id; } }

	/// <summary>This player.</summary>
	static public Player player { get { return mPlayer; } }

	/// <summary>Other players in the channel (none here).</summary>
	static public TNet.List<Player> players { get { return mPlayers; } }

	/// <summary>This player's id.</summary>
	static public int playerID { get { return mPlayer.id; } }

	/// <summary>This player's name.</summary>
	static public string playerName { get { return mPlayer.name; } set { mPlayer.name = value; } }

	/// <summary>This player's data (a DataNode).</summary>
	static public object playerData { get { return mPlayer.dataNode; } set { mPlayer.dataNode = value as DataNode; } }

	/// <summary>This player's data node, created if missing.</summary>
	static public DataNode playerDataNode
	{
		get
		{
			if (mPlayer.dataNode == null) mPlayer.dataNode = new DataNode("Version");
			return mPlayer.dataNode;
		}
	}

	/// <summary>Owner of the object being created, else this player's id.</summary>
	static public int objectOwnerID { get { return (mObjectOwner >= 0) ? mObjectOwner : mPlayer.id; } }

	/// <summary>Round-trip time in ms.</summary>
	static public int ping { get { return 0; } }

	/// <summary>Server time in ms (from the engine's clock).</summary>
	static public long serverTime { get { return (long)(Time.time * 1000.0); } }

	/// <summary>The server's options.</summary>
	static public DataNode serverOptions { get { return TNServerInstance.options; } }

	static internal uint NewUID ()
	{
		uint uid = (mRestoreUID != 0) ? mRestoreUID : mNextUID++;
		mRestoreUID = 0;
		return uid;
	}

	/// <summary>The first id given to a created object (scene objects have lower ones).</summary>
	static internal uint firstUID { get { return mFirstUID; } }

	/// <summary>The id the next created object gets (kept in the server's file).</summary>
	static internal uint nextUID { get { return mNextUID; } set { mNextUID = (value > mNextUID) ? value : mNextUID; } }

	#endregion
	#region Lifecycle

	/// <summary>
	/// Create the network manager (persistent object) and its client, if not done yet.
	/// </summary>

	static public void Create ()
	{
		if (mInstance != null) return;
		GameObject go = new GameObject("Network Manager");
		DontDestroyOnLoad(go);
		mInstance = go.AddComponent<TNManager>();
	}

	void Awake ()
	{
		if (mInstance == null) mInstance = this;
		if (mClient == null) mClient = new GameClient();
	}

	void OnDestroy ()
	{
		if (mInstance != this) return;

		// The engine was reset: forget all state
		mInstance = null;
		mClient = null;
		mConnected = mInChannel = mJoining = mAdmin = mLoading = false;
		mChannelID = 0;
		mObjectOwner = -1;
		mQueue.Clear();
		mPlayer = new Player();
		onObjectCreated = null;
		onPlayerSync = null;
		TNServerInstance.Stop();
		TNObject.ClearAll();
	}

	void Update () { Process(); }

	static void Request (Action a)
	{
		mQueue.Add(a);
		if (mInstance == null) Process();
	}

	static void Process ()
	{
		for (;;)
		{
			if (mLoading)
			{
				if (mLoadMarker != null && mInstance != null) return;
				mLoading = false;
				FinishJoin();
			}

			if (mQueue.Count == 0) return;
			Action a = mQueue[0];
			mQueue.RemoveAt(0);
			a();

			// The join completes on a later frame, after the new level's objects have started
			if (mLoading && mInstance != null) return;
		}
	}

	#endregion
	#region Connection

	/// <summary>Connect to the server on this machine.</summary>
	static public void Connect () { Connect("127.0.0.1", 5127); }

	/// <summary>Connect to "address[:port]".</summary>
	static public void Connect (string address)
	{
		int port = 5127;
		if (!string.IsNullOrEmpty(address) && address.IndexOf(':') > 0 && address.IndexOf(':') == address.LastIndexOf(':'))
		{
			string[] parts = address.Split(':');
			int.TryParse(parts[1], out port);
			address = parts[0];
		}
		Connect(address, port);
	}

	/// <summary>Connect to the address and port.</summary>
	static public void Connect (string address, int port)
	{
		bool local = Tools.IsLocalAddress(address);
		Request(delegate () { Connected(local, address); });
	}

	/// <summary>Connect to the server with the external (or internal) address.</summary>
	static public void Connect (IPEndPoint externalIP, IPEndPoint internalIP)
	{
		bool local = (externalIP != null && Tools.IsLocalAddress(externalIP.Address.ToString())) ||
			(internalIP != null && Tools.IsLocalAddress(internalIP.Address.ToString()));
		string addr = (externalIP != null) ? externalIP.ToString() : (internalIP != null ? internalIP.ToString() : "");
		Request(delegate () { Connected(local, addr); });
	}

	static void Connected (bool local, string address)
	{
		if (local && TNServerInstance.isActive)
		{
			mConnected = true;
			mAdmin = false;
			mInChannel = false;
			UnityTools.Broadcast("OnNetworkConnect", true, null);

			// As a server sends its options to a joining client
			DataNode[] opts = serverOptions.children.ToArray();
			for (int i = 0; i < opts.Length && mConnected; ++i) Notify(opts[i]);
		}
		else UnityTools.Broadcast("OnNetworkConnect", false, "Unable to connect to " + address);
	}

	/// <summary>
	/// Disconnect (OnNetworkDisconnect is sent at once).
	/// </summary>

	static public void Disconnect ()
	{
		if (!mConnected) return;
		mConnected = mInChannel = mJoining = mAdmin = mLoading = false;
		mChannelID = 0;
		mQueue.Clear();
		UnityTools.Broadcast("OnNetworkDisconnect");
	}

	/// <summary>Become an administrator if the key is in the local server's admin list.</summary>
	static public void SetAdmin (string key) { if (mConnected && TNServerInstance.IsAdminKey(key)) mAdmin = true; }

	/// <summary>Register an alias (nothing to check here).</summary>
	static public void SetAlias (string alias) { }

	/// <summary>Set the inactivity timeout (no effect here).</summary>
	static public void SetTimeout (int seconds) { }

	/// <summary>Hand hosting to another player (this player stays host).</summary>
	static public void SetHost (Player p) { }

	/// <summary>Send a line to the server's log.</summary>
	static public void Log (string text) { Debug.Log("[Server] " + text); }

	/// <summary>Register the handler of the server's packet of that kind.</summary>
	static public void SetPacketHandler (Packet packet, GameClient.OnPacket handler) { if (mClient != null) mClient.packetHandlers[(byte)packet] = handler; }

	/// <summary>
	/// The server's answer (on the next frame) to a call forwarded to a player name that nobody has:
	/// ForwardTargetNotFound with the name.
	/// </summary>

	static internal void TargetNotFound (string name)
	{
		Request(delegate ()
		{
			GameClient.OnPacket handler;
			if (mClient == null || !mClient.packetHandlers.TryGetValue((byte)Packet.ForwardTargetNotFound, out handler)) return;
			MemoryStream ms = new MemoryStream();
			new BinaryWriter(ms).Write(name);
			ms.Position = 0;
			handler(Packet.ForwardTargetNotFound, new BinaryReader(ms), null);
		});
	}

	/// <summary>Start a raw request to the server; EndSend drops it.</summary>
	static public BinaryWriter BeginSend (Packet packet)
	{
		mSendStream = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(mSendStream);
		bw.Write((byte)packet);
		return bw;
	}

	/// <summary>Finish the request started with BeginSend.</summary>
	static public void EndSend () { mSendStream = null; }

	/// <summary>This player for its id, else null.</summary>
	static public Player GetPlayer (int id) { return (id == mPlayer.id) ? mPlayer : null; }

	/// <summary>This player for its name, else null.</summary>
	static public Player GetPlayer (string name) { return (name == mPlayer.name) ? mPlayer : null; }

	/// <summary>Send this player's data to everyone (raises onPlayerSync).</summary>
	static public void SyncPlayerData () { if (onPlayerSync != null) onPlayerSync(mPlayer); }

	#endregion
	#region Channels

	/// <summary>Join a channel, loading the level.</summary>
	static public void JoinChannel (int channelID, string levelName) { JoinChannel(channelID, levelName, false, 65535, null); }

	/// <summary>Join a channel, loading the level.</summary>
	static public void JoinChannel (int channelID, string levelName, bool persistent, int playerLimit)
	{
		JoinChannel(channelID, levelName, persistent, playerLimit, null);
	}

	/// <summary>
	/// Leave the current channel (OnNetworkLeaveChannel), load the level, then OnNetworkJoinChannel(true, null).
	/// isJoiningChannel is true until then.
	/// </summary>

	static public void JoinChannel (int channelID, string levelName, bool persistent, int playerLimit, string password)
	{
		if (!mConnected) return;
		mJoining = true;
		if (persistent) TNServerInstance.SetPersistent(channelID);

		Request(delegate ()
		{
			if (mInChannel)
			{
				mInChannel = false;
				UnityTools.Broadcast("OnNetworkLeaveChannel");
			}

			// As with a real server, the channel is entered (this player hosting it) before its level loads
			mJoining = true;
			mInChannel = true;
			mChannelID = channelID;

			if (!string.IsNullOrEmpty(levelName))
			{
				mLoadMarker = new GameObject("Level Load Marker");
				Application.LoadLevel(levelName);
				if (Application.loadedLevelName != levelName) Destroy(mLoadMarker);
				mLoading = true;
			}
			else FinishJoin();
		});
	}

	static void FinishJoin ()
	{
		if (mLoadMarker != null) Destroy(mLoadMarker);
		mLoadMarker = null;
		if (!mConnected) return;
		mInChannel = true;
		RecreateObjects(mChannelID);
		TNObject.ReplaySaved(mChannelID);
		mJoining = false;
		UnityTools.Broadcast("OnNetworkJoinChannel", true, null);
	}

	/// <summary>
	/// Make the channel's persistent objects again, with their ids, as the server sends them to a joining player.
	/// </summary>

	static void RecreateObjects (int channelID)
	{
		foreach (TNServerInstance.SavedObject o in TNServerInstance.GetObjects(channelID).ToArray())
		{
			if (TNObject.Find(o.uid) != null) continue;
			mRestoreUID = o.uid;
			CreateEx(o.rccID, false, o.path, o.args);
			mRestoreUID = 0;
		}
	}

	/// <summary>Delete a channel's saved state.</summary>
	static public void DeleteChannel (int id, bool disconnect) { TNServerInstance.Forget(id, 0); }

	#endregion
	#region Server options

	/// <summary>The option's node, or null.</summary>
	static public DataNode GetServerOption (string key) { return serverOptions.GetChild(key); }

	/// <summary>The option's value as T (default if missing).</summary>
	static public T GetServerOption<T> (string key) { return serverOptions.GetChild<T>(key); }

	/// <summary>The option's value as T, or 'def' if missing.</summary>
	static public T GetServerOption<T> (string key, T def) { return serverOptions.GetChild<T>(key, def); }

	/// <summary>Set an option's value (null removes it); raises client.onServerOption.</summary>
	static public void SetServerOption (string key, object val)
	{
		DataNode node = new DataNode(key, val);
		if (val == null) serverOptions.RemoveChild(key);
		else SetOption(node);
		Notify(node);
	}

	/// <summary>Set an option from a node (with its children); raises client.onServerOption.</summary>
	static public void SetServerOption (DataNode node)
	{
		DataNode copy = node.Clone();
		SetOption(copy);
		Notify(copy);
	}

	/// <summary>Remove an option; raises client.onServerOption with an empty node.</summary>
	static public void RemoveServerOption (string key)
	{
		if (serverOptions.RemoveChild(key)) Notify(new DataNode(key));
	}

	static void SetOption (DataNode node)
	{
		DataNode opts = serverOptions;

		for (int i = 0; i < opts.children.size; ++i)
		{
			if (opts.children[i].name == node.name)
			{
				opts.children[i] = node;
				return;
			}
		}
		opts.children.Add(node);
	}

	static void Notify (DataNode node)
	{
		if (mClient != null && mClient.onServerOption != null) mClient.onServerOption(node);
	}

	#endregion
	#region Object creation

	/// <summary>
	/// Register the [RCC] functions (static) of T.
	/// </summary>

	static public void AddRCCs<T> ()
	{
		for (Type t = typeof(T); t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				object[] attrs = m.GetCustomAttributes(typeof(RCC), false);
				if (attrs.Length > 0) mRCCs[((RCC)attrs[0]).id] = m;
			}
		}
	}

	/// <summary>Create the prefab at its own position, owned by this player.</summary>
	static public void Create (string path, bool persistent = true)
	{
		GameObject prefab = UnityTools.Load<GameObject>(path);
		if (prefab == null) { Debug.LogError("[TNet] Unable to load " + path); return; }
		Create(prefab, prefab.transform.position, prefab.transform.rotation, persistent);
	}

	/// <summary>Create the prefab at the position and rotation, owned by this player.</summary>
	static public void Create (GameObject prefab, Vector3 pos, Quaternion rot, bool persistent = true)
	{
		if (prefab == null) return;
		mObjectOwner = mPlayer.id;
		GameObject go;

		try
		{
			go = (GameObject)Instantiate(prefab, pos, rot);
			go.name = prefab.name;
			go.SetActive(true);
		}
		finally { mObjectOwner = -1; }

		if (onObjectCreated != null) onObjectCreated(go);
	}

	/// <summary>
	/// Create an object through the [RCC] function with the id: it gets the prefab at the path and the arguments.
	/// </summary>

	static public void CreateEx (int rccID, bool persistent, string path, params object[] objs)
	{
		GameObject prefab = UnityTools.Load<GameObject>(path);
		if (prefab == null) { Debug.LogError("[TNet] Unable to load " + path); return; }

		MethodInfo m;

		if (!mRCCs.TryGetValue(rccID, out m))
		{
			Debug.LogError("[TNet] RCC " + rccID + " is not registered");
			return;
		}

		ParameterInfo[] ps = m.GetParameters();
		object[] args = new object[ps.Length];
		args[0] = prefab;

		for (int i = 1; i < ps.Length; ++i)
		{
			object v = (objs != null && i - 1 < objs.Length) ? objs[i - 1] : null;
			Type pt = ps[i].ParameterType;
			args[i] = (v == null || pt.IsInstanceOfType(v)) ? v : Serialization.ConvertValue(v, pt);
		}

		mObjectOwner = mPlayer.id;
		GameObject go = null;

		try { go = m.Invoke(null, args) as GameObject; }
		catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString()); }
		finally { mObjectOwner = -1; }

		if (go != null)
		{
			if (!go.activeSelf) go.SetActive(true);
			TNObject tno = go.GetComponent<TNObject>();
			if (persistent && tno != null) TNServerInstance.Keep(channelID, tno.uid, rccID, path, objs);
			if (onObjectCreated != null) onObjectCreated(go);
		}
	}

	#endregion
	#region Files

	/// <summary>Load a file from the server (its folder is the documents folder); the callback gets null if missing.</summary>
	static public void LoadFile (string filename, GameClient.OnLoadFile callback)
	{
		byte[] data = Tools.ReadFile(Tools.GetDocumentsPath(filename));
		if (callback != null) callback(filename, data);
	}

	/// <summary>Save a file on the server.</summary>
	static public void SaveFile (string filename, byte[] data) { Tools.WriteFile(Tools.GetDocumentsPath(filename), data); }

	/// <summary>Delete a file on the server.</summary>
	static public void DeleteFile (string filename) { Tools.DeleteFile(Tools.GetDocumentsPath(filename)); }

	/// <summary>Read a file from this server's cache, or null.</summary>
	static public byte[] ReadCache (string filename) { return Tools.ReadFile(Tools.GetDocumentsPath("Cache/local/" + filename)); }

	/// <summary>Write a file to this server's cache.</summary>
	static public void WriteCache (string filename, byte[] data) { Tools.WriteFile(Tools.GetDocumentsPath("Cache/local/" + filename), data); }

	#endregion
}
