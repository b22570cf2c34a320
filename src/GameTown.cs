using System;
using UnityEngine;
using TNet;

/// <summary>
/// Towns are generated within the world based on what's available around it. Towns produce their own resources and demand resources as well, and traders must take them from the producing towns to the demanding ones for a profit.
/// </summary>

public class GameTown : GameUnit
{
	public static float minimumPlacementDistance = 60f;

	public delegate void OnChange (GameTown town);

	static public OnChange onChange;

	/// <summary>
	/// List of all active towns.
	/// </summary>

	static public List<GameTown> list = new List<GameTown>();

	/// <summary>
	/// List of prefabs based on size.
	/// </summary>

	public GameObject[] dockPrefabs;

	/// <summary>
	/// Prefabs for the individual buildings.
	/// </summary>

	public GameObject[] buildingPrefabs;

	/// <summary>
	/// Base resource types available around this town.
	/// </summary>

	public string[] baseResources;

	/// <summary>
	/// List of places around the town where buildings can be built.
	/// </summary>

	[HideInInspector] public Vector3[] buildingSpots;

	/// <summary>
	/// Location around the town where the ships are anchored and can dock.
	/// </summary>

	[HideInInspector] public Vector3 dockPos;

	/// <summary>
	/// Direction in which ships will be facing when docked.
	/// </summary>

	[HideInInspector] public float dockAngle;

	[NonSerialized] RandomGenerator mRandom;
	[NonSerialized] GameObject mRoot;
	[NonSerialized] GameDock mDock;
	[NonSerialized] int mSize = 0;
	[NonSerialized] bool mRecalculate = false;
	[NonSerialized] bool mRegistered = false;
	[NonSerialized] bool mFunctional = false;
	[NonSerialized] long mNextReset = 0;
	[NonSerialized] string mFounder = "";

	public int startingSize = 1;
	public List<TownResource> production = new List<TownResource>();
	public List<TownResource> demand = new List<TownResource>();
	[NonSerialized] public List<PlayerItem> inventory = new List<PlayerItem>();

	[NonSerialized] List<QuestEntry> mQuestTypes = new List<QuestEntry>();
	[NonSerialized] List<QuestEntry> mQuests = new List<QuestEntry>();
	[NonSerialized] List<Building> mBuildings = new List<Building>();
	[NonSerialized] int mTaskRequirement = 5;

	static int mExpected = 0;
	static int mCreated = 0;

	/// <summary>
	/// List of quests that the town has to offer.
	/// </summary>

	public List<QuestEntry> quests { get { return mQuests; } }
	public int tasksNeeded { get { return mTaskRequirement; } }

	/// <summary>
	/// Whether the town is currently active. False until all resources have been loaded.
	/// </summary>

	public override bool isActive { get { return mFunctional; } }

	/// <summary>
	/// Towns cannot be directly targeted.
	/// </summary>

	public override bool canBeAttacked { get { return false; } }

	/// <summary>
	/// Town's unit type string.
	/// </summary>

	public override string unitType { get { return "Town"; } }

	/// <summary>
	/// Map icon used by this unit.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - House"; } }

	/// <summary>
	/// When to mark the town as visible on the map.
	/// </summary>

	public override Visibility mapVisibility { get { return Visibility.OnceVisited; } }

	/// <summary>
	/// Position at which the ship will respawn.
	/// </summary>

	public Vector3 respawnPos { get { return mDock.respawnPos; } }

	/// <summary>
	/// Rotation at which the ship will respawn.
	/// </summary>

	public float respawnAngle { get { return mDock.respawnAngle; } }

	/// <summary>
	/// Dock where the ships anchor.
	/// </summary>

	public GameDock dock { get { return mDock; } }

	/// <summary>
	/// Whether it's safe to create a ship here.
	/// </summary>

	public bool canCreateShips { get { return !dock.isBlocked && !enemiesNearby && FogEffect.GetInfluence(dockPos) < 0.25f; } }

	/// <summary>
	/// Visible size of the city (constantly changes).
	/// </summary>

	public int townSize { get { return mSize; } }

	/// <summary>
	/// Maximum size of the town with the current number of buildings placed.
	/// </summary>

	public int maxSize { get { return mBuildings.size; } }

	/// <summary>
	/// Founder of this town, if there's any.
	/// </summary>

	public string founder { get { return mFounder; } }

	/// <summary>
	/// Count the number of nearby buildings of a specific type.
	/// </summary>

