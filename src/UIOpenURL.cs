using UnityEngine;

/// <summary>
/// Clicking on this object opens the specified URL.
/// </summary>

public class UIOpenURL : MonoBehaviour
{
	public string url;

	void OnClick () { Steam.OpenURL(url); }
}
