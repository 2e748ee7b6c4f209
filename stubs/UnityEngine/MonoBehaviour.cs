// Stand-in for UnityEngine.MonoBehaviour: script lifecycle, Invoke and coroutines.
using System.Collections;

namespace UnityEngine
{
/// <summary>Base of the game's scripts. Unity messages are found by name (private too) and called by the frame loop.</summary>
public class MonoBehaviour : Behaviour
{
	[System.NonSerialized] internal bool mAwoken;
	[System.NonSerialized] internal bool mStarted;
	[System.NonSerialized] internal bool mStartQueued;
	[System.NonSerialized] internal bool mLive;

	/// <summary>Kept only.</summary>
	[System.NonSerialized] public bool useGUILayout = true;

	/// <summary>Bring the script in line with its object's state: Awake once when active, OnEnable/OnDisable on change, queue Start.</summary>
	internal void UpdateLive ()
	{
		if (mDestroyed || mGameObject == null) return;
		if (!mAwoken && mGameObject.activeInHierarchy)
		{
			mAwoken = true;
			Engine.Call(this, "Awake", null, false);
			if (mDestroyed) return;
		}
		bool live = mEnabled && !mDestroyed && mGameObject.activeInHierarchy;
		if (live == mLive) return;
		mLive = live;

		if (live)
		{
			if (!mStarted && !mStartQueued)
			{
				mStartQueued = true;
				Engine.mStartQueue.Add(this);
			}
			Engine.Call(this, "OnEnable", null, false);
		}
		else Engine.Call(this, "OnDisable", null, false);
	}

	/// <summary>Log a message.</summary>
	static public void print (object message) { Debug.Log(message); }

	/// <summary>Call the named method after the delay.</summary>
	public void Invoke (string methodName, float time) { Engine.mInvokes.Add(new Engine.InvokeEntry(this, methodName, Time.time + time, -1f)); }

	/// <summary>Call the named method after the delay, then every `repeatRate` seconds.</summary>
	public void InvokeRepeating (string methodName, float time, float repeatRate) { Engine.mInvokes.Add(new Engine.InvokeEntry(this, methodName, Time.time + time, repeatRate)); }

	/// <summary>Cancel every Invoke on this script.</summary>
	public void CancelInvoke () { Engine.mInvokes.RemoveAll(e => ReferenceEquals(e.mb, this)); }

	/// <summary>Cancel the Invokes of this name on this script.</summary>
	public void CancelInvoke (string methodName) { Engine.mInvokes.RemoveAll(e => ReferenceEquals(e.mb, this) && e.name == methodName); }

	public bool IsInvoking () { return Engine.mInvokes.Exists(e => ReferenceEquals(e.mb, this)); }
	public bool IsInvoking (string methodName) { return Engine.mInvokes.Exists(e => ReferenceEquals(e.mb, this) && e.name == methodName); }

	/// <summary>Start a coroutine; it runs now up to its first yield.</summary>
	public Coroutine StartCoroutine (IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

	/// <summary>Start the named IEnumerator method (private too) as a coroutine.</summary>
	public Coroutine StartCoroutine (string methodName) { return StartCoroutine(methodName, null); }

	/// <summary>Start the named IEnumerator method with an argument.</summary>
	public Coroutine StartCoroutine (string methodName, object value)
	{
		IEnumerator e = Engine.Invoke(this, methodName, value, value != null) as IEnumerator;
		if (e == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
		return Engine.StartCoroutine(this, e, methodName);
	}

	public Coroutine StartCoroutine_Auto (IEnumerator routine) { return StartCoroutine(routine); }

	/// <summary>Stop the coroutines started by this name.</summary>
	public void StopCoroutine (string methodName) { foreach (Coroutine c in Engine.mCoroutines) if (ReferenceEquals(c.mOwner, this) && c.mName == methodName) c.mDone = true; }

	public void StopCoroutine (IEnumerator routine) { foreach (Coroutine c in Engine.mCoroutines) if (ReferenceEquals(c.mOwner, this) && c.mRoutine == routine) c.mDone = true; }

	public void StopCoroutine (Coroutine routine) { if (routine != null) routine.mDone = true; }

	/// <summary>Stop every coroutine of this script.</summary>
	public void StopAllCoroutines () { foreach (Coroutine c in Engine.mCoroutines) if (ReferenceEquals(c.mOwner, this)) c.mDone = true; }
}
}
