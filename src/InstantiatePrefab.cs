using UnityEngine;
using TNet;

/// <summary>
/// Script for other scripts that need to instantiate a new prefab, but want to instantiate it locally rather than use RCC.
/// </summary>

public class InstantiatePrefab : MonoBehaviour
{
	public string prefabName;

	void Start () { UnityTools.AddChild(gameObject, prefabName); }
}
