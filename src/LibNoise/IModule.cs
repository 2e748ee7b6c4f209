/*
 * A noise source: returns a value for any point in 3D space.
 */
namespace LibNoise
{
	public interface IModule
	{
		/// <summary>
		/// Value of the module at the specified coordinates.
		/// </summary>

		double GetValue (double x, double y, double z);
	}
}
