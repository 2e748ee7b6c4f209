using UnityEngine;

/// <summary>
/// Interpolation helpers.
/// </summary>

static public class Interpolation
{
	/// <summary>
	/// Bilinear sample of a width x height color buffer at x, y from 0 to 1.
	/// </summary>

	static public Color Sample (Color[] buffer, int width, int height, float x, float y)
	{
		float fx = Mathf.Clamp01(x) * (width - 1);
		float fy = Mathf.Clamp01(y) * (height - 1);
		int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
		int x1 = Mathf.Min(x0 + 1, width - 1), y1 = Mathf.Min(y0 + 1, height - 1);
		fx -= x0;
		fy -= y0;
		Color bottom = Color.Lerp(buffer[y0 * width + x0], buffer[y0 * width + x1], fx);
		Color top = Color.Lerp(buffer[y1 * width + x0], buffer[y1 * width + x1], fx);
		return Color.Lerp(bottom, top, fy);
	}
}
