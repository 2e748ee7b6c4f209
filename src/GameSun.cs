/*
 * Drives a day–night cycle from the shared server clock so every player sees the same time of day.
 * The owner of the network object picks the start time and sends it to the others as a saved call,
 * so players who join later also receive it. Each frame the elapsed server time is turned into a
 * 0–1 day fraction, the attached animation is sampled at that point to pose and colour the light,
 * and the resulting direction, colour and intensity are copied into static fields for other code
 * to read.
 */
using UnityEngine;
using TNet;

/// <summary>
/// The sun, which controls both the direction and the color of the light.
/// The environment is expected to have a directional light source attached.
/// </summary>

[RequireComponent(typeof(Animation))]
public class GameSun : TNBehaviour
{
	Animation mAnim;
	Transform mTrans;
	AnimationState mState;
	Light mLight;

	static public Vector3 direction = Vector3.down;
	static public float time = 0.25f;
	static public Color color = Color.white;
	static public float intensity = 0.65f;

	/// <summary>
	/// Night covers fractions below 0.23 and above 0.93, wrapping across 0.
	/// </summary>
	static public bool isNightTime { get { return (time < 0.23f || time > 0.93f); } }

	// Server time at which the day cycle started.
	long mStart = 0;
	float mLastTime = -1f;
	float mLastQuality = -1f;

	// Current time of day, from 0 to 1.
	public float dayTime = 0.25f;

	// How long does one day last, in seconds
	public float dayLength = 60f * 2f;

	void Awake ()
	{
		mTrans = transform;
		mLight = light;
	}

	void Update ()
	{
		if (TNManager.isJoiningChannel) return;

		if (mStart == 0)
		{
			// Non-owners stay idle until SetStartTime delivers the owner's start time.
			if (!tno.isMine) return;
			mStart = TNManager.serverTime;
			tno.Send("SetStartTime", Target.OthersSaved, mStart);
		}

		if (dayLength > 0f)
		{
			// Server time is in milliseconds and the cycle starts at 0.25; with dayLength 120 and
			// 30 s elapsed, val is 0.25 + 30000 × 0.001 / 120 = 0.5, and only the fractional part
			// is kept, so 1.3 wraps to 0.3.
			double val = 0.25f + (TNManager.serverTime - mStart) * 0.001 / dayLength;
			dayTime = (float)(val - (long)val);
			time = dayTime;
		}

		if (mLastTime != dayTime)
		{
			mLastTime = dayTime;

			if (mAnim == null)
			{
				mAnim = GetComponent<Animation>();
				mAnim.Play();

				// Only the first animation state is used to drive the cycle.
				foreach (AnimationState state in mAnim)
				{
					mState = state;
					break;
				}

				mAnim.enabled = false;
			}

			mState.normalizedTime = dayTime;
			// The animation is enabled just long enough to sample, so it never advances on its own
			// clock.
			mAnim.enabled = true;
			mAnim.Sample();
			mAnim.enabled = false;

			direction = mTrans.rotation * Vector3.forward;
			color = mLight.color;
			intensity = mLight.intensity;
		}

		if (mLastQuality != GraphicsQuality.level)
		{
			mLastQuality = GraphicsQuality.level;
			UpdateShadows();
		}
	}

	public void UpdateShadows ()
	{
		// The toggle currently being changed takes precedence over the saved "Shadows" preference.
		mLight.shadows = ((UIToggle.current != null) ? UIToggle.current.value : PlayerPrefs.GetInt("Shadows") == 1) ?
			LightShadows.Hard : LightShadows.None;
	}

	[RFC] protected void SetStartTime (long val) { mStart = val; }
}
