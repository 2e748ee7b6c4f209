/*
 * Peace-time skill that repairs a chosen unit every half second while neither side fights or
 * moves, and also starts self-repair for player ships docked in a town that isn't hostile.
 * Activating it spawns a ground highlight. The highlight's update callback picks the desired unit,
 * colors it and records an error message. Use then does one of three things: it interrupts a
 * running repair, reports the error, or brakes and starts repairs. StartRepairs and CancelRepairs
 * apply OnSetRepair locally and send it to other clients, so the target and looping sound match
 * across clients. RepairTarget, scheduled by OnSetRepair, applies ticks only on the owning client
 * and calls Stop when a condition fails.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Simple skill that heals on tick.
/// </summary>

public class SkillRepair : GameSkill
{
	/// <summary>
	/// IsCloseEnoughSqr compares squared distance against this, so a target exactly 8.5 away is out
	/// of range.
	/// </summary>
	public const float maxRange = 8.5f;

	/// <summary>
	/// Static, so the wood cost is computed once from the zone multiplier at first access and
	/// shared by every instance afterward.
	/// </summary>
	static NamedInt[] mRes = null;

	public static float resourceRequirement
	{
		get
		{
			// Cost grows a little faster than the multiplier. At 2, Lerp(2, 4, 0.15) gives 2.3, so
			// the result is 1 + 2.3 * 2.5 = 6.75.
			float itemCost = GameZone.itemCostMultiplier;
			itemCost = Mathf.Lerp(itemCost, itemCost * itemCost, 0.15f);
			float val = 1f + itemCost * 2.5f;
			return val;
		}
	}
	public override NamedInt[] baseResources 
	{
		get 
		{
			// Divides by the multiplier again before rounding; with multiplier 2 that is 6.75 / 2
			// = 3.375, which rounds to 3 wood.
			if (mRes == null) mRes = new NamedInt[] { new NamedInt("wood", Mathf.RoundToInt(resourceRequirement / GameZone.itemCostMultiplier )) };
			return mRes;
		}
	}
	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - Repair"; } }
	public GameUnit skillTarget { get { return mSkillTarget; } }
	public override float baseCooldown { get { return 1f; } }
	/// <summary>
	/// True only while repairing a target that is itself active.
	/// </summary>
	public bool isActive { get { return mSkillTarget != null && mSkillTarget.isActive; } }
	protected GameShip mShip;
	protected GameAirShip mAir;
	protected GameObject mPrefab;
	protected GameTarget mTarget;
	protected UIClickableTarget mCT;
	/// <summary>
	/// mDesiredTarget is the unit chosen by the highlight or passed to Use. mSkillTarget, below, is
	/// the unit actually being repaired and is set only through OnSetRepair or cleared on stop.
	/// </summary>
	protected GameUnit mDesiredTarget;
	protected GameUnit mSkillTarget;
	protected int mRaycastMask;
	/// <summary>
	/// Last message from UpdateTarget; null or empty means the chosen target passed every check.
	/// </summary>
	protected string mError;

	public override bool isUsable
	{
		get
		{
			// Never usable while a repair runs or while this airship flies. Otherwise it is usable
			// if the unit may repair itself or any unit in sight range accepts its repair.
			if (base.isUsable && this && mUnit && mSkillTarget == null)
			{
				GameAirShip air = mUnit as GameAirShip;
				if (air != null && air.isFlying) return false;

				if (mUnit.canRepairSelf) return true;
				TNet.List<GameUnit> units = mUnit.sightRangeList;

				for (int i = 0; i < units.size; ++i)
				{
					GameUnit u = units[i];
					if (u.CanBeRepairedBy(mUnit)) return true;
				}
			}
			return false;
		}
	}

	public override bool IsCloseEnoughSqr (float sqrDist) { return sqrDist < maxRange * maxRange; }

	protected override void Start ()
	{
		base.Start();
		mShip = mUnit as GameShip;
		mAir = mUnit as GameAirShip;
		mPrefab = Resources.Load<GameObject>("Prefabs/Ground Highlight");
		mRaycastMask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Water"));
		// The mask covers Terrain and Water for the highlight raycast. The auto-repair check then
		// runs once per second after a random delay of up to one second.
		InvokeRepeating("PeriodicAutoRepair", Random.Range(0f, 1f), 1f);
	}

	protected GameUnit GetClosestUnit (Vector3 pos, float radius)
	{
		if (this == null) return null;
		// The caster itself is the first candidate and wins unless a unit in sight range is
		// strictly closer. The winner counts only within radius: with radius 2, a unit 1.5 away
		// qualifies because 2.25 < 4.
		GameUnit best = mUnit;
		if (best == null) return null;

		float mag = Vector3.SqrMagnitude(pos - mUnit.position);
		TNet.List<GameUnit> units = mUnit.sightRangeList;

		for (int i = 0; i < units.size; ++i)
		{
			GameUnit u = units[i];

			if (u != null)
			{
				float d = Vector3.SqrMagnitude(pos - u.position);

				if (d < mag)
				{
					mag = d;
					best = u;
				}
			}
		}
		return (mag < radius * radius) ? best : null;
	}

	// Update the target highlight
	protected void UpdateTarget (GameTarget target)
	{
		// A unit directly under the cursor takes priority; otherwise the nearest unit within 2 is
		// picked and the highlight snaps onto it.
		mDesiredTarget = target.unit ?? GetClosestUnit(target.position, 2f);
		if (mDesiredTarget != null) target.position = mDesiredTarget.position;
		target.transform.position = target.position;

		if (mDesiredTarget != null)
		{
			// The first failing rule sets the message and red color, in this order: target can't
			// be repaired, combat, then range. Only distance shows yellow.
			if (mDesiredTarget != mUnit && !mDesiredTarget.CanBeRepairedBy(mUnit))
			{
				mError = mDesiredTarget.CanBeRepairedBy(mDesiredTarget) ? "Can't repair" : "Nothing to repair";
				target.color = Color.red;
			}
			else if (mDesiredTarget == mUnit && !mDesiredTarget.CanBeRepairedBy(mUnit))
			{
				mError = "Nothing to repair";
				target.color = Color.red;
			}
			else if (mDesiredTarget.isInCombat)
			{
				mError = "Not combat skill";
				target.color = Color.red;
			}
			else if (!IsCloseEnough(target.position))
			{
				mError = "Too far";
				target.color = Color.yellow;
			}
			else
			{
				mError = null;
				target.color = Color.green;
			}
		}
		else
		{
			mError = "Invalid target";
			target.color = Color.red;
		}

		// The clickable icon exists only while this skill is active and the target is valid. It is
		// destroyed as soon as either stops holding.
		if (GameSkill.activeSkill == this && string.IsNullOrEmpty(mError))
		{
			if (mCT == null)
			{
				mCT = UIClickableTarget.Create(target.transform, skillIcon);
				mCT.onClick = delegate ()
				{
					OnGenericClick(null);
				};
			}
		}
		else if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}
	}

	protected override void OnActivate ()
	{
		if (mPrefab != null)
		{
			// Destroys any existing highlight instance before creating this skill's own.
			if (GameTarget.instance != null) GameTarget.instance.DestroySelf();

			GameObject go = Drararix.DynamicRoot.Create(mPrefab);
			mTarget = NGUITools.AddMissingComponent<GameTarget>(go);
			mTarget.snapping = GameTarget.Snapping.FriendlyUnit;
			mTarget.onUpdate = UpdateTarget;
			mTarget.layerMask = mRaycastMask;
			mTarget.color = Color.red;
			mTarget.owner = this;

			if (MyPlayer.ship == mUnit && UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				// The controller aim hint is shown at most 30 times, counted in PlayerPrefs.
				int hintCount = PlayerPrefs.GetInt("Fire Hint", 0);

				if (hintCount < 30)
				{
					PlayerPrefs.SetInt("Fire Hint", ++hintCount);
					UIStatusBar.ShowLocalized("Ctrl Aim", 3f);
				}
			}
		}
	}

	// Called when the skill has been activated and the unit has specified a target
	public override bool Use (GameUnit target)
	{
		// Stored before the base call so a later OnUse or Use sees this unit.
		mDesiredTarget = target;
		return base.Use(target);
	}

	// Called when the unit activates the skill with the target being valid so far
	protected override void OnUse (Vector3 pos)
	{
		// The position is ignored; repairs start only once a desired unit is set.
		if (mDesiredTarget != null) Use();
	}

	// Called when the unit activates the skill with the target being valid so far
	public override bool Use ()
	{
		// Using the skill again during a repair cancels it. With no repair running, a stored error
		// is reported instead. Only a valid desired target that passes CanUse starts repairs.
		if (mSkillTarget != null)
		{
			// Interrupt everything
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mSkillTarget.hudText != null) mSkillTarget.hudText.AddLocalized("Interrupted", Color.yellow, 0f);
			CancelRepairs();
		}
		else if (!string.IsNullOrEmpty(mError))
		{
			CancelRepairs();
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
		}
		else if (mDesiredTarget != null)
		{
			if (GameSkill.activeSkill == this) Deactivate();

			if (CanUse(mDesiredTarget.position))
			{
				// Braking matters because forward or back input above 0.2 on either ship stops the
				// repair in RepairTarget.
				mShip.ForceBrake();

				if (mDesiredTarget == MyPlayer.ship)
					UIProTip.Hide(ProTip.Repair, true);

				StartRepairs(mDesiredTarget.id);
				return true;
			}
		}
		return false;
	}

	// Delegate called when the user clicks on the "Repair" button
	protected override void OnGenericClick (GameObject go) { Use(); }

	// Start repairing the specified target
	public void StartRepairs (int id)
	{
		// Applied locally first, then sent to the other clients with Target.OthersSaved, so
		// clients that join later also get the repair state.
		OnSetRepair(id);
		tno.Send("OnSetRepair", Target.OthersSaved, id);
	}

	// Cancel all repairs
	public void CancelRepairs ()
	{
		// Does nothing when no repair is running, so no needless -1 is sent.
		if (mSkillTarget != null)
		{
			OnSetRepair(-1);
			tno.Send("OnSetRepair", Target.OthersSaved, -1);
		}
	}

	[RFC]
	protected void OnSetRepair (int targetID)
	{
		// Guards against the component having been destroyed when the call arrives.
		if (this == null)
		{
			Debug.LogError("Trying to repair " + targetID);
			return;
		}

		// -1 means stop. Any current repair is torn down first and its cooldown reset, so a new ID
		// replaces the old target instead of adding a second repeating call.
		if (mSkillTarget != null)
		{
			CancelInvoke("RepairTarget");
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
			mSkillTarget = null;
			ResetCooldown();
		}

		if (targetID != -1)
		{
			// An ID with no matching unit leaves the skill idle after the old repair is cleared.
			mSkillTarget = GameUnit.Find(targetID);

			if (mSkillTarget != null)
			{
				Drararix.LoopingSound.Play(mSkillTarget.gameObject, GameAudio.instance.repair, 0.35f);

				if( mSkillTarget != null )
				{
					GameShip playerShip = MyPlayer.ship;
					if( mSkillTarget.hudText != null )
					{ 
						// Status text appears only when the local player's ship is the repairer or
						// the target.
						if( mSkillTarget == playerShip || mUnit == playerShip )
						{
							mSkillTarget.hudText.AddLocalized("Repair start", Color.white, 0f);
						}
					}
				}
				// The first tick comes half a second after start, then one every half second.
				base.InvokeRepeating("RepairTarget", 0.5f, 0.5f);
			}
		}
	}

	protected override void OnDisable ()
	{
		base.OnDisable();

		// Silences the loop and forgets the target locally without sending anything to other
		// clients.
		if (mSkillTarget != null)
		{
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
			mSkillTarget = null;
		}
	}

	protected void RepairTarget ()
	{
		GameShip ship = mUnit as GameShip;

		// Only the owning client applies ticks and checks stop conditions. Other clients keep only
		// the sound and target until a -1 arrives.
		if (mSkillTarget == null)
		{
			Stop();
		}
		else if (tno.isMine)
		{
			// An inactive repairer always stops. An inactive target stops the repair only when it
			// is a ship.
			if (!mUnit.isActive || (mSkillTarget is GameShip && !mSkillTarget.isActive))
			{
				Stop();
			}
			else
			{
				GameShip playerShip = MyPlayer.ship;

				// If not repairable, inform the player and clear the selection
				if (!mSkillTarget.CanBeRepairedBy(mUnit))
				{
					if( mSkillTarget.hudText != null )
					{ 
						if( mSkillTarget == playerShip || mUnit == playerShip )
						{
							mSkillTarget.hudText.AddLocalized("Repair end", Color.white, 0f);
						}
					}

					Stop();
				}
				else
				{
					// Combat on either side interrupts. This message goes on the repairer, while
					// the others go on the target.
					if (mUnit.isInCombat || mSkillTarget.isInCombat)
					{
						if( mUnit.hudText != null )
						{
							if( mSkillTarget == playerShip || mUnit == playerShip )
							{
								mUnit.hudText.AddLocalized("Interrupted Combat", Color.yellow, 0f);
							}
						}

						Stop();
						return;
					}

					GameShip shipTarget = mSkillTarget as GameShip;
					// A flying airship target, or forward or back input above 0.2 on either ship,
					// interrupts. Otherwise one tick is applied with this unit as the repairer.
					bool flying = (mSkillTarget is GameAirShip && (mSkillTarget as GameAirShip).isFlying);

					if (flying || (shipTarget != null && Mathf.Abs(shipTarget.moveAxis.y) > 0.2f) || (ship != null && Mathf.Abs(ship.moveAxis.y) > 0.2f))
					{
						if( mSkillTarget.hudText != null )
						{
							if( mSkillTarget == playerShip || mUnit == playerShip )
							{
								mSkillTarget.hudText.AddLocalized("Interrupted Move", Color.yellow, 0f);
							}
						}

						Stop();
					}
					else mSkillTarget.RepairTick(mUnit);
				}
			}
		}
	}

	private void Stop ()
	{
		// Cancelling the schedule first prevents another tick. OnDeactivate then sends the cancel
		// while a target is still set, and the last block clears anything left locally.
		CancelInvoke("RepairTarget");

		if (GameSkill.activeSkill == this) Deactivate();
		else OnDeactivate();

		if (mSkillTarget != null)
		{
			Drararix.LoopingSound.Stop(mSkillTarget.gameObject, GameAudio.instance.repair);
			mSkillTarget = null;
		}
	}

	protected override void OnDeactivate ()
	{
		// Cancelling here means that closing the skill also ends a running repair on all clients.
		if (mSkillTarget != null) CancelRepairs();

		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}

		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	// Called once per second to invoke automatic repairs if conditions are right
	private void PeriodicAutoRepair ()
	{
		// Runs only on the owning client for player units, and never while a repair is already
		// running.
		if (!tno.isMine || mUnit.player == null)
			return;

		if (mSkillTarget != null)
		{
			return;
		}

		// Must not be in combat
		if (!mUnit.isActive || mUnit.isInCombat || !mUnit.CanBeRepairedBy(mUnit))
			return;

		// Auto-repair only happens when docked in a safe town
		if (mShip == null || !mShip.isActive || mShip.dockedTown == null ||
			(mShip.dockedTown != null && GameConfig.GetReaction(mShip.dockedTown, mShip) == GameConfig.Reaction.Hostile))
			return;

		// Player must not be in motion
		if (Mathf.Abs(mShip.moveAxis.y) < 0.1f)
		{
			if (mAir == null || !mAir.isFlying)
				StartRepairs(mUnit.id);
		}
	}
}
