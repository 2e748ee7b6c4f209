/// <summary>
/// Keys of the contextual pro tips ("ProTip" + key in the localization) that are referred to by name.
/// The other tips are shown by their number directly (8, 9, 12, 16, 19, 22, 26-29, 32-34); the keys here use
/// numbers that no direct call uses.
/// </summary>

static public class ProTip
{
	public const int Basics = 0;
	public const int Movement = 1;
	public const int Owner = 3;
	public const int LowHealth = 4;
	public const int Death = 5;
	public const int Escort = 6;
	public const int Follower = 7;
	public const int IdentifyFood = 13;
	public const int Volley = 14;
	public const int VolleyMaxRange = 10;
	public const int MortarRange = 11;

	/// <summary>
	/// The repair tip, shown with the repair skill's icon (GameMusic).
	/// </summary>

	public const int Repair = 2;
}