	public int CountNearby<T> (float distance) where T : GameBuilding
	{
		Vector3 pos = position;
		// The distance is squared so it compares against sqrMagnitude without a square root.
		distance *= distance;
		int count = 0;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			var building = GameBuilding.list[i];

			if (building && building is T)
			{
				if ((building.position - pos).sqrMagnitude < distance) ++count;
			}
		}
		return count;
	}

	void Awake () { ++mExpected; }

	void OnDestroy ()
	{
		--mExpected;
		// mCreated is only decremented if this town counted itself in PlaceBuildings. This keeps
		// the two counters comparable.
		if (mRegistered) --mCreated;
		list.Remove(this);
	}

	void Recalculate ()
	{
		mRecalculate = false;

		// The index advances only when a spot is kept, because RemoveAt shifts the next spot into
		// slot i.
		for (int i = 0; i < mBuildings.size; )
		{
			Building bd = mBuildings[i];
			if (ValidateBuildingPos(bd)) ++i;
			else mBuildings.RemoveAt(i);
		}
	}

	protected override void Update ()
	{
		if (TNManager.isJoiningChannel || baseResources == null || baseResources.Length == 0) return;
		base.Update();

		if (mRecalculate) Recalculate();

		if (TNManager.isHosting && !TNManager.isJoiningChannel)
		{
			// mSize 0 means the host has not yet built this town. Other peers get their size
			// through OnSyncTown3.
			if (mSize == 0)
			{
				mSize = startingSize;
				PlaceBuildings(0);
				ResetTaskRequirement();
			}

			bool changed = false;
			bool resetOccurred = false;

			// An empty production list triggers generation from the base resources. This also
			// resets quests and inventory, which is why resetOccurred exists.
			if (production == null || production.size == 0)
			{
				GameZone.GetTownResources(baseResources, townSize, out production, out demand);
				ResetQuestsAndInventory();
				resetOccurred = true;
				changed = true;
			}

			long ms = TNManager.serverTime;

			for (int i = 0; i < production.size; ++i)
			{
				TownResource tr = production[i];

				// A resource refills only after it has been fully drained and a cooldown was set.
				// Each expiry restores a single unit, and the cooldown holds a server time in
				// milliseconds.
				if (tr.count == 0 && tr.cooldown != 0)
				{
					if (tr.cooldown < ms)
					{
						tr.cooldown = 0;
						++tr.count;
						changed = true;
					}
				}
			}

			// Both sides are in seconds. The check is skipped when resources were just regenerated
			// above, so two resets can't happen in the same frame.
			if (!resetOccurred && mNextReset < ms / 1000)
			{
				ResetQuestsAndInventory();
				changed = true;
			}

			if (changed) Sync();
		}

		// mExpected counts every town that ran Awake, and mCreated counts those that placed
		// buildings. The zone becomes ready only once both match, after which all buildings
		// flatten terrain once.
		if (!GameZone.isReady && mExpected == mCreated)
		{
			GameZone.isReady = true;
			for (int i = 0; i < GameBuilding.list.size; ++i)
				GameBuilding.list[i].FlattenTerrain();
		}
	}

	[ContextMenu("Reset Quests and Inventory")]
	public void ResetEverything ()
	{
		ResetQuestsAndInventory();
		Sync();
	}

	[ContextMenu("Invalidate spots")]
	public void InvalidateSpots () { mRecalculate = true; }

	Vector3 mDockInvalidator;
	bool mCachedDockPos = false;

	/// <summary>
	/// Validate the building position
	/// </summary>

	bool ValidateBuildingPos (Building bd)
	{
		if (bd == null) return false;
		Vector3 pos = bd.pos;
		pos.y = 0f;

		// Cache the entry position for the dock
		if (!mCachedDockPos)
		{
			mCachedDockPos = true;
			mDockInvalidator = dockPos;
			Quaternion rot = Quaternion.Euler(0f, dockAngle, 0f);
			Vector3 forward = rot * Vector3.forward;
			mDockInvalidator += forward * 5f;
		}

		// The 25 is 5 squared: spots within 5 units of the point 5 units ahead of the dock are
		// dropped to keep the approach clear.
		if ((mDockInvalidator - pos).sqrMagnitude < 25f) return false;

		for (int j = 0; j < GameBuilding.list.size; ++j)
		{
			var building = GameBuilding.list[j];
			Vector3 buildingPos = building.position;
			buildingPos.y = 0f;
			// The 6 is a squared distance, about 2.45 units on the flat plane.
			if ((buildingPos - pos).sqrMagnitude < 6f) return false;
		}
		return true;
	}

	void OnDrawGizmosSelected ()
	{
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.color = new Color(0f, 0.5f, 1f);
		Gizmos.DrawWireSphere(mDockInvalidator, 4f);
		for (int i = 0; i < mBuildings.size; ++i)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(mBuildings[i].pos, 1.5f);
		}
	}

	void OnClick () { if (MyPlayer.myShip != null && MyPlayer.dockedTown == this && MyPlayer.GetReaction(this) != GameConfig.Reaction.Hostile) UIGameWindow.ShowTownUI(this); }

	void Start ()
	{
		if (mRoot == null) Init();
	}

	protected void Init ()
	{
		list.Add(this);
		mRoot = NGUITools.AddChild(gameObject);
		mRoot.name = "Buildings";

		if (buildingSpots == null)
		{
			Debug.LogError("Building spots have not been set!", this);
			enabled = false;
			return;
		}

		Vector3 pos = transform.position;
		// The seed comes from the world seed and the town position, so peers with the same map get
		// the same building picks and rotations. That holds only as long as mRandom is drawn from
		// in the same order.
		mRandom = new RandomGenerator((uint)Mathf.RoundToInt(GameWorld.worldMap.seed + pos.x + pos.z * 737));
		PFNode closest = Pathfinding.instance.GetClosestNode(pos);

		for (int i = 0, imax = buildingSpots.Length; i < imax; ++i)
		{
			Building bd = new Building();
			bd.pos = buildingSpots[i];

			// Track the distance to the town
			PFNode buildingNode = Pathfinding.instance.GetClosestNode(bd.pos);
			// Spots are ranked by path estimate from the town node. After sorting, the first
			// townSize entries are always the nearest ones.
			bd.distance = Pathfinding.GetEstimate(closest.x, closest.y, buildingNode.x, buildingNode.y);
			mBuildings.Add(bd);
		}

		// Sort the buildings by distance
		mBuildings.Sort(CompareByDistance);
		// The spots are validated later, on the next Update or PlaceBuildings, rather than here.
		// By then the dock and other buildings exist.
		mRecalculate = true;

		// This reseeds Unity's global generator so the dock prefab choice depends only on the dock
		// position. The reseed also affects every later UnityEngine.Random call.
		UnityEngine.Random.seed = Mathf.RoundToInt(dockPos.x * 1000f + dockPos.z);
		GameObject dockPrefab = dockPrefabs[UnityEngine.Random.Range(0, dockPrefabs.Length)];
		mDock = NGUITools.AddChild(gameObject, dockPrefab).GetComponent<GameDock>();
		Transform dockTrans = mDock.transform;
		dockTrans.position = dockPos;
		dockTrans.rotation = Quaternion.Euler(0f, dockAngle, 0f);

		DataNode questList = GameConfig.data.GetChild("Quests", true);

		for (int i = 0; i < questList.children.size; ++i)
		{
			DataNode qd = questList.children[i];
			System.Type qt = GlobalManager.GetType(qd.name);
			if (qt == null) continue;
			AddQuest(qt);
		}

		if (onInit != null) onInit(this);
		if (TNManager.isHosting) GameZone.updateChannelInfo = true;
	}

	public delegate void ChangeNotification (GameTown town);

	static public ChangeNotification onInit;
	static public ChangeNotification onResetInventory;

	/// <summary>
	/// Call this function in order to actually place the buildings.
	/// </summary>

	void PlaceBuildings (int prevSize)
	{
		if (!mRegistered)
		{
			mRegistered = true;
			++mCreated;
		}

		if (mRecalculate) Recalculate();

		if (mDock != null) mDock.ModifyTerrain();

		// Try to place the decorations
		float border = 2f;
		float blendFactor = 1f;
		int max = buildingPrefabs.Length;

		for (int i = 0; i < mBuildings.size; ++i)
		{
			Building bd = mBuildings[i];

			if (i < townSize)
			{
				if (bd.instance == null)
				{
					// The first building draws from a range capped at 2 (or fewer if there are
					// fewer prefabs). Later buildings draw from the full array.
					GameObject prefab = buildingPrefabs[mRandom.Range(0, (i == 0) ? Mathf.Min(2, max) : max)];
					bd.instance = NGUITools.AddChild(mRoot.gameObject, prefab);

					// Buildings that already existed before this call, and all buildings placed
					// while joining or loading, appear without the rise animation.
					if (TNManager.isJoiningChannel || i < prevSize || UILoadingScreen.isVisible)
					{
						TweenBuildingHeight.ResetShader(bd.instance);
					}
					else
					{
						TweenBuildingHeight.Begin(bd.instance, 4f, 0f, 1f);
					}

					Transform trans = bd.instance.transform;
					// The y value of 0.25 matches the height passed to FlattenTerrain below.
					bd.pos.y = 0.25f;
					trans.position = bd.pos;
					trans.rotation = Quaternion.Euler(0f, mRandom.GenerateRangeFloat() * 180f, 0f);
					ZoneCreator.FlattenTerrain(bd.pos, border, blendFactor, 0.25f, false, false, false);

					if (PlaceTrees.instance != null)
					{
						// The radius covers the flatten border plus blend, which is 3 units with
						// these values.
						PlaceTrees.Invalidate(bd.pos, border + blendFactor);
					}
				}
				else bd.instance.SetActive(true);
			}
			else if (bd.instance != null)
			{
				bd.instance.SetActive(false);
			}
		}
		// Flush runs once after all flatten calls so the terrain changes apply together.
		Terrain.activeTerrain.Flush();
		mDock.SetSize(mSize);

		// Only the first placement (prevSize 0), outside joining or loading, animates the dock. In
		// that case isActive stays false until FinishTown runs 4 seconds later.
		if (TNManager.isJoiningChannel || prevSize != 0 || UILoadingScreen.isVisible)
		{
			TweenBuildingHeight.ResetShader(mDock.pieceRoot.gameObject);
			mFunctional = true;
			mDock.Activate();
		}
		else
		{
			TweenBuildingHeight.Begin(mDock.pieceRoot.gameObject, 2f, -2f, 1f);
			StartCoroutine(FinishTown());
		}
	}

	System.Collections.IEnumerator FinishTown ()
	{
		yield return new WaitForSeconds(4f);
		mFunctional = true;
		mDock.Activate();
	}

	/// <summary>
	/// Find the specified town by its ID.
	/// </summary>

	static public GameTown Find (int id) { return (GameUnit.Find(id) as GameTown); }

	/// <summary>
	/// Find the specified town by its name.
	/// </summary>

	static public GameTown Find (string name)
	{
		for (int i = 0; i < list.size; ++i)
			if (list[i].name == name) return list[i];
		return null;
	}

	/// <summary>
	/// Find the closest town that the specified faction can respawn at.
	/// </summary>

	static public GameTown FindClosestRespawn (Vector3 pos, int faction)
	{
		GameTown result = null;
		float distMin = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];

			// Don't allow respawning in hostile factions
			if (faction != -1 && GameConfig.GetReaction(gt.factionID, faction) == GameConfig.Reaction.Hostile) continue;

			float dist = (pos - gt.respawnPos).sqrMagnitude;
			if (dist < distMin)
			{
				distMin = dist;
				result = gt;
			}
		}
		return result;
	}

	/// <summary>
	/// Find the closest town.
	/// </summary>

	static public GameTown FindClosest (Vector3 pos, float maxDistance = 0f)
	{
		GameTown result = null;

		// A maxDistance of 0 means no limit. Otherwise the squared bound shrinks to the best match
		// so far, measured from respawnPos.
		if (maxDistance == 0f)
		{
			maxDistance = float.MaxValue;
		}
		else maxDistance *= maxDistance;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			float dist = (pos - gt.respawnPos).sqrMagnitude;
			if (dist < maxDistance)
			{
				maxDistance = dist;
				result = gt;
			}
		}
		return result;
	}

	/// <summary>
	/// Find the closest town that is neutral to the specified faction.
	/// </summary>

	static public GameTown FindClosestNeutral (Vector3 pos, int factionID)
	{
		GameTown result = null;
		float distMin = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			if (GameConfig.GetReaction(gt.factionID, factionID) == GameConfig.Reaction.Hostile) continue;

			float dist = (pos - gt.respawnPos).sqrMagnitude;
			if (dist < distMin)
			{
				distMin = dist;
				result = gt;
			}
		}
		return result;
	}

	/// <summary>
	/// Find a random town that does not have ships at it.
	/// </summary>

	static public GameTown FindRandom (int faction)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GameTown town = list[i];
			// Scans in list order and returns the first town of that faction with an empty dock.
			if (town.factionID == faction && town.dock.shipCount == 0) return town;
		}
		return null;
	}

	static int CompareByDistance (Building a, Building b) { return a.distance.CompareTo(b.distance); }

	/// <summary>
	/// Return whether the specified position is close to a town, in which case buildings cannot be placed.
	/// </summary>

	static public bool IsCloseToTown (Vector3 pos)
	{
		float minDist = minimumPlacementDistance;
		minDist *= minDist;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown town = list[i];
			float dist = GameTools.GetFlatSqrDistance(town.position, pos);
			if (dist < minDist) return true;
		}
		return false;
	}

	/// <summary>
	/// Create a new town at the specified point.
	/// </summary>

	static public void Create (string prefab, Vector3 pos, float angle, Vector3[] spots,
		int factionID, string name, int size = 1, string founder = null)
	{
		if (string.IsNullOrEmpty(name)) name = GameConfig.GenerateTownName();
		string[] availableResources = GameZone.SurveyResources(pos.x, pos.z);

		// Id 11 must match the RCC(11) handler, and the object array must follow its parameter
		// order after the prefab.
		TNManager.CreateEx(11, true, prefab, new object[] { pos, angle, spots, factionID,
			name, availableResources, size, founder });
	}

	/// <summary>
	/// New town has been created following a TNManager.Create call.
	/// </summary>

	[RCC(10)]
	static GameObject OnCreateTown (GameObject prefab, Vector3 pos, float angle, Vector3[] spots,
		int factionID, string name, string[] resources, int size)
	{
		// The older id 10 form carries no founder and forwards null.
		return OnCreateTown2(prefab, pos, angle, spots, factionID, name, resources, size, null);
	}

	[RCC(11)]
	static GameObject OnCreateTown2 (GameObject prefab, Vector3 pos, float angle, Vector3[] spots,
		int factionID, string name, string[] resources, int size, string founder)
	{
		// Up to 10 attempts at coming up with a unique name
		for (int i = 0; i < 10; ++i)
		{
			bool taken = false;

			for (int j = 0; j < list.size; ++j)
			{
				GameTown gt = list[j];

				if (gt.name == name)
				{
					taken = true;
					// The seed comes from the clashing index and the attempt number, so peers
					// holding the same town list derive the same replacement name. After 10
					// passes, a duplicate can remain.
					RandomGenerator rg = new RandomGenerator((uint)(j + i * 1000));
					name = GameConfig.GenerateTownName(rg);
					break;
				}
			}

			if (!taken) break;
		}

		// Create the town
		GameObject go = GameRoot.AddChild(prefab, pos, Quaternion.identity);
		GameTown b = go.GetComponent<GameTown>();
		b.factionID = factionID;
		b.dockPos = pos;
		b.dockAngle = angle;
		b.buildingSpots = spots;
		b.name = name;
		b.baseResources = resources;
		b.startingSize = size;
		b.mFounder = founder;
		// Init runs here explicitly. Start calls it only when mRoot is still null, so it doesn't
		// run twice.
		b.Init();

		// Invalidate the closest trees
		ProceduralTowns.InvalidateSpots();
		return go;
	}

	/// <summary>
	/// Called by quests when one is taken.
	/// </summary>

	public void CooldownQuest (QuestEntry quest)
	{
		int index = mQuests.IndexOf(quest);
		if (TNManager.isHosting) OnCDQ2(index);
		else tno.Send("OnCDQ2", Target.Host, index);
	}

	[RFC] protected void OnCDQ (string questName) { }

	[RFC] protected void OnCDQ2 (int index)
	{
		if (index < mQuests.size) mQuests.RemoveAt(index);
		Sync();
	}

	/// <summary>
	/// Hostile captain telling the town to give up its resources. Returns the value of everything taken.
	/// </summary>

	public int Plunder ()
	{
		if (!TNManager.isHosting)
		{
			Debug.LogWarning("GameTown.Plunder must be called only on the host", this);
			return 0;
		}

		if (production == null) return 0;

		// Add up the value of all available resources
		float total = 0f;

		for (int i = 0; i < production.size; ++i)
		{
			TownResource tr = production[i];
			if (tr == null || tr.count == 0) continue;
			// Each unit yields 20 percent of its config price: 3 units priced 100 give 60. Drained
			// resources then restart their cooldown, and Update refills them later.
			total += 0.2f * GameConfig.GetResourcePrice(tr.name) * tr.count;
			tr.count = 0;
			tr.ResetCooldown();
		}
		Sync();

		return Mathf.RoundToInt(total);
	}

	/// <summary>
	/// Sync town resources.
	/// </summary>

	[ContextMenu("Sync")]
	public void Sync ()
	{
		// OthersSaved stores the call for late joiners but does not run it on the sender. The host
		// updates its own state directly and raises onChange itself.
		tno.Send("OnSyncTown3", Target.OthersSaved, townSize, production, demand, mQuests, inventory, mNextReset);
		if (onChange != null) onChange(this);
	}

	[RFC] protected void OnSyncTown (int size, TownResource[] production, TownResource[] demand, List<QuestEntry> q, List<PlayerItem> items) { }
	[RFC] protected void OnSyncTown2 (int size, TownResource[] production, TownResource[] demand, List<QuestEntry> q, List<PlayerItem> items, long reset) { }

	[RFC]
	protected void OnSyncTown3 (int size, List<TownResource> production, List<TownResource> demand, List<QuestEntry> q, List<PlayerItem> items, long reset)
	{
		// basePrice is refreshed from the local config on every peer rather than taken from the
		// synced data.
		for (int i = 0; i < production.size; ++i)
		{
			var bun = production[i];
			bun.basePrice = GameConfig.GetResourcePrice(bun.name);
		}

		for (int i = 0; i < demand.size; ++i)
		{
			var bun = demand[i];
			bun.basePrice = GameConfig.GetResourcePrice(bun.name);
		}

		mNextReset = reset;
		this.production = production;
		this.demand = demand;
		inventory = items;
		mQuests = q;

		if (size > mSize)
		{
			int prev = mSize;
			mSize = size;
			// When joining, size is passed as prevSize so every building and the dock appear
			// instantly. Local size only ever grows here.
			PlaceBuildings(TNManager.isJoiningChannel ? size : prev);
		}

		if (onChange != null) onChange(this);
	}

	/// <summary>
	/// Number of the specified resource being produced by this town.
	/// </summary>

	public int GetProduction (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource bun = production[i];
			if (bun.name == resName) return bun.count;
		}
		return 0;
	}

	/// <summary>
	/// Number of the specified resource being demanded by this town.
	/// </summary>

	public int GetDemand (string resName)
	{
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource bun = demand[i];
			if (bun.name == resName) return bun.count;
		}
		return 0;
	}

	/// <summary>
	/// Whether this town is producing the specified resource.
	/// </summary>

	public bool HasResource (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource bun = production[i];
			if (bun.name == resName) return (bun.count > 0);
		}
		return false;
	}

	/// <summary>
	/// Whether this town is demanding the specified resource.
	/// </summary>

	public bool NeedsResource (string resName)
	{
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource bun = demand[i];
			if (bun.name == resName) return (bun.count > 0);
		}
		return false;
	}

	/// <summary>
	/// Called from cheat buttons to gain resources.
	/// </summary>

	public void PickupResource (string resName) { tno.Send("OnPickup", Target.Host, resName); }

	[RFC]
	void OnPickup (string resName)
	{
		for (int i = 0; i < production.size; ++i)
		{
			TownResource tr = production[i];

			if (tr.name == resName)
			{
				if (tr.count > 0)
				{
					--tr.count;
					Sync();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Item's value at this town if selling.
	/// </summary>

	public int GetTownSellPrice (int baseValue)
	{
		if (MyPlayer.myShip == null) return 0;

		float mod = MyPlayer.GetPriceModifier(factionID);
		// The factor never drops below 1.5. With modifier 1, a base of 100 costs 200.
		return Mathf.RoundToInt(baseValue * Mathf.Max(1.5f, 2.0f * mod));
	}

	/// <summary>
	/// Item's value at this town if buying.
	/// </summary>

	public int GetTownBuyPrice (int baseValue)
	{
		if (MyPlayer.myShip == null) return 0;

		float mod = MyPlayer.GetPriceModifier(factionID);
		// The factor never exceeds 1.3, and a modifier of 2 halves the value. The result is then
		// capped by town size and player level: size 3 at level 4 caps at 450.
		int val = Mathf.RoundToInt(baseValue * Mathf.Min(1.3f, 1f / mod));
		return Mathf.Min(val, townSize * 25 * (2 + MyPlayer.level));
	}

	/// <summary>
	/// Sell the specified item.
	/// </summary>

	public int Sell (PlayerItem item)
	{
		if (item != null)
		{
			if (item.type == "Shipment")
			{
				// How much the reward should be multiplied
				int level = item.GetStat("Level", -1);
				float mult = (level == -1) ? 1f : GameConfig.GetRewardMultiplier(level);

				if (item.stats != null && item.stats.Length > 0)
				{
					string itemType = item.stats[0].name;
					int finalOffer = GetFinalDemandOffer(itemType, mult);

					// A zero offer means the town doesn't demand the item or the player's rank is
					// too low. The fallback buy-back pays only if the town produces it, and it
					// then increases that production.
					if (finalOffer == 0)
					{
						int buyBack = GetBuyBackOffer(itemType, item.gold, mult);

						if (buyBack > 0)
						{
							IncreaseProduction(itemType);
							MyPlayer.ModifyResource("gold", buyBack, true);
						}
						return buyBack;
					}
					else
					{
						Steamworks.IncrementStat("trades", true);
						Steamworks.UnlockAchievement("First Trade", true);
						ReduceDemand(itemType);
						UIProTip.Show(14);
						MyPlayer.ModifyResource("gold", finalOffer, true);

						// Native faction gets more xp
						if (MyPlayer.activeFaction == 4)
						{
							MyPlayer.AwardXP(20f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f));
						}
						else MyPlayer.AwardXP(15f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f));

						// Conducting trades helps improve reputation
						MyPlayer.AdjustReputation(factionID, 1f);
						return finalOffer;
					}
				}
			}

			// Town sells at a markup
			int price = GetTownBuyPrice(item.gold);

			if (price > 0)
			{
				MyPlayer.ModifyResource("gold", price, true);

				if (TNManager.isHosting)
				{
					OnSell(item);
				}
				else tno.Send("OnSell", Target.Host, item);
			}
			return price;
		}
		return 0;
	}

	[RFC]
	protected void OnSell (PlayerItem item)
	{
		inventory.Add(item);
		while (inventory.size > 25) inventory.RemoveAt(0);
		Sync();
	}

	/// <summary>
	/// Buy the specified item.
	/// </summary>

	public int Buy (PlayerItem item)
	{
		if (item != null)
		{
			// Unfriendly captains only trust their own stuff
			if (MyPlayer.GetReputation(factionID) < -1) return 0;

			int price = GetTownSellPrice(item.gold);

			for (int i = 0; i < inventory.size; ++i)
			{
				PlayerItem it = inventory[i];

				if (it == item)
				{
					// A negative price tells the caller the player couldn't pay. 0 means the item
					// wasn't found.
					if (!MyPlayer.Buy(price))
					{
						return -price;
					}
					NGUITools.PlaySound(GameAudio.instance.buy);

					if (TNManager.isHosting)
					{
						// The host removes by index, so this depends on the host and the client
						// holding the inventory in the same order.
						OnBuy(i);
					}
					else tno.Send("OnBuy", Target.Host, i);
					return price;
				}
			}
		}
		return 0;
	}

	[RFC]
	protected void OnBuy (int index)
	{
		if (index < inventory.size)
		{
			inventory.RemoveAt(index);
			Sync();
		}
	}

	static public int CountTotalProduction (string resName)
	{
		int count = 0;
		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			count += gt.GetProduction(resName);
		}
		return count;
	}

	static public int CountTotalDemand (string resName)
	{
		int count = 0;
		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			count += gt.GetDemand(resName);
		}
		return count;
	}

	static public GameTown FindClosestProduction (string resName, Vector3 pos)
	{
		GameTown result = null;
		float min = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];

			if (gt.HasResource(resName))
			{
				// Distances here are squared and measured from dockPos.
				float dist = (gt.dockPos - pos).sqrMagnitude;

				if (min > dist)
				{
					min = dist;
					result = gt;
				}
			}
		}
		return result;
	}

	static public GameTown FindClosestDemand (string resName, Vector3 pos)
	{
		GameTown result = null;
		float min = float.MaxValue;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			Vector3 towPos = gt.dockPos;

			if (gt.NeedsResource(resName))
			{
				float dist = (towPos - pos).sqrMagnitude;

				if (min > dist)
				{
					min = dist;
					result = gt;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Get the total offer price for the specified shipment of resources, including supply/demand modifiers.
	/// </summary>

	public int GetFinalDemandOffer (string resName, float mult)
	{
		if (MyPlayer.myShip != null)
		{
			// Unfriendly captains only trust their own stuff
			int rank = MyPlayer.GetReputationRank(factionID);
			if (rank < -1) return 0;

			// Total supply and demand across all towns
			int supply = GameTown.CountTotalProduction(resName);
			int demand = GameTown.CountTotalDemand(resName);
			// A positive value means the world demands more than it produces, which raises the
			// offer.
			int deltaD = demand - supply;

			// Find the closest resource production
			GameTown closest = FindClosestProduction(resName, this.dockPos);
			float distFactor = 0f;

			if (closest != null)
			{
				float dist = GameTools.GetFlatDistance(this.dockPos, closest.dockPos);

				// 50 units = 0% bonus, 220+ units = 30% bonus
				distFactor = 0.3f * Mathf.Clamp01((dist - 50) / (250 - 80));
			}
			else distFactor = 0.25f; // The resource is completely unavailable -- max distance bonus

			// Find the matching demand
			foreach (TownResource dem in this.demand)
			{
				if (dem.name == resName)
				{
					// A demand count of 1 still yields an offer (qty 0). A count of 0 returns 0,
					// which Sell treats as "not demanded" and falls through to a buy-back.
					int qty = dem.count - 1;
					if (qty < 0) return 0;

					// New algorithm
					float b = mult * 0.5f * dem.basePrice;
					// The modifier is inverted here. A modifier of 0.8 adds 0.25 to the offer, and
					// a modifier of 1 adds nothing.
					float th = (1f / MyPlayer.GetPriceModifier(factionID)) - 1f;
					float sup = Mathf.Lerp(qty * 0.02f, deltaD * 0.01f, 0.5f);
					// Worked example: mult 1 and basePrice 100 give b = 50. A demand count of 3
					// gives qty 2, so 0.04. deltaD 10 gives 0.1, and the lerp at 0.5 averages them
					// to 0.07. With modifier 1, th is 0, and distFactor 0.15 gives 70 * 1.22 =
					// 85.4, rounded to 85.
					return Mathf.RoundToInt((20 + b) * (1f + sup + th + distFactor));
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Get the total offer price for the specified shipment of resources, including supply/demand modifiers.
	/// </summary>

	public int GetFinalProductionOffer (string resName, float mult)
	{
		if (MyPlayer.myShip != null)
		{
			// Unfriendly captains don't do business
			int rank = MyPlayer.GetReputationRank(factionID);
			// An unfriendly rank returns a price of 100000 here, while the other offer methods
			// return 0.
			if (rank < -1) return 100000;

			// Total supply and demand across all towns
			int supply = GameTown.CountTotalProduction(resName);
			int demand = GameTown.CountTotalDemand(resName);
			// The sign is flipped compared with the demand offer: surplus lowers the price through
			// the "1 - sup" term.
			int deltaD = supply - demand;

			// Find the matching production
			foreach (TownResource prod in production)
			{
				if (prod.name == resName)
				{
					int qty = prod.count - 1;
					if (qty < 0) return 0;

					// New algorithm
					float b = mult * 0.5f * prod.basePrice;
					float th = MyPlayer.GetPriceModifier(factionID) - 1f;
					float sup = Mathf.Lerp(qty * 0.02f, deltaD * 0.01f, 0.5f);
					return Mathf.RoundToInt(b * (1f - sup + th));
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Get a final buy-back offer for the resource that the town is currently producing.
	/// </summary>

	public int GetBuyBackOffer (string resName, int gold, float mult)
	{
		if (MyPlayer.myShip != null)
		{
			// Unfriendly captains do not trust their own stuff
			int rank = MyPlayer.GetReputationRank(factionID);
			if (rank < -1) return 0;

			foreach (TownResource prod in production)
			{
				if (prod.name == resName)
				{
					// Example: a shipment worth 200 gold is bought back for 150. The mult argument
					// is not used.
					return Mathf.RoundToInt(gold * 0.75f);
				}
			}
		}
		return 0;
	}

	public void ReduceDemand (string name)
	{
		if (TNManager.isHosting)
		{
			OnReduceDemand(name);
		}
		else tno.Send("OnReduceDemand", Target.Host, name);
	}

	[RFC]
	void OnReduceDemand (string resName)
	{
		bool sync = false;

		foreach (TownResource dem in demand)
		{
			if (dem.name == resName)
			{
				// Deliveries of a resource that is absent from demand or already at zero change
				// nothing: there is no task credit and no sync.
				if (dem.count < 1) return;
				--dem.count;
				sync = true;
				break;
			}
		}

		if (!sync) return;

		// Wait until all of the demand has been fulfilled before growing the town
		foreach (TownResource dem in demand)
		{
			// While any demand remains, a delivery counts as one task and adds a quest. Clearing
			// the last unit grows the town instead.
			if (dem.count > 0)
			{
				Complete(2);
				return;
			}
		}
		Grow();
	}

	public void IncreaseProduction (string resName)
	{
		if (TNManager.isHosting)
		{
			OnIncreaseProduction(resName);
		}
		else tno.Send("OnIncreaseProduction", Target.Host, resName);
	}

	[RFC]
	void OnIncreaseProduction (string resName)
	{
		foreach (TownResource prod in production)
		{
			if (prod.name == resName)
			{
				++prod.count;
				break;
			}
		}
		Sync();
	}

	public void SetProduction (string resName, int amount)
	{
		if (TNManager.isHosting)
		{
			OnSetProduction(resName, amount);
		}
		else tno.Send("OnSetProduction", Target.Host, resName, amount);
	}

	[RFC]
	void OnSetProduction (string resName, int amount)
	{
		bool sync = false;

		// Remove it from the demand list regardless
		for (int i = 0; i < demand.size; ++i)
		{
			TownResource tr = demand[i];
			if (tr.name == resName)
			{
				demand.RemoveAt(i);
				break;
			}
		}

		foreach (TownResource prod in production)
		{
			if (prod.name == resName)
			{
				// The count is only raised, never lowered. The resource is first removed from
				// demand so it can't be both produced and demanded.
				prod.count = Mathf.Max(amount, prod.count);
				sync = true;
				break;
			}
		}

		if (!sync)
		{
			DataNode prices = GameConfig.data.GetChild("Prices");
			// 250 is the price used when the config has no entry.
			int price = (prices != null) ? prices.GetChild<int>(resName, 250) : 250;
			production.Add(new TownResource(resName, amount, price));
		}

		long ms = TNManager.serverTime / 1000;

		if (mNextReset - ms < 300) // at least 5 minutes away
		{
			// The int overload of Random.Range excludes the upper bound. This places the next
			// reset 15 to 24 minutes out, stored in seconds.
			mNextReset = ms + UnityEngine.Random.Range(15, 25) * 60;
		}
		Sync();
	}

	public void SetDemand (string resName, int amount)
	{
		if (TNManager.isHosting)
		{
			OnSetDemand(resName, amount);
		}
		else tno.Send("OnSetDemand", Target.Host, resName, amount);
	}

	[RFC]
	void OnSetDemand (string resName, int amount)
	{
		bool sync = false;

		// Remove it from the production list regardless
		for (int i = 0; i < production.size; ++i)
		{
			TownResource tr = production[i];
			if (tr.name == resName)
			{
				production.RemoveAt(i);
				break;
			}
		}

		foreach (TownResource dem in demand)
		{
			if (dem.name == resName)
			{
				dem.count = Mathf.Max(amount, dem.count);
				sync = true;
				break;
			}
		}

		if (!sync)
		{
			DataNode prices = GameConfig.data.GetChild("Prices");
			int price = (prices != null) ? prices.GetChild<int>(resName, 250) : 250;
			demand.Add(new TownResource(resName, amount, price));
		}

		long ms = TNManager.serverTime / 1000;

		if (mNextReset - ms < 300) // at least 5 minutes away
		{
			mNextReset = ms + UnityEngine.Random.Range(15, 25) * 60;
		}
		Sync();
	}

	public void ReduceProduction (string resName) { tno.Send("OnReduceProduction", Target.Host, resName); }

	[RFC]
	void OnReduceProduction (string resName)
	{
		foreach (TownResource prod in production)
		{
			if (prod.name == resName)
			{
				if (prod.count < 1) return;
				// Draining to zero starts the cooldown that Update later uses to restore one unit.
				if (--prod.count == 0) prod.ResetCooldown();
				Sync();
				break;
			}
		}
	}

	/// <summary>
	/// Add a new quest to the town using the configuration file.
	/// </summary>

	public void AddQuest (System.Type type)
	{
		string val = type.ToString();

		for (int i = 0; i < mQuestTypes.size; ++i)
		{
			QuestEntry entry = mQuestTypes[i];
			// Quest types are deduplicated by their config name.
			if (entry.data.name == val) return;
		}

		DataNode dn = GameConfig.GetQuest(val);
		if (dn == null) Debug.LogError("Unable to add quest " + type + " as it has no entry in the configuration file", this);
		else AddQuest(dn);
	}

	/// <summary>
	/// Add a new quest entry to the town.
	/// </summary>

	public void AddQuest (DataNode quest)
	{
		if (quest != null)
		{
			QuestEntry entry = new QuestEntry();
			// The config node is cloned so that edits to a town's quests don't change the shared
			// configuration.
			entry.data = quest.Clone();
			mQuestTypes.Add(entry);
		}
	}

	/// <summary>
	/// Grow the town to the max allowed size. All production and demand resources are then re-calculated.
	/// </summary>

	void Grow ()
	{
		if (!TNManager.isHosting)
		{
			Debug.LogError("Should not be called on a non-host", this);
			return;
		}

		// Growth is at most one step and is clamped to the number of valid spots. At the cap, only
		// resources, quests and inventory are rerolled.
		int possibleSize = mSize + 1;
		if (possibleSize > mBuildings.size) possibleSize = mBuildings.size;
		// Production and demand lists are replaced outright, so any counts or cooldowns from
		// before are discarded.
		GameZone.GetTownResources(baseResources, possibleSize, out production, out demand);

		// The town has grown in size this cycle
		if (mSize != possibleSize)
		{
			int old = mSize;
			mSize = possibleSize;
			ResetQuestsAndInventory();
			Sync();
			PlaceBuildings(old);
			tno.Send("ShowGrowMessage", Target.All);
			TNManager.Log("Town #" + tno.uid + " (" + name + ") in region #" + TNManager.channelID + " is now size " + mSize);
		}
		else
		{
			// Just reset the quests and inventory, no need to rebuild buildings
			ResetQuestsAndInventory();
			Sync();
		}
		ResetTaskRequirement();
	}

	[RFC]
	void ShowGrowMessage ()
	{
		if (MyPlayer.dockedTown != this) UIStatusBar.Show(string.Format(Localization.Get("Town grown"), name), 2f);
		Steamworks.UnlockAchievement("Grow Town", true);
	}

	/// <summary>
	/// Add a new quest or two to the town.
	/// </summary>

	public void AddQuests (int count)
	{
		// Every pick that fails validation, the chance roll or MakeAvailable still uses an
		// attempt. The cap of 100 stops the loop when few types qualify.
		for (int i = 0, attempts = 0; i < count && attempts < 100; ++attempts)
		{
			QuestEntry quest = mQuestTypes[UnityEngine.Random.Range(0, mQuestTypes.size)];
			if (!quest.Validate(this)) continue;

			float chance = quest.data.GetChild<float>("chance", 1f);

			// Each consecutive entry of the same type lowers spawn chance
			for (int b = CountQuests(quest.data.name), j = 0; j < b; ++j)
				chance *= 0.5f;

			float val = UnityEngine.Random.value;

			if (val < chance)
			{
				QuestEntry q = new QuestEntry();
				// Each offered quest gets its own clone, because MakeAvailable writes the target
				// and rewards into it.
				q.data = quest.data.Clone();
				if (!q.MakeAvailable(this)) continue;
				mQuests.Add(q);
				++i;
			}
		}
	}

	int CountQuests (string type)
	{
		int count = 0;

		for (int i = 0; i < mQuests.size; ++i)
		{
			QuestEntry qe = mQuests[i];
			if (qe.data.name == type) ++count;
		}
		return count;
	}

	/// <summary>
	/// Reset the quests and inventory on a regular basis.
	/// </summary>

	void ResetQuestsAndInventory ()
	{
		// Lerp clamps t to 0..1. With 0 players mod is 1, with 1 player it is 0.75, and with 2 or
		// more it is 0.5. For example, 2 players give a reset 7.5 to 12.5 minutes out.
		float mod = Mathf.Lerp(1f, 0.5f, TNManager.players.size * 0.5f);
		// mNextReset is kept in whole seconds, while serverTime is in milliseconds. Update
		// compares it against ms / 1000 for that reason.
		mNextReset = (TNManager.serverTime / 1000) + Mathf.RoundToInt(mod * UnityEngine.Random.Range(15f, 25f) * 60f);
		mQuests.Clear();

		if (mQuestTypes.size > 0)
		{
			// Integer division: size 1 offers 2 quests, and size 5 offers 4.
			AddQuests(2 + townSize / 2);
		}

		// Clear out the inventory and regenerate it at random
		inventory.Clear();
		DataNode lootData = GameConfig.data.GetChild("Loot Resources");
		int goldPer = lootData.GetChild<int>("gold", 15);
		float rewMult = GameZone.rewardMultiplier;
		float costMult = GameZone.costMultiplier;

		// Towns have a tendency to always sell certain resources which is only scaled by their size
		if (mSize > 1)
		{
			// Larger towns sell twice as many shipments
			for (int j = 0; j < ((mSize > 6) ? 2 : 1); ++j)
			{
				int woodPer = lootData.GetChild<int>("wood", 8);
				PlayerItem wood = new PlayerItem();
				wood.name = Localization.Format("Shipment of", Localization.Get("wood"));
				wood.info = Localization.Get("wood Info") + "\n\n" + Localization.Get("Salvage to open");
				// With the defaults (15 gold, 8 wood), rewMult 1 and size 4, the price is 15 * 29
				// = 435 gold and the salvage is 8 * 29 = 232 wood.
				wood.gold = Mathf.RoundToInt(rewMult * goldPer * (25 + mSize));
				wood.SetSalvage("wood", Mathf.RoundToInt(rewMult * woodPer * (25 + mSize)));
				inventory.Add(wood);
			}
		}

		// Starting with size 3, towns also sell stone
		if (mSize > 2)
		{
			// Larger towns sell twice as many shipments
			for (int j = 0; j < ((mSize > 6) ? 2 : 1); ++j)
			{
				int stonePer = lootData.GetChild<int>("stone", 6);
				PlayerItem stone = new PlayerItem();
				stone.name = Localization.Format("Shipment of", Localization.Get("stone"));
				stone.info = Localization.Get("stone Info") + "\n\n" + Localization.Get("Salvage to open");
				stone.gold = Mathf.RoundToInt(rewMult * goldPer * (10 + mSize));
				stone.SetSalvage("wood", Mathf.RoundToInt(rewMult * 7));
				stone.SetSalvage("stone", Mathf.RoundToInt(rewMult * stonePer * (10 + mSize)));
				inventory.Add(stone);
			}
		}

		// Starting with size 4, towns also sell gunpowder
		if (mSize > 3)
		{
			// Larger towns sell twice as many shipments
			for (int j = 0; j < ((mSize > 6) ? 2 : 1); ++j)
			{
				int powderPer = lootData.GetChild<int>("powder", 4);
				PlayerItem powder = new PlayerItem();
				powder.icon = "Item - Barrel 3";
				powder.name = Localization.Format("Shipment of", Localization.Get("powder"));
				powder.info = Localization.Get("powder Info") + "\n\n" + Localization.Get("Salvage to open");
				powder.gold = Mathf.RoundToInt(rewMult * goldPer * (20 + mSize));
				powder.SetSalvage("wood", Mathf.RoundToInt(rewMult * 7));
				powder.SetSalvage("powder", Mathf.RoundToInt(rewMult * powderPer * (20 + mSize)));
				inventory.Add(powder);
			}
		}

		// Town location is too exposed to potential enemy attack. Can sell lighthouses and guard towers.
		if (GameZone.isInCombat)
		{
			int lvl = GameZone.challengeLevel;

			if (lvl > 0)
			{
				PlayerItem part = new PlayerItem();
				part.name = Localization.Get("Lighthouse Item");
				part.info = Localization.Get("Lighthouse Item Info");
				part.gold = Mathf.RoundToInt(costMult * 75f);
				part.type = "Cargo";
				part.attachables = new string[] { "SkillBuildOneLighthouse" };
				inventory.Add(part);
			}

			// Guard tower
			for (int j = (lvl > 5) ? 2 : 1; j > 0; --j)
			{
				PlayerItem part = new PlayerItem();
				part.name = Localization.Get("Guard Tower Item");
				part.info = Localization.Get("Guard Tower Item Info");
				part.gold = Mathf.RoundToInt(costMult * 150f);
				part.type = "Cargo";
				part.attachables = new string[] { "SkillBuildOneTower" };
				inventory.Add(part);
			}
		}

		// Piracy has been defeated in this sector, town sells more supplies
		if (GameZone.piratesDefeated)
		{
			RandomGenerator rand = GameConfig.random;
			int amount = rand.Range(8, 12);

			for (int i = 0; i < amount; ++i)
			{
				int lvl = Mathf.Max(0, GameZone.challengeLevel);
				if (mSize > 7) ++lvl;
				int quality = GameConfig.GetRandomQuality(5f + mSize * 2, rand);
				if (lvl > 4) quality += 1;
				if (lvl > 10) quality += 1;
				if (lvl > 20) quality += 1;
				// Quality is capped at 15 after the level bonuses.
				if (quality > 15) quality = 15;

				PlayerItem item = GameConfig.GenerateRandomItem(lvl, true, quality, rand);
				inventory.Add(item);
			}
		}

		if (onResetInventory != null) onResetInventory(this);
	}

	/// <summary>
	/// Called by the quests that become complete.
	/// </summary>

	public void CompletedTask ()
	{
		if (TNManager.isHosting) SubtractQR();
		else tno.Send("SubtractQR", Target.Host);
	}

	[RFC] void SubtractQR () { Complete(1); }

	void Complete (int grant)
	{
		// When the requirement would reach 0, Grow runs instead, and Grow calls
		// ResetTaskRequirement. Otherwise the counter drops by one.
		int remaining = mTaskRequirement - 1;

		if (remaining > 0)
		{
			// The value is set locally because OthersSaved does not run the call on the sender.
			SetQR(remaining);
			tno.Send("SetQR", Target.OthersSaved, remaining);

			if (grant == 1)
			{
				// +1 resource on last quest
				TownResource tr = production[GameConfig.random.Range(production.size)];
				// The added unit never pushes a resource above 4.
				if (tr.count < 4) ++tr.count;
			}
			else if (grant == 2)
			{
				AddQuests(1);
			}
			Sync();
		}
		else Grow();
	}

	/// <summary>
	/// Recalculate the number of quests required before a new structure goes up.
	/// </summary>

	void ResetTaskRequirement ()
	{
		// Small towns need only a few tasks, larger towns need more based on their size
		if (mSize < 2) SetQR(GameConfig.random.Range(2, 4));
		else if (mSize == 2) SetQR(GameConfig.random.Range(3, 5));
		else SetQR((mSize - 1) * 3 + GameConfig.random.Range(1, 4));
		tno.Send("SetQR", Target.OthersSaved, mTaskRequirement);
	}

	[RFC] void SetQR (int val) { mTaskRequirement = val; }

	/// <summary>
	/// Count the number of towns that belong to the specified faction.
	/// </summary>

	static public int Count (int factionID)
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameTown gt = list[i];
			if (gt.factionID == factionID) ++count;
		}
		return count;
	}

	int countDiscovered
	{
		get
		{
			int count = 0;
			for (int i = 0; i < list.size; ++i) if (list[i].discoveredByPlayer) ++count;
			return count;
		}
	}

	/// <summary>
	/// Towns grant additional experience on discovery to players of a specific faction.
	/// </summary>

	protected override void OnDiscover ()
	{
		// Faction 0 names are shown uncolored.
		string coloredName = (factionID == 0) ? name : NGUIText.EncodeColor(name, GameConfig.GetFactionColor(factionID));
		UIStatusBar.Show(Localization.Format("Discovered X", coloredName));
		NGUITools.PlaySound(GameAudio.instance.discovery);

		// Extra experience
		if (MyPlayer.myShip != null && MyPlayer.myShip.isActive && MyPlayer.activeFaction == 3 && countDiscovered > 1)
		{
			float exp = 15f * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f);
			if (GameZone.regionType == GameZone.RegionType.Questing) exp *= 0.5f;
			MyPlayer.AwardXP(exp);
		}
	}

	/// <summary>
	/// Change the town's faction.
	/// </summary>

	public void EstablishEmbassy (int factionID)
	{
		if (factionID != this.factionID)
		{
			ChangeFaction(factionID);
			tno.Send("OnEmbassy", Target.All, factionID);
		}
	}

	[RFC]
	protected void OnEmbassy (int factionID)
	{
		Color color = (factionID == 0) ? Color.white : GameConfig.GetFactionColor(factionID);
		string faction = Localization.Get(GameConfig.GetFaction(factionID).name);
		string fn = "[" + NGUIText.EncodeColor(color) + "]" + faction + "[-]";
		UIStatusBar.Show(Localization.Format("Town Embassy", name, fn), 3f);
		if (TNManager.isHosting) GameZone.UpdateChannelInfo(false);
	}

	public void Rename (string newName) { tno.Send("SetName", Target.AllSaved, newName); }

	[RFC] protected void SetName (string newName)
	{
		name = newName;
		if (hud != null) hud.UpdateNameTag();
		if (onChange != null) onChange(this);
	}

	protected override void OnFactionChanged ()
	{
		// Only the owner applies the takeover, and never while joining.
		if (TNManager.isJoiningChannel || !tno.isMine) return;

		// Take over all nearby buildings if they're not hostile
		if (factionID != 0)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				var bd = GameBuilding.list[i];
				// A building is taken only if this town is its nearest within 30 units.
				var closest = FindClosest(bd.position, 30f);

				if (closest != this) continue;

				// Inactive or unattackable buildings are always taken. Attackable active ones are
				// taken only after pirates are defeated in an uncontested zone.
				if (!bd.isActive || !bd.canBeAttacked || (GameZone.piratesDefeated && !GameZone.isContested))
				{
					bd.ChangeFaction(factionID);
				}
			}
		}
	}

	protected override void OnFaction (int id)
	{
		if (!TNManager.isJoiningChannel)
		{
			string faction = Localization.Get(GameConfig.GetFaction(id).name);
			string fn = NGUIText.EncodeColor(faction, GameConfig.GetFactionColor(id));
			UIStatusBar.Show(Localization.Format("Town Captured", name, fn), 3f);
		}
		base.OnFaction(id);
	}

	/// <summary>
	/// Class used for containing yet-to-be-created buildings that add to the town's size.
	/// </summary>

	public class Building
	{
		public Vector3 pos;
		public GameObject instance;
		public int distance;
	}

	/// <summary>
	/// Class used for containing town quest data.
	/// </summary>

	[Serializable]
	public class QuestEntry
	{
		public DataNode data;
		public string target;
		public long available;
		public bool isValid = true;

		public bool hasResourceRewards { get { return (data.GetChild("Rewards") != null); } }
		public DataNode rewards { get { return data.GetChild("Rewards", true); } }
		public PlayerItem rewardItem { get { return data.GetChild<PlayerItem>("Reward Item"); } set { data.SetChild("Reward Item", value); } }

		/// <summary>
		/// Ensure that the quest can be offered.
		/// </summary>

		public bool Validate (GameTown owner)
		{
			// A quest with no minSize entry needs a town of size 10.
			if (owner.townSize < data.GetChild<int>("minSize", 10)) return false;
			string t = data.GetChild<string>("target");
			if (string.IsNullOrEmpty(t)) return true;

			if (t.Contains("Pirate")) return true;
			
			if (t == "New Lighthouse")
			{
				int cnt = owner.CountNearby<Lighthouse>(QuestLighthouse.maxDistance);
				return cnt == 0;
			}

			if (t == "New Tower")
			{
				int cnt = owner.CountNearby<GuardTower>(QuestTower.maxDistance);
				return cnt < 2;
			}

			if (t == "Excess")
			{
				for (int i = 0; i < owner.production.size; ++i)
				{
					TownResource tr = owner.production[i];
					// With no target set, any resource with more than one unit qualifies.
					if (string.IsNullOrEmpty(target) && tr.count > 1) return true;
					if (tr.name == target) return (tr.count > 1);
				}
				return false;
			}

			// Ensure that the target still exists
			if (!string.IsNullOrEmpty(target))
			{
				GameUnit unit = GameUnit.Find(target);
				if (!unit) return false;
			}
			return true;
		}

		/// <summary>
		/// Retrieves a new entry unique to the specified world.
		/// </summary>

		public bool MakeAvailable (GameTown owner)
		{
			target = null;
			string t = data.GetChild<string>("target");
			float distFactor = 1f;

			if (t == "New Lighthouse")
			{
			}
			else if (t == "New Tower")
			{
			}
			else if (t == "Pirate")
			{
				// Using a name as a target should make it possible to put an indicator on a pirate PC ship
				target = "Pirate";

				// After 100 tries, the last generated name is kept even if it is already in use.
				for (int i = 0; i < 100; ++i)
				{
					target = GameConfig.GenerateRandomName();
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (t == "Pirate Captain")
			{
				// Using a name as a target should make it possible to put an indicator on a pirate PC ship
				target = "Pirate";
				string pirate = Localization.Get("Captain X");

				for (int i = 0; i < 100; ++i)
				{
					target = string.Format(pirate, GameConfig.GenerateRandomName());
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (t == "Pirate Lord")
			{
				// Using a name as a target should make it possible to put an indicator on a pirate PC ship
				target = "Pirate";
				string pirate = Localization.Get("Pirate Lord");

				for (int i = 0; i < 100; ++i)
				{
					target = string.Format(pirate, GameConfig.GenerateRandomName());
					if (GameUnit.Find(target) == null) break;
				}
			}
			else if (t == "Excess")
			{
				// Produces resources that are in excess
				List<TownResource> excess = new List<TownResource>();

				for (int i = 0; i < owner.production.size; ++i)
				{
					TownResource tr = owner.production[i];
					if (tr.count > 1) excess.Add(tr);
				}

				if (excess.size == 0) return false;
				target = excess[GameConfig.random.Range(excess.size)].name;
			}
			else if (!string.IsNullOrEmpty(t)) // Town or Ship
			{
				bool onlyUnknown = false;
				bool needSpecificReaction = false;
				GameConfig.Reaction needReaction = GameConfig.Reaction.Friendly;

				if (t.Contains("Friendly"))
				{
					needSpecificReaction = true;
					needReaction = GameConfig.Reaction.Friendly;
				}
				else if (t.Contains("Hostile"))
				{
					needSpecificReaction = true;
					needReaction = GameConfig.Reaction.Hostile;
				}
				else if (t.Contains("Neutral"))
				{
					needSpecificReaction = true;
					needReaction = GameConfig.Reaction.Neutral;
				}

				if (t.Contains("Hidden")) onlyUnknown = true;

				List<string> possibilities = new List<string>();
				List<GameTown> towns = null;

				if (t.EndsWith("Town"))
				{
					towns = new List<GameTown>();

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						GameTown town = GameTown.list[i];

						// Don't target itself
						if (town == owner)
						{
							continue;
						}
						else if (onlyUnknown && FOWSystem.IsExplored(town.respawnPos))
						{
							continue;
						}
						else if (needSpecificReaction)
						{
							GameConfig.Reaction reaction = GameConfig.GetReaction(owner, town);
							// For towns, a Neutral requirement also accepts Friendly towns. The
							// ship branch requires an exact match.
							if (reaction == needReaction ||
								(needReaction == GameConfig.Reaction.Neutral && reaction == GameConfig.Reaction.Friendly))
							{
								towns.Add(town);
								possibilities.Add(town.name);
							}
						}
						else
						{
							towns.Add(town);
							possibilities.Add(town.name);
						}
					}
				}
				else if (t.EndsWith("Ship"))
				{
					// It's possible that the ships won't be available if there aren't any
					for (int i = 0; i < GameShip.list.size; ++i)
					{
						GameShip ship = GameShip.list[i];

						// Exclude the owner from the list of options
						if (ship == owner)
						{
							continue;
						}
						else if (onlyUnknown && FOWSystem.IsVisible(ship.position))
						{
							continue;
						}
						else if (needSpecificReaction)
						{
							GameConfig.Reaction reaction = GameConfig.GetReaction(owner, ship);
							if (reaction == needReaction) possibilities.Add(ship.name);
						}
						else possibilities.Add(ship.name);
					}
				}

				// possibilities and towns are appended together, so the same index selects the
				// matching town.
				if (possibilities.size > 0)
				{
					int i = GameConfig.random.Range(possibilities.size);
					target = possibilities[i];

					// Scale the reward by the distance to the chosen town. A 220-unit long quest would be a 25% reward bonus.
					if (towns != null)
					{
						float dist = GameTools.GetFlatDistance(owner.dockPos, towns[i].dockPos);
						// Example: 110 units gives 1.0, 0 units gives 0.75, and 220 or more gives
						// 1.25.
						distFactor = Mathf.Lerp(0.75f, 1.25f, Mathf.Clamp01(dist / 220f));
					}
				}
				else return false;
			}

			// Evaluate the quest reward
			DataNode rew = rewards;
			int amount = data.GetChild<int>("reward", 0);

			// Below 20, each point of reward adds 5 gold and one random reward draw. For example,
			// reward 3 with base gold 10 gives 25 gold before scaling.
			if (amount < 20)
			{
				int goldPer = rew.GetChild<int>("gold");
				if (amount > 0) goldPer += amount * 5;
				rew.SetChild("gold", goldPer);

				for (int i = 0; i < amount; ++i)
				{
					NamedInt[] rand = GameTools.GenerateRandomReward(1f);

					if (rand != null)
					{
						for (int b = 0; b < rand.Length; ++b)
						{
							NamedInt nam = rand[b];
							DataNode dd = rew.GetChild(nam.name, true);
							dd.value = dd.Get<int>() + nam.value;
						}
					}
				}

				// Scale the rewards by the zone's multiplier and the player's price modifier
				distFactor *= GameZone.rewardMultiplier;
				// A price modifier of 1.25 scales every reward by 0.8.
				distFactor /= MyPlayer.GetPriceModifier(owner.factionID);

				for (int i = 0; i < rew.children.size; ++i)
				{
					DataNode dn = rew.children[i];
					dn.value = Mathf.RoundToInt(distFactor * dn.Get<int>());
				}
			}
			else
			{
				// Large rewards are given as a random item instead
				RandomGenerator rand = GameConfig.random;
				rewardItem = GameConfig.GenerateRandomItem(GameZone.challengeLevel, false, 2 + GameConfig.GetRandomQuality(2f, rand), rand);
				// Item rewards replace the resource rewards entirely.
				rew.children.Clear();
			}
			return true;
		}
	}
}
