/*
 * Matches the camera's bloom, fog-of-war effect and HDR to the graphics quality level, at Start
 * and on each onChange event while enabled.
 */
using UnityEngine;

/// <summary>
/// Automatically adjust the image effects based on the graphics quality.
/// </summary>

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Bloom))]
public class GameBloom : MonoBehaviour {
	Camera mCam;
	Bloom mBloom;
	FOWImageEffect mEffect;

	void OnEnable() {
		mCam = GetComponent<Camera>();
		mBloom = GetComponent<Bloom>();
		mEffect = GetComponent<FOWImageEffect>();
		GraphicsQuality.onChange += OnChange;
	}

	void OnDisable () {
		GraphicsQuality.onChange -= OnChange;
	}

	void Start () { OnChange(); }

	/// <summary>
	/// Example: level 0.85 turns on bloom and the fog effect but leaves HDR off, because HDR needs
	/// a level above 0.9.
	/// </summary>
	void OnChange () {
		float q = GraphicsQuality.level;

		if (mBloom != null) {
			mBloom.enabled = (q > 0.8f);
			mBloom.bloomThreshhold = (q > 0.9f) ? 0.65f : 0.65f;
		}

		if (mEffect != null) {
			mEffect.enabled = (q > 0.15f);
		}

		if (mCam != null) {
			mCam.hdr = (q > 0.9f);
		}
	}
}
