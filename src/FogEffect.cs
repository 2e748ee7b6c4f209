using UnityEngine;
using TNet;

/// <summary>
/// Visual that fades the entire screen into black unless you're looking directly at this effect.
/// </summary>

public class FogEffect : AreaEffect
{
	static List<FogEffect> mList = new List<FogEffect>();

	static public float GetInfluence (Vector3 pos)
	{
		float val = 0f;

		for (int i = 0; i < mList.size; ++i)
		{
			val = Mathf.Max(val, mList[i].GetInfluenceAmount(pos));
		}
		return val;
	}

	protected override void OnEnable ()
    {
		base.OnEnable();
		mList.Add(this);
	}

	protected override void OnDisable ()
    {
		base.OnDisable();
		mList.Remove(this);
	}

	protected override void TickEffect (GameUnit target)
    {
		// If this is a boat, don't tag submerged entities
		if (target is GameAirShip)
		{
			GameAirShip ship = target as GameAirShip;
			if (ship.offset.position.y - transform.position.y > 2f) return;
		}

		Buff b = NGUITools.AddMissingComponent<BuffFog>(target.gameObject);
		b.Refresh(strength, 2f, source);
	}
}
