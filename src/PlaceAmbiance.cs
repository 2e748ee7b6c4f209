using UnityEngine;

/// <summary>
/// Scatters ambient objects (rocks, birds, sounds) along the coast.
/// </summary>

public class PlaceAmbiance : MonoBehaviour
{
	[System.NonSerialized] public Terrain terrain;
	[System.NonSerialized] public int seed;
	[System.NonSerialized] public Vector2 size;

	/// <summary>
	/// Objects to choose from.
	/// </summary>

	public GameObject[] prefabs;

	/// <summary>
	/// Number of objects to place.
	/// </summary>

	public int count = 10;

	/// <summary>
	/// Place the objects anew, as children of this object, on the coast (0 to 2 units above the sea).
	/// </summary>

	public void Repaint ()
	{
		for (int i = transform.childCount; i > 0; ) Destroy(transform.GetChild(--i).gameObject);
		if (prefabs == null || prefabs.Length == 0) return;

		var rand = new RandomGenerator((uint)seed);
		float y0 = terrain.transform.position.y;
		int placed = 0;

		for (int i = 0; i < count * 50 && placed < count; ++i)
		{
			Vector3 pos = new Vector3(rand.Range(-0.5f, 0.5f) * size.x, 0f, rand.Range(-0.5f, 0.5f) * size.y);
			pos.y = terrain.SampleHeight(pos) + y0;
			if (pos.y < 0f || pos.y > 2f) continue;

			var go = Instantiate(prefabs[rand.Range(prefabs.Length)], pos, Quaternion.Euler(0f, rand.Range(0f, 360f), 0f)) as GameObject;
			go.transform.parent = transform;
			++placed;
		}
	}
}
