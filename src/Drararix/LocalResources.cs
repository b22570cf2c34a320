using UnityEngine;
using System.Collections.Generic;

namespace Drararix
{
	/// <summary>
	/// Custom resource loader, allowing files to be loaded from the game's working directory first, allowing modders to easily
	/// replace sound effects and images at runtime.
	/// </summary>

	public class LocalResources : MonoBehaviour
	{
		Dictionary<string, Texture2D> mTextures = new Dictionary<string, Texture2D>();

		#region Singleton

		static LocalResources mInst = null;

		static LocalResources instance
		{
			get
			{
				if (!mInst)
				{
					GameObject go = new GameObject("Game Resource Loader");
					DontDestroyOnLoad(go);
					mInst = go.AddComponent<LocalResources>();
				}
				return mInst;
			}
		}

		#endregion

		public static byte[] LoadTXT (string path)
		{
			if (Application.isPlaying)
			{
				byte[] bytes = TNet.Tools.ReadFile(path + ".txt");
				if (bytes != null) return bytes;
			}

			TextAsset ta = Resources.Load<TextAsset>(path);
			return (ta != null) ? ta.bytes : null;
		}

		public static Texture2D LoadTexture (string path)
		{
			if (Application.isPlaying)
			{
				Texture2D tex;
				instance.mTextures.TryGetValue(path, out tex);
				if (tex) return tex;

				byte[] bytes = TNet.Tools.ReadFile(path + ".png");

				if (bytes != null)
				{
					tex = new Texture2D(2, 2);
					
					if (tex.LoadImage(bytes))
					{
						tex.wrapMode = path.Contains("Repeat") ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
						tex.filterMode = FilterMode.Trilinear;
						tex.anisoLevel = 4;
						tex.Apply();
						instance.mTextures[path] = tex;
						return tex;
					}
					else
					{
						Object.Destroy(tex);
						tex = null;
					}
				}
			}
			return Resources.Load<Texture2D>(path);
		}

		/// <summary>
		/// Clear the singleton reference when this loader goes away.
		/// </summary>

		void OnDestroy ()
		{
			mInst = null;
		}

		void OnApplicationPause (bool paused)
		{
			if (!paused) mTextures.Clear();
		}
	}
}
