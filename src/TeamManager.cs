using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TNet;

/// <summary>
/// Manages ship spawning for each faction and the timing of pirate raids.
/// </summary>

public class TeamManager : TNBehaviour
{
	static TeamManager mInst;

	int mFactionCount;
	int[] mTowns;
	int[] mShips;
	int[] mPlayers;

	long mNextPirateTime = 0;

	TNet.List<GameTown> mRespawnList = new TNet.List<GameTown>();
	Dictionary<GameTown, float> mCooldowns = new Dictionary<GameTown, float>();

	static public bool pirateRaidInProgress
	{
		get
		{
			if (mInst != null)
			{
				// Raid times are kept in whole seconds of server time, matching the second-based
				// cooldowns below.
				long now = TNManager.serverTime / 1000;
				// Both bounds are strict, so a raid whose end is 0 never reports as in progress.
				return mInst.mRaidStart < now && mInst.mRaidEnd > now;
			}
			return false;
		}
	}

	long mRaidStart = 0;
	long mRaidEnd = 0;

	[ContextMenu("Start the Pirate Raid")]
	void StartRaidNow () { StartRaid(); }

	static public void StartRaid ()
	{
		if (!pirateRaidInProgress)
		{
			mInst.mRaidStart = TNManager.serverTime / 1000;
			// An end of 0 keeps PeriodicUpdate from rescheduling on the end check, so the raid
			// runs until a spawn branch resets the timer.
			mInst.mRaidEnd = 0;
			// Saved, so players who join later also get the current raid window.
			mInst.tno.Send("SetRaidTime", Target.OthersSaved, mInst.mRaidStart, mInst.mRaidEnd);
			mInst.mNextPirateTime = mInst.mRaidStart;
		}
	}

	static public void ResetPirateRaidTimer ()
	{
		if (mInst != null)
		{
			int playerCount = GamePlayer.CountNonObservers();
			// The integer overload excludes the upper bound, so this is 1500 to 2099 seconds.
			long cooldown = Random.Range(25 * 60, 35 * 60);

			if (playerCount > 1)
			{
				cooldown /= playerCount;
			}

			// A 1800 s roll with 4 players gives 450 s; with 8 players it gives 225 s, which is
			// raised to 300 s.
			if (cooldown < 5 * 60)
			{
				cooldown = 5 * 60;
			}

			mInst.mRaidStart = TNManager.serverTime / 1000 + cooldown;
			// Each raid window lasts 30 seconds.
			mInst.mRaidEnd = mInst.mRaidStart + 30;
			mInst.tno.Send("SetRaidTime", Target.OthersSaved, mInst.mRaidStart, mInst.mRaidEnd);
		}
	}

	[RFC] protected void SetRaidTime (long start, long end)
	{
		mRaidStart = start;
		mRaidEnd = end;
	}

	void Awake() { mInst = this; }

	/// <summary>
	/// Reset the pirate spawn timer.
	/// </summary>

	void ResetPirateSpawnTimer ()
	{
		// The factor lies between 1.6 and 2.4, so the delay always rounds to 2 seconds.
		float factor = Random.Range(0.8f, 1.2f) * 2f;
		mNextPirateTime = TNManager.serverTime / 1000 + Mathf.RoundToInt(factor);
	}

	/// <summary>
	/// Perform initial setup.
	/// </summary>

	IEnumerator Start ()
	{
		ResetPirateSpawnTimer();
		// The per-faction counters are indexed by faction ID, so IDs must lie in 0..count-1.
		mFactionCount = GameConfig.factions.children.size;
		mShips = new int[mFactionCount];
		mTowns = new int[mFactionCount];
		mPlayers = new int[mFactionCount];

		// This script must wait until the region is loaded
		while (TNManager.isJoiningChannel || UILoadingScreen.isVisible || Pathfinding.instance == null || !Pathfinding.instance.isValid)
			yield return null;

		// Wait at most 3 seconds for a non-observer to become ready to respawn.
		float end = Time.time + 3f;

		while (end > Time.time)
		{
			bool isReady = false;

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer p = GamePlayer.list[i];
				if (p.isObserver) continue;

				if (p.isReadyToRespawn)
				{
					isReady = true;
					break;
				}
			}

			if (isReady) break;
			yield return null;
		}
		
