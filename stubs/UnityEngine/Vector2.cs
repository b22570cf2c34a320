// Stand-in for UnityEngine's Vector2 (the engine can't be had here): written from the game's calls and plain vector maths.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A 2D vector.
	/// </summary>

	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		static public Vector2 zero { get { return new Vector2(0f, 0f); } }
		static public Vector2 one { get { return new Vector2(1f, 1f); } }
		static public Vector2 up { get { return new Vector2(0f, 1f); } }
		static public Vector2 down { get { return new Vector2(0f, -1f); } }
		static public Vector2 left { get { return new Vector2(-1f, 0f); } }
		static public Vector2 right { get { return new Vector2(1f, 0f); } }

		public float this[int index]
		{
			get
			{
				if (index == 0) return x;
				if (index == 1) return y;
				throw new IndexOutOfRangeException("Invalid Vector2 index");
			}
			set
			{
				if (index == 0) x = value;
				else if (index == 1) y = value;
				else throw new IndexOutOfRangeException("Invalid Vector2 index");
			}
		}

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public float sqrMagnitude { get { return x * x + y * y; } }

		public Vector2 normalized
		{
			get
			{
				float m = magnitude;
				return (m > kEpsilon) ? this / m : zero;
			}
		}

		public void Normalize () { this = normalized; }
		public void Set (float newX, float newY) { x = newX; y = newY; }
		public void Scale (Vector2 s) { x *= s.x; y *= s.y; }

		static public float Dot (Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		static public float Distance (Vector2 a, Vector2 b) { return (a - b).magnitude; }
		static public float SqrMagnitude (Vector2 v) { return v.sqrMagnitude; }
		static public Vector2 Scale (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		static public Vector2 Min (Vector2 a, Vector2 b) { return new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }
		static public Vector2 Max (Vector2 a, Vector2 b) { return new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }
		/// <summary>
		/// Unity's Vector2 also has LerpUnclamped, SignedAngle, Reflect, Perpendicular and
		/// SmoothDamp; this stub has only the clamped Lerp and the few helpers below, so code
		/// calling those will not compile against it.
		/// </summary>
		static public Vector2 Lerp (Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }

		static public float Angle (Vector2 from, Vector2 to)
		{
			float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f) return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		static public Vector2 MoveTowards (Vector2 current, Vector2 target, float maxDistanceDelta)
		{
			Vector2 d = target - current;
			float m = d.magnitude;
			if (m <= maxDistanceDelta || m < 1e-15f) return target;
			return current + d / m * maxDistanceDelta;
		}

		static public Vector2 ClampMagnitude (Vector2 v, float maxLength)
		{
			float s = v.sqrMagnitude;
			if (s > maxLength * maxLength) return v / (float)Math.Sqrt(s) * maxLength;
			return v;
		}

		static public Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		static public Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		static public Vector2 operator - (Vector2 a) { return new Vector2(-a.x, -a.y); }
		static public Vector2 operator * (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		static public Vector2 operator / (Vector2 a, Vector2 b) { return new Vector2(a.x / b.x, a.y / b.y); }
		static public Vector2 operator * (Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		static public Vector2 operator * (float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		static public Vector2 operator / (Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		static public bool operator == (Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944e-11f; }
		static public bool operator != (Vector2 a, Vector2 b) { return !(a == b); }

		/// <summary>
		/// Unity's Vector2 also converts implicitly to and from Vector3, but this stub has only the
		/// Vector4 conversions. C# does not chain user-defined conversions, so a Vector2 will not
		/// become a Vector3 by way of Vector4 either.
		/// </summary>
		static public implicit operator Vector4 (Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }
		static public implicit operator Vector2 (Vector4 v) { return new Vector2(v.x, v.y); }

		public bool Equals (Vector2 o) { return x.Equals(o.x) && y.Equals(o.y); }
		public override bool Equals (object o) { return (o is Vector2) && Equals((Vector2)o); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

		public override string ToString ()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}
	}
}
