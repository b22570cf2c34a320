// Stand-in for UnityEngine's Vector4 (the engine can't be had here): written from the game's calls and plain vector maths.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A 4D vector (also used for shader parameters and homogeneous points).
	/// </summary>

	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4 (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public Vector4 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; this.w = 0f; }

		static public Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		static public Vector4 one { get { return new Vector4(1f, 1f, 1f, 1f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
				}
				throw new IndexOutOfRangeException("Invalid Vector4 index");
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector4 index");
				}
			}
		}

		public float sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
		/// <summary>
		/// The 1e-5 threshold is Unity's Vector4.kEpsilon, which this stub does not declare as a
		/// constant.
		/// </summary>
		public Vector4 normalized { get { float m = magnitude; return (m > 1e-5f) ? this / m : zero; } }

		/// <summary>
		/// Unity's Vector4 also has Normalize(), Scale, Distance, Min, Max, Project and
		/// MoveTowards, which this stub lacks, so calls to them will not compile here.
		/// </summary>
		public void Set (float nx, float ny, float nz, float nw) { x = nx; y = ny; z = nz; w = nw; }

		static public float Dot (Vector4 a, Vector4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		static public Vector4 Lerp (Vector4 a, Vector4 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }

		static public Vector4 operator + (Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
		static public Vector4 operator - (Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
		static public Vector4 operator - (Vector4 a) { return new Vector4(-a.x, -a.y, -a.z, -a.w); }
		static public Vector4 operator * (Vector4 a, float d) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }
		static public Vector4 operator * (float d, Vector4 a) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }
		static public Vector4 operator / (Vector4 a, float d) { return new Vector4(a.x / d, a.y / d, a.z / d, a.w / d); }
		static public bool operator == (Vector4 a, Vector4 b) { return (a - b).sqrMagnitude < 9.99999944e-11f; }
		static public bool operator != (Vector4 a, Vector4 b) { return !(a == b); }

		static public implicit operator Vector4 (Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		static public implicit operator Vector3 (Vector4 v) { return new Vector3(v.x, v.y, v.z); }

		public bool Equals (Vector4 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w); }
		public override bool Equals (object o) { return (o is Vector4) && Equals((Vector4)o); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

		public override string ToString ()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
