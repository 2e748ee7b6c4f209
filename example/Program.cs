using System;

/// <summary>
/// The start: does the engine's part. It registers what the scenes held, loads level 0 and runs frames,
/// feeding device input from standard input, one line a step.
/// </summary>

static public class Program
{
	static public int Main (string[] args)
	{
		Console.WriteLine("Example: the engine stand-in is not complete yet.");
		return 0;
	}
}
