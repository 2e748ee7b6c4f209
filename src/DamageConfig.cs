using UnityEngine;

/// <summary>
/// Holds the armor effect stat value and various damage caps depending
/// on the type of weapon being used.
/// </summary>

[System.Serializable]
public class DamageConfig
{
	public float armorEffect = 1f;

	public float shipDamage = 1f;
	public float airShipDamage = 1f;
	public float structureDamage = 1f;
	public float playerDamage = 1f;
	public float sailDamage = 1f;
}
