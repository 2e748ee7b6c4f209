/// <summary>
/// A named integer: one stat or resource amount. A class, so list entries can be changed in place.
/// </summary>

[System.Serializable]
public class NamedInt
{
	public string name;
	public int value;

	/// <summary>
	/// Empty entry, for serialization.
	/// </summary>

	public NamedInt () { }

	public NamedInt (string name, int value)
	{
		this.name = name;
		this.value = value;
	}
}
