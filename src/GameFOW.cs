using UnityEngine;

/// <summary>
/// Fog of war on the main camera.
/// </summary>

static public class GameFOW
{
	/// <summary>
	/// Turn the fog of war on or off: observers see everything.
	/// </summary>

	static public void Refresh ()
	{
		var cam = Camera.main;
		if (cam == null) return;
		var fow = cam.GetComponent<FOWImageEffect>();
		if (fow != null) fow.enabled = GameConfig.useFogOfWar && !MyPlayer.isObserver;
	}
}
