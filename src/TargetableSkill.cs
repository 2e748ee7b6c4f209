using UnityEngine;
using Drararix;

/// <summary>
/// Capable of being targeted using UICursor: draws a circle and waits for the player to click somewhere.
/// </summary>

public abstract class TargetableSkill : GameSkill
{
	protected GameObject mPrefab;
	protected GameTarget mTarget;
	protected UIClickableTarget mCT;
	protected int mRaycastMask = 0;
	protected int mEliminationMask = 0;
	protected string mError;
	protected Transform mDesiredTransform;

	// Override this function if the attack radius stays the same, but the minimum range changes based on the skill level
	public virtual float minRange { get { return 0f; } }
	// Override this function if the attack radius stays the same, but the maximum range changes based on the skill level
	public virtual float maxRange { get { return 8f; } }

	// Radius of the targeted area
	public virtual float targetRadius { get { return 3f; } }

	// Minimum height relative to the mTarget -- used to prevent casting things on the terrain under the flyer
	public virtual float minHeight { get { return float.MinValue; } }
	
	// Maximum height relative to the mTarget -- used to prevent casting things on the terrain above the flyer
	public virtual float maxHeight { get { return float.MaxValue; } }
	
	// If 'true', target's height will be determined directly from the terrain
	public virtual bool useTerrainHeight { get { return false; } }

	// What layers the raycasts should test for
	public virtual string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	
	// List of layers that must not be inside the 'targetRadius' bounds
	public virtual string[] eliminationLayers { get { return null; } }

	// What prefab to use to visualize the attack radius
	public virtual string highlightPrefabPath { get { return "Prefabs/Ground Target"; } }

	// Whether the skill is affected by the current fog settings. For instance, air units should cast climate effects regardless of fog.
	public virtual bool isAffectedByFog { get { return true; } }

	// What kind of snapping capabilities are allowed for this skill, if any
	public virtual GameTarget.Snapping snapping { get { return GameTarget.Snapping.None; } }

	// Type of damage that this skill deals, if any
	public virtual PlayerItem.DamageType damageType { get { return PlayerItem.DamageType.Physical; } }

	public override bool IsCloseEnoughSqr (float sqrDistance)
	{
		float min = minRange;
		float max = maxRange;

		// Compare against the squared ranges
		min *= min;
		max *= max;

		if (sqrDistance < min) return false;
		if (sqrDistance > max) return false;
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		mPrefab = Resources.Load<GameObject>(highlightPrefabPath);

		// By default the attack interacts with the terrain and water
		var layers = raycastLayers;

		if (layers != null)
		{
			for (int i = 0; i < layers.Length; ++i)
				mRaycastMask |= 1 << (LayerMask.NameToLayer(layers[i]) & 0x1F);
		}

		layers = eliminationLayers;

		if (layers != null)
		{
			for (int i = 0; i < layers.Length; ++i)
				mEliminationMask |= 1 << (LayerMask.NameToLayer(layers[i]) & 0x1F);
		}
	}

	protected override void OnActivate ()
	{
		// Create the targeting highlight
		if (mPrefab != null)
		{
			if (MyPlayer.ship == mUnit)
			{
				var go = DynamicRoot.Create(mPrefab);
				mTarget = go.AddMissingComponent<GameTarget>();
				mTarget.snapping = snapping;
				mTarget.onUpdate = UpdateTarget;
				mTarget.layerMask = mRaycastMask;
				mTarget.color = Color.red;

				// Set this information AFTER the target has been created
				mTarget.size = targetRadius;
				mTarget.owner = this;
			}

			// Show the controller aiming hint a limited number of times
			if (MyPlayer.ship == mUnit && UICamera.currentScheme == UICamera.ControlScheme.Controller)
			{
				int count = PlayerPrefs.GetInt("Fire Hint", 0);

				if (count < 30)
				{
					PlayerPrefs.SetInt("Fire Hint", ++count);
					UIStatusBar.ShowLocalized("Ctrl Aim", 3f);
				}
			}
		}
	}

	void UpdateTarget (GameTarget target)
	{
		ValidateTarget(target.position, target.unit);

		if (target != null)
		{
			if (mError == null)
			{
				target.color = Color.green;

				if (target.unit != null)
				{
					mDesiredTransform = (target.unit.aimTarget != null) ? target.unit.aimTarget : target.unit.transform;
				}
				else
				{
					mDesiredTransform = target.transform;
				}

				if (mCT != null && mCT.target != mDesiredTransform)
				{
					mCT.DestroySelf();
					mCT = null;
				}

				if (mCT == null)
				{
					mCT = UIClickableTarget.Create(mDesiredTransform, skillIcon);
					mCT.MakeNotInteractable();
				}
			}
			else if (mCT != null)
			{
				mCT.DestroySelf();
				mCT = null;
			}
		}
	}

