using UnityEngine;
using System.IO;
using TNet;

/// <summary>
/// Serializeable world data. Is generated each time a new world is started.
/// </summary>

[System.Serializable]
public class WorldData : IBinarySerializable
{
	#region Faction growth structures

	/// <summary>
	/// Container used when generating faction merges.
	/// </summary>

	class GenFaction
	{
		public int id;
		public PFQuery pathToCenter;
		public int explorationIndex = -1;
		public int influence = 8;
		public List<int> zones = new List<int>();
		public bool canExpand = true;
	}

	/// <summary>
	/// Container used when generating values for each zone.
	/// </summary>

	class GenZone
	{
		public int x;
		public int y;
		public bool isBlocked;
		public int factionCount;
		public bool isUsable;
		public byte[] factions = new byte[8];
		/// <summary>
		/// 255 means not yet reached.
		/// </summary>
		public byte[] distance = new byte[] {255,255,255, 255,255,255, 255,255 };

		public bool isNeutral	{ get { return factionCount == 0; } }
		public bool isContested { get { return factionCount > 1; } }

		public bool HasFaction (int id)
		{
			// Faction ids are 1-based and stored at id - 1 in the 8-entry arrays, so id must be 1
			// to 8.
			--id;
			if (isBlocked) return false;
			return factions[id] != 0;
		}

		public bool SetFaction (int id, int towns, int dist)
		{
			--id;
			if (isBlocked) return false;
			// A faction claims a zone once. Storing 0 towns leaves the slot empty, so the claim
			// can be repeated.
			if (factions[id] != 0) return false;
			factions[id] = (byte)towns;
			distance[id] = (byte)dist;
			// The count is rebuilt from every slot so isNeutral and isContested stay current.
			// isUsable marks that some faction reached the zone, even with a 0 claim.
			factionCount = 0;
			isUsable = true;

			for (int i = 0; i < factions.Length; ++i)
				if (factions[i] != 0)
					++factionCount;

			return true;
		}
	}

	#endregion

	[SerializeField] int mSize;
	[SerializeField] ZoneData[] mZones;
	[SerializeField] int mSeed = 1371987201;

	/// <summary>
	/// Random seed that, along with the world size, is used to generate the world data.
	/// </summary>

	public int seed { get { return mSeed; } }

	/// <summary>
	/// Width and height of the world.
	/// </summary>

	public int size { get { return mSize; } }

	/// <summary>
	/// World data can be accessed by the index of the zone, such as zone.id
	/// </summary>

	public ZoneData[] zones { get { return mZones; } }

	/// <summary>
	/// Retrieve a specific zone.
	/// </summary>

	public ZoneData GetZone (int x, int y)
	{
		if (x < 0 || y < 0) return null;
		if (x >= size || y >= mSize) return null;
		// Zones are stored row-major: with size 10, (3, 2) is index 23.
		int i = x + y * mSize;
		return (mZones != null && i < mZones.Length) ? mZones[i] : null;
	}

	/// <summary>
	/// Retrieve a specific zone.
	/// </summary>

	public ZoneData GetZone (int id) { return (id > -1 && id < mZones.Length) ? mZones[id] : null; }

	/// <summary>
	/// Get the owner of the specified zone.
	/// </summary>

	public int GetZoneOwner (int x, int y)
	{
		if (x < 0 || y < 0) return 0;
		if (x >= size || y >= mSize) return 0;
		return mZones[x + y * mSize].zoneOwner;
	}

	/// <summary>
	/// Get the owner of the specified zone.
	/// </summary>

	public int GetZoneOwner (int id) { return (id > -1 && id < mZones.Length) ? mZones[id].zoneOwner : 0; }

	/// <summary>
	/// Whether the specified zone is blocked and cannot be entered at all.
	/// </summary>

	public bool IsBlocked (int x, int y)
	{
		// Off-map coordinates count as blocked, so edge zones have fewer neighbours.
		if (x < 0 || x >= mSize) return true;
		if (y < 0 || y >= mSize) return true;
		ZoneData p = mZones[x + y * mSize];
		return p.isBlocked;
	}