		// The first call comes almost at once; after that it runs once per second.
		InvokeRepeating("PeriodicUpdate", 0.001f, 1f);
	}

	/// <summary>
	/// Build a list of faction towns that could potentially spawn a new respawn.
	/// </summary>

	void CollectRespawnTowns (int factionID)
	{
		mRespawnList.Clear();

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			// Hostile towns never receive a spawn for this faction.
			if (GameConfig.GetReaction(town.factionID, factionID) == GameConfig.Reaction.Hostile) continue;

			if (town.canCreateShips)
			{
				float cooldownTime = 0f;

				// A town with no entry, or an expired one, is eligible.
				if (!mCooldowns.TryGetValue(town, out cooldownTime) || cooldownTime < Time.time)
				{
					mRespawnList.Add(town);
				}
			}
			else
			{
				// A town that cannot build ships gets a cooldown, pirates 15 s and others 10 s, so
				// it is not used the moment it can build again.
				float val = Time.time + (town.factionID == 0 ? 15f : 10f);

				if (mCooldowns.ContainsKey(town))
				{
					// Max keeps any longer cooldown that is already pending.
					mCooldowns[town] = Mathf.Max(mCooldowns[town], val);
				}
				else
				{
					mCooldowns.Add(town, val);
				}
			}
		}
	}

	/// <summary>
	/// Add a town cooldown for X seconds.
	/// </summary>

	void CooldownTown (GameTown town, bool increasedCooldown)
	{
		// With 3 faction towns at challenge level 4 this gives max(10, 25-8) = 17 s; at level 8 it
		// is floored to 10 s.
		float cooldown = increasedCooldown ? Mathf.Max(10f, (mTowns[town.factionID] > 2 ? 25f : 15f) - GameZone.challengeLevel * 2f) : 10f;
		if (town.factionID == 0 && cooldown < 15f) cooldown = 15f;

		cooldown += Time.time;

		if (mCooldowns.ContainsKey(town))
		{
			mCooldowns[town] = Mathf.Max(mCooldowns[town], cooldown);
		}
		else
		{
			mCooldowns.Add(town, cooldown);
		}

		// This stops the same pass from picking the town again.
		mRespawnList.Remove(town);
	}

	/// <summary>
	/// Create a random ship of the desired faction.
	/// </summary>

	void CreateRandomShip (Vector3 pos, float rot, int faction, int size = 0)
	{
		int level = GameZone.challengeLevel;
		int starLevel = 0;

		if (faction == 0)
		{
			// Pirates
			if (level > 12)
			{
				// Above level 12, pirates are always at least one size larger.
				size += 1;

				if (level > 15 && UnityEngine.Random.value < 0.025f)
				{
					size += 1;

					if (level > 20 && UnityEngine.Random.value < 0.025f)
					{
						size += 1;
					}
				}
			}
			else if (level > 8 && UnityEngine.Random.value < (level - 8) * 0.05f)
			{
				size++;
			}
		}
		else if (level > 12 || (level > 8 && UnityEngine.Random.value < 0.05f))
		{
			if (UnityEngine.Random.value < 0.05f)
			{
				size++;
				// Level 9 gives star level 4; level 10 and above is capped at 5.
				starLevel = Mathf.Min(level / 2, 5);

				if (UnityEngine.Random.value < 0.05f)
				{
					size++;

					if (UnityEngine.Random.value < 0.05f)
					{
						size++;
					}
				}
			}
		}

		if (size > 3) size = 3;
		GameShip.CreateRandom(pos, rot, faction, size, starLevel);
	}

	/// <summary>
	/// Host-side update that handles pirate raids, player respawns and NPC ship spawning.
	/// </summary>

	void PeriodicUpdate ()
	{
		// Only the host spawns ships, so clients do not create duplicates.
		if (!TNManager.isHosting) return;

		int challengeLevel = GameZone.challengeLevel;

		// Reset the per-faction counters
		for (int i = 0; i < mFactionCount; ++i)
		{
			mTowns[i] = 0;
			mShips[i] = 0;
			mPlayers[i] = 0;
		}

		// Count how many towns each faction currently has
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			++mTowns[town.factionID];
		}

		// Count how many ships each faction currently has
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];

			// This uses Unity's null check, which skips destroyed ships.
			if (ship)
			{
				++mShips[ship.factionID];
				if (ship.player != null) ++mPlayers[ship.factionID];
			}
		}

		int players = GamePlayer.CountNonObservers();

		// New pirates are only created after they have been beaten and the zone is safe
		if (GameZone.piratesDefeated)
		{
			if (challengeLevel > 0 || players > 5 || GameZone.isContested)
			{
				long now = TNManager.serverTime / 1000;

				// Once the raid window has ended, the next one is scheduled.
				if (mRaidEnd != 0 && mRaidEnd < now)
				{
					ResetPirateRaidTimer();
				}
				else if (mRaidStart < now && mNextPirateTime < now)
				{
					// Raid time!
					StartRaid();

					// Only spawn extra pirates here if many players are online
					ZoneData region = GameWorld.region;
					bool extraPirates = (players > 5 || GameZone.isContested);

					if (region != null && !region.isBlocked)
					{
						// If a neighbouring zone is held by pirates, spawn more pirates to attack this one
						ZoneData north = GameWorld.GetZone(region.x, region.y + 1);
						ZoneData south = GameWorld.GetZone(region.x, region.y - 1);
						ZoneData east = GameWorld.GetZone(region.x + 1, region.y);
						ZoneData west = GameWorld.GetZone(region.x - 1, region.y);

						if (north != null && !north.isBlocked && north.dominantFaction == 0)
						{
							extraPirates = true;
						}
						else if (south != null && !south.isBlocked && south.dominantFaction == 0)
						{
							extraPirates = true;
						}
						else if (east != null && !east.isBlocked && east.dominantFaction == 0)
						{
							extraPirates = true;
						}
						else if (west != null && !west.isBlocked && west.dominantFaction == 0)
						{
							extraPirates = true;
						}
					}

					// Pirates spawn only while they hold at most 2 towns. Below, once max(5,
					// players) pirates exist, the raid ends by scheduling the next one.
					if (extraPirates && GameTown.Count(0) <= 2)
					{
						ResetPirateSpawnTimer();

						if (mShips[0] < Mathf.Max(5, players))
						{
							Vector3 pos;
							float rot;

							if (GameShip.GetRandomSpawnPosition(out pos, out rot))
							{
								CreateRandomShip(pos, rot, 0, 0);
								++mShips[0];
							}
						}
						else
						{
							ResetPirateRaidTimer();
						}
					}
					else
					{
						ResetPirateRaidTimer();
					}
				}
			}
		}

		// Check to see if someone is ready to respawn
		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer p = GamePlayer.list[i];

			if (p.ship == null && p.isReadyToRespawn && !p.isObserver)
			{
				CollectRespawnTowns(p.factionID);
				GameTown town = p.ChooseRespawn(mRespawnList);

				// The respawning player is counted now, so the NPC caps below include the ship
				// before it exists.
				++mShips[p.factionID];
				++mPlayers[p.factionID];

				if (town != null)
				{
					CooldownTown(town, false);
				}
			}
		}

		//////////////////
		// NPC spawn logic

		int minShips = 5;
		int maxShips = Mathf.Max(8, GamePlayer.CountNonObservers());

		// minShips rises to the largest non-pirate fleet, capped at maxShips.
		for (int i = 1; i < mFactionCount; ++i)
		{
			if (minShips < mShips[i])
			{
				minShips = Mathf.Min(maxShips, mShips[i]);
			}
		}

		// Kick out existing AI ships to meet the ship cap quickly
		for (int i = 0; i < mFactionCount; ++i)
		{
			// At most one AI ship per faction is hit each tick, so an oversized fleet shrinks
			// gradually.
			if (mShips[i] > maxShips)
			{
				for (int b = 0; b < GameShip.list.size; ++b)
				{
					GameShip ship = GameShip.list[b];

					if (ship != null && ship.factionID == i && ship.player == null && ship.isActive && !ship.isQuestUnit)
					{
						ship.AdjustHP(-1f, 0f, null, 1f);
						--mShips[i];
						break;
					}
				}
			}
		}

		// First we need to check to see how many ships are already AI controlled
		int totalShips = 0;

		for (int i = 1; i < mFactionCount; ++i)
		{
			totalShips += mShips[i];
		}

		// Only when multi-spawn is allowed does the combined non-pirate total cap spawning.
		bool allowMultiSpawn = !GameZone.isContested && !GameConfig.alwaysAtWar;

		for (int i = 0; i < mFactionCount; ++i)
		{
			int ships = mShips[i];
			int towns = mTowns[i];

			if (towns == 0) continue;

			if (i == 0 || GameConfig.challengeScale > 1f)
			{
				if (towns == 1)
				{
					// With 6 players, one town stops spawning above max(3, 2) = 3 ships.
					if (ships > Mathf.Max(players - 3, 2)) continue;
				}
				else if (towns == 2)
				{
					if (ships > Mathf.Max(players - 2, 3)) continue;
				}
			}

			if (i == 0)
			{
				if (ships >= GameConfig.maxPirates) continue;
			}
			else
			{
				if (allowMultiSpawn && totalShips >= minShips) continue;
				if (ships > 5 && ships + 1 >= minShips) continue;
			}

			// Build a list of faction towns that can respawn ships
			CollectRespawnTowns(i);
			if (mRespawnList.size == 0) continue;

			// Select a random town for respawn
			int index = GameConfig.random.Range(mRespawnList.size);
			GameTown town = mRespawnList[index];
			CooldownTown(town, i == 0);

			// Create and register the ship
			if (i == 0)
			{
				int size = 0;

				// With 8 non-pirate ships there is a 30% chance, capped at 50%; with 12 ships the
				// second bump has a 20% chance.
				if (totalShips > 5 && UnityEngine.Random.value < Mathf.Min(0.5f, 0.1f * (totalShips - 5)))
					++size;

				if (totalShips > 10 && UnityEngine.Random.value < 0.1f * (totalShips - 10))
					++size;

				CreateRandomShip(town.respawnPos, town.respawnAngle, i, size);
			}
			else
			{
				CreateRandomShip(town.respawnPos, town.respawnAngle, i);
			}

			// New ship created -- update counters before continuing
			if (allowMultiSpawn && i != 0) ++totalShips;
			++mShips[i];
		}
	}
}
