// Stand-in for LibNoise's Perlin module (the noise library can't be had here): written from the calls in GameZone and
// CreateMaskedTerrain. Real seeded coherent (gradient) noise summed over octaves; values lie roughly within -1 to 1.
namespace LibNoise
{
	/// <summary>
	/// Seeded multi-octave gradient noise.
	/// </summary>

	public class Perlin
	{
		public int Seed = 0;
		public double Frequency = 1.0;
		public double Lacunarity = 2.0;
		public double Persistence = 0.5;
		public int OctaveCount = 6;

		/// <summary>
		/// Noise value at the specified point: the sum of OctaveCount layers of gradient noise.
		/// </summary>

		public double GetValue (double x, double y, double z)
		{
			double sum = 0.0, amp = 1.0;
			x *= Frequency; y *= Frequency; z *= Frequency;

			for (int o = 0; o < OctaveCount; ++o)
			{
				sum += Gradient(x, y, z, Seed + o * 1013) * amp;
				x *= Lacunarity; y *= Lacunarity; z *= Lacunarity;
				amp *= Persistence;
			}
			return sum;
		}

		/// <summary>
		/// One layer of gradient noise: the dot products of the corners' pseudo-random gradients, blended smoothly.
		/// </summary>

		static double Gradient (double x, double y, double z, int seed)
		{
			int x0 = Floor(x), y0 = Floor(y), z0 = Floor(z);
			double fx = x - x0, fy = y - y0, fz = z - z0;
			double u = Fade(fx), v = Fade(fy), w = Fade(fz);

			double c000 = Dot(x0, y0, z0, fx, fy, fz, seed);
			double c100 = Dot(x0 + 1, y0, z0, fx - 1, fy, fz, seed);
			double c010 = Dot(x0, y0 + 1, z0, fx, fy - 1, fz, seed);
			double c110 = Dot(x0 + 1, y0 + 1, z0, fx - 1, fy - 1, fz, seed);
			double c001 = Dot(x0, y0, z0 + 1, fx, fy, fz - 1, seed);
			double c101 = Dot(x0 + 1, y0, z0 + 1, fx - 1, fy, fz - 1, seed);
			double c011 = Dot(x0, y0 + 1, z0 + 1, fx, fy - 1, fz - 1, seed);
			double c111 = Dot(x0 + 1, y0 + 1, z0 + 1, fx - 1, fy - 1, fz - 1, seed);

			double a = Lerp(Lerp(c000, c100, u), Lerp(c010, c110, u), v);
			double b = Lerp(Lerp(c001, c101, u), Lerp(c011, c111, u), v);
			return Lerp(a, b, w);
		}

		static int Floor (double v) { int i = (int)v; return (v < i) ? i - 1 : i; }
		static double Fade (double t) { return t * t * t * (t * (t * 6.0 - 15.0) + 10.0); }
		static double Lerp (double a, double b, double t) { return a + (b - a) * t; }

		/// <summary>
		/// Dot product of the offset with the lattice point's gradient, one of 12 cube-edge directions chosen by a hash.
		/// </summary>

		static double Dot (int ix, int iy, int iz, double dx, double dy, double dz, int seed)
		{
			uint h = (uint)seed * 0x9E3779B1u;
			h ^= (uint)ix * 0x85EBCA6Bu; h = (h << 13) | (h >> 19);
			h ^= (uint)iy * 0xC2B2AE35u; h = (h << 11) | (h >> 21);
			h ^= (uint)iz * 0x27D4EB2Fu;
			h ^= h >> 16; h *= 0x7FEB352Du; h ^= h >> 15; h *= 0x846CA68Bu; h ^= h >> 16;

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
