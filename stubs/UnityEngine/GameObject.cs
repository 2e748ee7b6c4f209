// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, messages and look-ups by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>An object in the scene: a transform and a list of components.</summary>
public sealed partial class GameObject : Object
{
	[System.NonSerialized] internal List<Component> mComponents = new List<Component>();
	[System.NonSerialized] internal Transform mTransform;
	[System.NonSerialized] internal bool mActiveSelf = true;
	[System.NonSerialized] internal bool mKeep = false;
	[System.NonSerialized] internal bool mPrefab = false;

	/// <summary>Layer index (0-31).</summary>
	public int layer;

	/// <summary>Tag name.</summary>
	public string tag = "Untagged";

	/// <summary>Kept only.</summary>
	public bool isStatic;

	public GameObject () : this("New Game Object") { }

	public GameObject (string name, params Type[] components)
	{
		this.name = name;
		mTransform = (Transform)AddRaw(typeof(Transform));
		Engine.mObjects.Add(this);
		foreach (Type t in components) AddComponent(t);
	}

	/// <summary>This object's transform.</summary>
	public Transform transform { get { return mTransform; } }

	/// <summary>This object itself (as on components).</summary>
	public GameObject gameObject { get { return this; } }

	/// <summary>Own active flag.</summary>
	public bool activeSelf { get { return mActiveSelf; } }

