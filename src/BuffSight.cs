/// <summary>
/// The equipped ship can see targets from outside its sight range.
/// </summary>

public class BuffSight : Buff {}
