// Stand-in for UnityEngine's QualitySettings, RenderSettings and LightmapSettings (the engine can't be had here): written from the game's calls; values are kept.
using System;

namespace UnityEngine
{
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
	public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
	public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
	public enum LightmapsMode { Single = 0, Dual = 1, Directional = 2 }

	/// <summary>
	/// The quality levels (by name) and the settings they would change, kept as values.
	/// </summary>

	static public class QualitySettings
	{
		static public string[] names = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int mLevel = 3;

		static public int antiAliasing = 0;
		static public float shadowDistance = 150f;
		static public int shadowCascades = 1;
		static public ShadowProjection shadowProjection = ShadowProjection.StableFit;
		static public int pixelLightCount = 2;
		static public int masterTextureLimit = 0;
		static public AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		static public float lodBias = 1f;
		static public int maximumLODLevel = 0;
		static public int vSyncCount = 0;
		static public bool softVegetation = true;
		static public int particleRaycastBudget = 256;

		static internal void Reset ()
		{
			mLevel = 3;
			antiAliasing = 0;
			shadowDistance = 150f;
			pixelLightCount = 2;
			vSyncCount = 0;
		}

		static public int GetQualityLevel () { return mLevel; }
		static public void SetQualityLevel (int index) { SetQualityLevel(index, true); }
		static public void SetQualityLevel (int index, bool applyExpensiveChanges) { mLevel = Mathf.Clamp(index, 0, names.Length - 1); }
		static public void IncreaseLevel () { SetQualityLevel(mLevel + 1); }
		static public void DecreaseLevel () { SetQualityLevel(mLevel - 1); }
	}

	/// <summary>
	/// Scene-wide drawing settings (fog, ambient light, skybox), kept as values.
	/// </summary>

	static public class RenderSettings
	{
		static public bool fog = false;
		static public Color fogColor = Color.gray;
		static public FogMode fogMode = FogMode.ExponentialSquared;
		static public float fogDensity = 0.01f;
		static public float fogStartDistance = 0f;
		static public float fogEndDistance = 300f;
		static public Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		static public Material skybox;
		static public float haloStrength = 0.5f;
		static public float flareStrength = 1f;

		static internal void Reset ()
		{
			fog = false;
			fogColor = Color.gray;
			fogDensity = 0.01f;
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
			skybox = null;
		}
	}

	/// <summary>
	/// One lightmap pair (inert).
	/// </summary>

	public class LightmapData
	{
		public Texture2D lightmapFar;
		public Texture2D lightmapNear;
	}

	/// <summary>
	/// The scene's lightmaps (kept as values).
	/// </summary>

	static public class LightmapSettings
	{
		static public LightmapData[] lightmaps = new LightmapData[0];
		static public LightmapsMode lightmapsMode = LightmapsMode.Single;
	}
}
