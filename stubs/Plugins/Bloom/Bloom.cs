// Stand-in for the Standard Assets' Bloom image effect (nothing drawn).
using UnityEngine;

/// <summary>
/// Bloom camera effect. Keeps its enabled state and threshold.
/// </summary>

public class Bloom : MonoBehaviour
{
	/// <summary>
	/// Brightness above which pixels bloom (Unity's spelling).
	/// </summary>

	public float bloomThreshhold = 0.5f;
}
