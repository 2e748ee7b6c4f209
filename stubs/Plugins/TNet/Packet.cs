// Stand-in for TNet's Packet: the request and response kinds the game names.
namespace TNet
{
/// <summary>
/// Packet kinds (only those the game names).
/// </summary>

public enum Packet
{
	Empty,
	ForwardTargetNotFound,
	RequestBan,
	RequestUnban,
	RequestKick,
	RequestCreateAdmin,
	RequestLogPlayers,
	RequestReloadServerConfig,
}
}
