/// <summary>
/// A named resource amount held by an item (its stats and salvage).
/// </summary>

public class Resource
{
	public string name;
	public ObsInt value;

	public Resource (string name, int value)
	{
		this.name = name;
		this.value = new ObsInt(value);
	}
}
