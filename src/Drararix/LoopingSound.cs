using UnityEngine;

namespace Drararix
{
/// <summary>
/// Looping sounds.
/// </summary>

[AddComponentMenu("Common/Looping Sound")]
public class LoopingSound : MonoBehaviour
{
	public AudioSource source;

	Transform mTrans;
	Transform mTarget;
	int mCounter = 0;
	[System.NonSerialized] public float expiration = -1f;
	bool mIsValid = true;

	void OnDestroy () { while (!Stop()) { } }

	/// <summary>
	/// Play the looping sound effect. Returns whether this instance is now playing the clip.
	/// </summary>

	public bool Play (AudioClip clip, float volume)
	{
		if (!mIsValid) return false;

		if (mCounter == 0)
		{
			mCounter = 1;
			mTrans = transform;
			source = GameTools.PlaySound(clip, 1f, 1f, mTrans.position, true);

			if (source != null)
			{
				source.volume = 0f;
				TweenVolume.Begin(source.gameObject, 0.5f, volume * NGUITools.soundVolume);
				return true;
			}
		}
		else if (source != null)
		{
			if (source == null || source.clip == clip)
			{
				++mCounter;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Remove one instance from the looping sound and return true if the sound was deleted.
	/// </summary>

	public bool Stop ()
	{
		if (mCounter > 0)
		{
			if (--mCounter == 0)
			{
				if (source != null)
				{
					TweenVolume.Begin(source.gameObject, 0.5f, 0f);
					Destroy(source.gameObject, 0.5f);
				}
				Destroy(this, 0.5f);
				mIsValid = false;
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Move the source along with the object we're attached to.
	/// </summary>

	void LateUpdate ()
	{
		if (mIsValid)
		{
			if (expiration > 0f)
			{
				expiration -= Time.deltaTime;
				if (expiration < 0f) { mCounter = 1; Stop(); return; }
			}

			if (source != null)
			{
				if (mTarget == null) mTarget = source.transform;
				mTarget.position = mTrans.position;
			}
			else Destroy(this);
		}
	}

	/// <summary>
	/// Start playing the specified clip on a looping sound effect.
	/// </summary>

	static public AudioSource Play (GameObject go, AudioClip clip, float volume, float expiration = -1f)
	{
		if (NGUITools.soundVolume > 0.01f) // Mute-respecting play
		{
			LoopingSound[] ls = go.GetComponentsInChildren<LoopingSound>();

			foreach (LoopingSound l in ls)
			{
				if (l.Play(clip, volume))
				{
					return l.source;
				}
			}

			LoopingSound added = go.AddComponent<LoopingSound>();
			added.expiration = expiration;

			if (!added.Play(clip, volume))
			{
				Destroy(added);
				return null;
			}
			return added.source;
		}
		return null;
	}

	/// <summary>
	/// Stop playing the specified clip on a looping sound effect.
	/// </summary>

	static public void Stop (GameObject go, AudioClip clip)
	{
		LoopingSound[] ls = go.GetComponentsInChildren<LoopingSound>();

		foreach (LoopingSound l in ls)
		{
			if (l.source != null && l.source.clip == clip)
			{
				while (!l.Stop()) { }
				return;
			}
		}
	}
}
}
