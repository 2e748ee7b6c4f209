// Stand-in for TNet's Player: a connected player's id, name and data.
namespace TNet
{
/// <summary>
/// A player: id, name and the player's data node.
/// </summary>

public class Player
{
	/// <summary>Player's unique id.</summary>
	public int id = 1;

	/// <summary>Player's name.</summary>
	public string name = "Guest";

	/// <summary>Player's data (a DataNode).</summary>
	public DataNode dataNode;

	public Player () { }
	public Player (string playerName) { name = playerName; }
}
}
