/*
 * Builds a zone's playable terrain and fills it with guard buildings, and offers static helpers
 * that reshape the active terrain. GenerateLevel runs once from Start as a coroutine: it turns the
 * zone's blocked neighbours into an 8-bit mask, loads a cliff texture for that mask, generates the
 * terrain and then the pathfinding grid. Network processing stays off from Awake until the grid
 * exists, after which the host's join handler creates zone data, towns, guards and the reward
 * scale and sends them to other players through the SetZD and SetReward calls. FlattenTerrain and
 * ModifyTerrain edit a heightmap patch in normalized units, then invalidate pathfinding and raise
 * onTerrainModified.
 */
using UnityEngine;
using System.Collections;
using TNet;

public class ZoneCreator : TNBehaviour
{
	public delegate void OnTerrainModified ();

	static public int openSide;

	/// <summary>
	/// Static function that retrieves the 3x3 mask for the zone at the specified world map coordinates.
	/// </summary>

	static int GetMask (ZoneData[] zones, int size, int x, int y)
	{
		// Cells outside the map count as blocked, so a zone on the map edge sees a wall on that
		// side. The array is row-major, one row of size cells per y.
		if (x < 0 || y < 0 || x >= size || y >= size) return 1;
		ZoneData zone = zones[x + y * size];
		return zone.isBlocked ? 1 : 0;
	}

	/// <summary>
	/// Static function that retrieves the final mask complete with corners properly masked for the zone at the specified world map coordinates.
	/// </summary>

	static public int GetFullMask (ZoneData[] zones, int size, int x, int y)
	{
		int mask = 0;
		
		// A blocked zone skips the neighbour checks and gets all eight bits, 255.
		if (GetMask(zones, size, x, y) == 1)
		{
			for (int i = 0; i < 8; ++i) mask |= (1 << i);
			return mask;
		}

		// Bits go round the zone starting at the (-1,-1) corner, so even bits are corners and odd
		// bits are edges.
		mask |= GetMask(zones, size, x - 1, y - 1);
		mask |= GetMask(zones, size, x + 0, y - 1) << 1;
		mask |= GetMask(zones, size, x + 1, y - 1) << 2;
		mask |= GetMask(zones, size, x + 1, y + 0) << 3;
		mask |= GetMask(zones, size, x + 1, y + 1) << 4;
		mask |= GetMask(zones, size, x + 0, y + 1) << 5;
		mask |= GetMask(zones, size, x - 1, y + 1) << 6;
		mask |= GetMask(zones, size, x - 1, y + 0) << 7;
		
		return BlockCorners(mask);
	}

	/// <summary>
	/// Helper function that zeroes-out corners that are not needed.
	/// </summary>

	static int BlockCorners (int mask)
	{
		// Each set edge bit also sets both corners beside it. For example, only the (0,-1) edge
		// gives mask 2; 5 << 0 adds bits 0 and 2, giving 7.
		for (int i = 1; i < 8; i += 2)
		{
			if (((mask >> i) & 1) == 1)
			{
				mask |= 5 << (i - 1);
			}
		}

		// The edge at bit 7 sets bits 6 and 8. This line copies bit 8 onto bit 0, the corner that
		// closes the ring. Bit 8 itself stays in the returned value.
		mask |= mask >> 8;
		return mask;
	}

	/// <summary>
	/// Convert the specified mask, rotating it by 'shift' bits to the left.
	/// </summary>

	static string MaskToString (int mask, int shift)
	{
		// Rotates the low eight bits left by shift. Example: mask 7 with shift 2 gives part1 28
		// and part2 0, so the string is built from 28.
		int part1 = (mask << shift) & 0xFF;
		int part2 = (mask >> (8 - shift)) & 0xFF;
		return MaskToString(part1 | part2);
	}

	/// <summary>
	/// Convert the specified mask into its string equivalent.
	/// </summary>

	static string MaskToString (int mask)
	{
		string s = string.Empty;

		// Bit 0 is written first, so 7 becomes "11100000".
		for (int i = 0; i < 8; ++i)
		{
			if (((mask >> i) & 1) == 1) s += "1";
			else s += "0";
		}		
		return s;
	}

	/// <summary>
	/// Retrieve the 2D texture of the mask for the cell at the specified coordinates.
	/// </summary>

