/*
 * Pushes each live particle along the local wind every frame, and shifts the emitter upwind by
 * half the distance a particle drifts over its lifetime. This keeps the haze roughly centred on
 * its object.
 */
using UnityEngine;

/// <summary>
/// Windy haze attached to particle system to give an idea of the wind.
/// </summary>

public class WindHaze : MonoBehaviour
{
	const float maxSpeed = 4f;
	Transform mTrans;
	ParticleSystem mSys;
	float mHeight;
	ParticleSystem.Particle[] mParts;

	void Awake ()
	{
		mTrans = transform;
		mSys = particleSystem;
		mHeight = transform.localPosition.y;
	}

	void Update ()
	{
		if (mSys.particleCount == 0) return;
		// The buffer is allocated once at maxParticles so it can hold any particle count.
		if (mParts == null) mParts = new ParticleSystem.Particle[mSys.maxParticles];

		int count = mSys.GetParticles(mParts);

		// Wind update
		Vector3 dir;
		float power;
		GameWind.GetAt(mTrans.position, out dir, out power, true);
		power *= maxSpeed;

		Vector3 delta = dir * (power * Time.deltaTime);

		for (int i = 0; i < count; ++i)
			mParts[i].position += delta;

		mSys.SetParticles(mParts, count);
		// power × startLifetime is how far a particle drifts, so −0.5 of it places the emitter
		// upwind.
		mTrans.localPosition = new Vector3(0f, mHeight, -power * mSys.startLifetime * 0.5f);
	}
}
