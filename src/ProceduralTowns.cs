/*
 * Scans a square area of the pathfinding grid, centred on the grid's origin, for low, unobstructed
 * patches of land close to a reachable passable node, and stores each one as a TownSpot with a
 * facing angle and a set of building positions. DetermineSpots visits every node in that area and
 * hands it to AddSpot, which grows a small patch through the shared mOpen and mClosed lists and
 * empties both before returning. Terrain changes and town creation only set mRebuild, and
 * PlaceRandomTowns and FindClosest rescan before they read the list. PlaceRandomTowns draws spots
 * at random to create towns for each faction.
 */
using UnityEngine;
using TNet;

public class ProceduralTowns : MonoBehaviour
{
	/// <summary>
	/// pos is the patch centre with y flattened to 0, angle is the yaw from that centre toward
	/// seaNode, and spots holds the positions of the extra patch cells.
	/// </summary>
	public class TownSpot
	{
		public Vector3 pos;
		public float angle;
		public PFNode seaNode;
		public List<Vector3> spots = new List<Vector3>();
	}

	public static ProceduralTowns instance;

	public Vector2 size = new Vector2(256f, 256f);
	public LayerMask sphereCheckLayers = (LayerMask)1;
	public List<TownSpot> spots = new List<TownSpot>();

	/// <summary>
	/// Marks the cached spots as stale; PlaceRandomTowns and FindClosest call DetermineSpots first
	/// when it is set.
	/// </summary>
	bool mRebuild;

	/// <summary>
	/// Both lists hold packed grid coordinates as x | (y &lt;&lt; 16), so node (3, 5) becomes 5 *
	/// 65536 + 3 = 327683; decoding masks each half with 0xFFFF.
	/// </summary>
	List<int> mOpen = new List<int>();
	List<int> mClosed = new List<int>();

	/// <summary>
	/// Prefab name to use. Set based on the climate.
	/// </summary>

	public string prefabName
	{
		get
		{
			var climate = GameWorld.regionalClimate;

			switch (climate)
			{
				case ZoneData.Climate.Arctic:		return "Towns/Nordic";
				case ZoneData.Climate.Boreal:		return "Towns/Nordic";
				case ZoneData.Climate.Subarctic:	return "Towns/European";

				case ZoneData.Climate.Maritime:
				{
					// Maritime regions with region.x above 5 use the Asian style, and a null
					// region falls back to European.
					return (GameWorld.region != null && GameWorld.region.x > 5) ? "Towns/Asian" : "Towns/European";
				}

				case ZoneData.Climate.Mediterranean:	return "Towns/Asian";

				case ZoneData.Climate.Subtropical:
				{
					return (GameWorld.region != null && GameWorld.region.x < 3) ? "Towns/Asian" : "Towns/Tropical";
				}

				case ZoneData.Climate.Monsoon:			return "Towns/Tropical";
				case ZoneData.Climate.Savanna:			return "Towns/Middle Eastern";
				case ZoneData.Climate.Arid:				return "Towns/Middle Eastern";
				default: return "Towns/European";
			}
		}
	}

	void Awake ()
	{
		instance = this;
		ZoneCreator.onTerrainModified += InvalidateSpots;
	}

	void OnDestroy ()
	{
		ZoneCreator.onTerrainModified -= InvalidateSpots;
		instance = null;
	}

