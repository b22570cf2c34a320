// Stand-in for UnityEngine's Camera (the engine can't be had here): written from the game's calls; nothing is drawn, the point conversions use plain perspective maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }

	[Flags]
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	/// <summary>
	/// A camera looking along its transform's forward (Z) axis. Viewport points are 0..1 across its rect of the screen,
	/// with Z the distance in front of the camera; screen points are pixels.
	/// </summary>

	public class Camera : Behaviour
	{
		static List<Camera> mList = new List<Camera>();

		/// <summary>
		/// The camera being drawn (set by nobody here; null unless a script sets it).
		/// </summary>

		static public Camera current;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic = false;
		public float orthographicSize = 5f;
		public float depth = 0f;
		public int cullingMask = -1;
		public int eventMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public DepthTextureMode depthTextureMode = DepthTextureMode.None;
		public bool hdr = false;
		public bool useOcclusionCulling = true;
		public float[] layerCullDistances = new float[32];
		public bool layerCullSpherical = false;

		float mAspect = -1f;

		public Camera () { mList.Add(this); }

		static IEnumerable<Camera> Live ()
		{
			for (int i = mList.Count - 1; i >= 0; --i)
				if (mList[i] == null) mList.RemoveAt(i);

			for (int i = 0; i < mList.Count; ++i)
			{
				Camera c = mList[i];
				if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) yield return c;
			}
		}

		/// <summary>
		/// The first enabled camera tagged "MainCamera", or null.
		/// </summary>

		static public Camera main
		{
			get
			{
				foreach (Camera c in Live()) if (c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		static public Camera[] allCameras { get { return new List<Camera>(Live()).ToArray(); } }
		static public int allCamerasCount { get { return allCameras.Length; } }

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public int pixelWidth { get { return Mathf.RoundToInt(pixelRect.width); } }
		public int pixelHeight { get { return Mathf.RoundToInt(pixelRect.height); } }

		public float aspect
		{
			get
			{
				if (mAspect > 0f) return mAspect;
				Rect r = pixelRect;
				return (r.height > 0f) ? r.width / r.height : 1f;
			}
			set { mAspect = value; }
		}

		public void ResetAspect () { mAspect = -1f; }

		public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; } }
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
		}

		/// <summary>
		/// Drawing (nothing happens).
		/// </summary>

		public void Render () { }
		/// <summary>
		/// Both calls do nothing in this stub and draw nothing. In Unity, RenderWithShader renders
		/// the camera once with the given shader, and SetReplacementShader makes later renders use
		/// it until ResetReplacementShader.
		/// </summary>
		public void RenderWithShader (Shader shader, string replacementTag) { }
		public void SetReplacementShader (Shader shader, string replacementTag) { }
		public void ResetReplacementShader () { }
		/// <summary>
		/// This stub copies only the lens, clip, depth, culling mask, clear, background and rect
		/// settings, leaving the target texture, event mask, transform and layer cull distances
		/// unchanged. Unity's CopyFrom copies all of the other camera's settings and also matches
		/// its transform and layer culling distances.
		/// </summary>
		public void CopyFrom (Camera other)
		{
			if (other == null) return;
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
			cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect;
		}

		// Half sizes of the view at one unit in front (perspective) or in total (orthographic).
		void HalfExtents (out float hw, out float hh)
		{
			hh = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint (Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float hw, hh;
			HalfExtents(out hw, out hh);
			float d = orthographic ? 1f : local.z;
			if (Math.Abs(d) < 1e-6f) d = 1e-6f;
			return new Vector3(local.x / (d * hw) * 0.5f + 0.5f, local.y / (d * hh) * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint (Vector3 position)
		{
			Transform t = transform;
			float hw, hh;
			HalfExtents(out hw, out hh);
			float d = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x * 2f - 1f) * hw * d, (position.y * 2f - 1f) * hh * d, position.z);
			return t.position + t.rotation * local;
		}

		public Vector3 ViewportToScreenPoint (Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
		}

		public Vector3 ScreenToViewportPoint (Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3((r.width > 0f) ? (p.x - r.x) / r.width : 0f, (r.height > 0f) ? (p.y - r.y) / r.height : 0f, p.z);
		}

		public Vector3 WorldToScreenPoint (Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint (Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Ray from the near plane through the viewport point.
		/// </summary>

		public Ray ViewportPointToRay (Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : (ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
			return new Ray(near, dir);
		}

		public Ray ScreenPointToRay (Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
