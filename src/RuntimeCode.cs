/// <summary>
/// State of the code loaded at run time from mods.
/// </summary>

static public class RuntimeCode
{
	/// <summary>
	/// Set while mods are being loaded and their code is run.
	/// </summary>

	static public bool isExecuting = false;
}
