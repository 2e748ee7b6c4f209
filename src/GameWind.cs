using UnityEngine;

/// <summary>
/// The wind blowing over the zone: a flat unit direction and a strength from 0 to 1.
/// It is a steady wind from the south-west at half strength.
/// </summary>

static public class GameWind
{
	/// <summary>
	/// Strength of the wind, 0 to 1.
	/// </summary>

	static public float strength = 0.5f;

	/// <summary>
	/// Direction the wind blows toward, flat and of unit length.
	/// </summary>

	static public Vector3 direction = new Vector3(0.70710678f, 0f, 0.70710678f);

	/// <summary>
	/// Wind at the specified position. The atmospheric wind up high is the same wind.
	/// </summary>

	static public void GetAt (Vector3 pos, out Vector3 dir, out float str, bool atmospheric = false)
	{
		dir = direction;
		str = strength;
	}
}
