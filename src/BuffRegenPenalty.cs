/// <summary>
/// Ship can't regenerate.
/// </summary>

public class BuffRegenPenalty : Buff {}
