using UnityEngine;

/// <summary>
/// Prefabs referenced by the game's scripts.
/// </summary>

public class References : MonoBehaviour
{
	/// <summary>
	/// The active set of references.
	/// </summary>

	static public References instance;

	/// <summary>
	/// Prefabs of floating loot, one picked at random for each drop.
	/// </summary>

	public GameObject[] floatingLootPrefabs;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }
}
