/// <summary>
/// Invulnerability.
/// </summary>

public class BuffInvulnerable : Buff {}
