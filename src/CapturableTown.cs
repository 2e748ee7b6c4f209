using UnityEngine;

/// <summary>
/// Captures a town: the ships must be at its respawn point in front of the dock.
/// </summary>

public class CapturableTown : Capturable
{
	protected override Vector3 capturePoint { get { return ((GameTown)mUnit).respawnPos; } }
}
