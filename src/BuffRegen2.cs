/*
 * Once per second, heals a locally owned, active, non-town unit by 0.02 × strength, or by 0.02
 * when strength is not positive. The source defaults to the unit itself.
 */
using UnityEngine;

/// <summary>
/// Buff applied by regenerating solar panels.
/// </summary>

public class BuffRegen2 : Buff
{
	const float interval = 1f;
	[System.NonSerialized] float mNextTick = 0;

	protected override string notificationText { get { return null; } }

	protected override void OnUpdate ()
	{
		if (mUnit.isMine && mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;
			if (mUnit is GameTown) return;

			if (mUnit.isActive)
			{
				float val = 0.02f;

				if (strength > 0f)
				{
					val *= strength;
				}

				// A tier above 3 but not above 4 gets a fifth. Example: strength 2 at bossTier 4
				// gives 0.02 × 2 × 0.2 = 0.008.
				if (mUnit.bossTier > 4)
				{
					val *= 0.1f;
				}
				else if (mUnit.bossTier > 3)
				{
					val *= 0.2f;
				}

				mUnit.AdjustHP(val, val, sourceUnit ?? mUnit);
			}
		}
	}
}
