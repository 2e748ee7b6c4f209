/// <summary>
/// Well-known faction IDs.
/// </summary>

static public class GameFaction
{
	/// <summary>
	/// Pirates.
	/// </summary>

	public const int Crew = 0;
}
