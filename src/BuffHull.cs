using UnityEngine;

/// <summary>
/// Hull buff. Strength indicates the added amount of hull.
/// </summary>

public class BuffHull : Buff
{
	int mBuff;

	protected override string notificationText { get { return Localization.Get(GameTools.statHull); } }

	public override void OnActivate ()
	{
		mBuff = Mathf.RoundToInt(strength);
		mUnit.AdjustStat(GameTools.statHull, mBuff);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statHull, -mBuff);
	}
}
