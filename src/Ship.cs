using UnityEngine;

/// <summary>
/// A vehicle floating on water: it docks at towns, rocks with the waves and the wind, and slows down in the water.
/// </summary>

public abstract class Ship : Vehicle
{
	/// <summary>
	/// Town the ship is currently docked at, if any.
	/// </summary>

	[System.NonSerialized] public GameTown dockedTown;

	/// <summary>
	/// Transform marking the ship's center of mass. Moving it tilts the ship.
	/// </summary>

	public Transform centerOfMass;

	/// <summary>
	/// How strongly the waves and the wind tilt the ship.
	/// </summary>

	public float windTiltStrength = 1f;

	/// <summary>
	/// Water drag by relative speed (0 = full speed ahead, 0.5 = stopped, 1 = full speed in reverse),
	/// and the extra drag that slows down a destroyed ship.
	/// </summary>

	public AnimationCurve velocityDragCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.5f));
	public float destroyedVelDrag = 1f;
	public float destroyedAngDrag = 1f;

	// Resting position of the center of mass, and the phases of the two rocking motions
	protected Vector3 mCenter;
	protected float mTime0 = 0f;
	protected float mTime1 = 0f;

	/// <summary>
	/// Find the center of mass.
	/// </summary>

	protected override void Awake ()
	{
		base.Awake();

		if (centerOfMass == null)
		{
			centerOfMass = new GameObject("Center of Mass").transform;
			centerOfMass.parent = mTrans;
			centerOfMass.localPosition = Vector3.zero;
			centerOfMass.localRotation = Quaternion.identity;
		}
		mCenter = centerOfMass.localPosition;
		mTime0 = Random.Range(0f, 6.283f);
		mTime1 = Random.Range(0f, 6.283f);
	}

	/// <summary>
	/// Advance the rocking motions.
	/// </summary>

	protected void AdvanceTime (float delta)
	{
		mTime0 += delta * 1.3f;
		mTime1 += delta * 0.7f;
	}

	/// <summary>
	/// Find a random spot in deep, reachable water where a ship can appear, facing a random direction.
	/// Spots away from other ships are preferred.
	/// </summary>

	static public bool GetRandomSpawnPosition (out Vector3 pos, out float angle)
	{
		pos = Vector3.zero;
		angle = Random.Range(0f, 360f);
		if (Pathfinding.instance == null || !Pathfinding.instance.isValid) return false;

		bool found = false;

		for (int i = 0; i < 10; ++i)
		{
			Vector3 pt = new Vector3(Random.Range(-100f, 100f), 0f, Random.Range(-100f, 100f));
			PFNode node = Pathfinding.instance.FindClosestValidNode(pt, float.MinValue, -3f, true, true, false);
			if (node == null) continue;

			pos = node.pos;
			pos.y = 0f;
			found = true;
			bool crowded = false;

			for (int b = 0; b < GameShip.list.size; ++b)
			{
				GameShip ship = GameShip.list[b];
				if (ship != null && GameTools.GetFlatSqrDistance(ship.position, pos) < 400f) { crowded = true; break; }
			}
			if (!crowded) return true;
		}
		return found;
	}
}
