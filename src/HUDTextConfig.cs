using UnityEngine;

/// <summary>
/// Simple script that initializes the variables used by the FloatingHUDText script.
/// </summary>

public class HUDTextConfig : MonoBehaviour
{
	static public bool showDamage = true;
	static public bool showBanter = true;
	static public bool showBuffs = true;

	void Start ()
	{
		bool val = (PlayerPrefs.GetInt("Hide HUD Text", 0) == 0);
		showDamage = val;
		showBanter = val;
		showBuffs = val;
	}

	/// <summary>
	/// The toggle value has changed.
	/// </summary>

	public void HasChanged ()
	{
		if (UIToggle.current != null)
		{
			showDamage = !UIToggle.current.value;
			showBanter = !UIToggle.current.value;
			showBuffs = !UIToggle.current.value;
		}
	}
}
