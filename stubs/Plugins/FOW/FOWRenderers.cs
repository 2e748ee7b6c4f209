// Stand-in for the fog-of-war plug-in's FOWRenderers: hides renderers under the fog (no fog here).
using UnityEngine;

/// <summary>
/// Shows or hides the object's renderers by the fog. No fog is drawn, so it is always visible.
/// </summary>

public class FOWRenderers : MonoBehaviour
{
	/// <summary>
	/// Whether the object is outside the fog: always true.
	/// </summary>

	public bool isVisible { get { return true; } }
}
