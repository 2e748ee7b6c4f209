using UnityEngine;

/// <summary>
/// A light source on a building (e.g. a lighthouse's lamp) that can be faded in and out.
/// Nothing is drawn headless, so only the alpha is kept.
/// </summary>

public class GameLightSource : MonoBehaviour
{
	/// <summary>
	/// Brightness of the light, 0 (off) to 1 (full).
	/// </summary>

	public float alpha = 1f;
}
