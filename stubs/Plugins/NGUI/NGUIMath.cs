// Stand-in for NGUI's NGUIMath: the helper math the game calls.
using UnityEngine;

/// <summary>
/// Math helpers.
/// </summary>

static public class NGUIMath
{
	/// <summary>
	/// Wrap the index into 0..max-1.
	/// </summary>

	static public int RepeatIndex (int val, int max)
	{
		if (max < 1) return 0;
		val %= max;
		return (val < 0) ? val + max : val;
	}

	/// <summary>
	/// Fraction of the way a spring of this strength moves in the time, frame-rate independent.
	/// </summary>

	static public float SpringLerp (float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		return 1f - Mathf.Exp(-strength * deltaTime);
	}

	/// <summary>
	/// Spring toward the target value.
	/// </summary>

	static public float SpringLerp (float from, float to, float strength, float deltaTime)
	{
		return Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>
	/// Spring toward the target position.
	/// </summary>

	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>
	/// Spring toward the target rotation.
	/// </summary>

	static public Quaternion SpringLerp (Quaternion from, Quaternion to, float strength, float deltaTime)
	{
		return Quaternion.Slerp(from, to, SpringLerp(strength, deltaTime));
	}
}
