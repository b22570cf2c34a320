// Stand-in for UnityEngine's Terrain and TerrainData (the engine can't be had here): written from the game's calls; a real height array.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A height field: heightmapResolution x heightmapResolution samples (0..1, times size.y) spread over size.x by size.z.
	/// </summary>

	public class TerrainData : Object
	{
		int mRes = 33;
		float[,] mHeights = new float[33, 33];
		Vector3 mSize = new Vector3(1000f, 600f, 1000f);

		public int alphamapResolution = 16;
		public int baseMapResolution = 1024;
		public PhysicMaterial physicMaterial;
		int mDetailRes = 1024;
		int mDetailPerPatch = 8;

		/// <summary>
		/// Samples along each side (setting it clears the heights).
		/// </summary>

		public int heightmapResolution
		{
			get { return mRes; }
			set
			{
				mRes = Math.Max(2, value);
				mHeights = new float[mRes, mRes];
			}
		}

		public int heightmapWidth { get { return mRes; } }
		public int heightmapHeight { get { return mRes; } }
		public int alphamapWidth { get { return alphamapResolution; } }
		public int alphamapHeight { get { return alphamapResolution; } }
		public int detailResolution { get { return mDetailRes; } }
		public int detailWidth { get { return mDetailRes; } }
		public int detailHeight { get { return mDetailRes; } }

		public void SetDetailResolution (int detailResolution, int resolutionPerPatch)
		{
			mDetailRes = detailResolution;
			mDetailPerPatch = resolutionPerPatch;
		}

		/// <summary>
		/// World size of the terrain (Y is the height of a sample of 1).
		/// </summary>

		public Vector3 size { get { return mSize; } set { mSize = value; } }

		/// <summary>
		/// World size of one cell (Y is the full height).
		/// </summary>

		public Vector3 heightmapScale { get { return new Vector3(mSize.x / (mRes - 1), mSize.y, mSize.z / (mRes - 1)); } }

		/// <summary>
		/// Heights (0..1) of a block, indexed [y, x]; samples outside the field read as 0.
		/// </summary>

		public float[,] GetHeights (int xBase, int yBase, int width, int height)
		{
			float[,] h = new float[Math.Max(0, height), Math.Max(0, width)];

			for (int y = 0; y < height; ++y)
			{
				int sy = yBase + y;
				if (sy < 0 || sy >= mRes) continue;

				for (int x = 0; x < width; ++x)
				{
					int sx = xBase + x;
					if (sx >= 0 && sx < mRes) h[y, x] = mHeights[sy, sx];
				}
			}
			return h;
		}

		/// <summary>
		/// Writes a block of heights (clamped to 0..1), indexed [y, x]; samples outside the field are skipped.
		/// </summary>

		public void SetHeights (int xBase, int yBase, float[,] heights)
		{
			int height = heights.GetLength(0), width = heights.GetLength(1);

			for (int y = 0; y < height; ++y)
			{
				int sy = yBase + y;
				if (sy < 0 || sy >= mRes) continue;

				for (int x = 0; x < width; ++x)
				{
					int sx = xBase + x;
					if (sx >= 0 && sx < mRes) mHeights[sy, sx] = Mathf.Clamp01(heights[y, x]);
				}
			}
		}

		/// <summary>
		/// World height (above the terrain's origin) of one sample.
		/// </summary>

		public float GetHeight (int x, int y)
		{
			x = Mathf.Clamp(x, 0, mRes - 1);
			y = Mathf.Clamp(y, 0, mRes - 1);
			return mHeights[y, x] * mSize.y;
		}

		/// <summary>
		/// Bilinear world height at normalized coordinates (0..1 across the terrain, clamped).
		/// </summary>

		public float GetInterpolatedHeight (float u, float v)
		{
			float fx = Mathf.Clamp01(u) * (mRes - 1), fy = Mathf.Clamp01(v) * (mRes - 1);
			int x0 = Math.Min((int)fx, mRes - 2), y0 = Math.Min((int)fy, mRes - 2);
			float tx = fx - x0, ty = fy - y0;
			float h0 = mHeights[y0, x0] + (mHeights[y0, x0 + 1] - mHeights[y0, x0]) * tx;
			float h1 = mHeights[y0 + 1, x0] + (mHeights[y0 + 1, x0 + 1] - mHeights[y0 + 1, x0]) * tx;
			return (h0 + (h1 - h0) * ty) * mSize.y;
		}

		/// <summary>
		/// Surface normal at normalized coordinates, from the height differences around the point.
		/// </summary>

		public Vector3 GetInterpolatedNormal (float u, float v)
		{
			float du = 1f / (mRes - 1), dv = 1f / (mRes - 1);
			float dx = (GetInterpolatedHeight(u + du, v) - GetInterpolatedHeight(u - du, v)) / (2f * du * mSize.x);
			float dz = (GetInterpolatedHeight(u, v + dv) - GetInterpolatedHeight(u, v - dv)) / (2f * dv * mSize.z);
			return new Vector3(-dx, 1f, -dz).normalized;
		}

		/// <summary>
		/// Slope in degrees at normalized coordinates.
		/// </summary>

		public float GetSteepness (float u, float v) { return Vector3.Angle(GetInterpolatedNormal(u, v), Vector3.up); }
	}

	/// <summary>
	/// The terrain object: its TerrainData placed at its transform's position (not turned or scaled), and drawing settings kept as values.
	/// </summary>

	public class Terrain : Behaviour
	{
		static internal List<Terrain> mList = new List<Terrain>();

		public TerrainData terrainData;
		public bool castShadows = true;
		public float treeDistance = 5000f;
		public float treeBillboardDistance = 50f;
		public float treeCrossFadeLength = 5f;
		public int treeMaximumFullLODCount = 50;
		public float detailObjectDistance = 80f;
		public float detailObjectDensity = 1f;
		public float heightmapPixelError = 5f;
		public int heightmapMaximumLOD = 0;
		public float basemapDistance = 1000f;
		public int lightmapIndex = -1;
		public Material materialTemplate;
		public bool drawTreesAndFoliage = true;

		public Terrain () { mList.Add(this); }

		/// <summary>
		/// The most recently made terrain that is enabled and in the scene, or null.
		/// </summary>

		static public Terrain activeTerrain
		{
			get
			{
				for (int i = mList.Count - 1; i >= 0; --i)
				{
					Terrain t = mList[i];
					if (t == null) { mList.RemoveAt(i); continue; }
					if (t.enabled && t.gameObject != null && t.gameObject.activeInHierarchy) return t;
				}
				return null;
			}
		}

		static public Terrain[] activeTerrains
		{
			get
			{
				List<Terrain> list = new List<Terrain>();
				for (int i = 0; i < mList.Count; ++i)
				{
					Terrain t = mList[i];
					if (t != null && t.enabled && t.gameObject != null && t.gameObject.activeInHierarchy) list.Add(t);
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Drawing refresh after height changes (nothing to do here).
		/// </summary>

		public void Flush () { }

		public Vector3 GetPosition () { return transform.position; }

		/// <summary>
		/// Surface height at the world point's X and Z, above the terrain's own Y.
		/// </summary>

		public float SampleHeight (Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			return SampleHeight(terrainData, transform.position, worldPosition);
		}

		static internal float SampleHeight (TerrainData td, Vector3 origin, Vector3 p)
		{
			Vector3 s = td.size;
			return td.GetInterpolatedHeight((p.x - origin.x) / s.x, (p.z - origin.z) / s.z);
		}

		static bool Inside (TerrainData td, Vector3 origin, float x, float z)
		{
			Vector3 s = td.size;
			return x >= origin.x && z >= origin.z && x <= origin.x + s.x && z <= origin.z + s.z;
		}

		/// <summary>
		/// First place where the ray goes from above the surface to under it, within the terrain's area.
		/// </summary>

		static internal bool IntersectRay (TerrainData td, Vector3 origin, Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.up;
			if (td == null) return false;

			// Clip the ray to the terrain's box
			Vector3 s = td.size;
			Bounds box = new Bounds(origin + new Vector3(s.x, 0f, s.z) * 0.5f, new Vector3(s.x, 0f, s.z));
			box.Encapsulate(origin + new Vector3(0f, s.y + 1f, 0f));
			box.Encapsulate(origin - new Vector3(0f, 1f, 0f));
			float t0, t1;
			if (!Clip(box, ray, out t0, out t1)) return false;
			t1 = Math.Min(t1, maxDistance);
			if (t0 > t1) return false;
			Vector3 hs = td.heightmapScale;
			float step = Math.Max(0.01f, Math.Min(hs.x, hs.z) * 0.5f);

			float prevT = t0;
			Vector3 p = ray.GetPoint(t0);
			float prevAbove = p.y - (SampleHeight(td, origin, p) + origin.y);

			for (float t = t0 + step; ; t += step)
			{
				bool last = t >= t1;
				if (last) t = t1;
				p = ray.GetPoint(t);
				float above = p.y - (SampleHeight(td, origin, p) + origin.y);

				if (prevAbove >= 0f && above <= 0f)
				{
					// Bisect between the last point above and this one
					float lo = prevT, hi = t;

					for (int i = 0; i < 16; ++i)
					{
						float mid = (lo + hi) * 0.5f;
						Vector3 m = ray.GetPoint(mid);
						if (m.y - (SampleHeight(td, origin, m) + origin.y) > 0f) lo = mid;
						else hi = mid;
					}
					distance = hi;
					Vector3 hp = ray.GetPoint(hi);
					normal = td.GetInterpolatedNormal((hp.x - origin.x) / s.x, (hp.z - origin.z) / s.z);
					return true;
				}
				prevAbove = above;
				prevT = t;
				if (last) return false;
			}
		}

		// Where the ray enters and leaves the box (entry 0 when it starts inside).
		static bool Clip (Bounds box, Ray ray, out float tmin, out float tmax)
		{
			tmin = 0f;
			tmax = float.PositiveInfinity;
			Vector3 mn = box.min, mx = box.max, o = ray.origin, d = ray.direction;

			for (int i = 0; i < 3; ++i)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < mn[i] || o[i] > mx[i]) return false;
					continue;
				}
				float a = (mn[i] - o[i]) / d[i], b = (mx[i] - o[i]) / d[i];
				if (a > b) { float t = a; a = b; b = t; }
				tmin = Math.Max(tmin, a);
				tmax = Math.Min(tmax, b);
				if (tmin > tmax) return false;
			}
			return true;
		}

		/// <summary>
		/// Whether the sphere reaches the surface (or is under it), checking the heights inside its footprint.
		/// </summary>

		static internal bool OverlapSphere (TerrainData td, Vector3 origin, Vector3 c, float r, out float depth)
		{
			depth = 0f;
			if (td == null) return false;
			Vector3 hs = td.heightmapScale;
			// An odd number of samples a side, so that the centre is one of them
			int n = Mathf.Clamp(Mathf.CeilToInt(2f * r / Math.Max(0.01f, Math.Min(hs.x, hs.z))) + 1, 3, 9);
			if ((n & 1) == 0) ++n;
			bool found = false;

			for (int iz = 0; iz < n; ++iz)
			{
				for (int ix = 0; ix < n; ++ix)
				{
					float ox = -r + 2f * r * ix / (n - 1);
					float oz = -r + 2f * r * iz / (n - 1);
					float d2 = ox * ox + oz * oz;
					if (d2 > r * r) continue;
					float x = c.x + ox, z = c.z + oz;
					if (!Inside(td, origin, x, z)) continue;
					float h = SampleHeight(td, origin, new Vector3(x, 0f, z)) + origin.y;
					float bottom = c.y - (float)Math.Sqrt(r * r - d2);

					if (h >= bottom)
					{
						found = true;
						depth = Math.Max(depth, h - bottom);
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Whether the box's bottom is under the surface somewhere in its footprint; 'lowest' is the deepest such surface point.
		/// </summary>

		static internal bool OverlapBox (TerrainData td, Vector3 origin, Vector3 center, Quaternion rotation, Vector3 half, out float depth, out Vector3 point)
		{
			depth = 0f;
			point = center;
			if (td == null) return false;
			bool found = false;
			const int n = 5;

			// The box's bottom face, sampled on a grid: its points where the surface is at or above them
			for (int iz = 0; iz < n; ++iz)
			{
				for (int ix = 0; ix < n; ++ix)
				{
					Vector3 p = center + rotation * new Vector3(half.x * (2f * ix / (n - 1) - 1f), -half.y, half.z * (2f * iz / (n - 1) - 1f));
					if (!Inside(td, origin, p.x, p.z)) continue;
					float h = SampleHeight(td, origin, new Vector3(p.x, 0f, p.z)) + origin.y;

					if (h >= p.y && h - p.y >= depth)
					{
						found = true;
						depth = h - p.y;
						point = new Vector3(p.x, h, p.z);
					}
				}
			}
			return found;
		}
	}
}