	protected virtual bool ValidateTarget (Vector3 pos, GameUnit unit)
	{
		mError = null;
		mDesiredTransform = null;

		if (unit != null)
		{
			pos = GetAimTarget(unit);

			if (mTarget != null)
				mTarget.position = pos;
		}
		else
		{
			if (useTerrainHeight)
			{
				var t = ZoneCreator.terrain;
			
				if (t != null)
				{
					pos.y = t.SampleHeight(pos) + t.transform.position.y;
				}
			}

			if (mTarget != null)
			{
				mTarget.position = pos;
				mTarget.size = targetRadius;
			}
		}

		if (!isUsable)
		{
			mError = "Not usable";
			if (mTarget != null) mTarget.color = Color.red;
		}
		else if (pos.y < minHeight || pos.y > maxHeight)
		{
			mError = "Invalid location";
			if (mTarget != null) mTarget.color = Color.red;
		}
		else if (isAffectedByFog && !mUnit.hasTrueSight && FogEffect.GetInfluence(pos) > 0.25f)
		{
			mError = "Target not in view";
			if (mTarget != null) mTarget.color = Color.red;
		}
		else if (snapping != GameTarget.Snapping.None && unit == null && (snapping & GameTarget.Snapping.CanBeTerrain) == 0)
		{
			mError = "Target required";
			if (mTarget != null) mTarget.color = Color.yellow;
		}
		else if (groundTargetOnly && unit != null && unit is GameAirShip)
		{
			mError = "Ground target";
			if (mTarget != null) mTarget.color = Color.yellow;
		}
		else
		{
			mError = OnValidateTarget(pos, unit);

			if (mEliminationMask != 0 && targetRadius > 0f && mError == null)
			{
				// Make sure that there are no objects where the attack is landing
				if (mEliminationMask != 0 && Physics.CheckSphere(pos, targetRadius, mEliminationMask))
				{
					mError = "Target blocked";
					if (mTarget != null) mTarget.color = Color.red;
				}
			}
		}

		if (mError == null)
		{
			float dist = GameTools.GetFlatDistance(pos, mUnit.position);

			if (dist > maxRange)
			{
				mError = "Too far";
				if (mTarget != null) mTarget.color = Color.yellow;
			}
			else if (dist < minRange)
			{
				mError = "Too close";
				if (mTarget != null) mTarget.color = Color.yellow;
			}
		}
		return string.IsNullOrEmpty(mError);
	}

	/// <summary>
	/// A final check means to validate the target, ex. whether this or that target is actually selectable.
	/// </summary>
	
	protected virtual string OnValidateTarget (Vector3 pos, GameUnit unit) { return null; }

	protected override void OnUse (Vector3 pos)
	{
		if (MyPlayer.ship == mUnit) InputManager.Vibrate(0.65f);
	}

	protected override void OnDeactivate()
	{
		if (mCT != null)
		{
			mCT.DestroySelf();
			mCT = null;
		}

		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	protected override void OnGenericClick (GameObject go)
	{
		if (mTarget != null)
		{
			if (mTarget.unit) Use(mTarget.unit);
			else Use(mTarget.position);
		}
	}

	/// <summary>
	/// Validates the target before using the skill.
	/// </summary>

	public override bool Use (Vector3 pos)
	{
		if (!this) return false;

		if (!ValidateTarget(pos, null))
		{
			if (mUnit == MyPlayer.ship)
			{
				NGUITools.PlaySound(GameAudio.instance.error);

				if (mUnit.hudText != null && HUDTextConfig.showDamage)
					mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
			}
			return false;
		}
		return base.Use(pos);
	}

	public override bool Use (GameUnit target)
	{
		if (!this || target == null) return false;

		if (!ValidateTarget(target.aimPosition, target))
		{
			if (mUnit == MyPlayer.ship)
			{
				NGUITools.PlaySound(GameAudio.instance.error);

				if (mUnit.hudText != null && HUDTextConfig.showDamage)
					mUnit.hudText.AddLocalized(mError, Color.yellow, 2f);
			}
			return false;
		}

		// Cannot target air units with ground-target skills
		if (target is GameAirShip && groundTargetOnly) return false;
		return base.Use(GetAimTarget(target));
	}
}
