using System.Collections;
using UnityEngine;
using TNet;

/// <summary>
/// Game player behavior -- network synchronization, respawning, and various utility functions.
/// </summary>

public class GamePlayer : TNBehaviour
{
	public delegate void OnLoadCallback (DataNode node);

	static public GamePlayer me;
	static public List<GamePlayer> list = new List<GamePlayer>();

	/// <summary>
	/// Network player associated with this script.
	/// </summary>

	public Player netPlayer;

	/// <summary>
	/// Player's ship.
	/// </summary>

	[System.NonSerialized] public GameShip ship;

	/// <summary>
	/// The steam's unique ID.
	/// </summary>

	[System.NonSerialized] public string steamID;

	/// <summary>
	/// Steam user name.
	/// </summary>

	[System.NonSerialized] public string steamUser;

	/// <summary>
	/// IP address of this player.
	/// </summary>

	[System.NonSerialized] public string ipAddress;

	[System.NonSerialized] public int ping = -1;

	[System.NonSerialized] DataNode mShipItem = null;
	[System.NonSerialized] int mCargoSlots = 0;
	[System.NonSerialized] string mPrefab = null;
	[System.NonSerialized] string mCountryCode = null;
	[System.NonSerialized] bool mAFK = false;
	[System.NonSerialized] int mCombatSeconds = 0;
	[System.NonSerialized] bool hasPing = false;
	[System.NonSerialized] bool mHasShip = false;
	[System.NonSerialized] bool mRespawnStarted = false;
	[System.NonSerialized] bool mReadyToRespawn = false;
	[System.NonSerialized] bool mRespawning = false;

	/// <summary>
	/// Current player's ship configuration, if any.
	/// </summary>

	public DataNode shipItem
	{
		get
		{
			// Resolved lazily. An unknown ship name leaves it null, and the next read tries again.
			if (mShipItem == null)
			{
				string shipName = netPlayer.dataNode.GetChild<string>("ship");

				if (string.IsNullOrEmpty(shipName))
				{
					PlayerItem legacyShip = netPlayer.dataNode.GetChild<PlayerItem>("Ship");

					if (legacyShip != null)
					{
						shipName = legacyShip.name;
						// The legacy "Ship" item is removed once its name is taken. SetShip then
						// stores the name under "ship".
						netPlayer.dataNode.RemoveChild("Ship");
					}
				}

				if (!string.IsNullOrEmpty(shipName))
					SetShip(shipName);
			}

			return mShipItem;
		}
		set { mShipItem = value; }
	}

	/// <summary>
	/// Player's ship's cargo hold capacity.
	/// </summary>

	public int cargoSlots { get { return mCargoSlots; } }

	/// <summary>
	/// Player's ship prefab.
	/// </summary>

	public string shipPrefab { get { return mPrefab; } }

	/// <summary>
	/// Player's country code.
	/// </summary>

	public string countryCode { get { return mCountryCode; } }

	/// <summary>
	/// Player's observer status.
	/// </summary>

	public bool isObserver { get { return this.Get<bool>("observer"); } }

	/// <summary>
	/// This player's experience.
	/// </summary>

	public int experience
	{
		get { return GetResource("xp"); }
	}

	/// <summary>
	/// This player's gold amount.
	/// </summary>

	public int gold
	{
		get { return GetResource("gold"); }
	}

	/// <summary>
	/// This player's wood amount.
	/// </summary>

	public int wood
	{
		get { return GetResource("wood"); }
	}

	/// <summary>
	/// This player's stone amount.
	/// </summary>

	public int stone
	{
		get { return GetResource("stone"); }
	}

	/// <summary>
	/// This player's powder amount.
	/// </summary>

	public int powder
	{
		get { return GetResource("powder"); }
	}
	
	/// <summary>
	/// Get the specified resource.
	/// </summary>

	public int GetResource (string name)
	{
		DataNode data = this.data;
		DataNode node = data.GetChild("Resources");
		// With no Resources node every name reads 0, and the xp migration below does not run.
		if (node == null) return 0;

		DataNode number = node.GetChild(name);

		if (number == null)
		{
			// Handle the update from pre-1.2 data
			if (name == "xp")
			{
				DataNode old = data.GetChild("xp");
				if (old == null) return 0;

				int val = old.Get<int>();
				// Moves a top-level "xp" into Resources once. Later reads take the normal path.
				node.SetChild("xp", new ObsInt(val));
				data.RemoveChild("xp");
				return val;
			}
			return 0;
		}
		return number.Get<int>();
	}
	
	/// <summary>
	/// Upload personal steam data.
	/// </summary>

	void SyncSteamData ()
	{
		steamID = Steamworks.steamID;
		steamUser = Steamworks.username;
		ipAddress = Tools.externalAddress.ToString();
		tno.Send("SetUserData", Target.OthersSaved, steamID, steamUser, ipAddress);
	}

	/// <summary>
	/// Set the Steam information for this player.
	/// </summary>

	[RFC] void SetUserData (string id, string user, string ip)
	{
		steamID = id;
		steamUser = user;
		ipAddress = ip;
	}

	/// <summary>
	/// Assign the player's ship.
	/// </summary>

	public void SetShip (string shipType)
	{
		var node = GameConfig.GetShipData(shipType);

		if (node == null)
		{
			Debug.LogError("Unable to choose ship " + shipType);
		}
		else
		{
			// The clone lets the player's copy change without touching the config node.
			mShipItem = node.GetChild("Stats").Clone();
			mShipItem.name = shipType;
			// Ships without "cargo" get 2 slots.
			mCargoSlots = node.GetChild<int>("cargo", 2);
			mPrefab = node.GetChild<string>("prefab");
			netPlayer.dataNode.SetChild("ship", shipType);
		}
	}

	/// <summary>
	/// Returns 'true' if this is the local player.
	/// </summary>

	public bool isMe { get { return (object)netPlayer == (object)TNManager.player; } }

	/// <summary>
	/// Access to persistent data.
	/// </summary>

	public DataNode data { get { return (netPlayer != null) ? netPlayer.dataNode : null; } }

	/// <summary>
	/// Get access to the node tracking map state for this player.
	/// </summary>

	public DataNode worldData
	{
		get
		{
			DataNode node = data;

			// Existing data may have multiple Worlds, so we take all of them and parse them into one
			DataNode worlds = node.GetChild("Worlds", false);

			if (worlds != null)
			{
				// There should now be one unified world node
				return worlds.GetChild(GameWorld.seed.ToString(), true);
			}
			else if (this == me)
			{
				// Remove the prefix and combine them all into one World section
				worlds = node.AddChild("Worlds");
				
				for (int b = 0; b < node.children.size; )
				{
					DataNode child = node.children[b];

					if (child.name.StartsWith("World "))
					{
						// RemoveAt shifts the next child into slot b, so b advances only when
						// nothing was removed.
						node.children.RemoveAt(b);
						worlds.children.Add(child);
						// Substring(6) drops the six-character "World " prefix, leaving the seed
						// as the name that the lookup by GameWorld.seed expects.
						child.name = child.name.Substring(6);
					}
					else ++b;
				}

				return worlds.GetChild(GameWorld.seed.ToString(), true);
			}

			// Return this world's node
			return node.GetChild("World " + GameWorld.seed, true);
		}
	}

	/// <summary>
	/// Get this player's respawn town. Can be null.
	/// </summary>

