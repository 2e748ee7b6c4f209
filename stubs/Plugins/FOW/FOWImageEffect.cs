// Stand-in for the fog-of-war plug-in's FOWImageEffect: the camera effect that draws the fog (nothing drawn).
using UnityEngine;

/// <summary>
/// Fog-of-war camera effect. Only its enabled state is kept.
/// </summary>

public class FOWImageEffect : MonoBehaviour { }
