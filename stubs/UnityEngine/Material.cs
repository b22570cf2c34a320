// Stand-in for UnityEngine's Material and Shader (the engine can't be had here): written from the game's calls; values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A shader, known by name only. Find returns the same object for the same name so that comparisons hold.
	/// </summary>

	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> mShaders = new Dictionary<string, Shader>();
		static Dictionary<string, object> mGlobals = new Dictionary<string, object>();

		public int maximumLOD = 0;
		static public int globalMaximumLOD = 0;

		Shader (string name) { this.name = name; }

		public bool isSupported { get { return true; } }

		static public Shader Find (string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Shader s;

			if (!mShaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader(name);
				mShaders[name] = s;
			}
			return s;
		}

		// Shaders found stay the same objects (scripts keep them in static fields); the globals are forgotten.
		static internal void Reset ()
		{
			mGlobals.Clear();
			globalMaximumLOD = 0;
		}

		static public int PropertyToID (string name) { return (name ?? "").GetHashCode(); }

		static public void SetGlobalColor (string name, Color c) { mGlobals[name] = c; }
		static public void SetGlobalFloat (string name, float f) { mGlobals[name] = f; }
		static public void SetGlobalVector (string name, Vector4 v) { mGlobals[name] = v; }
		static public void SetGlobalTexture (string name, Texture t) { mGlobals[name] = t; }
		static public void SetGlobalMatrix (string name, Matrix4x4 m) { mGlobals[name] = m; }

		/// <summary>
		/// The global value last set under the name (for tests), or null.
		/// </summary>

		static public object GetGlobal (string name)
		{
			object o;
			return mGlobals.TryGetValue(name, out o) ? o : null;
		}
	}

	/// <summary>
	/// A material: a shader and the named values set on it.
	/// </summary>

	public class Material : Object
	{
		Dictionary<string, object> mValues = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = 2000;
		public string[] shaderKeywords = new string[0];

		public Material (Shader shader) { this.shader = shader; name = (shader != null) ? shader.name : "Material"; }

		/// <summary>
		/// Copy of another material.
		/// </summary>

		public Material (Material source)
		{
			if (source == null) return;
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			mValues = new Dictionary<string, object>(source.mValues);
			shaderKeywords = (string[])source.shaderKeywords.Clone();
		}

		public Material (string contents) { shader = Shader.Find(contents); name = "Material"; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public int passCount { get { return 1; } }

		T Get<T> (string name, T fallback)
		{
			object o;
			return (name != null && mValues.TryGetValue(name, out o) && o is T) ? (T)o : fallback;
		}

		void Put (string name, object value) { if (name != null) mValues[name] = value; }

		/// <summary>
		/// True for the values set on it and for the usual colour and main texture.
		/// </summary>

		public bool HasProperty (string name) { return name == "_Color" || name == "_MainTex" || (name != null && mValues.ContainsKey(name)); }

		public void SetColor (string name, Color c) { Put(name, c); }
		public Color GetColor (string name) { return Get(name, Color.white); }
		public void SetFloat (string name, float f) { Put(name, f); }
		public float GetFloat (string name) { return Get(name, 0f); }
		public void SetInt (string name, int i) { Put(name, (float)i); }
		public int GetInt (string name) { return (int)Get(name, 0f); }
		public void SetVector (string name, Vector4 v) { Put(name, v); }
		public Vector4 GetVector (string name) { return Get(name, Vector4.zero); }
		public void SetMatrix (string name, Matrix4x4 m) { Put(name, m); }
		public Matrix4x4 GetMatrix (string name) { return Get(name, Matrix4x4.identity); }
		public void SetTexture (string name, Texture t) { Put(name, t); }
		public Texture GetTexture (string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset (string name, Vector2 v) { Put(name + "_ST_Offset", v); }
		public Vector2 GetTextureOffset (string name) { return Get(name + "_ST_Offset", Vector2.zero); }
		public void SetTextureScale (string name, Vector2 v) { Put(name + "_ST_Scale", v); }
		public Vector2 GetTextureScale (string name) { return Get(name + "_ST_Scale", Vector2.one); }

		public void EnableKeyword (string keyword) { }
		public void DisableKeyword (string keyword) { }
		public bool SetPass (int pass) { return true; }

		public void CopyPropertiesFromMaterial (Material m)
		{
			if (m != null) mValues = new Dictionary<string, object>(m.mValues);
		}
	}
}
