using UnityEngine;

/// <summary>
/// Button choosing what clicks on the world map do (the stage): 0 chooses a zone to play in,
/// 1 blocks or unblocks zones, and 2 gives zones to factions.
/// </summary>

public class UIEditWorldMap : MonoBehaviour
{
	/// <summary>
	/// Current stage. Back to 0 when the map's scene goes away.
	/// </summary>

	static public int stage = 0;

	/// <summary>
	/// Stage this button selects.
	/// </summary>

	public int value = 0;

	void OnClick () { stage = value; }
	void OnDestroy () { stage = 0; }
}
