/*
 * Seeded gradient noise summed over several octaves. Each octave doubles the frequency (lacunarity)
 * and halves the amplitude (persistence); the result stays roughly within -1..1.
 */
namespace LibNoise
{
	public class Perlin: IModule
	{
		public Perlin()
		{
			this.Frequency = 1.0;
			this.Lacunarity = 2.0;
			this.OctaveCount = 6;
			this.Persistence = 0.5;
			this.Seed = 0;
		}

		public double Frequency { get; set; }
		public double Lacunarity { get; set; }
		public int OctaveCount { get; set; }
		public double Persistence { get; set; }
		public int Seed { get; set; }

		public double GetValue (double x, double y, double z)
		{
			double value = 0.0;
			double amplitude = 1.0;

			x *= this.Frequency;
			y *= this.Frequency;
			z *= this.Frequency;

			for (int octave = 0; octave < this.OctaveCount; ++octave)
			{
				value += GradientNoise(x, y, z, this.Seed + octave) * amplitude;
				x *= this.Lacunarity;
				y *= this.Lacunarity;
				z *= this.Lacunarity;
				amplitude *= this.Persistence;
			}
			return value;
		}

		/// <summary>
		/// Gradient noise for one octave: blends the dot products of the eight surrounding lattice
		/// points' pseudo-random gradients with a quintic curve.
		/// </summary>

		static double GradientNoise (double x, double y, double z, int seed)
		{
			int x0 = (x > 0.0) ? (int)x : (int)x - 1;
			int y0 = (y > 0.0) ? (int)y : (int)y - 1;
			int z0 = (z > 0.0) ? (int)z : (int)z - 1;

			double fx = x - x0;
			double fy = y - y0;
			double fz = z - z0;

			double sx = Fade(fx);
			double sy = Fade(fy);
			double sz = Fade(fz);

			double a0 = Lerp(Dot(x0, y0, z0, fx, fy, fz, seed), Dot(x0 + 1, y0, z0, fx - 1.0, fy, fz, seed), sx);
			double a1 = Lerp(Dot(x0, y0 + 1, z0, fx, fy - 1.0, fz, seed), Dot(x0 + 1, y0 + 1, z0, fx - 1.0, fy - 1.0, fz, seed), sx);
			double b0 = Lerp(Dot(x0, y0, z0 + 1, fx, fy, fz - 1.0, seed), Dot(x0 + 1, y0, z0 + 1, fx - 1.0, fy, fz - 1.0, seed), sx);
			double b1 = Lerp(Dot(x0, y0 + 1, z0 + 1, fx, fy - 1.0, fz - 1.0, seed), Dot(x0 + 1, y0 + 1, z0 + 1, fx - 1.0, fy - 1.0, fz - 1.0, seed), sx);

			return Lerp(Lerp(a0, a1, sy), Lerp(b0, b1, sy), sz);
		}

		static double Fade (double t) { return t * t * t * (t * (t * 6.0 - 15.0) + 10.0); }

		static double Lerp (double a, double b, double t) { return a + (b - a) * t; }

		/// <summary>
		/// Dot product of the lattice point's gradient (one of the 12 cube edge directions) with the offset.
		/// </summary>

		static double Dot (int ix, int iy, int iz, double dx, double dy, double dz, int seed)
		{
			uint h = (uint)ix * 73856093u ^ (uint)iy * 19349663u ^ (uint)iz * 83492791u ^ (uint)seed * 2654435761u;
			h ^= h >> 13;
			h *= 1274126177u;
			h ^= h >> 16;

			switch (h % 12u)
			{
				case 0: return dx + dy;
				case 1: return -dx + dy;
				case 2: return dx - dy;
				case 3: return -dx - dy;
				case 4: return dx + dz;
				case 5: return -dx + dz;
				case 6: return dx - dz;
				case 7: return -dx - dz;
				case 8: return dy + dz;
				case 9: return -dy + dz;
				case 10: return dy - dz;
				default: return -dy - dz;
			}
		}
	}
}
