/*
 * Flickering ship light: it fades in with the effect's alpha and flickers within 30% of its
 * starting intensity at night, and the owner destroys it once no ship is followed.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Visual effect showing that a flare effect is taking place.
/// </summary>

public class LanternEffect : Effect
{
	public Light lightSource;

	float mNextUpdate = 0f;
	float mIntensity = 1f;
	float mTargetIntensity = 1f;

	protected override void OnStart ()
    {
		mIntensity = lightSource.intensity;
		mTargetIntensity = mIntensity;
		// Starting at zero lets the light fade in.
		lightSource.intensity = 0f;
	}

	protected override void OnUpdate (bool alphaChanged)
    {
		if (!mShip && tno.isMine) tno.DestroySelf();
		else
		{
			if (mShip != null) transform.rotation = mShip.transform.rotation;

			if (mNextUpdate < Time.time)
			{
				mNextUpdate = Time.time + Random.Range(0.2f, 0.3f);
				mTargetIntensity = mIntensity + Random.Range(-mIntensity * 0.3f, mIntensity * 0.3f);
			}
			float target = GameSun.isNightTime ? mTargetIntensity : 0f;
			// Each frame eases toward the target and then scales by alpha; by day the target is 0,
			// so the light dims and switches off below 0.01.
			lightSource.intensity = alpha * Mathf.Lerp(lightSource.intensity, target, Time.deltaTime * 5f);
			lightSource.enabled = lightSource.intensity > 0.01f;
		}
	}
}
