using UnityEngine;
using TNet;

/// <summary>
/// Some trees simply do not look good in certain areas. This script marks an invalidation zone.
/// </summary>

public class TreeInvalidator : UnityEngine.MonoBehaviour
{
	static public List<TreeInvalidator> list = new List<TreeInvalidator>();
	PlaceTrees.Invalidator mInv;

	public float radius = 3f;

	bool mStarted = false;

	/// <summary>
	/// Mark the script as started and register the invalidation zone.
	/// </summary>

	void Start ()
	{
		mStarted = true;
		// The first OnEnable runs before Start, so the zone is only registered from here.
		OnEnable();
	}

	/// <summary>
	/// Called when the script becomes enabled.
	/// </summary>

	void OnEnable ()
	{
		if (!list.Contains(this)) list.Add(this);

		if (mStarted && mInv == null)
		{
			mInv = new PlaceTrees.Invalidator();
			mInv.center = transform.position;
			mInv.radiusSqr = radius * radius;
			PlaceTrees.invalidators.Add(mInv);
			PlaceTrees.Invalidate(mInv.center, radius);
		}
	}

	/// <summary>
	/// Called when the script becomes disabled.
	/// </summary>

	void OnDisable ()
	{
		list.Remove(this);

		if (mInv != null)
		{
			PlaceTrees.invalidators.Remove(mInv);
			// Clearing this lets re-enabling register a fresh zone at the current position.
			mInv = null;
		}
	}
}
