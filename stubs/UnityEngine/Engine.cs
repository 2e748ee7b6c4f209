// Stand-in only (no Unity counterpart): the frame loop, object registry, scenes, prefabs and the hooks the example and tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>Drives the stand-in engine: register scenes and prefabs, feed input, step frames.</summary>
static public class Engine
{
	internal class InvokeEntry
	{
		public MonoBehaviour mb;
		public string name;
		public float time;
		public float rate;
		public InvokeEntry (MonoBehaviour b, string n, float t, float r) { mb = b; name = n; time = t; rate = r; }
	}

	/// <summary>Frame length in seconds.</summary>
	internal const float step = 0.02f;

	internal static List<GameObject> mObjects = new List<GameObject>();
	internal static List<MonoBehaviour> mBehaviours = new List<MonoBehaviour>();
	internal static List<MonoBehaviour> mStartQueue = new List<MonoBehaviour>();
	internal static List<InvokeEntry> mInvokes = new List<InvokeEntry>();
	internal static List<Coroutine> mCoroutines = new List<Coroutine>();
	internal static List<KeyValuePair<Object, float>> mDestroyQueue = new List<KeyValuePair<Object, float>>();
	internal static List<string> mSceneNames = new List<string>();
	internal static List<Action> mScenes = new List<Action>();
	internal static Dictionary<string, Object> mPrefabs = new Dictionary<string, Object>();
	static Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();

	/// <summary>Set by Application.Quit: Run and RunFor stop.</summary>
	static public bool quit = false;

	/// <summary>Mouse position in pixels that Input.mousePosition returns.</summary>
	static public Vector3 mousePosition = Vector3.zero;

	/// <summary>Register a scene builder; its index is the order of registration.</summary>
	static public void RegisterScene (string name, Action build)
	{
		mSceneNames.Add(name);
		mScenes.Add(build);
	}

	/// <summary>Register an object that Resources.Load(path) returns. Game objects are deactivated and never updated.</summary>
	static public void RegisterPrefab (string path, Object prefab)
	{
		GameObject go = prefab as GameObject;
		if (go == null && prefab is Component) go = ((Component)prefab).gameObject;
		if (go != null)
		{
			go.SetActive(false);
			go.mPrefab = true;
		}
		mPrefabs[path] = prefab;
	}

	/// <summary>Press (true) or release (false) a key or mouse button; down/up states last until the end of the next frame.</summary>
	static public void SetKey (KeyCode key, bool down) { Input.Set(key, down); }

	/// <summary>
	/// The Nth (from 1) active object of that name or path, in the order GameObject.Find looks (it takes the first).
	/// </summary>