	/// <summary>
	/// How many total neighbors does this zone have?
	/// </summary>

	public int CountNeighbours (int x, int y)
	{
		if (IsBlocked(x, y)) return 0;
		int count = 0;
		if (!IsBlocked(x - 1, y)) ++count;
		if (!IsBlocked(x + 1, y)) ++count;
		if (!IsBlocked(x, y - 1)) ++count;
		if (!IsBlocked(x, y + 1)) ++count;
		return count;
	}

	/// <summary>
	/// Check to see if the specified zone is a valid starting point.
	/// </summary>

	public bool IsValidStartingPoint (int x, int y)
	{
		// A valid start is a dead end: it has exactly one open neighbour, and no adjacent zone has
		// more than two. Blocked adjacent zones count as 0.
		if (CountNeighbours(x, y) != 1 ||
			CountNeighbours(x - 1, y) > 2 ||
			CountNeighbours(x + 1, y) > 2 ||
			CountNeighbours(x, y - 1) > 2 ||
			CountNeighbours(x, y + 1) > 2) return false;
		return true;
	}

	/// <summary>
	/// Generate world data using the specified seed and world size.
	/// </summary>

	public void Generate (int seed, int size, int desiredZones, int blockedChance)
	{
		if (GameConfig.data == null)
		{
			Debug.LogWarning("Game data not present -- forcing it to load");
			GameConfig.LoadLocalData();
			if (GameConfig.data == null) return;
		}

		TNet.DataNode factions = GameConfig.data.GetChild("Factions");

		if (factions == null)
		{
			Debug.LogError("Unable to find the 'Factions' section in the config file");
			return;
		}

		mSeed = seed;
		mSize = size;
		var genFactions = new List<GenFaction>();
		var totalCount = size * size;
		var zones = new GenZone[totalCount];
		int halfSize = (size >> 1);

		// Simple path system for determining distance between positions
		GameObject go = new GameObject("PF");
		var pf = go.AddComponent<Pathfinding>();
		pf.globalPathfinding = false;
		pf.diagonalMovement = false;

		var rand = new RandomGenerator((uint)mSeed);

		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				var wp = new GenZone();
				wp.x = x;
				wp.y = y;

				// Only zones estimated more than 10 steps from the centre can be blocked. A
				// blockedChance of 0 disables blocking, and larger values make it rarer.
				if (blockedChance > 0 && pf.GetOverestimate(x, y, halfSize, halfSize) > 10)
				{
					if (rand.Range(20) % blockedChance == 0) wp.isBlocked = true;
				}
				zones[x + y * size] = wp;
			}
		}

		int startIndex = halfSize + halfSize * size;

		// The centre and the two zones in each straight direction are always open. Staying inside
		// the array here needs a size of at least 5.
		zones[startIndex].isBlocked = false;
		zones[startIndex - 1].isBlocked = false;
		zones[startIndex - 2].isBlocked = false;
		zones[startIndex + 1].isBlocked = false;
		zones[startIndex + 2].isBlocked = false;
		zones[startIndex - size].isBlocked = false;
		zones[startIndex + size].isBlocked = false;
		zones[startIndex - size - size].isBlocked = false;
		zones[startIndex + size + size].isBlocked = false;

		// Fill in the movement grid for pathfinding
		bool[,] passable = new bool[mSize, mSize];

		for (int y = 0; y < mSize; ++y)
			for (int x = 0; x < mSize; ++x)
				passable[x, y] = !zones[x + y * size].isBlocked;

		pf.SetGrid(passable);

		// Place random factions
		var spawnCol = new List<int>();
		for (int i = 0; i < 8; ++i) spawnCol.Add(i);
		int sizeThird = Mathf.RoundToInt(size * 0.33333f);
		int sizeTwoThird = Mathf.RoundToInt(size * 0.66667f);
		int maxSize = size;
		bool corner1 = false;
		bool corner6 = false;

		for (int i = 0; i < 8; ++i)
		{
			// Each of the 8 factions draws a different cell of a 3x3 grid of thirds, excluding the
			// middle cell. For example, size 30 splits at 10 and 20.
			int repeatIndex = (int)(rand.GenerateUint() % spawnCol.size);
			int spawnID = spawnCol[repeatIndex];
			spawnCol.RemoveAt(repeatIndex);

			// After 100 rejected tries the faction is skipped, so genFactions can hold fewer than
			// 8 entries, with gaps in the ids.
			for (int b = 0; b < 100; ++b)
			{
				int x;
				int y;

				if (spawnID == 0)
				{
					x = rand.Range(0, sizeThird - 1);
					y = rand.Range(0, sizeThird - 1);
				}
				else if (spawnID == 1)
				{
					x = rand.Range(sizeThird, sizeTwoThird);
					y = rand.Range(0, sizeThird - 1);
				}
				else if (spawnID == 2)
				{
					x = rand.Range(sizeTwoThird + 1, maxSize);
					y = rand.Range(0, sizeThird - 1);
				}
				else if (spawnID == 3)
				{
					x = rand.Range(0, sizeThird - 1);
					y = rand.Range(sizeThird, sizeTwoThird);
				}
				else if (spawnID == 4)
				{
					x = rand.Range(sizeTwoThird + 1, maxSize);
					y = rand.Range(sizeThird, sizeTwoThird);
				}
				else if (spawnID == 5)
				{
					x = rand.Range(0, sizeThird - 1);
					y = rand.Range(sizeTwoThird + 1, maxSize);
				}
				else if (spawnID == 6)
				{
					x = rand.Range(sizeThird, sizeTwoThird);
					y = rand.Range(sizeTwoThird + 1, maxSize);
				}
				else
				{
					x = rand.Range(sizeTwoThird + 1, maxSize);
					y = rand.Range(sizeTwoThird + 1, maxSize);
				}

				// Force extra factions into a corner
				bool test1 = false;
				bool test6 = false;

				// Only the first faction placed in cell 1 is pinned to row 0, and only the first
				// in cell 6 to the last row.
				if (!corner1 && spawnID == 1)
				{
					test1 = true;
					y = 0;
				}
				else if (!corner6 && spawnID == 6)
				{
					test6 = true;
					y = size - 1;
				}

				var index = x + y * size;
				// A home zone must be open, unclaimed and able to reach the centre.
				if (zones[index].isBlocked || !zones[index].isNeutral) continue;

				// Query the path from this zone to the center
				var path = pf.ExecuteQuery(x, y, halfSize, halfSize);
				if (!path.canReachTarget) continue;

				// Create this faction in the specified zone
				var wp = zones[index];
				int factionID = i + 1;

				var fac = new GenFaction();
				fac.id = factionID;
				fac.zones.Add(index);
				fac.explorationIndex = 1;
				fac.pathToCenter = path;

				wp.SetFaction(factionID, 8, 0);
				genFactions.Add(fac);

				if (test1) corner1 = true;
				if (test6) corner6 = true;
				break;
			}
		}

		// Step 1: Make sure that each faction gets a chance to be in direct contact with its neighbor
		ExploreTheWorld(zones, genFactions, rand, desiredZones);
		// The pathfinder is destroyed only after exploration, which walks the paths it returned.
		NGUITools.Destroy(go);

		// Transfer data from generator into world data
		mZones = new ZoneData[zones.Length];

		for (int y = 0; y < size; ++y)
		{
			for (int x = 0; x < size; ++x)
			{
				var gz = zones[x + y * size];
				var zd = new ZoneData();
				zd.id = x + y * size;
				zd.x = x;
				zd.y = y;
				// Zones that no faction reached during exploration become blocked in the final
				// map.
				zd.isBlocked = !gz.isUsable || gz.isBlocked;
				mZones[zd.id] = zd;
			}
		}

		// Keep only the factions that start on a valid starting point
		int newFaction = 0;

		// i advances only when a faction is kept, because RemoveAt shifts the next entry into
		// position i. A faction is kept only if its list position is below the configured faction
		// count and its home is a valid starting point.
		for (int i = 0; i < genFactions.size; )
		{
			ZoneData gfZone = GetZone(genFactions[i].zones[0]);

			if (i < factions.children.size && IsValidStartingPoint(gfZone.x, gfZone.y))
			{
				++newFaction;
				++i;
			}
			else
			{
				genFactions.RemoveAt(i);
			}
		}

		if (newFaction > factions.children.size - 1)
			newFaction = factions.children.size - 1;

		// Finally, grow the factions using simplistic distance-based rules
		// where the closest target will claim the middle
		GrowFactions(genFactions);
	}

	/// <summary>
	/// Retrieve the specified faction's home zone ID.
	/// </summary>

	public int GetFactionHome (int factionID)
	{
		int bestDist = 1000;
		int best = -1;

		if (mZones != null)
		{
			for (int i = 0, imax = mZones.Length; i < imax; ++i)
			{
				ZoneData zd = mZones[i];
				// Picks the zone with the lowest challenge level among zones where the faction
				// holds a value, or -1 if there is none.
				if (zd == null || zd.factions[factionID] == 0) continue;
				int ch = zd.challengeLevel;
				if (ch < bestDist)
				{
					bestDist = ch;
					best = i;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Resets all factions to their starting positions.
	/// </summary>

	public void GrowFactions () { GrowFactions(null); }
	static internal bool IsPlayable (DataNode faction)
	{
		// When missing, playable defaults to true and inviteOnly to false.
		if (!faction.GetChild<bool>("playable", true)) return false;
		if (faction.GetChild<bool>("inviteOnly", false)) return false;
		return true;
	}

	/// <summary>
	/// Find the largest region belonging to the specified faction.
	/// </summary>

	public int GetLargestFactionRegion (int factionID)
	{
		int max = 0;
		int index = -1;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData zone = mZones[i];
			// Ties keep the first zone found; the result is -1 when the faction holds nothing.
			if (zone.factions[factionID] == 0) continue;
			int val = zone.factions[factionID];

			if (val > max)
			{
				max = val;
				index = i;
			}
		}
		return index;
	}

	/// <summary>
	/// Resets all factions to their starting positions.
	/// </summary>

	void GrowFactions (List<GenFaction> genFactions)
	{
		if (mZones == null) return;

		TNet.DataNode factions = GameConfig.factions;
		int factionCount = factions.children.size;

		// First step: Eliminate all regions except for the small starting ones and reset distance calculations
		int playableFactions = 0;
		for (int i = 0; i < factionCount; ++i) if (IsPlayable(factions.children[i])) ++playableFactions;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			var zone = mZones[i];
			// 255 marks a slot as unreached, including slot 0.
			for (int b = 0, bmax = zone.factions.Length; b < bmax; ++b)
				zone.distance[b] = 255;
		}

		// Prepopulate the map with factions
		for (int i = 0, b = 0; i < factionCount; ++i)
		{
			if (genFactions != null && b >= genFactions.Count) break;
			if (!IsPlayable(factions.children[i])) continue;

			// Find the largest faction region in case there are multiple zones
			int index = (genFactions != null) ? genFactions[b].zones[0] : GetLargestFactionRegion(b + 1);

			if (index != -1)
			{
				// The b-th playable faction takes slot b + 1, so surviving generated factions are
				// renumbered in list order, whatever ids they had during generation.
				mZones[index].factions[(b + 1)] = 8;
				mZones[index].distance[(b + 1)] = 0;
			}
			++b;
		}

		// Second step: Expand each faction one by one
		for (int f = 0; f < playableFactions; )
		{
			if (genFactions != null && f >= genFactions.Count) { ++f; continue; }

			// Find the largest faction region in case there are multiple zones
			int index = (genFactions != null) ? genFactions[f].zones[0] : GetLargestFactionRegion(f + 1);
			if (index == -1) { ++f; continue; }

			ZoneData home = mZones[index];
			// f is advanced before the flood fill. The fill then writes distance[f] using the
			// 1-based slot that the prepopulation step seeded with distance 0 for this faction.
			++f;

			List<ZoneData> test = new List<ZoneData>();
			test.Add(home);

			for (;;)
			{
				if (test.size == 0) break;
				ZoneData zone = test[0];
				test.RemoveAt(0);

				int x = zone.x;
				int y = zone.y;

				if (x > 0)
				{
					ZoneData other = mZones[x - 1 + y * size];

					if (!other.isBlocked)
					{
						if (other.distance[f] == 255)
						{
							// The queue is first-in first-out, so the first distance set for a
							// zone is already the shortest.
							other.distance[f] = (byte)(zone.distance[f] + 1);
							test.Add(other);
						}
						else
						{
							other.distance[f] = (byte)Mathf.Min(other.distance[f], zone.distance[f] + 1);
						}
					}
				}

				if (x < size - 1)
				{
					ZoneData other = mZones[x + 1 + y * size];

					if (!other.isBlocked)
					{
						if (other.distance[f] == 255)
						{
							other.distance[f] = (byte)(zone.distance[f] + 1);
							test.Add(other);
						}
						else
						{
							other.distance[f] = (byte)Mathf.Min(other.distance[f], zone.distance[f] + 1);
						}
					}
				}

				if (y > 0)
				{
					ZoneData other = mZones[x + (y - 1) * size];

					if (!other.isBlocked)
					{
						if (other.distance[f] == 255)
						{
							other.distance[f] = (byte)(zone.distance[f] + 1);
							test.Add(other);
						}
						else
						{
							other.distance[f] = (byte)Mathf.Min(other.distance[f], zone.distance[f] + 1);
						}
					}
				}

				if (y < size - 1)
				{
					ZoneData other = mZones[x + (y + 1) * size];

					if (!other.isBlocked)
					{
						if (other.distance[f] == 255)
						{
							other.distance[f] = (byte)(zone.distance[f] + 1);
							test.Add(other);
						}
						else
						{
							other.distance[f] = (byte)Mathf.Min(other.distance[f], zone.distance[f] + 1);
						}
					}
				}
			}
		}

		// Final distribution of factions
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData zone = mZones[i];
			if (zone.isBlocked) continue;

			for (int f = 0; f < factionCount; ++f)
			{
				int distance = int.MaxValue;

				for (int b = 0; b < factionCount; ++b)
				{
					// Reads slots 1 to factionCount, so the zone arrays need factionCount + 1
					// entries. Zones one and two steps from a home get 4 and 2.
					int index = b + 1; // Skip index 0 as that's the zone count
					int dis = zone.distance[index];

					if (dis == 1)
					{
						zone.factions[index] = 4;
					}
					else if (dis == 2)
					{
						zone.factions[index] = 2;
					}

					distance = Mathf.Min(distance, dis);
				}

				// Distance value is used for determining challenge level
				zone.distance[0] = (byte)distance;
			}
		}

		float[] sampledCurve = GameConfig.data.GetChild<float[]>("challengeCurve");

		if (sampledCurve == null)
		{
			sampledCurve = new float[] { 0f, 1f };
		}

		int sample = sampledCurve.Length;
		AnimationCurve distanceCurve = new AnimationCurve();

		// Keys are spread evenly from 0 to 1. Without config data the curve is a straight line
		// from 0 to 1.
		for (int i = 0; i < sample; ++i)
			distanceCurve.AddKey((float)i / (sample - 1), sampledCurve[i]);

		// Assign challenge levels based on the minimum/maximum challenge level, calculated curve,
		// and the target player's level
		int challengeMin = 0;
		int challengeMax = 13;

		string p0 = PlayerPrefs.GetString("ChMin");
		string p1 = PlayerPrefs.GetString("ChMax");

		// int.TryParse sets the value to 0 when parsing fails, so a stored non-numeric string
		// yields 0 rather than the default.
		if (!string.IsNullOrEmpty(p0)) int.TryParse(p0, out challengeMin);
		if (!string.IsNullOrEmpty(p1)) int.TryParse(p1, out challengeMax);

		challengeMin = Mathf.Clamp(challengeMin, 0, GameConfig.maximumChallengeLevel);
		challengeMax = Mathf.Clamp(challengeMax, 0, GameConfig.maximumChallengeLevel);

		// Determine the difference between the lowest and highest distance
		int distMin = int.MaxValue;
		int distMax = int.MinValue;

		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData zone = mZones[i];
			if (zone.isBlocked) continue;
			int dis = zone.distance[0];
			if (dis == 255) continue;
			if (dis < distMin) distMin = dis;
			if (dis > distMax) distMax = dis;
		}

		// Convert that distance into challenge level
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData zone = mZones[i];
			if (zone.isBlocked) continue;
			int dis = zone.distance[0];
			// Home zones keep challenge 0.
			if (dis == 0) continue;
			float fDis = dis;
			float dif;

			// Zones no faction reached get the value at the end of the curve.
			if (dis == 255)
			{
				fDis = distMax;
				dif = 1f;
			}
			else
			{
				// Maps distance onto 0..1 for the curve. With a linear curve, distMax 10 and dis
				// 5, a minimum of 0 gives 0.5. A minimum of 2 gives (5 - 1) / 10 = 0.4, and
				// Lerp(2, 13, 0.4) = 6.4 is stored as 6.
				dif = (challengeMin == 0) ? fDis / distMax : (fDis - 1f) / distMax;
			}

			dif = distanceCurve.Evaluate(dif);

			float ch = Mathf.Lerp(challengeMin, challengeMax, dif);
			zone.distance[0] = (byte)Mathf.RoundToInt(ch);
		}

		// Randomize the final distribution of non-flag zones
		for (int i = 0, imax = mZones.Length; i < imax; ++i)
		{
			ZoneData zone = mZones[i];
			if (zone.isBlocked) continue;

			int challenge = zone.distance[0];
			if (challenge == 0) continue;

			// Seeding from the world seed and the zone id makes each zone's roll reproducible and
			// independent of iteration order.
			RandomGenerator zoneRand = new RandomGenerator((uint)(seed + zone.id * 7));

			if (challenge > 3)
			{
				// Challenging zones should be either bandit-owned or neutral
				zone.factions[0] = (byte)zoneRand.Range(4, 9);
				// Only slot 0 keeps a value; every faction slot is cleared.
				for (int b = 1, bmax = zone.factions.Length; b < bmax; ++b) zone.factions[b] = 0;
			}
			else
			{
				// Easy zones should be owned by random factions
				int take = 0;
				for (int b = 1, bmax = zone.factions.Length; b < bmax; ++b) take += zone.factions[b];
				// take is the sum of the faction values in this zone. Slot 0 gets what remains of
				// a roll from Range(6, 9), never below 0. For example, a zone one step from a
				// single home holds 4, so a roll of 7 leaves 3.
				zone.factions[0] = (byte)Mathf.Max(0, (byte)zoneRand.Range(6, 9) - take);
			}
		}

		if (GameWorld.onMapChanged != null)
			GameWorld.onMapChanged();
	}

	/// <summary>
	/// Explore the world until all factions come into contact with their neighbors.
	/// This method advances each factions' sphere of influence until all landmasses on the map are discovered, ensuring
	/// that no faction is left entirely isolated.
	/// </summary>

	void ExploreTheWorld (GenZone[] zones, List<GenFaction> factions, RandomGenerator random, int zoneCount)
	{
		bool progressMade = true;

		// Factions take turns, one claim each per pass. The loop ends after a pass in which
		// nothing was claimed.
		while (progressMade)
		{
			progressMade = false;

			for (int i = 0; i < factions.size; ++i)
			{
				GenFaction fac = factions[i];

				// Each faction first walks its path toward the centre. Sideways growth through
				// AdvanceFaction begins only after that walk ends.
				if (fac.explorationIndex != -1 && fac.explorationIndex < fac.pathToCenter.nodeCount)
				{
					var node = fac.pathToCenter.GetNode(fac.explorationIndex);

					int index = (node.x + node.y * mSize);
					GenZone zone = zones[index];

					// Neutral zone encountered - appropriate its land
					if (zone.isNeutral)
					{
						// Influence halves before each claim along the path, so starting from 8
						// the first claim stores a value from Range(2, 5).
						fac.influence = fac.influence >> 1;
						zone.SetFaction(fac.id, random.Range(fac.influence / 2, fac.influence + 1), 255);
						fac.zones.Add(index);
						++fac.explorationIndex;
						--zoneCount;
					}
					else // Convert it into a contested zone
					{
						// Reaching a zone that is already held ends the path walk. The zone
						// becomes contested with a value of 1, or 0 once influence is used up.
						zone.SetFaction(fac.id, (fac.influence == 0) ? 0 : 1, 255);
						fac.zones.Add(index);
						fac.explorationIndex = -1;
					}
					progressMade = true;
				}
				else if (zoneCount < 1)
				{
					fac.canExpand = false;
				}
				else if (fac.canExpand)
				{
					fac.canExpand = AdvanceFaction(zones, factions, random, fac);

					if (fac.canExpand)
					{
						progressMade = true;
						--zoneCount;
					}
				}
			}
		}
	}

	/// <summary>
	/// Advance the specified faction into a neutral zone, if possible.
	/// </summary>

	bool AdvanceFaction (GenZone[] zones, List<GenFaction> points, RandomGenerator random, GenFaction f)
	{
		// f.zones always holds at least the home zone, so the modulo has a non-zero divisor. A
		// random starting zone and direction spread the growth.
		int skip = (int)(random.GenerateUint() % f.zones.size);
		int offset = (int)(random.GenerateUint() % 4u);

		for (int b = 0; b < f.zones.size; ++b)
		{
			int index = NGUIMath.RepeatIndex(b + skip, f.zones.size);
			index = f.zones[index];

			GenZone zone = zones[index];

			if (zone.isContested) continue;

			for (int i = 0; i < 4; ++i)
			{
				int o = NGUIMath.RepeatIndex(offset + i, 4);
				int x = zone.x;
				int y = zone.y;

				if (o == 0) --x;
				else if (o == 1) ++x;
				else if (o == 2) --y;
				else ++y;

				// Clamping turns an off-map neighbour into the zone itself. SetFaction rejects
				// that zone when this faction already holds a non-zero value there.
				GenZone other = zones[Mathf.Clamp(x, 0, mSize - 1) + Mathf.Clamp(y, 0, mSize - 1) * mSize];

				// Influence halves only when a claim succeeds: 8, 4, 2, 1, 0. A claim at 0 stores
				// 0 and leaves the slot empty, so the same zone can be claimed again; zoneCount
				// still ends the loop.
				int influence = f.influence >> 1;

				if (other.SetFaction(f.id, influence, 255))
				{
					index = other.x + other.y * mSize;
					f.influence = influence;
					f.zones.Add(index);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Convert to binary array.
	/// </summary>

	public byte[] ToArray ()
	{
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		Serialization.WriteObject(writer, this);
		return stream.ToArray();
	}

	/// <summary>
	/// Convert a byte[] array into a world data.
	/// </summary>

	static public WorldData FromArray (byte[] bytes)
	{
		// A null array is read as an empty stream.
		var stream = (bytes != null) ? new MemoryStream(bytes) : new MemoryStream();
		var reader = new BinaryReader(stream);
		return Serialization.ReadObject<WorldData>(reader);
	}

	/// <summary>
	/// Serialize the map data and all zones within.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		// The write order of seed, size and zones must match Deserialize.
		Serialization.WriteInt(writer, mSeed);
		Serialization.WriteInt(writer, mSize);
		Serialization.WriteObject(writer, mZones);
	}

	/// <summary>
	/// Deserialize the map data and all zones within.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		mSeed = Serialization.ReadInt(reader);
		mSize = Serialization.ReadInt(reader);
		mZones = Serialization.ReadObject<ZoneData[]>(reader);
	}
}
