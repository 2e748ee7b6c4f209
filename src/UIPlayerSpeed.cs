/*
 * Shows the camera target's speed times ten, rounded, taken from its Vehicle's currentSpeed or
 * else from its rigidbody velocity, e.g. 3.47 becomes "35"; with no target the label keeps its
 * text.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Player ship speed.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerSpeed : MonoBehaviour
{
	UILabel mLbl;

	void Awake () { mLbl = GetComponent<UILabel>(); }

	void Update ()
	{
		if (ShipCameraTarget.target != null)
		{
			var vh = ShipCameraTarget.target.GetComponentInParent<Vehicle>();

			if (vh != null)
			{
				mLbl.text = Mathf.RoundToInt(vh.currentSpeed * 10f).ToString();
			}
			else
			{
				var rb = ShipCameraTarget.target.rigidbody;
				if (rb != null) mLbl.text = Mathf.RoundToInt(rb.velocity.magnitude * 10f).ToString();
			}
		}
	}
}
