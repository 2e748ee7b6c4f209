using UnityEngine;
using TNet;

/// <summary>
/// Damage over time area of effect.
/// </summary>

public class DamageAOE : AreaEffect
{
	public PlayerItem.DamageType damageType = PlayerItem.DamageType.Heat;
	public AudioSource spawnEffect;
	public AudioSource fireEffect;
	public Light lightSource;

	float penalty = 0f;

	protected override void OnEnable ()
    {
		base.OnEnable();

		if (spawnEffect != null)
		{
			spawnEffect.enabled = true;
			spawnEffect.volume = NGUITools.soundVolume;
			spawnEffect.Play();
		}
	}

	protected override void OnStart ()
    {
		base.OnStart();

		// If we have a player's ship -- see if it's a Spec with Off3 talent, granting regen penalty
		if (source != null && source.player != null && source.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense)
		{
			penalty = 0.01f * source.GetTalentStrength("Off3");
		}
	}

	protected override void OnUpdate (bool alphaChanged)
    {
		base.OnUpdate(alphaChanged);

		if (fireEffect != null) fireEffect.volume = mAlpha * NGUITools.soundVolume;
		if (lightSource != null) lightSource.intensity = mAlpha;
	}

	protected override void TickEffect (GameUnit target)
    {
		// If this is a boat, don't tag submerged entities
		if (target is GameAirShip)
		{
			GameAirShip ship = target as GameAirShip;
			if (ship.offset.position.y - transform.position.y > 2f) return;
		}

		DebuffDOT d = target.AddAoE(damageType);

		if (d.Refresh(strength, 2f, source)) d.sourceUnit = source;

		if (penalty != 0f)
		{
			BuffRegenPenalty reg = target.GetBuff<BuffRegenPenalty>(true);
			reg.Refresh(penalty, 10f, source);
		}
	}
}
