// Stand-in for Unity's Terrain and TerrainData: a heightmap that queries, collisions and the game sample.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Heightmap (normalized heights, [row z, column x]) spread over a world size.
	/// </summary>

	public class TerrainData : Object
	{
		int mRes = 513;
		Vector3 mSize = new Vector3(2000f, 600f, 2000f);
		float[,] mHeights = new float[513, 513];
		float[,,] mAlpha;

		/// <summary>Number of height samples along each side; setting it clears the heights.</summary>
		public int heightmapResolution
		{
			get { return mRes; }
			set
			{
				mRes = Mathf.Max(2, value);
				mHeights = new float[mRes, mRes];
			}
		}

		/// <summary>Samples along x.</summary>
		public int heightmapWidth { get { return mRes; } }

		/// <summary>Samples along z.</summary>
		public int heightmapHeight { get { return mRes; } }

		/// <summary>World size: width (x), greatest height (y), length (z).</summary>
		public Vector3 size { get { return mSize; } set { mSize = value; } }

		/// <summary>World distance between samples (x, z) and the height of a normalized 1 (y).</summary>
		public Vector3 heightmapScale { get { return new Vector3(mSize.x / (mRes - 1), mSize.y, mSize.z / (mRes - 1)); } }

		/// <summary>Copy of a block of normalized heights, [row, column].</summary>
		public float[,] GetHeights (int xBase, int yBase, int width, int height)
		{
			float[,] h = new float[height, width];
			for (int y = 0; y < height; ++y)
				for (int x = 0; x < width; ++x)
					h[y, x] = mHeights[yBase + y, xBase + x];
			return h;
		}

		/// <summary>Writes a block of normalized heights (clamped to 0..1), [row, column].</summary>
		public void SetHeights (int xBase, int yBase, float[,] heights)
		{
			int rows = heights.GetLength(0), cols = heights.GetLength(1);

			for (int y = 0; y < rows; ++y)
			{
				int ty = yBase + y;
				if (ty < 0 || ty >= mRes) continue;

				for (int x = 0; x < cols; ++x)
				{
					int tx = xBase + x;
					if (tx >= 0 && tx < mRes) mHeights[ty, tx] = Mathf.Clamp01(heights[y, x]);
				}
			}
		}

		/// <summary>World height (above the terrain's position) of one sample.</summary>
		public float GetHeight (int x, int y)
		{
			x = Mathf.Clamp(x, 0, mRes - 1);
			y = Mathf.Clamp(y, 0, mRes - 1);
			return mHeights[y, x] * mSize.y;
		}

		/// <summary>World height (above the terrain's position) between samples, at normalized coordinates 0..1.</summary>
		public float GetInterpolatedHeight (float u, float v)
		{
			float fx = Mathf.Clamp01(u) * (mRes - 1), fz = Mathf.Clamp01(v) * (mRes - 1);
			int x0 = Mathf.Min((int)fx, mRes - 2), z0 = Mathf.Min((int)fz, mRes - 2);
			float tx = fx - x0, tz = fz - z0;
			float[,] h = mHeights;
			float a = h[z0, x0] + (h[z0, x0 + 1] - h[z0, x0]) * tx;
			float b = h[z0 + 1, x0] + (h[z0 + 1, x0 + 1] - h[z0 + 1, x0]) * tx;
			return (a + (b - a) * tz) * mSize.y;
		}

		/// <summary>Side of the splat (texture weight) map.</summary>
		public int alphamapResolution = 512;

		/// <summary>Number of splat layers last set.</summary>
		public int alphamapLayers { get { return (mAlpha != null) ? mAlpha.GetLength(2) : 0; } }

		/// <summary>Copy of a block of splat weights, [row, column, layer].</summary>
		public float[,,] GetAlphamaps (int x, int y, int width, int height)
		{
			int layers = alphamapLayers;
			float[,,] a = new float[height, width, layers];
			if (mAlpha == null) return a;
			for (int j = 0; j < height; ++j)
				for (int i = 0; i < width; ++i)
					for (int l = 0; l < layers; ++l)
						a[j, i, l] = mAlpha[y + j, x + i, l];
			return a;
		}

		/// <summary>Writes a block of splat weights, [row, column, layer].</summary>
		public void SetAlphamaps (int x, int y, float[,,] map)
		{
			int layers = map.GetLength(2);
			if (mAlpha == null || mAlpha.GetLength(2) != layers) mAlpha = new float[alphamapResolution, alphamapResolution, layers];
			for (int j = 0; j < map.GetLength(0); ++j)
				for (int i = 0; i < map.GetLength(1); ++i)
					for (int l = 0; l < layers; ++l)
						mAlpha[y + j, x + i, l] = map[j, i, l];
		}
	}

	/// <summary>
	/// Terrain: its transform position is the heightmap's corner (lowest x, z) and base height.
	/// </summary>

	public class Terrain : Behaviour
	{
		/// <summary>Heights of this terrain.</summary>
		public TerrainData terrainData;

		static readonly List<Terrain> mList = new List<Terrain>();

		/// <summary>Registers the terrain for activeTerrain.</summary>
		public Terrain () { lock (mList) mList.Add(this); }

		/// <summary>The first existing terrain on an active object.</summary>
		static public Terrain activeTerrain
		{
			get
			{
				lock (mList)
				{
					mList.RemoveAll(t => t == null);
					foreach (Terrain t in mList) if (t.gameObject != null && t.gameObject.activeInHierarchy) return t;
				}
				return null;
			}
		}

		/// <summary>Height of the surface below a world position, relative to the terrain's position (edge heights outside, 0 without data).</summary>
		public float SampleHeight (Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			Vector3 o = transform.position, size = terrainData.size;
			return terrainData.GetInterpolatedHeight((worldPosition.x - o.x) / size.x, (worldPosition.z - o.z) / size.z);
		}

		/// <summary>World position of the terrain's corner.</summary>
		public Vector3 GetPosition () { return transform.position; }

		/// <summary>Kept for callers: nothing is drawn.</summary>
		public void Flush () { }
	}
}
