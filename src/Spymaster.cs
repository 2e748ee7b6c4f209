/// <summary>
/// Unit attached to every ship, lets nearby allies see enemies that the ship sees.
/// </summary>

public class Spymaster : Buff {}
