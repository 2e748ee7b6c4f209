using UnityEngine;

/// <summary>
/// A sail of a ship: ship cloth that may carry a cloth simulation, removed when the ship sinks.
/// </summary>

public class ShipSail : ShipCloth
{
	void Start () { OnInit(); }

	/// <summary>
	/// Set up the sail once at start. Derived sails set up their own materials here.
	/// </summary>

	protected virtual void OnInit () { }

	/// <summary>
	/// Remove the cloth simulation, leaving the sail as it is.
	/// </summary>

	public void DestroyCloth ()
	{
		Cloth cloth = GetComponent<Cloth>();
		if (cloth != null) Destroy(cloth);
	}
}
