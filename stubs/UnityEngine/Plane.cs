// Stand-in for UnityEngine's Plane and Ray (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A plane: the points p where Dot(normal, p) + distance == 0.
	/// </summary>

	public struct Plane
	{
		Vector3 mNormal;
		float mDistance;

		public Plane (Vector3 inNormal, Vector3 inPoint) { mNormal = inNormal.normalized; mDistance = -Vector3.Dot(mNormal, inPoint); }
		public Plane (Vector3 inNormal, float d) { mNormal = inNormal.normalized; mDistance = d; }
		public Plane (Vector3 a, Vector3 b, Vector3 c) { mNormal = Vector3.Cross(b - a, c - a).normalized; mDistance = -Vector3.Dot(mNormal, a); }

		public Vector3 normal { get { return mNormal; } set { mNormal = value; } }
		public float distance { get { return mDistance; } set { mDistance = value; } }

		public void SetNormalAndPosition (Vector3 inNormal, Vector3 inPoint) { this = new Plane(inNormal, inPoint); }
		public void Set3Points (Vector3 a, Vector3 b, Vector3 c) { this = new Plane(a, b, c); }

		public float GetDistanceToPoint (Vector3 p) { return Vector3.Dot(mNormal, p) + mDistance; }
		public bool GetSide (Vector3 p) { return GetDistanceToPoint(p) > 0f; }
		public bool SameSide (Vector3 a, Vector3 b) { return GetSide(a) == GetSide(b); }
		public Vector3 ClosestPointOnPlane (Vector3 p) { return p - mNormal * GetDistanceToPoint(p); }

		/// <summary>
		/// Distance along the ray to the plane. Returns false when parallel or behind (enter is then 0 or the negative distance).
		/// </summary>

		public bool Raycast (Ray ray, out float enter)
		{
			float dn = Vector3.Dot(ray.direction, mNormal);
			float on = -Vector3.Dot(ray.origin, mNormal) - mDistance;

			if (Math.Abs(dn) < 1e-12f)
			{
				enter = 0f;
				return false;
			}
			enter = on / dn;
			return enter > 0f;
		}
	}

	/// <summary>
	/// A half-line from an origin along a unit direction.
	/// </summary>

	public struct Ray
	{
		Vector3 mOrigin;
		Vector3 mDirection;

		public Ray (Vector3 origin, Vector3 direction) { mOrigin = origin; mDirection = direction.normalized; }

		public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
		public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }

		public Vector3 GetPoint (float distance) { return mOrigin + mDirection * distance; }

		public override string ToString () { return "Origin: " + mOrigin + ", Dir: " + mDirection; }
	}
}
