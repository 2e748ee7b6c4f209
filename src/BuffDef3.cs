using UnityEngine;

/// <summary>
/// Missile defense type 3: Add damage to the ship based on whether the unit is stationary.
/// </summary>

public class BuffDef3 : Buff
{
	int mBonus;

	protected override string notificationText { get { return null; } }

	/// <summary>
	/// How much is the buff applying, 0 to 1.
	/// </summary>

	protected float stationaryBuffEffect
	{
		get
		{
			if (mShip == null) return 0f;

			// 1 if stationary, 0 if moving
			float val = 1f - Mathf.Abs(mShip.relativeMovementSpeed);
			val *= val;
			return val;
		}
	}

	public override void OnActivate ()
	{
		Def3Update();
		InvokeRepeating("Def3Update", 1f, 1f);
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("Def3Update");

		if (mBonus != 0)
		{
			mUnit.AdjustStat(GameTools.statDamage, -mBonus);
			if (mShip != null) mShip.stationaryTurningMultiplier = 1f;
			mBonus = 0;
		}
	}

	protected override void OnUpdate ()
	{
		if (mShip)
		{
			strength = (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)PlayerClass.Spec.Defense) ? 0.01f * mUnit.GetTalentStrength("Def3") : 0f;
			mShip.stationaryTurningMultiplier = 1f + Mathf.Lerp(0f, strength * 2f, stationaryBuffEffect);
		}
		else
		{
			strength = 0f;
		}
	}

	void Def3Update ()
	{
		int bonus = (strength == 0f) ? 0 : Mathf.RoundToInt(strength * Mathf.Lerp(0f, mUnit.GetStat(GameTools.statHull, false), stationaryBuffEffect));

		if (mBonus != bonus)
		{
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statDamage, -mBonus);
			mBonus = bonus;
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statDamage, mBonus);
		}
	}
}
