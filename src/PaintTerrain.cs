using UnityEngine;

/// <summary>
/// Paints the terrain's splat map by height: sand along the shore, grass inland, rock up high.
/// </summary>

public class PaintTerrain : MonoBehaviour
{
	[System.NonSerialized] public Terrain terrain;

	/// <summary>
	/// Heights (world units) where sand turns to grass and grass turns to rock.
	/// </summary>

	public float grassHeight = 1.5f;
	public float rockHeight = 8f;

	/// <summary>
	/// Height over which one layer blends into the next.
	/// </summary>

	public float blend = 1f;

	/// <summary>
	/// Paint the splat map anew.
	/// </summary>

	public void Repaint ()
	{
		TerrainData td = terrain.terrainData;
		int res = td.alphamapResolution;
		float y0 = terrain.transform.position.y;
		float inv = 1f / (res - 1);
		var map = new float[res, res, 3];

		for (int y = 0; y < res; ++y)
		{
			for (int x = 0; x < res; ++x)
			{
				float h = y0 + td.GetInterpolatedHeight(x * inv, y * inv);
				float grass = Mathf.Clamp01((h - grassHeight) / blend + 0.5f);
				float rock = Mathf.Clamp01((h - rockHeight) / blend + 0.5f);
				map[y, x, 0] = 1f - grass;
				map[y, x, 1] = grass - rock;
				map[y, x, 2] = rock;
			}
		}
		td.SetAlphamaps(0, 0, map);
	}
}