	static public Texture2D GetTexture (int x, int y, ref int rotation)
	{
		// Returns null with rotation unchanged when no world map is loaded.
		WorldData world = GameWorld.worldMap;
		if (world == null) return null;
		int mask = GetFullMask(world.zones, world.size, x, y);
		return GetTexture(mask, ref rotation);
	}

	/// <summary>
	/// Retrieve the 2D texture of the specified mask.
	/// </summary>

	static public Texture2D GetTexture (int mask, ref int rotation)
	{
		// Shifts of 0, 2, 4 and 6 bits each turn the ring by one side, since each side spans an
		// edge and a corner. The first rotation that has a texture resource wins, and its index 0
		// to 3 becomes rotation.
		for (int i = 0; i < 4; ++i)
		{
			string s = MaskToString(mask, i << 1);
			Texture2D tex = (Texture2D)Resources.Load("Masks/Map Mask - " + s, typeof(Texture2D));

			if (tex != null)
			{
				rotation = i;
				return tex;
			}
		}

		// When no rotation matches, rotation keeps its old value. A warning with the unrotated
		// bits is logged unless the mask is empty.
		if (mask != 0) Debug.LogWarning(MaskToString(mask, 0));
		return null;
	}

	/// <summary>
	/// Flatten the terrain at the specified position.
	/// </summary>

	static public void FlattenTerrain (Vector3 center, float radius, float border, float targetHeight, bool pow2 = false, bool flush = true, bool leaveMountains = false)
	{
		Terrain terrain = Terrain.activeTerrain;
		TerrainData td = terrain.terrainData;

		// Converts the world height into the 0..1 heightmap scale, measured from the terrain's
		// base.
		targetHeight -= terrain.transform.position.y;
		targetHeight /= td.size.y;
		targetHeight = Mathf.Clamp01(targetHeight);

		// widthF and heightF are heightmap samples per world unit. Radius and border use the
		// smaller of the two. With a 513 heightmap over 416 units this is 512/416, about 1.23.
		float doubleW = td.heightmapWidth - 1f;
		float doubleH = td.heightmapHeight - 1f;
		float widthF = doubleW / td.size.x;
		float heightF = doubleH / td.size.z;
		float size = Mathf.Min(widthF, heightF);
		radius *= size;
		border *= size;

		// This holds the patch's half-width, radius plus border, not a diameter. For radius 10 and
		// border 5 it is about 18.46 samples, which gives a 37-sample square.
		float diameter = radius + border;
		int size32 = Mathf.RoundToInt(diameter * 2f);
		// The terrain is assumed centred on the world origin, so world 0 maps to the middle of the
		// heightmap.
		Vector2 startPos = new Vector2(center.x * widthF - diameter + doubleW * 0.5f, center.z * heightF - diameter + doubleH * 0.5f);

		int left = Mathf.RoundToInt(startPos.x);
		int top = Mathf.RoundToInt(startPos.y);

		float[,] heights = td.GetHeights(left, top, size32, size32);

		Vector2 origin = new Vector2(diameter, diameter);
		bool useBorder = border > 0f;

		for (int y = 0; y < size32; ++y)
		{
			for (int x = 0; x < size32; ++x)
			{
				float height = heights[y, x];
				Vector2 point = new Vector2(x, y);
				float dist = (point - origin).magnitude;
				// The weight is 0 inside radius, where the sample becomes the target, and 1 past
				// radius plus border, where the original is kept. It ramps linearly across the
				// border; with no border the edge is a hard step.
				float w = useBorder ? Mathf.Clamp01((dist - radius) / border) : (dist > radius ? 1f : 0f);
				if (pow2) w *= w;
				// Adds the cube of the normalized height, so high ground resists flattening. A
				// sample at 0.8 gains 0.512.
				if (leaveMountains) w += height * height * height;
				heights[y, x] = Mathf.Lerp(targetHeight, height, Mathf.Clamp01(w));
			}
		}

		td.SetHeights(left, top, heights);

		if (flush)
		{
			terrain.Flush();
		}

		// Pathfinding data built from the old heights must be refreshed after every edit.
		if (Pathfinding.instance != null)
		{
			Pathfinding.instance.Invalidate();
		}

		if (onTerrainModified != null)
		{
			onTerrainModified();
		}
	}

	/// <summary>
	/// Modify the terrain at the specified position.
	/// </summary>

