using UnityEngine;

/// <summary>
/// Base class for most buffs and debuffs.
/// </summary>

public abstract class Buff : Attachable
{
	/// <summary>
	/// If set to false, buff notifications won't show up in the HUD.
	/// </summary>

	static public bool notifications = true;

	// TNet: protocol has changed to use source unit ID. For backwards compatibility the "source" property remains intact.
	[System.NonSerialized]
	uint mSourceID = 0;

	/// <summary>
	/// For backwards compatibility's sake. Old buff table is using "source" property.
	/// </summary>

	public uint source
	{
		get
		{
			return mSourceID;
		}
		set
		{
			if (mSourceID != value)
			{
				mSourceID = value;
				mSourceUnit = GameUnit.Find(value);
			}
		}
	}

	[System.NonSerialized]
	GameUnit mSourceUnit = null;

	/// <summary>
	/// Buffs can come from other sources.
	/// </summary>

	public GameUnit sourceUnit
	{
		get
		{
			return mSourceUnit;
		}
		set
		{
			if (mSourceUnit != value)
			{
				mSourceUnit = value;
				mSourceID = (value != null) ? value.tno.uid : 0;
			}
		}
	}

	/// <summary>
	/// Current strength of the buff.
	/// </summary>

	public float strength;

	/// <summary>
	/// How long the buff will last.
	/// Set to -1 for permanent.
	/// </summary>

	public float duration = -1f;

	/// <summary>
	/// Unit this buff is a part of.
	/// </summary>

	protected GameShip mShip;

	/// <summary>
	/// When does this buff expire?
	/// </summary>

	public long expiration
	{
		get
		{
			if (duration == -1f) return -1;
			return TNManager.serverTime + Mathf.RoundToInt(1000f * duration);
		}
		set
		{
			if (value == -1) duration = -1f;
			else
			{
				float dur = 0.001f * (value - TNManager.serverTime);
				duration = Mathf.Max(0.2f, dur);
			}
		}
	}

	/// <summary>
	/// By default a buff should refresh its effect. Some, such as Haste, should not.
	/// </summary>

	public virtual bool canStack { get { return false; } }

	protected bool mActive, mStarted;

	/// <summary>
	/// Text that will pop up when the buff goes on or goes away.
	/// </summary>

	protected virtual string notificationText { get { return Localization.Get(GetType().ToString()); } }

	/// <summary>
	/// Find the ship this buff is associated with.
	/// </summary>

	protected override void Awake ()
	{
		base.Awake();
		mShip = mUnit as GameShip;
	}

	/// <summary>
	/// Update the expiration time.
	/// </summary>

	void Update ()
	{
		if (!TNManager.isJoiningChannel)
		{
			if (duration != -1f)
			{
				duration -= Time.deltaTime;
				if (duration < 0f) duration = 0f;
			}

			OnUpdate();

			if (duration == 0f) Destroy(this);
		}
	}

	/// <summary>
	/// Register the buff.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		mUnit.RegisterBuff(GetType());

		if (mStarted)
		{
			Activate();
		}
		else if (mUnit.hudText)
		{
			OnNotify(mUnit.hudText, true);
		}
	}

	/// <summary>
	/// Make sure to turn the buff off when this script gets disabled.
	/// </summary>

	protected virtual void OnDisable ()
	{
		Deactivate();

		if (mUnit.gameObject && mUnit.isActive && mUnit.hudText && mUnit.hudText.gameObject)
		{
			OnNotify(mUnit.hudText, false);
		}
	}

	/// <summary>
	/// Apply the buff.
	/// </summary>

	protected virtual void Start ()
	{
		mStarted = true;
		Activate();
	}

	/// <summary>
	/// Adds a notification message.
	/// </summary>

	protected virtual void OnNotify (HUDText hud, bool isActive)
	{
		if (notifications)
		{
			string txt = notificationText;
			if (string.IsNullOrEmpty(txt)) return;

			if (HUDTextConfig.showBuffs)
			{
				if (isActive)
				{
					hud.Add("+" + txt, Color.yellow, 0f);
				}
				else hud.Add("-" + txt, Color.yellow, 0f);
			}
		}
	}

	/// <summary>
	/// If active, update the strength of the buff if it's greater than existing. Update duration if it's longer than what's left.
	/// </summary>

	public bool Refresh (float str, float dur, uint src) { return Refresh(str, dur, GameUnit.Find(src)); }

	/// <summary>
	/// If active, update the strength of the buff if it's greater than existing. Update duration if it's longer than what's left.
	/// </summary>

	public bool Refresh (float str, float dur, GameUnit src)
	{
		if (mActive)
		{
			if (strength < str)
			{
				Deactivate();
				strength = str;
				duration = dur;
				sourceUnit = src;
				Activate();
				return true;
			}
			else if (duration < dur)
			{
				duration = dur;
				sourceUnit = src;
			}
			return false;
		}
		else
		{
			strength = str;
			duration = dur;
			sourceUnit = src;
			return true;
		}
	}

	/// <summary>
	/// Disables the buff, unapplying its effects.
	/// </summary>

	public void Deactivate ()
	{
		if (mActive)
		{
			mActive = false;

			// It's possible for buffs to be removed immediately after they have been added if the object is being destroyed
			if (mUnit != null)
			{
				OnDeactivate();

				// If the ship has been changed, update the stats
				if (mShip != null && mShip == MyPlayer.ownedShip && MyPlayer.onStatsChanged != null)
					MyPlayer.onStatsChanged();
			}
		}
	}

	/// <summary>
	/// Enables the buff, applying its effects.
	/// </summary>

	public void Activate ()
	{
		if (mStarted && !mActive)
		{
			mActive = true;
			OnActivate();

			// If the ship has been changed, update the stats
			if (mShip != null && mShip == MyPlayer.ownedShip && MyPlayer.onStatsChanged != null)
				MyPlayer.onStatsChanged();
		}
	}

	/// <summary>
	/// Apply the buff.
	/// Don't apply more than one buff here. The other one should be created instead.
	/// </summary>

	virtual public void OnActivate () { }

	/// <summary>
	/// One buff - one script, for ease of buff:cause tracking.
	/// If done any other way the tooltip will not be able to figure out what buffs end up adjusting what statistic.
	/// </summary>

	virtual public void OnDeactivate () { }

	/// <summary>
	/// Buff shouldn't really do anything in its OnUpdate.
	/// </summary>

	virtual protected void OnUpdate () { }

	/// <summary>
	/// Does some basic checking before removing the buff. Usually the buff will be in the process of being destroyed anyway.
	/// </summary>

	[ContextMenu("Remove")]
	public void Remove () { if (mUnit != null) mUnit.RemoveBuff(GetType().ToString()); }
}
