/*
 * Plays the repair loop while enabled and, once per second on the owning client, restores health
 * and twice as much sail.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Haste buff heals the units over time.
/// </summary>

public class BuffHaste : Buff
{
	[System.NonSerialized]
	float mNextTick = 0f;

	protected override void OnEnable ()
	{
		base.OnEnable();
		LoopingSound.Play(gameObject, GameAudio.instance.repair, 0.35f, 10f);
	}

	protected override void OnDisable()
	{
		LoopingSound.Stop(gameObject, GameAudio.instance.repair);
		base.OnDisable();
	}

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + 1f;

			if (mUnit.isActive && mUnit.tno.isMine)
			{
				// Strength 10 passes 0.01 for health and 0.02 for sail.
				float heal = 0.001f * strength;
				mUnit.AdjustHP(heal, heal * 2f, mUnit, 1f);
			}
		}
	}
}