	public GameTown respawnTown
	{
		get
		{
			string townID = worldData.GetChild<string>("town", null);
			if (string.IsNullOrEmpty(townID)) return null;
			return GameTown.Find(townID);
		}
	}

	/// <summary>
	/// This player's respawn position. Town position takes precedence.
	/// </summary>

	public Vector3 respawnPos
	{
		get
		{
			GameTown town = respawnTown;
			if (town != null) return town.respawnPos;
			return worldData.GetChild("pos", Vector3.zero);
		}
	}

	/// <summary>
	/// This player's respawn angle. If saved on a town, it's taken from the town.
	/// </summary>

	public float respawnAngle
	{
		get
		{
			GameTown town = respawnTown;
			if (town != null) return town.respawnAngle;
			return worldData.GetChild("angle", 0f);
		}
	}

	/// <summary>
	/// This player's respawn side.
	/// </summary>

	public int respawnSide { get { return worldData.GetChild("side", -1); } }

	/// <summary>
	/// This player's faction ID. If no faction has been chosen, returns -1. Unless in duel, in which case starting faction is returned.
	/// </summary>

	public int factionID { get { return GameZone.regionType == GameZone.RegionType.Duel ? mStartingFaction : worldData.GetChild<int>("faction", -1); } }

	/// <summary>
	/// This player's name.
	/// </summary>

	public string name { get { return netPlayer.name; } }
	
	/// <summary>
	/// This player's talent points -- capped to 750.
	/// </summary>

	public int talentPoints
	{
		get
		{
			int talent, skill, special;
			GameConfig.GetPointsFromXP(experience, out talent, out skill, out special);
			// Capped at 750. uncappedTalentPoints gives the raw value.
			return Mathf.Min(750, talent);
		}
	}

	[System.NonSerialized] int mStartingFaction = 1;

	/// <summary>
	/// The uncapped talent points. Used for max-level players.
	/// </summary>

	internal int uncappedTalentPoints
	{
		get
		{
			int talent, skill, special;
			GameConfig.GetPointsFromXP(experience, out talent, out skill, out special);
			return talent;
		}
	}

	/// <summary>
	/// This player's progress.
	/// </summary>

	public int level { get { return GameTools.TalentPointsToLevel(talentPoints); } }

	/// <summary>
	/// Anonymous players are unknown.
	/// </summary>

	public bool isAnonymous { get { return this.Get<bool>("anon"); } }

	/// <summary>
	/// Whether the player is AFK.
	/// </summary>

