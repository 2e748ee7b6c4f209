using UnityEngine;
using TNet;

/// <summary>
/// Scatters trees over the land of the terrain. Areas covered by invalidators (buildings, craters)
/// stay clear.
/// </summary>

public class PlaceTrees : MonoBehaviour
{
	/// <summary>
	/// A circle where no trees may grow.
	/// </summary>

	public class Invalidator
	{
		public Vector3 center;
		public float radiusSqr;
	}

	/// <summary>
	/// Areas kept clear of trees.
	/// </summary>

	static public List<Invalidator> invalidators = new List<Invalidator>();

	static PlaceTrees mInstance;

	[System.NonSerialized] public Terrain terrain;
	[System.NonSerialized] public int seed;
	[System.NonSerialized] public Vector2 size;

	/// <summary>
	/// Trees per 100 square units of land.
	/// </summary>

	public float density = 1f;

	/// <summary>
	/// Trees grow between these heights.
	/// </summary>

	public float minHeight = 1.5f;
	public float maxHeight = 12f;

	[System.NonSerialized] List<Vector3> mTrees = new List<Vector3>();

	void Awake () { mInstance = this; }

	void OnDestroy ()
	{
		if (mInstance == this) mInstance = null;
		invalidators.Clear();
	}

	/// <summary>
	/// Place the trees anew.
	/// </summary>

	public void Repaint ()
	{
		mTrees.Clear();
		var rand = new RandomGenerator((uint)seed);
		int count = Mathf.RoundToInt(size.x * size.y * 0.01f * density);
		float y0 = terrain.transform.position.y;

		for (int i = 0; i < count; ++i)
		{
			Vector3 pos = new Vector3(rand.Range(-0.5f, 0.5f) * size.x, 0f, rand.Range(-0.5f, 0.5f) * size.y);
			pos.y = terrain.SampleHeight(pos) + y0;
			if (pos.y < minHeight || pos.y > maxHeight || IsInvalidated(pos)) continue;
			mTrees.Add(pos);
		}
	}

	static bool IsInvalidated (Vector3 pos)
	{
		for (int i = 0; i < invalidators.size; ++i)
		{
			var inv = invalidators[i];
			float dx = inv.center.x - pos.x;
			float dz = inv.center.z - pos.z;
			if (dx * dx + dz * dz < inv.radiusSqr) return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the trees within the radius of the position.
	/// </summary>

	static public void Invalidate (Vector3 pos, float radius)
	{
		if (mInstance == null) return;
		var trees = mInstance.mTrees;
		float sqr = radius * radius;

		for (int i = trees.size; i > 0; )
		{
			Vector3 t = trees[--i];
			float dx = t.x - pos.x;
			float dz = t.z - pos.z;
			if (dx * dx + dz * dz < sqr) trees.RemoveAt(i);
		}
	}
}
