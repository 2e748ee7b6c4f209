using UnityEngine;

/// <summary>
/// A behaviour created from code (e.g. mods) whose per-frame work is a delegate.
/// </summary>

public class RuntimeBehaviour : MonoBehaviour
{
	/// <summary>
	/// Called every frame while set.
	/// </summary>

	[System.NonSerialized] public System.Action<RuntimeBehaviour> onUpdate;

	/// <summary>
	/// Create a new game object with the name and a RuntimeBehaviour on it.
	/// </summary>

	static public RuntimeBehaviour Create (string name)
	{
		GameObject go = new GameObject(name);
		return go.AddComponent<RuntimeBehaviour>();
	}

	void Update () { if (onUpdate != null) onUpdate(this); }
}
