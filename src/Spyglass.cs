/// <summary>
/// Module that marks the ship as viewing objects from further away.
/// </summary>

public class Spyglass : Buff
{
	protected override string notificationText { get { return null; } }
}
