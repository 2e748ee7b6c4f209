/*
 * Small numeric helpers shared by the noise modules.
 */
namespace LibNoise
{
	public static class Math
	{
		/// <summary>
		/// The smaller of the two values.
		/// </summary>

		public static double GetSmaller (double a, double b) { return (a < b) ? a : b; }
	}
}
