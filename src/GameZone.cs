using System;
using System.Collections;
using UnityEngine;
using TNet;

/// <summary>
/// Game zone's primary responsibility is to hold on to data that needs to be shared by everyone in the zone.
/// </summary>

[RequireComponent(typeof(TNObject))]
public class GameZone : TNBehaviour
{
	public enum RegionType
	{
		World = 0,
		Duel = 1,
		Combat = 2,
		Heroic = 3,
		Questing = 4,
	}

	/// <summary>
	/// Only one zone is tracked. OnDestroy clears it only when the destroyed object is the current
	/// instance.
	/// </summary>
	static GameZone mInst;
	static public int initialLevel;
	static public RegionType regionType;
	static public bool updateChannelInfo;

	// Used to decide what town resources should it have
	[NonSerialized] LibNoise.Perlin[] mNoise;

	static public int id = -1;

	[NonSerialized] int  mChallengeSum = 0;
	[NonSerialized] bool mVoteInProgress = false;
	[NonSerialized] string mFilename;
	[NonSerialized] bool mRandomFactionTown = true;
	[NonSerialized] bool mReady = false;
	[NonSerialized] bool mWar = false;
	[NonSerialized] long mWarExpiration = 0;
	[NonSerialized] bool mPiratesDefeated = false;
	[NonSerialized] int[] mSeeds;
	[NonSerialized] bool mNoiseReceived = false;

	static RandomGenerator mRandom;

	static public bool friendlyFire { get { return true; } }
	static public bool isReady
	{
		get
		{
			return mInst != null && mInst.mReady;
		}
		set
		{
			// Only a host can set this, only to true, and only once. AllSaved runs SetReady on the
			// host too and replays it to players who join later.
			if (value && mInst != null && mInst.mReady != value && TNManager.isHosting)
			{
				mInst.tno.Send("SetReady", Target.AllSaved);
			}
		}
	}

	/// <summary>
	/// Override-proof zone's challenge level
	/// </summary>

	static public int challengeLevel
	{
		get
		{
			// Channels above 10000 always use initialLevel and ignore the region's own level.
			if (TNManager.channelID > 10000) return initialLevel;
			var zone = GameWorld.region;
			if (zone == null) return initialLevel;
			return zone.challengeLevel;
		}
	}

	/// <summary>
	/// Zone's level used to alter the loot's level. Locked to +- 1 lvl in scenarios.
	/// </summary>

	static public int lootLevel
	{
		get
		{
			int level = challengeLevel;

			if (TNManager.channelID > 10000)
			{
				int my = MyPlayer.level;
				// In those channels, a player at level 5 in a level 9 zone gets loot level 6.
				return Mathf.Clamp(level, my -1, my + 1);
			}
			return level;
		}
	}

	/// <summary>
	/// Reward multiplier based on zone's challenge level
	/// </summary>

	static public float rewardMultiplier
	{
		get
		{
			// The lower of player and zone level is used. A level 20 player in a level 8 zone gets
			// the level 8 multiplier.
			int level = Mathf.Min(MyPlayer.level, challengeLevel);
			return GameConfig.GetRewardMultiplier(level);
		}
	}

	/// <summary>
	/// Item cost multiplier based on zone's challenge level
	/// </summary>

	static public float costMultiplier
	{
		get
		{
			int level = Mathf.Min(MyPlayer.level, challengeLevel);
			return GameConfig.GetItemCostMultiplier(level);
		}
	}

	/// <summary>
	/// Override-proof pirate challenge level
	/// </summary>

	static public int pirateLevel
	{
		get
		{
			var zone = GameWorld.region;
			// With no region loaded, this falls back to two below the initial level.
			return (zone != null) ? zone.pirateLevel : (initialLevel - 2);
		}
	}

	// Amount of time this zone is contested for, in seconds.
	static public float contestedTime
	{
		get
		{
			if (mInst == null) return 0f;
			if (mInst.mWarExpiration == 0) return 0f;
			// Server time is in milliseconds, so 600000 ms left reads as 600 s. The result is
			// positive while contested and negative after the contest ends, because SetWar also
			// sets a new expiration when the war stops.
			float sec = (mInst.mWarExpiration - TNManager.serverTime) * 0.001f;
			if (sec < 0f) return 0f;
			return mInst.mWar ? sec : -sec;
		}
	}

	/// <summary>
	/// Region becomes ready when all of its data has been initialized. This is used so that clients wait for the host to set everything up first.
	/// </summary>

	[TNet.RFC] protected void SetReady () { mReady = true; }

	/// <summary>
	/// Whether this zone is eligible for random faction towns provided there isn't a fixed one in place
	/// </summary>

