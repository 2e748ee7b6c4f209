// Stand-in for NGUI's RealTime: time that ignores the time scale (here the engine's frame clock).
using UnityEngine;

/// <summary>
/// Real time. The stand-in engine advances a fixed step per frame, so this follows Time.
/// </summary>

static public class RealTime
{
	/// <summary>
	/// Seconds since start.
	/// </summary>

	static public float time { get { return Time.time; } }

	/// <summary>
	/// Seconds since the last frame.
	/// </summary>

	static public float deltaTime { get { return Time.deltaTime; } }
}
