// Stand-in for UnityEngine's Graphics, GL, Gizmos and Skybox (the engine can't be had here): written from the game's calls; nothing is drawn.
namespace UnityEngine
{
	/// <summary>
	/// Drawing calls (nothing is drawn).
	/// </summary>

	static public class Graphics
	{
		static public void Blit (Texture source, RenderTexture dest) { }
		static public void Blit (Texture source, RenderTexture dest, Material mat) { }
		static public void Blit (Texture source, RenderTexture dest, Material mat, int pass) { }
		static public void Blit (Texture source, Material mat) { }
		static public void DrawMesh (Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		static public void DrawMesh (Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		static public void DrawTexture (Rect screenRect, Texture texture) { }
		static public void DrawTexture (Rect screenRect, Texture texture, Material mat) { }
	}

	/// <summary>
	/// Immediate-mode drawing (nothing is drawn).
	/// </summary>

	static public class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;

		static public bool sRGBWrite = false;

		static public void PushMatrix () { }
		static public void PopMatrix () { }
		static public void LoadOrtho () { }
		static public void LoadIdentity () { }
		static public void LoadPixelMatrix () { }
		static public void MultMatrix (Matrix4x4 m) { }
		static public void Begin (int mode) { }
		static public void End () { }
		static public void Vertex (Vector3 v) { }
		static public void Vertex3 (float x, float y, float z) { }
		static public void Color (Color c) { }
		static public void TexCoord (Vector3 v) { }
		static public void TexCoord2 (float x, float y) { }
		static public void MultiTexCoord2 (int unit, float x, float y) { }
		static public void Clear (bool clearDepth, bool clearColor, Color backgroundColor) { }
		static public void Viewport (Rect r) { }
	}

	/// <summary>
	/// Editor drawing aids (the colour and matrix are kept; nothing is drawn).
	/// </summary>

	static public class Gizmos
	{
		static public Color color = Color.white;
		static public Matrix4x4 matrix = Matrix4x4.identity;

		static public void DrawCube (Vector3 center, Vector3 size) { }
		static public void DrawWireCube (Vector3 center, Vector3 size) { }
		static public void DrawSphere (Vector3 center, float radius) { }
		static public void DrawWireSphere (Vector3 center, float radius) { }
		static public void DrawLine (Vector3 from, Vector3 to) { }
		static public void DrawRay (Vector3 from, Vector3 direction) { }
		static public void DrawRay (Ray r) { }
		static public void DrawIcon (Vector3 center, string name) { }
		static public void DrawIcon (Vector3 center, string name, bool allowScaling) { }
	}

	/// <summary>
	/// A camera's own skybox material (kept).
	/// </summary>

	public class Skybox : Behaviour
	{
		public Material material;
	}
}
