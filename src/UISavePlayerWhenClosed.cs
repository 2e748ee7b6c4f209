/*
 * Saves the player whenever this object is disabled, if a save is pending.
 */
using UnityEngine;

/// <summary>
/// Simple script that will save the player if the game window is closed.
/// </summary>

public class UISavePlayerWhenClosed : MonoBehaviour
{
	void OnDisable () { if (MyPlayer.saveNeeded) MyPlayer.Save(true); }
}
