// Stand-in for UnityEngine's Collider (the engine can't be had here): written from the game's calls; shapes are plain spheres and boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of the collision shapes. Each one is a sphere or a box in world space (see the derived types).
	/// </summary>

	public class Collider : Component
	{
		static internal List<Collider> mList = new List<Collider>();
		static int mNextSerial = 0;

		internal readonly int mSerial;
		bool mEnabled = true;

		public bool isTrigger = false;

		/// <summary>
		/// The physic material (kept, not used in the plain simulation).
		/// </summary>

		public PhysicMaterial material;
		public PhysicMaterial sharedMaterial;

		public Collider ()
		{
			lock (mList)
			{
				mSerial = ++mNextSerial;
				mList.Add(this);
			}
		}

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>
		/// The rigidbody on this object or the closest parent that has one.
		/// </summary>

		public Rigidbody attachedRigidbody
		{
			get
			{
				Transform t = transform;

				while (t != null)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
					t = t.parent;
				}
				return null;
			}
		}

		/// <summary>
		/// Whether this collider takes part in physics now (enabled, alive and in the scene).
		/// </summary>

		internal bool isLive
		{
			get
			{
				if (!mEnabled || !IsAlive(this)) return false;
				GameObject go = mGameObject;
				return !ReferenceEquals(go, null) && go.activeInHierarchy;
			}
		}

		/// <summary>
		/// World-space shape as a box: centre, rotation, half extents. Spheres override IsSphere.
		/// </summary>

		internal virtual void GetBox (out Vector3 center, out Quaternion rotation, out Vector3 halfExtents)
		{
			Transform t = transform;
			center = t.position;
			rotation = t.rotation;
			halfExtents = Abs(t.lossyScale) * 0.5f;
		}

		internal virtual bool GetSphere (out Vector3 center, out float radius)
		{
			center = Vector3.zero;
			radius = 0f;
			return false;
		}

		/// <summary>
		/// Squared distance from the point to the shape (0 inside).
		/// </summary>

		internal virtual float SqrDistance (Vector3 p)
		{
			Vector3 c;
			float r;

			if (GetSphere(out c, out r))
			{
				float d = (float)Math.Sqrt((p.x - c.x) * (p.x - c.x) + (p.y - c.y) * (p.y - c.y) + (p.z - c.z) * (p.z - c.z)) - r;
				return (d > 0f) ? d * d : 0f;
			}
			Quaternion q;
			Vector3 h;
			GetBox(out c, out q, out h);

			// Into the box's frame (q is a unit rotation, so its inverse is its conjugate); distances are the same there
			Vector3 local = new Quaternion(-q.x, -q.y, -q.z, q.w) * new Vector3(p.x - c.x, p.y - c.y, p.z - c.z);
			float dx = Math.Max(Math.Abs(local.x) - h.x, 0f);
			float dy = Math.Max(Math.Abs(local.y) - h.y, 0f);
			float dz = Math.Max(Math.Abs(local.z) - h.z, 0f);
			return dx * dx + dy * dy + dz * dz;
		}

		static internal Vector3 Abs (Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

		/// <summary>
		/// World-space axis-aligned box around the shape.
		/// </summary>

		public virtual Bounds bounds
		{
			get
			{
				Vector3 c;
				float r;
				if (GetSphere(out c, out r)) return new Bounds(c, new Vector3(r, r, r) * 2f);
				Quaternion q;
				Vector3 h;
				GetBox(out c, out q, out h);
				Vector3 ax = q * new Vector3(h.x, 0f, 0f), ay = q * new Vector3(0f, h.y, 0f), az = q * new Vector3(0f, 0f, h.z);
				Vector3 e = Abs(ax) + Abs(ay) + Abs(az);
				return new Bounds(c, e * 2f);
			}
		}

		/// <summary>
		/// The point of the shape closest to p (p itself when inside).
		/// </summary>

		internal virtual Vector3 ClosestPoint (Vector3 p)
		{
			Vector3 c;
			float r;

			if (GetSphere(out c, out r))
			{
				Vector3 d = p - c;
				return (d.sqrMagnitude <= r * r) ? p : c + d.normalized * r;
			}
			Quaternion q;
			Vector3 h;
			GetBox(out c, out q, out h);
			Vector3 local = Quaternion.Inverse(q) * (p - c);
			local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
			return c + q * local;
		}

		public Vector3 ClosestPointOnBounds (Vector3 position) { return bounds.ClosestPoint(position); }

		/// <summary>
		/// Casts a ray against this collider only.
		/// </summary>

		public virtual bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float dist;
			Vector3 normal;
			if (!IntersectRay(ray, maxDistance, out dist, out normal) || dist > maxDistance) return false;
			hitInfo.point = ray.GetPoint(dist);
			hitInfo.normal = normal;
			hitInfo.distance = dist;
			hitInfo.collider = this;
			return true;
		}

		/// <summary>
		/// Ray test against the shape: distance along the ray and the surface normal there.
		/// </summary>

		internal virtual bool IntersectRay (Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 c;
			float r;
			distance = 0f;
			normal = Vector3.up;

			if (GetSphere(out c, out r))
			{
				Vector3 oc = ray.origin - c;
				float b = Vector3.Dot(oc, ray.direction);
				float cc = oc.sqrMagnitude - r * r;
				if (cc <= 0f) { distance = 0f; normal = -ray.direction; return true; }
				float disc = b * b - cc;
				if (b > 0f || disc < 0f) return false;
				distance = -b - (float)Math.Sqrt(disc);
				normal = (ray.GetPoint(distance) - c).normalized;
				return true;
			}

			Quaternion q;
			Vector3 h;
			GetBox(out c, out q, out h);
			Quaternion iq = Quaternion.Inverse(q);
			Vector3 o = iq * (ray.origin - c), d = iq * ray.direction;
			float tmin = 0f, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 1f;

			for (int i = 0; i < 3; ++i)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < -h[i] || o[i] > h[i]) return false;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i];
				float t2 = (h[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			distance = tmin;
			Vector3 n = Vector3.zero;
			if (axis >= 0) n[axis] = sign;
			else n = -d;
			normal = (q * n).normalized;
			return true;
		}
	}

	/// <summary>
	/// A sphere shape (radius scaled by the largest axis of the object's scale).
	/// </summary>

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool GetSphere (out Vector3 c, out float r)
		{
			Transform t = transform;
			Vector3 s = Abs(t.lossyScale);
			c = t.TransformPoint(center);
			r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
			return true;
		}

		internal override void GetBox (out Vector3 c, out Quaternion q, out Vector3 h)
		{
			float r;
			GetSphere(out c, out r);
			q = Quaternion.identity;
			h = new Vector3(r, r, r);
		}
	}

	/// <summary>
	/// A box shape turned with its object.
	/// </summary>

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		/// <summary>
		/// Old name of size / 2.
		/// </summary>

		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

		internal override void GetBox (out Vector3 c, out Quaternion q, out Vector3 h)
		{
			Transform t = transform;
			c = t.TransformPoint(center);
			q = t.rotation;
			h = Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f;
		}
	}

	/// <summary>
	/// A capsule, treated as the box around it.
	/// </summary>

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;

		/// <summary>
		/// Axis of the capsule: 0 = X, 1 = Y, 2 = Z.
		/// </summary>

		public int direction = 1;

		internal override void GetBox (out Vector3 c, out Quaternion q, out Vector3 h)
		{
			Transform t = transform;
			c = t.TransformPoint(center);
			q = t.rotation;
			Vector3 s = new Vector3(radius * 2f, radius * 2f, radius * 2f);
			s[Mathf.Clamp(direction, 0, 2)] = Math.Max(height, radius * 2f);
			h = Abs(Vector3.Scale(s, t.lossyScale)) * 0.5f;
		}
	}

	/// <summary>
	/// A mesh shape, treated as the box around its mesh.
	/// </summary>

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex = false;
		public bool smoothSphereCollisions = false;

		internal override void GetBox (out Vector3 c, out Quaternion q, out Vector3 h)
		{
			Transform t = transform;
			Bounds b = (sharedMesh != null) ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
			c = t.TransformPoint(b.center);
			q = t.rotation;
			h = Abs(Vector3.Scale(b.size, t.lossyScale)) * 0.5f;
		}
	}

	/// <summary>
	/// A wheel, treated as a sphere of its radius; grounded when it touches anything.
	/// </summary>

	public class WheelCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float suspensionDistance = 0.1f;
		public float steerAngle = 0f;
		public float motorTorque = 0f;
		public float brakeTorque = 0f;
		public float mass = 1f;
		public float rpm = 0f;
		public WheelFrictionCurve forwardFriction = WheelFrictionCurve.Default;
		public WheelFrictionCurve sidewaysFriction = WheelFrictionCurve.Default;

		internal override bool GetSphere (out Vector3 c, out float r)
		{
			Transform t = transform;
			Vector3 s = Abs(t.lossyScale);
			c = t.TransformPoint(center);
			r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
			return true;
		}

		internal override void GetBox (out Vector3 c, out Quaternion q, out Vector3 h)
		{
			float r;
			GetSphere(out c, out r);
			q = Quaternion.identity;
			h = new Vector3(r, r, r);
		}

		/// <summary>
		/// Whether the wheel (plus its suspension travel) touches another collider or the terrain.
		/// </summary>

		public bool isGrounded
		{
			get
			{
				Vector3 c;
				float r;
				GetSphere(out c, out r);
				Collider[] cols = Physics.OverlapSphere(c, r + suspensionDistance);
				for (int i = 0; i < cols.Length; ++i)
					if (cols[i] != this && !cols[i].isTrigger && cols[i].attachedRigidbody != attachedRigidbody) return true;
				return false;
			}
		}
	}

	/// <summary>
	/// A wheel's tyre friction settings (kept as values).
	/// </summary>

	public struct WheelFrictionCurve
	{
		public float extremumSlip;
		public float extremumValue;
		public float asymptoteSlip;
		public float asymptoteValue;
		public float stiffness;

		static internal WheelFrictionCurve Default
		{
			get
			{
				WheelFrictionCurve c = new WheelFrictionCurve();
				c.extremumSlip = 1f;
				c.extremumValue = 20000f;
				c.asymptoteSlip = 2f;
				c.asymptoteValue = 10000f;
				c.stiffness = 1f;
				return c;
			}
		}
	}

	/// <summary>
	/// The terrain's collider: the height field of its TerrainData, placed at the object's position.
	/// </summary>

	public class TerrainCollider : Collider
	{
		public TerrainData terrainData;

		public override Bounds bounds
		{
			get
			{
				if (terrainData == null) return new Bounds(transform.position, Vector3.zero);
				Vector3 size = terrainData.size;
				return new Bounds(transform.position + size * 0.5f, size);
			}
		}

		/// <summary>
		/// World height of the surface at the given point's X and Z.
		/// </summary>

		internal float HeightAt (Vector3 p)
		{
			return Terrain.SampleHeight(terrainData, transform.position, p) + transform.position.y;
		}

		internal override Vector3 ClosestPoint (Vector3 p)
		{
			float h = HeightAt(p);
			return (p.y < h) ? p : new Vector3(p.x, h, p.z);
		}

		internal override bool IntersectRay (Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			return Terrain.IntersectRay(terrainData, transform.position, ray, maxDistance, out distance, out normal);
		}
	}
}
