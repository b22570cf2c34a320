/*
 * Fire-control helper for a unit's gun. It combines static ballistic formulas that assume constant
 * gravity and no air resistance with two timers. Aim schedules a fire time, and canFire becomes
 * true once that time passes. Fire with resetCooldown clears it and starts a randomized recharge
 * that gates canAim.
 */
using UnityEngine;

/// <summary>
/// Additional class attached to units that use guns.
/// This class provides their basic logic, the output of which is used inside the unit's Attack() function.
/// </summary>

public class Cannon
{
	public GameUnit unit;
	public Transform trans;

	float mFireTime = 0f;
	float mRechargeTime = 0f;
	public float maxYaw = 25f;

	public bool canAim { get { return mRechargeTime < Time.time; } }
	/// <summary>
	/// A zero fire time means no Aim call is pending.
	/// </summary>
	public bool canFire { get { return mFireTime != 0f && mFireTime < Time.time; } }

	public static float CalculateMaxRange (float velocity, float pitch)
	{
		// Flat-ground range, v² sin(2θ) / g. For example, v 20 at 45° with g 9.81 gives about
		// 40.8.
		return velocity * velocity * Mathf.Sin(2f * pitch * Mathf.Deg2Rad) / -Physics.gravity.y;
	}

	public static float CalculateMaxRange (float velocity, float pitch, float height)
	{
		pitch *= Mathf.Deg2Rad;
		float gravity = -Physics.gravity.y;
		float range = (velocity * Mathf.Cos(pitch)) / gravity;
		float vs = velocity * Mathf.Sin(pitch);
		// Height is the landing height relative to launch. A negative height lengthens the range.
		// When the height is out of reach, the clamp to 0 leaves only the vs term.
		range *= (vs + Mathf.Sqrt(Mathf.Max(0f, vs * vs - 2f * gravity * height)));
		return range;
	}

	public static Vector3 CalculateMortarVelocity (Vector3 muzzlePos, Vector3 targetPos, float time)
	{
		// Flight time is fixed, and both velocity components are solved from it. The target must
		// have a nonzero horizontal distance. For example, dx 30, dy 0, time 2 and gravity -9.81
		// give vz 15 and vy 9.81.
		Vector3 dir = targetPos - muzzlePos;
		float dy = dir.y;
		dir.y = 0f;
		float dx = dir.magnitude;
		dir *= 1f / dx;

		// Horizontal velocity
		float vz = dx / time;

		// Gravity
		float gravity = Physics.gravity.y;

		// Vertical shift must be compensated as well
		float vy = (dy / time) - 0.5f * gravity * time;

		// Final velocity
		Quaternion rot = Quaternion.LookRotation(dir);
		return rot * new Vector3(0f, vy, vz);
	}

	public static Vector3 CalculateBulletVelocity (Vector3 muzzlePos, Vector3 targetPos, float horizontalVelocity)
	{
		Vector3 dir = targetPos - muzzlePos;
		float dy = dir.y;
		dir.y = 0f;
		float dx = dir.magnitude;
		dir *= 1f / dx;

		// Time remains unchanged
		float time = dx / horizontalVelocity;

		// Gravity
		float gravity = Physics.gravity.y;

		// Vertical shift must be compensated as well
		float vy = (dy / time) - 0.5f * gravity * time;

		// Final velocity
		Quaternion rot = Quaternion.LookRotation(dir);
		return rot * new Vector3(0f, vy, horizontalVelocity);
	}

	public static float CalculatePitch (float velocity, float dx, float dy)
	{
		// Solves the vertical speed the same way as CalculateBulletVelocity, then turns it into an
		// elevation angle against the horizontal speed.
		float time = dx / velocity;
		float vy = (dy / time) - 0.5f * Physics.gravity.y * time;
		return Mathf.Atan(vy / velocity) * Mathf.Rad2Deg;
	}

	public void Reset ()
	{
		mFireTime = 0f;
		mRechargeTime = 0f;
	}

	public void Aim (float delay)
	{
		mFireTime = Time.time + delay;
	}

	public bool CanFireAt (Vector3 targetPos)
	{
		Vector3 dir = targetPos - trans.position;
		dir.y = 0f;
		float dist = dir.magnitude;

		// Targets within one unit horizontally are refused before the direction is normalized.
		if (dist < 1f) return false;
		dir *= 1f / dist;

		Vector3 rot = trans.rotation * Vector3.forward;
		rot.y = 0f;
		rot.Normalize();

		return Vector3.Angle(dir, rot) < maxYaw;
	}

	public Vector3 Fire (Vector3 targetPos, float baseVelocity, float baseDeviation, float baseRecharge, bool resetCooldown)
	{
		Vector3 dir = targetPos - trans.position;
		float dy = dir.y;
		dir.y = 0f;
		float dx = dir.magnitude;
		dir *= 1f / dx;

		// Account for wind
		Vector3 windDir;
		float windAmount;
		GameWind.GetAt(unit.position, out windDir, out windAmount);
		// A tailwind speeds the shot and a headwind slows it, by up to 10% per unit of wind
		// amount.
		baseVelocity *= 1f + 0.1f * Vector3.Dot(dir, windDir) * windAmount;

		float pitch = CalculatePitch(baseVelocity, dx, dy);

		if (resetCooldown)
		{
			mRechargeTime = Time.time + baseRecharge * Random.Range(0.85f, 1.15f);
			mFireTime = 0f;
		}

		float yaw = 0f;
		float pitchOffset = 0f;

		if (baseDeviation > 0f)
		{
			// The pitch offset is never positive. Because it is added to the negated pitch, spread
			// can only raise the shot, while the yaw spreads both ways.
			pitchOffset = Random.Range(-baseDeviation * 0.4f, 0f);
			yaw = Random.Range(-baseDeviation, baseDeviation);
		}

		return Quaternion.LookRotation(dir) * Quaternion.Euler(-pitch + pitchOffset, yaw, 0f) * (Vector3.forward * baseVelocity);
	}
}
