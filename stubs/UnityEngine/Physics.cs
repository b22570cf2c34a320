// Stand-in for UnityEngine's Physics (the engine can't be had here): written from the game's calls and the engine contract's Step hook.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Plain physics: queries against the colliders and the terrain's heights, and Step, which moves the rigidbodies and tells
	/// scripts when shapes start, keep and stop touching (OnTrigger*/OnCollision* messages).
	/// </summary>

	static public class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static public Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// When true (the default), Step pushes non-kinematic bodies out of the solid shapes they touch and stops
		/// their motion into them. Nothing fancier: no bounce, no friction.
		/// </summary>

		static public bool resolveContacts = true;

		class Pair
		{
			public Collider a;
			public Collider b;
			public bool trigger;
			public bool touching;
		}

		static Dictionary<long, Pair> mPairs = new Dictionary<long, Pair>();
		static HashSet<long> mIgnored = new HashSet<long>();
		static int[] mLayerIgnore = new int[32];

		static long Key (Collider a, Collider b)
		{
			int x = a.mSerial, y = b.mSerial;
			return (x < y) ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		/// <summary>
		/// Forget every collider, rigidbody, contact, ignore rule and setting (Engine.Reset calls this), and start
		/// the other shared state of the math, render and audio stand-ins afresh too (a new random seed, settings, shader globals).
		/// </summary>

		static public void Reset ()
		{
			lock (Collider.mList) Collider.mList.Clear();
			Rigidbody.mList.Clear();
			Terrain.mList.Clear();
			mPairs.Clear();
			mIgnored.Clear();
			mLayerIgnore = new int[32];
			gravity = new Vector3(0f, -9.81f, 0f);
			resolveContacts = true;

			Random.Reset();
			Shader.Reset();
			QualitySettings.Reset();
			RenderSettings.Reset();
			AudioListener.volume = 1f;
			AudioListener.pause = false;
			Camera.current = null;
		}

		static public void IgnoreCollision (Collider a, Collider b) { IgnoreCollision(a, b, true); }

		/// <summary>
		/// Makes the two colliders pass through each other (or not) without messages.
		/// </summary>

		static public void IgnoreCollision (Collider a, Collider b, bool ignore)
		{
			if (a == null || b == null) return;
			long k = Key(a, b);
			if (ignore) { mIgnored.Add(k); mPairs.Remove(k); }
			else mIgnored.Remove(k);
		}

		/// <summary>
		/// A collider that leaves the scene (its object deactivated) loses the collisions it ignored.
		/// </summary>

		static internal void ForgetIgnoredCollisions (Collider c)
		{
			int s = c.mSerial;
			if (mIgnored.Count != 0) mIgnored.RemoveWhere(k => (int)(k >> 32) == s || (int)(uint)k == s);
		}

		static public bool GetIgnoreCollision (Collider a, Collider b) { return a != null && b != null && mIgnored.Contains(Key(a, b)); }

		static public void IgnoreLayerCollision (int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

		static public void IgnoreLayerCollision (int layer1, int layer2, bool ignore)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;

			if (ignore)
			{
				mLayerIgnore[layer1] |= 1 << layer2;
				mLayerIgnore[layer2] |= 1 << layer1;
			}
			else
			{
				mLayerIgnore[layer1] &= ~(1 << layer2);
				mLayerIgnore[layer2] &= ~(1 << layer1);
			}
		}

		static public bool GetIgnoreLayerCollision (int layer1, int layer2)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
			return (mLayerIgnore[layer1] & (1 << layer2)) != 0;
		}

		// Live colliders (drops the destroyed ones from the list).
		static List<Collider> LiveColliders () { return LiveColliders(AllLayers); }

		// Live colliders on the mask's layers.
		static List<Collider> LiveColliders (int layerMask)
		{
			List<Collider> list = Collider.mList;
			List<Collider> live;

			lock (list)
			{
				live = new List<Collider>(list.Count);

				int dead = 0;

				for (int i = 0; i < list.Count; ++i)
				{
					Collider c = list[i];
					if (!Object.IsAlive(c)) { ++dead; continue; }
					GameObject go = c.mGameObject;
					if (ReferenceEquals(go, null) || (layerMask & (1 << (go.layer & 31))) == 0) continue;
					if (c.isLive) live.Add(c);
				}
				if (dead > 0) list.RemoveAll(c => !Object.IsAlive(c));
			}
			return live;
		}

		static bool InMask (Component c, int layerMask) { return (layerMask & (1 << (c.gameObject.layer & 31))) != 0; }

		// The active terrain when it has no live collider of its own (its heights are tested directly).
		static Terrain BareTerrain ()
		{
			Terrain t = Terrain.activeTerrain;
			if (t == null || t.terrainData == null) return null;
			TerrainCollider tc = t.GetComponent<TerrainCollider>();
			if (tc != null && tc.isLive && tc.terrainData != null) return null;
			return t;
		}

