using UnityEngine;
using TNet;

/// <summary>
/// Added to all spellcasting effects, keeping track of their life time. So long as an effect is somewhere in the memory,
/// players who connect past it will automatically transfer it over to them.
/// </summary>

public abstract class Effect : TNBehaviour
{
	/// <summary>
	/// Faction affected by this spell. -1 means everyone.
	/// </summary>

	public int factionID = 0;

	/// <summary>
	/// The amount of damage done over the period of the spell.
	/// </summary>

	public float strength = 0f;

	/// <summary>
	/// Game unit that created this effect.
	/// </summary>

	[System.NonSerialized]
	public GameUnit source;

	/// <summary>
	/// Optional list of game objects that will be detached from the effect when it gets destroyed.
	/// </summary>

	public GameObject[] detach;

	/// <summary>
	/// Deserialize the effect.
	/// </summary>

	public void Deserialize (DataNode node) { if (node != null) OnDeserialize(node); }

	/// <summary>
	/// Which game object the effect will be following.
	/// </summary>

	protected Transform mTarget;

	/// <summary>
	/// Cached transform.
	/// </summary>

	protected Transform mTrans;

	/// <summary>
	/// GameShip structure, if set.
	/// </summary>

	protected GameShip mShip;

	/// <summary>
	/// Whether the effect is clinging to its target.
	/// </summary>

	protected bool mFollowing = false;

	/// <summary>
	/// 0 -> 1 range used for fade-in effect.
	/// </summary>

	protected float mAlpha = 0f;

	/// <summary>
	/// Cache the transform reference.
	/// </summary>

	void Awake () { mTrans = transform; }

	static public List<Effect> list = new List<Effect>();

	/// <summary>
	/// Keep track of this effect.
	/// </summary>

	protected override void OnEnable ()
    {
		base.OnEnable();
		list.Add(this);
	}

	/// <summary>
	/// Stop keeping track of this effect.
	/// </summary>

	protected virtual void OnDisable ()
    {
		source = null;
		targetID = -1;
		playerID = -1;
		factionID = 0;
		quality = 10;
		list.Remove(this);
	}

	/// <summary>
	/// Active fade time remaining.
	/// </summary>

	public float duration = -1f;

	/// <summary>
	/// If this effect is targeting something, the ID of the target.
	/// </summary>

	public int targetID = -1;

	/// <summary>
	/// Starting work.
	/// </summary>

	void Start ()
    {
		// If we have a target ship set, find it
		if (targetID != -1)
		{
			mFollowing = true;
			TNObject tno = TNObject.Find((uint)targetID);

			if (tno != null)
			{
				mTarget = tno.transform;
				mShip = tno.GetComponent<GameShip>();
			}
		}

		if (mShip == null)
		{
			// Project the effect onto the ground
			Vector3 pos = transform.position;
			pos.y = Mathf.Max(GameTools.SampleHeight(pos), 0f);
			transform.position = pos;
		}
		else if (mShip is GameAirShip)
		{
			// Project the effect onto the ground (disable if on a boat that's flying)
			GameAirShip ship = mShip as GameAirShip;

			if (ship == null || !ship.isFlying)
			{
				Vector3 pos = transform.position;
				pos.y = Mathf.Max(GameTools.SampleHeight(pos), 0f);
				transform.position = pos;
			}
		}
		OnStart();
	}

	/// <summary>
	/// Player ID that created this effect.
	/// </summary>

	[System.NonSerialized]
	public int playerID = -1;
	[System.NonSerialized]
	public byte quality = 10;

	[RFC]
	protected void SyncEffect (float duration, float alpha, byte quality)
	{
		this.duration = duration;
		this.quality = quality;
		mAlpha = alpha;
	}

	protected virtual void Sync (Player target)
	{
		tno.Send("SyncEffect", target, duration, mAlpha, quality);
	}

	/// <summary>
	/// Update the time to live.
	/// </summary>

