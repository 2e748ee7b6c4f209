using UnityEngine;

/// <summary>
/// Sinks a few shipwrecks in the shallows, where they can be salvaged.
/// </summary>

public class PlaceShipWrecks : MonoBehaviour
{
	[System.NonSerialized] public Terrain terrain;
	[System.NonSerialized] public int seed;
	[System.NonSerialized] public Vector2 size;

	/// <summary>
	/// Wreck model. Without one, wrecks are empty objects.
	/// </summary>

	public GameObject prefab;

	/// <summary>
	/// Number of wrecks to place.
	/// </summary>

	public int count = 6;

	/// <summary>
	/// Wrecks lie between these depths.
	/// </summary>

	public float minHeight = -6f;
	public float maxHeight = -1.5f;

	/// <summary>
	/// Place the wrecks anew, as children of this object.
	/// </summary>

	public void Repaint ()
	{
		for (int i = transform.childCount; i > 0; ) Destroy(transform.GetChild(--i).gameObject);

		var rand = new RandomGenerator((uint)seed);
		float y0 = terrain.transform.position.y;
		int placed = 0;

		for (int i = 0; i < count * 50 && placed < count; ++i)
		{
			Vector3 pos = new Vector3(rand.Range(-0.5f, 0.5f) * size.x, 0f, rand.Range(-0.5f, 0.5f) * size.y);
			pos.y = terrain.SampleHeight(pos) + y0;
			if (pos.y < minHeight || pos.y > maxHeight) continue;

			var rot = Quaternion.Euler(0f, rand.Range(0f, 360f), 0f);
			GameObject go = (prefab != null) ? (Instantiate(prefab, pos, rot) as GameObject) : new GameObject("Shipwreck");
			go.transform.parent = transform;
			go.transform.position = pos;
			go.transform.rotation = rot;
			if (go.GetComponent<Shipwreck>() == null) go.AddComponent<Shipwreck>();
			++placed;
		}
	}
}
