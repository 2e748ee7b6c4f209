// Stand-in for TNet's [RCC] attribute: marks a static creation function used by TNManager.CreateEx.
namespace TNet
{
/// <summary>
/// Marks a remote creation call: static GameObject Func (GameObject prefab, args...).
/// </summary>

[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
public class RCC : System.Attribute
{
	/// <summary>Numeric id used by CreateEx.</summary>
	public int id = 0;

	public RCC (int rid) { id = rid; }
}
}