	public bool isAFK
	{
		get { return mAFK; }
		set
		{
			// Changes are ignored while joining a channel. AllSaved keeps the state for players
			// who join later.
			if (mAFK != value && !TNManager.isJoiningChannel)
			{
				mAFK = value;
				tno.Send("SetAFK", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Update the AFK flag.
	/// </summary>

	[RFC] void SetAFK (bool val)
	{
		mAFK = val;
		// Observers and anonymous players produce no chat line.
		if (!isObserver && !isAnonymous) UIChat.Add(Localization.Format(val ? "AFK On" : "AFK Off", netPlayer.name), Color.gray);
	}

	/// <summary>
	/// Skill specialization the player has chosen. This is used for both skills and talent branches.
	/// </summary>

	public int specialization { get { return (talentPoints > 25) ? this.Get<int>("spec") : -1; } }

	/// <summary>
	/// Get a property on this player's data.
	/// </summary>
	
	public T Get<T>(string key) { return netPlayer.dataNode.GetChild<T>(key); }

	/// <summary>
	/// Get a property on this player's data.
	/// </summary>

	public T Get<T>(string key, T def) { return netPlayer.dataNode.GetChild(key, def); }

	/// <summary>
	/// This player's inventory.
	/// </summary>

	public DataNode inventory { get { return netPlayer.dataNode.GetChild("Inventory", true); } }

	/// <summary>
	/// This player's equipment.
	/// </summary>

	public DataNode equipment { get { return netPlayer.dataNode.GetChild("Equipment", true); } }
	
	/// <summary>
	/// Returns 'true' if the player has inventory space available.
	/// </summary>

	public bool hasInventorySpace
	{
		get
		{
			DataNode inv = inventory;
			const int maxInventorySlots = 25;

			// Slots are named "0" to "24". A missing slot or a null value counts as free.
			for (int i = 0; i < maxInventorySlots; ++i)
			{
				string index = i.ToString();
				DataNode node = inv.GetChild(index);
				if (node == null || node.value == null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Generate an adversary's name based on the current player.
	/// </summary>

	public string adversaryName
	{
		get
		{
			// Seeding from the player's name gives the same name on every read. AdversaryCheck
			// depends on this to find an existing adversary with GameUnit.Find. The title switches
			// at challenge level 13.
			RandomGenerator rnd = new RandomGenerator();
			rnd.SetSeed((uint)RandomGenerator.Hash(name));
			string s = GameConfig.GenerateRandomName(rnd);
			if (GameZone.challengeLevel < 13)
				s = Localization.Format("Captain X", s);
			else s = Localization.Format("Pirate Lord", s);
			return s;
		}
	}

	/// <summary>
	/// Count only non-observer players.
	/// </summary>

	static public int CountNonObservers ()
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			// Destroyed entries fail Unity's bool check and are not counted.
			if (gp && !gp.isObserver) ++count;
		}
		return count;
	}

	static bool mServerSide = false;

	/// <summary>
	/// Returns whether the player has the specified amount of resources.
	/// </summary>

	public bool HasResource (string name, int amount)
	{
		DataNode node = data.GetChild("Resources");
		// With no Resources node, even an amount of 0 returns false.
		if (node == null) return false;
		return node.GetChild<int>(name) >= amount;
	}

	/// <summary>
	/// Award XP to the player.
	/// </summary>

	public void AwardXP (float xp)
	{
		// Non-owners forward XP to the owning client, where OnXP runs on that player's own object.
		if (tno.isMine)
		{
			OnXP(xp);
		}
		else
		{
			tno.Send("OnXP", netPlayer, xp);
		}
	}

	/// <summary>
	/// XP retrieved over the network.
	/// </summary>

	[RFC] protected void OnXP (float xp) { if (isMe) MyPlayer.AwardXP(xp); else Debug.LogError("OnXP called on the wrong player!"); }

	void Awake ()
	{
		netPlayer = TNManager.GetPlayer(TNManager.objectOwnerID);

		if (netPlayer == null)
		{
			Debug.LogError("Null player? My ID: " + TNManager.playerID, this);
			return;
		}

		if (TNManager.player == netPlayer)
		{
			me = this;
			// Random delays stagger the jobs. Syncs start after 5–10 seconds and saves after
			// 10–15.
			InvokeRepeating("PeriodicSync", Random.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicSave", 5f + Random.Range(5f, 10f), 5f);
			InvokeRepeating("PeriodicStatUpdate", Random.Range(1f, 5f), 5f);
			InvokeRepeating("RecordCombatTime", Random.Range(0f, 1f), 1f);
		}

		base.name = "Player: " + netPlayer.name;
		TNManager.onPlayerSync += SyncPlayer;
	}

	/// <summary>
	/// Whether the player's been in combat long enough to deserve the IWIN skill.
	/// </summary>

	public bool shouldHaveIWIN
	{
		// True only from 601 seconds on. Setting true does nothing; setting false restarts the
		// count.
		get { return mCombatSeconds > 600; }
		set { if (!value) mCombatSeconds = 0; }
	}

	/// <summary>
	/// Keep track of how long the user has been in combat.
	/// </summary>

	void RecordCombatTime ()
	{
		if (ship != null && ship.isInCombat)
		{
			// This runs once a second, so 600 is ten minutes of combat. The skill is added only on
			// the tick the counter reaches exactly 600.
			if (++mCombatSeconds == 600)
			{
				if (ship.hudText != null)
					ship.hudText.AddLocalized("IWIN ready", Color.yellow, 3f);

				ship.gameObject.AddComponent<SkillIWIN>();

				if (MyPlayer.onSkillsChanged != null)
					MyPlayer.onSkillsChanged();
			}
		}
	}

	/// <summary>
	/// Save the player's state.
	/// </summary>

	void PeriodicSave ()
	{
		if (MyPlayer.saveNeeded)
			MyPlayer.Save(false);
	}

	/// <summary>
	/// Occasionally sync the player's state.
	/// </summary>

	void PeriodicSync ()
	{
		if (MyPlayer.syncNeeded)
			MyPlayer.Sync();
	}

	/// <summary>
	/// Sync the specified player's ship.
	/// </summary>

	void SyncPlayer (Player p)
	{
		// Two independent checks: the local player's own object passes both.
		bool didAdd = false;

		if (p == netPlayer)
		{
			if (ship != null)
			{
				ship.UpdateCustomColors();

				didAdd = AttachScripts();

				ship.UpdateStatsAndTalents();
			}
		}

		if (p == TNManager.player)
		{
			MyPlayer.CacheRep();

			if (MyPlayer.onSync != null)
				MyPlayer.onSync();

			if (MyPlayer.onStatsChanged != null)
				MyPlayer.onStatsChanged();

			if (ship != null && ship == MyPlayer.myShip && didAdd)
			{
				if (MyPlayer.onSkillsChanged != null)
					MyPlayer.onSkillsChanged();
			}
		}
	}

	/// <summary>
	/// Track the player in the list.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	/// <summary>
	/// Stop tracking the player.
	/// </summary>

	void OnDisable () { list.Remove(this); }

	void OnDestroy ()
	{
		// The event is static, so it must be unsubscribed to stop calls into a destroyed object.
		TNManager.onPlayerSync -= SyncPlayer;
		if (me == this) me = null;
	}

	/// <summary>
	/// Track failures by other players.
	/// </summary>

	internal void IncreaseInfraction (string reason, bool isSerious = false, bool canBan = false)
	{
		Steamworks.IncrementStat("in2", true);
		// The count is read after the increment, so the first infraction reports 1.
		int warnings = Steamworks.GetInt("in2", 0);

		// Reasons containing "HP" skip the chat warning but are still counted and logged.
		if (!reason.Contains("HP"))
		{
			UIChat.Add("Don't use cheats or cheated characters in multiplayer or you will be banned. Strike " + warnings + ".", Color.red);
		}

		int myGold = gold;
		int myPoints = talentPoints;
		int myKills = Steamworks.kills;
		int myQuests = Steamworks.quests;
		int myTrades = Steamworks.trades;
		string deviceID = SystemInfo.deviceUniqueIdentifier;

		// Log this issue. If it's server side, it will be saved to a log file.
		GameConfig.instance.tno.Send("CW", Target.Broadcast,
			TNManager.playerName, reason, gold, talentPoints, Steamworks.kills, Steamworks.quests, Steamworks.trades, warnings, Steamworks.steamID, SystemInfo.deviceUniqueIdentifier);

		TNManager.Log("Infraction #" + warnings + " (" + reason + ") by " + TNManager.playerName + " (" + steamID + ", " + deviceID + "): " +
			myGold.ToString("N0") + " " + myPoints + " " + myKills + " " + myQuests + " " + myTrades);

		// See how many warnings this player has
		if (canBan && warnings > 2)
		{
			// Set the number of warnings, so this player can't log back in without permission
			MyPlayer.Set("in2", warnings);

			// From the third strike, when canBan is set: serious cases turn off online play, and
			// others ask the server to ban this Steam ID.
			if (isSerious)
			{
				GameConfig.canPlayOnline = false;
			}
			else
			{
				// Disconnect this player
				TNManager.BeginSend(Packet.RequestBan).Write(Steamworks.steamID);
				TNManager.EndSend();
			}
		}
	}
	
	/// <summary>
	/// Once we receive the remote creation notification, we should set some fields on the player.
	/// </summary>

	IEnumerator Start ()
	{
		while (TNManager.isJoiningChannel || UILoadingScreen.isVisible) yield return null;

		if (tno.isMine)
		{
			// These limits are skipped when this client runs the server instance itself.
			if (!TNServerInstance.isActive)
			{
				// Do not allow stats to grow beyond what's possible without much more than a billion gold
				int tp = uncappedTalentPoints;
				bool infracted = false;

				// Gold above 100,000,000 zeroes gold, wood, stone and powder. More than 750
				// uncapped talent points zeroes XP. Each costs an infraction, and any reset is
				// synced and saved once.
				if (gold > 100000000) { IncreaseInfraction("excess gold"); MyPlayer.gold = 0; MyPlayer.SetResource("wood", 0); MyPlayer.SetResource("stone", 0); MyPlayer.SetResource("powder", 0); infracted = true; }
				if (tp > 750) { IncreaseInfraction("excess XP"); MyPlayer.experience = 0; infracted = true; }

				if (infracted)
				{
					MyPlayer.Sync();
					MyPlayer.Save(false);
				}
			}

			SyncSteamData();

			// Duel mode starting factions are decided here
			if (GameZone.regionType == GameZone.RegionType.Duel)
			{
				// Factions cycle 1 to 4 by player count: with 5 players present the result is 1 +
				// 1 = 2.
				mStartingFaction = 1 + NGUIMath.RepeatIndex(TNManager.players.size, 4);
				tno.Send("SetStartingFaction", Target.OthersSaved, mStartingFaction);
			}

			if (GameZone.regionType != GameZone.RegionType.World && !MyPlayer.isObserver)
			{
				if (!TNServerInstance.isActive || TNServerInstance.playerCount > 1)
				{
					UIChat.Add(Localization.Get("Instance Help"), Color.yellow);
				}
			}

			MyPlayer.CacheRep();

			// This is pre-1.2 format, where all data was saved without saving the ship
			if (shipItem == null) MyPlayer.ResetShip();

			// Random start offsets spread periodic calls across clients.
			InvokeRepeating("PeriodicPingUpdate", Random.Range(0f, 10f), 10f);

			while (UILoadingScreen.isVisible) yield return null;
			InvokeRepeating("RespawnCheck", Random.Range(0f, 0.25f), 0.25f);

			int lvl = GameZone.challengeLevel;

			if (lvl == 0 && GameZone.regionType == GameZone.RegionType.World)
			{
				if (!MyPlayer.Get<bool>("tutorial0"))
					StartCoroutine(FlipTown());
			}
			else if (lvl > 2)
			{
				// Adversaries appear only above challenge level 2. The first check runs after 30
				// seconds.
				InvokeRepeating("AdversaryCheck", 30f, 30f);
			}
		}
	}

	/// <summary>
	/// Starting faction sync thanks to duel mode needing to sync it.
	/// </summary>

	[RFC] void SetStartingFaction (int val) { mStartingFaction = val; }

	/// <summary>
	/// Find the first remaining neutral town.
	/// </summary>

	static GameTown FindPirateTown ()
	{
		// Look for a neutral town first
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown t = GameTown.list[i];
			if (t.factionID == 0) return t;
		}
		return null;
	}

	/// <summary>
	/// Flip the farthest town that the player is not near into a neutral town, unless one already exists.
	/// </summary>

	IEnumerator FlipTown ()
	{
		GameTown town = FindPirateTown();

		// Prior to 10 minutes in, we cannot create the quest because we don't know where to flip the neutral town
		if (town == null) yield return new WaitForSeconds(10f * 60f);

		// Retries every 10 seconds until the player has a ship and a neutral town exists or one
		// has been flipped.
		while (town == null || !MyPlayer.myShip)
		{
			yield return new WaitForSeconds(10f);
			if (!MyPlayer.myShip) continue;

			// First, look for a neutral town
			town = FindPirateTown();
			if (town != null) break;

			// Next, look for a distant town
			List<GameTown> towns = new List<GameTown>();

			// Accumulate towns the player is not close to
			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown t = GameTown.list[i];
				if (!t || t.isPlayerClose) continue;
				towns.Add(t);
			}

			// If the player is near every town, nothing flips this round.
			if (towns.size == 0) continue;
			float farthestDist = 0f;
			GameTown farthest = null;
			Vector3 pos = MyPlayer.myShip.position;

			// Flip the farthest-most town into a pirate town
			for (int i = 0; i < towns.size; ++i)
			{
				// Squared distances keep the ordering without a square root.
				float dist = (pos - towns[i].dockPos).sqrMagnitude;
				
				if (dist > farthestDist)
				{
					farthestDist = dist;
					farthest = towns[i];
				}
			}

			if (!farthest) continue;
			farthest.ChangeFaction(0);
			town = farthest;

			// Flip all seen buildings as well
			List<GameUnit> sight = farthest.sightRangeList;

			// Buildings within the flipped town's sight turn neutral with it.
			for (int i = 0; i < sight.size; ++i)
			{
				GameUnit unit = sight[i];
				if (unit is GameBuilding) unit.ChangeFaction(0);
			}

			GameZone.UpdateChannelInfo();
			break;
		}

		if (MyPlayer.myShip != null)
		{
			QuestTutorial0 quest = MyPlayer.myShip.gameObject.AddMissingComponent<QuestTutorial0>();
			if (quest != null) quest.targetUnit = town;
		}
	}

	/// <summary>
	/// Periodically check for the adversary spawn.
	/// </summary>

	void AdversaryCheck ()
	{
		float val = data.GetChild<float>("adversary");

		if (!tno.isMine) return;
		if (factionID == 0) return;
		if (!GameZone.piratesDefeated) return;
		if (!MyPlayer.myShip) return;

		// "adversary" is a countdown in seconds. This runs every 30 seconds, so each call takes 30
		// off.
		val -= 30f;

		if (val < 0f)
		{
			string aName = adversaryName;

			// The timer is rescheduled only when no unit with this name exists. Otherwise the
			// stored value stays unchanged and the spawn is retried next check.
			if (GameUnit.Find(aName) == null)
			{
				Vector3 pos;
				float angle;

				if (GameShip.GetRandomSpawnPosition(out pos, out angle))
				{
					// Increase the health of the enemy, based on the challenge level
					float health = GameConfig.Get("captainHP", 4f);
					float damage = GameConfig.Get("captainDPS", 1.25f); // Level 4 is where captain X becomes a threat
					int lvl = GameZone.challengeLevel;

					// Level bands: below 4 gives health ×0.25 and damage ×0.7; 4–7 gives health
					// ×0.5; 8–12 and 19–25 keep the base; 13–18 gives ×2 and ×1.5; above 25 gives
					// ×4 and ×3. With defaults 4 and 1.25, level 2 gets 1 health and 0.875 damage.
					if (lvl < 4)
					{
						health *= 0.25f;
						damage *= 0.7f;
					}
					else if (lvl < 8)
					{
						health *= 0.5f;
					}
					else if (lvl >= 13)
					{
						if (lvl < 19)
						{
							health *= 2f;
							damage *= 1.5f;
						}
						else if (lvl > 25)
						{
							health *= 4f;
							damage *= 3f;
						}
					}

					UIChat.Add(Localization.Get("Adversary notice"), new Color(1f, 0.3f, 0f));
					GameShip.CreateRandom(aName, pos, angle, 0, 0, health, damage, -TNManager.playerID);
				}

				// Schedule the next appearance of the adversary 1.5 to 2.5 hours from now
				val = Random.Range(1.5f, 2.5f) * 3600f;
				data.SetChild("adversary", val);
				MyPlayer.saveNeeded = true;
			}
		}
		else data.SetChild("adversary", val);
	}

	/// <remarks>
	/// This should be called in combination with MyPlayer.RenameSelf().
	/// </remarks>

	[RFC] protected void RenameSelf (string newName)
	{
		// The path is updated first, because Replace searches for the old name.
		mPlayerFile = mPlayerFile.Replace(TNManager.playerName, newName);
		TNManager.playerName = newName;
		PlayerPrefs.SetString("Username", newName);
	}

	/// <summary>
	/// Whether the player has the specified item.
	/// </summary>

	public bool HasItem (string itemName)
	{
		DataNode node;

		// Inventory
		node = inventory;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;
			if (item.name == itemName) return true;
		}

		// Equipment
		node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;
			if (item.name == itemName) return true;
		}

		// Vault
		if (MyPlayer.vault != null && MyPlayer.vault.children != null)
		{
			for (int i = 0; i < MyPlayer.vault.children.size; ++i)
			{
				DataNode child = MyPlayer.vault.children[i];
				if (child == null) continue;
				PlayerItem item = child.Get<PlayerItem>();
				if (item == null) continue;
				if (item.name == itemName) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the player has the specified quest item.
	/// </summary>

	public bool HasItemQuest (string questName)
	{
		DataNode node;

		// Inventory
		node = inventory;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null || item.quest == null) continue;
			if (item.quest.Get<string>() == questName) return true;
		}

		// Equipment
		node = equipment;

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child == null) continue;
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null || item.quest == null) continue;
			if (item.quest.Get<string>() == questName) return true;
		}
		return false;
	}

	/// <summary>
	/// Update the ping for this player. If this is the player hosting, hand the host role to a player with a much lower ping.
	/// </summary>

	void PeriodicPingUpdate ()
	{
		ping = TNManager.ping;
		// Zero is not sent until a nonzero ping has been seen once. After that, zeros are sent
		// too.
		if (ping == 0 && !hasPing) return;
		hasPing = true;
		tno.Send("OnSetPing", Target.OthersSaved, ping);

		// If this is the host, switch host to a player with a noticeably better ping
		if (TNManager.isHosting)
		{
			int min = ping;
			GamePlayer player = null;

			for (int i = 0; i < list.size; ++i)
			{
				GamePlayer gp = list[i];
				// A ping below 1 means that player has not reported one yet.
				if (gp == this || gp == null || gp.ping < 1) continue;
				if (gp.isObserver) continue;

				if (gp.ping < min)
				{
					min = gp.ping;
					player = gp;
				}
			}

			// The host hands off only to a player more than 25% faster. With its own 100 ms, a
			// player at 79 qualifies (98.75 < 100), one at 80 does not.
			if (player != null && player != this && min * 1.25f < ping)
			{
				TNManager.SetHost(player.netPlayer);
			}
		}
	}

	/// <summary>
	/// Update the ping.
	/// </summary>

	[RFC] protected void OnSetPing (int val) { ping = val; }

	/// <summary>
	/// Start the respawn process once the player's ship is gone.
	/// </summary>

	void RespawnCheck ()
	{
		if (tno.isMine && !mRespawnStarted && !isReadyToRespawn)
		{
			if (ship == null)
			{
				if (mHasShip)
				{
					mHasShip = false;
					mRespawnStarted = true;
					// A lost ship waits 14 seconds before respawn opens. A player who never had a
					// ship waits only for the zone to be ready.
					Invoke("RespawnStarted", 14f);
				}
				else if (GameZone.isReady)
				{
					mRespawnStarted = true;
					Invoke("RespawnStarted", 0f);
				}
			}
			else mHasShip = true;
		}
		else if (ship != null) mHasShip = true;
	}

	/// <summary>
	/// Respawning has officially started.
	/// </summary>

	void RespawnStarted ()
	{
		isReadyToRespawn = true;
		// mRespawnStarted clears after 10 seconds. A new cycle still needs isReadyToRespawn to
		// read false first.
		Invoke("RespawnEnded", 10f);
	}

	/// <summary>
	/// Respawning should have ended by now.
	/// </summary>

	void RespawnEnded () { mRespawnStarted = false; }

	/// <summary>
	/// Whether the ship is ready to respawn.
	/// </summary>

	public bool isReadyToRespawn
	{
		// Reads false while a respawn is pending or a ship exists, whatever the stored flag says.
		get { return mReadyToRespawn && !mRespawning && !ship; }
		set
		{
			mReadyToRespawn = value;
			if (!tno.isMine) return;
			// Anonymous players broadcast "??" in place of their country.
			mCountryCode = MyPlayer.isAnonymous ? "??" : Steamworks.countryCode;
			tno.Send("ReadyToRespawn", Target.OthersSaved, mReadyToRespawn, mCountryCode);
		}
	}

	/// <summary>
	/// Respawn complete.
	/// </summary>

	public void SetShip (GameShip ship)
	{
		this.ship = ship;
		mRespawning = false;
	}

	/// <summary>
	/// Synchronization.
	/// </summary>

	[RFC] protected void ReadyToRespawn (bool val, string country)
	{
		mReadyToRespawn = val;
		// An empty country keeps the previous code.
		if (!string.IsNullOrEmpty(country)) mCountryCode = country;
	}

	/// <summary>
	/// Find a spawn town closest to the specified position.
	/// </summary>

	static GameTown FindClosest (List<GameTown> towns, Vector3 pos)
	{
		GameTown closest = null;
		float closestDist = float.MaxValue;

		for (int i = 0; i < towns.size; ++i)
		{
			GameTown t = towns[i];
			float dist = (pos - t.respawnPos).sqrMagnitude;

			if (dist < closestDist)
			{
				closestDist = dist;
				closest = t;
			}
		}
		return closest;
	}

	/// <summary>
	/// Get the respawn position for this owner, and perform the respawn.
	/// </summary>

	public GameTown ChooseRespawn (List<GameTown> towns)
	{
		// Returns null while a respawn is pending or a ship exists, so repeated calls yield one
		// ship.
		if (mRespawning || ship != null) return null;

		GameTown destination = respawnTown;
		Vector3 pos = respawnPos;
		float angle = respawnAngle;
		int side = respawnSide;
		// Compared with the final choice to tell Respawn whether to overwrite the saved town.
		GameTown savedTown = destination;

		if (destination == null && side == -1)
		{
			destination = FindClosest(towns, pos);
		}
		else if (destination != null)
		{
			// Ensure that the town is still there to spawn at
			destination = FindClosest(towns, destination.respawnPos);
		}

		Player player = TNManager.GetPlayer(tno.ownerID);

		if (destination != null)
		{
			pos = destination.respawnPos;
			angle = destination.respawnAngle;

			if (tno.isMine) Respawn(destination.id, pos, angle, savedTown != destination);
			else
			{
				// Marked locally so later calls return null until SetShip(GameShip) clears it once
				// the owner has spawned.
				mRespawning = true;
				tno.Send("Respawn", player, destination.id, pos, angle, savedTown != destination);
			}
		}
		else
		{
			// A random spot is used when no side is saved or the saved position is the origin.
			bool rnd = (side == -1 || pos == Vector3.zero);

			// If the player has no respawn town, choose a random spot in the world, preferably close to the edges
			if (rnd)
			{
				// Spawns at ±127 on the open side, with the other axis within ±80. Any other
				// openSide value picks a point within ±100 on both axes.
				if (ZoneCreator.openSide == 0) // -X
				{
					pos = new Vector3(-127f, 0f, Random.Range(-80f, 80f));
				}
				else if (ZoneCreator.openSide == 1) // Z
				{
					pos = new Vector3(Random.Range(-80f, 80f), 0f, 127f);
				}
				else if (ZoneCreator.openSide == 2) // +X
				{
					pos = new Vector3(127f, 0f, Random.Range(-80f, 80f));
				}
				else if (ZoneCreator.openSide == 3) // -Z
				{
					pos = new Vector3(Random.Range(-80f, 80f), 0f, -127f);
				}
				else
				{
					pos = new Vector3(Random.Range(-100f, 100f), 0f, Random.Range(-100f, 100f));
				}
			}

			// Snap the position to the closest valid pathfinding node
			var node = Pathfinding.instance.FindClosestValidNode(pos, -20f, -3f, false);
			if (node != null)
			{
				pos = node.pos;
				pos.y = 0f;
			}
			// Turns the ship toward the origin: a spawn at (127, 0, 0) faces along -X.
			if (rnd) angle = Quaternion.LookRotation(-pos.normalized).eulerAngles.y;

			if (tno.isMine) Respawn(-1, pos, angle, true);
			else
			{
				mRespawning = true;
				tno.Send("Respawn", player, -1, pos, angle, true);
			}
		}
		return destination;
	}

	/// <summary>
	/// Actually spawn the ship.
	/// </summary>

	[RFC] void Respawn (int townID, Vector3 pos, float angle, bool reset)
	{
		// This guard keeps a repeated RFC or local call from creating a second ship.
		if (ship == null && !mRespawning)
		{
			mRespawning = true;
			isReadyToRespawn = false;

			if (reset)
			{
				// A townID of -1 means no town, so the saved respawn position is cleared instead.
				if (townID == -1)
				{
					// If the player had a respawn town that no longer exists, reset his respawn to the current position
					MyPlayer.ClearRespawnPosition();
				}
				else MyPlayer.respawnTown = GameTown.Find(townID);
			}

			GameShip.Create(this, pos, angle);
		}
	}

	/// <summary>
	/// Find the GamePlayer that's using the specified key.
	/// </summary>

	static public GamePlayer Find (int playerID)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			if (gp != null && gp.netPlayer != null && gp.netPlayer.id == playerID) return gp;
		}
		return null;
	}

	/// <summary>
	/// Find the GamePlayer that's using the specified key.
	/// </summary>

	static public GamePlayer Find (string playerName)
	{
		// Three passes in priority order: exact name, exact Steam ID, user or IP, then
		// case-insensitive substring. The first match in list order wins.
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];
			if (gp != null && gp.netPlayer != null && gp.netPlayer.name == playerName) return gp;
		}

		// Try exact match for IP / Steam
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];

			if (gp != null &&
				(gp.steamID == playerName ||
				gp.steamUser == playerName ||
				gp.ipAddress == playerName)) return gp;
		}

		// Fall back on a partial match
		for (int i = 0; i < list.size; ++i)
		{
			GamePlayer gp = list[i];

			if (gp != null && gp.netPlayer != null &&
				gp.netPlayer.name.IndexOf(playerName, System.StringComparison.CurrentCultureIgnoreCase) != -1) return gp;
		}
		return null;
	}

	/// <summary>
	/// Save the player's state.
	/// </summary>

	static public void Save (bool encoded)
	{
		// Nothing is saved until Load has set a file name.
		if (string.IsNullOrEmpty(mPlayerFile)) return;

		// Player data hasn't been received yet
		if (TNManager.playerData == null)
		{
			Debug.LogWarning("No player data to save");
			return;
		}
		if (!TNManager.isConnected) return;

		byte[] playerBytes = null;
		byte[] vaultBytes = null;
		// UTC ticks are 100 ns each, so dividing by 10,000 gives milliseconds. ChooseData compares
		// this stamp to keep the newer of two copies.
		long time = System.DateTime.UtcNow.Ticks / 10000L;
		TNManager.playerDataNode.SetChild("time", time);

		// The vault is stamped and written only when it has content. On the server an empty
		// vault's file is deleted.
		if (MyPlayer.vault.children.size > 0)
		{
			MyPlayer.vault.SetChild("time", time);
		}

		if (GameConfig.saveInBinary)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			TNManager.playerDataNode.Write(writer, encoded && GameConfig.saveCompressed);
			playerBytes = stream.ToArray();
			writer.Close();

			if (MyPlayer.vault.children.size > 0)
			{
				stream = new System.IO.MemoryStream();
				writer = new System.IO.BinaryWriter(stream);
				MyPlayer.vault.Write(writer, encoded && GameConfig.saveCompressed);
				vaultBytes = stream.ToArray();
				writer.Close();
			}
		}
		else
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
			TNManager.playerDataNode.Write(writer);
			playerBytes = stream.ToArray();
			writer.Close();

			if (MyPlayer.vault.children.size > 0)
			{
				stream = new System.IO.MemoryStream();
				writer = new System.IO.StreamWriter(stream);
				MyPlayer.vault.Write(writer);
				vaultBytes = stream.ToArray();
				writer.Close();
			}
		}

		if (playerBytes != null)
		{
			// Save the data to the file
			if (mServerSide)
			{
				TNManager.SaveFile(mPlayerFile, playerBytes);
				if (vaultBytes != null) TNManager.SaveFile(mVaultFile, vaultBytes);
				else TNManager.DeleteFile(mVaultFile);
			}
			else
			{
				if (Steamworks.isActive)
				{
					Steamworks.SaveFile(mVaultFile, vaultBytes);
					Steamworks.SaveFile(mPlayerFile, playerBytes);
				}

				if (!Tools.WriteFile(Tools.GetDocumentsPath(mPlayerFile), playerBytes, false))
					Debug.LogWarning("Failed to save the player as " + mPlayerFile);

				if (vaultBytes != null && !Tools.WriteFile(Tools.GetDocumentsPath(mVaultFile), vaultBytes, false))
					Debug.LogWarning("Failed to save the player as " + mPlayerFile);

				// Save a backup of the player file
				string backupPath = Tools.GetDocumentsPath("Backup/" + System.DateTime.Now.Date.ToString("M_d_yyyy_hh") + "/" + TNManager.playerName + " .player");
				byte[] test = Tools.ReadFile(backupPath);
				if (test == null) Tools.WriteFile(backupPath, playerBytes, false);
			}
		}
	}

	/// <summary>
	/// When loading the local file and the steam routine finishes at different times, we may end up loading an outdated local file.
	/// We need to look at the "time" property of the player file and discard the older file.
	/// </summary>

	static byte[] ChooseData (byte[] a, byte[] b)
	{
		DataNode nodeA = DataNode.Read(a);
		DataNode nodeB = DataNode.Read(b);
		// A copy that fails to parse loses to the other.
		if (nodeA == null) return b;
		if (nodeB == null) return a;
		// The copy with the newer "time" wins. Equal stamps, or both missing, keep a, which Load
		// fills with the Steam copy.
		if (nodeA.GetChild<long>("time") < nodeB.GetChild<long>("time")) return b;
		return a;
	}

	/// <summary>
	/// Load the player's state.
	/// </summary>

	static public void Load (OnLoadCallback callback)
	{
		// Callbacks accumulate until a load completes.
		if (callback != null) mOnLoad += callback;

		if (TNManager.isConnected && !GameConfig.allowPlayerShips)
		{
			mPlayerFile = "ServerPlayers/" + Steamworks.steamID + "/" + TNManager.playerName + ".player";
			mVaultFile = "ServerPlayers/" + Steamworks.steamID + "/Vault.vault";
			// When this client runs the server instance, Save takes the client-side path.
			mServerSide = !TNServerInstance.isActive;

			// Both requests complete asynchronously, in whatever order the server replies.
			TNManager.LoadFile(mVaultFile, OnLoadServerFile);
			TNManager.LoadFile(mPlayerFile, OnLoadServerFile);
		}
		else
		{
			mServerSide = false;
			mPlayerFile = "Players/" + TNManager.playerName + ".player";
			mVaultFile = "Vault/" + Steamworks.steamID + ".vault";

			string backupPlayerFile = Tools.GetDocumentsPath(mPlayerFile);
			string backupVaultFile = Tools.GetDocumentsPath(mVaultFile);

			byte[] data = ChooseData(Steamworks.ReadFile(mPlayerFile), Tools.ReadFile(backupPlayerFile));
			byte[] dataVault = ChooseData(Steamworks.ReadFile(mVaultFile), Tools.ReadFile(backupVaultFile));

			// The vault loads before the player file, so MyPlayer.vault is set when the load
			// callback fires.
			OnLoadFile(mVaultFile, dataVault);
			OnLoadFile(mPlayerFile, data);
		}
	}

	/// <summary>
	/// Notification of the completed file load request.
	/// </summary>

	static void OnLoadServerFile (string filename, byte[] data)
	{
		// A missing server vault is ignored. A missing server player file is retried from the
		// client folder, and that reply goes straight to OnLoadFile, which treats any non-vault
		// name as the player file.
		if (data != null && data.Length > 0)
		{
			OnLoadFile(filename, data);
		}
		else if (filename.EndsWith(".player"))
		{
			// It may not be in the server save folder -- in such case let's check the client save folder
			TNManager.LoadFile("Players/" + TNManager.playerName + ".player", OnLoadFile);
		}
	}

	/// <summary>
	/// Notification of the completed file load request.
	/// </summary>

	static void OnLoadFile (string filename, byte[] data)
	{
		if (filename == mVaultFile)
		{
			// Data under 4 bytes counts as no file and yields an empty vault.
			if (data == null || data.Length < 4)
			{
				MyPlayer.vault = new DataNode("Version", GameConfig.version);
			}
			else
			{
				MyPlayer.vault = DataNode.Read(data);
			}
		}
		else if (data == null || data.Length < 4)
		{
			// Begin a new character creation process
			List<GlobalManager.Mod> mods = GlobalManager.currentlyActiveMods;
			TNManager.playerData = new DataNode("Version", GameConfig.version);
			if (mods.size > 0) TNManager.playerDataNode.SetChild("Mods", GlobalManager.currentlyActiveMods);
			// A null node tells the callback to start character creation. Each callback fires once
			// and is then cleared.
			if (mOnLoad != null) { mOnLoad(null); mOnLoad = null; }
		}
		else
		{
			DataNode node = DataNode.Read(data);
			List<GlobalManager.Mod> mods = GlobalManager.currentlyActiveMods;

			List<GlobalManager.Mod> playerMods = node.GetChild<List<GlobalManager.Mod>>("Mods");

			// A failed mod match blocks the load, and dismissing the dialog disconnects.
			if (playerMods != null && !GlobalManager.MatchMods(playerMods, false))
			{
				string text = Localization.Get("Mod mismatch 3");

				if (playerMods.size > 0)
				{
					string temp = playerMods[0].name + " (v." + playerMods[0].version + ")";
					for (int i = 1; i < playerMods.size; ++i) temp = temp + ", " + playerMods[i].name + " (v." + playerMods[i].version + ")";
					text = string.Format(text, temp);
				}
				else
				{
					text = string.Format(text, "none");
				}

				UIDialogWindow.Show(
					Localization.Get("Mod mismatch 1"),
					text,
					null, delegate ()
					{
						TNManager.Disconnect();
					});
				return;
			}

				// Only the mod count is compared here. Accepting overwrites the character's mod
				// list with the active one.
				if ((playerMods == null && mods.size > 0) ||
					(playerMods != null && mods.size != playerMods.size))
				{
					// Warn the user about the mod count differing from the one the player was created with
					UIDialogWindow.Show(Localization.Get("Warning"), Localization.Get("Mod Warning"),
						delegate {
							if (mods.size != 0) node.SetChild("Mods", mods);
							TNManager.playerData = node;
							if (mOnLoad != null) { mOnLoad(node); mOnLoad = null; }
						},
						delegate {
							TNManager.Disconnect();
						});
					return;
				}
				if (mods.size != 0) node.SetChild("Mods", mods);
				node.value = GameConfig.version;

				// Characters flagged "OB" are refused unless this client runs the server instance.
				if (!TNServerInstance.isActive && node.GetChild<bool>("OB"))
				{
					TNManager.Disconnect();
				}
				else if (mOnLoad != null)
				{
					TNManager.playerData = node;
					mOnLoad(node);
					mOnLoad = null;
				}
		}
	}

	static OnLoadCallback mOnLoad;
	static string mPlayerFile;
	static string mVaultFile;

	static bool Contains (DataNode equipment, PlayerItem item)
	{
		if (equipment != null && item != null)
		{
			// See if the attached script belongs to an equipped item
			for (int i = 0; i < equipment.children.size; ++i)
			{
				DataNode temp = equipment.children[i];
				PlayerItem ei = temp.Get<PlayerItem>();
				// Matches by reference, not by item name.
				if (ei == item) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Attach all necessary scripts.
	/// </summary>

	public bool AttachScripts ()
	{
		// Returns whether any script was added or removed. SyncPlayer uses this to raise
		// onSkillsChanged.
		if (ship == null) return false;

		bool added = false;
		List<System.Type> list = new List<System.Type>();

		// Faction skill first
		string[] skills = GameConfig.GetFactionSkills(factionID);

		if (skills != null)
		{
			for (int i = 0, imax = skills.Length; i < imax; ++i)
			{
				System.Type type = GlobalManager.GetType(skills[i]);
				if (type != null) list.Add(type);
			}
		}

		// At level 2+, every character gets Chain Shot
		if (level > 2) list.Add(typeof(SkillChainShot));

		// After 10 minutes of combat, every player gets IWIN
		if (shouldHaveIWIN) list.Add(typeof(SkillIWIN));

		// Combat regions get the Clear Sand skill for faster grinding
		if (GameZone.regionType == GameZone.RegionType.Combat) list.Add(typeof(SkillClearSand));

		// Airships get a special skill to help ground them
		if (ship as GameAirShip) list.Add(typeof(SkillAirShip));

		// Add missing scripts
		DataNode talents = data.GetChild("Talents");
		if (talents != null)
		{
			DataNode tals = GameConfig.data.GetChild("Talents");

			for (int b = 0; b < talents.children.size; ++b)
			{
				DataNode child = talents.children[b];

				// Talents ranked below 1 are skipped.
				if (child.Get<int>() < 1) continue;

				child = tals.GetChild(child.name);

				if (child == null)
				{
					// Talents missing from the config are dropped from the player's data. --b
					// rechecks the slot the next child moved into.
					talents.children.RemoveAt(b);
					--b;
				}
				else
				{
					string file = child.GetChild<string>("script"); // Accepted for legacy support (pre 1.1.3)
					if (string.IsNullOrEmpty(file)) file = child.GetChild<string>("buff");
					if (string.IsNullOrEmpty(file)) continue;
					System.Type type = GlobalManager.GetType(file);
					if (type != null && !list.Contains(type)) list.Add(type);
				}
			}
		}

		Attachable[] attachments = ship.GetComponents<Attachable>();

		DataNode equips = data.GetChild("Equipment", true);

		// Remove unnecessary scripts
		for (int b = 0; b < attachments.Length; ++b)
		{
			// Equipment-bound scripts are matched to their item by reference. QuestTutorial0 and
			// Buff components are never removed here; any other unbound script not in the list is.
			Attachable att = attachments[b];

			if (att.item != null)
			{
				// If the script is bound to equipment, but the associated equipment has been unequipped, remove it
				if (!Contains(equips, att.item))
				{
					Quest q = att as Quest;

					if (q != null)
					{
						// An unequipped quest is invalidated and stops being the target.
						q.isValid = false;
						if (MyPlayer.target == q.targetUnit) MyPlayer.target = null;
					}
					Destroy(att);
					attachments[b] = null;
					added = true;
				}
			}
			else if (att is QuestTutorial0) continue;
			else if (!(att is Buff) && !list.Contains(att.GetType()))
			{
				// Not bound to equipment -- should not be here
				Destroy(att);
				attachments[b] = null;
				added = true;
			}
		}

		// Add all the necessary scripts which we ought to have right now
		for (int i = 0; i < list.size; ++i) ship.Attach(list[i], null, ref added);

		// Only the local player with no current target gets the first equipped quest tracked.
		bool select = (me == this && !MyPlayer.target);

		// Finally, add scripts from equipment
		for (int b = 0; b < equips.children.size; ++b)
		{
			DataNode child = equipment.children[b];
			PlayerItem item = child.Get<PlayerItem>();
			if (item == null) continue;

			// Attach scripts from attachment list
			if (item.attachables != null)
			{
				for (int x = 0, max = item.attachables.Length; x < max; ++x)
				{
					string attachable = item.attachables[x];
					if (string.IsNullOrEmpty(attachable)) continue;
					System.Type type = GlobalManager.GetType(attachable);

					// A type already in the list is not attached again from equipment.
					if (type != null && !list.Contains(type))
					{
						list.Add(type);
						ship.Attach(type, item, ref added);
					}
				}
			}

			if (item.quest != null)
			{
				string quest = item.quest.Get<string>();
				if (string.IsNullOrEmpty(quest)) continue;
				System.Type type = GlobalManager.GetType(quest);

				if (type != null)
				{
					Attachable att = ship.Attach(type, item, ref added);

					if (select && att)
					{
						Quest qst = att as Quest;

						if (qst != null)
						{
							qst.Track();
							select = false;
						}
					}
				}
			}
		}
		return added;
	}

	/// <summary>
	/// Safely respawn this ship.
	/// </summary>

	public void SafeRespawn ()
	{
		if (ship != null && ship.tno.isMine && tno.isMine)
		{
			// Destroy all sails before the ship (also destroys cloth)
			ShipSail[] sails = ship.GetComponentsInChildren<ShipSail>();
			foreach (ShipSail sail in sails) sail.DestroyCloth();

			mHasShip = false;
			isReadyToRespawn = false;
			MyPlayer.myShip = null;
			ship.DestroySelf();
			ship = null;
		}
	}

	/// <summary>
	/// Send the item to the remote player.
	/// </summary>

	public void GiveItem (PlayerItem item)
	{
		tno.Send("OnGive", netPlayer, item, TNManager.player.id);
	}

	/// <summary>
	/// Receive the item from the remote player.
	/// </summary>

	[RFC]
	protected void OnGive (PlayerItem item, int source)
	{
		if (item == null) return;

		GamePlayer player = Find(source);
		// An unknown source is shown as "Server".
		string name = (player != null) ? "[c][ffcc00]" + player.name + "[-][/c]" : "Server";

		// If the item does not fit, it floats at the local ship, or failing that at the giver's
		// ship.
		if (MyPlayer.AddItem(item))
		{
			if (player != null) UIStatusBar.Show(Localization.Format("Item from", name, "[c][ffcc00]" + item.name + "[-][/c]"));
		}
		else
		{
			UIStatusBar.Show(Localization.Format("Item from NS", name, "[c][ffcc00]" + item.name + "[-][/c]"));

			// Place the item in the world, right in front of the ship
			if (MyPlayer.myShip != null) FloatingLoot.Create(MyPlayer.myShip.position + Vector3.up, item);
			else if (player != null && player.ship != null) FloatingLoot.Create(player.ship.position + Vector3.up, item);
		}
	}

	/// <summary>
	/// Adjust reputation with the specified faction.
	/// </summary>

	public void AdjustReputation (int withFaction, int amount)
	{
		if (GameZone.regionType != GameZone.RegionType.Duel)
		{
			// Scaled before sending, so 10 at a multiplier of 1.5 becomes 15. Duels give no
			// reputation.
			amount = Mathf.RoundToInt(amount * GameZone.rewardMultiplier);
			if (tno.isMine) AddRep(withFaction, amount);
			else tno.Send("AddRep", tno.ownerID, withFaction, amount);
		}
	}

	[RFC] protected void AddRep (int factionID, int amount)
	{
		summaryRep += amount;
		MyPlayer.AdjustReputation(factionID, amount);
	}

	#region Per-instance summary data

	[System.NonSerialized] int mSumDamage = 0;
	[System.NonSerialized] int mSumRepair = 0;
	[System.NonSerialized] int mSumCap = 0;
	[System.NonSerialized] int mSumDef = 0;
	[System.NonSerialized] int mSumKill = 0;
	[System.NonSerialized] int mSumDeath = 0;
	[System.NonSerialized] int mSumRep = 0;

	/// <summary>
	/// Clear accumulated totals, such as after entering a new battlefield.
	/// </summary>

	public void ClearSummary ()
	{
		mSumDamage = 0;
		mSumRepair = 0;
		mSumCap = 0;
		mSumDef = 0;
		mSumKill = 0;
		mSumDeath = 0;
		mSumRep = 0;
	}

	/// <summary>
	/// When this is false, the setters drop writes. OnSS writes the fields directly.
	/// </summary>
	static bool keepRecords { get { return GameZone.isContested || !GameZone.piratesDefeated; } }

	public int summaryDamage
	{
		get { return mSumDamage; }
		set { if (keepRecords) { mSumDamage = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryRepair
	{
		get { return mSumRepair; }
		set { if (keepRecords) { mSumRepair = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryCapture
	{
		get { return mSumCap; }
		set { if (keepRecords) { mSumCap = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryDefend
	{
		get { return mSumDef; }
		set { if (keepRecords) { mSumDef = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryKills
	{
		get { return mSumKill; }
		set { if (keepRecords) { mSumKill = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryDeaths
	{
		get { return mSumDeath; }
		set { if (keepRecords) { mSumDeath = value; UISummaryScreen.UpdateRow(this); } }
	}

	public int summaryRep
	{
		get { return mSumRep; }
		set { if (keepRecords) { mSumRep = value; UISummaryScreen.UpdateRow(this); } }
	}

	/// <summary>
	/// Record damage for this player.
	/// Negative values mean damage, positive values mean repair.
	/// </summary>

	public void RecordDamage (float val)
	{
		if (keepRecords)
		{
			// -12.4 rounds to -12 and adds 12 to damage. Positive values add to repair.
			int intDmg = Mathf.RoundToInt(val);
			if (tno.isMine) OnDMG(intDmg);
			else tno.Send("OnDMG", netPlayer, intDmg);
		}
	}

	[RFC] protected void OnDMG (int intDmg)
	{
		if (intDmg < 0) summaryDamage -= intDmg; else summaryRepair += intDmg;
	}

	public void RecordCapture ()
	{
		if (keepRecords)
		{
			if (tno.isMine) OnCap();
			else tno.Send("OnCap", netPlayer);
		}
	}

	public void RecordDefend ()
	{
		if (keepRecords)
		{
			if (tno.isMine) OnDef();
			else tno.Send("OnDef", netPlayer);
		}
	}

	[RFC] protected void OnCap () { ++summaryCapture; }
	[RFC] protected void OnDef () { ++summaryDefend; }

	void PeriodicStatUpdate ()
	{
		if (keepRecords)
		{
			// Only the local player runs this, and it sends to others only.
			tno.Send("OnSS", Target.Others, mSumDamage, mSumRepair, mSumCap, mSumDef, mSumKill, mSumDeath, mSumRep);
		}
	}

	[RFC] protected void OnSS (int damage, int repair, int capture, int defended, int kills, int deaths, int rep)
	{
		mSumDamage = damage;
		mSumRepair = repair;
		mSumCap = capture;
		mSumDef = defended;
		mSumKill = kills;
		mSumDeath = deaths;
		mSumRep = rep;
		UISummaryScreen.UpdateRow(this);
	}
	#endregion

	/// <summary>
	/// A player has left. If we are hosting and it was this player, end the war if possible and update the channel info.
	/// </summary>

	void OnNetworkPlayerLeave (Player p)
	{
		if (TNManager.isHosting && netPlayer == p)
		{
			GameZone.EndWarIfPossible();
			GameZone.UpdateChannelInfo();
		}
	}
}