	static public GameObject Find (string name, int n)
	{
		string[] parts = name.Split('/');
		bool rooted = name.StartsWith("/");
		foreach (GameObject go in mObjects)
		{
			if (go.mDestroyed || go.mPrefab || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
			Transform t = go.mTransform;
			int i = parts.Length - 2;
			for (; i >= 0 && parts[i].Length > 0; --i)
			{
				t = t.mParent;
				if (t == null || t.name != parts[i]) break;
			}
			if (i >= 0 && parts[i].Length > 0) continue;
			if (rooted && t.mParent != null) continue;
			if (--n == 0) return go;
		}
		return null;
	}

	/// <summary>Run one frame.</summary>
	static public void Step ()
	{
		Time.Advance();

		// Starts, including those of scripts added by other Starts
		while (mStartQueue.Count > 0)
		{
			MonoBehaviour[] list = mStartQueue.ToArray();
			mStartQueue.Clear();

			foreach (MonoBehaviour mb in list)
			{
				mb.mStartQueued = false;
				if (mb.mDestroyed || mb.mStarted || !mb.mLive) continue;
				mb.mStarted = true;
				Call(mb, "Start", null, false);
			}
		}

		if (Time.timeScale > 0f)
		{
			Time.mInFixed = true;
			Message("FixedUpdate");
			try { Physics.Simulate(Time.fixedDeltaTime); }
			catch (Exception ex) { Debug.LogException(ex); }
			Time.mInFixed = false;
		}

		Message("Update");
		RunInvokes();
		RunCoroutines(false);
		Message("LateUpdate");
		RunCoroutines(true);
		RunDestroys();

		mObjects.RemoveAll(go => go.mDestroyed);
		mBehaviours.RemoveAll(mb => mb.mDestroyed);
		Input.EndFrame();
		PlayerPrefs.Flush();
	}

	/// <summary>Run the given number of frames (stops early on quit).</summary>
	static public void Run (int frames)
	{
		for (int i = 0; i < frames && !quit; ++i) Step();
	}

	/// <summary>Run frames for the given unscaled time in seconds (stops early on quit).</summary>
	static public void RunFor (float seconds)
	{
		Run(Mathf.CeilToInt(seconds / step - 0.001f));
	}

	/// <summary>Destroy everything and clear registrations, time, input and cached prefs (for tests).</summary>
	static public void Reset ()
	{
		foreach (GameObject go in mObjects.ToArray())
			if (!go.mDestroyed && go.transform.mParent == null) go.DestroyNow();
		mObjects.Clear();
		mBehaviours.Clear();
		mStartQueue.Clear();
		mInvokes.Clear();
		mCoroutines.Clear();
		mDestroyQueue.Clear();
		mSceneNames.Clear();
		mScenes.Clear();
		mPrefabs.Clear();
		quit = false;
		mousePosition = Vector3.zero;
		Time.Reset();
		Input.Reset();
		Application.Reset();
		PlayerPrefs.Reset();
		Physics.Reset();
		Random.InitState(12345);
	}

	static void Message (string name)
	{
		foreach (MonoBehaviour mb in mBehaviours.ToArray())
			if (mb.mLive && mb.mStarted && !mb.mDestroyed) Call(mb, name, null, false);
	}

	static void RunInvokes ()
	{
		foreach (InvokeEntry e in mInvokes.ToArray())
		{
			if (e.mb.mDestroyed) { mInvokes.Remove(e); continue; }
			if (e.time > Time.time + 0.0001f || !e.mb.gameObject.activeInHierarchy || !mInvokes.Contains(e)) continue;
			if (e.rate < 0f) mInvokes.Remove(e);
			else e.time += Mathf.Max(e.rate, 0.0001f);
			Call(e.mb, e.name, null, false);
		}
	}

	static void RunCoroutines (bool endOfFrame)
	{
		foreach (Coroutine c in mCoroutines.ToArray())
		{
			if (c.mDone) continue;
			if (c.mOwner.mDestroyed || !c.mOwner.gameObject.activeInHierarchy) { c.mDone = true; continue; }
			if (c.Ready(endOfFrame)) c.Advance();
		}
		mCoroutines.RemoveAll(c => c.mDone);
	}

	static void RunDestroys ()
	{
		for (int n = 0; n < 10 && mDestroyQueue.Count > 0; ++n)
		{
			var due = mDestroyQueue.FindAll(p => p.Value <= Time.time + 0.0001f);
			if (due.Count == 0) break;
			mDestroyQueue.RemoveAll(p => p.Value <= Time.time + 0.0001f);
			foreach (var p in due) if (!p.Key.mDestroyed) p.Key.DestroyNow();
		}
	}

	internal static Coroutine StartCoroutine (MonoBehaviour mb, IEnumerator routine, string name)
	{
		if (routine == null) return null;
		if (mb.mDestroyed || !mb.gameObject.activeInHierarchy)
		{
			Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
			return null;
		}
		Coroutine c = new Coroutine(mb, routine, name);
		mCoroutines.Add(c);
		c.Advance();
		return c;
	}

	/// <summary>Activate/deactivate the scripts of a game object tree to match its state.</summary>
	internal static void Refresh (GameObject go)
	{
		if (go.mDestroyed) return;
		foreach (Component c in go.mComponents.ToArray())
			if (c is MonoBehaviour) ((MonoBehaviour)c).UpdateLive();
		foreach (Transform t in go.transform.mChildren.ToArray()) Refresh(t.gameObject);
	}

	static void Disable (GameObject go)
	{
		foreach (Component c in go.mComponents.ToArray())
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.mLive && !mb.mDestroyed)
			{
				mb.mLive = false;
				Call(mb, "OnDisable", null, false);
			}
		}
		foreach (Transform t in go.transform.mChildren.ToArray()) Disable(t.gameObject);
	}

	/// <summary>Destroy a game object tree: OnDisable on every live script, then OnDestroy, then mark it all destroyed.</summary>
	internal static void Kill (GameObject go)
	{
		Disable(go);
		foreach (Component c in go.mComponents.ToArray()) Kill(c);
		foreach (Transform t in go.transform.mChildren.ToArray()) if (!t.gameObject.mDestroyed) Kill(t.gameObject);
		go.mDestroyed = true;
	}

	/// <summary>Destroy one component: OnDisable if live, OnDestroy if awoken.</summary>
	internal static void Kill (Component c)
	{
		if (c.mDestroyed) return;
		MonoBehaviour mb = c as MonoBehaviour;

		if (mb != null)
		{
			if (mb.mLive)
			{
				mb.mLive = false;
				Call(mb, "OnDisable", null, false);
			}
			if (mb.mAwoken) Call(mb, "OnDestroy", null, false);
		}
		c.mDestroyed = true;
	}

	/// <summary>Active loaded game objects or components of the type.</summary>
	internal static List<Object> FindAll (Type type)
	{
		var list = new List<Object>();
		foreach (GameObject go in mObjects)
		{
			if (go.mDestroyed || go.mPrefab || !go.activeInHierarchy) continue;
			if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
			else foreach (Component c in go.mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) list.Add(c);
		}
		return list;
	}

	/// <summary>Load a registered scene: destroy every root not kept, then build it.</summary>
	internal static void LoadLevel (int index)
	{
		if (index < 0 || index >= mScenes.Count)
		{
			Debug.LogError("Level " + index + " couldn't be loaded because it has not been registered.");
			return;
		}
		foreach (GameObject go in mObjects.ToArray())
			if (!go.mDestroyed && !go.mPrefab && !go.mKeep && go.transform.mParent == null) go.DestroyNow();
		Application.mLevel = index;
		Application.mLevelName = mSceneNames[index];
		Time.mLevelLoadTime = Time.time;
		mScenes[index]();
		foreach (MonoBehaviour mb in mBehaviours.ToArray())
			if (mb.mLive && !mb.mDestroyed) Call(mb, "OnLevelWasLoaded", index, true);
	}

	internal static void LoadLevel (string name)
	{
		int index = mSceneNames.IndexOf(name);
		if (index < 0) Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
		else LoadLevel(index);
	}

	/// <summary>The most-derived method of that name (private too); with an argument, prefer one parameter, else none.</summary>
	internal static MethodInfo FindMethod (Type type, string name, bool hasArg)
	{
		string key = type.FullName + ":" + name + (hasArg ? "+" : "");
		MethodInfo found;
		if (mMethods.TryGetValue(key, out found)) return found;

		for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
		{
			foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
				int n = mi.GetParameters().Length;
				if (n > 1) continue;
				if (found == null || n == (hasArg ? 1 : 0)) found = mi;
			}
		}
		mMethods[key] = found;
		return found;
	}

	/// <summary>Call the named method (an IEnumerator result becomes a coroutine); false if there is none.</summary>
	internal static bool Call (MonoBehaviour mb, string name, object arg, bool hasArg)
	{
		MethodInfo mi = FindMethod(mb.GetType(), name, hasArg);
		if (mi == null) return false;
		IEnumerator e = Invoke(mb, mi, arg) as IEnumerator;
		if (e != null) StartCoroutine(mb, e, name);
		return true;
	}

	/// <summary>Call the named method and return its result (null if missing).</summary>
	internal static object Invoke (MonoBehaviour mb, string name, object arg, bool hasArg)
	{
		MethodInfo mi = FindMethod(mb.GetType(), name, hasArg);
		if (mi == null) return null;
		return Invoke(mb, mi, arg);
	}

	static object Invoke (MonoBehaviour mb, MethodInfo mi, object arg)
	{
		ParameterInfo[] pars = mi.GetParameters();
		object[] args = null;

		if (pars.Length == 1)
		{
			Type pt = pars[0].ParameterType;
			if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
			args = new object[] { arg };
		}

		try
		{
			return mi.Invoke(mb, args);
		}
		catch (TargetInvocationException ex)
		{
			Debug.LogException(ex.InnerException ?? ex);
		}
		catch (ArgumentException ex)
		{
			Debug.LogException(ex);
		}
		return null;
	}
}
}
