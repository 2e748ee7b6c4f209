using UnityEngine;

/// <summary>
/// Deflection buff. Strength indicates the added amount of hull in percent.
/// </summary>

public class BuffDeflect : Buff
{
	[System.NonSerialized]
	int mHull = 0;

	protected override string notificationText { get { return Localization.Get("BuffHull"); } }

	public override void OnActivate ()
	{
		mHull = Mathf.RoundToInt(mUnit.GetStat(GameTools.statHull, false) * 0.01f * strength);
		mUnit.AdjustStat(GameTools.statHull, mHull);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statHull, -mHull);
	}
}
