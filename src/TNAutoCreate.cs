using UnityEngine;
using System.Collections;

/// <summary>
/// Script that will auto create the specified prefab as a network object. E.g. a player char, or a scene object.
/// </summary>

public class TNAutoCreate : MonoBehaviour
{
	public GameObject prefab;
	public bool persistent = false;

	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		TNManager.Create(prefab, transform.position, transform.rotation, persistent);
		Destroy(gameObject);
	}
}
