/*
 * Scatters fish prefabs over a square area centred on this object, placing at most one per grid
 * cell where the terrain height falls in a shallow band. Each fish is parented under a group
 * object for its cell. Repaint first removes earlier output through Clear, may swap the scene
 * skybox, reseeds the generator and walks the grid. AddChild creates or reuses a cell group
 * through a dictionary that exists only while Repaint runs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ambiance placement script.
/// </summary>

public class PlaceAmbiance : MonoBehaviour
{
	public Terrain terrain;
	public Transform root;
	public Vector2 size = new Vector2(230f, 230f);
	public float objectSize = 4f;
	public Material skybox;
	public int seed = 12345;
	public int gridSize = 20;
	public float variation = 4f;
	public GameObject[] fish;

	RandomGenerator mRandom;
	Dictionary<int, GameObject> mGroups;

	[ContextMenu("Clear")]
	public void Clear ()
	{
		Transform trans = (root == null) ? transform : root;

		bool editing = !Application.isPlaying;
		int childCount = trans.childCount;

		// Children are removed from the last index down, so destroying one at once in the editor
		// never shifts the indices still to be visited.
		while (childCount > 0)
		{
			Transform t = trans.GetChild(--childCount);

			// Destroy can't be used outside play mode, hence DestroyImmediate there.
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
		if (fish.Length < 1) return;
		Clear();
		if (skybox != null) RenderSettings.skybox = skybox;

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

			for (float y = 0; y < size.y; y += gridSize)
			{
				for (float x = 0; x < size.x; x += gridSize)
				{
					bool generated = false;

					for (float gy = mRandom.Range(gridSize); gy < gridSize && !generated; gy += objectSize)
					{
						for (float gx = mRandom.Range(gridSize); gx < gridSize; gx += objectSize)
						{
							Vector3 pt = pos;
							pt.x += x + gx + (variation * mRandom.GenerateRangeFloat());
							pt.z += y + gy + (variation * mRandom.GenerateRangeFloat());
							pt.y = terrain.SampleHeight(pt) + maxY;

							// Height is the terrain sample plus the terrain's origin y; only
							// heights from -5 to -1 get a fish, which is then set at -1.
							if (pt.y <= -1f && pt.y >= -5f)
							{
								pt.y = -1f;

								if (mRandom.value >= 0.95f)
								{
									int type = mRandom.Range(0, fish.Length);
									GameObject prefab = fish[type];
									if (prefab == null) continue;

									// Cell indices round the local offset: x 40 plus gx 13 with
									// gridSize 20 gives 53/20 = 2.65, so childX is 3 and its group
									// sits 60 units from pos.x.
									int childX = Mathf.RoundToInt((x + gx) / gridSize);
									int childY = Mathf.RoundToInt((y + gy) / gridSize);

									float childPX = pos.x + childX * gridSize;
									float childPZ = pos.z + childY * gridSize;

									GameObject ship = AddChild(prefab, childPX, childPZ, childX, childY);
									Transform st = ship.transform;
									st.position = pt;
									st.localScale = Vector3.one;
									generated = true;
									break;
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
}
