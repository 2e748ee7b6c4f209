// Stand-in for UnityEngine's audio: AudioSource, AudioClip, AudioListener. Nothing is heard; play state follows Time.time.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	/// <summary>A sound: name and length.</summary>
	public sealed class AudioClip : Object
	{
		public int samples;
		public int frequency = 44100;
		public int channels = 1;

		public AudioClip () { name = ""; }

		/// <summary>Length in seconds.</summary>
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		/// <summary>A clip of the given sample count.</summary>
		static public AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	/// <summary>The ears of the scene; keeps the global volume.</summary>
	public sealed class AudioListener : Behaviour
	{
		/// <summary>Master volume.</summary>
		static public float volume = 1f;

		/// <summary>Whether audio is paused.</summary>
		static public bool pause;
	}

	/// <summary>Plays clips; keeps its settings, and plays for the clip's length (or until stopped when looping).</summary>
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public int priority = 128;
		public bool bypassEffects;
		public bool bypassListenerEffects;
		public bool bypassReverbZones;
		public bool ignoreListenerVolume;
		public bool ignoreListenerPause;
		public bool playOnAwake = true;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float pan;
		public float spatialBlend;
		public float spread;
		public float dopplerLevel = 1f;
		[System.NonSerialized] bool mPlaying;
		[System.NonSerialized] float mStart;
		[System.NonSerialized] float mPausedAt = -1f;
		[System.NonSerialized] AudioClip mShot;
		[System.NonSerialized] float mShotEnd;

		/// <summary>Clip length over pitch.</summary>
		float duration { get { return clip != null && pitch != 0f ? clip.length / System.Math.Abs(pitch) : 0f; } }

		/// <summary>Whether the clip (or a one-shot) is playing.</summary>
		public bool isPlaying
		{
			get
			{
				if (mShot != null && Time.time < mShotEnd) return true;
				if (!mPlaying || clip == null) return false;
				if (mPausedAt >= 0f) return false;
				if (!loop && Time.time - mStart >= duration) mPlaying = false;
				return mPlaying;
			}
		}

		/// <summary>Playback position in seconds.</summary>
		public float time
		{
			get
			{
				if (!mPlaying || clip == null) return 0f;
				float t = ((mPausedAt >= 0f ? mPausedAt : Time.time) - mStart) * pitch;
				return loop && clip.length > 0f ? t % clip.length : System.Math.Min(t, clip.length);
			}
			set { mStart = Time.time - (pitch != 0f ? value / pitch : 0f); }
		}

		/// <summary>Starts the clip from the beginning.</summary>
		public void Play ()
		{
			mPlaying = true;
			mPausedAt = -1f;
			mStart = Time.time;
		}

		public void Play (ulong delay) { Play(); }
		public void PlayDelayed (float delay) { Play(); mStart += delay; }

		/// <summary>Plays a clip once over the current one.</summary>
		public void PlayOneShot (AudioClip c, float volumeScale = 1f)
		{
			if (c == null) return;
			mShot = c;
			mShotEnd = Time.time + c.length;
		}

		public void Stop ()
		{
			mPlaying = false;
			mPausedAt = -1f;
			mShot = null;
		}

		public void Pause () { if (mPlaying && mPausedAt < 0f) mPausedAt = Time.time; }

		public void UnPause ()
		{
			if (mPausedAt < 0f) return;
			mStart += Time.time - mPausedAt;
			mPausedAt = -1f;
		}

		/// <summary>Plays a clip at a point (nothing to hear).</summary>
		static public void PlayClipAtPoint (AudioClip clip, Vector3 position, float volume = 1f) { }
	}
}
