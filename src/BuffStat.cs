using UnityEngine;

/// <summary>
/// Buff that alters a single stat based on the buff's strength.
/// </summary>

public class BuffStat : Buff
{
	public string statName;

	string mStat;
	int mVal;

	protected override string notificationText
	{
		get
		{
			return Localization.Get(mStat);
		}
	}

	public override void OnActivate ()
	{
		if (!string.IsNullOrEmpty(statName))
		{
			mStat = statName;
			mVal = Mathf.RoundToInt(strength);
			mUnit.AdjustStat(mStat, mVal);
		}
	}

	public override void OnDeactivate ()
	{
		if (!string.IsNullOrEmpty(mStat) && mVal != 0)
		{
			mUnit.AdjustStat(mStat, -mVal);
			mVal = 0;
		}
	}
}
