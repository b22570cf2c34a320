// Stand-in for UnityEngine's Light (the engine can't be had here): written from the game's calls; it keeps its values and lights nothing.
namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

	/// <summary>
	/// A light: colour, intensity and the rest, kept as values.
	/// </summary>

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
		public float shadowBias = 0.05f;
		public int cullingMask = -1;
		public LightRenderMode renderMode = LightRenderMode.Auto;
		public Texture cookie;
		public Flare flare;
	}

	/// <summary>
	/// A lens flare asset (inert).
	/// </summary>

	public class Flare : Object { }
}
