using UnityEngine;
using TNet;

/// <summary>
/// Visual effect that allows to determine who is in it.
/// </summary>

public class PoisonEffect : AreaEffect
{
	protected override void TickEffect (GameUnit target)
    {
		// If this is a boat, don't tag submerged entities
		if (target is GameAirShip)
		{
			GameAirShip ship = target as GameAirShip;
			if (ship.offset.position.y - transform.position.y > 2f) return;
		}

		BuffPoison b = target.GetBuff<BuffPoison>(true);
		b.sourceUnit = source;
		b.Refresh(strength, 2f, source);

		// Also tag the object
		BuffFog f = target.GetBuff<BuffFog>(true);
		f.sourceUnit = source;
		f.Refresh(strength, 2f, source);

		// Dragon poison effect penalty
		float penalty = 0f;

		if (source != null)
		{
			if (source.bossTier > 2) penalty = 0.8f;
			else if (source.bossTier > 1) penalty = 0.4f;

			// If we have a player's ship -- see if it's a Spec with Off3 talent, granting regen penalty
			else if (source.player != null && source.player.Get<int>("spec") == (int)PlayerClass.Spec.Offense)
			{
				penalty = 0.01f * source.GetTalentStrength("Off3");
			}
		}

		if (penalty != 0f)
		{
			BuffRegenPenalty reg = target.GetBuff<BuffRegenPenalty>(true);
			reg.Refresh(penalty, 10f, source);
		}
	}
}
