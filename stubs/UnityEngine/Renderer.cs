// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, Mesh and MeshFilter (the engine can't be had here): written from the game's calls; nothing is drawn.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Draws nothing: keeps its materials and settings. 'material' gives this renderer its own copy of the shared material, as the engine does.
	/// </summary>

	public class Renderer : Component
	{
		bool mEnabled = true;
		Material[] mShared = new Material[0];
		bool mInstanced = false;

		public bool castShadows = true;
		public bool receiveShadows = true;
		public bool useLightProbes = false;
		public int lightmapIndex = -1;
		public int sortingOrder = 0;
		public int sortingLayerID = 0;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		/// <summary>
		/// Whether a camera would see it: here, whenever it is enabled and in the scene.
		/// </summary>

		public bool isVisible { get { return mEnabled && gameObject != null && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return (mShared.Length > 0) ? mShared[0] : null; }
			set
			{
				if (mShared.Length == 0) mShared = new Material[1];
				mShared[0] = value;
				mInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mShared.Clone(); }
			set { mShared = (value != null) ? (Material[])value.Clone() : new Material[0]; mInstanced = false; }
		}

		/// <summary>
		/// This renderer's own materials (copied from the shared ones the first time they are asked for).
		/// </summary>

		public Material material
		{
			get
			{
				Instance();
				return (mShared.Length > 0) ? mShared[0] : null;
			}
			set { sharedMaterial = value; mInstanced = true; }
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])mShared.Clone();
			}
			set { sharedMaterials = value; mInstanced = true; }
		}

		void Instance ()
		{
			if (mInstanced) return;
			mInstanced = true;
			if (mShared.Length == 0) mShared = new Material[] { new Material((Shader)null) };

			for (int i = 0; i < mShared.Length; ++i)
			{
				if (mShared[i] == null) continue;
				Material m = new Material(mShared[i]);
				m.name = mShared[i].name + " (Instance)";
				mShared[i] = m;
			}
		}

		/// <summary>
		/// World box: the mesh's bounds (if any) around the object's position and scale; a point otherwise.
		/// </summary>

		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				MeshFilter mf = GetComponent<MeshFilter>();
				Mesh mesh = (mf != null) ? mf.sharedMesh : null;
				SkinnedMeshRenderer sk = this as SkinnedMeshRenderer;
				if (sk != null) mesh = sk.sharedMesh;
				if (mesh == null) return new Bounds(t.position, Vector3.zero);
				Bounds lb = mesh.bounds;
				Bounds b = new Bounds(t.TransformPoint(lb.center), Vector3.zero);
				Vector3 e = lb.extents;

				for (int i = 0; i < 8; ++i)
				{
					Vector3 corner = lb.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
					b.Encapsulate(t.TransformPoint(corner));
				}
				return b;
			}
		}
	}

	/// <summary>
	/// Renderer of a MeshFilter's mesh (inert).
	/// </summary>

	public class MeshRenderer : Renderer { }

	/// <summary>
	/// Renderer of a skinned mesh (inert).
	/// </summary>

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public bool updateWhenOffscreen = false;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
		public Bounds localBounds;
	}

	/// <summary>
	/// Mesh data kept as arrays; nothing draws it.
	/// </summary>

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);

		public int vertexCount { get { return vertices.Length; } }

		public void Clear () { Clear(true); }

		public void Clear (bool keepVertexLayout)
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			triangles = new int[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		/// <summary>
		/// The box around the vertices.
		/// </summary>

		public void RecalculateBounds ()
		{
			if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			for (int i = 1; i < vertices.Length; ++i) b.Encapsulate(vertices[i]);
			bounds = b;
		}

		/// <summary>
		/// Vertex normals averaged from the triangles' faces.
		/// </summary>

		public void RecalculateNormals ()
		{
			Vector3[] n = new Vector3[vertices.Length];

			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; ++i) n[i] = n[i].normalized;
			normals = n;
		}
	}

	/// <summary>
	/// Holds the mesh of its object. 'mesh' gives this filter its own copy the first time.
	/// </summary>

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		bool mOwn = false;

		public Mesh mesh
		{
			get
			{
				if (!mOwn)
				{
					mOwn = true;
					sharedMesh = (sharedMesh != null) ? Object.Instantiate(sharedMesh) : new Mesh();
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				mOwn = true;
			}
		}
	}
}
