/*
 * Volley of chain shot: all guns fire at a hostile unit for less hull damage than a volley, and once
 * the shots have had time to arrive the unit gets BuffChainShot (torn rigging, lower mobility).
 * Strength and duration come from the "ChainShot" talent, 1 and 6 seconds without it.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Chain shot skill: slows the target down.
/// </summary>

public class SkillChainShot : SkillVolley
{
	[System.NonSerialized] GameUnit mAim;

	public override string skillIcon { get { return "Skill - Chain Shot"; } }
	public override float baseCooldown { get { return 15f; } }
	protected override float damage { get { return mGuns.baseDamage; } }

	/// <summary>
	/// Remember the unit aimed at.
	/// </summary>

	public override bool Use (GameUnit target)
	{
		mAim = target;
		return base.Use(target);
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);
		if (mAim == null) return;
		float delay = GameTools.GetFlatDistance(mAim.position, mUnit.position) / mGuns.baseVelocity;
		Invoke("ApplyChain", delay);
	}

	void ApplyChain ()
	{
		if (mAim == null || !mAim.isActive) return;
		float str, dur;
		if (!mUnit.GetTalentData("ChainShot", out str, out dur)) { str = 1f; dur = 6f; }
		mAim.AddBuff("BuffChainShot", str, dur, mUnit);
	}
}
