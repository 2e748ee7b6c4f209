using UnityEngine;

/// <summary>
/// Defense buff. Strength indicates the added amount of defense.
/// </summary>

public class BuffDefense : Buff
{
	public override void OnActivate ()
	{
		mUnit.AdjustStat(GameTools.statArmor, Mathf.RoundToInt(strength));
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statArmor, -Mathf.RoundToInt(strength));
	}
}
