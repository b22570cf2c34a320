// Stand-in for UnityEngine's Vector3 (the engine can't be had here): written from the game's calls and plain vector maths.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A 3D vector (left-handed, Y up, Z forward).
	/// </summary>

	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3 (float x, float y) { this.x = x; this.y = y; this.z = 0f; }

		static public Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		static public Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		static public Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		static public Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		static public Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		static public Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		static public Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		static public Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
				}
				throw new IndexOutOfRangeException("Invalid Vector3 index");
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index");
				}
			}
		}

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }

		/// <summary>
		/// Unit-length copy of this vector, or zero if it is too short to normalize.
		/// </summary>

		public Vector3 normalized { get { return Normalize(this); } }

		public void Normalize () { this = Normalize(this); }
		public void Set (float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }
		public void Scale (Vector3 s) { x *= s.x; y *= s.y; z *= s.z; }

		static public Vector3 Normalize (Vector3 v)
		{
			float m = v.magnitude;
			return (m > kEpsilon) ? v / m : zero;
		}

		static public float Dot (Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		static public Vector3 Cross (Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		static public float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		static public float SqrMagnitude (Vector3 v) { return v.sqrMagnitude; }
		static public float Magnitude (Vector3 v) { return v.magnitude; }
		static public Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static public Vector3 Min (Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		static public Vector3 Max (Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

		/// <summary>
		/// Angle between two directions in degrees (0 to 180).
		/// </summary>

		static public float Angle (Vector3 from, Vector3 to)
		{
			float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f) return 0f;
			float c = Mathf.Clamp(Dot(from, to) / d, -1f, 1f);
			return (float)Math.Acos(c) * Mathf.Rad2Deg;
		}

		static public Vector3 Lerp (Vector3 a, Vector3 b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
		static public Vector3 LerpUnclamped (Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }

		/// <summary>
		/// Interpolates the direction along the arc and the length linearly.
		/// </summary>

		static public Vector3 Slerp (Vector3 a, Vector3 b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

		static public Vector3 SlerpUnclamped (Vector3 a, Vector3 b, float t)
		{
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < kEpsilon || mb < kEpsilon) return LerpUnclamped(a, b, t);
			Vector3 da = a / ma, db = b / mb;
			float angle = Angle(da, db);
			Vector3 dir;
			if (angle < 0.001f) dir = Normalize(LerpUnclamped(da, db, t));
			else dir = RotateDirection(da, db, angle * Mathf.Deg2Rad * t);
			return dir * (ma + (mb - ma) * t);
		}

		// Turns unit vector 'from' by 'radians' within the plane it shares with 'to'.
		static Vector3 RotateDirection (Vector3 from, Vector3 to, float radians)
		{
			Vector3 axis = Cross(from, to);
			if (axis.sqrMagnitude < 1e-12f)
			{
				axis = Cross(from, Vector3.up);
				if (axis.sqrMagnitude < 1e-12f) axis = Cross(from, Vector3.right);
			}
			axis = Normalize(axis);
			Vector3 perp = Cross(axis, from);
			return from * (float)Math.Cos(radians) + perp * (float)Math.Sin(radians);
		}

		static public Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 d = target - current;
			float m = d.magnitude;
			if (m <= maxDistanceDelta || m < 1e-15f) return target;
			return current + d / m * maxDistanceDelta;
		}

		/// <summary>
		/// Turns 'current' toward 'target' by at most maxRadiansDelta and changes its length by at most maxMagnitudeDelta.
		/// </summary>

		static public Vector3 RotateTowards (Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float mc = current.magnitude, mt = target.magnitude;
			if (mc < kEpsilon || mt < kEpsilon) return MoveTowards(current, target, maxMagnitudeDelta);
			Vector3 dc = current / mc, dt = target / mt;
			float angle = Angle(dc, dt) * Mathf.Deg2Rad;
			Vector3 dir = (angle <= maxRadiansDelta) ? dt : RotateDirection(dc, dt, maxRadiansDelta);
			return dir * Mathf.MoveTowards(mc, mt, maxMagnitudeDelta);
		}

		static public Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		}

		static public Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		/// <summary>
		/// This stub runs Mathf.SmoothDamp on each axis separately, unlike Unity. Unity's
		/// Vector3.SmoothDamp limits the length of the whole change vector to maxSpeed *
		/// smoothTime, and it checks for overshoot along the full vector. With a finite maxSpeed, a
		/// diagonal move here can therefore be limited, and stopped at the target, differently than
		/// in the engine.
		/// </summary>
		static public Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			float vx = currentVelocity.x, vy = currentVelocity.y, vz = currentVelocity.z;
			Vector3 r = new Vector3(
				Mathf.SmoothDamp(current.x, target.x, ref vx, smoothTime, maxSpeed, deltaTime),
				Mathf.SmoothDamp(current.y, target.y, ref vy, smoothTime, maxSpeed, deltaTime),
				Mathf.SmoothDamp(current.z, target.z, ref vz, smoothTime, maxSpeed, deltaTime));
			currentVelocity = new Vector3(vx, vy, vz);
			return r;
		}

		static public Vector3 Project (Vector3 v, Vector3 onNormal)
		{
			float s = Dot(onNormal, onNormal);
			if (s < 1e-15f) return zero;
			return onNormal * (Dot(v, onNormal) / s);
		}

		static public Vector3 ProjectOnPlane (Vector3 v, Vector3 planeNormal) { return v - Project(v, planeNormal); }
		static public Vector3 Reflect (Vector3 dir, Vector3 normal) { return dir - 2f * Dot(dir, normal) * normal; }

		static public Vector3 ClampMagnitude (Vector3 v, float maxLength)
		{
			float s = v.sqrMagnitude;
			if (s > maxLength * maxLength) return v / (float)Math.Sqrt(s) * maxLength;
			return v;
		}

		static public Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		static public Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		static public Vector3 operator - (Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		static public Vector3 operator * (Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator * (float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		static public Vector3 operator / (Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		/// <summary>
		/// Vectors closer than about 1e-5 count as equal, as in the engine.
		/// </summary>

		static public bool operator == (Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944e-11f; }
		static public bool operator != (Vector3 a, Vector3 b) { return !(a == b); }

		static public implicit operator Vector2 (Vector3 v) { return new Vector2(v.x, v.y); }
		static public implicit operator Vector3 (Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public bool Equals (Vector3 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z); }
		public override bool Equals (object o) { return (o is Vector3) && Equals((Vector3)o); }
		public override int GetHashCode () { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

		public override string ToString ()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}

		public string ToString (string format)
		{
			return "(" + x.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + ", " +
				y.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + ", " +
				z.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
	}
}