	void Update ()
	{
		bool decay = false;

		// If there is a target, use its position instead of ours
		if (mShip)
		{
			mTrans.position = mTarget.position;

			if (!mShip.isActive)
			{
				if (duration != -1f) decay = true;
				mFollowing = false;
				mTarget = null;
				mShip = null;
			}
		}
		else if (mTarget)
		{
			mTrans.position = mTarget.position;
		}
		else if (mFollowing)
		{
			if (duration != -1f)
			{
				decay = true;
			}
			else
			{
				mFollowing = false;
			}
		}

		float delta = Time.deltaTime;

		if (duration > 0f) duration = Mathf.Max(0f, duration - delta);
		if (duration == 0f) decay = true;

		// Fade in or out
		if (decay)
		{
			mAlpha = Mathf.Clamp01(mAlpha - delta);
		}
		else
		{
			mAlpha = Mathf.Clamp01(mAlpha + delta * 2f);
		}

		// Only update as long as the effect is armed
		if (mIsArmed)
		{
			OnUpdate(mLastAlpha != mAlpha);

			// Time for this effect to go away
			if (decay && tno.isMine && mAlpha == 0f)
			{
				DestroySelf();
			}
		}

		// Remember the last alpha to be of use later
		mLastAlpha = mAlpha;
	}

	/// <summary>
	/// Becomes false when this object's network Destroy function is called. Strictly locally set.
	/// </summary>

	protected bool mIsArmed = true;

	/// <summary>
	/// Current alpha of the effect (0 to 1).
	/// </summary>

	public float alpha { get { return mAlpha; } }

	/// <summary>
	/// Convenience function to access the transform's position.
	/// </summary>

	public Vector3 position { get { return mTrans.position; } }

	/// <summary>
	/// Destroy the effect after a delay.
	/// </summary>

	public override void DestroySelf ()
	{
		if (mIsArmed)
		{
			mIsArmed = false;
			tno.Send("DisarmEffect", Target.All);
			base.DestroySelf();
		}
	}

	/// <summary>
	/// Disarm the effect so that we can detach particle systems and let them die off.
	/// </summary>

