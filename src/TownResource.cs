/// <summary>
/// A trade good a town produces or demands, with its level.
/// </summary>

public class TownResource
{
	/// <summary>
	/// Name of the good ("Res0", "Res1" ...).
	/// </summary>

	public string name;

	/// <summary>
	/// Level of production or demand.
	/// </summary>

	public int count;

	public TownResource (string name, int count)
	{
		this.name = name;
		this.count = count;
	}
}
