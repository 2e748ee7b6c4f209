using UnityEngine;

/// <summary>
/// Measures the frame rate while attached (toggled with /fps). Nothing is drawn headless; the value is in 'fps'.
/// </summary>

public class ShowFPS : MonoBehaviour
{
	/// <summary>
	/// Frames per second over the last measured second.
	/// </summary>

	[System.NonSerialized] public float fps = 0f;

	int mFrames = 0;
	float mStart = 0f;

	void Update ()
	{
		++mFrames;
		float now = RealTime.time;

		if (now - mStart >= 1f)
		{
			fps = mFrames / (now - mStart);
			mFrames = 0;
			mStart = now;
		}
	}
}
