// Stand-in for the fog-of-war system's FOWSystem (third-party, can't be had here): written from the calls in GameFOW, GameZone,
// ZoneCreator, GameUnit and GameTown. A working grid over the world: cells seen now (visible) and cells ever seen (explored),
// revealed around each active FOWRevealer; the explored grid is the "revealed buffer" that the game loads and saves.
using UnityEngine;

/// <summary>
/// Fog of war: a square grid of cells centered on this object, updated from the revealers a few times a second.
/// </summary>

public class FOWSystem : MonoBehaviour
{
	static FOWSystem mInst;

	/// <summary>
	/// The grid is created only once this is set (the zone sets it when its terrain is ready).
	/// </summary>

	static public bool readyToCreate = true;

	/// <summary>
	/// Called when the grid is created: the place to SetRevealedBuffer() a saved one.
	/// </summary>

	static public System.Action onLoad;

	/// <summary>
	/// Called before the grid goes away: the place to GetRevealedBuffer() and save it.
	/// </summary>

	static public System.Action onSave;

	public Color unexploredColor = new Color(0.05f, 0.05f, 0.05f, 1f);
	public Color exploredColor = new Color(0.2f, 0.2f, 0.2f, 1f);

	/// <summary>
	/// World units covered by the grid along X and Z, and cells along each side.
	/// </summary>

	public int worldSize = 256;
	public int textureSize = 128;

	/// <summary>
	/// Seconds between visibility updates.
	/// </summary>

	public float updateFrequency = 0.1f;

	bool[] mVisible;
	byte[] mExplored;
	float mNextUpdate = 0f;

	/// <summary>
	/// Whether the specified world position is seen right now. Without a fog system nothing is hidden.
	/// </summary>

	static public bool IsVisible (Vector3 pos)
	{
		if (mInst == null) return true;
		int i = mInst.GetIndex(pos);
		return i >= 0 && mInst.mVisible[i];
	}

	/// <summary>
	/// Whether the specified world position has ever been seen. Without a fog system nothing is hidden.
	/// </summary>

	static public bool IsExplored (Vector3 pos)
	{
		if (mInst == null) return true;
		int i = mInst.GetIndex(pos);
		return i >= 0 && mInst.mExplored[i] != 0;
	}

	/// <summary>
	/// A copy of the explored grid (one byte a cell, 0 = never seen), or null if there is none yet.
	/// </summary>

	static public byte[] GetRevealedBuffer ()
	{
		if (mInst == null || mInst.mExplored == null) return null;
		return (byte[])mInst.mExplored.Clone();
	}

	/// <summary>
	/// Replace the explored grid. Null (or a buffer of another size) starts it over, all unexplored.
	/// </summary>

	static public void SetRevealedBuffer (byte[] data)
	{
		if (mInst == null || mInst.mExplored == null) return;
		if (data != null && data.Length == mInst.mExplored.Length) System.Buffer.BlockCopy(data, 0, mInst.mExplored, 0, data.Length);
		else System.Array.Clear(mInst.mExplored, 0, mInst.mExplored.Length);
	}

	void Awake () { mInst = this; }

	void OnDestroy ()
	{
		if (mInst != this) return;
		if (mExplored != null && onSave != null) onSave();
		mInst = null;
	}

	/// <summary>
	/// This stub works out visibility here on the main thread, while the fog-of-war system does it
	/// on a worker thread.
	/// </summary>
	void Update ()
	{
		if (mExplored == null)
		{
			if (!readyToCreate) return;
			int cells = textureSize * textureSize;
			mVisible = new bool[cells];
			mExplored = new byte[cells];
			if (onLoad != null) onLoad();
		}

		if (mNextUpdate > Time.time) return;
		mNextUpdate = Time.time + updateFrequency;
		System.Array.Clear(mVisible, 0, mVisible.Length);

		float cell = (float)worldSize / textureSize;
		Vector3 origin = transform.position;
		float half = worldSize * 0.5f;

		// Revealers reveal plain circles here: unlike the fog-of-war system, this stub makes no
		// line-of-sight check against terrain height.
		for (int r = FOWRevealer.list.Count; r > 0; )
		{
			FOWRevealer rev = FOWRevealer.list[--r];
			if (rev == null || !rev.isActive) continue;

			Vector3 p = rev.transform.position;
			float cx = (p.x - origin.x + half) / cell;
			float cz = (p.z - origin.z + half) / cell;
			float rad = rev.range / cell;
			int x0 = Mathf.Max(0, Mathf.FloorToInt(cx - rad)), x1 = Mathf.Min(textureSize - 1, Mathf.FloorToInt(cx + rad));
			int z0 = Mathf.Max(0, Mathf.FloorToInt(cz - rad)), z1 = Mathf.Min(textureSize - 1, Mathf.FloorToInt(cz + rad));

			for (int z = z0; z <= z1; ++z)
			{
				for (int x = x0; x <= x1; ++x)
				{
					float dx = x + 0.5f - cx, dz = z + 0.5f - cz;
					if (dx * dx + dz * dz > rad * rad) continue;
					int i = z * textureSize + x;
					mVisible[i] = true;
					mExplored[i] = 1;
				}
			}
		}
	}

	/// <summary>
	/// Grid index of the world position, or -1 if outside the grid or the grid doesn't exist yet.
	/// </summary>

	int GetIndex (Vector3 pos)
	{
		if (mExplored == null) return -1;
		float cell = (float)worldSize / textureSize;
		float half = worldSize * 0.5f;
		Vector3 origin = transform.position;
		int x = Mathf.FloorToInt((pos.x - origin.x + half) / cell);
		int z = Mathf.FloorToInt((pos.z - origin.z + half) / cell);
		if (x < 0 || z < 0 || x >= textureSize || z >= textureSize) return -1;
		return z * textureSize + x;
	}
}

/// <summary>
/// Reveals the fog within its range around this object (the host adds it to the objects that see, such as the player's ship).
/// </summary>

public class FOWRevealer : MonoBehaviour
{
	static public System.Collections.Generic.List<FOWRevealer> list = new System.Collections.Generic.List<FOWRevealer>();

	/// <summary>
	/// Sight radius in world units.
	/// </summary>

	public float range = 30f;

	/// <summary>
	/// Whether it reveals now.
	/// </summary>

	public bool isActive { get { return enabled && gameObject.activeInHierarchy; } }

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }
}
