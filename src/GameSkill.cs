/*
 * Base skill component that runs a skill from activation to use. Activate makes it the single
 * static activeSkill and hooks UI press and key events; a release or a Use call then fires the
 * effect, and Deactivate unhooks the events and clears activeSkill. Cost and cooldown are worked
 * out again on every read from the owning unit's buffs and stats and from zone and config
 * multipliers. Only the local player's ship pays resources.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// Base class for skills. I tried to make this as flexible and easy to use as possible.
/// </summary>

public abstract class GameSkill : Attachable
{
	/// <summary>
	/// Shared by all skills, so at most one skill waits for a target at a time; Activate
	/// deactivates the previous holder first.
	/// </summary>
	static public GameSkill activeSkill = null;
	static internal int clickFrame;

	public enum SkillType
	{
		Generic = 0,
		Combat	= 1,
		Peace	= 2,
	}

	/// <summary>
	/// Cached stat key for the refresh bonus; every SkillVolley subclass shares the SkillVolley
	/// key.
	/// </summary>
	private string mMyType;
	/// <summary>
	/// Reused output of requiredResources, so callers receive the same array and its values are
	/// overwritten on each read.
	/// </summary>
	[System.NonSerialized] NamedInt[] mFinalResources;

	protected float mCooldown;
	protected string mName;

	public virtual string skillName { get { return Localization.Get(mName); } }
	public virtual string skillInfo
	{
		get
		{
			string s = Localization.Get(mName + " Info");
			StringBuilder sb = new StringBuilder(s);
			NamedInt[] list = requiredResources;

			// Costs follow the description after a blank line, two spaces apart, each in the first
			// color when the player holds less than the amount and in the second color otherwise.
			if (list != null && list.Length > 0)
			{
				if (sb.Length > 0) sb.Append("\n\n");
				bool comma = false;

				for (int i = 0; i < list.Length; ++i)
				{
					NamedInt cost = list[i];
					int amount = cost.value;
					if (comma) sb.Append("  ");
					comma = true;
					sb.Append("[c] ");
					sb.Append(GameTools.GetResourceSymbol(cost.name));
					sb.Append(MyPlayer.GetResource(cost.name) < amount ? " [990000]" : " [006600]");
					sb.Append(amount);
					sb.Append("[-][/c]");
				}
			}
			return sb.ToString();
		}
	}

	public abstract string skillIcon { get; }
	public virtual SkillType type { get { return SkillType.Generic; } }
	public virtual NamedInt[] baseResources { get { return null; } }
	public virtual string[] options { get { return null; } }

	public virtual bool isUsable
	{
		get
		{
			if (mUnit == null || !mUnit.isActive) return false;
			SkillType st = type;
			if (st == SkillType.Combat && !mUnit.isInCombat) return false;
			if (st == SkillType.Peace && mUnit.isInCombat) return false;
			if (mUnit.position.y < -0.5f) return false;
			return hasRequiredResources;
		}
	}

	public virtual bool groundTargetOnly { get { return false; } }
	public virtual float baseCooldown { get { return 10f; } }

	public virtual float cooldown
	{
		get
		{
			// Example: mCooldown 10 with multiplier 0.9 gives 9, and enrage makes it about 6.0; a
			// refresh stat of 2 then lerps 20% toward zero, about 4.8. Levels above 3 count as 3,
			// so the refresh cut is at most 30%.
			float cd = cooldownMultiplier * mCooldown;
			if (mUnit.HasBuff<BuffEnrage>()) cd *= 0.667f;

			if (mMyType == null) mMyType = (this is SkillVolley) ? typeof(SkillVolley).ToString() : GetType().ToString();

			int refreshLevel = mUnit.GetStat(mMyType, true);

			if (refreshLevel != 0)
			{
				if (refreshLevel > 3) refreshLevel = 3;
				return Mathf.Lerp(cd, 0f, refreshLevel * 0.1f);
			}
			return cd;
		}
	}

	public bool isOnCooldown { get { return activeCooldown > 0f || mUnit.globalCooldown > 0f; } }

	public virtual string cooldownReductionSpecName { get { return null; } }

	public float cooldownMultiplier
	{
		// Each spec point takes 10% off and the result is clamped to 0.7–1.3, so stat 2 gives 0.8
		// and stat 5 still gives 0.7, while a negative stat can add up to 30%.
		get { return Mathf.Clamp(1f - 0.1f * mUnit.GetStat(cooldownReductionSpecName, true), 0.7f, 1.3f); }
	}

	public bool hasRequiredResources
	{
		get
		{
			if (mUnit == null) return false;
			// Units other than the player's owned ship are never charged and always count as
			// having the resources.
			if (mUnit != MyPlayer.ownedShip) return true;
			return MyPlayer.HasRequiredResources(requiredResources);
		}
	}

	public NamedInt[] requiredResources
	{
		get
		{
			NamedInt[] reqs = baseResources;

			if (reqs != null)
			{
				// Example: base 20 with both multipliers at 1 and BuffUtility gives 16; any amount
				// that rounds below 1 is charged as 1.
				float mul = GameZone.skillCostMultiplier * GameConfig.skillCostMultiplier;
				if (mUnit.HasBuff<BuffUtility>()) mul *= 0.8f;

				// Names are copied only when the buffer is allocated or its length changes; values
				// are rewritten on every read.
				if (mFinalResources == null || mFinalResources.Length != reqs.Length)
				{
					mFinalResources = new NamedInt[reqs.Length];
					for (int i = 0, imax = reqs.Length; i < imax; ++i) mFinalResources[i] = new NamedInt(reqs[i].name, 0);
				}

				for (int i = 0, imax = mFinalResources.Length; i < imax; ++i)
				{
					int amount = Mathf.RoundToInt(reqs[i].value * mul);
					mFinalResources[i].value = (amount < 1) ? 1 : amount;
				}

				return mFinalResources;
			}
			return reqs;
		}
	}

	public float activeCooldown
	{
		get
		{
			if (mUnit == null) return 1f;
			return mUnit.GetSkillCooldown(mName);
		}
	}

	protected override void Awake ()
	{
		base.Awake();
		mName = GetType().ToString();
	}

	virtual protected void OnDisable ()
	{
		UICamera.onPress -= GenericPress;
		UICamera.onKey -= GenericKey;
	}

	virtual protected void Start ()
	{
		mCooldown = GameConfig.GetSkillCooldown(mName, baseCooldown);
	}

	/// <summary>
	/// Calling this function directly on the skill is basically the same as clicking the "use skill" button.
	/// </summary>

	public void Activate ()
	{
		if (mUnit.isMine && activeSkill != this)
		{
			if (activeSkill != null) activeSkill.Deactivate();

			if (isUsable && !isOnCooldown)
			{
				activeSkill = this;
				clickFrame = Time.frameCount;
				// Handlers are hooked before OnActivate because the default OnActivate calls
				// Deactivate at once, which unhooks them and starts the cooldown, so a skill that
				// doesn't override it just enters cooldown.
				UICamera.onKey += GenericKey;
				UICamera.onPress += GenericPress;
				OnActivate();
			}
		}
	}

	/// <summary>
	/// Generic press. Fires off even if no clicks take place.
	/// </summary>

	void GenericPress (GameObject go, bool isPressed)
	{
		// The this check skips a destroyed component and only releases count; a release with touch
		// ID -2 cancels, and other releases outside UI go to OnGenericClick while this skill is
		// active.
		if (this && !isPressed)
		{
			if (UICamera.currentTouchID == -2) Deactivate();
			else if (activeSkill == this && !UICamera.isOverUI) OnGenericClick(go);
		}
	}

	/// <summary>
	/// Generic press. Fires off even if no clicks take place.
	/// </summary>

	virtual protected void OnGenericClick (GameObject go) { }

	/// <summary>
	/// Generic key press function -- used to cancel target selection.
	/// </summary>

	void GenericKey (GameObject go, KeyCode key)
	{
		if (key == KeyCode.Escape) Deactivate();
	}

	/// <summary>
	/// Deactivate the skill.
	/// </summary>

	public void Deactivate ()
	{
		if (this && activeSkill != null && activeSkill == this)
		{
			UICamera.onPress -= GenericPress;
			UICamera.onKey -= GenericKey;
			if (this && mUnit && mUnit.isMine) activeSkill.OnDeactivate();
			activeSkill = null;
			clickFrame = Time.frameCount;
		}
	}

	void OnKey (KeyCode key)
	{
		if (key == KeyCode.Escape) Deactivate();
	}

	public bool IsCloseEnough (Vector3 targetPos)
	{
		Vector3 pos = mUnit.position;

		// A unit below y -0.5 is never close enough; otherwise the squared horizontal distance is
		// used, e.g. a unit at (3,0,4) and a target at (0,9,0) give 25.
		if (pos.y < -0.5f) return false;

		pos.y = 0f;
		targetPos.y = 0f;

		return IsCloseEnoughSqr(Vector3.SqrMagnitude(targetPos - pos));
	}

	public virtual bool IsCloseEnoughSqr (float distance) { return true; }
	virtual protected void OnActivate () { Deactivate(); }
	virtual protected void OnDeactivate () { ResetCooldown(); }

	/// <summary>
	/// Reset the cooldown. It can only be reset if the unit owning the skill is ours.
	/// </summary>

	public void ResetCooldown ()
	{
		if (mUnit && mUnit.isMine) mUnit.SetSkillCooldown(mName, cooldown);
	}

	virtual protected void Update ()
	{
		if (activeSkill == this && !mUnit.isActive)
		{
			OnDeactivate();
			activeSkill = null;
			clickFrame = Time.frameCount;
		}
	}

	public virtual bool CanUse (Vector3 pos) { return IsCloseEnough(pos); }
	virtual protected Vector3 GetAimTarget (GameUnit target) { return target.aimPosition; }

	public virtual bool Use (Vector3 pos)
	{
		// Order: usable and in range, then pay, then OnUse, Deactivate and ResetCooldown;
		// resources are taken before the effect runs, and a failed payment plays the error sound
		// and shows a message.
		if (this && mUnit && mUnit.isMine && isUsable)
		{
			if (CanUse(pos))
			{
				if (mUnit != MyPlayer.ownedShip || MyPlayer.SubtractResources(requiredResources))
				{
					OnUse(pos);
					Deactivate();
					ResetCooldown();
					return true;
				}
				else
				{
					NGUITools.PlaySound(GameAudio.instance.error);
					if (mUnit.hudText != null) mUnit.hudText.AddLocalized("Missing resources", Color.yellow, 2f);
				}
			}
		}
		return false;
	}

	public virtual bool Use (GameUnit target)
	{
		if (this)
		{
			if (target == null) return false;
			else if (target is GameAirShip && groundTargetOnly) return false;
			return Use(GetAimTarget(target));
		}
		return false;
	}

	virtual protected void OnUse (Vector3 pos) { OnActivate(); }

	public virtual bool Use ()
	{
		if (this && GameTarget.instance != null)
		{
			if (GameTarget.instance.unit != null)
				return Use(GameTarget.instance.unit);
			else return Use(GameTarget.instance.position);
		}
		return false;
	}
}
