using UnityEngine;

/// <summary>
/// Merges the child meshes into one to save draw calls. Nothing is drawn headless, so merging does nothing.
/// </summary>

public class MergeMeshes : MonoBehaviour
{
	/// <summary>
	/// Merge the child meshes (optionally disabling the originals). No-op: there is no rendering.
	/// </summary>

	public void Merge (bool disableOriginals) { }
}
