/*
 * Global sound player, kept as a single persistent instance. The static Play methods scale volume
 * by NGUI's sound volume and play the clip as a one-shot on the instance's AudioSource. Each frame
 * the object is placed 10 units from the follow-camera target toward the main camera, with the
 * camera's rotation. Start hands the window show and hide clips to UIWindow.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Global audio playing script.
/// </summary>

public class GameAudio : MonoBehaviour
{
	static public GameAudio instance;

	public AudioClip[] sailFlap;
	public AudioClip[] mastCreak;
	public AudioClip[] waterSplash;
	public AudioClip hitReef;
	public AudioClip hitShip;
	public AudioClip deflect;

	public AudioClip dock;
	public AudioClip build;

	public AudioClip shoreAmbianceDay;
	public AudioClip shoreAmbianceNight;
	public AudioClip gainResources;
	public AudioClip gainItem;
	public AudioClip transferItem;
	public AudioClip trashCan;
	public AudioClip repair;
	public AudioClip tap;
	public AudioClip buy;
	public AudioClip error;
	public AudioClip skillRefresh;
	public AudioClip showWindow;
	public AudioClip hideWindow;
	public AudioClip questComplete;
	public AudioClip cannonFire;
	public AudioClip specialFire;
	public AudioClip mortarFire;
	public AudioClip volleyFire;
	public AudioClip tick;
	public AudioClip capture;
	public AudioClip talentClick;
	public AudioClip buff;
	public AudioClip zoneChallenge;
	public AudioClip zoneVictory;
	public AudioClip zoneDefeat;
	public AudioClip discovery;
	public AudioClip landInWater;
	public AudioClip liftoffFromWater;
	public AudioClip acceptQuest;
	public AudioClip diveDown;
	public AudioClip diveUp;
	public AudioClip riotLoop;
	public AudioClip hire;
	public AudioClip dismiss;

	[System.NonSerialized] Transform mTrans;

	/// <summary>
	/// Where the audio source is.
	/// </summary>

	static public Vector3 position { get { return (instance != null) ? instance.mTrans.position : Vector3.zero; } }

	/// <summary>
	/// Play a random sound from the list.
	/// </summary>

	static public void Play (AudioClip[] clips, float volume = 1f)
	{
		// A null or empty array plays nothing; otherwise one clip is chosen uniformly.
		if (clips == null || clips.Length == 0) return;
		Play(clips[Random.Range(0, clips.Length)], volume);
	}

	/// <summary>
	/// Play the specified sound.
	/// </summary>

	static public void Play (AudioClip clip, float volume = 1f)
	{
		volume *= NGUITools.soundVolume;
		// After scaling, sounds below 0.01 volume are skipped; nothing plays when no instance or
		// AudioSource exists.
		if (volume < 0.01f) return;

		if (instance != null && instance.GetComponent<AudioSource>() != null)
		{
			instance.GetComponent<AudioSource>().PlayOneShot(clip, volume);
		}
	}

	/// <summary>
	/// Set up the global instance and don't destroy it.
	/// </summary>

	void Awake ()
	{
		// The first instance survives scene loads; any later one destroys its own GameObject, so
		// instance always points at the first.
		if (instance == null)
		{
			instance = this;
			mTrans = transform;
			DontDestroyOnLoad(gameObject);
		}
		else Destroy(gameObject);
	}

	void Start ()
	{
		UIWindow.showSound = showWindow;
		UIWindow.hideSound = hideWindow;
	}

	void Update ()
	{
		Camera cam = Camera.main;
		if (cam == null) return;
		Transform trans = cam.transform;
		// The sound source sits 10 units along the line from the camera target toward the camera.
		mTrans.position = Drararix.FollowCameraTarget.position + (trans.position - Drararix.FollowCameraTarget.position).normalized * 10f;
		mTrans.rotation = trans.rotation;
	}
}
