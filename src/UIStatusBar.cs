using UnityEngine;

/// <summary>
/// One-line status message shown for a few seconds, then faded out.
/// </summary>

public class UIStatusBar : MonoBehaviour
{
	static UIStatusBar mInst;

	/// <summary>
	/// Label showing the message. It's only active while a message is shown.
	/// </summary>

	public UILabel label;

	/// <summary>
	/// How long a message stays when no duration is given.
	/// </summary>

	public float defaultDuration = 4f;

	[System.NonSerialized] float mHideTime = 0f;

	void Awake ()
	{
		mInst = this;
		label.gameObject.SetActive(false);
	}

	void OnDestroy () { if (mInst == this) mInst = null; }

	void Update ()
	{
		if (mHideTime != 0f && Time.time > mHideTime)
		{
			mHideTime = 0f;
			Hide(false);
		}
	}

	/// <summary>
	/// Show the specified message. A duration of 0 uses the default.
	/// </summary>

	static public void Show (string text, float duration = 0f)
	{
		if (mInst == null) return;
		UILabel lbl = mInst.label;
		TweenAlpha tw = lbl.GetComponent<TweenAlpha>();
		if (tw != null) tw.enabled = false;
		lbl.text = text;
		lbl.alpha = 1f;
		lbl.gameObject.SetActive(true);
		mInst.mHideTime = Time.time + (duration > 0f ? duration : mInst.defaultDuration);
	}

	/// <summary>
	/// Show the message with the specified localization key.
	/// </summary>

	static public void ShowLocalized (string key, float duration = 0f) { Show(Localization.Get(key), duration); }

	/// <summary>
	/// Hide the message, either at once or by fading it out.
	/// </summary>

	static public void Hide (bool immediate)
	{
		if (mInst == null) return;
		GameObject go = mInst.label.gameObject;
		mInst.mHideTime = 0f;

		if (immediate || !go.activeInHierarchy)
		{
			go.SetActive(false);
		}
		else
		{
			TweenAlpha tw = TweenAlpha.Begin(go, 0.5f, 0f);
			tw.SetOnFinished(delegate () { go.SetActive(false); });
		}
	}
}