	/// <summary>Active and all parents active.</summary>
	public bool activeInHierarchy
	{
		get
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
				if (!t.mGameObject.mActiveSelf || t.mGameObject.mDestroyed) return false;
			return true;
		}
	}

	/// <summary>Legacy: activeInHierarchy / SetActive.</summary>
	public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

	/// <summary>Activate or deactivate, firing OnEnable/OnDisable (and Awake the first time).</summary>
	public void SetActive (bool value)
	{
		if (mActiveSelf == value || mDestroyed) return;
		mActiveSelf = value;
		Engine.Refresh(this);
	}

	/// <summary>Legacy recursive activation.</summary>
	public void SetActiveRecursively (bool state)
	{
		foreach (Transform t in mTransform.mChildren.ToArray()) t.mGameObject.SetActiveRecursively(state);
		SetActive(state);
	}

	/// <summary>
	/// An undefined tag just gives false here through a plain string comparison, whereas Unity
	/// reports an error when the tag is not defined in the project's tag list.
	/// </summary>
	public bool CompareTag (string t) { return tag == t; }

	internal Component AddRaw (Type type)
	{
		Component c = (Component)Activator.CreateInstance(type, true);
		c.mGameObject = this;
		mComponents.Add(c);
		if (c is MonoBehaviour) Engine.mBehaviours.Add((MonoBehaviour)c);
		return c;
	}

	/// <summary>Add a component (and the ones it requires); Awake and OnEnable run now if the object is active.</summary>
	public Component AddComponent (Type type)
	{
		foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
		{
			foreach (Type r in rc.mTypes)
				if (r != null && GetComponent(r) == null && !r.IsAbstract) AddComponent(r);
		}
		Component c = AddRaw(type);
		if (c is MonoBehaviour) ((MonoBehaviour)c).UpdateLive();
		return c;
	}

	public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }

	static bool Fits (Component c, Type type) { return !c.mDestroyed && type.IsInstanceOfType(c); }

	public Component GetComponent (Type type)
	{
		foreach (Component c in mComponents) if (Fits(c, type)) return c;
		return null;
	}

	public T GetComponent<T> () { return (T)(object)GetComponent(typeof(T)); }

	public Component GetComponent (string type)
	{
		foreach (Component c in mComponents) if (!c.mDestroyed && c.GetType().Name == type) return c;
		return null;
	}

	public Component[] GetComponents (Type type)
	{
		var list = new List<Component>();
		foreach (Component c in mComponents) if (Fits(c, type)) list.Add(c);
		return list.ToArray();
	}

	public T[] GetComponents<T> () { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

	public void GetComponents<T> (List<T> results)
	{
		results.Clear();
		results.AddRange(GetComponents<T>());
	}

	void Collect (Type type, bool inactive, List<Component> list, bool first)
	{
		if (!inactive && !activeInHierarchy) return;
		foreach (Component c in mComponents)
		{
			if (!Fits(c, type)) continue;
			list.Add(c);
			if (first) return;
		}
		foreach (Transform t in mTransform.mChildren)
		{
			if (first && list.Count > 0) return;
			t.mGameObject.Collect(type, inactive, list, first);
		}
	}

	public Component GetComponentInChildren (Type type) { return GetComponentInChildren(type, false); }

	public Component GetComponentInChildren (Type type, bool includeInactive)
	{
		var list = new List<Component>();
		Collect(type, includeInactive, list, true);
		return list.Count > 0 ? list[0] : null;
	}

	public T GetComponentInChildren<T> () { return (T)(object)GetComponentInChildren(typeof(T), false); }
	public T GetComponentInChildren<T> (bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

	public Component[] GetComponentsInChildren (Type type, bool includeInactive = false)
	{
		var list = new List<Component>();
		Collect(type, includeInactive, list, false);
		return list.ToArray();
	}

	public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T>(false); }
	public T[] GetComponentsInChildren<T> (bool includeInactive) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }

	public void GetComponentsInChildren<T> (bool includeInactive, List<T> results)
	{
		results.Clear();
		results.AddRange(GetComponentsInChildren<T>(includeInactive));
	}

	public Component GetComponentInParent (Type type)
	{
		for (Transform t = mTransform; t != null; t = t.mParent)
		{
			if (!t.mGameObject.activeInHierarchy) continue;
			Component c = t.mGameObject.GetComponent(type);
			if (c != null) return c;
		}
		return null;
	}

	public T GetComponentInParent<T> () { return (T)(object)GetComponentInParent(typeof(T)); }

	public Component[] GetComponentsInParent (Type type, bool includeInactive = false)
	{
		var list = new List<Component>();
		for (Transform t = mTransform; t != null; t = t.mParent)
			if (includeInactive || t.mGameObject.activeInHierarchy) list.AddRange(t.mGameObject.GetComponents(type));
		return list.ToArray();
	}

	public T[] GetComponentsInParent<T> (bool includeInactive = false) { return Array.ConvertAll(GetComponentsInParent(typeof(T), includeInactive), c => (T)(object)c); }

	/// <summary>Call the named method on every MonoBehaviour of this object.</summary>
	public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
			Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	public void SendMessage (string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

	internal bool Send (string methodName, object value)
	{
		bool found = false;
		foreach (Component c in mComponents.ToArray())
			if (c is MonoBehaviour && !c.mDestroyed && Engine.Call((MonoBehaviour)c, methodName, value, value != null)) found = true;
		return found;
	}

	bool Broadcast (string methodName, object value)
	{
		if (!activeInHierarchy) return false;
		bool found = Send(methodName, value);
		foreach (Transform t in mTransform.mChildren.ToArray())
			if (t.mGameObject.Broadcast(methodName, value)) found = true;
		return found;
	}

	/// <summary>Call the named method on every MonoBehaviour of this object and its active children.</summary>
	public void BroadcastMessage (string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
			Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
	}

	public void BroadcastMessage (string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

	/// <summary>Call the named method on this object and every ancestor.</summary>
	public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		bool found = false;
		for (Transform t = mTransform; t != null; t = t.mParent)
			if (t.mGameObject.Send(methodName, value)) found = true;
		if (!found && options == SendMessageOptions.RequireReceiver)
			Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
	}

	/// <summary>Find an active game object by name, or by a path of names separated by '/'.</summary>
	static public GameObject Find (string name) { return Engine.Find(name, 1); }

	/// <summary>The first active game object with the tag.</summary>
	static public GameObject FindWithTag (string tag)
	{
		// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		// UnityException.
		foreach (GameObject go in Engine.mObjects)
			if (!go.mDestroyed && !go.mPrefab && go.tag == tag && go.activeInHierarchy) return go;
		return null;
	}

	static public GameObject FindGameObjectWithTag (string tag) { return FindWithTag(tag); }

	/// <summary>Every active game object with the tag.</summary>
	static public GameObject[] FindGameObjectsWithTag (string tag)
	{
		// A tag that is not defined gives an empty array here, unlike Unity, which throws a
		// UnityException.
		return Engine.mObjects.FindAll(go => !go.mDestroyed && !go.mPrefab && go.tag == tag && go.activeInHierarchy).ToArray();
	}

	internal override void DestroyNow ()
	{
		if (mDestroyed) return;
		Transform p = mTransform.mParent;
		Engine.Kill(this);
		if (p != null) p.mChildren.Remove(mTransform);
	}
}
}