	static public void ModifyTerrain (Vector3 center, float radius, float amount, float minHeight, float maxHeight, bool leaveMountains)
	{
		Terrain terrain = Terrain.activeTerrain;
		TerrainData td = terrain.terrainData;

		// Amount is in world units, so convert it to height
		float offset = terrain.transform.position.y;
		// The amount and both limits become normalized heights. The midpoint of the limits is
		// where edits apply at full strength.
		amount /= td.size.y;
		maxHeight = Mathf.Clamp01((maxHeight - offset) / td.size.y);
		minHeight = Mathf.Clamp01((minHeight - offset) / td.size.y);
		float targetHeight = Mathf.Lerp(maxHeight, minHeight, 0.5f);
		// Scales distance from the midpoint so it reaches 1 at either limit. With limits 0.25 and
		// 0.75 the factor is 1, and a sample at 0.7 gets heightWeight 0.2.
		float gradientMin = 0.5f / (maxHeight - minHeight);

		float doubleW = td.heightmapWidth - 1f;
		float doubleH = td.heightmapHeight - 1f;
		float widthF = doubleW / td.size.x;
		float heightF = doubleH / td.size.z;
		float size = Mathf.Min(widthF, heightF);
		radius *= size;
		float _radius = radius;
		float diameter = _radius * 2;
		int size32 = Mathf.RoundToInt(diameter);
		Vector2 startPos = new Vector2(center.x * widthF - _radius + doubleW * 0.5f, center.z * heightF - _radius + doubleH * 0.5f);

		int left = Mathf.RoundToInt(startPos.x);
		int top = Mathf.RoundToInt(startPos.y);

		float[,] heights = td.GetHeights(left, top, size32, size32);

		Vector2 origin = new Vector2(_radius, _radius);

		for (int y = 0; y < size32; ++y)
		{
			for (int x = 0; x < size32; ++x)
			{
				float height = heights[y, x];
				float newHeight = Mathf.Clamp(height + amount, minHeight, maxHeight);
				Vector2 point = new Vector2(x, y);

				float dist = (point - origin).magnitude;
				float weight = Mathf.Clamp01(dist / radius);
				// Radial falloff: 1 at the centre and 0 at the radius, dropping faster toward the
				// edge.
				weight = 1f - weight * weight;

				float heightWeight = Mathf.Clamp01(Mathf.Abs(targetHeight - height) * gradientMin);
				// Heights near the limits change less. The 0.2 example above keeps 0.96 of the
				// radial weight.
				weight *= 1f - heightWeight * heightWeight;
				// Unlike FlattenTerrain, this subtracts the cubed height, so high samples move
				// less or not at all.
				if (leaveMountains) weight -= height * height * height;

				heights[y, x] = Mathf.Lerp(height, newHeight, Mathf.Clamp01(weight));
			}
		}

		td.SetHeights(left, top, heights);
		terrain.Flush();

		if (Pathfinding.instance != null)
		{
			Pathfinding.instance.Invalidate();
		}

		if (onTerrainModified != null)
		{
			onTerrainModified();
		}
	}

	/// <summary>
	/// Invoked after every FlattenTerrain or ModifyTerrain call, once the pathfinding refresh has
	/// been requested.
	/// </summary>
	static public OnTerrainModified onTerrainModified = null;

	public CreateMaskedTerrain createTerrain;
	public PhysicMaterial material;
	public Material ch13Water;

	/// <summary>
	/// Filled by SetZD on clients or created by the host in OnNetworkJoinChannel.
	/// </summary>
	[System.NonSerialized] ZoneData mZone;
	[System.NonSerialized] ProceduralTowns mTowns;
	/// <summary>
	/// Becomes true on the first SetReward, after which the reward scale can only go down.
	/// </summary>
	[System.NonSerialized] bool mLootSet = false;
	
	void Awake ()
	{
		// Fog of war waits until GenerateLevel finishes. Network processing stays off until the
		// pathfinding grid exists.
		FOWSystem.readyToCreate = false;
		TNManager.AddRCCs(this);
		TNManager.isActive = false;
	}

	void Start () { StartCoroutine(GenerateLevel()); }

