/*
 * Keeps a faction-colored marker at water level under its parent GameUnit and fades it by the
 * unit's state. Start caches the unit, tints the material with the faction color at zero alpha and
 * hides the renderer. LateUpdate then tweens the color whenever the faction changes and moves
 * between three alpha stages. Stage 1 is fully opaque while the unit is active and in combat.
 * Stage 2 is 0.35 while an airship flies or the unit is below y = -0.5. Stage 0 fades to zero and
 * then hides the renderer.
 */
using UnityEngine;

/// <summary>
/// Faction color indicator that fades in while the unit is in combat, flying or submerged.
/// </summary>

[RequireComponent(typeof(Renderer))]
public class FactionIndicator : MonoBehaviour
{
	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] GameAirShip mAir;
	[System.NonSerialized] Renderer mRen;
	[System.NonSerialized] int mFactionID = -1;
	/// <summary>
	/// Current alpha stage (0 hidden, 1 combat, 2 flying or submerged); each tween starts only on a
	/// stage change, not every frame.
	/// </summary>
	[System.NonSerialized] int mStage = 0;

	/// <summary>
	/// Cache references.
	/// </summary>

	void Start ()
	{
		mTrans = transform;
		mRen = GetComponent<Renderer>();
		mUnit = GetComponentInParent<GameUnit>();
		mAir = mUnit as GameAirShip;

		if (mUnit != null)
		{
			mRen.enabled = false;
			mFactionID = mUnit.factionID;
			Color c = GameConfig.GetFactionColor(mFactionID);
			// Alpha starts at zero so the first TweenAlpha fades in from invisible rather than
			// popping in.
			c.a = 0f;
			mRen.material.color = c;
		}
		else
		{
			Debug.LogError(NGUITools.GetHierarchy(gameObject) + " has no Game Unit!", this);
			enabled = false;
		}
	}

	/// <summary>
	/// Keep the indicator at water level and update its color and visibility.
	/// </summary>

	void LateUpdate ()
	{
		// Always float at water level
		Vector3 pos = mTrans.position;
		pos.y = 0f;
		mTrans.position = pos;

		// Starts at -1 in the field but is set in Start, so this only fires on a real faction
		// change after spawn and tweens over half a second.
		if (mFactionID != mUnit.factionID)
		{
			mFactionID = mUnit.factionID;
			TweenColor.Begin(gameObject, 0.5f, GameConfig.GetFactionColor(mFactionID));
		}

		if (mUnit.isActive && mUnit.isInCombat)
		{
			if (mStage != 1)
			{
				mStage = 1;
				mRen.enabled = true;
				TweenAlpha.Begin(gameObject, 0.25f, 1f);
			}
		}
		else if ((mAir != null && mAir.isFlying) || mUnit.position.y < -0.5f)
		{
			// Combat takes priority: an airship that is flying while in combat shows at full
			// alpha, not 0.35.
			if (mStage != 2)
			{
				mStage = 2;
				mRen.enabled = true;
				TweenAlpha.Begin(gameObject, 0.25f, 0.35f);
			}
		}
		else if (mStage != 0)
		{
			mStage = 0;
			TweenAlpha.Begin(gameObject, 0.25f, 0f).SetOnFinished(delegate
			{
				// Checked when the fade ends because the stage may have changed mid-fade; hiding
				// then would blank an indicator that is fading back in.
				mRen.enabled = (mStage != 0);
			});
		}
	}

	/// <summary>
	/// Request the depth texture from the camera.
	/// </summary>

	void OnWillRenderObject ()
	{
		Camera.current.depthTextureMode |= DepthTextureMode.Depth;
	}
}
