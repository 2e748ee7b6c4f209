/*
 * Ignores its coordinates and always returns the settable Value given at construction.
 */
namespace LibNoise.Modifiers
{
	public class Constant: IModule
	{
		public Constant(double value)
		{
			this.Value = value;
		}

		public double Value { get; set; }

		public double GetValue (double x, double y, double z)
		{
			return this.Value;
		}
	}
}
