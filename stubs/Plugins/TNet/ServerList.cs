// Stand-in for TNet's ServerList: known servers and their entries.
using System.Net;

namespace TNet
{
/// <summary>
/// List of known servers.
/// </summary>

public class ServerList
{
	/// <summary>
	/// One known server.
	/// </summary>

	public class Entry
	{
		public string name;
		public int playerCount;
		public IPEndPoint externalAddress;
		public IPEndPoint internalAddress;
	}

	/// <summary>Known servers.</summary>
	public List<Entry> list = new List<Entry>();

	/// <summary>
	/// Sort by player count (most first), then by name.
	/// </summary>

	public void SortByPlayers ()
	{
		list.Sort(delegate (Entry a, Entry b)
		{
			if (a.playerCount != b.playerCount) return b.playerCount.CompareTo(a.playerCount);
			return string.Compare(a.name, b.name, System.StringComparison.Ordinal);
		});
	}
}
}
