// Stand-in for TNet's [RFC] attribute: marks a method that can be called through TNObject.Send.
namespace TNet
{
/// <summary>
/// Marks a remote function call target; an optional numeric id allows calls by id.
/// </summary>

[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
public class RFC : System.Attribute
{
	/// <summary>Numeric id (0 = called by name only).</summary>
	public int id = 0;

	public RFC () { }
	public RFC (int rid) { id = rid; }
}
}
