// Stand-in for UnityEngine.Time: game time advancing by a fixed step per frame.
namespace UnityEngine
{
/// <summary>Frame timing. Each frame lasts 0.02 s of real time, scaled by timeScale for game time.</summary>
public class Time
{
	internal static bool mInFixed = false;
	internal static float mLevelLoadTime = 0f;
	static double mTime = 0.0;
	static double mUnscaled = 0.0;
	static float mDelta = 0f;
	static int mFrame = 0;

	/// <summary>Game time in seconds since the start.</summary>
	static public float time { get { return (float)mTime; } }

	/// <summary>Game time of the current frame (fixedDeltaTime inside FixedUpdate).</summary>
	static public float deltaTime { get { return mInFixed ? fixedDeltaTime : mDelta; } }

	static public float smoothDeltaTime { get { return mDelta; } }

	/// <summary>Step of FixedUpdate.</summary>
	static public float fixedDeltaTime { get; set; } = Engine.step;

	static public float fixedTime { get { return (float)mTime; } }

	/// <summary>Frame length ignoring timeScale.</summary>
	static public float unscaledDeltaTime { get { return mFrame > 0 ? Engine.step : 0f; } }

	static public float unscaledTime { get { return (float)mUnscaled; } }

	/// <summary>Unscaled time since the start (advances by frames, not the wall clock).</summary>
	static public float realtimeSinceStartup { get { return (float)mUnscaled; } }

	static public float timeSinceLevelLoad { get { return (float)mTime - mLevelLoadTime; } }

	static public int frameCount { get { return mFrame; } }

	/// <summary>Speed of game time.</summary>
	static public float timeScale { get; set; } = 1f;

	static public float maximumDeltaTime { get; set; } = 0.3333333f;

	internal static void Advance ()
	{
		++mFrame;
		mDelta = Engine.step * timeScale;
		mTime += 0.02 * timeScale;
		mUnscaled += 0.02;
	}

	internal static void Reset ()
	{
		mTime = mUnscaled = 0.0;
		mDelta = mLevelLoadTime = 0f;
		mFrame = 0;
		timeScale = 1f;
		fixedDeltaTime = Engine.step;
		mInFixed = false;
	}
}
}
