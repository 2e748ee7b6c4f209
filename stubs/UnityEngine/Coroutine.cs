// Stand-in for UnityEngine.Coroutine and the yield instructions (WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>Base of the yield instructions.</summary>
public class YieldInstruction { }

/// <summary>Resume after the given game time.</summary>
public sealed class WaitForSeconds : YieldInstruction
{
	internal float mSeconds;
	public WaitForSeconds (float seconds) { mSeconds = seconds; }
}

/// <summary>Resume at the end of the frame.</summary>
public sealed class WaitForEndOfFrame : YieldInstruction { }

/// <summary>Resume on the next frame.</summary>
public sealed class WaitForFixedUpdate : YieldInstruction { }

/// <summary>A running coroutine: a stack of enumerators and what it waits for.</summary>
public sealed class Coroutine : YieldInstruction
{
	internal MonoBehaviour mOwner;
	internal string mName;
	internal IEnumerator mRoutine;
	internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
	internal bool mDone;
	internal float mWaitUntil;
	internal bool mEndOfFrame;
	internal Coroutine mWaitFor;
	internal int mFrame;

	internal Coroutine (MonoBehaviour owner, IEnumerator routine, string name)
	{
		mOwner = owner;
		mRoutine = routine;
		mName = name;
		mStack.Push(routine);
	}

	/// <summary>Run until the next yield that waits.</summary>
	internal void Advance ()
	{
		while (mStack.Count > 0)
		{
			IEnumerator e = mStack.Peek();
			bool more;
			try { more = e.MoveNext(); }
			catch (Exception ex) { Debug.LogException(ex); mDone = true; return; }
			if (mDone) return;
			if (!more) { mStack.Pop(); continue; }
			object y = e.Current;
			if (y is IEnumerator) { mStack.Push((IEnumerator)y); continue; }
			mFrame = Time.frameCount;
			mWaitUntil = (y is WaitForSeconds) ? Time.time + ((WaitForSeconds)y).mSeconds : 0f;
			mEndOfFrame = y is WaitForEndOfFrame;
			mWaitFor = y as Coroutine;
			return;
		}
		mDone = true;
	}

	/// <summary>Whether it may resume now (in the end-of-frame pass or the normal one).</summary>
	internal bool Ready (bool endOfFrame)
	{
		if (mEndOfFrame) return endOfFrame;
		if (endOfFrame) return false;
		if (mWaitFor != null) return mWaitFor.mDone;
		return mFrame != Time.frameCount && Time.time + 0.0001f >= mWaitUntil;
	}
}
}