	IEnumerator GenerateLevel ()
	{
		// Show the loading screen
		UILoadingScreen.Show("Generating terrain...", 0.2f);
		
		// Just in case, wait for the loading screen to finish
		yield return null;

		WorldData map = GameWorld.worldMap;

		// The network channel id doubles as the zone id for map lookup and seeding.
		GameZone.id = TNManager.channelID;

		if (map == null)
		{
			Debug.LogError("No world instance found");
			TNManager.Disconnect();
			yield return null;
		}
		else if (map.zones == null || map.zones.Length == 0)
		{
			TNManager.Disconnect();
			yield return null;
		}

		// Generation runs only while TNManager reports a connection.
		if (TNManager.isConnected)
		{
			// The default mask is 'completely blocked'
			int mask = 255;

			// Retrieve the zone
			if (mZone == null) mZone = map.GetZone(GameZone.id);

			// Get the terrain mask
			if (mZone != null) mask = GetFullMask(map.zones, map.size, mZone.x, mZone.y);

			// Ensure the terrain is created
			if (createTerrain == null)
			{
				int climate = (int)GameWorld.regionalClimate;
				// Positive climates get a "+" so they match child object names such as "+2", "-3"
				// or "0".
				string climateName = climate.ToString();

				if (climate > 0)
					climateName = "+" + climateName;

				GameObject climateGO = transform.FindChild(climateName).gameObject;
				NGUITools.SetActive(climateGO, true);
				createTerrain = climateGO.GetComponent<CreateMaskedTerrain>();
			}

			// Create the terrain data
			TerrainData td = new TerrainData();
			// A 416 by 416 terrain placed at -208 on both axes is centred on the origin, which
			// FlattenTerrain and the guard placement range rely on.
			td.heightmapResolution = 513;
			td.alphamapResolution = 16;
			td.SetDetailResolution(0, 16);
			td.size = new Vector3(416f, 16f, 416f);
			td.physicMaterial = material;

			// Create the terrain
			GameObject go = new GameObject("Terrain");
			go.layer = LayerMask.NameToLayer("Terrain");
			Terrain terrain = go.AddComponent<Terrain>();
			terrain.transform.position = new Vector3(-208f, -7.5f, -208f);
			terrain.terrainData = td;
			terrain.castShadows = false;
			
			// Create the terrain
			RandomGenerator random = new RandomGenerator((uint)GameZone.id);
			createTerrain.terrain = terrain;
			// Seeding from the world seed plus a value drawn from the zone id gives each zone the
			// same terrain on every run.
			createTerrain.seed = map.seed + (int)random.GenerateUint();
			// Also stores the matched rotation in cliffRotation, which later picks the open side.
			createTerrain.cliffMask = GetTexture(mask, ref createTerrain.cliffRotation);

			if (GameZone.challengeLevel > 12)
			{
				createTerrain.paintTerrain.fogColor = Color.white;
			}

			yield return StartCoroutine(createTerrain.ContinueGeneration(GameConfig.terrainMaskLimit, 0.2f, 0.7f, false));

			// Create the terrain collider
			TerrainCollider col = go.AddComponent<TerrainCollider>();
			col.terrainData = td;

			// Generate the nav grid in the center to match the rotation of the masked terrain
			UILoadingScreen.Show("Generating pathfinding grid...", 0.7f);
			yield return null;

			// -1 means no open side: either no pathfinding exists or the zone is fully blocked.
			openSide = -1;

			if (Pathfinding.instance != null)
			{
				Vector3 pos = Vector3.zero;

				if (mask != 255)
				{
					openSide = createTerrain.cliffRotation;

					// The grid starts 127 units from the centre on the side the cliff rotation
					// leaves open: rotation 0 faces -x, 1 faces +z, 2 faces +x and 3 faces -z.
					if (openSide == 0) pos = new Vector3(-127f, 0f, 0f);
					else if (openSide == 1) pos = new Vector3(0f, 0f, 127f);
					else if (openSide == 2) pos = new Vector3(127f, 0f, 0f);
					else if (openSide == 3) pos = new Vector3(0f, 0f, -127f);
				}

				Pathfinding.instance.reachableMaxHeight = -0.7f;
				Pathfinding.instance.startingPos = pos;
				Pathfinding.instance.Generate(false);
			}
			else Debug.LogWarning("No pathfinding found", this);

			// Offline, the join handler is called directly so towns and guards are still placed.
			if (TNManager.isConnected)
			{
				TNManager.isActive = true;
			}
			else
			{
				OnNetworkJoinChannel(true, null);
			}

			// Wait until the zone data has been assigned
			UILoadingScreen.Show("Placing towns...", 0.72f);
			// Waits for the zone to be ready, and stops early if the connection drops.
			while (!GameZone.isReady)
			{
				if (!TNManager.isConnected) break;
				yield return null;
			}

			if (createTerrain.placeTrees != null)
			{
				UILoadingScreen.Show("Painting trees...", 0.9f);
				yield return null;
				createTerrain.placeTrees.Repaint();
				yield return null;
				UILoadingScreen.Show("Merging trees...", 0.95f);
				yield return null;
			}

			// Join a game
			if (TNManager.isConnected)
			{
				UILoadingScreen.Show(string.Empty, 1f);
				FOWSystem.readyToCreate = true;
			}
			else
			{
				// A lost connection shows a message for two seconds, then loads the first scene.
				UILoadingScreen.Show("Disconnected!", 0f);
				yield return new WaitForSeconds(2f);
				Application.LoadLevel(0);
			}
		}
	}

