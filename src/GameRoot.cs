using UnityEngine;

/// <summary>
/// Root object of the zone's game objects (towns, buildings and the like). Unlike the dynamic root, it belongs to the
/// scene and goes away with it. It's created on first use if the scene doesn't have one.
/// </summary>

public class GameRoot : MonoBehaviour
{
	static GameRoot mInst;

	/// <summary>
	/// The zone's game root.
	/// </summary>

	static public GameRoot instance
	{
		get
		{
			if (mInst == null) mInst = new GameObject("Game Root").AddComponent<GameRoot>();
			return mInst;
		}
	}

	void Awake () { if (mInst == null) mInst = this; }

	void OnDestroy () { if (mInst == this) mInst = null; }

	/// <summary>
	/// Instantiate the prefab under the game root.
	/// </summary>

	static public GameObject AddChild (GameObject prefab)
	{
		Transform t = prefab.transform;
		return AddChild(prefab, t.position, t.rotation);
	}

	/// <summary>
	/// Instantiate the prefab under the game root at the specified position and rotation.
	/// </summary>

	static public GameObject AddChild (GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject go = Instantiate(prefab, pos, rot) as GameObject;
		go.transform.parent = instance.transform;
		return go;
	}
}
