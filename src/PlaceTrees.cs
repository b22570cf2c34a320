using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places trees on the land above the shore, away from steep slopes and from the invalidated areas (towns, buildings,
/// cleared sand). Trees inside an area invalidated later are removed.
/// </summary>

public class PlaceTrees : MonoBehaviour
{
	/// <summary>
	/// Area where trees may not stand.
	/// </summary>

	public class Invalidator
	{
		public Vector3 center;
		public float radiusSqr;
	}

	static public PlaceTrees instance;

	/// <summary>
	/// Areas where trees may not stand.
	/// </summary>

	static public List<Invalidator> invalidators = new List<Invalidator>();

	public Terrain terrain;
	public Transform root;
	public Vector2 size = new Vector2(230f, 230f);
	public int seed = 12345;
	public float spacing = 5f;
	public float variation = 2f;
	[Range(0f, 1f)] public float density = 0.5f;
	public float minHeight = 0.75f;
	public float maxHeight = 8f;
	public float maxSlope = 30f;
	public GameObject[] trees;

	void Awake () { instance = this; }

	void OnDestroy () { if (instance == this) instance = null; }

	/// <summary>
	/// Remove every tree.
	/// </summary>

	[ContextMenu("Clear")]
	public void Clear ()
	{
		Transform trans = (root == null) ? transform : root;
		for (int i = trans.childCount; i > 0; ) Destroy(trans.GetChild(--i).gameObject);
	}

	/// <summary>
	/// Place the trees anew.
	/// </summary>

	[ContextMenu("Place")]
	public void Repaint ()
	{
		if (trees == null || trees.Length < 1) return;
		Clear();

		if (terrain == null) terrain = Terrain.activeTerrain;
		if (terrain == null) return;

		RandomGenerator rand = new RandomGenerator();
		rand.SetSeed((uint)seed);

		GameObject parent = (root == null) ? gameObject : root.gameObject;
		TerrainData td = terrain.terrainData;
		Vector3 tp = terrain.GetPosition();
		Vector3 ts = td.size;
		Vector3 start = transform.position;
		start.x -= size.x * 0.5f;
		start.z -= size.y * 0.5f;

		for (float y = 0f; y < size.y; y += spacing)
		{
			for (float x = 0f; x < size.x; x += spacing)
			{
				Vector3 pt = start;
				pt.x += x + variation * rand.GenerateRangeFloat();
				pt.z += y + variation * rand.GenerateRangeFloat();
				float chance = rand.GenerateFloat();
				float angle = rand.GenerateFloat() * 360f;
				int type = rand.Range(0, trees.Length);

				if (chance > density) continue;
				pt.y = terrain.SampleHeight(pt) + tp.y;
				if (pt.y < minHeight || pt.y > maxHeight || IsInvalid(pt)) continue;
				if (td.GetSteepness((pt.x - tp.x) / ts.x, (pt.z - tp.z) / ts.z) > maxSlope) continue;
				if (trees[type] == null) continue;

				Transform t = NGUITools.AddChild(parent, trees[type]).transform;
				t.position = pt;
				t.rotation = Quaternion.Euler(0f, angle, 0f);
			}
		}
	}

	/// <summary>
	/// Whether the position lies within an invalidated area.
	/// </summary>

	static bool IsInvalid (Vector3 pos)
	{
		for (int i = 0; i < invalidators.Count; ++i)
		{
			Invalidator inv = invalidators[i];
			float dx = pos.x - inv.center.x, dz = pos.z - inv.center.z;
			if (dx * dx + dz * dz < inv.radiusSqr) return true;
		}
		return false;
	}

	/// <summary>
	/// Remove the trees within the specified distance of the position.
	/// </summary>

	static public void Invalidate (Vector3 pos, float radius)
	{
		if (instance == null) return;
		Transform trans = (instance.root == null) ? instance.transform : instance.root;
		float sqr = radius * radius;

		for (int i = trans.childCount; i > 0; )
		{
			Transform t = trans.GetChild(--i);
			Vector3 p = t.position;
			float dx = p.x - pos.x, dz = p.z - pos.z;
			if (dx * dx + dz * dz < sqr) Destroy(t.gameObject);
		}
	}
}
