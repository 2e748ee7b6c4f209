// Stand-in for the TouchScript plug-in: MouseControl.cs imports the namespace and uses none of its types.
namespace TouchScript
{
	/// <summary>
	/// Touch manager (inert).
	/// </summary>

	public class TouchManager { }
}
