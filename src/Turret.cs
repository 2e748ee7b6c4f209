using UnityEngine;

/// <summary>
/// A gun turret that turns its barrel toward the point the player is aiming at.
/// </summary>

public class Turret : MonoBehaviour
{
	// How fast the barrel turns, in degrees per second.
	const float turnSpeed = 90f;

	/// <summary>
	/// Barrel that turns toward the target.
	/// </summary>

	public Transform gunBarrel;

	/// <summary>
	/// Point the shots leave from.
	/// </summary>

	public Transform firingPoint;

	/// <summary>
	/// Whether the laser sight is shown (while the strike skill is being aimed).
	/// </summary>

	[System.NonSerialized] public bool showLaserSight = false;

	/// <summary>
	/// Point the turret wants to aim at.
	/// </summary>

	[System.NonSerialized] public Vector3 targetPos;

	/// <summary>
	/// Point the barrel is currently aimed at, as far away as the target.
	/// </summary>

	[System.NonSerialized] public Vector3 aimingPos;

	void Update ()
	{
		if (gunBarrel == null) return;

		Vector3 origin = gunBarrel.position;
		targetPos = (GameTarget.instance != null) ? GameTarget.instance.position : origin + gunBarrel.forward * 10f;

		Vector3 dir = targetPos - origin;

		if (dir.sqrMagnitude > 0.0001f)
			gunBarrel.rotation = Quaternion.RotateTowards(gunBarrel.rotation, Quaternion.LookRotation(dir), turnSpeed * Time.deltaTime);

		aimingPos = origin + gunBarrel.forward * dir.magnitude;
	}
}
