using UnityEngine;

/// <summary>
/// Equipment-driven ship hull regeneration script.
/// </summary>

public class Regeneration : Attachable
{
	void Start () { InvokeRepeating("PeriodicRegen", 1f, 2f); }

	void PeriodicRegen ()
	{
		if (mUnit.isActive && mUnit.tno.isMine) mUnit.AdjustHP(0.01f, 0.01f, mUnit);
	}
}