	static public bool eligibleForRandomFaction
	{
		get
		{
			return mInst != null && mInst.mRandomFactionTown;
		}
		set
		{
			if (mInst != null && mInst.mRandomFactionTown != value)
			{
				mInst.mRandomFactionTown = value;
				// The local value is already set, so only others are told. The saved call reaches
				// later joiners.
				mInst.tno.Send("SetRFT", Target.OthersSaved, value);
			}
		}
	}

	[TNet.RFC]
	protected void SetRFT (bool val)
	{
		mRandomFactionTown = val;
	}

	/// <summary>
	/// Whether this zone is currently contested
	/// </summary>

	static public bool isContested { get { return mInst != null && mInst.mWar; } }

	/// <summary>
	/// Start a group vote to make the zone contested
	/// </summary>

	static public void BeginContest ()
	{
		if (mInst == null || mInst.mVoteInProgress)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			return;
		}
		
		// Cooldowns are stored in seconds; a challenge blocks the next one for 300 s.
		long now = TNManager.serverTime / 1000;
		long cd = MyPlayer.Get<long>("nextChallenge");

		if (cd < now)
		{
			// An empty player list means no one else is present, so the contest starts without a
			// vote.
			if (TNManager.players.size == 0)
			{
				// Single player -- no need to ask anyone's permission
				TNManager.playerDataNode.SetChild("nextChallenge", now + 300);
				MyPlayer.saveNeeded = true;
				SetWarState(true, MyPlayer.activeFaction);
			}
			else
			{
				TNManager.playerDataNode.SetChild("nextChallenge", now + 300);
				MyPlayer.saveNeeded = true;
				int myRank = MyPlayer.GetReputationRank(MyPlayer.activeFaction);
				mInst.mVoteInProgress = true;
				mInst.mChallengeSum = 0;
				mInst.tno.Send("StartVote", Target.Others, TNManager.playerID);
				// This goes to All, so the challenger's own rank is counted as a yes vote. The sum
				// is reset just above, before this call, so the vote isn't wiped afterwards.
				mInst.tno.Send("ContestResponse", Target.All, TNManager.playerID, myRank);
				mInst.StartCoroutine(mInst.WaitForResponses());
			}
		}
		else UIStatusBar.Show(Localization.Format("Challenge CD", cd - now));
	}

	/// <summary>
	/// End the contest on the region
	/// </summary>

	static public void EndContest ()
	{
		if (GameWorld.region != null) SetWarState(false, GameWorld.region.dominantFaction);
	}

	/// <summary>
	/// Start the vote locally
	/// </summary>

	[TNet.RFC] void StartVote (int challenger)
	{
		mVoteInProgress = true;
		mChallengeSum = 0;

		if (MyPlayer.isObserver)
			return;

		int myRank = MyPlayer.GetReputationRank(MyPlayer.activeFaction);
		// Players with a negative rank get no dialog and so cast no vote.
		if (myRank < 0) return;

		GamePlayer gp = GamePlayer.Find(challenger);
		string name = (gp != null) ? gp.name : "Anonymous";

		UIDialogWindow.Show(Localization.Get("Challenge"), Localization.Format("Challenge question", name), delegate()
		{
			tno.Send("ContestResponse", Target.All, TNManager.playerID, myRank);
		},
		delegate()
		{
			// A refusal sends the same rank negated, so votes are weighted by reputation rank.
			tno.Send("ContestResponse", Target.All, TNManager.playerID, -myRank);
		});
	}

	/// <summary>
	/// Someone has responded with their vote
	/// </summary>

	[TNet.RFC] void ContestResponse (int playerID, int vote)
	{
		GamePlayer p = GamePlayer.Find(playerID);

		if (p != null)
		{
			UIChat.Add(Localization.Format("Challenge vote", p.name,
				(vote < 0 ? vote.ToString() : "+" + vote)), new Color(0.7f, 0.7f, 0.7f));

			mChallengeSum += vote;
		}
	}

	/// <summary>
	/// Waits for the votes and decides whether to start the war
	/// </summary>

	IEnumerator WaitForResponses ()
	{
		// Only votes that arrive within 15 seconds affect the outcome. Players who never answer
		// count as zero.
		yield return new WaitForSeconds(15f);
		Debug.Log(mChallengeSum);

		// The contest needs a strictly positive rank-weighted sum; a tie of zero fails.
		if (mChallengeSum > 0)
		{
			// EndVote goes to All so every client, the challenger included, clears its
			// vote-in-progress flag.
			tno.Send("EndVote", Target.All, mChallengeSum);
			SetWarState(true, MyPlayer.activeFaction);
		}
		else
		{
			tno.Send("EndVote", Target.All, mChallengeSum);
			UIStatusBar.ShowLocalized("Challenge failed");
		}
	}

	/// <summary>
	/// Report the sum of all votes
	/// </summary>

	[TNet.RFC] void EndVote (int total)
	{
		mVoteInProgress = false;
		UIChat.Add(Localization.Get("Sum") + ": " + total, new Color(0.7f, 0.7f, 0.7f));
	}

	/// <summary>
	/// Set the war state
	/// </summary>

	static void SetWarState (bool state, int factionID)
	{
		if (mInst != null && mInst.mWar != state)
		{
			// The host applies the change directly; clients forward the request to the host.
			if (TNManager.isHosting) mInst.SetWar(state, factionID);
			else mInst.tno.Send("SetWar", Target.Host, state, factionID);
		}
	}

	/// <summary>
	/// War control function
	/// </summary>

	[TNet.RFC] protected void SetWar (bool val, int factionID)
	{
		// Repeated requests for the current state are ignored, as are all requests when no region
		// is loaded.
		if (mWar != val && GameWorld.region != null)
		{
			mWar = val;
			// The expiration is set ten minutes ahead on both start and end. While at war it is
			// the deadline; afterwards contestedTime reports the same span as a negative value.
			mWarExpiration = TNManager.serverTime + 600000;
			UpdateChannelInfo(false);

			if (val)
			{
				// Broadcast reaches other channels as well; StartWar shows a chat line when the
				// region ID isn't the local one.
				tno.Send("StartWar", Target.Broadcast, factionID, GameWorld.region.id);
				// Saved for others so late joiners receive the current war state; the host set its
				// own fields above.
				tno.Send("OnWar", Target.OthersSaved, mWar, mWarExpiration);
			}
			else
			{
				int factionVictor = GameWorld.region.dominantFaction;
				tno.Send("EndWar", Target.Broadcast, factionVictor, GameWorld.region.id);
				tno.Send("OnWar", Target.OthersSaved, mWar, mWarExpiration);
			}
		}
	}

	/// <summary>
	/// If this zone is contested, see if it can be over by now.
	/// </summary>

	static public void EndWarIfPossible ()
	{
		// Only the host ends wars. Faction 0 marks "none found yet". The first entity whose
		// faction differs from the one recorded ends the check with the war still on.
		if (mInst == null || !mInst.mWar || !TNManager.isHosting) return;
		int faction = 0;

		// See if there are any players present
		for (int i = 0; i < GamePlayer.list.size; ++i)
		{
			GamePlayer gp = GamePlayer.list[i];

			if (gp)
			{
				if (faction == 0)
				{
					faction = gp.factionID;
				}
				else if (faction != gp.factionID)
				{
					return;
				}
				faction = gp.factionID;
			}
		}

		// See if there are any towns present
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown bs = GameTown.list[i];

			if (bs)
			{
				if (faction == 0)
				{
					faction = bs.factionID;
				}
				else if (faction != bs.factionID)
				{
					return;
				}
				faction = bs.factionID;
			}
		}

		// See if there are any camps present
		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding bs = GameBuilding.list[i];

			if (bs && bs.canBeAttacked)
			{
				if (faction == 0)
				{
					faction = bs.factionID;
				}
				else if (faction != bs.factionID)
				{
					return;
				}
				faction = bs.factionID;
			}
		}

		// See if there are any active ships present
		for (int i = 0; i < GameShip.list.size; ++i)
		{
			GameShip ship = GameShip.list[i];

			if (ship && ship.isActive)
			{
				if (faction == 0)
				{
					faction = ship.factionID;
				}
				else if (faction != ship.factionID)
				{
					return;
				}
				faction = ship.factionID;
			}
		}

		// We've reached this point -- it means every active faction element is the same faction
		if (faction != 0) SetWarState(false, faction);
	}

	/// <summary>
	/// Increases war timer (if active) by specified amount of time
	/// </summary>

	static public void IncreaseWarTimer (int seconds)
	{
		if (mInst != null && mInst.mWar)
		{
			mInst.mWarExpiration += seconds * 1000;

			// The total is capped at 20 minutes from now. With 19 minutes left, adding 300 s gives
			// 20 minutes, not 24.
			const long max = 1200000;
			long temp = TNManager.serverTime + max;
			if (mInst.mWarExpiration > temp) mInst.mWarExpiration = temp;
			mInst.tno.Send("OnWar", Target.OthersSaved, mInst.mWar, mInst.mWarExpiration);
		}
	}

	/// <summary>
	/// Notification that war has changed
	/// </summary>

	[TNet.RFC] protected void OnWar (bool state, long time)
	{
		mWar = state;
		mWarExpiration = time;
	}

	/// <summary>
	/// Start the war
	/// </summary>

	[TNet.RFC] protected void StartWar (int factionID, int regionID)
	{
		Color fac = GameConfig.GetFactionColor(factionID);
		// This wraps the faction name in NGUI colour markup, closed by "[-]".
		string colorName = "[" + NGUIText.EncodeColor(fac) + "]" + Localization.Get("Fac" + factionID) + "[-]";
		string msg = Localization.Format("Contest Start", colorName);
		msg = NGUIText.EncodeColor(msg, new Color(0.7f, 0.7f, 0.7f, 1f));

		if (GameWorld.region != null && regionID == GameWorld.region.id)
		{
			if (GamePlayer.me != null) GamePlayer.me.ClearSummary();
			NGUITools.PlaySound(GameAudio.instance.zoneChallenge);
			// Periodic channel updates stop while the zone is contested and resume every 10 s
			// after it ends.
			CancelInvoke("PeriodicZoneUpdate");
			UIStatusBar.Show(msg);
			if (MyPlayer.myShip != null) MyPlayer.myShip.UpdateStatsAndTalents();
		}
		else
		{
			UIChat.Add(Localization.Get("Region") + " #" + regionID + ": " + msg);
		}
	}

	/// <summary>
	/// Notification that the war has ended
	/// </summary>

	[TNet.RFC] protected void EndWar (int victor, int regionID)
	{
		Color fac = GameConfig.GetFactionColor(victor);
		string colorName = "[" + NGUIText.EncodeColor(fac) + "]" + Localization.Get("Fac" + victor) + "[-]";
		string msg = Localization.Format("Contest End", colorName);
		msg = NGUIText.EncodeColor(msg, new Color(0.7f, 0.7f, 0.7f, 1f));

		if (GameWorld.region != null && regionID == GameWorld.region.id)
		{
			if (victor == MyPlayer.activeFaction)
				 NGUITools.PlaySound(GameAudio.instance.zoneVictory);
			else NGUITools.PlaySound(GameAudio.instance.zoneDefeat, 0.35f);

			UIStatusBar.Show(msg);
			InvokeRepeating("PeriodicZoneUpdate", 10f, 10f);
			UISummaryScreen.Show();
			if (MyPlayer.myShip != null) MyPlayer.myShip.UpdateStatsAndTalents();
		}
		else
		{
			UIChat.Add(Localization.Get("Region") + " #" + regionID + ": " + msg);
		}
	}

	/// <summary>
	/// Periodically send updates about the zone
	/// </summary>

	void PeriodicZoneUpdate () { if (TNManager.isHosting) updateChannelInfo = true; }

	/// <summary>
	/// Whether the pirates have been defeated.
	/// </summary>

	static public bool piratesDefeated { get { return mInst != null && mInst.mPiratesDefeated; } }

	/// <summary>
	/// Whether the zone is currently in combat mode, preventing logout.
	/// </summary>

	static public bool isInCombat { get { return !piratesDefeated || isContested || TeamManager.pirateRaidInProgress; } }

	/// <summary>
	/// Register the required delegates.
	/// </summary>

	void Awake ()
	{
		mInst = this;
		FOWSystem.onLoad = LoadFOW;
		FOWSystem.onSave = SaveFOW;

		if (!TNManager.isConnected)
		{
			// When offline, the zone id comes from the player's saved zone rather than the
			// channel.
			id = MyPlayer.zoneID;
		}
		else
		{
			id = TNManager.channelID;
		}
	}

	/// <summary>
	/// Clear the instance.
	/// </summary>

	void OnDestroy ()
	{
		if (mInst == this)
		{
			id = -1;
			mInst = null;
		}
	}

	/// <summary>
	/// Initial setup
	/// </summary>

	void Start ()
	{
		// factions[0] counts towns of faction 0 (see UpdateChannelInfo). Zero such towns means the
		// pirates already count as defeated.
		if (GameWorld.region != null && GameWorld.region.factions[0] == 0)
		{
			mPiratesDefeated = true;
		}
		else if (regionType == RegionType.Questing ||
				 regionType == RegionType.Duel)
		{
			// Questing zones should never have humongous pirate ships sailing similar to the great wyrm
			mPiratesDefeated = true;
		}
		else if (challengeLevel == 0)
		{
			mPiratesDefeated = true;
		}

		// Only the host creates seeds. Clients build their noise from the seeds sent in SetNoise.
		if (TNManager.isHosting && mNoise == null)
		{
			GenerateNoise();
			// Skipped when saved seeds from the channel arrived before Start ran.
			if (!mNoiseReceived) StartCoroutine(SendNoiseToOthers());
		}
	}

	/// <summary>
	/// Generate the noise tables used for resource distribution in towns
	/// </summary>

	void GenerateNoise ()
	{
		if (mSeeds == null)
		{
			// Generate a seed for each resource
			string resources = GameConfig.GetTownResources(GameWorld.regionalClimate);
			// The seeds come from the clock, so they differ between sessions. Sharing them keeps
			// every client's survey results identical.
			var rnd = new RandomGenerator((uint)DateTime.UtcNow.Ticks);

			// There is one seed per character of the resource string, so noise index i matches
			// resources[i] in SurveyResources.
			mSeeds = new int[resources.Length];

			for (int i = 0; i < mSeeds.Length; ++i)
			{
				mSeeds[i] = (int)rnd.GenerateUint();
			}
		}

		// Generate the required parlin noise based on the number of resources
		mNoise = new LibNoise.Perlin[mSeeds.Length];

		for (int i = 0; i < mSeeds.Length; ++i)
		{
			var p = new LibNoise.Perlin();
			p.Seed = mSeeds[i];
			p.Frequency = 0.0234375;
			p.OctaveCount = 3;
			mNoise[i] = p;
		}
	}

	/// <summary>
	/// Send the existing data to others, in case the data hasn't been sent yet.
	/// </summary>

	IEnumerator SendNoiseToOthers ()
	{
		while (TNManager.isJoiningChannel) yield return null;

		if (!mNoiseReceived)
		{
			tno.Send("SetCL", Target.OthersSaved, challengeLevel);
			tno.Send("SetNoise", Target.OthersSaved, (object)mSeeds);
		}
	}

	/// <summary>
	/// Receive challenge level information
	/// </summary>

	[TNet.RFC]
	void SetCL (int cl) { initialLevel = cl; }

	/// <summary>
	/// Receive noise information from the host.
	/// </summary>

	[TNet.RFC]
	void SetNoise (int[] seeds)
	{
		mNoiseReceived = true;
		mSeeds = seeds;
		GenerateNoise();
	}

	/// <summary>
	/// Fill in the interesting channel information that this zone wants to show
	/// </summary>

	static public void UpdateChannelInfo (bool isLeavingZone = false)
	{
		var zone = GameWorld.region;

		if (zone != null && mInst != null)
		{
			// Counts are rebuilt from scratch. Each town's factionID must be below
			// factions.Length.
			for (int i = 0; i < zone.factions.Length; ++i) zone.factions[i] = 0;

			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown town = GameTown.list[i];
				zone.factions[town.factionID]++;
			}

			zone.UpdateChannelInfo(mInst.mWar, mInst.mWarExpiration, isLeavingZone);
		}
	}

	/// <summary>
	/// Periodically check for war expiration
	/// </summary>

	void Update ()
	{
		// Only the host, after joining and becoming ready, expires wars and pushes channel info.
		if (!TNManager.isJoiningChannel && isReady && TNManager.isHosting)
		{
			if (mWar && mWarExpiration < TNManager.serverTime)
			{
				EndContest();
			}

			if (updateChannelInfo)
			{
				updateChannelInfo = false;
				UpdateChannelInfo(false);
			}
		}
	}

	/// <summary>
	/// Returns the resource list for the specified position in the game world.
	/// </summary>

	static public string[] SurveyResources (float x, float z)
	{
		if (mInst == null)
		{
			Debug.LogError("Unable to survey a resource due to GameZone instance missing");
			return null;
		}

		if (mInst.mNoise == null) mInst.GenerateNoise();

		// World coordinates are halved before sampling. With frequency 0.0234375, x = 100 samples
		// at 50.
		double wx = x * 0.5f;
		double wy = z * 0.5f;

		string resources = GameConfig.GetTownResources(GameWorld.regionalClimate);
		List<string> list = new List<string>();

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			if (resources[i] == 'x')
			{
				// A resource is present wherever its noise value is above zero and the climate
				// string marks it with 'x'.
				if (mInst.mNoise[i].GetValue(wx, 0, wy) > 0) list.Add("Res" + i);
			}
		}
		// The result is never empty; Res0 is the fallback.
		return list.size > 0 ? list.ToArray() : new string[] { "Res0" };
	}

	///<summary>
	/// Add necessary resources from the specified region.
	///</summary>

	static void AddResources (int x, int y, List<TownResource> list, int distance)
	{
		ZoneData zone = GameWorld.GetZone(x, y);
		if (zone != null) AddResources(zone.climate, list, distance);
	}

	///<summary>
	/// Add necessary resources from the specified region.
	///</summary>

	static void AddResources (ZoneData.Climate climate, List<TownResource> list, int distance)
	{
		string resources = GameConfig.GetTownResources(climate);

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			if (resources[i] == 'x') AddResource(list, "Res" + i, distance);
		}
	}

	///<summary>
	/// Add the specified resource to the list.
	///</summary>

	static void AddResource (List<TownResource> list, string resName, int distance)
	{
		for (int i = 0; i < list.size; ++i)
		{
			TownResource tr = list[i];

			if (tr.name == resName)
			{
				++tr.count;
				// While lists are being gathered, basePrice holds the smallest distance seen. It
				// is overwritten with the real price later.
				if (distance < tr.basePrice) tr.basePrice = distance;
				return;
			}
		}
		list.Add(new TownResource(resName, 1, distance));
	}

	///<summary>
	/// Check to see if the specified resource is in the list.
	///</summary>

	static bool HasResource (List<TownResource> list, string resName)
	{
		for (int i = 0; i < list.size; ++i)
		{
			if (list[i].name == resName) return true;
		}
		return false;
	}

	/// <summary>
	/// Get the resources needed to build a town of the specified size.
	/// </summary>

	static public void GetTownResources (string[] baseResources, int townSize, out List<TownResource> production, out List<TownResource> demands)
	{
		// Sizes below 1 are treated as 1, so production still gets three draws.
		if (townSize < 1) townSize = 1;

		if (mRandom == null)
		{
			mRandom = new RandomGenerator((uint)DateTime.UtcNow.Ticks);
		}

		production = new List<TownResource>();

		if (baseResources != null && baseResources.Length > 0)
		{
			// A town of size 5 makes 3 + 2 = 5 random draws. Repeated picks raise count instead of
			// adding entries.
			for (int i = 0, imax = (3 + (townSize / 2)); i < imax; ++i)
			{
				int rnd = mRandom.Range(baseResources.Length);
				AddResource(production, baseResources[rnd], 0);
			}
		}

		// Pre-calculate the resource prices
		for (int i = 0; i < production.size; ++i)
		{
			TownResource tr = production[i];
			tr.basePrice = GameConfig.GetResourcePrice(tr.name);
		}

		// Get the resources that can be exported from nearby lands
		List<TownResource> availableResources = new List<TownResource>();
		AddResources(GameWorld.regionalClimate, availableResources, 0);
		var zone = GameWorld.GetZone(GameZone.id);

		if (zone != null)
		{
			// d starts at 0, so the first pass adds the zone's own coordinates twice. Size 8 gives
			// d = 0 and 1. Sizes below 6 add no rows from the map, and only zones directly north
			// and south are used.
			for (int r = 2; r < townSize / 2; ++r)
			{
				int d = r - 2;
				AddResources(zone.x, zone.y + d, availableResources, d);
				AddResources(zone.x, zone.y - d, availableResources, d);
			}
		}

		// Remove items that the current zone will be providing
		for (int i = 0; i < availableResources.size; )
		{
			if (HasResource(production, availableResources[i].name)) availableResources.RemoveAt(i);
			else ++i;
		}

		// Finally, just have random resources demanded
		demands = new List<TownResource>();

		if (availableResources.size > 0)
		{
			// This makes 1 + townSize draws from what remains, and duplicates raise the count.
			for (int i = 0, imax = (1 + townSize); i < imax; ++i)
			{
				int rnd = mRandom.Range(availableResources.size);
				TownResource tr = availableResources[rnd];
				AddResource(demands, tr.name, tr.basePrice);
			}
		}

		// Pre-calculate the resource prices
		for (int i = 0; i < demands.size; ++i)
		{
			TownResource tr = demands[i];
			tr.basePrice = GameConfig.GetResourcePrice(tr.name);
		}
	}

	/// <summary>
	/// Load the Fog of War for the current zone.
	/// </summary>

	void LoadFOW ()
	{
		if (GameWorld.region != null)
		{
			// Files are keyed by world seed and zone id. A missing file in the documents folder
			// falls back to the same relative path.
			mFilename = TNet.Tools.GetDocumentsPath(@"FoW/" + GameWorld.seed + "_" + id + ".fow");

			byte[] data = TNet.Tools.ReadFile(mFilename);
			
			if (data == null)
			{
				data = TNet.Tools.ReadFile(@"FoW/" + GameWorld.seed + "_" + id + ".fow");
			}

			FOWSystem.SetRevealedBuffer(data);
		}
		else
		{
			mFilename = null;
			FOWSystem.SetRevealedBuffer(null);
		}
	}

	/// <summary>
	/// Save the Fog of War for the current zone.
	/// </summary>

	void SaveFOW ()
	{
		// Fog of war is saved only for World regions.
		if (regionType == RegionType.World && !string.IsNullOrEmpty(mFilename))
		{
			byte[] data = FOWSystem.GetRevealedBuffer();
			if (data != null) TNet.Tools.WriteFile(mFilename, data, false);
		}
	}

	/// <summary>
	/// Debugging functionality.
	/// </summary>

	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(270f, 0f, 270f));
	}

	/// <summary>
	/// Give players xp for defeating the pirates.
	/// </summary>

	static public void AwardPirateXP ()
	{
		if (mInst != null && !mInst.mPiratesDefeated && TNManager.isHosting)
		{
			var zone = GameWorld.region;
			if (zone != null && zone.challengeLevel == 0) return;
			if (regionType == RegionType.Duel) return;

			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown town = GameTown.list[i];
				// Any town still held by faction 0, or any active ship of that faction, blocks the
				// award.
				if (town.factionID == 0) return;
			}

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip ship = GameShip.list[i];
				if (ship.factionID == 0 && ship.isActive) return;
			}

			mInst.mPiratesDefeated = true;
			// The flag is saved for late joiners. The reward goes only to players present now,
			// since AwardPD isn't saved.
			mInst.tno.Send("SetPD", Target.OthersSaved);
			mInst.tno.Send("AwardPD", Target.All);
			TeamManager.ResetPirateRaidTimer();

			// Reset all towns
			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown town = GameTown.list[i];
				if (town) town.ResetEverything();
			}
		}
	}

	[TNet.RFC] protected void SetPD () { mPiratesDefeated = true; }

	/// <summary>
	/// Reward the local player for defeating the pirates.
	/// </summary>

	[TNet.RFC] protected void AwardPD ()
	{
		int level = GameZone.challengeLevel;
		if (level == 0 || MyPlayer.isObserver) return;

		// Award a significant amount of items and resources based on the reward multiplier
		float reward = GameZone.rewardMultiplier;
		MyPlayer.AwardXP(250f * reward * GameConfig.random.Range(0.85f, 1.15f));
		MyPlayer.AddResources(GameTools.GenerateRandomReward(20f * reward));

		// Heroic zones always give quality 15; elsewhere quality is a random roll plus one.
		int q = (regionType == RegionType.Heroic) ? 15 : (GameConfig.GetRandomQuality(4f) + 1);
		MyPlayer.AddItem(GameConfig.GenerateRandomItem(lootLevel + 1, false, q), true, false, true);

		// This zone is now conquered -- let the player capture pirate outposts!
		UIStatusBar.ShowLocalized("Pirates dead");
		UISummaryScreen.Show();

		if (GameWorld.region == null) return;

		int faction = GameWorld.region.dominantPlayerFaction;

		if (faction != 0)
		{
			for (int i = 0; i < GameBuilding.list.size; ++i)
			{
				GameBuilding b = GameBuilding.list[i];

				if (b && b.factionID == 0)
				{
					b.ChangeFaction(faction);
				}
			}
		}

		if (challengeLevel > 2)
		{
			Steamworks.UnlockAchievement("Pirate Hunter", true);

			if (challengeLevel > 12)
				Steamworks.UnlockAchievement("Ch13 Full", true);

			if (GamePlayer.list.size > 1)
			{
				for (int i = 0; i < GamePlayer.list.size; ++i)
				{
					GamePlayer gp = GamePlayer.list[i];

					if (gp == null) continue;
					if (gp == GamePlayer.me) continue;

					if (gp.factionID == MyPlayer.activeFaction)
					{
						Steamworks.UnlockAchievement("Group", true);
						break;
					}
				}
			}
		}
	}

	// Cache -- only checks once per second
	static bool[] mCanCaptureToOwn;
	static float[] mNextCheck;

	/// <summary>
	/// Whether the specified faction can capture the current zone.
	/// </summary>

	static public bool CanCaptureToOwn (int attackerFaction)
	{
		if (mCanCaptureToOwn == null)
		{
			// Arrays are sized by the configured faction count, so attackerFaction must lie in
			// that range.
			mCanCaptureToOwn = new bool[GameConfig.factions.children.size];
			mNextCheck = new float[mCanCaptureToOwn.Length];
		}

		// Each faction's result is recomputed at most once per second and may be up to a second
		// stale.
		if (mNextCheck[attackerFaction] < Time.time)
		{
			mNextCheck[attackerFaction] = Time.time + 1f;
			var zone = GameWorld.region;

			// A pacified region, level 0, is checked first and allows only its dominant player
			// faction.
			if (zone != null && zone.challengeLevel == 0)
			{
				// Recaptures are only allowed in faction-owned lands
				mCanCaptureToOwn[attackerFaction] = attackerFaction == zone.dominantPlayerFaction;
			}
			else if (attackerFaction == 0 || isContested || GameConfig.alwaysAtWar)
			{
				// This zone has been contested or the faction is the pirate faction or this zone is free for all -- allow capture to dominance level of 50%
				mCanCaptureToOwn[attackerFaction] = true;
			}
			else if (regionType != RegionType.World)
			{
				// Regions that aren't part of the world should always allow capture
				mCanCaptureToOwn[attackerFaction] = true;
			}
			else if (challengeLevel == 0 && GameWorld.region != null)
			{
				// If the challenge level is 0 then the region is "pacified" -- no PvP
				int dom = GameWorld.region.dominantPlayerFaction;
				mCanCaptureToOwn[attackerFaction] = (dom == attackerFaction) || (dom == 0);
			}
			else if (GameConfig.GetFaction(attackerFaction).GetChild<bool>("inviteOnly"))
			{
				mCanCaptureToOwn[attackerFaction] = true;
			}
			else // Otherwise check for faction dominance of the nearby lands
			{
				// Make sure this faction is close by (dominant faction in zone or in adjacent zone)
				mCanCaptureToOwn[attackerFaction] = HasNearbyFactionPresence(id, attackerFaction);
			}
		}
		return mCanCaptureToOwn[attackerFaction];
	}

	/// <summary>
	/// Same as CanCaptureToOwn, except it can perform the check for a neighbouring zone.
	/// </summary>

	static public bool CanCaptureToOwn (int regionID, int attackerFaction)
	{
		ZoneData zone = GameWorld.GetZone(regionID);

		// This zone is pacified -- recapturing only
		if (zone != null && zone.challengeLevel == 0 )
		{
			return attackerFaction == zone.dominantPlayerFaction;
		}
		else if (attackerFaction == 0 || (zone != null && zone.isAtWar) || GameConfig.alwaysAtWar)
		{
			// This zone has been contested or the faction is the pirate faction or this zone is free for all -- allow capture to dominance level of 50%
			return true;
		}
		// If this faction is part of an invite-only list, allow it to capture regardless
		TNet.DataNode node = GameConfig.GetFaction(attackerFaction);

		if (node != null && node.GetChild<bool>("inviteOnly", false))
		{
			return true;
		}
		// Make sure this faction is close by (dominant faction in zone or in adjacent zone)
		else return HasNearbyFactionPresence(regionID, attackerFaction);
	}

	/// <summary>
	/// Get the faction that would end up owning the zone if the specified faction attacks now.
	/// </summary>

	static public int GetCaptureFaction (int attackerFaction, int ownerFaction, float ownerControl = 0f)
	{
		if (GameWorld.region != null && regionType == RegionType.World && !CanCaptureToOwn(attackerFaction))
		{
			int dom = GameWorld.region.dominantPlayerFaction;
			if (dom < 1) return -1;
			if (GameConfig.GetReaction(attackerFaction, dom) == GameConfig.Reaction.Hostile) return -1;
			attackerFaction = dom;
		}

		if (ownerFaction == attackerFaction)
		{
			// A faction can take more of its own zone only while its control is below 1.
			return (ownerControl < 1f) ? attackerFaction : -1;
		}

		GameConfig.Reaction reaction = GameConfig.GetReaction(attackerFaction, ownerFaction);
		// -1 means no faction can capture.
		return (reaction == GameConfig.Reaction.Hostile) ? attackerFaction : -1;
	}

	/// <summary>
	/// Whether the specified faction can influence specified zone.
	/// </summary>

	static public bool HasNearbyFactionPresence (int zoneID, int factionID)
	{
		ZoneData zone = GameWorld.GetZone(zoneID);

		if (zone == null) return false;

		if (zone.dominantFaction == factionID) return true;

		ZoneData adjacent;

		// Only the four orthogonal neighbours count as nearby; diagonals don't.
		adjacent = GameWorld.GetZone(zone.x - 1, zone.y);
		if (adjacent != null && adjacent.dominantFaction == factionID) return true;

		adjacent = GameWorld.GetZone(zone.x + 1, zone.y);
		if (adjacent != null && adjacent.dominantFaction == factionID) return true;

		adjacent = GameWorld.GetZone(zone.x, zone.y - 1);
		if (adjacent != null && adjacent.dominantFaction == factionID) return true;

		adjacent = GameWorld.GetZone(zone.x, zone.y + 1);
		if (adjacent != null && adjacent.dominantFaction == factionID) return true;

		return false;
	}
}
