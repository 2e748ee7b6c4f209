/*
 * Fires a single particle burst, from a legacy emitter or else a particle system, each time the
 * object is enabled, then cancels pending bursts and stops emission when disabled.
 */
using UnityEngine;

public class ExplosionParticles : MonoBehaviour
{
	public float delay = 0f;

	ParticleEmitter mEm;
	ParticleSystem mSys;

	void Awake ()
	{
		mEm = GetComponent<ParticleEmitter>();

		if (mEm != null)
		{
			mEm.emit = false;
		}
		else
		{
			mSys = GetComponent<ParticleSystem>();
			if (mSys != null) { mSys.enableEmission = false; mSys.Stop(true); }
		}
	}

	/// <summary>
	/// The small offset defers the burst even when delay is zero.
	/// </summary>
	void OnEnable () { Invoke("Play", 0.001f + delay); }

	void OnDisable ()
	{
		CancelInvoke();

		if (mEm != null)
		{
			mEm.emit = false;
		}
		else if (mSys != null)
		{
			mSys.enableEmission = false;
			mSys.Stop(true);
		}
	}

	void Play ()
	{
		if (mEm != null) mEm.Emit(Mathf.RoundToInt(Random.Range(mEm.minEmission, mEm.maxEmission)));
		else if (mSys != null) { mSys.enableEmission = true; mSys.Play(true); }
	}
}
