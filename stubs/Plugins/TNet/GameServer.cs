// Stand-in for TNet's GameServer: only the game id the scripts set.
namespace TNet
{
/// <summary>
/// Server settings the game sets.
/// </summary>

public class GameServer
{
	/// <summary>Id of the game, so servers of other games are not listed.</summary>
	static public ushort gameID = 1;
}
}
