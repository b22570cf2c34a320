using UnityEngine;

/// <summary>
/// Target marker of an aimed skill. It follows the pointer over the world and snaps to the units its flags allow;
/// the skill that created it checks the spot through onUpdate and colors the marker to say whether it can be used there.
/// </summary>

public class GameTarget : MonoBehaviour
{
	/// <summary>
	/// What the target snaps to. Hostile alone keeps to the units hostile to the skill's unit, Friendly lets the friendly ones in too;
	/// Terrain and Node let the target rest on the ground (Terrain also snaps to the buildings standing on it,
	/// Node alone moves it onto the closest path node); Closest snaps from further away.
	/// </summary>

	[System.Flags]
	public enum Snapping
	{
		None = 0,
		Friendly = 1,
		Hostile = 2,
		Ship = 4,
		Building = 8,
		Boulder = 16,
		Fish = 32,
		Terrain = 64,
		Node = 128,
		Closest = 256,
		Unit = Ship | Building,
		HostileUnit = Hostile | Unit,
		CanBeTerrain = Terrain | Node,
		All = Unit | Boulder | Fish | CanBeTerrain,
	}

	public delegate void OnUpdate (GameTarget target);

	/// <summary>
	/// The active target marker, if any.
	/// </summary>

	static public GameTarget instance;

	public Snapping snapping = Snapping.All;

	/// <summary>
	/// Called every time the target moves, to validate the spot.
	/// </summary>

	public OnUpdate onUpdate;

	/// <summary>
	/// Layers the target can rest on.
	/// </summary>

	public int layerMask = -1;

	/// <summary>
	/// Marker color: green when the skill can be used, yellow or red when it can't.
	/// </summary>

	public Color color = Color.red;

	/// <summary>
	/// Radius of the marker.
	/// </summary>

	public float size = 1f;

	/// <summary>
	/// Skill that created the target.
	/// </summary>

	[System.NonSerialized] public GameSkill owner;

	[System.NonSerialized] Vector3 mPos;
	[System.NonSerialized] GameUnit mUnit;
	[System.NonSerialized] int mFrame = -1;
	[System.NonSerialized] bool mUpdating = false;

	/// <summary>
	/// Targeted position.
	/// </summary>

	public Vector3 position { get { Refresh(); return mPos; } set { mPos = value; } }

	/// <summary>
	/// Targeted unit, if the target snapped to one.
	/// </summary>

	public GameUnit unit { get { Refresh(); return mUnit; } }

	void OnEnable ()
	{
		instance = this;
		mUnit = null;
		mFrame = -1;
	}

	void OnDisable () { if (instance == this) instance = null; }

	void Update () { Refresh(); }

	/// <summary>
	/// Remove the target marker.
	/// </summary>

	public void DestroySelf ()
	{
		if (instance == this) instance = null;
		onUpdate = null;
		owner = null;
		Drararix.DynamicRoot.Destroy(gameObject);
	}

	/// <summary>
	/// Follow the pointer, once per frame: snap, then let the owner validate the spot.
	/// </summary>

	void Refresh ()
	{
		if (mUpdating || mFrame == Time.frameCount) return;
		mFrame = Time.frameCount;
		mUpdating = true;

		Vector3 pos = UICamera.lastWorldPosition;
		mUnit = FindUnit(pos);

		if (mUnit != null)
		{
			pos = mUnit.position;
		}
		else if ((snapping & Snapping.CanBeTerrain) == Snapping.Node)
		{
			PFNode node = GameTools.FindClosestValidNode(pos, float.MinValue, 0f, size + 4f);
			if (node != null) pos = node.pos;
		}

		mPos = pos;
		transform.position = pos;
		if (onUpdate != null) onUpdate(this);
		mUpdating = false;
	}

	/// <summary>
	/// Unit the target should snap to at the specified position, if any.
	/// </summary>

	GameUnit FindUnit (Vector3 pos)
	{
		bool ships = (snapping & Snapping.Ship) != 0;
		bool buildings = (snapping & (Snapping.Building | Snapping.Terrain)) != 0;
		bool boulders = (snapping & Snapping.Boulder) != 0;
		bool fish = (snapping & Snapping.Fish) != 0;
		if (!ships && !buildings && !boulders && !fish) return null;

		bool friendly = (snapping & Snapping.Friendly) != 0;
		bool hostile = (snapping & Snapping.Hostile) != 0;
		GameUnit self = (owner != null) ? owner.GetComponent<GameUnit>() : null;

		float radius = Mathf.Max(size, 2f);
		if ((snapping & Snapping.Closest) != 0) radius *= 3f;
		float best = radius * radius;
		GameUnit bestUnit = null;

		for (int i = 0; i < GameUnit.list.size; ++i)
		{
			GameUnit u = GameUnit.list[i];
			if (!u || u is GameTown) continue;

			bool match = (ships && u is GameShip && u.isActive) || (buildings && u is GameBuilding) ||
				(boulders && u.CompareTag("Boulder")) || (fish && u.CompareTag("Fish"));
			if (!match) continue;

			if (self != null && (friendly || hostile))
			{
				bool enemy = (u != self) && GameConfig.GetReaction(self, u) == GameConfig.Reaction.Hostile;
				if (hostile && !friendly && (!enemy || !u.canBeAttacked)) continue;
			}
			else if (hostile && u == self) continue;

			float dist = GameTools.GetFlatSqrDistance(u.position, pos);

			if (dist < best)
			{
				best = dist;
				bestUnit = u;
			}
		}
		return bestUnit;
	}
}
