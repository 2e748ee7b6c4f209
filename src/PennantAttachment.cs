using UnityEngine;

/// <summary>
/// Obsolete script that only warns when a ship still uses it.
/// </summary>

public class PennantAttachment : MonoBehaviour
{
	void Start ()
	{
		Debug.LogWarning("Ship still using the pennant attachment script", this);
	}
}
