/*
 * Plays background music by crossfading two looping audio sources between a static special clip, a
 * combat playlist and a normal playlist. Each frame UpdateQueue picks the wanted clip and fade
 * speed, then UpdateFading advances the blend and swaps sources once a fade completes. Output
 * volume is the blend times this component's volume times the saved global music volume.
 */
using UnityEngine;

public class GameMusic : MonoBehaviour
{
	enum Playlist : int { None = 0, Normal = 1, Combat = 2, Special = 3 };
	static bool mLoaded = false;

	static float mGlobalVolume = 1f;
	/// <summary>
	/// Loaded lazily from player preferences with a default of 0.35; the setter reads the getter
	/// first, so stored data is loaded before comparing and only real changes get saved.
	/// </summary>
	static public float globalVolume
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mGlobalVolume = PlayerPrefs.GetFloat("Music", 0.35f);
			}
			return mGlobalVolume;
		}
		set
		{
			if (globalVolume != value)
			{
				mLoaded = true;
				mGlobalVolume = value;
				PlayerPrefs.SetFloat("Music", value);
			}
		}
	}

	public static AudioClip special;
	public AudioClip[] normal;
	public AudioClip[] combat;

	public float volume = 1f;

	Playlist mPlaylist;
	AudioSource mPrev;
	AudioSource mCurrent;
	AudioClip mClip;
	float mVolume = 1f;
	float mSpeed = 0.5f;
	float mMaxDuration = 0f;

	float mCombatEnd = 0f;

	void Start ()
	{
		mCurrent = gameObject.AddComponent<AudioSource>();
		mPrev = gameObject.AddComponent<AudioSource>();
		mCurrent.bypassEffects = true;
		mPrev.bypassEffects = true;
		mCurrent.loop = true;
		mPrev.loop = true;
		mCurrent.rolloffMode = AudioRolloffMode.Linear;
		mPrev.rolloffMode = AudioRolloffMode.Linear;
		mCurrent.priority = 0;
		mPrev.priority = 0;
	}

	void Update ()
	{
		UpdateQueue();
		UpdateFading();
	}

	void UpdateQueue ()
	{
		// What should be the state of the current playlist?
		Playlist list;

		if (special != null)
		{
			list = Playlist.Special;
		}
		else
		{
			GameShip ship = MyPlayer.ship;
			// Combat music lasts until two seconds after enemies were last seen nearby.
			if (ship != null && ship.isActive && ship.enemiesNearby) mCombatEnd = Time.time + 2f;

			// Either normal or combat playlist -- never none
			list = (mCombatEnd > Time.time) ? Playlist.Combat : Playlist.Normal;
		}

		// A new clip is chosen when the playlist changes or a normal song's random 60 to 120
		// second limit expires, which is set only with more than one normal clip.
		if (mPlaylist != list || (mMaxDuration != 0f && mMaxDuration < Time.time))
		{
			mClip = null;
			mPlaylist = list;
			mMaxDuration = 0f;
			mSpeed = 1f;

			if (mPlaylist == Playlist.Special)
			{
				mClip = special;
			}
			else if (mPlaylist == Playlist.Normal)
			{
				if (MyPlayer.ship != null && MyPlayer.ship.health < 0.8f)
				{
					UIProTip.Show(ProTip.Repair, "Skill - Repair");
				}

				if (normal.Length == 0)
				{
					mSpeed = 0.25f;
				}
				else
				{
					int ind = Random.Range(0, normal.Length);
					mClip = normal[ind];

					// Make sure the clip is not the same as current clip
					if (mClip == mCurrent.clip)
					{
						ind = NGUIMath.RepeatIndex(ind + 1, normal.Length);
						mClip = normal[ind];
					}

					// Randomize song duration
					if (normal.Length > 1)
						mMaxDuration = Time.time + Random.Range(60f, 120f);

					mSpeed = 0.5f;
				}
			}
			else if (mPlaylist == Playlist.Combat)
			{
				if (MyPlayer.ship.enemiesNearby)
				{
					UIProTip.Show(8);
					UIProTip.Show(9);
				}

				if (combat.Length == 0)
				{
					mSpeed = 0.25f;
				}
				else
				{
					int ind = Random.Range(0, combat.Length);
					mClip = combat[ind];
				}
			}
			else
			{
				mClip = null;
				mSpeed = 0.25f;
			}
		}
	}

	void UpdateFading ()
	{
		// At speed 0.5 a full fade takes two seconds; at 0.25, used when no clip exists, four.
		mVolume += Time.deltaTime * mSpeed;
		mVolume = Mathf.Clamp01(mVolume);

		if (mCurrent.clip != null) mCurrent.volume = mVolume * volume * globalVolume;
		if (mPrev.clip != null)
		{
			mPrev.volume = (1f - mVolume) * volume * globalVolume;

			if (mPrev.volume == 0f)
			{
				mPrev.Stop();
				mPrev.clip = null;
			}
		}

		// Sources swap only after a fade finishes, so a change requested mid-fade waits; the new
		// clip starts at a random point.
		if (mVolume == 1f && mCurrent.clip != mClip)
		{
			AudioSource src = mCurrent;
			mCurrent = mPrev;
			mPrev = src;
			mVolume = 0f;

			mCurrent.clip = mClip;
			mCurrent.volume = 0f;
			mCurrent.time = (mClip != null) ? Random.Range(0f, mClip.length) : 0f;

			if (mClip != null)
			{
				mCurrent.enabled = true;
				mCurrent.Play();
			}
		}
	}
}