	/// <summary>
	/// Receives the host's zone data. Ship stats are recalculated because they depend on the zone's
	/// level and region type.
	/// </summary>
	[RFC]
	void SetZD (ZoneData zd, int regionType)
	{
		mZone = zd;
		GameZone.initialLevel = zd.challengeLevel;
		GameZone.regionType = (GameZone.RegionType)regionType;

		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];
			ship.UpdateStatsAndTalents();
		}
	}

	void OnNetworkJoinChannel (bool success, string msg)
	{
		// Only the host builds zone contents; other players get them through the calls it sends.
		if (!success) return;

		if (TNManager.isHosting)
		{
			// Create the zone data if it's missing
			if (mZone == null)
			{
				// A zone missing from the world map is created blocked. Combat and Heroic zones
				// get seven towns in slot 0 plus one for the player's faction; Questing zones get
				// eight for the player's faction.
				mZone = new ZoneData();
				mZone.id = GameZone.id;
				mZone.isBlocked = true;
				mZone.challengeLevel = GameZone.initialLevel;

				if (GameZone.regionType == GameZone.RegionType.Combat ||
					GameZone.regionType == GameZone.RegionType.Heroic)
				{
					mZone.factions[0] = 7;
					mZone.factions[MyPlayer.savedFaction] = 1;
				}
				else if (GameZone.regionType == GameZone.RegionType.Questing)
				{
					mZone.factions[MyPlayer.savedFaction] = 8;
				}

				// Send this world's base data to other players
				tno.Send("SetZD", Target.OthersSaved, mZone, (int)GameZone.regionType);
			}

			// Town and guard placement use this seed, so they repeat for the same world and zone.
			int seed = GameWorld.seed + mZone.id;

			mTowns = createTerrain.GetComponent<ProceduralTowns>();
			if (mTowns == null) mTowns = GetComponent<ProceduralTowns>();
			// Without ProceduralTowns the handler stops here, and the reward below is not set
			// either.
			if (mTowns == null) return;

			mTowns.DetermineSpots();

			// Must do this after GameZone.isReady!
			if (!GameZone.isReady && GameTown.list.size == 0)
			{
				if (mZone.townCount > 0)
				{
					TNet.List<Vector3> pos = new TNet.List<Vector3>();
					TNet.List<int> factionList = new TNet.List<int>();
					mTowns.PlaceRandomTowns(seed, mZone.factions, pos, factionList);
					PlaceBuildings(seed, pos, factionList);
				}
				else
				{
					GameZone.isReady = true;
				}
			}

			// Set the reward on all players
			if (!mLootSet || GameConfig.challengeMultiplier < GameConfig.rewardScale)
			{
				SetReward(GameConfig.challengeMultiplier);
				tno.Send("SetReward", Target.OthersSaved, GameConfig.challengeMultiplier);
			}
		}
	}

	[RFC] protected void SetReward (float val)
	{
		// Very first SetReward call
		if (!mLootSet)
		{
			mLootSet = true;
			GameConfig.rewardScale = val;
		}
		else if (GameConfig.rewardScale > val)
		{
			GameConfig.rewardScale = val;
		}
	}

	void PlaceBuildings (int seed, List<Vector3> towns, List<int> factions)
	{
		RandomGenerator rand = new RandomGenerator((uint)(seed + 8353567));
		List<Vector3> uniquePositions = new List<Vector3>();
		int difficulty = GameZone.challengeLevel;
		// Example: 3 towns at difficulty 5 give 3 * 2 + 5 = 11 guards. Above 12, 17 and 24 fixed
		// counts of 30, 45 and 80 replace this.
		int guardCount = towns.size * Mathf.Min(2, difficulty) + difficulty;

		if (difficulty > 24) guardCount = 80;
		else if (difficulty > 17) guardCount = 45;
		else if (difficulty > 12) guardCount = 30;

		// The loop stops at 600 tries even if fewer guards were placed.
		for (int attempts = 0; attempts < 600 && uniquePositions.size < guardCount; ++attempts)
		{
			float x = rand.Range(-120f, 120f);
			float z = rand.Range(-120f, 120f);
			Vector3 atRandomPosition = new Vector3(x, 0f, z);
			PFNode ptOnMesh = Pathfinding.instance.FindClosestValidNode(atRandomPosition, 0.2f, 1f, true, false, false);

			if (ptOnMesh == null) continue;
			bool valid = true;

			// Avoid placing guards too close to towns
			if (towns != null && towns.size > 0)
			{
				for (int i = 0; i < towns.size; ++i)
				{
					// Squared flat distances: at least 10 units from any town and 15 units from
					// any other guard.
					if (GameTools.GetFlatSqrDistance(ptOnMesh.pos, towns[i]) < 100f)
					{
						valid = false;
						break;
					}
				}

				if (!valid) continue;
			}

			// Don't place guards next to each other
			for (int i = 0; i < uniquePositions.size; ++i)
			{
				if (GameTools.GetFlatSqrDistance(ptOnMesh.pos, uniquePositions[i]) < 225f)
				{
					valid = false;
					break;
				}
			}

			if (!valid) continue;

			// Avoid placing guards in shallow water
			PFNode deepWater = Pathfinding.instance.FindClosestValidNode(ptOnMesh.pos, -10f, -0.5f, true, true, false);
			if (deepWater == null) valid = false;

			// The second search must find a node within 5 units, or the spot is skipped. A null
			// result fails on valid before its position is read.
			if (valid && GameTools.GetFlatSqrDistance(ptOnMesh.pos, deepWater.pos) < 25f)
			{
				uniquePositions.Add(ptOnMesh.pos);

				// Choose the closest factions
				int f = 0;
				float minDist = float.MaxValue;

				// The guard takes the faction of its nearest town, or 0 when there are no towns.
				for (int i = 0; i < towns.size; ++i)
				{
					float dist = (towns[i] - ptOnMesh.pos).sqrMagnitude;

					if (dist < minDist)
					{
						minDist = dist;
						f = factions[i];
					}
				}

				bool isLighthouse = false;

				// Lighthouse odds are 1 in 2 below difficulty 4, 1 in 3 below 8 and 1 in 4 below
				// 12; from 12 up only towers are built.
				if (difficulty < 4) isLighthouse = (rand.Range(2) == 0);
				else if (difficulty < 8) isLighthouse = (rand.Range(3) == 0);
				else if (difficulty < 12) isLighthouse = (rand.Range(4) == 0);

				if (isLighthouse)
				{
					GameBuilding.Create("Prefabs/Lighthouse", ptOnMesh.pos, GameConfig.random.Range(0f, 360f), 1.25f, 1f, f, 1f);
				}
				else
				{
					float scale = 2f;
					string prefab = "Prefabs/Guard Tower S3";

					float chance = GameConfig.random.value;

					// Above 12 the tier is always S4. Lower difficulties mix tiers: at difficulty
					// 4, a roll under 0.1 gives S3 and anything else gives S2. At 2 or below, S2
					// has a difficulty * 5% chance and S1 takes the rest.
					if (difficulty > 12 || chance < (difficulty - 7) * 0.05f)
					{
						prefab = "Prefabs/Guard Tower S4";
						scale = 2f;
					}
					else if (difficulty > 5 || chance < (difficulty - 2) * 0.05f)
					{
						prefab = "Prefabs/Guard Tower S3";
						scale = 2f;
					}
					else if (difficulty > 2 || chance < difficulty * 0.05f)
					{
						prefab = "Prefabs/Guard Tower S2";
						scale = 1.75f;
					}
					else
					{
						prefab = "Prefabs/Guard Tower S1";
						scale = 1.25f;
					}

					GameBuilding.Create(prefab, ptOnMesh.pos, Random.Range(0f, 360f), scale, 1f, f, 1f);
				}
			}
		}
	}
}