	/// <summary>
	/// Static so it can be subscribed to the terrain event; it flags this instance and forwards to
	/// every existing GameTown.
	/// </summary>
	static public void InvalidateSpots ()
	{
		if (instance != null) instance.mRebuild = true;

		if (GameTown.list.size > 0)
		{
			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown.list[i].InvalidateSpots();
			}
		}
	}

	[ContextMenu("Determine Spots")]
	public void DetermineSpots ()
	{
		mRebuild = false;
		spots.Clear();

		// Every height and passability check reads from the pathfinding grid, so it is generated
		// here if it is not valid.
		if (!Pathfinding.instance.isValid) Pathfinding.instance.Generate(false);

		Vector3 pos = Pathfinding.instance.transform.position;
		transform.position = pos;

		int w = Mathf.RoundToInt(size.x);
		int h = Mathf.RoundToInt(size.y);

		// min and max are the grid corners of a size.x by size.y rectangle around the origin, and
		// the loops stop before the max row and column; the default 256 by 256 covers 128 units on
		// each side.
		PFNode min = Pathfinding.instance.GetClosestNode(pos.x - w * 0.5f, pos.z - h * 0.5f);
		PFNode max = Pathfinding.instance.GetClosestNode(pos.x + w * 0.5f, pos.z + h * 0.5f);

		int maxX = max.x;
		int maxY = max.y;

		for (int y = min.y; y < maxY; ++y)
		{
			for (int x = min.x; x < maxX; ++x)
			{
				var node = Pathfinding.instance.GetNode(x, y);
				if (GameTown.IsCloseToTown(node.pos)) continue;
				AddSpot(node);
			}
		}
	}

	void AddSpot (PFNode node)
	{
		// CheckSpot returns 0 for usable land, -1 for land that is too low or blocked, and 1 for a
		// missing or too-high node; the centre must be usable between heights 0.1 and 1.5.
		if (CheckSpot(node.x, node.y, 0.1f, 1.5f) != 0) return;

		int n0 = CheckSpot(node.x - 1, node.y, 0.1f, 2.5f);
		int n1 = CheckSpot(node.x + 1, node.y, 0.1f, 2.5f);
		int n2 = CheckSpot(node.x, node.y - 1, 0.1f, 2.5f);
		int n3 = CheckSpot(node.x, node.y + 1, 0.1f, 2.5f);

		// Any neighbour above 2.5 or off the grid rejects the centre, while a -1 neighbour is
		// allowed but not queued.
		if (n0 > 0 || n2 > 0 || n3 > 0 || n1 > 0) return;

		// The nearest passable node becomes the sea node; it must differ from the centre, be
		// reachable and lie within an estimate of 24.
		var start = Pathfinding.instance.FindClosestPassableNode(node.pos, float.MinValue, -1f, true, false, true);

		if (start == null || start == node || !start.isReachable) return;
		if (Pathfinding.GetEstimate(node.x, node.y, start.x, start.y) > 24) return;

		mClosed.Add((node.y << 16) | node.x);

		if (n0 == 0) mOpen.Add((node.x - 1) | (node.y << 16));
		if (n1 == 0) mOpen.Add((node.x + 1) | (node.y << 16));
		if (n2 == 0) mOpen.Add(node.x | ((node.y - 1) << 16));
		if (n3 == 0) mOpen.Add(node.x | ((node.y + 1) << 16));

		// Cells are taken from the front of mOpen, so the patch grows outward in rings; the loop
		// ends once mClosed holds 11 cells, after 1000 steps, or when nothing is left to take.
		for (int i = 0; i < 1000 && mOpen.size > 0 && mClosed.size < 11; ++i)
		{
			int index = mOpen[0];
			mOpen.RemoveAt(0);
			mClosed.Add(index);
			AddNeighbors(index, 0.1f, 2.5f);
		}

		// A spot needs at least four cells, the centre plus three more.
		if (mClosed.size > 3)
		{
			var ts = new TownSpot();
			ts.seaNode = start;
			ts.pos = node.pos;
			ts.pos.y = 0f;

			var dir = start.pos - node.pos;
			dir.y = 0f;
			dir.Normalize();

			ts.angle = Quaternion.LookRotation(dir).eulerAngles.y;

			// First one is redundant so we skip it

			for (int i = 1; i < mClosed.size; ++i)
			{
				int index = mClosed[i];
				int x = index & 0xFFFF;
				int y = (index >> 16) & 0xFFFF;
				var node2 = Pathfinding.instance.GetNode(x, y);
				ts.spots.Add(node2.pos);
			}
			spots.Add(ts);
		}

		// Both scratch lists are emptied here so the next AddSpot call starts from nothing.
		mClosed.Clear();
		mOpen.Clear();
	}

	void AddNeighbors (int index, float minHeight, float maxHeight)
	{
		int x = index & 0xFFFF;
		int y = (index >> 16) & 0xFFFF;

		AddNode(x - 1, y, minHeight, maxHeight);
		AddNode(x + 1, y, minHeight, maxHeight);
		AddNode(x, y - 1, minHeight, maxHeight);
		AddNode(x, y + 1, minHeight, maxHeight);
	}

	/// <summary>
	/// Cells that are already queued or visited are skipped, so each one is checked at most once
	/// per patch; both Contains calls are linear scans.
	/// </summary>
	void AddNode (int x, int y, float minHeight, float maxHeight)
	{
		int index = x | (y << 16);
		if (mOpen.Contains(index)) return;
		if (mClosed.Contains(index)) return;

		if (CheckSpot(x, y, minHeight, maxHeight) == 0)
		{
			mOpen.Add(index);
		}
	}

	int CheckSpot (int x, int y, float minHeight, float maxHeight)
	{
		var node = Pathfinding.instance.GetNode(x, y);
		if (node == null) return 1;
		if (node.pos.y < minHeight) return -1;
		if (node.pos.y > maxHeight) return 1;
		// A 1-unit sphere on sphereCheckLayers, or any building within 6 units on the flat plane
		// (squared distance below 36), marks the cell as blocked.
		if (Physics.CheckSphere(node.pos, 1f, (int)sphereCheckLayers)) return -1;

		Vector3 pos = new Vector3(node.pos.x, 0f, node.pos.z);

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			Vector3 v = GameBuilding.list[i].position;
			v.y = 0f;
			float f = (pos - v).sqrMagnitude;
			if (f < 6 * 6) return -1;
		}
		return 0;
	}

	public void PlaceRandomTowns (int seed, byte[] townsPerFaction, List<Vector3> towns, List<int> factions)
	{
		// fids expands the counts into one faction ID per town, starting with the last faction;
		// for {2, 1} it becomes [1, 0, 0].
		var fids = new List<int>();
		int fCount = townsPerFaction.Length;

		while (fCount > 0)
		{
			--fCount;
			int townCount = townsPerFaction[fCount];

			for (int i = 0; i < townCount; ++i)
			{
				fids.Add(fCount);
			}
		}

		if (fids.Count == 0) return;
		if (mRebuild) DetermineSpots();

		// rand picks spots and rand2 picks town sizes, and both come from the same seed, so the
		// same seed and spot list give the same towns.
		var rand = new RandomGenerator((uint)seed);
		var rand2 = new RandomGenerator((uint)(seed + 46253));
		int maxTowns = fids.size;
		int tried = 0;

		// i counts spots rejected in a row and goes back to 0 after each success, so ten
		// rejections in a row end the loop; every drawn spot is removed whether it is used or not,
		// and tried indexes fids.
		for (int i = 0; i < 10 && tried < maxTowns && spots.size > 0; )
		{
			int index = rand.Range(spots.size);
			var spot = spots.buffer[index];
			spots.RemoveAt(index);

			bool valid = true;
			float minDist = GameTown.minimumPlacementDistance;
			minDist *= minDist;

			for (int j = 0; j < towns.size; ++j)
			{
				float dist = GameTools.GetFlatSqrDistance(towns[j], spot.pos);

				if (dist < minDist)
				{
					valid = false;
					break;
				}
			}

			if (valid)
			{
				mRebuild = true;

				int fIndex = fids[tried];

				int min, max;

				// Faction 0 draws a size between max / 2 (at least 1) and its town count, so a
				// count of 5 gives a range of 2 to 5; any other faction with 3 towns gets 1 to 1 +
				// round(0.75) = 2.
				if (fIndex == 0)
				{
					max = (townsPerFaction[fIndex]);
					min = Mathf.Max(1, max / 2);
				}
				else
				{
					max = 1 + Mathf.RoundToInt(townsPerFaction[fIndex] / 4f);
					min = 1;
				}

				GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), fIndex, null, rand2.Range(min, max + 1), null);
				factions.Add(fIndex);
				towns.Add(spot.pos);
				i = 0;
				++tried;
			}
			else
			{
				++i;
			}
		}
	}

	/// <summary>
	/// Compares full 3D squared distances and returns null when there are no spots.
	/// </summary>
	public TownSpot FindClosest (Vector3 pos)
	{
		if (mRebuild) DetermineSpots();

		float closest = float.MaxValue;
		TownSpot sp = null;

		for (int i = 0; i < spots.size; ++i)
		{
			var s = spots[i];
			float sqDist = (pos - s.pos).sqrMagnitude;

			if (sqDist < closest)
			{
				closest = sqDist;
				sp = s;
			}
		}
		return sp;
	}

	/// <summary>
	/// Creates a size-1 town owned by the local player's name and marks the spot list for
	/// rebuilding.
	/// </summary>
	public void Create (TownSpot spot, int factionID, string name)
	{
		GameTown.Create(prefabName, spot.pos, spot.angle, spot.spots.ToArray(), factionID, name, 1, TNManager.playerName);
		mRebuild = true;
	}

	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0f, size.y));
	}

	void OnDrawGizmosSelected ()
	{
		// Each spot draws a red cube at its centre and a cyan cube at its sea node.
		Vector3 a = Vector3.one;
		Gizmos.matrix = Matrix4x4.identity;

		for (int i = 0; i < spots.size; ++i)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawCube(spots[i].pos, a);
			Gizmos.color = Color.cyan;
			Gizmos.DrawCube(spots[i].seaNode.pos, a);
		}
	}
}
