/*
 * Offline, drives the parent GameShip from movement input, toggles flight with Space and fires a
 * child fire-breath skill with F.
 */
using UnityEngine;

[RequireComponent(typeof(GameShip))]
public class TestShip : MonoBehaviour
{
	GameShip mShip;
	/// <summary>
	/// Null unless the ship is a GameAirShip, so Space does nothing otherwise.
	/// </summary>
	GameAirShip mAir;
	void Start () { if (!TNManager.isConnected) { mShip = GetComponentInParent<GameShip>(); mAir = mShip as GameAirShip; } else Destroy(this); }

	void Update ()
	{
		if (mShip == null) return;
		mShip.moveAxis = Drararix.InputManager.moveAxis;

		if (mAir != null && Input.GetKeyDown(KeyCode.Space))
		{
			mAir.isFlying = !mAir.isFlying;
		}

		if (Input.GetKeyDown(KeyCode.F))
		{
			SkillFireBreath fireBreath = GetComponentInChildren<SkillFireBreath>();
			if (fireBreath != null) fireBreath.Activate();
			else Debug.Log("No fire breath skill");
		}
	}
}
