using UnityEngine;

/// <summary>
/// One fish or bird of a flock. It swims or flies toward its own waypoint near the flock's target,
/// turning with its damping and speeding up or braking toward its chosen speed.
/// </summary>

public class FlockChild : MonoBehaviour
{
	/// <summary>
	/// Flock this child belongs to (set by the flock when it creates the child).
	/// </summary>

	[System.NonSerialized] public Flock flock;

	[System.NonSerialized] Transform mTrans;
	[System.NonSerialized] Vector3 mWaypoint;
	[System.NonSerialized] float mSpeed = 0f;
	[System.NonSerialized] float mTargetSpeed = 0f;
	[System.NonSerialized] float mDamping = 1f;
	[System.NonSerialized] bool mVisible = true;

	void Start ()
	{
		mTrans = transform;
		mDamping = Random.Range(flock._minDamping, flock._maxDamping);
		mTrans.localScale = Vector3.one * Random.Range(flock._minScale, flock._maxScale);
		mTrans.position = flock.transform.position + RandomOffset();
		Wander();
	}

	/// <summary>
	/// Random offset within the flock's spawn sphere.
	/// </summary>

	Vector3 RandomOffset ()
	{
		Vector3 v = Random.insideUnitSphere;
		return new Vector3(v.x * flock._spawnSphere, v.y * flock._spawnSphereHeight, v.z * flock._spawnSphere);
	}

	/// <summary>
	/// Pick a new waypoint near the flock's target and a new speed.
	/// </summary>

	public void Wander ()
	{
		if (flock == null) return;
		mWaypoint = flock.targetPos + RandomOffset();
		mTargetSpeed = Random.Range(flock._minSpeed, flock._maxSpeed) * flock._schoolSpeed;
	}

	/// <summary>
	/// Show the child again.
	/// </summary>

	public void Activate () { SetVisible(true); }

	/// <summary>
	/// Hide the child; it stops moving until it's shown again.
	/// </summary>

	public void Deactivate () { SetVisible(false); }

	void SetVisible (bool visible)
	{
		mVisible = visible;
		Renderer ren = GetComponentInChildren<Renderer>();
		if (ren != null) ren.enabled = visible;
	}

	/// <summary>
	/// Move the child; called by the flock every frame while it's visible.
	/// </summary>

	public void FrameUpdate ()
	{
		if (!mVisible || mTrans == null) return;

		float delta = Time.deltaTime;
		Vector3 pos = mTrans.position;
		Vector3 dir = mWaypoint - pos;
		float dist = flock._waypointDistance;

		if (dir.sqrMagnitude < dist * dist)
		{
			if (flock._childTriggerPos) flock.RandomWander(true);
			else Wander();
			return;
		}

		// Accelerate or brake toward the chosen speed
		float rate = (mSpeed < mTargetSpeed) ? flock._acceleration : flock._brake;
		mSpeed = Mathf.MoveTowards(mSpeed, mTargetSpeed, rate * mTargetSpeed);

		// Turn toward the waypoint, then move forward
		Quaternion look = Quaternion.LookRotation(dir);
		mTrans.rotation = Quaternion.Slerp(mTrans.rotation, look, Mathf.Clamp01(mDamping * delta));
		mTrans.position = pos + mTrans.forward * (mSpeed * delta);
	}
}
