/*
 * Scatters shipwreck prefabs over a square area centred on this object, at most one per grid cell.
 * A wreck goes only on terrain below maxHeight whose slope passes a random test and, when a layer
 * mask is set, whose spot is free of colliders. Each wreck is tilted to the terrain normal, spun
 * by a random angle and parented under a group for its cell. A gizmo outlines the area.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places shipwreck prefabs on the submerged parts of the terrain.
/// </summary>

public class PlaceShipWrecks : MonoBehaviour
{
	public Terrain terrain;
	public Transform root;
	public Vector2 size = new Vector2(230f, 230f);
	public float shipSize = 4f;
	public int seed = 12345;
	public int gridSize = 20;
	public float variation = 4f;
	public float maxHeight = -0.5f;
	public LayerMask layerMask = 0;
	public GameObject[] shipWrecks;

	public bool clearNow = false;
	public bool placeNow = false;

	RandomGenerator mRandom;
	Dictionary<int, GameObject> mGroups;

	void Awake () { enabled = false; }

	[ContextMenu("Clear")]
	public void Clear ()
	{
		Transform trans = (root == null) ? transform : root;

		bool editing = !Application.isPlaying;
		int childCount = trans.childCount;

		while (childCount > 0)
		{
			Transform t = trans.GetChild(--childCount);

			if (editing)
			{
				DestroyImmediate(t.gameObject);
			}
			else
			{
				Destroy(t.gameObject);
			}
		}
	}

	[ContextMenu("Place")]
	public void Repaint ()
	{
		if (shipWrecks.Length < 1) return;
		Clear();

		if (size.x > 0f && size.y > 0f)
		{
			mGroups = new Dictionary<int, GameObject>();
			if (mRandom == null) mRandom = new RandomGenerator();
			mRandom.SetSeed((uint)seed);

			if (terrain == null) terrain = Terrain.activeTerrain;
			float maxY = terrain.transform.position.y;
			Vector3 pos = transform.position;
			pos.x -= size.x * 0.5f;
			pos.z -= size.y * 0.5f;
			float halfSize = shipSize * 0.5f;

			var td = terrain.terrainData;
			var vp = terrain.GetPosition();
			var vs = td.size;

			for (float y = 0; y < size.y; y += gridSize)
			{
				for (float x = 0; x < size.x; x += gridSize)
				{
					bool generated = false;

					// Once a wreck is placed, the inner loop breaks and this loop stops, so a cell
					// gets at most one; a null prefab only moves on to the next gx.
					for (float gy = mRandom.Range(gridSize); gy < gridSize && !generated; gy += shipSize)
					{
						for (float gx = mRandom.Range(gridSize); gx < gridSize; gx += shipSize)
						{
							Vector3 pt = pos;
							pt.x += x + gx + (variation * mRandom.GenerateRangeFloat());
							pt.z += y + gy + (variation * mRandom.GenerateRangeFloat());
							pt.y = terrain.SampleHeight(pt) + maxY;

							if (pt.y <= maxHeight)
							{
								float a = mRandom.GenerateFloat();
								float r = mRandom.GenerateFloat() * 360f;

								// The position is scaled to 0..1 across the terrain for
								// GetInterpolatedNormal: a terrain starting at x -100 with width
								// 200 puts pt.x 0 at 0.5.
								float ix = (pt.x - vp.x) / vs.x;
								float iz = (pt.z - vp.z) / vs.z;
								var dir = td.GetInterpolatedNormal(ix, iz);

								if (Vector3.Angle(dir, Vector3.up) > 60f) continue;
								
								// min = 1 - (1 - clamp(angle/35))^4, so 0 degrees gives 0, 17.5
								// gives 0.9375, and 35 to 60 give 1; the point is kept only when a
								// is at most min.
								float min = 1f - Mathf.Clamp01(Vector3.Angle(dir, Vector3.up) / 35f);
								min = min * min; min = min * min; min = 1f - min;
								
								if (a > min) continue;

								if (mRandom.value >= 0.95f)
								{
									// A zero mask skips the overlap test; otherwise a sphere of
									// radius shipSize/2 at the point must touch no collider on the
									// masked layers.
									if (layerMask == 0 || !Physics.CheckSphere(pt, halfSize, layerMask))
									{
										int type = mRandom.Range(0, shipWrecks.Length);
										var prefab = shipWrecks[type];
										if (prefab == null) continue;

										int childX = Mathf.RoundToInt((x + gx) / gridSize);
										int childY = Mathf.RoundToInt((y + gy) / gridSize);

										float childPX = pos.x + childX * gridSize;
										float childPZ = pos.z + childY * gridSize;

										GameObject ship = AddChild(prefab, childPX, childPZ, childX, childY);
										Transform st = ship.transform;
										st.position = pt;
										st.localScale = Vector3.one;
										// The wreck's up axis follows the terrain normal, then it
										// turns r degrees about that local up axis.
										st.up = dir;
										st.Rotate(Vector3.up, r);
										generated = true;
										break;
									}
								}
							}
						}
					}
				}
			}

			mGroups.Clear();
			mGroups = null;
		}
	}

	GameObject AddChild (GameObject prefab, float fx, float fy, int cx, int cy)
	{
		// The key puts cy above bit 12, so cx 3 and cy 2 give 2*4096 + 3 = 8195.
		int key = (cy << 12 | cx);
		GameObject group = null;

		if (!mGroups.TryGetValue(key, out group))
		{
			group = NGUITools.AddChild((root != null) ? root.gameObject : gameObject);
			group.name = cx + " " + cy;
			group.transform.position = new Vector3(fx, 0f, fy);
			mGroups.Add(key, group);
		}
		return NGUITools.AddChild(group, prefab);
	}

	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color(0.3f, 0.2f, 0.0f);
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0f, size.y));
	}
}
