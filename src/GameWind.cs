using UnityEngine;
using TNet;

/// <summary>
/// The wind. It blows from a base direction that slowly swings back and forth, and at sea level it also varies
/// from place to place. It's computed from the server's time so that every player feels the same wind.
/// Without a GameWind in the scene the default settings apply.
/// </summary>

public class GameWind : MonoBehaviour
{
	static GameWind mInst;

	/// <summary>
	/// Direction the wind blows toward, in degrees around the Y axis (0 = +Z).
	/// </summary>

	public float angle = 45f;

	/// <summary>
	/// Average wind strength, 0 to 1.
	/// </summary>

	public float strength = 0.75f;

	/// <summary>
	/// How far the direction swings to each side of the base angle, in degrees.
	/// </summary>

	public float angleVariance = 30f;

	/// <summary>
	/// How much the strength changes to each side of the average.
	/// </summary>

	public float strengthVariance = 0.25f;

	/// <summary>
	/// Seconds it takes the wind to swing back and forth once.
	/// </summary>

	public float period = 240f;

	void Awake () { mInst = this; }

	/// <summary>
	/// Only the registered instance clears the static, so destroying a second GameWind leaves the
	/// active one in place.
	/// </summary>
	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Wind at the specified position: its flat direction and its strength (0 to 1). Atmospheric wind, felt higher up,
	/// doesn't vary from place to place.
	/// </summary>

	static public void GetAt (Vector3 pos, out Vector3 dir, out float power, bool atmospheric = false)
	{
		// These match the field defaults, so a scene without a GameWind gets the same wind as one
		// with an untouched GameWind.
		float a = 45f, s = 0.75f, av = 30f, sv = 0.25f, p = 240f;

		if (mInst != null)
		{
			a = mInst.angle;
			s = mInst.strength;
			av = mInst.angleVariance;
			sv = mInst.strengthVariance;
			// Clamped to at least 1 second, because a zero period would make the modulus zero and
			// the phase divide by zero.
			p = Mathf.Max(1f, mInst.period);
		}

		// Server time in seconds, wrapped to keep the float precise: every thirty periods (two hours at the default), a whole
		// number of cycles of every term below, so the wind doesn't jump
		float t = (float)(TNManager.serverTime % (long)(p * 30000f)) * 0.001f;
		// With p = 240 and t = 60 s, phase = 2π·60/240 = π/2, a quarter swing.
		float phase = t * (Mathf.PI * 2f) / p;

		if (atmospheric)
		{
			a += av * Mathf.Sin(phase);
		}
		else
		{
			a += av * Mathf.Sin(phase + pos.x * 0.01f) + av * 0.25f * Mathf.Sin(phase * 3f + pos.z * 0.02f);
			s += sv * Mathf.Sin(phase * 1.7f + pos.z * 0.015f);
		}

		dir = Quaternion.Euler(0f, a, 0f) * Vector3.forward;
		// Strength plus its variance can leave 0..1, so the result is clamped.
		power = Mathf.Clamp01(s);
	}
}
