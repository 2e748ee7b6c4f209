// Stand-in for TNet's TNObject: a networked object's id and owner, and remote function calls to its scripts.
// Calls whose targets include this player run at once; calls for others only are kept if saved; a call to a
// player name that nobody has is answered with ForwardTargetNotFound.
using System;
using System.Reflection;
using UnityEngine;
using TNet;

/// <summary>
/// Networked object: unique id, owner, and remote function calls ([RFC] methods of its scripts).
/// </summary>

public class TNObject : MonoBehaviour
{
	class Entry
	{
		public MethodInfo method;
		public ParameterInfo[] parameters;
		public int id;
	}

	static TNet.List<TNObject> mList = new TNet.List<TNObject>();
	static System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<Entry>> mRFCs =
		new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<Entry>>();

	/// <summary>
	/// Unique id (scene objects may be given a fixed one; created objects get a new one).
	/// </summary>

	public uint uid = 0;

	/// <summary>
	/// Id of the player that owns this object.
	/// </summary>

	[NonSerialized] public int ownerID = 0;

	/// <summary>
	/// Called when the object is destroyed.
	/// </summary>

	[NonSerialized] public Action onDestroy;

	/// <summary>
	/// Whether this player owns the object (always when not connected).
	/// </summary>

	public bool isMine { get { return ownerID == TNManager.playerID || !TNManager.isConnected; } }

	void Awake ()
	{
		if (uid == 0 || Find(uid) != null) uid = TNManager.NewUID();
		ownerID = TNManager.objectOwnerID;
		mList.Add(this);
	}

	void OnDestroy ()
	{
		mList.Remove(this);
		if (onDestroy != null) onDestroy();
	}

	/// <summary>
	/// The live object with the specified id, or null.
	/// </summary>

	static public TNObject Find (uint id)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			TNObject t = mList[i];
			if (t != null && t.uid == id) return t;
		}
		return null;
	}

	/// <summary>
	/// Destroy the object for everyone and forget its saved calls.
	/// </summary>

	public void DestroySelf ()
	{
		TNServerInstance.Forget(TNManager.channelID, uid);
		Destroy(gameObject);
	}

	/// <summary>Call the named function on the specified targets.</summary>
	public void Send (string rfcName, Target target, params object[] objs) { SendRFC(0, rfcName, target, objs); }

	/// <summary>Call the function with the specified id on the specified targets.</summary>
	public void Send (byte rfcID, Target target, params object[] objs) { SendRFC(rfcID, null, target, objs); }

	/// <summary>Call the named function on one player (null = everyone).</summary>
	public void Send (string rfcName, Player target, params object[] objs)
	{
		if (target == null || target == TNManager.player || target.id == TNManager.playerID) Execute(0, rfcName, objs);
	}

	/// <summary>Call the named function on the player with the specified id.</summary>
	public void Send (string rfcName, int playerID, params object[] objs)
	{
		if (playerID == TNManager.playerID) Execute(0, rfcName, objs);
	}

	/// <summary>Call the named function on the player with the specified name.</summary>
	public void Send (string rfcName, string playerName, params object[] objs)
	{
		if (playerName == TNManager.playerName) Execute(0, rfcName, objs);
		else TNManager.TargetNotFound(playerName);
	}

	void SendRFC (int rfcID, string rfcName, Target target, object[] objs)
	{
		if (objs == null) objs = new object[] { null };

		if (target == Target.AllSaved || target == Target.OthersSaved)
			TNServerInstance.Save(TNManager.channelID, uid, rfcID, rfcName, objs);

		if (target != Target.Others && target != Target.OthersSaved)
			Execute(rfcID, rfcName, objs);
	}

	/// <summary>
	/// Run the function (by id, or by name when the id is 0) on each script of this object.
	/// </summary>

	internal void Execute (int rfcID, string rfcName, object[] objs)
	{
		if (objs == null) objs = new object[] { null };
		MonoBehaviour[] mbs = GetComponentsInChildren<MonoBehaviour>();
		bool found = false;

		for (int i = 0; i < mbs.Length; ++i)
		{
			MonoBehaviour mb = mbs[i];
			if (mb == null) continue;

			if (mb.gameObject != gameObject)
			{
				TNBehaviour tb = mb as TNBehaviour;
				if (tb == null || tb.tno != this) continue;
			}

			Entry e = Match(GetRFCs(mb.GetType()), rfcID, rfcName, objs);
			if (e == null) continue;
			found = true;
			object[] args = new object[objs.Length];

			for (int a = 0; a < objs.Length; ++a)
			{
				object v = objs[a];
				Type pt = e.parameters[a].ParameterType;
				args[a] = (v == null || pt.IsInstanceOfType(v)) ? v : Serialization.ConvertValue(v, pt);
			}

			try { e.method.Invoke(mb, args); }
			catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString()); }
		}

		if (!found) Debug.LogWarning("[TNet] RFC " + (rfcID != 0 ? rfcID.ToString() : rfcName) + " not found on " + name);
	}

	static Entry Match (System.Collections.Generic.List<Entry> list, int rfcID, string rfcName, object[] objs)
	{
		Entry conv = null;

		for (int i = 0; i < list.Count; ++i)
		{
			Entry e = list[i];
			if (rfcID != 0 ? e.id != rfcID : e.method.Name != rfcName) continue;
			if (e.parameters.Length != objs.Length) continue;
			bool exact = true, ok = true;

			for (int a = 0; a < objs.Length; ++a)
			{
				object v = objs[a];
				Type pt = e.parameters[a].ParameterType;
				if (v == null) { if (pt.IsValueType) ok = false; continue; }
				if (pt.IsInstanceOfType(v)) continue;
				exact = false;
				if (Serialization.ConvertValue(v, pt) == null) ok = false;
			}

			if (!ok) continue;
			if (exact) return e;
			if (conv == null) conv = e;
		}
		return conv;
	}

	static System.Collections.Generic.List<Entry> GetRFCs (Type type)
	{
		System.Collections.Generic.List<Entry> list;
		if (mRFCs.TryGetValue(type, out list)) return list;
		list = new System.Collections.Generic.List<Entry>();

		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

			foreach (MethodInfo m in ms)
			{
				object[] attrs = m.GetCustomAttributes(typeof(RFC), false);
				if (attrs.Length == 0) continue;
				MethodInfo bd = m.GetBaseDefinition();
				if (list.Exists(delegate (Entry x) { return x.method.GetBaseDefinition() == bd; })) continue;
				Entry e = new Entry();
				e.method = m;
				e.parameters = m.GetParameters();
				e.id = ((RFC)attrs[0]).id;
				list.Add(e);
			}
		}
		mRFCs[type] = list;
		return list;
	}

	/// <summary>
	/// Replay the calls saved for the channel on the objects that exist now.
	/// </summary>

	static internal void ReplaySaved (int channelID)
	{
		System.Collections.Generic.List<TNServerInstance.SavedRFC> saved = TNServerInstance.GetSaved(channelID).GetRange(0, TNServerInstance.GetSaved(channelID).Count);

		for (int i = 0; i < saved.Count; ++i)
		{
			TNServerInstance.SavedRFC s = saved[i];
			TNObject obj = Find(s.uid);
			if (obj != null) obj.Execute(s.id, s.name, s.args);
		}
	}

	/// <summary>
	/// Forget all objects (used when the engine is reset).
	/// </summary>

	static internal void ClearAll () { mList.Clear(); }
}
