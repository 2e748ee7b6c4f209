using UnityEngine;

/// <summary>
/// Allows user to control the music volume.
/// </summary>

[RequireComponent(typeof(UISlider))]
public class UIMusicVolume : MonoBehaviour
{
	UISlider mSlider;

	void Awake ()
	{
		mSlider = GetComponent<UISlider>();
		mSlider.value = GameMusic.globalVolume;
		EventDelegate.Add(mSlider.onChange, OnChange);
	}

	void OnChange () { GameMusic.globalVolume = UIProgressBar.current.value; }
}
