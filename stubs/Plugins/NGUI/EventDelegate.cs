// Stand-in for NGUI's EventDelegate: a callback (or a method named on a behaviour) kept in event lists.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A delegate kept in NGUI event lists such as UIButton.onClick.
/// </summary>

[System.Serializable]
public class EventDelegate
{
	/// <summary>
	/// Parameterless callback.
	/// </summary>

	public delegate void Callback ();

	Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;

	/// <summary>
	/// Removed from its list after it runs once.
	/// </summary>

	public bool oneShot = false;

	public EventDelegate () { }
	public EventDelegate (Callback call) { mCallback = call; }

	/// <summary>
	/// A method of the target found by name (private methods included), as wired in a scene.
	/// </summary>

	public EventDelegate (MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	/// <summary>
	/// Whether there is something to call.
	/// </summary>

	public bool isValid { get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	/// <summary>
	/// Run the callback.
	/// </summary>

	public bool Execute ()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}

		if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			MethodInfo mi = mTarget.GetType().GetMethod(mMethodName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (mi == null) return false;
			mi.Invoke(mTarget, null);
			return true;
		}
		return false;
	}

	bool Matches (Callback call) { return mCallback != null && mCallback.Equals(call); }

	/// <summary>
	/// Run every delegate of the list.
	/// </summary>

	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;

		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];

			if (del == null)
			{
				list.RemoveAt(i);
				continue;
			}

			del.Execute();

			if (i < list.Count && list[i] == del && del.oneShot) list.RemoveAt(i);
			else ++i;
		}
	}

	/// <summary>
	/// Replace the list's contents with this callback.
	/// </summary>

	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Add the callback unless it is already in the list.
	/// </summary>

	static public EventDelegate Add (List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// <summary>
	/// Add the callback unless it is already in the list.
	/// </summary>

	static public EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;

		foreach (EventDelegate del in list)
			if (del != null && del.Matches(callback))
				return del;

		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	/// <summary>
	/// Add the delegate unless it is already in the list.
	/// </summary>

	static public void Add (List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev)) list.Add(ev);
	}

	/// <summary>
	/// Remove the callback from the list.
	/// </summary>

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;

		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
