// Stand-in for UnityEngine's Bounds (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// An axis-aligned box given by its centre and half size.
	/// </summary>

	[Serializable]
	public struct Bounds
	{
		Vector3 mCenter;
		Vector3 mExtents;

		public Bounds (Vector3 center, Vector3 size) { mCenter = center; mExtents = size * 0.5f; }

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 extents { get { return mExtents; } set { mExtents = value; } }
		public Vector3 size { get { return mExtents * 2f; } set { mExtents = value * 0.5f; } }
		public Vector3 min { get { return mCenter - mExtents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return mCenter + mExtents; } set { SetMinMax(min, value); } }

		public void SetMinMax (Vector3 mn, Vector3 mx)
		{
			mExtents = (mx - mn) * 0.5f;
			mCenter = mn + mExtents;
		}

		/// <summary>
		/// Grows the box to hold the point.
		/// </summary>

		public void Encapsulate (Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }

		public void Encapsulate (Bounds b)
		{
			Encapsulate(b.min);
			Encapsulate(b.max);
		}

		public void Expand (float amount) { mExtents += new Vector3(amount, amount, amount) * 0.5f; }
		public void Expand (Vector3 amount) { mExtents += amount * 0.5f; }

		public bool Contains (Vector3 p)
		{
			Vector3 mn = min, mx = max;
			return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z;
		}

		public bool Intersects (Bounds b)
		{
			Vector3 amn = min, amx = max, bmn = b.min, bmx = b.max;
			return amn.x <= bmx.x && amx.x >= bmn.x && amn.y <= bmx.y && amx.y >= bmn.y && amn.z <= bmx.z && amx.z >= bmn.z;
		}

		public Vector3 ClosestPoint (Vector3 p)
		{
			Vector3 mn = min, mx = max;
			return new Vector3(Mathf.Clamp(p.x, mn.x, mx.x), Mathf.Clamp(p.y, mn.y, mx.y), Mathf.Clamp(p.z, mn.z, mx.z));
		}

		public float SqrDistance (Vector3 p) { return (ClosestPoint(p) - p).sqrMagnitude; }

		public bool IntersectRay (Ray ray)
		{
			float d;
			return IntersectRay(ray, out d);
		}

		/// <summary>
		/// Slab test; distance is 0 when the ray starts inside.
		/// </summary>

		public bool IntersectRay (Ray ray, out float distance)
		{
			float tmin = 0f, tmax = float.PositiveInfinity;
			Vector3 mn = min, mx = max, o = ray.origin, d = ray.direction;
			distance = 0f;

			for (int i = 0; i < 3; ++i)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < mn[i] || o[i] > mx[i]) return false;
				}
				else
				{
					float t1 = (mn[i] - o[i]) / d[i];
					float t2 = (mx[i] - o[i]) / d[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > tmin) tmin = t1;
					if (t2 < tmax) tmax = t2;
					if (tmin > tmax) return false;
				}
			}
			distance = tmin;
			return true;
		}

		static public bool operator == (Bounds a, Bounds b) { return a.mCenter == b.mCenter && a.mExtents == b.mExtents; }
		static public bool operator != (Bounds a, Bounds b) { return !(a == b); }
		public override bool Equals (object o) { return (o is Bounds) && this == (Bounds)o; }
		public override int GetHashCode () { return mCenter.GetHashCode() ^ (mExtents.GetHashCode() << 2); }
		public override string ToString () { return "Center: " + mCenter + ", Extents: " + mExtents; }
	}
}
