using UnityEngine;

/// <summary>
/// Buff applied to a unit when the player is hiding.
/// </summary>

public class BuffStealth : Buff {}
