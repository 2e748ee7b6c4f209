using UnityEngine;

/// <summary>
/// What an observer (a player without a ship) is watching: a ship or a player.
/// </summary>

static public class GameObserver
{
	/// <summary>
	/// Ship being observed, if any.
	/// </summary>

	static public GameShip ship;

	/// <summary>
	/// Player being observed, if any.
	/// </summary>

	static public GamePlayer player;

	/// <summary>
	/// Player being observed: the chosen one, or the one sailing the observed ship.
	/// </summary>

	static public GamePlayer target { get { return (player != null) ? player : (ship != null ? ship.player : null); } }
}
