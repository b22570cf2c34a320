// Stand-in for NGUI's RealTime (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Time that runs whatever the time scale is (the engine's simulated real time).
/// </summary>

public class RealTime : MonoBehaviour
{
	/// <summary>
	/// Seconds since the start, not scaled.
	/// </summary>

	static public float time { get { return Time.realtimeSinceStartup; } }

	/// <summary>
	/// Seconds of the last frame, not scaled.
	/// </summary>

	static public float deltaTime { get { return Time.unscaledDeltaTime; } }
}
