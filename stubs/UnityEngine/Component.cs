// Stand-in for UnityEngine.Component: the part of a game object, with component look-ups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
/// <summary>Whether SendMessage requires a receiver.</summary>
public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

/// <summary>Base of everything attached to a game object.</summary>
public partial class Component : Object
{
	[System.NonSerialized] internal GameObject mGameObject;

	/// <summary>The game object this component is attached to.</summary>
	public GameObject gameObject { get { return mGameObject; } }

	/// <summary>The game object's transform.</summary>
	public Transform transform { get { return mGameObject.mTransform; } }

	/// <summary>The game object's tag.</summary>
	public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

	internal override string GetName () { return mGameObject != null ? mGameObject.name : null; }
	internal override void SetName (string value) { if (mGameObject != null) mGameObject.name = value; }

	/// <summary>Compare the game object's tag.</summary>
	public bool CompareTag (string t) { return mGameObject.tag == t; }

	public Component GetComponent (Type type) { return mGameObject.GetComponent(type); }
	public T GetComponent<T> () { return mGameObject.GetComponent<T>(); }
	public Component GetComponent (string type) { return mGameObject.GetComponent(type); }
	public Component[] GetComponents (Type type) { return mGameObject.GetComponents(type); }
	public T[] GetComponents<T> () { return mGameObject.GetComponents<T>(); }
	public void GetComponents<T> (List<T> results) { mGameObject.GetComponents(results); }
	public Component GetComponentInChildren (Type type) { return mGameObject.GetComponentInChildren(type); }
	public Component GetComponentInChildren (Type type, bool includeInactive) { return mGameObject.GetComponentInChildren(type, includeInactive); }
	public T GetComponentInChildren<T> () { return mGameObject.GetComponentInChildren<T>(); }
	public T GetComponentInChildren<T> (bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
	public Component[] GetComponentsInChildren (Type type, bool includeInactive = false) { return mGameObject.GetComponentsInChildren(type, includeInactive); }
	public T[] GetComponentsInChildren<T> () { return mGameObject.GetComponentsInChildren<T>(); }
	public T[] GetComponentsInChildren<T> (bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
	public void GetComponentsInChildren<T> (bool includeInactive, List<T> results) { mGameObject.GetComponentsInChildren(includeInactive, results); }
	public Component GetComponentInParent (Type type) { return mGameObject.GetComponentInParent(type); }
	public T GetComponentInParent<T> () { return mGameObject.GetComponentInParent<T>(); }
	public Component[] GetComponentsInParent (Type type, bool includeInactive = false) { return mGameObject.GetComponentsInParent(type, includeInactive); }
	public T[] GetComponentsInParent<T> (bool includeInactive = false) { return mGameObject.GetComponentsInParent<T>(includeInactive); }

	/// <summary>Call the named method on every MonoBehaviour of the game object.</summary>
	public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.SendMessage(methodName, value, options); }
	public void SendMessage (string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, null, options); }

	/// <summary>Call the named method on every MonoBehaviour of the game object and its children.</summary>
	public void BroadcastMessage (string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.BroadcastMessage(methodName, parameter, options); }
	public void BroadcastMessage (string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, null, options); }

	/// <summary>Call the named method on the game object and its ancestors.</summary>
	public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.SendMessageUpwards(methodName, value, options); }

	internal override void DestroyNow ()
	{
		if (this is Transform) { Debug.LogError("Can't destroy Transform component of '" + name + "'."); return; }
		if (mDestroyed) return;
		Engine.Kill(this);
		if (mGameObject != null) mGameObject.mComponents.Remove(this);
	}
}
}
