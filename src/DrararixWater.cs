using UnityEngine;

/// <summary>
/// The water plane. Its quality follows the graphics settings; the water material is set by the terrain generation.
/// </summary>

public class DrararixWater : MonoBehaviour
{
	public enum Quality
	{
		Lowest,
		Low,
		Medium,
		High,
		Highest,
	}

	static public DrararixWater instance;

	/// <summary>
	/// Rendering quality of the water.
	/// </summary>

	public Quality quality = Quality.High;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }
}
