// Stand-in for NGUI's NGUIMath (NGUI can't be had here): written from the game's calls.
using UnityEngine;

/// <summary>
/// Small math helpers of the UI: frame-rate independent springs and wrapped indices.
/// </summary>

static public class NGUIMath
{
	/// <summary>
	/// Fraction of the remaining distance a spring of this strength covers in the time (0 to 1).
	/// </summary>

	static public float SpringLerp (float strength, float deltaTime)
	{
		if (deltaTime <= 0f) return 0f;
		return Mathf.Clamp01(1f - Mathf.Exp(-strength * deltaTime));
	}

	static public float SpringLerp (float from, float to, float strength, float deltaTime)
	{
		return Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	static public Vector2 SpringLerp (Vector2 from, Vector2 to, float strength, float deltaTime)
	{
		return Vector2.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	static public Quaternion SpringLerp (Quaternion from, Quaternion to, float strength, float deltaTime)
	{
		return Quaternion.Slerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>
	/// The index wrapped into 0..count-1 (negative indices count from the end); 0 if count is 0.
	/// </summary>

	static public int RepeatIndex (int val, int max)
	{
		if (max < 1) return 0;
		val %= max;
		if (val < 0) val += max;
		return val;
	}

	/// <summary>
	/// The angle wrapped into -180..180 degrees.
	/// </summary>

	static public float WrapAngle (float angle)
	{
		while (angle > 180f) angle -= 360f;
		while (angle < -180f) angle += 360f;
		return angle;
	}
}
