/*
 * Forms concentric cylinders around the y axis, which is ignored. Values reach 1.0 at each whole
 * scaled distance from the origin in the xz plane and -1.0 halfway between; for example, a
 * fraction of 0.25 gives 0.
 */
using System;

namespace LibNoise
{
	public class Cylinders: IModule
	{
		public Cylinders()
		{
			this.Frequency = 1.0;
		}

		public double Frequency { get; set; }

		public double GetValue (double x, double y, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			
			var dist = System.Math.Sqrt(x * x + z * z);
			var distInt = (dist > 0.0? (int)dist: (int)dist - 1);
			var distFrac = dist - distInt;
			var distFracInv = 1.0 - distFrac;
			var distSmaller = Math.GetSmaller(distFrac, distFracInv);
			var dist2 = distSmaller * 4.0;
			
			return 1.0 - dist2;
		}
	}
}
