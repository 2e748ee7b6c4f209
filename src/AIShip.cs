/*
 * Drives a networked ship's automatic behaviour through three repeating timers that start at
 * random offsets: UpdateSight rebuilds distance-sorted lists of towns, buildings and hostiles seen
 * by any active unit of the ship's faction, UpdateObjective reads those lists to pick a State, use
 * skills and choose a destination, and UpdateMovement either steers through close combat or
 * follows the current path. Destinations become asynchronous pathfinding queries, and the
 * completion callback stores the path and calls UpdateObjective again. Commands for control,
 * navigation, following and cargo travel as TNet RFCs so every client applies the same values.
 * Deciding and steering run only on the client where isMine is true. Target and unreachable
 * records are pooled and reused.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Script that handles ship AI.
/// </summary>

public class AIShip : TNBehaviour
{
	/// <summary>
	/// Pooled record for one known unit; UpdateTargets refreshes pos and sqrDist, the flat squared
	/// distance from this ship that the lists are sorted by.
	/// </summary>
	[System.Serializable]
	public class Target
	{
		public GameUnit unit;
		public Vector3 pos;
		public float sqrDist;
	}

	/// <summary>
	/// UpdateObjective picks the state about once per second; UpdateMovement only checks Combat,
	/// and Follow or Escort, where it stops within 5 units of currentTarget.
	/// </summary>
	public enum State
	{
		Combat,		// attack nearby units
		Forced,		// player-commanded movement task
		Escort,		// mess around the set target
		Capture,	// go and capture the specified unit
		Recover,	// save allies who can't quite defend themselves
		Repair,		// go and repair the specified unit
		Assault,	// go and attack the enemy's strength
		Follow,		// follow the set target
		Idle,
	}

	public State state = State.Idle;
	public GameUnit currentTarget;
	/// <summary>
	/// True while a path query is pending; UpdateObjective and MoveTo return early while it is set,
	/// so at most one query per ship is in flight.
	/// </summary>
	public bool thinking = false;
	public bool hasPath = false;
	/// <summary>
	/// Both flags are cleared at the start of each UpdateSight and set only when this ship itself,
	/// not an ally, has the hostile in range.
	/// </summary>
	public bool hostilesNearby = false;
	public bool hostileShipNearby = false;
	/// <summary>
	/// Towns and buildings build up across sight passes and leave only when their unit is
	/// destroyed, or for buildings never; knownHostiles is cleared and rebuilt on every pass.
	/// </summary>
	public System.Collections.Generic.List<Target> knownTowns = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownBuildings = new System.Collections.Generic.List<Target>();
	public System.Collections.Generic.List<Target> knownHostiles = new System.Collections.Generic.List<Target>();

	/// <summary>
	/// When false, SkillWater skills are skipped in UpdateObjective.
	/// </summary>
	[System.NonSerialized] public bool useWater = true;

	/// <summary>
	/// Pool of Target records refilled by RecycleTarget and drained by CreateTarget.
	/// </summary>
	[System.NonSerialized] TNet.List<Target> mUnused = new TNet.List<Target>();
	[System.NonSerialized] GameShip mShip;
	[System.NonSerialized] GameAirShip mAirShip;
	[System.NonSerialized] GunnerCrew mCrew;
	[System.NonSerialized] GameUnit mFollowTarget;
	[System.NonSerialized] SkillRepair mRepair;
	[System.NonSerialized] SkillAirShip mAirSkill;
	[System.NonSerialized] GameSkill[] mSkills;
	[System.NonSerialized] PFQuery mQuery;
	/// <summary>
	/// Time the last path result arrived; MoveTo will not replace an existing path until 1 second
	/// later with a ship nearby, or 5 seconds otherwise.
	/// </summary>
	[System.NonSerialized] float mQueryTime = 0f;
	/// <summary>
	/// Deadline after which a reefed ship that still has a path takes damage; it starts at
	/// MaxValue, so nothing happens until reefing sets it.
	/// </summary>
	[System.NonSerialized] float mExplodeTime = float.MaxValue;
	[System.NonSerialized] PlayerItem mCargo;
	[System.NonSerialized] bool mCanRepair = true;
	/// <summary>
	/// Reef state last acted on; it trails mShip.isReefed so UpdateObjective can notice the change
	/// and swap hull materials.
	/// </summary>
	[System.NonSerialized] bool mIsReefed = false;
	[System.NonSerialized] Vector3 mNavigationTarget = Vector3.zero;
	[System.NonSerialized] float mNextCombatPath = 0f;
	[System.NonSerialized] bool mForcedNavigation = false;
	/// <summary>
	/// Priority of the active forced move; lower-priority NavigateTo calls are ignored until
	/// navigation is cancelled or a follow resets it to 0.
	/// </summary>
	[System.NonSerialized] int mForcedPriority = 0;
	/// <summary>
	/// Destinations whose path ended more than 8 units from the target; IsReachable refuses them
	/// until they expire 20 seconds later.
	/// </summary>
	[System.NonSerialized] TNet.List<Unreachable> mUnreachable = new TNet.List<Unreachable>();

	/// <summary>
	/// mNextSay and mNextGreeting are Time.time deadlines that PrepareToSpeak pushes forward to
	/// space out the crew's remarks.
	/// </summary>
	[System.NonSerialized] float mNextSay = 0f;
	[System.NonSerialized] float mNextGreeting = 0f;

	/// <summary>
	/// Player assigned through the Control RFC, kept apart from mShip.player; while set, that
	/// player's client owns the AI.
	/// </summary>
	[System.NonSerialized] GamePlayer mControl;
	/// <summary>
	/// When true, combat walks the weapons-range list from the end; bosses above tier 3 switch it
	/// every 15 to 25 seconds.
	/// </summary>
	[System.NonSerialized] bool mFlipTargets = false;
	[System.NonSerialized] float mFlipUntil = 0f;

	/// <summary>
	/// Position refused by IsReachable, with the Time.time at which the refusal ends.
	/// </summary>
	class Unreachable
	{
		public Vector3 target;
		public float expiration;
	}

	/// <summary>
	/// Accessor helpers.
	/// </summary>

	public bool isMine
	{
		get
		{
			// Without an assigned controller, ownership follows the network object; otherwise only
			// the controlling player's client counts as the owner.
			if (mControl == null) return tno.isMine;
			return TNManager.playerID == mControl.netPlayer.id;
		}
	}

	public int ownerID
	{
		get
		{
			// Same rule as isMine: the controller's player id replaces the object owner's id.
			if (mControl == null) return tno.ownerID;
			return mControl.netPlayer.id;
		}
	}

	/// <summary>
	/// Player that's currently controlling this ship.
	/// </summary>

	public GamePlayer control
	{
		get
		{
			if (mShip == null) return null;
			// The ship's own player takes precedence over a controller assigned through Control.
			return mShip.player ?? mControl;
		}
		set
		{
			if (mControl != value)
			{
				// The new controller, or -1 to release, is sent to everyone and saved so late
				// joiners replay it; mControl itself changes only when the RFC arrives.
				tno.Send("Control", TNet.Target.AllSaved, value ? value.netPlayer.id : -1);
			}
		}
	}

	[RFC]
	void Control (int id)
	{
		// An id of -1, or one that GamePlayer.Find cannot resolve, releases control.
		var gp = (id == -1) ? null : GamePlayer.Find(id);

		if (mControl != gp)
		{
			if (gp != null)
			{
				if (gp == GamePlayer.me)
				{
					// The local player controls at most one ship, so control of the previous ship
					// is released first, which sends its own Control RFC.
					if (MyPlayer.controlledShip)
					{
						MyPlayer.controlledShip.ai.control = null;
						MyPlayer.controlledShip = null;
					}
					mControl = gp;
					MyPlayer.controlledShip = mShip;
				}
				else mControl = gp;
			}
			else
			{
				mControl = null;
				if (MyPlayer.controlledShip == mShip) MyPlayer.controlledShip = null;
			}
			// Any change of controller drops a forced move.
			mForcedNavigation = false;
		}
	}

	/// <summary>
	/// Where the ship is ultimately headed.
	/// </summary>

	public Vector3 pathTarget { get { return (mQuery != null) ? mQuery.end : ((mShip != null) ? mShip.position : transform.position); } }

	/// <summary>
	/// Game unit that's being followed by this ship.
	/// </summary>

	public GameUnit followTarget { get { return mFollowTarget; } set { FollowTarget(value, true); } }

	/// <summary>
	/// Cargo is used for quest-related functionality, allowing for ships that don't exist to simulate cargo.
	/// </summary>

	public PlayerItem cargo
	{
		// Returns the locally stored value, which is last set by the OnSetCargo RFC.
		get
		{
			return mCargo;
		}
		set
		{
			if (mCargo != value)
			{
				// The owner writes directly; other clients ask the owning player to do it, so one
				// client broadcasts every change.
				if (isMine)
				{
					SetCargo(value);
				}
				else
				{
					var player = TNManager.GetPlayer(ownerID);
					if (player != null) tno.Send("SetCargo", player, value);
				}
			}
		}
	}

	[RFC]
	protected void SetCargo (PlayerItem item)
	{
		// Applies the value locally, then sends it saved to the other clients so joiners also
		// receive the latest cargo.
		OnSetCargo(item);
		tno.Send("OnSetCargo", TNet.Target.OthersSaved, item);
	}

	[RFC]
	protected void OnSetCargo (PlayerItem item) { mCargo = item; }

	/// <summary>
	/// Move to the specified location.
	/// </summary>

	public void NavigateTo (Vector3 pos, int priority = 0) { tno.Send("OnNavigate", TNet.Target.AllSaved, pos, true, priority); }

	/// <summary>
	/// Adjust navigation.
	/// </summary>

	[RFC] protected void OnNavigate (Vector3 pos, bool active, int priority)
	{
		// A new command replaces the current one only when its priority is at least as high, e.g.
		// with priority 2 active a priority-1 move is dropped; cancelling clears the move and
		// priority in every case, and both paths stop following.
		if (active)
		{
			// Only adjust the navigation if the priority of this command is greater than or equal to the current priority
			if (priority >= mForcedPriority)
			{
				mForcedPriority = priority;
				mForcedNavigation = active;
				mNavigationTarget = pos;
				mFollowTarget = null;
			}
		}
		else
		{
			mForcedNavigation = false;
			mForcedPriority = 0;
			mFollowTarget = null;
		}
	}

	/// <summary>
	/// Follow the specified unit -- and optionally repair it if it needs it.
	/// </summary>

	public void FollowTarget (GameUnit unit, bool canRepair)
	{
		// Sends only when the target changes; a null unit is sent as -1 and stops following.
		if (mFollowTarget != unit) tno.Send("OnFollow", TNet.Target.AllSaved, unit ? unit.id : -1, canRepair);
	}

	[RFC] protected void OnFollow (int id, bool canRepair)
	{
		// Resolving the id on each client keeps every copy of this ship following the same unit.
		mFollowTarget = (id != -1) ? GameUnit.Find(id) : null;
		// No sound is played while saved RFCs replay during a channel join.
		if (!TNManager.isJoiningChannel) GameTools.PlaySound(mFollowTarget ? GameAudio.instance.hire : GameAudio.instance.dismiss, 1f, 1f, mShip.position);
		mForcedNavigation = false;
		mForcedPriority = 0;
		// The repair permission only applies while following; stopping following allows repairs
		// again.
		if (mFollowTarget != null) mCanRepair = canRepair;
		else mCanRepair = true;
	}

	/// <summary>
	/// Cancel navigation (stop following and stop pursuing).
	/// </summary>

	public void CancelNavigation () { tno.Send("OnNavigate", TNet.Target.AllSaved, Vector3.zero, false, 0); }

	/// <summary>
	/// Create a new or retrieve an old target.
	/// </summary>

	Target CreateTarget (GameUnit unit)
	{
		// Reuses a pooled record when one is available, otherwise allocates a new one.
		Target item = mUnused.Pop() ?? new Target();
		item.unit = unit;
		return item;
	}

	/// <summary>
	/// Recycle the specified target.
	/// </summary>

	void RecycleTarget (Target t)
	{
		// Clearing the unit keeps the pooled record from holding on to a destroyed unit.
		t.unit = null;
		mUnused.Add(t);
	}

	/// <summary>
	/// Recycle the list.
	/// </summary>

	void ClearList (System.Collections.Generic.List<Target> list)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			RecycleTarget(list[i]);
		}
		list.Clear();
	}

	/// <summary>
	/// Add a new target.
	/// </summary>

	void AddTarget (System.Collections.Generic.List<Target> list, GameUnit unit)
	{
		// Linear scan so a unit appears at most once per list, even when several allies report it.
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			Target t = list[i];
			if (t.unit == unit) return;
		}
		list.Add(CreateTarget(unit));
	}

	/// <summary>
	/// Update the targets in the specified list.
	/// </summary>

	void UpdateTargets (System.Collections.Generic.List<Target> list, ref Vector3 myPos)
	{
		// The index advances only when the entry stays, because RemoveAt shifts the next entry
		// into slot i; destroyed units and inactive ships are removed, while inactive towns and
		// buildings stay.
		for (int i = 0; i < list.Count;)
		{
			Target t = list[i];

			if (!t.unit ||
				(t.unit is GameShip && !t.unit.isActive))
			{
				list.RemoveAt(i);
				RecycleTarget(t);
			}
			else
			{
				GameTown town = t.unit as GameTown;
				// Towns are measured at their respawn position instead of their transform.
				t.pos = (town != null) ? town.respawnPos : t.unit.position;
				t.sqrDist = GameTools.GetFlatSqrDistance(t.pos, myPos);
				++i;
			}
		}
		// The comparison delegate is created once and shared, so sorting does not allocate a new
		// delegate each pass.
		if (AIShip.mComp == null)
		{
			AIShip.mComp = new System.Comparison<Target>(SortByDistance);
		}
		// Ascending order puts the nearest target at index 0, which OnDeath and the idle assault
		// in UpdateObjective rely on.
		list.Sort(AIShip.mComp);
	}
	private static System.Comparison<Target> mComp = null;

	/// <summary>
	/// Orders targets by sqrDist; equal distances compare as 0, so their relative order is not
	/// fixed.
	/// </summary>
	static int SortByDistance (Target a, Target b)
	{
		if (a.sqrDist < b.sqrDist) return -1;
		if (a.sqrDist > b.sqrDist) return 1;
		return 0;
	}

	void Awake ()
	{
		// mAirShip stays null for ships that are not GameAirShip, and Start then skips
		// SkillAirShip, so Fly and Land do nothing for them.
		mShip = GetComponent<GameShip>();
		mAirShip = mShip as GameAirShip;
	}

	/// <summary>
	/// Caches components, waits until the channel join finishes, then starts the timers; the random
	/// first delays spread the work of many ships across frames.
	/// </summary>
	System.Collections.IEnumerator Start ()
	{
		state = State.Idle;
		mRepair = GetComponent<SkillRepair>();
		mAirSkill = (mAirShip != null) ? GetComponent<SkillAirShip>() : null;
		mSkills = GetComponents<GameSkill>();
		mCrew = GetComponent<GunnerCrew>();

		while (TNManager.isJoiningChannel) yield return null;

		InvokeRepeating("UpdateSight", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateObjective", Random.Range(0f, 1f), 1f);
		InvokeRepeating("UpdateMovement", Random.Range(0f, 0.2f), 0.2f);
	}

	/// <summary>
	/// Only boss ships owned here taunt; Random.Range with int bounds picks a suffix 0 to 3.
	/// </summary>
	public void OnKill ()
	{
		if (isMine && mShip != null && mShip.isBoss)
		{
			if (mShip.isPlayerClose && mCrew.canSpeak)
			{
				mShip.AddHudText("Taunt won" + Random.Range(0, 4), Color.white, 3f, true);
			}
		}
	}

	/// <summary>
	/// Because knownHostiles is sorted, the death cry names the nearest active hostile that is not
	/// a building.
	/// </summary>
	void OnDeath ()
	{
		if (isMine && mShip != null)
		{
			if (mShip.isPlayerClose && mCrew.canSpeak)
			{
				for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
				{
					Target t = knownHostiles[i];
					if (t.unit != null && t.unit.isActive && !(t.unit is GameBuilding))
					{
						SaySomethingOnDeath(t.unit, 3f);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Update the lists of known units.
	/// </summary>

	void UpdateKnownLists (GameUnit updateTarget, ref Vector3 myPos)
	{
		// Called for every active unit of this faction, so updateTarget may be an ally; its sight
		// list feeds the shared lists, while the flags and greetings apply only when updateTarget
		// is this ship.
		float time = Time.time;
		var inSight = updateTarget.sightRangeList;
		var inRange = updateTarget.weaponsRangeList;

		for (int i = 0; i < inSight.size; ++i)
		{
			GameUnit unit = inSight[i];
			GameTown town = unit as GameTown;

			if (town != null)
			{
				AddTarget(knownTowns, town);
			}
			else
			{
				GameBuilding building = unit as GameBuilding;

				if (building != null)
				{
					// Every seen building is recorded, but only attackable, active, non-ignored
					// hostile ones become targets.
					AddTarget(knownBuildings, building);

					if (building.canBeAttacked && building.isActive && !building.ignoredByAI && GameConfig.GetReaction(mShip, building) == GameConfig.Reaction.Hostile)
					{
						AddTarget(knownHostiles, building);
						if (mShip == updateTarget) hostilesNearby = true;
					}
				}
				else
				{
					GameShip ship = unit as GameShip;
					// Ships must be active and attackable; towns and buildings are recorded
					// without these checks.
					if (!ship || !ship.isActive || !ship.canBeAttacked) continue;

					// Ships count only once they are inside the observer's weapons range, not just
					// its sight range.
					if (inRange.Contains(ship))
					{
						// If this ship is currently idling and isn't part of a group
						if (state == State.Idle && mShip == updateTarget && GameConfig.GetReaction(updateTarget, ship) != GameConfig.Reaction.Hostile)
						{
							// Adversary ships rank as tier 3 whatever their boss tier.
							int myTier = (mShip.adversary == 0) ? mShip.bossTier : 3;
							int itsTier = (ship.adversary == 0) ? ship.bossTier : 3;

							// An idle ship may join a stronger, non-hostile, locally owned ship
							// that has fewer than two followers and no player, at challenge level
							// 4 or higher.
							if (GameZone.challengeLevel > 3 && mFollowTarget == null && ship.player == null && ship.followerCount < 2 && ship.isMine)
							{
								if (itsTier > myTier)
								{
									if (ship.GetComponent<AIShip>().followTarget == null) FollowTarget(ship, true);
								}
								else
								{
									// With a lower-tier leader, the kill lead needed falls as the
									// challenge scale rises, e.g. scale 0.75 gives Lerp(6, 2,
									// 0.75) = 3, so the other ship needs more than this ship's
									// kills plus 3.
									var cs = GameConfig.challengeScale;

									if (cs > 0.5f && ship.killCount > mShip.killCount + Mathf.Lerp(6f, 2f, cs) && ship.GetComponent<AIShip>().followTarget == null)
									{
										FollowTarget(ship, true);
									}
								}
							}
						}

						if (GameConfig.GetReaction(updateTarget, ship) == GameConfig.Reaction.Hostile)
						{
							AddTarget(knownHostiles, ship);
							
							if (mShip == updateTarget)
							{
								hostilesNearby = true;
								hostileShipNearby = true;

								if (mNextGreeting < time && mShip.isPlayerClose && mCrew.canSpeak)
								{
									if (mShip.adversary == 0)
									{
										// Ordinary ships insult only player ships, and only when
										// PrepareToSpeak allows it.
										if (isMine && ship != null && mFollowTarget != ship)
										{
											if (ship.player != null || mFollowTarget == ship)
											{
												if (PrepareToSpeak()) SayRandomInsult(ship, 3f);
											}
										}
									}
									else if (mShip.adversary == MyPlayer.id && MyPlayer.ownedShip == ship)
									{
										// An adversary meeting its own player's ship sets the
										// speech timers directly, so the greeting is not throttled
										// by PrepareToSpeak.
										mNextSay = time + Random.Range(10f, 30f);
										mNextGreeting = time + Random.Range(50f, 70f);

										// The first meeting is stored in player data and saved, so
										// later meetings use one of three alternate lines.
										if (MyPlayer.Get<bool>("adversaryMet"))
										{
											mShip.AddHudText(Localization.Format("Adversary" + Random.Range(0, 3), TNManager.playerName), Color.white, 4f, false);
										}
										else
										{
											TNManager.playerDataNode.SetChild("adversaryMet", true);
											MyPlayer.saveNeeded = true;
											mShip.AddHudText(Localization.Format("Adversary", TNManager.playerName), Color.white, 4f, false);
										}
									}
								}
							}
						}
						// If we encounter another ship in the idle state, greet it
						else if (mShip == updateTarget &&
							isMine &&
							mShip.isPlayerClose &&
							!mShip.enemiesNearby &&
							mNextGreeting < time &&
							mFollowTarget != ship)
						{
							// Non-hostile ships in weapons range get a greeting only if they have
							// a player, when this ship is idle of enemies and its greeting timer
							// has passed.
							if (ship.player != null || mFollowTarget == ship)
							{
								SaySomeGreeting(ship);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Greets the target ship; when it is the local player's ship and reputation is positive, this
	/// may share market information in chat instead.
	/// </summary>
	void SaySomeGreeting (GameShip target)
	{
		if (!mCrew.canSpeak) return;
		PrepareToSpeak();

		string text = null;

		// When near a player, some ships may share info with the player instead of just giving them a greeting.
		if (target.player != null && target.player == GamePlayer.me)
		{
			int reputationRank = MyPlayer.GetReputationRank(mShip.factionID);

			if (reputationRank > 0)
			{
				// The chance grows with reputation rank, e.g. rank 2 gives 0.1 + 2 × 0.015 = 0.13.
				float chance = 0.1f + reputationRank * 0.015f;

				if (chance > 0f && Random.value < chance)
				{
					// Either order is tried first with even odds, falling back to the other kind
					// when the first gives no text.
					if (Random.value < 0.5f)
					{
						text = GameConfig.GetRandomProductionInfo();
						if (string.IsNullOrEmpty(text)) text = GameConfig.GetRandomDemandInfo();
					}
					else
					{
						text = GameConfig.GetRandomDemandInfo();
						if (string.IsNullOrEmpty(text)) text = GameConfig.GetRandomProductionInfo();
					}

					if (!string.IsNullOrEmpty(text))
					{
						UIGameChat.AddCurrent(name + ": " + text, grey);
					}
				}
			}
		}
		// Falls back to an ordinary greeting when no information was shared.
		if (string.IsNullOrEmpty(text)) text = GameConfig.GetRandomGreeting(target.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, 4f, false);
	}

	/// <summary>
	/// Grants a remark and pushes the next remark 10 to 30 seconds and the next greeting 50 to 70
	/// seconds ahead; returns false when the crew cannot speak or mNextSay is more than 5 seconds
	/// away.
	/// </summary>
	public bool PrepareToSpeak ()
	{
		if (mCrew.canSpeak)
		{
			float time = Time.time;

			if (mNextSay < time + 5f)
			{
				mNextSay = time + Random.Range(10f, 30f);
				mNextGreeting = time + Random.Range(50f, 70f);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Colour for market information lines in chat.
	/// </summary>
	static Color grey = new Color(0.7f, 0.7f, 0.7f);

	/// <summary>
	/// These speech helpers only show the line; callers decide on timing, mostly through
	/// PrepareToSpeak, and an empty text shows nothing.
	/// </summary>
	public void SayRandomInsult (GameShip target, float duration)
	{
		if (!mCrew.canSpeak) return;
		string text = GameConfig.GetRandomInsult(target.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, duration, false);
	}

	public void SayRandomFear (GameShip target, float duration)
	{
		if (!mCrew.canSpeak) return;
		string text = GameConfig.GetRandomFearExclamation(target.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, duration, false);
	}

	public void SayRandomEncouragement (GameShip target, float duration)
	{
		if (!mCrew.canSpeak) return;
		string text = GameConfig.GetRandomEncouragement(target.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, duration, false);
	}

	public void SayRandomHealThanks (GameShip source, float duration)
	{
		if (!mCrew.canSpeak) return;
		string text = GameConfig.GetRandomHealThanks(source.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, duration, false);
	}

	public void SaySomethingOnDeath (GameUnit target, float duration)
	{
		if (!mCrew.canSpeak) return;
		string text = GameConfig.GetRandomDeathCry(target.name);
		if (!string.IsNullOrEmpty(text)) mShip.AddHudText(text, Color.white, duration, false);
	}

	/// <summary>
	/// Periodically update the list of seen units.
	/// </summary>

	void UpdateSight ()
	{
		// Skipped for inactive ships; a ship that cannot be attacked scans nothing, so its hostile
		// list stays empty.
		if (!mShip || !mShip.isActive) return;

		Vector3 myPos = mShip.position;

		// Hostiles are rebuilt from the current range lists, while towns and buildings persist and
		// are only refreshed below.
		ClearList(knownHostiles);
		hostilesNearby = false;
		hostileShipNearby = false;

		if (mShip.canBeAttacked)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding building = GameBuilding.list[i];
				// Allied buildings and ships all report what they see, and this ship passes its
				// own faction check, so it scans its own lists too.
				if (building && building.factionID == mShip.factionID && building.isActive) UpdateKnownLists(building, ref myPos);
			}

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];
				if (ship && ship.factionID == mShip.factionID && ship.isActive && ship.canBeAttacked) UpdateKnownLists(ship, ref myPos);
			}
		}

		UpdateTargets(knownTowns, ref myPos);
		UpdateTargets(knownBuildings, ref myPos);
		UpdateTargets(knownHostiles, ref myPos);
	}

	/// <summary>
	/// Update the ship's movement.
	/// </summary>

	void UpdateMovement ()
	{
		// Movement pauses when the controlling player has no ship, on non-owners, and while a
		// repair is active.
		if (mControl && mControl.ship == null) return;
		if (!isMine || !mShip || !mShip.isActive) return;
		if (mRepair != null && mRepair.isActive) return;

		hasPath = (mQuery != null);
		Vector3 myPos = mShip.position;
		int targetCount = knownHostiles.Count;
		var weapons = mShip.weaponsRangeList;
		var attackTarget = hostilesNearby && targetCount > 0 && mShip.canBeAttacked;

		// A boss above tier 2 under 40% health heads for the first friendly town with no enemies
		// nearby and an unblocked dock, and gives up attacking this tick.
		if (mShip.bossTier > 2 && mShip.health < 0.4f)
		{
			for (int i = 0; i < knownTowns.Count; ++i)
			{
				var unit = knownTowns[i];
				if (unit.unit && !unit.unit.enemiesNearby && GameConfig.GetReaction(unit.unit, mShip) != GameConfig.Reaction.Hostile)
				{
					var dock = (unit.unit as GameTown).dock;
					if (dock != null && !dock.isBlocked)
					{
						attackTarget = false;
						MoveIfPossible(unit.pos);
						break;
					}
				}
			}
		}

		if (attackTarget)
		{
			float strafeDir = 1f, currentTime = Time.time;
			bool isTooFar = false;

			if (mShip.bossTier > 3)
			{
				// At each switch time, below 70% health the scan order toggles, otherwise it
				// resets; the next switch comes 15 to 25 seconds later.
				if (mFlipUntil < currentTime)
				{
					if (mShip.health < 0.7f)
					{
						mFlipTargets = !mFlipTargets;
					}
					else
					{
						mFlipTargets = false;
					}
					mFlipUntil = currentTime + Random.Range(15f, 25f);
				}

				// A flying boss below 50% health with the order flipped skips attacking unless
				// enraged.
				if (mFlipTargets && (mShip.health < 0.5f) && mShip is GameAirShip)
				{
					if (!mShip.HasBuff<BuffEnrage>())
					attackTarget = false;
				}
			}

			if (attackTarget)
			{
				for (int i = 0; i < weapons.size; ++i)
				{
					// With mFlipTargets the weapons list is walked from its last entry, e.g. with
					// 3 units the order is 2, 1, 0.
					GameUnit unit = mFlipTargets ? weapons[weapons.size-1-i] : weapons[i];
					if (!unit || !unit.isActive || !unit.canBeAttacked) continue;
					if (GameConfig.GetReaction(unit, mShip) != GameConfig.Reaction.Hostile) continue;

					var air = mShip as GameAirShip;
					var ship = unit is GameShip;

					// While hostile ships are nearby, ignore targets that are not ships
					if (hostileShipNearby && !ship) continue;
					// Cursed units are passed over as targets.
					if (unit.HasBuff<DebuffCurse>())
						continue;

					Vector3 enemyPos = unit.position;
					Vector3 diff = enemyPos - myPos;
					diff.y = 0f;
					float dist = diff.magnitude;
					// Skipping near-zero distances avoids dividing by almost nothing when diff is
					// normalized on the next line.
					if (dist < 0.01f) continue;
					diff *= 1f / dist;

					// Beyond 14 units for a flying ship or 10 otherwise, a path is requested at
					// most every 0.8 to 1.2 seconds; between requests the unit becomes the target
					// and the loop exits so normal path following steers.
					if (dist > (air != null && air.isFlying ? 14f : 10f))
					{
						if (mNextCombatPath < currentTime)
						{
							mNextCombatPath = currentTime + Random.Range(0.8f, 1.2f);
							// An unreachable enemy is skipped so the next unit in range can be
							// tried.
							if (!MoveIfPossible(enemyPos)) continue;
						}
						else
						{
							currentTarget = unit;
							break;
						}
					}
					else ClearPath();

					// Entering combat drops any travel path and lets the next far target request a
					// path at once.
					if (state != State.Combat)
					{
						mNextCombatPath = 0f;
						state = State.Combat;
						ClearPath();
					}

					currentTarget = unit;

					// Direct steering only runs when no path is active; otherwise the path code
					// below moves the ship.
					if (mQuery == null)
					{
						Vector3 myDir = mShip.forward;
						myDir.y = 0f;
						myDir.Normalize();

						// dot measures how far the bow points at the enemy; right is flipped so it
						// is the perpendicular on the side the ship already faces.
						float dot = Vector3.Dot(myDir, diff);
						Vector3 right = Vector3.Cross(diff, Vector3.up);
						if (Vector3.Dot(myDir, right) < 0) right = -right;

						bool hasFire = false;
						if (HasSkill<SkillFireBreath>())
						{
							var breath = GetComponent<SkillFireBreath>();
							if (breath != null && breath.breath != null && breath.breath.isActive)
								hasFire = true;
						}

						// minDistance2 is the reversing distance, minDistance the braking or orbit
						// distance, maxDistance where full approach power starts; for a surface
						// ship without fire and an enemy at height 2, maxDistance = Max(8 − 1, 7)
						// = 7.
						float minDistance, minDistance2, maxDistance;

						if (air != null)
						{
							if (hasFire)
							{
								minDistance = 5f;
								minDistance2 = 4f;
								maxDistance = 6f;
							}
							else
							{
								minDistance = 9f;
								minDistance2 = 5f;
								maxDistance = 12f;
							}
						}
						else if (hasFire)
						{
							minDistance = 4f;
							minDistance2 = 3f;
							maxDistance = 5f;
						}
						else
						{
							minDistance = 6f;
							minDistance2 = 5f;
							maxDistance = Mathf.Max(8f - enemyPos.y * 0.5f, minDistance + 1f);
						}

						// Range in which we want to stay
						bool isTooClose = (mShip.isReefed || mShip.lastReefedTime + 3f > currentTime) && (Vector3.Dot(mShip.flatForward, mShip.collisionDirection) > 0f);
						// isRotated becomes true 8 seconds after the last collision, so ramming
						// waits between hits.
						bool isRotated = mShip.lastCollisionTime + 8f < currentTime;
						// Ramming needs more than 70% secondary health, a non-building target
						// within 2 units of height, the crew's ram setting and the collision
						// cooldown.
						bool overrideTargets = mShip.secondaryHealth > 0.7f && !(unit is GameBuilding) && Mathf.Abs(mShip.position.y - unit.position.y) < 2f ? mCrew.ramEnemies && isRotated : false;

						// Head-on approach: steer at the enemy, reverse inside minDistance2, brake
						// inside minDistance, otherwise throttle up with distance and alignment.
						if (mCrew.frontalAttack || overrideTargets)
						{
							mShip.SteerTowards(enemyPos);

							if (overrideTargets && isRotated)
							{
								float power = Mathf.Clamp01(dot);
								mShip.baseEnginePower = (power * power);
								mShip.brake = false;
							}
							else if (dist < minDistance2)
							{
								mShip.baseEnginePower = -1.0f;
								mShip.brake = false;
							}
							else if (dist < minDistance)
							{
								mShip.baseEnginePower = 0.0f;
								mShip.brake = true;
							}
							else
							{
								float power = Mathf.Clamp01(dot);
								// Example: dist 10, maxDistance 8, dot 1 gives Clamp01(2 × 0.25) ×
								// 1 × 1 = 0.5 power; recent reefing against the collision side
								// reverses instead.
								mShip.baseEnginePower = isTooClose ? -1f : (Mathf.Clamp01((dist - maxDistance) * 0.25f) * power * power);
								mShip.brake = false;
							}
						}
						else
						{
							// Broadside fighting: the heading blends between circling on the side
							// and moving toward or away from the enemy.
							float angle = GameTools.GetFlatAngle(myDir, diff);

							if (dist < minDistance)
							{
								// Inside minDistance the heading bends away, e.g. dist 4 with
								// minDistance 6 gives a blend of 0.3 toward -diff.
								diff = Vector3.Slerp(right, -diff, (strafeDir * Mathf.Clamp01((minDistance - dist) * 0.15f)));
								angle = GameTools.GetFlatAngle(myDir, diff);
								if (!mShip.HasBuff<BuffPoison>() && !mShip.HasBuff<DebuffDOT>()) strafeDir *= 0.5f * Mathf.Clamp01(angle);
							}
							else
							{
								diff = Vector3.Slerp(right, diff, (strafeDir * Mathf.Clamp01((dist - minDistance) * 0.25f)));
								angle = GameTools.GetFlatAngle(myDir, diff);
								// Outside minDistance, power eases down near maxDistance (to 35%
								// for ships, to zero for others) unless poisoned or taking damage
								// over time, which keeps the ship moving.
								if (!mShip.HasBuff<BuffPoison>() && !mShip.HasBuff<DebuffDOT>()) strafeDir = Mathf.Lerp(strafeDir * (ship ? 0.35f : 0f), strafeDir, Mathf.Clamp01((dist - maxDistance) * 0.25f));
							}

							// Only non-ship targets brake, once power is near zero and the bow is
							// within 5 degrees.
							mShip.brake = !ship && strafeDir < 0.01f && Mathf.Abs(angle) < 5f;

							// Steering saturates at 45 degrees; more than 90 degrees off, or too
							// close after reefing, the engine reverses.
							mShip.baseSteerPower = Mathf.Clamp(angle / 45f, -1f, 1f);
							mShip.baseEnginePower = ((isTooClose || Mathf.Abs(angle) > 90f) ? -1f : strafeDir);

						}
						// Marks this tick's movement as handled, so the return below skips path
						// following.
						isTooFar = true;
					}
					// Only the first qualifying unit in the scan order is engaged each tick.
					break;
				}
				if (isTooFar) return;
			}
		}

		// Immediately stop if path creation is still underway
		if (mQuery == null)
		{
			// With no path the ship stops; it brakes only when no hostiles are nearby.
			mShip.baseEnginePower = 0f;
			mShip.baseSteerPower = 0f;
			if (!hostilesNearby) mShip.brake = true;
			return;
		}

		// Stop if we're close enough to the target
		if (state == State.Follow || state == State.Escort)
		{
			// 25 is a squared distance, so escorts and followers halt within 5 units of their
			// target.
			if (currentTarget != null && GameTools.GetFlatSqrDistance(myPos, currentTarget.position) < 25f)
			{
				mShip.baseEnginePower = 0f;
				mShip.brake = true;
				return;
			}
		}

		// Looks ahead of the closest node in proportion to speed, e.g. speed 6 aims 1 + 3 = 4
		// nodes beyond it; negative speeds add nothing.
		int idx = mQuery.GetClosestIndex(myPos);
		idx += 1 + Mathf.RoundToInt(Mathf.Max(0f, mShip.currentSpeed) * 0.5f);
		PFNode node = mQuery.GetNode(idx);

		if (node != null)
		{
			mShip.SteerAndMoveTowards(node.pos);

			// Landing under 6 units and flying above 10 leaves a gap so the ship does not switch
			// back and forth.
			float dist = GameTools.GetFlatDistance(mShip.position, mQuery.end);

			// Undiscovered quest units move at half speed while idle
			if (state == State.Idle && mShip.isUndiscoveredQuestUnit) mShip.baseEnginePower *= 0.5f;

			if (dist < 6f)
			{
				if (state != State.Idle) Land();
			}
			else if (dist > 10f) Fly();

			// If we're within a comfortable distance from the destination, prevent it from constantly resetting its path
			if (mForcedNavigation && dist < 4f) CancelNavigation();
		}
		else ClearPath();
	}

	/// <summary>
	/// Whether the ship can capture.
	/// </summary>

	public bool canCapture { get { return (mShip != null && mShip.canBeAttacked && mShip.adversary == 0 && !mShip.isUndiscoveredQuestUnit && GameZone.CanCaptureToOwn(mShip.factionID)); } }

	/// <summary>
	/// Non-trigger hull-layer colliders, gathered on the first swap and reused after.
	/// </summary>
	TNet.List<Collider> mHullCols;

	/// <summary>
	/// Runs 5 seconds after reefing starts and swaps materials only if the ship is still reefed by
	/// then.
	/// </summary>
	void DelayedSwap ()
	{
		if (mIsReefed && isMine)
		{
			SwapMaterial(true);
			tno.Send("SwapMaterial", TNet.Target.Others, true);
		}
	}

	/// <summary>
	/// Switches the hull colliders between the no-friction and normal materials, presumably to help
	/// a reefed ship slide free.
	/// </summary>
	[RFC] protected void SwapMaterial (bool swap)
	{
		if (mHullCols == null)
		{
			// Restoring before any swap has nothing to undo, so the collider search is skipped.
			if (!swap) return;
			mHullCols = new TNet.List<Collider>();
			Collider[] cols = GetComponentsInChildren<Collider>();
			int hullLayer = LayerMask.NameToLayer("Hull");

			foreach (Collider c in cols)
			{
				if (c.isTrigger == false && c.gameObject.layer == hullLayer) mHullCols.Add(c);
			}
		}

		for (int i = 0; i < mHullCols.size; ++i)
		{
			Collider c = mHullCols[i];
			c.material = swap ? Drararix.GamePrefabs.instance.noFrictionMat : Drararix.GamePrefabs.instance.hullMat;
		}
	}

	/// <summary>
	/// Checks the skills cached in Start, so skills added after Start are not seen.
	/// </summary>
	public bool HasSkill<T> () where T : GameSkill
	{
		for (int i = 0, imax = mSkills.Length; i < imax; ++i)
		{
			var s = mSkills[i];
			if (s is T) return true;
		}
		return false;
	}

	/// <summary>
	/// Think about what's important, like enemies near us, and set appropriate destination to head towards.
	/// </summary>

	void UpdateObjective ()
	{
		// Does nothing while a path query is pending, so the path callback's own call makes the
		// next decision.
		if (thinking || !isMine || !mShip || !mShip.isActive) return;

		// Expired unreachable entries are dropped first so this pass can retry those destinations.
		CleanupUnreachableList();
		if (mControl && mControl.ship == null) return;

		// Any hostile marks the ship as in combat; a combat remark goes to the nearest player
		// ship, fearful under half health.
		if (hostilesNearby || mShip.enemiesNearby)
		{
			Fly();
			state = State.Combat;

			if (mNextSay < Time.time && mShip.isPlayerClose)
			{
				for (int i = 0, imax = knownHostiles.Count; i < imax; ++i)
				{
					Target t = knownHostiles[i];

					if (t.unit && t.unit.isActive)
					{
						GameShip ship = t.unit as GameShip;

						if (ship != null && mFollowTarget != ship)
						{
							if (ship.player != null || mFollowTarget == ship)
							{
								if (PrepareToSpeak())
								{
									if (mShip.health < 0.5f)
									{
										SayRandomFear(ship, 3f);
									}
									else
									{
										SayRandomInsult(ship, 3f);
									}
								}
								break;
							}
						}
					}
				}
			}
		}
		else state = State.Idle;
		// The in-combat flag is read once and gates every repair choice below.
		var inCombat = mShip.isInCombat;

		// An idle ship that may repair keeps an active repair going, or starts repairing itself
		// once landed.
		if (state == State.Idle && mRepair != null && mCanRepair && !inCombat)
		{
			if (mRepair.isActive)
			{
				state = State.Repair;
				// While repairing, a reefed ship's damage deadline keeps moving forward.
				if (mIsReefed) mExplodeTime = Time.time + ExplodeDeactivationDelay;
				return;
			}
			else if (mShip.canRepairSelf && Land())
			{
				ClearPath();
				mShip.brake = true;
				currentTarget = mShip;
				state = State.Repair;
				mRepair.StartRepairs(mShip.id);
				if (mIsReefed)
					mExplodeTime = Time.time + ExplodeDeactivationDelay;
				return;
			}
		}

		// Two AI ships following each other would circle forever, so the follow is dropped when
		// the leader follows back.
		if (mFollowTarget && mFollowTarget.player == null)
		{
			AIShip ai = mFollowTarget.GetComponent<AIShip>();
			if (ai && ai.followTarget == mShip) FollowTarget(null, true);
		}

		bool hasWaterSkill = false;

		// When useWater is false, hasWaterSkill stays false and every SkillWater below is skipped.
		if (useWater)
		{
			for (int i = 0; i < mSkills.Length; ++i)
			{
				if (mSkills[i] is SkillWater)
				{
					hasWaterSkill = true;
					break;
				}
			}
		}

		// Skills are tried in component order; a successful heal ends the loop, while a successful
		// attack only ends the scan for that skill.
		for (int i = 0; i < mSkills.Length; ++i)
		{
			GameSkill s = mSkills[i];

			// Ignore skills that are still on cooldown
			if (s.isOnCooldown || !s.isUsable) continue;

			// Heal any nearby target that's not at full health
			if (s is SkillWater)
			{
				if (!hasWaterSkill) continue;

				float minHP = 1f;
				GameUnit minTarget = null;

				float minAlliedHP = 1f;
				GameUnit minAlliedTarget = null;

				TNet.List<GameUnit> list = mShip.sightRangeList;

				for (int l = 0, lmax = list.size; l < lmax; ++l)
				{
					GameUnit g = list[l];

					// Only non-hostile ships in sight below 60% health and within the skill's
					// reach qualify.
					if (!g || !(g is GameShip)) continue;
					if (GameConfig.GetReaction(g, mShip) == GameConfig.Reaction.Hostile) continue;

					float h = g.health;
					if (h > 0.6f || !s.CanUse(g.position)) continue;
					// Any player ship is preferred; AI ships need more than 20% health, e.g. of AI
					// ships at 0.5 and 0.15 only the one at 0.5 qualifies.
					if (g.player != null)
					{
						if (h < minAlliedHP)
						{
							minAlliedHP = h;
							minAlliedTarget = g;
						}
					}
					else if (h > 0.2f && h < minHP)
					{
						minHP = h;
						minTarget = g;
					}
				}

				float self = mShip.health;

				// This ship replaces the AI candidate when it is below 60% and lower than that
				// candidate, but a player candidate still wins.
				if (self < 0.6f && self < minHP)
				{
					minTarget = mShip;
					minHP = self;
				}

				GameUnit target = minAlliedTarget ?? minTarget;

				if (target != null && s.Use(target))
				{
					if (target != mShip && Random.value < 0.5f && PrepareToSpeak())
					{
						SayRandomEncouragement(target as GameShip, 3f);
					}
					break;
				}
			}
			else if (s.type == GameSkill.SkillType.Combat && hostilesNearby)
			{
				// Hostiles are tried nearest first; the first one the skill is used on ends the
				// scan for this skill.
				for (int j = 0, imax = knownHostiles.Count; j < imax; ++j)
				{
					Target hostile = knownHostiles[j];

					if (!hostile.unit || !hostile.unit.isActive || !hostile.unit.canBeAttacked) continue;

					// Avoid fire-based skills if there is ally nearby -- we don't want to be burned
					if (hasWaterSkill && mFollowTarget && mFollowTarget.player != null && GameConfig.GetReaction(mShip, mFollowTarget) != GameConfig.Reaction.Hostile)
					{
						if (s is SkillMortar) continue;
						else if (s is SkillInferno) continue;
						else if (s is SkillPoison) continue;
					}

					if (s is SkillFireBreath)
					{
						if (hostile.unit is GameAirShip) continue;

						SkillFireBreath firebreath = s as SkillFireBreath;
						ShipFireBreath obj = firebreath.breath;

						if (obj != null && obj.fireCenter != null)
						{
							float dist = GameTools.GetFlatDistance(hostile.unit.position, obj.fireCenter.position);
							if (dist > obj.fireRadius * 1.5f) continue;
							// Damage is probed with -1 through AdjustDamage; a result of zero or
							// more is taken to mean the attack would not hurt this target, so it
							// is skipped.
							float damage = -1f;
							GameConfig.AdjustDamage(ref damage, mShip, hostile.unit, obj.damageType, false);
							if (damage >= 0f) continue;
						}
						else continue;
					}
					else if (s is TargetableSkill)
					{
						float damage = -1f;
						GameConfig.AdjustDamage(ref damage, mShip, hostile.unit, (s as TargetableSkill).damageType, false);
						if (damage >= 0f) continue;
					}

					// Compares against the sqrDist from the last sight pass, not the live
					// position.
					if (!s.IsCloseEnoughSqr(hostile.sqrDist)) continue;

					// Ships with dragon breath never use mortar or poison skills.
					if ((s is SkillMortar || s is SkillPoison) && HasSkill<SkillDragonBreath>()) continue;
					if (!s.Use(hostile.unit)) continue;
					break;
				}
			}
		}

		// Leaving a reef restores the normal hull at once and cancels any pending swap.
		if (mIsReefed && !mShip.isReefed)
		{
			mIsReefed = false;
			CancelInvoke("DelayedSwap");
			SwapMaterial(false);
			tno.Send("SwapMaterial", TNet.Target.Others, false);
		}
		else if (mShip.isReefed != mIsReefed && !hostilesNearby)
		{
			// A new reef is acted on only when no hostiles are nearby; it starts the damage
			// deadline and schedules the material swap.
			mIsReefed = mShip.isReefed;
			if (mIsReefed)
			{
				mExplodeTime = Time.time + ExplodeDeactivationDelay;
				Invoke("DelayedSwap", 5f);
			}
			else
			{
				CancelInvoke("DelayedSwap");
			}
		}

		// Combat movement is handled by the movement update
		if (state == State.Combat) return;

		// A reefed ship that still has a path when the deadline passes drops its path and target
		// and applies AdjustHP with -1, then gets a fresh deadline.
		if (mIsReefed && hasPath && mExplodeTime < Time.time)
		{
			currentTarget = null;
			mExplodeTime = Time.time + ExplodeDeactivationDelay;
			ClearPath();
			mShip.AdjustHP(-1f, 0f, null);
			return;
		}

		// Adversaries will actually target the player ship directly if the player is not within hailing distance
		if (mShip.adversary != 0 && !mShip.isPlayerClose)
		{
			// The adversary ship is sent toward the player's ship through forced navigation.
			GamePlayer player = GamePlayer.Find(mShip.adversary);

			if (player != null && player.ship != null && player.ship.isActive)
			{
				currentTarget = player.ship;
				mNavigationTarget = player.ship.position;
				mForcedNavigation = true;
			}
		}

		// Escort the unit we're following
		if (mFollowTarget)
		{
			// Escorting moves only once the leader is more than 10 units away and its position is
			// not marked unreachable.
			Vector3 target = mFollowTarget.position;

			if (IsReachable(target))
			{
				state = State.Escort;
				currentTarget = mFollowTarget;
				if (GameTools.GetFlatDistance(mShip.position, target) > 10f) MoveTo(target);
				return;
			}
		}

		// If we have forced navigation, head towards it. Use state.Forced so that auto-attack doesn't interfere.
		if (mForcedNavigation)
		{
			// 16 is a squared distance: within 4 units the forced move is treated as done.
			if (Vector3.SqrMagnitude(mNavigationTarget - mShip.position) < 16f)
			{
				mForcedNavigation = false;
			}
			else if (MoveIfPossible(mNavigationTarget))
			{
				state = State.Forced;
				return;
			}
		}

		// If we prefer to repair then try to do so next
		if (mCanRepair && mRepair != null && !inCombat && ProximityRepair()) return;

		// From here the ship starts idle and each check below may claim a task.
		state = State.Idle;

		// Nearby capturable non-ships are handled first: hostile ones are captured, friendly ones
		// below full control are recovered when an ally is around.
		if (canCapture)
		{
			var sightList = mShip.sightRangeList;

			for (int i = 0; i < sightList.size; ++i)
			{
				var unit = sightList[i];
				if (!unit || unit is GameShip) continue;

				var capturable = unit.GetComponent<Capturable>();
				if (capturable == null || !capturable.CanBeCapturedBy(mShip.factionID)) continue;

				var reaction = GameConfig.GetReaction(mShip, unit);

				if (reaction == GameConfig.Reaction.Hostile)
				{
					// When close enough and landed, the ship holds position and drops its path;
					// otherwise it travels there.
					if (capturable.IsClose(mShip) && Land())
					{
						currentTarget = unit;
						state = State.Capture;
						ClearPath();
						break;
					}
					else
					{
						var town = unit as GameTown;
						Vector3 p = (town != null) ? town.respawnPos : unit.position;
						if (MoveIfPossible(p))
						{
							currentTarget = unit;
							state = State.Capture;
							break;
						}
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly && capturable.control < 1f)
				{
					bool alliesNearby = false;
					var list = unit.sightRangeList;

					for (int b = 0; b < list.size; ++b)
					{
						GameUnit c = list[b];
						if (c && c.isActive && c.factionID == mShip.factionID)
						{
							alliesNearby = true;
							break;
						}
					}

					if (alliesNearby)
					{
						if (capturable.IsClose(mShip) && Land())
						{
							currentTarget = unit;
							state = State.Recover;
							ClearPath();
							break;
						}
						else
						{
							var town = unit as GameTown;
							Vector3 p = (town != null) ? town.respawnPos : unit.position;
							if (MoveIfPossible(p))
							{
								currentTarget = unit;
								state = State.Recover;
								break;
							}
						}
					}
				}
			}
			// If the current state is either Capture or Recover, then we've found something to do
			if (state != State.Idle) return;
		}

		currentTarget = null;
		var targetSqrDist = 0f;

		// Faction 0 looks only within a radius that grows with challenge level, e.g. level 5 gives
		// 25 + 5 × 3.5 = 42.5 units (squared 1806.25); at level 13 or higher it stops at 70.5.
		if (mShip.factionID == 0)
		{
			targetSqrDist = 25f + Mathf.Min(13, GameZone.challengeLevel) * 3.5f;
			targetSqrDist *= targetSqrDist;
		}
		else targetSqrDist = float.MaxValue;

		// The ship's allied strength; targets whose strength exceeds it by 5 or more are avoided.
		var alliedPower = mShip.alliedBalanceOfPower;
		Vector3 myPos = mShip.position;

		if (state == State.Idle && knownTowns.Count != 0)
		{
			for (int b = 0; b < knownTowns.Count; ++b)
			{
				var town = knownTowns[b];
				if (town.unit == null) continue;
				var capturable = town.unit.GetComponent<CapturableTown>();
				if (capturable == null || !capturable.CanBeCapturedBy(mShip.factionID)) continue;
				if (Vector3.SqrMagnitude(myPos - town.pos) > targetSqrDist) continue;
				var reaction = GameConfig.GetReaction(mShip, town.unit);

				if (reaction == GameConfig.Reaction.Hostile)
				{
					// Hostile towns are attacked only when strength is close enough, or always
					// above challenge level 8.
					if (canCapture && (GameZone.challengeLevel > 8 || town.unit.alliedBalanceOfPower - alliedPower < 5f))
					{
						// Defended towns first send the ship at one of their attackable non-ship
						// units.
						if (town.unit.friendsNearby)
						{
							var sightList = town.unit.sightRangeList;

							for (int i = 0; i < sightList.size; ++i)
							{
								var unit = sightList[i];
								if (!unit || !unit.isActive) continue;
								if (unit is GameShip) continue;

								if (unit.factionID == town.unit.factionID && unit.canBeAttacked)
								{
									var dest = unit.position;

									if (MoveIfPossible(dest))
									{
										state = State.Assault;
										currentTarget = unit;
										break;
									}
								}
							}
							// An assault already chosen ends the town loop before the capture move
							// below.
							if (state != State.Idle) break;
						}

						if (MoveIfPossible(town.pos))
						{
							currentTarget = town.unit;
							state = State.Capture;
							break;
						}
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly && capturable.control < 1f && !town.unit.friendsNearby)
				{
					bool alliesNearby = false;
					var list = town.unit.sightRangeList;

					for (int j = 0, max = list.size; j < max; ++j)
					{
						GameUnit ally = list[j];
						if (ally && ally.isActive && ally.factionID == mShip.factionID)
						{
							alliesNearby = true;
							break;
						}
					}

					if (alliesNearby && MoveIfPossible(town.pos))
					{
						currentTarget = town.unit;
						state = State.Recover;
						break;
					}
				}
			}
		}

		// Buildings are tried nearest first: capture hostile ones, recover friendly ones below
		// full control, else repair friendly ones that need it.
		if (mCanRepair && !inCombat && state == State.Idle && knownBuildings.Count != 0)
		{
			for (int i = 0; i < knownBuildings.Count; ++i)
			{
				Target t = knownBuildings[i];
				if (t.unit == null) continue;

				if (Vector3.SqrMagnitude(myPos - t.pos) > targetSqrDist) continue;
				if (!IsReachable(t.pos)) continue;
				var reaction = GameConfig.GetReaction(mShip, t.unit);
				var capturable = t.unit.GetComponent<CapturableBuilding>();

				if (reaction == GameConfig.Reaction.Hostile)
				{
					if (!canCapture || capturable == null || !capturable.CanBeCapturedBy(mShip.factionID)) continue;

					if (t.unit.alliedBalanceOfPower - alliedPower < 5f && MoveIfPossible(t.pos))
					{
						state = State.Capture;
						currentTarget = t.unit;
						break;
					}
				}
				else if (reaction == GameConfig.Reaction.Friendly)
				{
					if (capturable != null && capturable.control < 1f && capturable.CanBeCapturedBy(mShip.factionID))
					{
						if (MoveIfPossible(t.pos))
						{
							state = State.Recover;
							currentTarget = t.unit;
							break;
						}
					}
					else if (!t.unit.enemiesNearby && !t.unit.isInCombat && t.unit.CanBeRepairedBy(mShip))
					{
						if (MoveIfPossible(t.pos))
						{
							state = State.Repair;
							currentTarget = t.unit;
							break;
						}
					}
				}
			}
		}

		if (state == State.Idle)
		{
			Fly();

			// Other factions, or faction 0 above challenge level 4, attack the nearest hostile
			// when it is within range and not much stronger.
			if (mShip.factionID != 0 || GameZone.challengeLevel > 4)
			{
				if (knownHostiles.Count > 0)
				{
					var t = knownHostiles[0];

					if (t.unit && t.unit.isActive && GameTools.GetFlatSqrDistance(t.unit.position, mShip.position) < targetSqrDist &&
						t.unit.alliedBalanceOfPower - alliedPower < 5f)
					{
						Vector3 dest = t.unit.position;

						if (MoveIfPossible(dest))
						{
							state = State.Assault;
							currentTarget = t.unit;
							return;
						}
					}
				}
			}

			// Without a path the ship wanders to the nearest valid node to a random point within
			// 120 units of the origin on each axis; with one it keeps its destination.
			if (mQuery == null)
			{
				currentTarget = null;
				Vector3 world = new Vector3(Random.Range(-120f, 120f), 0f, Random.Range(-120f, 120f));
				PFNode closestNode = Pathfinding.instance.FindClosestValidNode(world, float.MinValue, -3f, true);

				// If at bare minimum we don't make a new path alright, give up.
				if (closestNode == null) return;

				MoveIfPossible(closestNode.pos);
			}
			else MoveIfPossible(mQuery.end);
		}
		else if (mQuery != null) MoveIfPossible(mQuery.end);
	}

	/// <summary>
	/// Takes off only for air ships with a usable flight skill that are on the ground; returns true
	/// only when it actually took off.
	/// </summary>
	bool Fly ()
	{
		if (mControl && mControl.ship == null) return false;
		if (mAirSkill != null && !mAirShip.isFlying && mAirSkill.isUsable)
		{
			mAirShip.isFlying = true;
			return true;
		}
		return false;
	}

	bool isFlying { get { return mAirSkill != null && mAirShip.isFlying; } }
	bool canLand { get { return mAirSkill != null && mAirShip.isFlying && mAirSkill.isUsable && mAirShip.canLand; } }

	/// <summary>
	/// Engage auto-landing.
	/// </summary>

	bool Land ()
	{
		// Ships not flying count as landed, so ground ships always succeed; flying ships land only
		// when the skill allows it.
		if (!isFlying) return true;
		if (mControl && mControl.ship == null) return false;

		if (canLand)
		{
			mAirShip.isFlying = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Repair if close enough.
	/// </summary>

	bool ProximityRepair ()
	{
		// Repairs the first unit in sight that needs it and is not under threat, on the spot when
		// in reach and landed, otherwise by travelling there.
		var sightList = mShip.sightRangeList;

		for (int i = 0; i < sightList.size; ++i)
		{
			GameUnit unit = sightList[i];
			if (!unit) continue;

			if (!unit.enemiesNearby && !unit.isInCombat && unit.CanBeRepairedBy(mShip))
			{
				currentTarget = unit;
				Vector3 pos = unit.position;

				if (mRepair.IsCloseEnough(pos) && Land())
				{
					ClearPath();
					mShip.brake = true;
					state = State.Repair;
					mRepair.StartRepairs(unit.id);
					return true;
				}
				else if (MoveIfPossible(pos))
				{
					state = State.Repair;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Set destination to the specified position, making sure it's reachable.
	/// </summary>

	bool MoveIfPossible (Vector3 target)
	{
		// Unreachable destinations fail at once without starting a query.
		if (IsReachable(target))
		{
			MoveTo(target);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when already near or still inside the re-path delay; starting a new query
	/// returns false.
	/// </summary>
	bool MoveTo (Vector3 target)
	{
		if (!thinking && mShip && mShip.isActive)
		{
			float sqrDist = GameTools.GetFlatSqrDistance(target, mShip.position);

			// 25 is squared, so within 5 units the path is dropped and the ship lands.
			if (sqrDist < 25f)
			{
				ClearPath();
				Land();
				return true;
			}

			// Beyond 9 units the ship takes off when it can.
			if (sqrDist > 81f) Fly();

			if (mQuery != null)
			{
				if (mQueryTime + (mShip.shipNearby ? 1f : 5f) > Time.time)
				{
					return true;
				}
			}

			thinking = true;
			PFObstacle obs = mShip.obstacle;

			// The ship's own obstacle is switched off while the search runs so it does not block
			// its own path.
			Pathfinding.instance.CreateQuery(mShip.position, target, float.MinValue, mShip.effectiveClearance,
				delegate (bool active)
				{
					if (active) obs.Deactivate();
					else obs.Reactivate();
				},
				delegate (PFQuery q)
				{
					// Completion: stamps the time, clears the pending flag and the old path, then
					// keeps or rejects the new one.
					mQueryTime = Time.time;
					thinking = false;
					ClearPath();

					// Sometimes the destination can be too far, i.e. an unreachable island.
					if (GameTools.GetFlatSqrDistance(target, q.end) > 64f)
					{
						var obj = mUnusedUnreachable.Pop() ?? new Unreachable();
						obj.target = target;
						obj.expiration = Time.time + 20f;
						mUnreachable.Add(obj);
						Pathfinding.instance.RecycleQuery(q);
					}
					else mQuery = q;
					hasPath = (mQuery != null);
					// Re-running the decision at once lets the ship act on the new path or choose
					// another target.
					UpdateObjective();
				}, false);
		}
		return false;
	}

	/// <summary>
	/// Remove the unreachable positions that have expired.
	/// </summary>

	void CleanupUnreachableList ()
	{
		// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
		float time = Time.time;
		int i = mUnreachable.size;

		while (i > 0)
		{
			Unreachable u = mUnreachable[--i];

			if (u.expiration < time)
			{
				mUnreachable.RemoveAt(i);
				mUnusedUnreachable.Add(u);
			}
		}
	}

	/// <summary>
	/// Static pool shared by every AIShip for expired unreachable records.
	/// </summary>
	static TNet.List<Unreachable> mUnusedUnreachable = new TNet.List<Unreachable>();

	bool IsReachable (Vector3 pos)
	{
		for (int i = 0; i < mUnreachable.size; ++i)
		{
			var u = mUnreachable[i];
			// Positions within 1 unit flat of a refused target count as the same target.
			if (GameTools.GetFlatSqrDistance(u.target, pos) < 1f) return false;
		}
		return true;
	}

	void OnDestroy ()
	{
		// With a query still pending, the thread-safe recycle is used.
		if (mQuery != null)
		{
			if (Pathfinding.instance != null)
			{
				if (thinking) Pathfinding.instance.RecycleQueryThreadSafe(mQuery);
				else Pathfinding.instance.RecycleQuery(mQuery);
			}
			mQuery = null;
		}
	}

	/// <summary>
	/// Returns the path to the pathfinder's pool and clears it; every caller that drops a path goes
	/// through here.
	/// </summary>
	void ClearPath ()
	{
		if (mQuery != null)
		{
			Pathfinding.instance.RecycleQuery(mQuery);
			mQuery = null;
		}
	}

	/// <summary>
	/// Seconds a reefed ship may hold a path before UpdateObjective applies the damage.
	/// </summary>
	const float ExplodeDeactivationDelay = 20f;
}