	[RFC]
	protected void DisarmEffect ()
	{
		OnDisarm();

		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				if (go == null) continue;
				go.transform.parent = Drararix.DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}
	}

	/// <summary>
	/// Derived effects can override this method to do the additional disarming work.
	/// </summary>

	protected virtual void OnDisarm () { }

	/// <summary>
	/// Whenever a new player joins, re-sync the effect for everyone's benefit.
	/// </summary>

	void OnNetworkPlayerJoin (Player p) { if (tno.isMine) Sync(p); }

	/// <summary>
	/// Used to quickly make sure we don't update unless the alpha has actually changed.
	/// </summary>

	protected float mLastAlpha = -1f;

	/// <summary>
	/// Derived classes can override this method to read their own data from the node.
	/// </summary>

	protected virtual void OnDeserialize (DataNode node) { }

	/// <summary>
	/// Derived classes can override this method to do their thing once the effect starts.
	/// </summary>

	protected virtual void OnStart () { }

	/// <summary>
	/// Derived classes can override this method to update behaviour once per frame.
	/// 'AlphaChanged' lets derived classes know if the alpha has changed or not.
	/// </summary>

	protected virtual void OnUpdate (bool alphaChanged) { }

	/// <summary>
	/// Derived classes can determine what happens when the effect is about to get destroyed.
	/// </summary>

	protected virtual void OnDestroy () { }

	/// <summary>
	/// Effects granted by the player's equipment, with the best quality of each.
	/// </summary>

	static System.Collections.Generic.Dictionary<string, int> mPlayerEffects = new System.Collections.Generic.Dictionary<string, int>();

	/// <summary>
	/// Gather all effects from the player's equipped items.
	/// </summary>

	static void CollectPlayerEffects ()
	{
		DataNode equipment = GamePlayer.me.equipment;

		for (int i = 0; i < equipment.children.size; ++i)
		{
			DataNode child = equipment.children[i];
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;

			string[] effects = item.Get<string[]>("effects");
			if (effects == null || effects.Length == 0) continue;

			for (int b = 0, bmax = effects.Length; b < bmax; ++b)
			{
				string effectName = effects[b];
				int itemQuality = item.quality;
				int existing;

				if (mPlayerEffects.TryGetValue(effectName, out existing))
				{
					if (existing < itemQuality) mPlayerEffects[effectName] = itemQuality;
				}
				else mPlayerEffects[effectName] = itemQuality;
			}
		}
	}

	/// <summary>
	/// Create, update or expire the effects granted by the player's equipment.
	/// </summary>

	static public void CreatePlayerEffects ()
	{
		if (MyPlayer.ownedShip == null) return;

		CollectPlayerEffects();

		int myID = TNManager.playerID;
		Vector3 forward = MyPlayer.ownedShip.flatForward;
		Vector3 euler = Quaternion.LookRotation(forward).eulerAngles;
		int faction = MyPlayer.activeFaction;
		Vector3 pos = MyPlayer.ownedShip.position;

		for (int i = 0; i < list.size; ++i)
		{
			Effect eff = list[i];

			if (eff.playerID == myID && eff.duration != 0f)
			{
				string typeName = eff.GetType().ToString();
				int q;

				if (mPlayerEffects.TryGetValue(typeName, out q))
				{
					if (q != eff.quality)
					{
						eff.quality = (byte)q;
						eff.Sync(null);
					}
					mPlayerEffects.Remove(typeName);
				}
				else
				{
					eff.duration = 0f;
					eff.Sync(null);
				}
			}
		}

		int unitID = MyPlayer.ownedShip.id;

		foreach (System.Collections.Generic.KeyValuePair<string, int> pair in mPlayerEffects)
			Create(pair.Key, pos, euler.y, unitID, faction, myID, (int)MyPlayer.ownedShip.tno.uid, 0f, -1f, (byte)pair.Value);

		mPlayerEffects.Clear();
	}

	/// <summary>
	/// Create an effect originating from the specified unit, optionally clinging to the closest hostile ship.
	/// </summary>

	static public void Create (string name, Vector3 pos, float strength, float duration, GameUnit unit, bool cling)
	{
		TNManager.CreateEx(38, true, "Effects/" + name, pos, strength, duration, unit.id, unit.factionID, cling);
	}

	[RCC(38)]
	static public GameObject OnCreateEffect2 (GameObject go, Vector3 pos, float strength, float duration, int unitID, int factionID, bool cling)
	{
		GameObject obj = Drararix.DynamicRoot.Create(go, pos, Quaternion.identity, false);
		obj.SetActive(true);

		Effect eff = obj.GetComponent<Effect>();

		if (eff != null)
		{
			eff.source = (unitID != -1) ? GameUnit.Find(unitID) : null;
			eff.factionID = factionID;
			eff.strength = strength;
			eff.duration = duration;

			if (cling && eff.source != null)
			{
				GameShip ship = eff.source as GameShip;

				if (ship != null)
				{
					GameShip closest = ship.FindClosest(pos, 5f, GameConfig.Reaction.Hostile);
					if (closest != null) eff.targetID = closest.id;
				}
			}
		}
		return obj;
	}

	/// <summary>
	/// Create an effect with full control over its parameters.
	/// </summary>

	static public void Create (string name, Vector3 pos, float angle, int unitID, int factionID, int playerID, int targetID, float strength, float duration, byte quality)
	{
		TNManager.CreateEx(13, true, "Effects/" + name, pos, angle, unitID, factionID, playerID, targetID, strength, duration, quality);
	}

	[RCC(13)]
	static GameObject OnCreateEffect1 (GameObject go, Vector3 pos, float angle, int unitID, int factionID, int playerID, int targetID, float strength, float duration, byte quality)
	{
		GameObject obj = Drararix.DynamicRoot.Create(go, pos, Quaternion.Euler(0f, angle, 0f), false);
		obj.SetActive(true);

		Effect eff = obj.GetComponent<Effect>();

		if (eff != null)
		{
			eff.source = (unitID != -1) ? GameUnit.Find(unitID) : null;
			eff.factionID = factionID;
			eff.playerID = playerID;
			eff.targetID = targetID;
			eff.strength = strength;
			eff.duration = duration;
			eff.quality = quality;
		}
		return obj;
	}
}
