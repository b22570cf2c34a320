/*
 * Moves the follow camera toward a ship target while the local player's ship is missing or
 * inactive. Two repeating timers choose that target: one snaps to the nearest valid target each
 * second, the other prefers the local ship, a chosen player or ship, or else roams to a random
 * point. Update eases the camera toward whichever target is current.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Camera controller mode that observes the specified target.
/// </summary>

public class GameObserver : MonoBehaviour
{
	public static bool isActive = false;

	public static GamePlayer player;
	public static GameShip ship;
	public static ShipCameraTarget target;

	[System.NonSerialized] ShipCameraTarget mLast;
	[System.NonSerialized] float mFactor;
	[System.NonSerialized] float mNextSwitch;
	[System.NonSerialized] Vector3 mFrom = Vector3.zero;

	void Start ()
	{
		InvokeRepeating("PeriodicSetValidTarget", 0.001f, 1);
		InvokeRepeating("PeriodicSwitchTarget", 1f, 1f);
	}

	void OnDestroy () { target = null; player = null; }

	void Update ()
	{
		if (ShipCameraTarget.current != null) target = ShipCameraTarget.current;

		if (target != null && shouldBeUsed)
		{
			// A new target resets the blend so the camera starts from where it is now instead of
			// jumping.
			if (target != mLast)
			{
				mLast = target;
				mFrom = FollowCameraTarget.position;
				mFactor = 0f;
			}

			// mFactor climbs from 0 toward 1, so the lerp below eases from mFrom to the target.
			mFactor = NGUIMath.SpringLerp(mFactor, 1f, 1f, Time.deltaTime);

			FollowCameraTarget.position = Vector3.Lerp(mFrom, target.transform.position, mFactor);

			ShipCameraTarget.target = target.ship;
		}
	}

	/// <summary>
	/// Pick the closest camera target.
	/// </summary>

	void PeriodicSetValidTarget ()
	{
		if (shouldBeUsed)
		{
			Vector3 pos = (target != null) ? target.transform.position : FollowCameraTarget.position;
			target = GetClosestTarget(pos);
		}
	}

	/// <summary>
	/// Switch to another camera target.
	/// </summary>

	void PeriodicSwitchTarget ()
	{
		float rt = Time.time;

		if (!shouldBeUsed)
		{
			// While the observer is idle, roaming is held off until 8 seconds after it becomes
			// active.
			mNextSwitch = rt + 8f;
		}
		else if (MyPlayer.ship != null)
		{
			target = ShipCameraTarget.Find(MyPlayer.ship);
		}
		else if (player)
		{
			target = ShipCameraTarget.Find(player.ship);
		}
		else if (ship)
		{
			target = ShipCameraTarget.Find(ship);
		}
		else if (mNextSwitch < rt)
		{
			// A ship still in combat keeps the camera and is checked again in 5 to 10 seconds.
			if (target != null && target.ship != null && target.ship.isInCombat)
			{
				mNextSwitch = rt + UnityEngine.Random.Range(5f, 10f);
			}
			else
			{
				Vector3 pos = new Vector3(UnityEngine.Random.Range(-127f, 127f),
					0f, UnityEngine.Random.Range(-127f, 127f));

				target = GetClosestTarget(pos);
				mNextSwitch = rt + UnityEngine.Random.Range(20f, 30f);
			}
		}
	}

	/// <summary>
	/// Find the closest camera target.
	/// </summary>

	static ShipCameraTarget GetClosestTarget (Vector3 pos)
	{
		ShipCameraTarget best = null;

		if (player != null && player.ship != null && player.ship.isActive)
		{
			best = ShipCameraTarget.Find(player.ship);
			if (best != null) return best;
		}

		// Targets whose scaled distance reaches 100000 are never chosen, and null is returned if
		// none is closer.
		float min = 100000f;

		for (int i = 0; i < ShipCameraTarget.list.size; ++i)
		{
			ShipCameraTarget target = ShipCameraTarget.list[i];

			if (target && target.ship && target.ship.isActive)
			{
				float val = GameTools.GetFlatDistance(pos, target.ship.position);

				// Fighting ships count as five times closer, so one 50 units away scores 10 and
				// beats an idle ship 20 away.
				if (target.ship.isInCombat && target.ship.enemiesNearby)
					val *= 0.2f;

				if (val < min)
				{
					min = val;
					best = target;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Whether the observer should be used.
	/// </summary>

	static bool shouldBeUsed { get { return MyPlayer.myShip == null || !MyPlayer.myShip.isActive; } }
}
