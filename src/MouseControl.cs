/*
 * Steers the local player's ship by pointer on PC. OnMyPress records which touch ID pressed and
 * builds a horizontal plane at sea level, or at the ship's own height for air ships. Update then
 * raycasts that pointer onto the plane each frame to steer, and ramps engine power smoothly. The
 * enabled setting is stored in PlayerPrefs under "MouseControl".
 */
using UnityEngine;
using TouchScript;

/// <summary>
/// Alternate controls used on PC.
/// </summary>

public class MouseControl : MonoBehaviour 
{
	public static bool isActive = false;
	public static bool allowed = true;
	public UIToggle toggle;

	Plane mPlane;
	int mTouchID;
	float mPower = 0f;
	float mStart = 0f;
	bool mPressed = false;

	void Awake ()
	{
		allowed = PlayerPrefs.GetInt("MouseControl", 1) == 1;
		toggle.value = allowed;
		EventDelegate.Set(toggle.onChange, SetMouseControl);
		UICamera.onPress += OnMyPress;
	}

	void SetMouseControl () { allowed = UIToggle.current.value; PlayerPrefs.SetInt("MouseControl", allowed ? 1 : 0); }
	void OnDestroy () { UICamera.onPress -= OnMyPress; }

	void OnMyPress(GameObject go, bool isPressed)
	{
		if (isPressed && UICamera.isOverUI) return;
		int id = UICamera.currentTouchID;
		if (id < 0 && id < -2) return;

		if (mPressed != isPressed)
		{
			if (isPressed)
			{
				if (allowed && !UICamera.isOverUI)
				{
					mPressed = true;
					GameShip ms = MyPlayer.ship;

					if (ms != null && ms is GameAirShip)
					{
						mPlane = new Plane(Vector3.up, -ms.position.y);
					}
					else mPlane = new Plane(Vector3.up, 0f);

					mTouchID = id;

					// Non-directional skills where the target is a unit should fire right away
					if (GameSkill.activeSkill != null && go != null)
					{
						if (go.GetComponent<GameUnit>() == null || go.GetComponent<GameTarget>() == null)
						{
							// Pressing something that is not a unit target while a skill is active
							// delays steering by 0.35 seconds, leaving that press to the skill.
							mStart = Time.time + 0.35f;
						}
					}
				}
			}
			else if (mTouchID == id)
			{
				mPressed = false;
			}
		}
	}

	void Update ()
	{
		UICamera.MouseOrTouch mt = null;

		if (mPressed)
		{
			mt = UICamera.GetTouch(mTouchID, false);

			// Mouse touch IDs map to button indices as -id-1, so -1 checks button 0 and -2 checks
			// button 1; releasing the button outside NGUI's press events still ends steering.
			if (mt != null && mTouchID < 0 && !Input.GetMouseButton(-mTouchID - 1))
				mPressed = false;
		}

		GameShip ms = MyPlayer.ship;

		if (ms == null)
		{
			isActive = false;
			mPower = 0f;
			return;
		}

		if (mt != null && allowed && mPressed && UICamera.currentScheme != UICamera.ControlScheme.Controller && mStart < Time.time && Camera.main)
		{
			isActive = true;
			Ray ray = Camera.main.ScreenPointToRay(mt.pos);
			float dist;

			if (mPlane.Raycast(ray, out dist))
			{
				// The -2 press only turns the ship toward the point and zeroes its engine power,
				// rather than moving it there.
				if (mTouchID == -2)
				{
					ms.SteerTowards(ray.GetPoint(dist));
					ms.baseEnginePower = 0f;
				}
				else
				{
					ms.SteerAndMoveTowards(ray.GetPoint(dist));
				}
			}

			float val = ms.baseEnginePower;

			// The idea here is that by the time the power is at 0.9, it should be at 1.0
			if (val > 0.9f) val = 1f;
			// Power moves by 2 per second, so a ramp from 0 to a snapped 1 takes half a second.
			mPower = Mathf.MoveTowards(mPower, val, Time.deltaTime * 2f);
			ms.baseEnginePower = mPower;

			if (val == 0f && mTouchID != -1 && mPower < 0.01f) ms.brake = true;
		}
		else
		{
			isActive = false;
			// Keeping mPower matched to the ship's power means the next press ramps from its
			// current speed, not from zero.
			mPower = ms.baseEnginePower;
		}
	}
}