#region Raycasts
		static public bool Raycast (Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, float.PositiveInfinity, DefaultRaycastLayers); }
		static public bool Raycast (Vector3 origin, Vector3 direction, float distance) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, DefaultRaycastLayers); }
		static public bool Raycast (Vector3 origin, Vector3 direction, float distance, int layerMask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, layerMask); }
		static public bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(new Ray(origin, direction), out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		static public bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { return Raycast(new Ray(origin, direction), out hit, distance, DefaultRaycastLayers); }
		static public bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hit, distance, layerMask); }
		static public bool Raycast (Ray ray) { RaycastHit h; return Raycast(ray, out h, float.PositiveInfinity, DefaultRaycastLayers); }
		static public bool Raycast (Ray ray, float distance) { RaycastHit h; return Raycast(ray, out h, distance, DefaultRaycastLayers); }
		static public bool Raycast (Ray ray, float distance, int layerMask) { RaycastHit h; return Raycast(ray, out h, distance, layerMask); }
		static public bool Raycast (Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		static public bool Raycast (Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }

		/// <summary>
		/// The nearest hit along the ray within the distance, among the colliders on the mask's layers and the terrain.
		/// </summary>

		static public bool Raycast (Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			RaycastHit[] all = RaycastAll(ray, distance, layerMask);
			hit = new RaycastHit();
			if (all.Length == 0) return false;
			hit = all[0];
			return true;
		}

		static public RaycastHit[] RaycastAll (Vector3 origin, Vector3 direction) { return RaycastAll(new Ray(origin, direction), float.PositiveInfinity, DefaultRaycastLayers); }
		static public RaycastHit[] RaycastAll (Vector3 origin, Vector3 direction, float distance) { return RaycastAll(new Ray(origin, direction), distance, DefaultRaycastLayers); }
		static public RaycastHit[] RaycastAll (Vector3 origin, Vector3 direction, float distance, int layerMask) { return RaycastAll(new Ray(origin, direction), distance, layerMask); }
		static public RaycastHit[] RaycastAll (Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
		static public RaycastHit[] RaycastAll (Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }

		/// <summary>
		/// Every hit along the ray, nearest first.
		/// </summary>

		static public RaycastHit[] RaycastAll (Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			List<Collider> cols = LiveColliders(layerMask);

			for (int i = 0; i < cols.Count; ++i)
			{
				Collider c = cols[i];
				if (!InMask(c, layerMask)) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, distance)) hits.Add(h);
			}

			Terrain t = BareTerrain();

			if (t != null && InMask(t, layerMask))
			{
				float d;
				Vector3 n;

				if (Terrain.IntersectRay(t.terrainData, t.transform.position, ray, distance, out d, out n))
				{
					RaycastHit h = new RaycastHit();
					h.point = ray.GetPoint(d);
					h.normal = n;
					h.distance = d;
					h.mTransform = t.transform;
					hits.Add(h);
				}
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		static public bool Linecast (Vector3 start, Vector3 end) { RaycastHit h; return Linecast(start, end, out h, DefaultRaycastLayers); }
		static public bool Linecast (Vector3 start, Vector3 end, int layerMask) { RaycastHit h; return Linecast(start, end, out h, layerMask); }
		static public bool Linecast (Vector3 start, Vector3 end, out RaycastHit hit) { return Linecast(start, end, out hit, DefaultRaycastLayers); }

		static public bool Linecast (Vector3 start, Vector3 end, out RaycastHit hit, int layerMask)
		{
			Vector3 d = end - start;
			return Raycast(new Ray(start, d), out hit, d.magnitude, layerMask);
		}
#endregion

#region Overlaps
		static public Collider[] OverlapSphere (Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }

		/// <summary>
		/// Every live collider on the mask's layers that the sphere touches (terrain colliders by their heights).
		/// </summary>

		static public Collider[] OverlapSphere (Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			List<Collider> cols = LiveColliders(layerMask);

			for (int i = 0; i < cols.Count; ++i)
			{
				Collider c = cols[i];
				if (!InMask(c, layerMask)) continue;
				if (SphereTouches(c, position, radius)) result.Add(c);
			}
			return result.ToArray();
		}

		static public bool CheckSphere (Vector3 position, float radius) { return CheckSphere(position, radius, DefaultRaycastLayers); }

		/// <summary>
		/// Whether the sphere touches any live collider on the mask's layers, or the terrain's surface.
		/// </summary>

		static public bool CheckSphere (Vector3 position, float radius, int layerMask)
		{
			List<Collider> cols = LiveColliders(layerMask);

			for (int i = 0; i < cols.Count; ++i)
			{
				Collider c = cols[i];
				if (InMask(c, layerMask) && SphereTouches(c, position, radius)) return true;
			}

			Terrain t = BareTerrain();
			float depth;
			return t != null && InMask(t, layerMask) && Terrain.OverlapSphere(t.terrainData, t.transform.position, position, radius, out depth);
		}

		static bool SphereTouches (Collider c, Vector3 p, float r)
		{
			TerrainCollider tc = c as TerrainCollider;

			if (tc != null)
			{
				float depth;
				return tc.terrainData != null && Terrain.OverlapSphere(tc.terrainData, tc.transform.position, p, r, out depth);
			}
			return c.SqrDistance(p) <= r * r;
		}
#endregion

#region Step
		/// <summary>
		/// One physics step: integrates every live rigidbody, then finds the touching shapes and sends
		/// OnTriggerEnter/Stay/Exit(Collider) and OnCollisionEnter/Stay/Exit(Collision) by SendMessage.
		/// Triggers need a rigidbody on either side; collisions need a non-kinematic one.
		/// </summary>

		static public void Step (float dt)
		{
			if (dt <= 0f) return;

			// Move the bodies
			List<Rigidbody> rbs = Rigidbody.mList;

			for (int i = rbs.Count - 1; i >= 0; --i)
				if (rbs[i] == null) rbs.RemoveAt(i);

			Rigidbody[] bodies = rbs.ToArray();
			for (int i = 0; i < bodies.Length; ++i)
				if (bodies[i].isLive) bodies[i].Integrate(dt, gravity);

			// Find the touching pairs
			List<Collider> cols = LiveColliders();
			int count = cols.Count;
			Rigidbody[] owner = new Rigidbody[count];
			Bounds[] bounds = new Bounds[count];

			for (int i = 0; i < count; ++i)
			{
				Rigidbody rb = cols[i].attachedRigidbody;
				owner[i] = (rb != null && rb.isLive && rb.detectCollisions) ? rb : null;
				bounds[i] = cols[i].bounds;
			}

			foreach (Pair p in mPairs.Values) p.touching = false;
			List<Pair> entered = new List<Pair>();
			HashSet<Pair> isNew = new HashSet<Pair>();
			List<Contact> contacts = new List<Contact>();

			for (int i = 0; i < count; ++i)
			{
				if (owner[i] == null) continue;

				// Each collider on a body against every other collider (body pairs once)
				for (int j = 0; j < count; ++j)
				{
					Rigidbody ra = owner[i], rb = owner[j];
					if (j == i || (rb != null && j < i)) continue;
					if (ra == rb) continue;
					if (!bounds[i].Intersects(bounds[j])) continue;

					Collider a = cols[i], b = cols[j];
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					long key = Key(a, b);
					if (mIgnored.Contains(key)) continue;

					bool trigger = a.isTrigger || b.isTrigger;
					bool dynA = ra != null && !ra.isKinematic, dynB = rb != null && !rb.isKinematic;
					if (!trigger && !dynA && !dynB) continue;

					Contact ct;
					if (!Touch(a, b, out ct)) continue;

					Pair pair;

					if (!mPairs.TryGetValue(key, out pair) || pair.trigger != trigger)
					{
						pair = new Pair();
						pair.a = a;
						pair.b = b;
						pair.trigger = trigger;
						mPairs[key] = pair;
						entered.Add(pair);
						isNew.Add(pair);
					}
					pair.touching = true;

					if (!trigger)
					{
						if (pair.a != a)
						{
							// The pair was first met the other way round
							ct.normal = -ct.normal;
							Rigidbody t = ra; ra = rb; rb = t;
							bool d = dynA; dynA = dynB; dynB = d;
						}
						ct.ra = dynA ? ra : null;
						ct.rb = dynB ? rb : null;
						ct.velA = (ra != null) ? ra.velocity : Vector3.zero;
						ct.velB = (rb != null) ? rb.velocity : Vector3.zero;
						ct.pair = pair;
						contacts.Add(ct);
					}
				}
			}

			// Pairs that stopped touching (both sides still live) or lost a side (dropped silently)
			List<Pair> exited = new List<Pair>();
			List<long> gone = new List<long>();

			foreach (KeyValuePair<long, Pair> kv in mPairs)
			{
				if (kv.Value.touching) continue;
				gone.Add(kv.Key);
				if (kv.Value.a.isLive && kv.Value.b.isLive) exited.Add(kv.Value);
			}
			for (int i = 0; i < gone.Count; ++i) mPairs.Remove(gone[i]);

			// Collision details, taken before the bodies are pushed apart
			Dictionary<Pair, Contact> details = new Dictionary<Pair, Contact>();
			for (int i = 0; i < contacts.Count; ++i) details[contacts[i].pair] = contacts[i];

			if (resolveContacts) for (int i = 0; i < contacts.Count; ++i) Resolve(contacts[i]);

			// Messages: enter, stay, exit
			List<Pair> stay = new List<Pair>();
			foreach (Pair p in mPairs.Values) if (!isNew.Contains(p)) stay.Add(p);

			for (int i = 0; i < entered.Count; ++i) Notify(entered[i], "Enter", details);
			for (int i = 0; i < stay.Count; ++i) Notify(stay[i], "Stay", details);
			for (int i = 0; i < exited.Count; ++i) Notify(exited[i], "Exit", details);
		}

		struct Contact
		{
			public Pair pair;
			public Vector3 point;
			public Vector3 normal;	// pushes pair.a out of pair.b
			public float depth;
			public Rigidbody ra;	// non-kinematic bodies only
			public Rigidbody rb;
			public Vector3 velA;
			public Vector3 velB;
		}

		static void Notify (Pair p, string phase, Dictionary<Pair, Contact> details)
		{
			if (p.trigger)
			{
				Send(p.a, "OnTrigger" + phase, p.b);
				Send(p.b, "OnTrigger" + phase, p.a);
				return;
			}

			Contact ct;
			bool known = details.TryGetValue(p, out ct);

			Collision ca = new Collision();
			ca.collider = p.b;
			Collision cb = new Collision();
			cb.collider = p.a;

			if (known)
			{
				ca.relativeVelocity = ct.velA - ct.velB;
				cb.relativeVelocity = ct.velB - ct.velA;
				ContactPoint pa = new ContactPoint();
				pa.point = ct.point;
				pa.normal = ct.normal;
				pa.thisCollider = p.a;
				pa.otherCollider = p.b;
				ContactPoint pb = pa;
				pb.normal = -ct.normal;
				pb.thisCollider = p.b;
				pb.otherCollider = p.a;
				ca.contacts = new ContactPoint[] { pa };
				cb.contacts = new ContactPoint[] { pb };
			}
			Send(p.a, "OnCollision" + phase, ca);
			Send(p.b, "OnCollision" + phase, cb);
		}

		// Sends to the collider's object, and to its rigidbody's object when that is another one.
		static void Send (Collider c, string message, object arg)
		{
			if (!c.isLive) return;
			GameObject go = c.gameObject;
			Rigidbody rb = c.attachedRigidbody;
			GameObject rgo = (rb != null) ? rb.gameObject : null;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rgo != null && rgo != go && rgo.activeInHierarchy) rgo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// Pushes the non-kinematic side(s) apart in inverse proportion to their masses, and cancels their approach
		// along the contact normal with a plain inelastic impulse (no bounce, no friction).
		static void Resolve (Contact ct)
		{
			if (ct.ra == null && ct.rb == null) return;
			float ia = (ct.ra != null) ? 1f / Math.Max(ct.ra.mass, 0.0001f) : 0f;
			float ib = (ct.rb != null) ? 1f / Math.Max(ct.rb.mass, 0.0001f) : 0f;
			float sum = ia + ib;
			Vector3 n = ct.normal;

			if (ct.depth > 0f)
			{
				if (ct.ra != null) ct.ra.transform.position += Unfrozen(ct.ra, n * (ct.depth * ia / sum));
				if (ct.rb != null) ct.rb.transform.position -= Unfrozen(ct.rb, n * (ct.depth * ib / sum));
			}

			Vector3 va = (ct.ra != null) ? ct.ra.velocity : Vector3.zero;
			Vector3 vb = (ct.rb != null) ? ct.rb.velocity : Vector3.zero;
			float vn = Vector3.Dot(va - vb, n);
			if (vn >= 0f) return;
			float j = -vn / sum;
			if (ct.ra != null) ct.ra.velocity += n * (j * ia);
			if (ct.rb != null) ct.rb.velocity -= n * (j * ib);
		}

		// The part of a push that the body's frozen position axes let through.
		static Vector3 Unfrozen (Rigidbody rb, Vector3 v)
		{
			if ((rb.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			return v;
		}

		// Shape test for a pair: contact point, the normal pushing a out of b, and the depth.
		static bool Touch (Collider a, Collider b, out Contact ct)
		{
			ct = new Contact();
			TerrainCollider ta = a as TerrainCollider, tb = b as TerrainCollider;
			if (ta != null && tb != null) return false;

			if (ta != null)
			{
				if (!TouchTerrain(b, ta, out ct)) return false;
				ct.normal = -ct.normal;
				return true;
			}
			if (tb != null) return TouchTerrain(a, tb, out ct);

			Vector3 ca, cb;
			float raS, rbS;
			bool sa = a.GetSphere(out ca, out raS), sb = b.GetSphere(out cb, out rbS);

			if (sa && sb)
			{
				Vector3 d = ca - cb;
				float dist = d.magnitude;
				if (dist > raS + rbS) return false;
				ct.normal = (dist > 1e-6f) ? d / dist : Vector3.up;
				ct.depth = raS + rbS - dist;
				ct.point = cb + ct.normal * rbS;
				return true;
			}

			if (sa || sb)
			{
				Collider sphere = sa ? a : b, box = sa ? b : a;
				Vector3 c = sa ? ca : cb;
				float r = sa ? raS : rbS;
				Vector3 p = box.ClosestPoint(c);
				Vector3 d = c - p;
				float dist = d.magnitude;
				if (dist > r) return false;
				Vector3 n;
				float depth;

				if (dist > 1e-6f)
				{
					n = d / dist;
					depth = r - dist;
				}
				else
				{
					// Centre inside the box: leave along the box's nearest face
					Vector3 bc, bh;
					Quaternion bq;
					box.GetBox(out bc, out bq, out bh);
					BoxExit(c, bc, bq, bh, out n, out depth);
					depth += r;
				}
				ct.point = p;
				ct.normal = sa ? n : -n;
				ct.depth = depth;
				return true;
			}
			return TouchBoxes(a, b, out ct);
		}

		static void BoxExit (Vector3 p, Vector3 c, Quaternion q, Vector3 h, out Vector3 normal, out float depth)
		{
			Vector3 local = Quaternion.Inverse(q) * (p - c);
			depth = float.PositiveInfinity;
			normal = Vector3.up;

			for (int i = 0; i < 3; ++i)
			{
				float d = h[i] - Math.Abs(local[i]);

				if (d < depth)
				{
					depth = d;
					Vector3 n = Vector3.zero;
					n[i] = (local[i] >= 0f) ? 1f : -1f;
					normal = q * n;
				}
			}
		}

		// Separating-axis test of two turned boxes: the axis of least overlap gives the normal.
		static bool TouchBoxes (Collider a, Collider b, out Contact ct)
		{
			ct = new Contact();
			Vector3 ca, cb, ha, hb;
			Quaternion qa, qb;
			a.GetBox(out ca, out qa, out ha);
			b.GetBox(out cb, out qb, out hb);

			Vector3[] axA = { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward };
			Vector3[] axB = { qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward };
			Vector3 d = ca - cb;
			float best = float.PositiveInfinity;
			Vector3 bestAxis = Vector3.up;

			for (int k = 0; k < 15; ++k)
			{
				Vector3 L;
				if (k < 3) L = axA[k];
				else if (k < 6) L = axB[k - 3];
				else L = Vector3.Cross(axA[(k - 6) / 3], axB[(k - 6) % 3]);

				float len = L.magnitude;
				if (len < 1e-5f) continue;
				L /= len;

				float rA = Math.Abs(Vector3.Dot(axA[0], L)) * ha.x + Math.Abs(Vector3.Dot(axA[1], L)) * ha.y + Math.Abs(Vector3.Dot(axA[2], L)) * ha.z;
				float rB = Math.Abs(Vector3.Dot(axB[0], L)) * hb.x + Math.Abs(Vector3.Dot(axB[1], L)) * hb.y + Math.Abs(Vector3.Dot(axB[2], L)) * hb.z;
				float dist = Vector3.Dot(d, L);
				float overlap = rA + rB - Math.Abs(dist);
				if (overlap < 0f) return false;

				if (overlap < best)
				{
					best = overlap;
					bestAxis = (dist >= 0f) ? L : -L;
				}
			}
			ct.normal = bestAxis;
			ct.depth = best;
			ct.point = (a.ClosestPoint(cb) + b.ClosestPoint(ca)) * 0.5f;
			return true;
		}

		// A shape against a terrain collider's heights: the normal is up, the depth how far the shape's bottom is under the surface.
		static bool TouchTerrain (Collider c, TerrainCollider t, out Contact ct)
		{
			ct = new Contact();
			if (t.terrainData == null) return false;
			Vector3 sc;
			float r;
			float depth;
			Vector3 origin = t.transform.position;

			if (c.GetSphere(out sc, out r))
			{
				if (!Terrain.OverlapSphere(t.terrainData, origin, sc, r, out depth)) return false;
				ct.point = new Vector3(sc.x, t.HeightAt(sc), sc.z);
			}
			else
			{
				Vector3 bc, h;
				Quaternion q;
				c.GetBox(out bc, out q, out h);
				Vector3 lowest;
				if (!Terrain.OverlapBox(t.terrainData, origin, bc, q, h, out depth, out lowest)) return false;
				ct.point = lowest;
			}
			ct.normal = Vector3.up;
			ct.depth = depth;
			return true;
		}
#endregion
	}
}
