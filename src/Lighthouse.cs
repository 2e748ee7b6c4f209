/*
 * A lighthouse that cannot be attacked, gives no XP, and starts with a hull stat of 100. Its child
 * light sources are lit only while secondary health is exactly full, and both local HP changes and
 * HP synced over RFC 17 refresh them.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Lighthouse building script.
/// </summary>

public class Lighthouse : GameBuilding
{
	public override string mapIcon { get { return "Map Icon - Lighthouse"; } }
	public override bool canBeAttacked { get { return false; } }
	public override float xp { get { return 0f; } }

	GameLightSource[] mLights;

	protected override void Awake ()
	{
		base.Awake();
		SetStat(GameTools.statHull, 100);
	}

	protected override void Start ()
	{
		base.Start();
		// Lights are gathered here, so any UpdateLights call before Start does nothing because of
		// the null check.
		mLights = GetComponentsInChildren<GameLightSource>();
		UpdateLights();
	}

	protected override void OnAdjustHP (float a, float b)
	{
		base.OnAdjustHP(a, b);
		UpdateLights();
	}

	[RFC(17)] protected override void OnSyncHP (float a, float b)
	{
		base.OnSyncHP(a, b);
		UpdateLights();
	}

	void UpdateLights ()
	{
		// Lights are only on while the secondary health is full
		if (mLights != null)
		{
			foreach (var lightSource in mLights)
			{
				lightSource.alpha = (secondaryHealth == 1f) ? 1f : 0f;
			}
		}
	}

	protected override void AwardXP () { }
}
