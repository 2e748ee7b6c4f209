using UnityEngine;

/// <summary>
/// The water plane. Others reach its renderer through the instance.
/// </summary>

public class DrararixWater : MonoBehaviour
{
	/// <summary>
	/// The active water plane.
	/// </summary>

	static public DrararixWater instance;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }
}
