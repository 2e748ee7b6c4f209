/*
 * Town founding skill without a fixed target. While it is active it keeps markers on candidate
 * spots near the unit and tints them by reach. A click on a marker within 8 units opens the
 * town-creation window, with ResetCooldown passed as its callback. Markers exist only between
 * OnActivate and OnDeactivate.
 */
using UnityEngine;

/// <summary>
/// Town building skill. Allocates automatically, so it's a bit more complicated than other building-type skills.
/// </summary>

public class SkillBuildTown : GameSkill
{
	/// <summary>
	/// Markers appear within this horizontal range of the unit, with a 5% band either way.
	/// </summary>
	const float showTargetDistance = 16f;
	const float skillBecomesUsableDistance = 8f;

	/// <summary>
	/// Links a candidate spot to its spawned marker object and that object's click component.
	/// </summary>
	class Entry
	{
		public ProceduralTowns.TownSpot spot;
		public GameObject go;
		public ClickableTarget target;
	}

	static Color validColor = new Color(0.3f, 1f, 0f);
	static Color invalidColor = new Color(1f, 0.3f, 0.0f);

	public override float baseCooldown { get { return 30f; } }
	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - House"; } }

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			GameAirShip air = mUnit as GameAirShip;
			return air == null || !air.isFlying;
		}
	}

	GameObject mPrefab;
	UIClickableTarget mCT;
	TNet.List<Entry> mTargets = new TNet.List<Entry>();

	/// <summary>
	/// The skill is being activated. Start looking for valid locations.
	/// </summary>

	protected override void OnActivate ()
	{
		// Doesn't call the base, which would deactivate at once; the skill stays active until a
		// click or a cancel.
		ProceduralTowns.instance.DetermineSpots();
		mPrefab = Resources.Load<GameObject>("Prefabs/Ground Target");
	}

	protected override void OnGenericClick (GameObject go)
	{
		// Any release that isn't on a marker plays the error sound.
		if (go == null || go.GetComponent<ClickableTarget>() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			if (mUnit.hudText != null) mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
		}
	}

	protected override void OnDeactivate ()
	{
		// The base isn't called, so deactivating doesn't start the cooldown.
		for (int i = 0; i < mTargets.size; ++i) mTargets[i].target.DestroySelf();
		mTargets.Clear();
		if (mCT != null) { mCT.DestroySelf(); mCT = null; }
	}

	protected override void Update ()
	{
		base.Update();

		if (activeSkill != this) return;

		Vector3 pos = mUnit.position;

		// Example: markers are removed beyond 16.8 and added within 15.2, compared as squares
		// 282.24 and 231.04, so a marker near the edge doesn't flicker.
		float removeSqrDist = showTargetDistance * 1.05f;
		float addSqrDist = showTargetDistance * 0.95f;

		removeSqrDist *= removeSqrDist;
		addSqrDist *= addSqrDist;

		for (int i = 0; i < mTargets.size; )
		{
			Entry ent = mTargets[i];

			float d = Vector3.SqrMagnitude(ent.spot.pos - pos);

			if (d > removeSqrDist)
			{
				mTargets.RemoveAt(i);
				ent.target.DestroySelf();
			}
			else ++i;
		}

		TNet.List<ProceduralTowns.TownSpot> spots = ProceduralTowns.instance.spots;

		for (int i = 0; i < spots.size; ++i)
		{
			ProceduralTowns.TownSpot ts = spots[i];
			float d = Vector3.SqrMagnitude(ts.pos - pos);
			if (d < addSqrDist) AddSpot(ts);
		}

		Entry cur = null;

		// Controller-based
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller && MyPlayer.ship != null)
		{
			Vector3 pos2 = MyPlayer.ship.position;
			float closest = float.MaxValue;

			for (int i = 0; i < mTargets.size; ++i)
			{
				Entry ent = mTargets[i];
				float d = Vector3.SqrMagnitude(ent.spot.pos - pos2);
				if (d < closest) { closest = d; cur = ent; }
			}
		}

		if (cur == null)
		{
			if (mCT != null) { mCT.DestroySelf(); mCT = null; }
		}
		else
		{
			if (mCT != null)
			{
				if (mCT.target == cur.go.transform) return;
				mCT.DestroySelf();
			}

			mCT = UIClickableTarget.Create(cur.go.transform, skillIcon);
			mCT.onClick = cur.target.OnClickIcon;
		}
	}

	void AddSpot (ProceduralTowns.TownSpot spot)
	{
		for (int i = 0; i < mTargets.size; ++i)
		{
			// Spots already shown are skipped, so the per-frame scan adds each spot once.
			if (mTargets[i].spot == spot) return;
		}

		Vector3 pos = spot.pos;
		pos.y = GameTools.SampleHeight(pos);

		Entry ent = new Entry();
		ent.spot = spot;
		ent.go = GameRoot.AddChild(mPrefab);
		ent.go.transform.position = pos;

		ent.target = NGUITools.AddMissingComponent<ClickableTarget>(ent.go);
		ent.target.onUpdate = OnTargetUpdate;
		ent.target.onClick = OnTargetClick;
		ent.target.icon = skillIcon;

		OnTargetUpdate(ent.target);

		mTargets.Add(ent);
	}

	void OnTargetUpdate (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;

		pos.y = 0f;
		float dist = GameTools.GetFlatDistance(pos, mUnit.position);

		// isClose turns on below 8 units and off only above 8.4, while the color follows the plain
		// 8-unit test.
		bool canBuild = (dist < skillBecomesUsableDistance);
		target.color = canBuild ? validColor : invalidColor;

		if (canBuild)
		{
			target.isClose = canBuild;
		}
		else if (target.isClose && dist > skillBecomesUsableDistance * 1.05f)
		{
			target.isClose = false;
		}
	}

	void OnTargetClick (ClickableTarget target)
	{
		Vector3 pos = target.transform.position;
		pos.y = 0f;

		float dist = GameTools.GetFlatDistance(pos, mUnit.position);

		if (dist > skillBecomesUsableDistance)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			mUnit.hudText.AddLocalized("Too far", Color.yellow, 2f);
		}
		else
		{
			// Deactivating first removes all markers before the window opens; if the window
			// refuses the spot, an error is shown instead of braking the ship.
			Deactivate();

			if (UIGameWindow.ShowCreateTown(pos, ResetCooldown))
			{
				MyPlayer.ownedShip.ForceBrake();
			}
			else
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				mUnit.hudText.AddLocalized("Invalid location", Color.yellow, 2f);
			}
		}
	}
}
