using UnityEngine;

/// <summary>
/// HUD root holds the cameras used to draw the in-game UI.
/// </summary>

public class UIHudRoot : MonoBehaviour
{
	static public GameObject root;
	static public UIHudRoot instance;

	public Camera gameCamera;
	public Camera uiCamera;

	void Awake ()
	{
		instance = this;
		root = gameObject;
	}

	void OnDestroy ()
	{
		instance = null;
		root = null;
	}
}
