/// <summary>
/// Player classes: the specialization chosen by the player (stored as the int "spec").
/// </summary>

static public class PlayerClass
{
	public enum Spec
	{
		Defense = 0,
		Offense = 1,
		Support = 2,
	}
}
