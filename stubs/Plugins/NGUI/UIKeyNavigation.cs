// Stand-in for NGUI's UIKeyNavigation: controller navigation between widgets.
using UnityEngine;

/// <summary>
/// Key navigation. Only the first-selection flag is kept.
/// </summary>

public class UIKeyNavigation : MonoBehaviour
{
	/// <summary>
	/// Selected first when the controller is used.
	/// </summary>

	public bool startsSelected = false;
}
