// Stand-in for UnityEngine's Random (the engine can't be had here): written from the game's calls; a seedable xorshift generator.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The engine's shared random numbers. Each start begins from a new seed, as the engine's do; setting seed makes the
	/// following sequence repeat exactly.
	/// </summary>

	public sealed class Random
	{
		static int mSeed = 0;
		static uint mA, mB, mC, mD;
		static bool mReady = false;

		/// <summary>
		/// The seed last set (or the start's own); setting it restarts the sequence.
		/// </summary>

		static public int seed
		{
			get { if (!mReady) Init(new System.Random().Next()); return mSeed; }
			set { Init(value); }
		}

		static void Init (int s)
		{
			mSeed = s;
			// Spread the seed over the four state words (each step of a 32-bit LCG)
			uint v = (uint)s;
			mA = v = v * 1812433253u + 1u;
			mB = v = v * 1812433253u + 1u;
			mC = v = v * 1812433253u + 1u;
			mD = v = v * 1812433253u + 1u;
			if ((mA | mB | mC | mD) == 0) mD = 1;
			mReady = true;
		}

		static uint Next ()
		{
			if (!mReady) Init(new System.Random().Next());
			uint t = mA ^ (mA << 11);
			mA = mB; mB = mC; mC = mD;
			mD = mD ^ (mD >> 19) ^ t ^ (t >> 8);
			return mD;
		}

		/// <summary>
		/// A float in 0..1, both ends included.
		/// </summary>

		static public float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

		/// <summary>
		/// A float in min..max, both ends included.
		/// </summary>

		static public float Range (float min, float max) { return min + (max - min) * value; }

		/// <summary>
		/// An int in min..max-1 (min if max is not above it).
		/// </summary>

		static public int Range (int min, int max)
		{
			if (max <= min) return min;
			return min + (int)(Next() % (uint)(max - min));
		}

		static public Vector2 insideUnitCircle
		{
			get
			{
				float a = value * Mathf.PI * 2f;
				float r = (float)Math.Sqrt(value);
				return new Vector2((float)Math.Cos(a) * r, (float)Math.Sin(a) * r);
			}
		}

		static public Vector3 onUnitSphere
		{
			get
			{
				float z = value * 2f - 1f;
				float a = value * Mathf.PI * 2f;
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3((float)Math.Cos(a) * r, (float)Math.Sin(a) * r, z);
			}
		}

		static public Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }

		static public Quaternion rotation
		{
			get
			{
				// Uniform rotation from three uniform numbers
				float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
				float s1 = (float)Math.Sqrt(1f - u1), s2 = (float)Math.Sqrt(u1);
				return new Quaternion(s1 * (float)Math.Sin(u2), s1 * (float)Math.Cos(u2), s2 * (float)Math.Sin(u3), s2 * (float)Math.Cos(u3));
			}
		}

		static public Quaternion rotationUniform { get { return rotation; } }

		/// <summary>
		/// Forgets the seed: the next number comes from a new one, as after a start (used by Engine.Reset).
		/// </summary>

		static public void Reset () { mReady = false; }
	}
}
