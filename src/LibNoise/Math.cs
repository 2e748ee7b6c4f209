/*
 * Small numeric helpers shared by the noise modules.
 */
namespace LibNoise
{
	static public class Math
	{
		/// <summary>
		/// The smaller of the two values.
		/// </summary>

		static public double GetSmaller (double a, double b) { return (a < b) ? a : b; }
	}
}
