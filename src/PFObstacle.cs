using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Marks the pathfinding nodes under a moving object (such as a ship) as blocked, so that other paths go around it.
/// </summary>

public class PFObstacle : MonoBehaviour
{
	/// <summary>
	/// Radius of the blocked area around the object.
	/// </summary>

	public float radius = 2f;

	Transform mTrans;
	Pathfinding mPF;
	Vector3 mPos;
	bool mActive = true;
	bool mSuspended = false;
	List<PFNode> mBlocked = new List<PFNode>();

	/// <summary>
	/// Whether the obstacle blocks the nodes under it.
	/// </summary>

	public bool isActive
	{
		get
		{
			return mActive;
		}
		set
		{
			if (mActive != value)
			{
				mActive = value;
				lock (Pathfinding.mLock) { if (value) Mark(); else Unmark(); }
			}
		}
	}

	/// <summary>
	/// Temporarily stop blocking, such as while the owner's own path is being calculated.
	/// </summary>

	public void Deactivate ()
	{
		lock (Pathfinding.mLock)
		{
			mSuspended = true;
			Unmark();
		}
	}

	/// <summary>
	/// Resume blocking after Deactivate().
	/// </summary>

	public void Reactivate ()
	{
		lock (Pathfinding.mLock)
		{
			mSuspended = false;
			Mark();
		}
	}

	void Awake () { mTrans = transform; mPos = mTrans.position; }

	void OnDisable () { lock (Pathfinding.mLock) Unmark(); }

	/// <summary>
	/// Follow the object as it moves.
	/// </summary>

	void Update ()
	{
		Vector3 pos = mTrans.position;

		if (mPF != Pathfinding.instance || (pos - mPos).sqrMagnitude > 1f || (mBlocked.Count == 0 && mActive))
		{
			lock (Pathfinding.mLock)
			{
				Unmark();
				mPF = Pathfinding.instance;
				mPos = pos;
				Mark();
			}
		}
	}

	/// <summary>
	/// Block the nodes within the radius of the last known position.
	/// </summary>

	void Mark ()
	{
		if (!mActive || mSuspended || mPF == null || !mPF.isValid || mBlocked.Count != 0) return;

		PFNode center = mPF.GetClosestNode(mPos);
		if (center == null) return;

		int cells = Mathf.CeilToInt(radius / Mathf.Max(1, mPF.spacing));
		float sqr = radius * radius;

		for (int y = center.y - cells; y <= center.y + cells; ++y)
		{
			for (int x = center.x - cells; x <= center.x + cells; ++x)
			{
				PFNode node = mPF.GetNode(x, y);
				if (node == null) continue;

				float dx = node.pos.x - mPos.x;
				float dz = node.pos.z - mPos.z;

				if (node == center || dx * dx + dz * dz <= sqr)
				{
					++node.blockers;
					mBlocked.Add(node);
				}
			}
		}
	}

	/// <summary>
	/// Release all the nodes blocked by this obstacle.
	/// </summary>

	void Unmark ()
	{
		for (int i = 0; i < mBlocked.Count; ++i)
		{
			PFNode node = mBlocked[i];
			if (node.blockers > 0) --node.blockers;
		}
		mBlocked.Clear();
	}
}
