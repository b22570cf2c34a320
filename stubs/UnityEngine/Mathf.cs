// Stand-in for UnityEngine's Mathf (the engine can't be had here): written from the game's calls and plain maths.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Float maths helpers. Angles are degrees where the name says Angle.
	/// </summary>

	public struct Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		static public readonly float Epsilon = float.Epsilon;

		static public float Sin (float f) { return (float)Math.Sin(f); }
		static public float Cos (float f) { return (float)Math.Cos(f); }
		static public float Tan (float f) { return (float)Math.Tan(f); }
		static public float Asin (float f) { return (float)Math.Asin(f); }
		static public float Acos (float f) { return (float)Math.Acos(f); }
		static public float Atan (float f) { return (float)Math.Atan(f); }
		static public float Atan2 (float y, float x) { return (float)Math.Atan2(y, x); }
		static public float Sqrt (float f) { return (float)Math.Sqrt(f); }
		static public float Abs (float f) { return Math.Abs(f); }
		static public int Abs (int v) { return Math.Abs(v); }
		static public float Pow (float f, float p) { return (float)Math.Pow(f, p); }
		static public float Exp (float p) { return (float)Math.Exp(p); }
		static public float Log (float f) { return (float)Math.Log(f); }
		static public float Log (float f, float p) { return (float)Math.Log(f, p); }
		static public float Log10 (float f) { return (float)Math.Log10(f); }
		static public float Ceil (float f) { return (float)Math.Ceiling(f); }
		static public float Floor (float f) { return (float)Math.Floor(f); }
		static public float Round (float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
		static public int CeilToInt (float f) { return (int)Math.Ceiling(f); }
		static public int FloorToInt (float f) { return (int)Math.Floor(f); }
		static public int RoundToInt (float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }

		static public float Min (float a, float b) { return (a < b) ? a : b; }
		static public int Min (int a, int b) { return (a < b) ? a : b; }
		static public float Max (float a, float b) { return (a > b) ? a : b; }
		static public int Max (int a, int b) { return (a > b) ? a : b; }

		static public float Min (params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; ++i) if (values[i] < m) m = values[i];
			return m;
		}

		static public float Max (params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; ++i) if (values[i] > m) m = values[i];
			return m;
		}

		static public int Min (params int[] values)
		{
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; ++i) if (values[i] < m) m = values[i];
			return m;
		}

		static public int Max (params int[] values)
		{
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; ++i) if (values[i] > m) m = values[i];
			return m;
		}

		/// <summary>
		/// 1 for zero and positive values, -1 for negative ones.
		/// </summary>

		static public float Sign (float f) { return (f >= 0f) ? 1f : -1f; }

		static public float Clamp (float v, float min, float max) { return (v < min) ? min : (v > max) ? max : v; }
		static public int Clamp (int v, int min, int max) { return (v < min) ? min : (v > max) ? max : v; }
		static public float Clamp01 (float v) { return (v < 0f) ? 0f : (v > 1f) ? 1f : v; }

		static public float Lerp (float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		static public float LerpUnclamped (float a, float b, float t) { return a + (b - a) * t; }

		static public float InverseLerp (float a, float b, float v)
		{
			if (a == b) return 0f;
			return Clamp01((v - a) / (b - a));
		}

		/// <summary>
		/// Lerp between two angles along the shorter way round.
		/// </summary>

		static public float LerpAngle (float a, float b, float t)
		{
			return a + DeltaAngle(a, b) * Clamp01(t);
		}

		static public float MoveTowards (float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		static public float MoveTowardsAngle (float current, float target, float maxDelta)
		{
			float d = DeltaAngle(current, target);
			if (-maxDelta < d && d < maxDelta) return target;
			return MoveTowards(current, current + d, maxDelta);
		}

		/// <summary>
		/// Shortest signed difference from one angle to another, in -180..180.
		/// </summary>

		static public float DeltaAngle (float current, float target)
		{
			float d = Repeat(target - current, 360f);
			if (d > 180f) d -= 360f;
			return d;
		}

		static public float Repeat (float t, float length)
		{
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}

		static public float PingPong (float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Math.Abs(t - length);
		}

		static public float SmoothStep (float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3f - 2f * t);
			return from + (to - from) * t;
		}

		static public bool Approximately (float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
		}

		static public bool IsPowerOfTwo (int v) { return v > 0 && (v & (v - 1)) == 0; }

		static public int NextPowerOfTwo (int v)
		{
			int p = 1;
			while (p < v) p <<= 1;
			return p;
		}

		static public int ClosestPowerOfTwo (int v)
		{
			int p = NextPowerOfTwo(v);
			int q = p >> 1;
			return (q > 0 && v - q < p - v) ? q : p;
		}

		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		}

		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		/// <summary>
		/// Moves toward the target like a critically damped spring reaching it in about smoothTime, never overshooting.
		/// </summary>

		static public float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			if (deltaTime <= 0f) return current;
			// The decay factor below is computed with the exact exponential here, while Unity's
			// SmoothDamp uses a cubic polynomial approximation of it. Positions and velocities
			// here therefore drift slightly from Unity's, and more so as 2 * deltaTime /
			// smoothTime grows.
			float omega = 2f / smoothTime;
			float change = current - target;
			float maxChange = maxSpeed * smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			float goal = current - change;

			// Exact solution of x'' = -omega^2 x - 2 omega x' over deltaTime
			float decay = (float)Math.Exp(-omega * deltaTime);
			float temp = (currentVelocity + omega * change) * deltaTime;
			float next = goal + (change + temp) * decay;
			currentVelocity = (currentVelocity - omega * temp) * decay;

			// Don't pass the original target
			if ((target - current > 0f) == (next > target))
			{
				next = target;
				currentVelocity = 0f;
			}
			return next;
		}

		static public float SmoothDampAngle (float current, float target, ref float currentVelocity, float smoothTime)
		{
			return SmoothDampAngle(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		}

		static public float SmoothDampAngle (float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			target = current + DeltaAngle(current, target);
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
		}

		// Lattice gradients for the coherent noise below: a fixed shuffled table of 256 entries, built once.
		static int[] mPerm;

		static int[] Perm
		{
			get
			{
				if (mPerm == null)
				{
					int[] p = new int[512];
					uint s = 0x9E3779B9u;
					for (int i = 0; i < 256; ++i) p[i] = i;

					for (int i = 255; i > 0; --i)
					{
						s ^= s << 13; s ^= s >> 17; s ^= s << 5;
						int j = (int)(s % (uint)(i + 1));
						int t = p[i]; p[i] = p[j]; p[j] = t;
					}
					for (int i = 0; i < 256; ++i) p[i + 256] = p[i];
					mPerm = p;
				}
				return mPerm;
			}
		}

		static float Grad (int h, float dx, float dy)
		{
			// Eight directions around the circle
			switch (h & 7)
			{
				case 0: return dx + dy;
				case 1: return dx - dy;
				case 2: return -dx + dy;
				case 3: return -dx - dy;
				case 4: return dx;
				case 5: return -dx;
				case 6: return dy;
				default: return -dy;
			}
		}

		static float Fade (float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		/// <summary>
		/// Smooth 2D gradient noise in 0..1 (about 0.5 on average), the same for the same coordinates.
		/// </summary>

		static public float PerlinNoise (float x, float y)
		{
			int[] p = Perm;
			float fx = (float)Math.Floor(x), fy = (float)Math.Floor(y);
			int ix = (int)((long)fx & 255), iy = (int)((long)fy & 255);
			float dx = x - fx, dy = y - fy;
			float u = Fade(dx), v = Fade(dy);

			int a = p[ix] + iy, b = p[ix + 1] + iy;
			float n00 = Grad(p[a], dx, dy);
			float n10 = Grad(p[b], dx - 1f, dy);
			float n01 = Grad(p[a + 1], dx, dy - 1f);
			float n11 = Grad(p[b + 1], dx - 1f, dy - 1f);

			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			float n = nx0 + (nx1 - nx0) * v;
			// The result is clamped to 0..1 here, whereas Unity's PerlinNoise can come out
			// slightly below 0 or above 1. The lattice table is also this stub's own, so the
			// values do not match Unity's noise for the same coordinates.
			return Clamp01(n * 0.5f + 0.5f);
		}

		static public float GammaToLinearSpace (float v) { return (float)Math.Pow(v, 2.2); }
		static public float LinearToGammaSpace (float v) { return (float)Math.Pow(v, 1.0 / 2.2); }
	}
}
