/*
 * Keeps the attached UISlider and GraphicsQuality.level in step, loading once and writing back
 * every change.
 */
using UnityEngine;

public class UIGraphicsLevel : MonoBehaviour 
{
	void Awake() 
	{
		UISlider sl = GetComponent<UISlider>();
		sl.value = GraphicsQuality.level;

		EventDelegate.Add(sl.onChange, delegate() { GraphicsQuality.level = sl.value; });
	}
}
