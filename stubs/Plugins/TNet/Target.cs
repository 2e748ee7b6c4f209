// Stand-in for TNet's Target: who a remote function call is for.
namespace TNet
{
/// <summary>
/// Recipients of a remote function call.
/// </summary>

public enum Target
{
	All,
	AllSaved,
	Others,
	OthersSaved,
	Host,
	Broadcast,
	Admin,
}
}
