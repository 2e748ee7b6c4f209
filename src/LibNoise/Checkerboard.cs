/*
 * Returns -1 or 1 in alternating unit cells by XOR-ing the low bit of each coordinate's integer
 * cell; odd parity gives -1.
 */
namespace LibNoise
{
	public class Checkerboard: IModule
	{
		public Checkerboard()
		{
		}

		public double GetValue (double x, double y, double z)
		{
			var ix = (x > 0.0? (int)x: (int)x-1);
			var iy = (y > 0.0? (int)y: (int)y-1);
			var iz = (z > 0.0? (int)z: (int)z-1);
			var value = (ix & 1 ^ iy & 1 ^ iz & 1);
			return value > 0 ? -1 : 1;
		}
	}
}
