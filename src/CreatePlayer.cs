using UnityEngine;
using System.Collections;

/// <summary>
/// Create the player prefab after joining a channel.
/// </summary>

public class CreatePlayer : MonoBehaviour
{
	// Use this for initialization
	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel) yield return null;
		TNManager.Create("Prefabs/Player", false);
		Destroy(gameObject);
	}
}
