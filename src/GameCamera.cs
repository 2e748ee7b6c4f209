/*
 * Switches the player-ship camera between its normal view and a close third-person view. Save
 * captures the follow target's rotation strength, the ship camera's offset, slide, tilt and local
 * pose, the fog-of-war effect and two water material values; Make3rdPerson overwrites them and
 * Restore writes the captured values back. Start applies the third-person view when the server
 * option asks for it. The static isDefault flag tracks which view is in effect and returns to true
 * when the component is disabled.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// This script only messes with some values of the follow target camera script on the player.
/// </summary>

public class GameCamera : MonoBehaviour
{
	static public GameCamera instance;

	public FollowCameraTarget followTarget;
	public ShipCamera shipCamera;
	public static bool isDefault = true;

	float mRotStr;
	float mOffset;
	float mSlide;
	float mTilt;
	float mReflection;
	Vector3 mPos;
	Quaternion mRot;
	Transform mCamTrans;
	FOWImageEffect mFOW;
	Vector4 mWater;
	Renderer mWaterRen;
	Material mWaterMat;
	bool mSaved = false;

	/// <summary>
	/// Keep track of the active instance.
	/// </summary>

	void OnEnable () { instance = this; }

	void OnDisable ()
	{
		instance = null;
		isDefault = true;
	}

	void Start () { if (TNManager.GetServerOption<bool>("3rdPerson")) Make3rdPerson(); }

	/// <summary>
	/// Looks up the follow target by object name and the ship camera beneath it when they are not
	/// assigned. If either is missing it returns false without setting mSaved, so a later
	/// Make3rdPerson call tries again.
	/// </summary>
	bool Save ()
	{
		if (followTarget == null)
		{
			var go = GameObject.Find("Follow Player Ship");
			if (go == null) return false;
			followTarget = go.GetComponent<FollowCameraTarget>();
		}

		if (shipCamera == null)
		{
			shipCamera = followTarget.GetComponentInChildren<ShipCamera>();
			if (shipCamera == null) return false;
		}

		mRotStr = followTarget.rotationStrength;
		mOffset = shipCamera.offsetAmount;
		mSlide = shipCamera.slideRange;
		mTilt = shipCamera.tiltAmount;
		mCamTrans = shipCamera.transform;
		mPos = mCamTrans.localPosition;
		mRot = mCamTrans.localRotation;

		mFOW = (Camera.main != null) ? Camera.main.GetComponent<FOWImageEffect>() : null;

		if (DrararixWater.instance != null)
		{
			mWaterRen = DrararixWater.instance.GetComponent<Renderer>();
			if (mWaterRen != null)
			{
				mWaterMat = mWaterRen.material;
				if (mWaterMat != null)
				{
					mReflection = mWaterMat.GetFloat("_ReflectionTint");
					mWater = mWaterRen.material.GetVector("_InvRanges");
				}
			}
		}
		// mSaved is set only once both required references exist; the fog effect and water
		// material are optional and may stay null.
		mSaved = true;
		return true;
	}

	public void Make3rdPerson ()
	{
		// Save runs only on the first call, so a repeated call cannot capture the already modified
		// third-person values as the defaults.
		if (!mSaved && !Save()) return;
		isDefault = false;

		followTarget.rotationStrength = 3f;
		shipCamera.offsetAmount = 0f;
		shipCamera.slideRange = 0f;
		shipCamera.tiltAmount = 20f;
		mCamTrans.localPosition = new Vector3(0f, 4.4f, 0f);
		mCamTrans.localRotation = Quaternion.identity;

		if (mFOW != null) mFOW.enabled = false;

		if (mWaterMat != null)
		{
			// Works on a copy of the saved vector so only its y component changes and mWater keeps
			// the original for Restore.
			Vector4 water = mWater;
			water.y = 0.12f;
			mWaterMat.SetFloat("_ReflectionTint", 0.2f);
			mWaterMat.SetVector("_InvRanges", water);
		}
	}

	public void Restore ()
	{
		// Nothing is restored if nothing was ever saved, or while the server option keeps everyone
		// in third person.
		if (mSaved && !TNManager.GetServerOption<bool>("3rdPerson"))
		{
			isDefault = true;
			followTarget.rotationStrength = mRotStr;
			shipCamera.offsetAmount = mOffset;
			shipCamera.slideRange = mSlide;
			shipCamera.tiltAmount = mTilt;
			mCamTrans.localPosition = mPos;
			mCamTrans.localRotation = mRot;

			if (mFOW != null) mFOW.enabled = true;

			if (mWaterMat != null)
			{
				mWaterMat.SetFloat("_ReflectionTint", mReflection);
				mWaterMat.SetVector("_InvRanges", mWater);
			}
		}
	}
}
