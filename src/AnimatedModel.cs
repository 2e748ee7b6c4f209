using UnityEngine;

/// <summary>
/// This script attached to character models sets the following parameters in the animator:
/// 
/// X - Horizontal movement axis
/// Y - Vertical movement axis
/// AbsY - Absolute value of the vertical movement axis
/// Height - Hovering height of an air ship
/// Hit - 0 to 1 indicating the strength of being hit
/// Breath - Is breathing fire
/// Death - 0 to 1 indicating the strength of dying
/// </summary>

[RequireComponent(typeof(Animator))]
public class AnimatedModel : MonoBehaviour
{
	Animator mAnim;
	GameShip mShip;
	GameAirShip mAirShip;
	ShipFireBreath mBreath;
	float mNextHitAnim = 0f;

	/// <summary>
	/// Find the needed components.
	/// </summary>

	void Start ()
	{
		mAnim = GetComponent<Animator>();
		mShip = GetComponentInParent<GameShip>();
		mAirShip = mShip as GameAirShip;
		mBreath = mShip.GetComponentInChildren<ShipFireBreath>();
		mShip.onDamage += OnHit;

		mShip.onDeath += delegate (GameShip ship)
		{
			mAnim.SetFloat("Death", Random.Range(0.001f, 1f));
		};
	}

	/// <summary>
	/// Play a hit animation if the ship is actually taking damage right now.
	/// </summary>

	void OnHit (float primary, float secondary, uint srcID)
	{
		if (primary < 0f && mNextHitAnim < Time.time)
		{
			mNextHitAnim = Time.time + Random.Range(0.5f, 1.5f);
			mAnim.SetFloat("Hit", Random.Range(0.001f, 1f));
			Invoke("ClearHit", 0.1f);
		}
	}

	/// <summary>
	/// Clear the hit state of the animator.
	/// </summary>

	void ClearHit () { mAnim.SetFloat("Hit", 0f); }

	/// <summary>
	/// Update the animator.
	/// </summary>

	void Update ()
	{
		Vector2 axis = mShip.moveAxis;
		mAnim.SetFloat("X", axis.x);
		mAnim.SetFloat("Y", axis.y);
		mAnim.SetFloat("AbsY", Mathf.Abs(axis.y));

		if (mAirShip != null) mAnim.SetFloat("Height", mAirShip.hoveringHeight);
		if (mBreath != null) mAnim.SetBool("Breath", mBreath.particle != null && mBreath.particle.enableEmission);
	}
}
