using UnityEngine;
using TNet;

/// <summary>
/// Player-specific stuff, with static variables for easier access than GamePlayer.me.
/// </summary>

static public class MyPlayer
{
	/// <summary>
	/// Delegate for the resource change event.
	/// </summary>

	public delegate void OnResourceChanged (string name, int val);

	/// <summary>
	/// Delegate used for on-sync events and skills changed events.
	/// </summary>

	public delegate void VoidDelegate ();

	/// <summary>
	/// Called just before we process the received data node.
	/// </summary>

	static public VoidDelegate onSync;

	/// <summary>
	/// Called when item stats change for any reason.
	/// </summary>

	static public VoidDelegate onStatsChanged;

	/// <summary>
	/// Called when the player spends talent points to learn a skill, or when their skills change due to other reasons.
	/// </summary>

	static public VoidDelegate onSkillsChanged;

	/// <summary>
	/// Local player's ship. Valid when the player is playing.
	/// </summary>

	static public GameShip myShip;

	/// <summary>
	/// Local player's controlled ship. Valid when the player is observing a unit.
	/// </summary>

	static public GameShip controlledShip;

	/// <summary>
	/// Unit currently targeted by the player.
	/// </summary>

	static public GameUnit target;

	/// <summary>
	/// Active ship. May be local player's ship or the observed unit.
	/// </summary>

	static public GameShip ship { get { if (myShip && myShip.isActive) return myShip; if (controlledShip && controlledShip.isActive) return controlledShip; return null; } }

	/// <summary>
	/// Reputation cache keyed by faction index. It is filled only by CacheRep, so it is empty until
	/// that runs.
	/// </summary>
	[System.NonSerialized] static System.Collections.Generic.Dictionary<int,float> mRep = new System.Collections.Generic.Dictionary<int,float>();

	/// <summary>
	/// Called whenever el sync happens and the resource amount changes.
	/// </summary>

	static public OnResourceChanged onResourceChanged;

	/// <summary>
	/// Whether a save is needed. Checked by the GlobalManager.
	/// </summary>

	static public bool saveNeeded = false;

	/// <summary>
	/// Whether a data sync is needed. Checked by the GlobalManager.
	/// </summary>

	static public bool syncNeeded = false;

	/// <summary>
	/// Player's private vault of items. Will be sent to other players as part of the vault item function.
	/// </summary>

	static public DataNode vault = new DataNode("Version", GameConfig.version);

	/// <summary>
	/// Kill points and followers carried over when travelling to another region.
	/// </summary>

	static public int carryOverFollowers = 0;
	/// <summary>
	/// Reset to 0 by every travel except the arrival-position overload of TravelTo.
	/// </summary>
	static public int carryOverKillPoints = 0;

	/// <summary>
	/// Player's ID.
	/// </summary>

	static public int id { get { return TNManager.playerID; } }

	/// <summary>
	/// Returns player's cargo slots (base + item).
	/// </summary>

	static public int cargoSlots { get { return GamePlayer.me != null ? GamePlayer.me.cargoSlots : 0; } }

	/// <summary>
	/// Root node containing player-provided info. Alias for TNManager.player.
	/// </summary>

	static public DataNode data { get { return TNManager.playerDataNode; } }

	/// <summary>
	/// Inventory node.
	/// </summary>

	static public DataNode inventory { get { return TNManager.playerDataNode.GetChild("Inventory", true); } }

	/// <summary>
	/// Node responsible for equipment.
	/// </summary>

	static public DataNode equipment { get { return TNManager.playerDataNode.GetChild("Equipment", true); } }

	/// <summary>
	/// Node responsible for storing information about this specific world.
	/// </summary>

	static public DataNode worldData
	{
		get
		{
			DataNode root = data;
			DataNode worlds = root.GetChild("Worlds");

			// If the player's data container is missing, we're dealing with an old-style unsplit root
			if (worlds == null)
			{
				worlds = root.AddChild("Worlds");

				// The index only advances when nothing was removed, because RemoveAt shifts the
				// next child into slot i.
				for (int i = 0; i < root.children.size; )
				{
					DataNode child = root.children[i];

					if (child.name.StartsWith("World "))
					{
						root.children.RemoveAt(i);
						worlds.children.Add(child);
						// Strips the 6-character "World " prefix so the child is keyed by the bare
						// seed, matching the lookup below.
						child.name = child.name.Substring(6);
					}
					else ++i;
				}
			}
			// One child per world seed. The child is created on first access, so this getter never
			// returns null.
			return worlds.GetChild(GameWorld.seed.ToString(), true);
		}
	}

	/// <summary>
	/// Player's character level.
	/// </summary>

	static public int level { get { return GameTools.TalentPointsToLevel(talentPoints); } }

	/// <summary>
	/// Whether the player stays anonymous.
	/// </summary>

	static public bool isAnonymous { get { return Get<bool>("anon"); } set { Set("anon", value); } }

	/// <summary>
	/// Average item level.
	/// </summary>

	static public int averageItemLevel
	{
		get
		{
			int level = 0, items = 0;
			DataNode root = equipment;

			if (root != null)
			{
				for (int i = 0; i < root.children.size; ++i)
				{
					DataNode node = root.children[i];
					PlayerItem pi = node.Get<PlayerItem>();
					if (pi == null) continue;
					int itemLevel = pi.level;
					if (itemLevel != -1)
					{
						level += itemLevel;
						++items;
					}
				}
			}
			// Uses integer division. Items with level -1 are ignored, and no levelled items gives
			// 0. For example, 10, 11 and 13 average to 11.
			return items == 0 ? 0 : level / items;
		}
	}

	/// <summary>
	/// The player's desired challenge level.
	/// </summary>

	static public int desiredChallengeLevel
	{
		get
		{
			int maxLevel = level;
			// Capped at one above the average item level, at the player's level and at the
			// configured maximum.
			maxLevel = Mathf.Min(averageItemLevel + 1, level);
			return Mathf.Min(maxLevel, GameConfig.maximumChallengeLevel);
		}
	}

	/// <summary>
	/// Convenience function for setting/getting the player's faction.
	/// </summary>

	static public int factionID
	{
		get
		{
			return activeFaction;
		}
		set
		{
			activeFaction = value;
			// Both values are set so the choice survives after the ship is gone.
			savedFaction = value;
		}
	}

	static public int savedFaction
	{
		get
		{
			return worldData.GetChild<int>("faction", -1);
		}
		set
		{
			if (savedFaction != value)
			{
				DataNode world = worldData;

				// -1 means no saved faction and removes the key. Any other value is stored.
				if (value == -1)
				{
					world.RemoveChild("faction");
				}
				else
				{
					world.SetChild("faction", value);
					saveNeeded = true;
				}
			}
		}
	}

	/// <summary>
	/// Active faction can be non-zero if you're in someone else's terrain.
	/// </summary>

	static public int activeFaction
	{
		get
		{
			GameShip s = ship;
			if (s != null) return s.factionID;
			if (GamePlayer.me != null) return GamePlayer.me.factionID;
			return savedFaction;
		}
		set
		{
			GameShip s = ship;
			// Without an active ship, this setter has no effect.
			if (s != null) s.ChangeFaction(value);
		}
	}

	static public bool isObserver
	{
		get
		{
			return Get<bool>("observer");
		}
		set
		{
			// Acts only on a real change, so no duplicate chat lines or syncs occur.
			if (isObserver != value)
			{
				UIChat.Add(Localization.Get(value ? "Observer on" : "Observer off"));
				Set("observer", value);
				Sync();
				GameFOW.Refresh();
			}
		}
	}

	/// <summary>
	/// Check to see if the player possesses this item, either equipped or in their inventory.
	/// </summary>

	static public bool HasItem (string itemName)
	{
		DataNode root;

		root = equipment;
		for (int i = 0; i < root.children.size; ++i)
		{
			PlayerItem item = root.children[i].Get<PlayerItem>();
			if (item != null && item.name == itemName) return true;
		}

		root = inventory;
		for (int i = 0; i < root.children.size; ++i)
		{
			PlayerItem item = root.children[i].Get<PlayerItem>();
			if (item != null && item.name == itemName) return true;
		}

		root = vault;
		for (int i = 0; i < root.children.size; ++i)
		{
			PlayerItem item = root.children[i].Get<PlayerItem>();
			if (item != null && item.name == itemName) return true;
		}
		return false;
	}

	/// <summary>
	/// The player's respawn region.
	/// </summary>

	static public int zoneID
	{
		get
		{
			return worldData.GetChild<int>("zone", -1);
		}
		set
		{
			// Accepts -1 to 9999 only. -1 removes the key, and other values are silently ignored.
			if (zoneID != value && value >= -1 && value < 10000)
			{
				DataNode world = worldData;
				if (value == -1) world.RemoveChild("zone");
				else world.SetChild("zone", value);
				saveNeeded = true;
			}
		}
	}

	static public float GetDiplomacyEffect ()
	{
		if (myShip != null)
		{
			int diplomacy = myShip.GetStat(GameTools.statDiplomacy, true);
			return GameTools.GetPriceReduction(diplomacy);
		}
		return 1f;
	}

	/// <summary>
	/// Store player's price adjustment with factions, as the price computation can be expensive.
	/// </summary>

	static public float GetPriceModifier (int faction)
	{
		if (myShip != null)
		{
			float repAdjustment = GetRepPriceAdjustment(faction);
			return repAdjustment * GetDiplomacyEffect();
		}
		return 1f;
	}

	static public void CacheRep ()
	{
		DataNode world = worldData;
		// Covers faction indices 0 to count-1. A faction with no stored "repN" is cached as 0.
		for (int i = 0, imax = GameConfig.factions.children.size; i < imax; ++i) mRep[i] = world.GetChild<float>("rep" + i, 0f);
	}

	static public int GetReputation (int factionID)
	{
		float val = 0f;
		// An uncached faction ID leaves val at 0, so it reads as neutral reputation.
		mRep.TryGetValue(factionID, out val);
		return Mathf.RoundToInt(val);
	}

	static public int GetReputationRank (int factionID)
	{
		int rep = GetReputation(factionID);

		if (rep >= 10000) return 6;
		if (rep >= 2500) return 5;
		if (rep >= 1000) return 4;
		if (rep >= 250) return 3;
		if (rep >= 100) return 2;
		if (rep >= 25) return 1;
		if (rep >= -50) return 0;
		if (rep >= -250) return -1;
		return -2;
	}

	static public float GetReputationProgress (int factionID)
	{
		int rep = GetReputation(factionID);

		if (rep >= 10000) return 1f;
		// Each band maps to 0..1 across its width up to the next rank threshold. For example, 400
		// gives (400 - 250) / 750 = 0.2.
		if (rep >= 2500) return (rep - 2500f) / 7500f;
		if (rep >= 1000) return (rep - 1000f) / 1500f;
		if (rep >= 250) return (rep - 250f) / 750f;
		if (rep >= 100) return (rep - 100f) / 150f;
		if (rep >= 25) return (rep - 25f) / 75f;
		if (rep >= -50) return (rep + 50f) / 75f;
		if (rep >= -250) return (rep + 250f) / 200f;
		return 0f;
	}

	static public float GetRepPriceAdjustment (int factionID)
	{
		// The result multiplies prices. Rank -2 doubles them, and rank 6 takes 7% off.
		int rank = GetReputationRank(factionID);

		switch (rank)
		{
			case -2: return 2.00f;
			case -1: return 1.25f;
			case 0: return 1.00f;
			case 1: return 0.99f;
			case 2: return 0.98f;
			case 3: return 0.97f;
			case 4: return 0.96f;
			case 5: return 0.95f;
			case 6: return 0.93f;
		}
		return 1f;
	}

	static public int AdjustReputation (int factionID, float amount)
	{
		if (GameZone.regionType == GameZone.RegionType.Duel) return 0;

		if (amount < 0f)
		{
			DataNode faction = GameConfig.GetFaction(factionID);
			// Losses are dropped for unknown factions and for factions whose "repLoss" is false.
			if (faction == null || !faction.GetChild<bool>("repLoss", true)) return 0;
		}

		// Rep changes are divided by the price factor. Without a ship that factor is 1, so the
		// amount is unchanged.
		amount /= GetDiplomacyEffect();

		DataNode node = worldData.GetChild("rep" + factionID, true);
		float before = node.Get<float>();
		float total = amount + before;
		// The change is measured between rounded values, so fractional gains add up silently until
		// they cross a whole number. For example, 10.4 before plus 0.3 gives 10.7, and 11 - 10 = 1
		// point is shown.
		int adj = Mathf.RoundToInt(total) - Mathf.RoundToInt(before);
		node.value = total;

		if (adj > 0) UIProTip.Show((int)GameProtips.AllTips.Reputation);

		if (adj != 0)
		{
			saveNeeded = true;

			if (myShip && myShip.isActive)
			{
				if (adj > 0) myShip.hudText.Add("[sup]+" + adj + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionColor(factionID), 0f);
				else if (adj < 0) myShip.hudText.Add("[sup]" + adj + " " + Localization.Get("Fac" + factionID), GameConfig.GetFactionColor(factionID), 0f);
			}
		}

		// Faction 0 and the player's current faction never award a flag here. Open factions award
		// past 150 rep. Invite-only ones also need their "rep" (default 1000) and "tp" (default
		// 49) thresholds exceeded.
		if (factionID != 0 && amount > 0f && total > 150f && activeFaction != factionID)
		{
			DataNode faction = GameConfig.GetFaction(factionID);

			if (faction != null)
			{
				if (!faction.GetChild<bool>("inviteOnly", false) || (total > faction.GetChild<float>("rep", 1000f) && talentPoints > faction.GetChild<int>("tp", 49)))
				{
					AwardFactionFlag(factionID);
				}
			}
		}

		// GetReputation reads only the mRep cache, so it must be refreshed here before the rank
		// check below sees the new total.
		CacheRep();

		int asInt = Mathf.RoundToInt(total);

		if (GetReputationRank(factionID) == 6 && Steamworks.UnlockAchievement("Admiral", true))
		{
			DataNode pennant = data.GetChild("Custom", true).GetChild("pennant", true);

			// Replaces only a missing or "Triangle" pennant, so any other choice the player made
			// is kept.
			if (pennant.value == null || pennant.Get<string>("Triangle") == "Triangle")
			{
				pennant.value = "Double";
				if (myShip != null) myShip.pennantTex = "Double";
				saveNeeded = true;
				Sync();
			}
		}
		return asInt;
	}

	/// <summary>
	/// Whether the player meets the current challenge level's requirement.
	/// </summary>

	static public bool MeetsLevelRequirement () { return MeetsLevelRequirement(GameZone.challengeLevel, 0); }

	/// <summary>
	/// Whether the player meets the current challenge level's requirement.
	/// </summary>

	static public bool MeetsLevelRequirement (int playerLevelBonus) { return MeetsLevelRequirement(GameZone.challengeLevel, playerLevelBonus); }

	static public bool MeetsTalentRequirement (int requiredTalents)
	{
		// A requirement of zero or less always passes. A failure also shows a status message.
		if (requiredTalents > 0 && talentPoints < requiredTalents)
		{
			UIStatusBar.Show(Localization.Format("Requires TP Action", requiredTalents));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Whether the player meets the level requirement.
	/// </summary>

	static public bool MeetsLevelRequirement (int reqLevel, int playerLevelBonus)
	{
		// The bonus lowers the required level before it is converted to talent points.
		int requiredTalents = GameTools.LevelToTalentPoints(reqLevel - playerLevelBonus);
		return MeetsTalentRequirement(requiredTalents);
	}

	/// <summary>
	/// Award the specified faction flag.
	/// Resets the timer that prevents the flag from being re-awarded more than once in 10 minutes.
	/// </summary>

	static public void AwardFactionFlag (int factionID, bool notify = true)
	{
		long unix = TNManager.serverTime / 1000L;
		long awardedTime = Get<long>("flag" + factionID, 0L);

		// Stored time is in unix seconds (serverTime is in ms). A flag is re-awarded at most once
		// every 600 seconds.
		if (awardedTime + 600L < unix)
		{
			// The timestamp is stored before the ownership check, so the cooldown restarts even
			// when the flag is already owned.
			Set("flag" + factionID, unix);

			string factionName = Localization.Get("Fac" + factionID);
			string flagName = Localization.Format("Faction Flag Item", factionName);

			if (HasItem(flagName)) return;

			PlayerItem pi = new PlayerItem();
			pi.name = Localization.Format("Faction Flag Item", factionName);
			pi.type = "Flag";
			pi.info = factionID.ToString();
			pi.gold = 0;
			pi.icon = "Item - White Flag";
			pi.quality = 10;
			AddItem(pi, false);

			if (notify)
			{
				UIStatusBar.Show(Localization.Format("Flag Reward", "[" + NGUIText.EncodeColor(GameConfig.GetFactionColor(factionID)) + "]" + factionName + "[-]"));
			}
		}
	}

	static public bool isDocked			{ get { return myShip != null && myShip.dockedTown != null; } }
	static public GameTown dockedTown	{ get { return myShip != null ? myShip.dockedTown : null; } }
	static public float lastDockedTime	{ get { return myShip != null ? myShip.lastDockedTime : 0f; } }
	static public bool canEvaluateItems  { get { return true; } }

	static bool mCanRespawn = false;
	static float mNextRespawnCheck = 0f;

	static public bool hasNearbyRegionUnderControl
	{
		get
		{
			// The neighbour scan reruns at most every 4 seconds. In between, the cached answer is
			// returned.
			if (mNextRespawnCheck < Time.time)
			{
				mCanRespawn = false;
				mNextRespawnCheck = Time.time + 4f;

				ZoneData region = GameWorld.region;

				if (region == null || region.factions == null)
				{
					mCanRespawn = true;
					return false;
				}

				int f = activeFaction;

				if (f == 0 || region.factions[f] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				// Checks the current region's four orthogonal neighbours only, not diagonals.
				ZoneData zone = GameWorld.GetZone(region.x - 1, region.y);

				if (zone != null && zone.factions[f] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zone = GameWorld.GetZone(region.x + 1, region.y);

				if (zone != null && zone.factions[f] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zone = GameWorld.GetZone(region.x, region.y - 1);

				if (zone != null && zone.factions[f] != 0)
				{
					mCanRespawn = true;
					return true;
				}

				zone = GameWorld.GetZone(region.x, region.y + 1);

				if (zone != null && zone.factions[f] != 0)
				{
					mCanRespawn = true;
					return true;
				}
			}
			return mCanRespawn;
		}
	}

	static public int FindClosestRespawnRegion ()
	{
		ZoneData region = GameWorld.region;

		if (region == null) return TNManager.channelID;

		int f = activeFaction;

		// If it's a neutral zone or controlled by the player, just respawn here
		if (f == 0 || region.factions[f] != 0) return region.id;

		int distance = int.MaxValue;
		int id = -1;

		for (int i = 0; i < GameWorld.zones.Length; ++i)
		{
			ZoneData zone = GameWorld.zones[i];
			if (zone == region || zone.factions[f] == 0) continue;
			int dx = zone.x - region.x;
			int dy = zone.y - region.y;
			// Squared distance is enough for comparing and avoids a square root. Ties keep the
			// first zone found.
			int dist = dx * dx + dy * dy;

			if (dist < distance)
			{
				distance = dist;
				id = i;
			}
		}
		// This is an index into GameWorld.zones, or -1 when no other zone holds the faction.
		return id;
	}

	/// <summary>
	/// Whether the player has TrueSight ability equipped.
	/// </summary>

	static public bool hasTrueSight { get { return myShip != null && myShip.hasTrueSight; } }

	/// <summary>
	/// Momentary town to respawn at. This value gets cleared when the player switches to another region.
	/// </summary>

	static public GameTown respawnTown
	{
		get
		{
			string s = worldData.GetChild<string>("town");
			if (string.IsNullOrEmpty(s)) return null;
			return GameTown.Find(s);
		}
		set
		{
			// Changes apply only when the town differs. Any stored position is cleared so the town
			// decides the respawn point.
			if (respawnTown != value)
			{
				DataNode world = worldData;
				world.RemoveChild("pos");
				world.RemoveChild("angle");

				if (value != null)
				{
					world.SetChild("town", value.name);
				}
				else world.RemoveChild("town");
				Sync();
			}
		}
	}

	/// <summary>
	/// Clear the respawn position and town. The player will respawn at their home base.
	/// </summary>

	static public void ClearRespawnInfo ()
	{
		DataNode world = worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("town");
		world.RemoveChild("side");
		// Only flags the change. ClearRespawnPosition below syncs immediately instead.
		syncNeeded = true;
		saveNeeded = true;
	}

	/// <summary>
	/// Flag cooldown. Only matters if you don't have an item in the 'Cargo' slot. If you do, the cargo slot is the flag.
	/// </summary>

	static public int flagCooldown
	{
		get
		{
			long time = TNManager.playerDataNode.GetChild<long>("Flag Cooldown");
			if (time == 0L) return 0;
			// The stored value is an absolute unix-seconds deadline. 0 means no cooldown ever set.
			// The result is clamped so it never goes negative.
			return Mathf.Max(0, (int)(time - TNManager.serverTime / 1000L));
		}
	}

	static public void ResetFlagCooldown (int bonus = 0)
	{
		// The cooldown is 3600 s when everyone is always at war, otherwise 300 s, plus any bonus
		// seconds.
		long seconds = TNManager.serverTime / 1000L + (GameConfig.alwaysAtWar ? 3600 : 300) + bonus;

		TNManager.playerDataNode.SetChild("Flag Cooldown", seconds);

		// Set the faction based on the flag
		DataNode eq = equipment;
		PlayerItem flagItem = eq.GetChild<PlayerItem>("Flag");
		int newFaction = (flagItem != null) ? flagItem.GetFlagFaction() : 0;

		// Only a flag with a positive faction changes the player's faction. Otherwise only the
		// cooldown is reset.
		if (newFaction > 0)
		{
			factionID = newFaction;
			Sync();
			Save();
		}
	}

	/// <summary>
	/// Quick way to get the number of talent points.
	/// </summary>

	static public int talentPoints
	{
		get
		{
			int lv, toLv, perc;
			GameConfig.GetPointsFromXP(experience, out lv, out toLv, out perc);
			// Talent points are capped at 750. uncappedTalentPoints gives the raw value.
			return Mathf.Min(750, lv);
		}
	}

	static internal int uncappedTalentPoints
	{
		get
		{
			int lv, toLv, perc;
			GameConfig.GetPointsFromXP(experience, out lv, out toLv, out perc);
			return lv;
		}
	}

	/// <summary>
	/// Player's current experience.
	/// </summary>

	static public int experience
	{
		get
		{
			return GetResource("xp");
		}
		set
		{
			SetResource("xp", value);
		}
	}

	/// <summary>
	/// Player's current gold.
	/// </summary>

	static public int gold
	{
		get
		{
			return GetResource("gold");
		}
		set
		{
			SetResource("gold", value);
		}
	}

	/// <summary>
	/// Attempt to order a new talent.
	/// </summary>

	static public bool SpendTalentPoints (int count = 1)
	{
		int originalXP = experience;

		// Level level, XP required for next level and percent to next level
		int lv, toLv, perc;
		GameConfig.GetPointsFromXP(originalXP, out lv, out toLv, out perc);

		// A spend is allowed only when more than 100 talent points remain afterwards.
		if (count > 0 && lv > 100 + count)
		{
			for (int i = 0; i < count; ++i)
			{
				// Each pass re-queries one XP below the previous threshold, stepping down one
				// level per pass.
				GameConfig.GetPointsFromXP(toLv - 1, out lv, out toLv, out perc);
			}

			// XP is set just past the lowered threshold. The status text shows the XP removed,
			// originalXP - toLv.
			experience = toLv + 1;

			// Status notification
			string text = NGUIText.EncodeColor("-" + (originalXP - toLv) + " (XP)", new Color(0.2f, 0.67f, 1f));
			UIStatusBar.Show(text);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Award XP and show a notification.
	/// </summary>

	static public void AwardXP (float xp)
	{
		int xpi = Mathf.RoundToInt(xp);

		if (myShip != null && myShip.hudText != null)
			myShip.hudText.Add("+" + xpi + " (XP)", new Color(0.2f, 0.67f, 1f), 0f);

		int before = talentPoints;

		// 750 is the talent point cap (see talentPoints). At the cap, no XP is added, though the
		// HUD text above was already shown.
		if (before > 749) return;

		experience += xpi;
		saveNeeded = true;
		int after = talentPoints;

		// Level up
		if (before < after)
		{
			syncNeeded = true;

			// Notification
			NGUITools.PlaySound(GameAudio.instance.talentClick);
			if (myShip != null && myShip.hudText != null)
				myShip.hudText.Add("+" + (after - before) + " (TP)", new Color(0f, 0.75f, 0f), 0f);

			UIProTip.Show((int)GameProtips.AllTips.Experience);
			UIProTip.Show((int)GameProtips.AllTips.Equipment);

			if (after > 500) UIProTip.Show((int)GameProtips.AllTips.EndGameContent);

			TNManager.Log(TNManager.playerName + " now has " + after + " talent points");

			// Level up the item levels
			LevelUpItems();

			// Past 149 talent points, every level-up tries to award faction 6's flag.
			// AwardFactionFlag throttles repeats.
			if (after > 149) AwardFactionFlag(6);
		}
		else if (GameConfig.random.value < 0.01f)
		{
			// Just tiny bits of XP
			LevelUpItems();
		}
	}

	class ItemEntry
	{
		public PlayerItem item;
		public int level;
	}

	static int CompareItemEntries (ItemEntry a, ItemEntry b) { return a.level.CompareTo(b.level); }

	static public bool LevelUpItems ()
	{
		List<ItemEntry> list = new List<ItemEntry>();

		PlayerItem item = equipment.GetChild<PlayerItem>("Captain");

		if (item != null)
		{
			ItemEntry entry = new ItemEntry();
			entry.item = item;
			entry.level = item.level;
			if (entry.level != -1) list.Add(entry);
		}

		item = equipment.GetChild<PlayerItem>("Crew");

		if (item != null)
		{
			ItemEntry entry = new ItemEntry();
			entry.item = item;
			entry.level = item.level;
			if (entry.level != -1) list.Add(entry);
		}

		item = equipment.GetChild<PlayerItem>("Specialist");

		if (item != null)
		{
			ItemEntry entry = new ItemEntry();
			entry.item = item;
			entry.level = item.level;
			if (entry.level != -1) list.Add(entry);
		}

		if (list.size == 0) return false;

		// Sorting ascending by level means only the lowest-levelled of the three slots is raised.
		list.Sort(CompareItemEntries);
		item = list[0].item;
		int curLevel = item.level;
		// Raises the item by at most 2, capped by both player level and zone challenge level. For
		// example, item 10, player 30, challenge 11 gives 11.
		int maxLevel = Mathf.Min(curLevel + 2, Mathf.Min(level, GameZone.challengeLevel));

		if (curLevel < maxLevel)
		{
			item.MakeLevel(maxLevel);
			syncNeeded = true;
			Sync();
			return true;
		}
		return false;
	}

	static public int GetTalentPoints (string name)
	{
		DataNode node = TNManager.playerDataNode.GetChild("Talents");
		if (node == null) return 0;
		return node.GetChild<int>(name, 0);
	}

	static public void SetTalentPoints (string name, int val)
	{
		TNManager.playerDataNode.GetChild("Talents", true).SetChild(name, val);
	}

	/// <summary>
	/// Find an equipped shipment slot with no shipment in it.
	/// </summary>

	static public DataNode FindEmptyCargoSlot ()
	{
		DataNode root = equipment;
		int cargo = cargoSlots;

		for (int i = 0; i < cargo; ++i)
		{
			// Missing cargo slot nodes are created here as a side effect.
			DataNode node = root.GetChild("Cargo" + i, true);
			if (node.value == null) return node;
		}
		return null;
	}

	/// <summary>
	/// Find the shipment node with the requested resource type.
	/// </summary>

	static public DataNode FindShipmentByResource (string resName)
	{
		DataNode root = equipment;
		int cargo = cargoSlots;

		for (int i = 0; i < cargo; ++i)
		{
			DataNode child = root.GetChild("Cargo" + i);

			if (child != null)
			{
				PlayerItem item = child.Get<PlayerItem>();

				if (item != null && item.type == "Shipment")
				{
					if (item.GetStat(resName, 0) > 0) return child;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Find the shipment item with the requested resource type.
	/// </summary>

	static public PlayerItem FindShipmentItem (string resName)
	{
		DataNode node = FindShipmentByResource(resName);
		return node != null ? node.Get<PlayerItem>() : null;
	}

	/// <summary>
	/// Remove the specified item from the player's equipment.
	/// </summary>

	static public bool RemoveItem (PlayerItem item)
	{
		if (item == null) return false;
		DataNode root = equipment;

		for (int i = 0; i < root.children.size; ++i)
		{
			DataNode node = root.children[i];

			// Matches by reference. The whole slot node is removed, not just its value.
			if (node.value == item)
			{
				root.children.RemoveAt(i);
				UIItemSlot.UpdateSlot(node.name);
				syncNeeded = true;
				saveNeeded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Check to see if the specified key is bound to a function.
	/// </summary>

	static public bool HasBoundKey (KeyCode key)
	{
		DataNode node = TNManager.playerDataNode.GetChild("Keybindings", false);
		if (node == null || node.children.size == 0) return false;
		string text = key.ToString();

		for (int i = 0; i < node.children.size; ++i)
		{
			DataNode child = node.children[i];
			if (child.Get<string>() == text) return true;
		}
		return false;
	}

	/// <summary>
	/// Get the specified option.
	/// </summary>

	static public bool GetOption (string name, bool defaultValue = false)
	{
		DataNode node = TNManager.playerDataNode.GetChild("Options");
		if (node == null) return defaultValue;
		return node.GetChild<bool>(name, defaultValue);
	}

	/// <summary>
	/// Set the specified option and force a sync.
	/// </summary>

	static public void SetOption (string name, bool val)
	{
		DataNode node = TNManager.playerDataNode.GetChild("Options", true);
		node.SetChild(name, val);
		syncNeeded = true;
	}

	/// <summary>
	/// Get a named resource.
	/// </summary>

	static public int GetResource (string name)
	{
		DataNode root = TNManager.playerDataNode;
		DataNode rd = root.GetChild("Resources");
		if (rd == null) return 0;
		DataNode node = rd.GetChild(name);

		if (node == null)
		{
			if (name == "xp")
			{
				// Backwards compatibility stuff
				DataNode xp = root.GetChild(name);
				// Legacy saves kept "xp" at the root. It is moved into Resources once, on first
				// read. This runs only if a Resources node already exists.
				if (xp == null) return 0;
				int val = xp.Get<int>();
				rd.SetChild("xp", new ObsInt(val));
				root.RemoveChild("xp");
				return val;
			}
			return 0;
		}
		return node.Get<int>();
	}

	/// <summary>
	/// Change the player's resource amount.
	/// </summary>

	static public void SetResource (string name, int val)
	{
		DataNode rd = TNManager.playerDataNode.GetChild("Resources", true);
		rd.SetChild(name, new ObsInt(val));
		syncNeeded = true;
		saveNeeded = true;
	}

	/// <summary>
	/// Modify a resource by the specified amount.
	/// </summary>

	static public int ModifyResource (string name, int value, bool notify = true)
	{
		int val = GetResource(name);
		int total = value + val;
		// A negative total is returned without writing anything. Buy relies on this to reject a
		// purchase while leaving gold unchanged.
		if (total < 0) return total;
		SetResource(name, total);

		if (notify)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append((value < 0) ? "[ff3300]" : "[66ff00]+");
			sb.Append(value);
			sb.Append(" ");
			sb.Append(GameTools.GetResourceSymbol(name));
			ShowMessage(sb.ToString(), Color.white, 0f);

			if (value > 0) NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
		}
		if (onResourceChanged != null) onResourceChanged(name, total);
		return total;
	}

	/// <summary>
	/// Add a list of player resources.
	/// </summary>

	static public void AddResources (NamedInt[] resources)
	{
		if (resources == null || resources.Length == 0) return;

		int count = 0;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		for (int i = 0; i < resources.Length; ++i)
		{
			NamedInt r = resources[i];

			// Only positive amounts are granted. "xp" goes through AwardXP for level-up handling,
			// and "hp" is passed to AdjustHP divided by maxHealth.
			if (r.value > 0)
			{
				if (r.name == "xp")
				{
					AwardXP(r.value);
				}
				else if (r.name == "hp")
				{
					if (myShip != null) myShip.AdjustHP(r.value / myShip.maxHealth, 0f, null, 1f);
				}
				else
				{
					int val = GetResource(r.name) + r.value;
					SetResource(r.name, val);

					if (count++ > 0) sb.Append("  ");
					sb.Append((r.value < 0) ? "[ff3300]" : "[66ff00]+");
					sb.Append(r.value);
					sb.Append(" ");
					sb.Append(GameTools.GetResourceSymbol(r.name));
					if (onResourceChanged != null) onResourceChanged(r.name, val);
				}
			}
		}

		if (sb.Length > 0) ShowMessage(sb.ToString(), Color.white, 0f);
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// Add a list of player resources.
	/// </summary>

	static public void AddResources (Resource[] resources)
	{
		if (resources == null || resources.Length == 0) return;

		int count = 0;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		for (int i = 0; i < resources.Length; ++i)
		{
			Resource r = resources[i];
			int value = r.value.revealed;

			if (value > 0)
			{
				if (r.name == "xp")
				{
					AwardXP(value);
				}
				else if (r.name == "hp")
				{
					if (myShip != null) myShip.AdjustHP(value / myShip.maxHealth, 0f, null, 1f);
				}
				else
				{
					int val = GetResource(r.name) + value;
					SetResource(r.name, val);

					if (count++ > 0) sb.Append("  ");
					sb.Append((value < 0) ? "[ff3300]" : "[66ff00]+");
					sb.Append(value);
					sb.Append(" ");
					sb.Append(GameTools.GetResourceSymbol(r.name));
					if (onResourceChanged != null) onResourceChanged(r.name, val);
				}
			}
		}

		if (sb.Length > 0) ShowMessage(sb.ToString(), Color.white, 0f);
		NGUITools.PlaySound(GameAudio.instance.gainResources, 0.5f);
	}

	/// <summary>
	/// Remove a list of player resources. The action fails (returning 'false') if the player doesn't have all of those resources.
	/// </summary>

	static public bool SubtractResources (NamedInt[] resources)
	{
		if (resources != null && resources.Length > 0)
		{
			// Everything is checked up front so that a shortfall never leaves the list partly
			// subtracted.
			if (!HasRequiredResources(resources)) return false;
			int count = 0;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			for (int i = 0; i < resources.Length; ++i)
			{
				NamedInt r = resources[i];

				// Entries with a value of zero or less are skipped. Null or empty lists succeed
				// with no change.
				if (r.value > 0)
				{
					int val = GetResource(r.name) - r.value;
					SetResource(r.name, val);

					if (count++ > 0) sb.Append("  ");
					sb.Append((r.value > 0) ? "[ff3300]" : "[66ff00]+");
					sb.Append(-r.value);
					sb.Append(" ");
					sb.Append(GameTools.GetResourceSymbol(r.name));
					if (onResourceChanged != null) onResourceChanged(r.name, val);
				}
			}

			if (sb.Length > 0) ShowMessage(sb.ToString(), Color.white, 0f);
		}
		return true;
	}

	/// <summary>
	/// Check to see if the player has the required amount of the specified resource.
	/// </summary>

	static public bool HasResource (string resName, int amount = 1) { return GetResource(resName) >= amount; }

	/// <summary>
	/// Check to see if the player has all the resources in the list.
	/// </summary>

	static public bool HasRequiredResources (NamedInt[] resources)
	{
		// A null list counts as satisfied.
		if (resources == null) return true;

		for (int i = 0; i < resources.Length; ++i)
		{
			NamedInt req = resources[i];
			if (GetResource(req.name) < req.value) return false;
		}
		return true;
	}

	/// <summary>
	/// Show the status message specified.
	/// </summary>

	static public void ShowMessage (string msg, float duration = 3f) { ShowMessage(msg, Color.white, duration); }

	/// <summary>
	/// Show the status message specified.
	/// </summary>

	static public void ShowMessage (string msg, Color c, float duration)
	{
		// HUD text is used only when no UI window is open. Otherwise the status bar shows the
		// message.
		if (myShip != null && myShip.hudText != null && UIWindow.current == null)
		{
			myShip.hudText.Add(msg, c, duration);
		}
		else UIStatusBar.Show(msg, duration);
	}

	/// <summary>
	/// Show the localized status message specified.
	/// </summary>

	static public void ShowLocalized (string msg, float duration = 3f) { ShowLocalized(msg, Color.white, duration); }

	/// <summary>
	/// Show the localized status message specified.
	/// </summary>

	static public void ShowLocalized (string msg, Color c, float duration)
	{
		if (myShip != null && myShip.hudText != null && UIWindow.current == null)
		{
			myShip.hudText.AddLocalized(msg, c, duration);
		}
		else UIStatusBar.ShowLocalized(msg, duration);
	}

	/// <summary>
	/// Private instance visible only to this player.
	/// </summary>

	static public void CreatePrivateInstance (GameZone.RegionType type)
	{
		// Private instances can only be started from predefined regions, which use channel IDs
		// below 10000.
		if (TNManager.channelID < 10000)
		{
			// Abs is applied after the modulo because Hash may be negative. The ID stays at 10001
			// or above, clear of predefined regions.
			int id = 10001 + experience + Mathf.Abs(RandomGenerator.Hash(TNManager.playerName) % 100000000);

			SetRegionProperties(id, type);
			carryOverKillPoints = 0;
			carryOverFollowers = 0;
			GameZone.UpdateChannelInfo(true);
			target = null;

			DataNode world = worldData;
			world.RemoveChild("pos");
			world.RemoveChild("angle");
			world.RemoveChild("town");
			world.RemoveChild("side");

			Sync();
			Save(true);
			TNManager.SetTimeout(30);
			TNManager.JoinChannel(id, "3. Procedural", false, 128, null);
			UILoadingScreen.Show("Loading...", 0f);
		}
		else NGUITools.PlaySound(GameAudio.instance.error);
	}

	/// <summary>
	/// Duel the specified player in a private instance.
	/// </summary>

	static public void Duel (string targetPlayerName, bool invite = false)
	{
		if (myShip == null || myShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("FT combat");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else if (TNManager.channelID < 10000)
		{
			// An invite uses a random ID that is sent to the target. Otherwise the ID is derived
			// only from the target's name.
			int id = invite ?
				UnityEngine.Random.Range(10001, 100000000) :
				10001 + Mathf.Abs(RandomGenerator.Hash(targetPlayerName) % 10000000);

			if (invite) UIGameChat.Invite(targetPlayerName, id, 18, GameZone.RegionType.Duel);

			TravelTo(id, GameZone.RegionType.Duel);
		}
		else
		{
			UIStatusBar.ShowLocalized("Not in instance");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
	}

	/// <summary>
	/// Observe the specified channel.
	/// </summary>

	static public void Observe (int id)
	{
		if (id == TNManager.channelID)
		{
			Observe(true);
		}
		else
		{
			if (myShip == null || !myShip.isInCombat)
			{
				if (id == TNManager.channelID)
				{
					isObserver = true;

					// Destroy the current ship if one exists
					if (myShip != null) myShip.DestroySelf();

					// Let the player choose a new ship
					if (onSkillsChanged != null) onSkillsChanged();
					if (UIObserver.instance != null) UIObserver.instance.Refresh();
				}
				else
				{
					isObserver = true;
					TravelTo(id);
				}
			}
			else
			{
				UIStatusBar.ShowLocalized("FT combat");
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
	}

	/// <summary>
	/// Enable / disable the observer mode only, without issuing any commands.
	/// </summary>

	static public void Observe (bool val)
	{
		if (isObserver != val)
		{
			if (val)
			{
				// Observer mode turned on
				isObserver = true;

				// Destroy the current ship if one exists
				if (myShip != null)
				{
					myShip.DestroySelf();
					myShip = null;
				}

				if (UIObserver.instance != null) UIObserver.instance.Refresh();
			}
			else
			{
				// Observer mode turned off
				int r = zoneID;
				isObserver = false;

				if (r == TNManager.channelID)
				{
					// We're already in the proper channel -- just re-enable controls
					if (UIObserver.instance != null) UIObserver.instance.Refresh();
				}
				else
				{
					TravelTo(r);
				}
			}
		}
	}

	/// <summary>
	/// Set region properties:
	/// 1) Region type
	/// 2) Initial challenge level
	/// </summary>

	static void SetRegionProperties (int regionID, GameZone.RegionType type)
	{
		GameZone.regionType = type;

		if (regionID < 10000)
		{
			GameZone.initialLevel = desiredChallengeLevel;
		}
		else if (type == GameZone.RegionType.Duel)
		{
			// Duels always start at challenge level 18. Other instances start at least at level 1.
			GameZone.initialLevel = 18;
		}
		else
		{
			GameZone.initialLevel = Mathf.Max(1, desiredChallengeLevel);
		}
	}

	/// <summary>
	/// Travel to the specified world zone.
	/// </summary>

	static public void TravelTo (int regionID, GameZone.RegionType type = GameZone.RegionType.World)
	{
		if (TNManager.channelID == regionID) return;
		// IDs 0-9999 are predefined regions. Any other ID becomes a Combat instance when World was
		// requested.
		bool predefined = (regionID >= 0 && regionID < 10000);
		if (type == GameZone.RegionType.World && !predefined) type = GameZone.RegionType.Combat;

		GameZone.UpdateChannelInfo(true);
		SetRegionProperties(regionID, type);
		carryOverKillPoints = 0;
		carryOverFollowers = 0;
		target = null;

		// Observers keep their saved respawn region rather than adopting the one they watch.
		if (!isObserver) zoneID = regionID;
		DataNode world = worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("side");
		// Position data is cleared, synced and saved before joining, so the new channel starts
		// from the default spawn.
		Sync();
		Save(true);
		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", predefined, 128, null);
		UILoadingScreen.Show("Loading...", 0f);
	}

	/// <summary>
	/// Travel to the specified zone with a pre-defined arrival position.
	/// </summary>

	static public void TravelTo (int regionID, Vector3 arrivingPosition, float arrivingAngle, int arrivingSide)
	{
		// Increase the follower count
		if (myShip != null)
		{
			carryOverKillPoints = myShip.killCount;
			// Followers carried over are one per three kills, or the number of same-faction AI
			// ships targeting this ship if higher. They are capped at 2. For example, 7 kills
			// gives 2.
			carryOverFollowers = carryOverKillPoints / 3;

			int count = 0;

			for (int i = 0; i < GameShip.list.size; ++i)
			{
				GameShip unit = GameShip.list[i];
				if (unit.player != null || unit.factionID != myShip.factionID) continue;
				AIShip ai = unit.GetComponent<AIShip>();
				if (ai != null && ai.currentTarget == myShip) ++count;
			}

			carryOverFollowers = Mathf.Max(count, carryOverFollowers);
			if (carryOverFollowers > 2) carryOverFollowers = 2;
		}
		else
		{
			carryOverKillPoints = 0;
			carryOverFollowers = 0;
		}

		SetRegionProperties(regionID, GameZone.RegionType.World);
		GameZone.UpdateChannelInfo(true);
		target = null;
		zoneID = regionID;
		DataNode world = worldData;
		world.RemoveChild("town");
		// Storing the arrival position and removing the town makes the player spawn at this
		// position in the new region.
		world.SetChild("pos", arrivingPosition);
		world.SetChild("angle", arrivingAngle);
		world.SetChild("side", arrivingSide);
		Sync();
		Save(true);
		TNManager.SetTimeout(30);
		TNManager.JoinChannel(regionID, "3. Procedural", true, 128, null);
		UILoadingScreen.Show("Loading...", 0f);
	}

	/// <summary>
	/// Clear the respawn position.
	/// </summary>

	static public void ClearRespawnPosition ()
	{
		DataNode world = worldData;
		world.RemoveChild("pos");
		world.RemoveChild("angle");
		world.RemoveChild("town");
		world.RemoveChild("side");
		Sync();
	}

	/// <summary>
	/// Whether the player can dive for items.
	/// </summary>

	static public bool canDiveForItems
	{
		get
		{
			// Requires level 4 or higher. The stored value is a unix-seconds deadline.
			if (level < 4) return false;
			long rec = Get<long>("Salvage");
			long unix = TNManager.serverTime / 1000L;
			return (rec < unix);
		}
		set
		{
			if (!value)
			{
				long unix = TNManager.serverTime / 1000L;
				// Using the dive starts a random 600-899 s cooldown. Setting true clears it.
				Set("Salvage", unix + Random.Range(600, 900));
			}
			else Set("Salvage", 0);
		}
	}

	/// <summary>
	/// Check to see whether the key is present.
	/// </summary>

	static public bool Has (string key)
	{
		return (TNManager.playerDataNode.GetChild(key) != null);
	}

	/// <summary>
	/// Get the specified key from the player data node.
	/// </summary>

	static public T Get <T> (string key) { return TNManager.playerDataNode.GetChild<T>(key); }

	/// <summary>
	/// Get the specified key from the player data node, or the default value if it's not present.
	/// </summary>
	static public T Get<T> (string key, T def) { return TNManager.playerDataNode.GetChild<T>(key, def); }

	/// <summary>
	/// Set the specified key to the player data node.
	/// </summary>

	static public void Set (string key, object val)
	{
		TNManager.playerDataNode.SetChild(key, val);
		syncNeeded = true;
	}

	/// <summary>
	/// Delete the specified key from the player data node.
	/// </summary>

	static public void Delete (string key)
	{
		TNManager.playerDataNode.RemoveChild(key);
		syncNeeded = true;
	}

	/// <summary>
	/// Force a sync.
	/// </summary>

	static public void Sync ()
	{
		// A pending data change is turned into a pending save, so whatever is synced also gets
		// written to disk later.
		if (syncNeeded) saveNeeded = true;
		syncNeeded = false;
		TNManager.SyncPlayerData();
	}

	/// <summary>
	/// Save the game.
	/// </summary>

	static public void Save (bool encoded = false)
	{
		// The flag is cleared before saving, so a change made during GamePlayer.Save marks it
		// again.
		saveNeeded = false;
		GamePlayer.Save(encoded);
	}

	/// <summary>
	/// Retrieve the relationship between this player and the specified unit.
	/// </summary>

	static public GameConfig.Reaction GetReaction (GameUnit unit)
	{
		return GameConfig.GetReaction(activeFaction, unit.factionID);
	}

	/// <summary>
	/// Award a random item of the specified quality.
	/// </summary>

	static public bool GiveAward (string targetPlayer, int quality)
	{
		// Quality is clamped to 12-15. The required talent points are 150, 225, 300 or 375 for
		// ranks 0-3.
		quality = Mathf.Clamp(quality, 12, 15);
		int rank = quality - 12;

		if (!MeetsTalentRequirement(150 + rank * 75)) return false;
		if (targetPlayer == TNManager.playerName) return false;

		long before = Get<long>("award" + quality, 0L);
		long unix = TNManager.serverTime / 1000L;

		if (before < unix)
		{
			GamePlayer gp = GamePlayer.Find(targetPlayer);

			if (gp != null && gp.isAFK) return false;

			if (gp != null)
			{
				// Per-quality cooldown in seconds: 900, 1800, 3600 or 7200 for qualities 12-15. It
				// starts only once an item is sent.
				int cd = 900;

				if (quality == 15) cd = 7200;
				else if (quality == 14) cd = 3600;
				else if (quality == 13) cd = 1800;

				Set("award" + quality, unix + cd);
				PlayerItem item = GameConfig.GenerateRandomItem(gp.level, false, quality, null);
				// Anonymous players send -1 instead of their network player ID.
				gp.tno.Send("OnGive", gp.netPlayer, item, isAnonymous ? -1 : GamePlayer.me.netPlayer.id);
				return true;
			}
			else UIChat.Add(Localization.Format("Player not found", targetPlayer), Color.yellow);
		}
		else UIChat.Add(Localization.Format("Please wait", before - unix), Color.yellow);
		return false;
	}

	/// <summary>
	/// Award a random item of the specified quality to every player in the zone.
	/// </summary>

	static public bool GiveAward (int quality)
	{
		quality = Mathf.Clamp(quality, 12, 15);
		int rank = quality - 12;

		if (!MeetsTalentRequirement(150 + rank * 75)) return false;

		long before = Get<long>("award" + quality, 0L);
		long unix = TNManager.serverTime / 1000L;

		if (before < unix)
		{
			bool awarded = false;

			for (int i = 0; i < GamePlayer.list.size; ++i)
			{
				GamePlayer gp = GamePlayer.list[i];

				if (gp && !gp.isObserver && !gp.isAFK)
				{
					awarded = true;
					PlayerItem item = GameConfig.GenerateRandomItem(gp.level, false, quality, null);
					gp.tno.Send("OnGive", gp.netPlayer, item, isAnonymous ? -1 : GamePlayer.me.netPlayer.id);
				}
			}

			// The zone-wide cooldown is longer, at 1800, 3600, 7200 or 18000 seconds. It applies
			// only if at least one non-observer, non-AFK player received an item.
			if (awarded)
			{
				int cd = 1800;
				if (quality == 15) cd = 18000;
				else if (quality == 14) cd = 7200;
				else if (quality == 13) cd = 3600;
				Set("award" + quality, unix + cd);
				return true;
			}
		}
		else UIChat.Add(Localization.Format("Please wait", before - unix), Color.yellow);
		return false;
	}

	/// <summary>
	/// Summon the specified ship to spawn nearby.
	/// </summary>

	static public bool SummonShip (int size, int faction)
	{
		// Size is clamped to 0-3. The talent requirement rises by 75 per size from 150.
		size = Mathf.Clamp(size, 0, 3);

		if (size == 0 && !MeetsTalentRequirement(150)) return false;
		if (size == 1 && !MeetsTalentRequirement(225)) return false;
		if (size == 2 && !MeetsTalentRequirement(300)) return false;
		if (size == 3 && !MeetsTalentRequirement(375)) return false;
		if (faction < 0 || faction >= GameConfig.factions.children.size) return false;

		long before = Get<long>("summon" + size, 0L);
		long unix = TNManager.serverTime / 1000L;

		// Admins skip the cooldown entirely.
		if (before < unix || TNManager.isAdmin)
		{
			Vector3 pos;
			float angle;

			if (GameShip.GetRandomSpawnPosition(out pos, out angle))
			{
				// The cooldown is (size + 1) * 300 s, so 300 s up to 1200 s. It is set only when a
				// spawn position was found.
				Set("summon" + size, unix + (size + 1) * 300);
				// Summoned ships are capped at half the challenge level, and never above 5.
				int maxLevel = Mathf.Min(GameZone.challengeLevel / 2, 5);
				GameShip.CreateRandom(pos, angle, faction, size, maxLevel);
				return true;
			}
		}
		else UIChat.Add(Localization.Format("Please wait", before - unix), Color.yellow);
		return false;
	}

	/// <summary>
	/// Whether the player's inventory has room.
	/// </summary>

	static public bool hasInventorySpace { get { return countInventorySpace > 0; } }

	/// <summary>
	/// How much free space the player's inventory has.
	/// </summary>

	static public int countInventorySpace
	{
		get
		{
			// Counts only occupied slots. The result is clamped at 0.
			int space = 25;
			DataNode root = inventory;

			if (root != null)
			{
				for (int i = 0; i < root.children.size; ++i)
					if (root.children[i].value != null) --space;
			}
			return (space < 0) ? 0 : space;
		}
	}

	/// <summary>
	/// Whether the player can pick this item up.
	/// </summary>

	static public bool CanPickup (PlayerItem item)
	{
		if (item == null) return true;

		if (item.type == "Shipment")
		{
			DataNode eq = equipment;
			int cargo = cargoSlots;

			for (int i = 0; i < cargo; ++i)
			{
				string key = "Cargo" + i;
				item = eq.GetChild<PlayerItem>(key);
				// One empty cargo slot is enough to pick up a shipment. Other items need inventory
				// space.
				if (item == null) return true;
			}
			return false;
		}
		return hasInventorySpace;
	}

	/// <summary>
	/// Add the specified item to the vault. Returns 'true' if successful.
	/// </summary>

	static public bool AddToVault (PlayerItem item)
	{
		if (item == null) return false;
		// The vault holds 30 numbered slots, "0" to "29". The first empty one is filled.
		int inventorySpace = 30;
		DataNode inv = vault;

		if (inv != null)
		{
			for (int i = 0; i < inventorySpace; ++i)
			{
				string key = i.ToString();
				DataNode node = inv.GetChild(key, true);
				if (node.Get<PlayerItem>() != null) continue;
				node.value = item;
				UIItemSlot.UpdateSlot(key);
				saveNeeded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Add the specified item to the player's inventory.
	/// </summary>

	static public bool AddItem (PlayerItem item, bool notify = true, bool ignoreDuplicates = false, bool sync = true)
	{
		if (item == null) return false;
		DataNode eq = equipment;

		if (item.type == "Shipment")
		{
			int cargo = cargoSlots;

			for (int i = 0; i < cargo; ++i)
			{
				string key = "Cargo" + i;
				DataNode node = eq.GetChild(key, true);
				if (node.Get<PlayerItem>() != null) continue;
				node.value = item;
				UIItemSlot.UpdateSlot(key);
				saveNeeded = true;

				if (notify)
				{
					ShowMessage("+" + item.name, Color.white, 0f);
					NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
				}

				if (sync && onSync != null) onSync();
				return true;
			}
		}
		else
		{
			// The inventory holds 25 numbered slots, matching countInventorySpace.
			int inventorySpace = 25;
			DataNode inv = inventory;

			if (inv != null)
			{
				// With ignoreDuplicates, a free (0 gold) item already owned anywhere counts as
				// added and is not added again.
				if (ignoreDuplicates && item.gold == 0 && HasItem(item.name)) return true;

				for (int i = 0; i < inventorySpace; ++i)
				{
					string key = i.ToString();
					DataNode node = inv.GetChild(key, true);
					if (node.Get<PlayerItem>() != null) continue;
					node.value = item;
					UIItemSlot.UpdateSlot(key);
					saveNeeded = true;

					if (notify)
					{
						ShowMessage("+" + item.name, Color.white, 0f);
						NGUITools.PlaySound(GameAudio.instance.gainItem, 0.35f);
						UIProTip.Show((int)GameProtips.AllTips.Inventory);
					}

					if (sync && onSync != null) onSync();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Get the item of the specified type (we're looking for the corresponding slot).
	/// </summary>

	static public PlayerItem GetEquippedItem (string type)
	{
		if (!string.IsNullOrEmpty(type))
		{
			DataNode eq = equipment;

			if (type == "Cargo" || type == "Shipment")
			{
				int cargo = cargoSlots;

				for (int i = 0; i < cargo; ++i)
				{
					string key = "Cargo" + i;
					DataNode node = eq.GetChild(key, true);
					PlayerItem item = node.Get<PlayerItem>();
					if (item != null) return item;
				}
				return null;
			}

			DataNode child = eq.GetChild(type, true);
			return child.Get<PlayerItem>();
		}
		return null;
	}

	/// <summary>
	/// Returns whether the item can be equipped in-place
	/// </summary>

	static public bool CanEquip (PlayerItem item) { return (item != EquipItem(item, null, false, true)); }

	/// <summary>
	/// Equip the specified set of items (used by quests to award new items, e.g. ship).
	/// </summary>

	static public void EquipItems (List<PlayerItem> items, bool sync = true)
	{
		DataNode eq = equipment;

		for (int i = 0; i < items.size; ++i)
		{
			PlayerItem item = EquipItem(items[i], eq, false);
			// Displaced or rejected items go to the inventory quietly and without per-item syncs.
			// Effects and the sync happen once after the loop.
			if (item != null) AddItem(item, false, false, false);
		}

		Effect.CreatePlayerEffects();
		if (onSync != null) onSync();
		saveNeeded = true;
		syncNeeded = true;
		if (sync) Sync();
	}

	/// <summary>
	/// Create a bundle from the player's current equipment.
	/// </summary>

	static public PlayerItem CreateBundle ()
	{
		// Inventory space is checked first, because the returned bundle is meant to be placed
		// there.
		if (hasInventorySpace)
		{
			DataNode eq = equipment;
			List<PlayerItem> items = new List<PlayerItem>();
			System.Collections.Generic.List<NamedInt> stats = new System.Collections.Generic.List<NamedInt>();

			for (int i = 0; i < eq.children.size; ++i)
			{
				DataNode node = eq.children[i];
				PlayerItem item = node.Get<PlayerItem>();

				if (item != null)
				{
					if (!item.canBeBundled)
					{
						continue;
					}

					item.AddStats(stats, item.level);
					items.Add(item);
					// Bundled items are detached from their slots. Items that cannot be bundled
					// stay equipped.
					node.value = null;
				}
			}

			if (items.size > 0 && stats.Count > 0)
			{
				string highest = GetHighestStat(stats);
				PlayerItem item = new PlayerItem();
				item.name = Localization.Format("X Bundle", Localization.Get(highest));
				item.quest = new DataNode("Quest", items);

				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				for (int i = 0; i < items.size; ++i)
				{
					if (i != 0) sb.Append("\n- ");
					else sb.Append("- ");
					sb.Append(items[i].name);
				}

				item.info = sb.ToString();
				syncNeeded = true;
				saveNeeded = true;
				if (onSync != null) onSync();
				if (onStatsChanged != null) onStatsChanged();
				return item;
			}
		}
		else
		{
			UIStatusBar.ShowLocalized("Inventory full", 1f);
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		return null;
	}

	/// <summary>
	/// Return the stat that can be considered 'primary' for the list of the specified stats.
	/// </summary>

	static string GetHighestStat (System.Collections.Generic.List<NamedInt> stats)
	{
		if (stats != null)
		{
			int highestValue = int.MinValue;
			string highestName = null;

			for (int i = 0, imax = stats.Count; i < imax; ++i)
			{
				NamedInt ni = stats[i];
				// "Level" never names a bundle. Ties keep the first stat, and the result is null
				// if only "Level" is present.
				if (ni.name == "Level") continue;

				if (ni.value > highestValue)
				{
					highestValue = ni.value;
					highestName = ni.name;
				}
			}
			return highestName;
		}
		return null;
	}

	/// <summary>
	/// Equip the specified item. If there is an item there, the old one is returned.
	/// </summary>

	static public PlayerItem EquipItem (PlayerItem item, DataNode eq = null, bool refreshEffects = true, bool testRun = false)
	{
		if (item == null) return null;

		if (!string.IsNullOrEmpty(item.type))
		{
			// A failed equip returns the item itself. Success returns the displaced item, or null
			// for an empty slot. CanEquip depends on this.
			if (!item.meetsLevelRequirement) return item;
			if (eq == null) eq = equipment;

			if (item.type == "Cargo" || item.type == "Shipment")
			{
				int cargo = cargoSlots;

				for (int i = 0; i < cargo; ++i)
				{
					string key = "Cargo" + i;
					DataNode node = eq.GetChild(key, true);
					PlayerItem current = node.Get<PlayerItem>();

					if (current == null)
					{
						if (!testRun)
						{
							node.value = item;
							UIItemSlot.UpdateSlot(key);
							saveNeeded = true;
							syncNeeded = true;
							if (refreshEffects) Effect.CreatePlayerEffects();
						}
						// current is null here, so a successful cargo equip returns null.
						return current;
					}
				}
				// Out of slots
				return item;
			}
			else if (item.type == "Paint")
			{
				Steamworks.UnlockAchievement("Customize", true);

				// Paint and dye have two slots each. When both are full, execution falls through
				// to the final return of the item itself.
				for (int i = 0; i < 2; ++i)
				{
					string key = "Paint" + i;
					DataNode node = eq.GetChild(key, true);
					PlayerItem current = node.Get<PlayerItem>();

					if (current == null)
					{
						if (!testRun)
						{
							node.value = item;
							UIItemSlot.UpdateSlot(key);
							saveNeeded = true;
							syncNeeded = true;
						}
						return current;
					}
				}
			}
			else if (item.type == "Dye")
			{
				Steamworks.UnlockAchievement("Customize", true);

				for (int i = 0; i < 2; ++i)
				{
					string key = "Dye" + i;
					DataNode node = eq.GetChild(key, true);
					PlayerItem current = node.Get<PlayerItem>();

					if (current == null)
					{
						if (!testRun)
						{
							node.value = item;
							UIItemSlot.UpdateSlot(key);
							saveNeeded = true;
							syncNeeded = true;
						}
						return current;
					}
				}
			}
			else
			{
				if (item.type == "Flag")
				{
					int cooldown = flagCooldown;

					// A flag cannot be swapped while its cooldown runs. Equipping one restarts the
					// cooldown below.
					if (cooldown > 0)
					{
						UIStatusBar.Show(Localization.Format("Flag Switch", cooldown));
						return item;
					}
				}
				else if (item.type == "Symbol")
				{
					Steamworks.UnlockAchievement("Customize", true);
				}

				DataNode node = eq.GetChild(item.type, true);
				PlayerItem current = node.Get<PlayerItem>();
				// Re-equipping the same item counts as a failure, so CanEquip is false for an item
				// already in its slot.
				if (current == item) return item;

				if (!testRun)
				{
					node.value = item;
					UIItemSlot.UpdateSlot(item.type);
					saveNeeded = true;
					syncNeeded = true;

					if (item.type == "Flag")
					{
						ResetFlagCooldown();
					}

					if (refreshEffects) Effect.CreatePlayerEffects();
					UnlockEquipmentAchievements(item);
				}
				return current;
			}
		}
		return item;
	}

	/// <summary>
	/// Unlock achievements based on the equipped items.
	/// </summary>

	static public void UnlockEquipmentAchievements (PlayerItem item)
	{
		if (myShip != null && item != null)
		{
			if (item.quality > 13) Steamworks.UnlockAchievement("Gearing Up", true);

			for (int i = 0; i < myShip.finalStats.Count; ++i)
			{
				if (myShip.finalStats[i].value > 999) Steamworks.UnlockAchievement("Triple Digits", true);
			}

			if (item.type == "Paint" || item.type == "Dye" || item.type == "Symbol")
			{
				Steamworks.UnlockAchievement("Customize", true);
			}
		}
	}

	/// <summary>
	/// Whether the player possesses the requested item unlock.
	/// </summary>

	static public bool IsUnlocked (string key)
	{
		DataNode node = TNManager.playerDataNode.GetChild("Unlocks", true);
		return node.GetChild<bool>(key, false);
	}

	/// <summary>
	/// Unlock the requested item.
	/// </summary>

	static public void Unlock (string key)
	{
		if (key == "Ship1" || key == "Ship2") UIProTip.Hide((int)GameProtips.AllTips.Faction, true);

		DataNode node = TNManager.playerDataNode.GetChild("Unlocks", true);
		DataNode child = node.GetChild(key, true);

		// Already-unlocked keys return early, so achievements and stat syncing fire only on the
		// first unlock.
		if (child.Get<bool>(false)) return;

		child.value = true;
		saveNeeded = true;
		int unlocked = 0;
		int locked = 0;
		DataNode ships = GameConfig.ships;

		for (int i = 0, imax = ships.children.size; i < imax; ++i)
		{
			DataNode childNode = node.GetChild(ships.children[i].name);
			if (childNode != null && childNode.Get<bool>(false))
				++unlocked;
			else ++locked;
		}

		// Ship0 is always unlocked by ChooseShip, so unlocking it alone never counts as an
		// upgrade.
		if (unlocked > 1 && key != "Ship0")
		{
			Steamworks.UnlockAchievement("Ship Upgrade", false);

			if (locked == 0)
			{
				Steamworks.UnlockAchievement("All Ships", false);
			}
			else
			{
				Steamworks.ShowAchievementProgress("All Ships", unlocked, unlocked + locked, false);
			}
		}

		if (key == "Ship10") Steamworks.UnlockAchievement("Ship10", false);

		Steamworks.SyncStatsAndAchievements();
	}

	/// <summary>
	/// Convenience function to swap out the player's ship and respawn them at their home base.
	/// Resources: 100 gold, 50 wood, 25 stone and 15 powder
	/// </summary>

	static public void ResetShip ()
	{
		if (!ChooseShip(null)) return;
		DataNode fac = GameConfig.GetFaction(activeFaction);
		if (fac == null) return;
		ModifyResource("gold", fac.GetChild<int>("gold", 100), false);
		ModifyResource("wood", fac.GetChild<int>("wood", 50), false);
		ModifyResource("stone", fac.GetChild<int>("stone", 25), false);
		ModifyResource("powder", fac.GetChild<int>("powder", 15), false);
		Sync();
	}

	static float mNextChoice = 0f;

	/// <summary>
	/// Choose the specified ship.
	/// </summary>

	static public bool ChooseShip (string shipType)
	{
		// Can't spam the button
		if (mNextChoice > Time.time) return false;
		// The throttle is set before validation, so failed attempts also wait 5 seconds.
		mNextChoice = Time.time + 5f;

		// Ships we're choosing from
		DataNode ships = GameConfig.ships;

		// If there are no ships we're bad off
		if (ships == null || ships.children.size == 0)
		{
			Debug.LogError("Unable to load the ships!");
			return false;
		}

		// Find the ship based on the name
		DataNode newShip = (string.IsNullOrEmpty(shipType) ? ships.children[0] : ships.GetChild(shipType));

		// Can't find the ship -- bad! Abort!
		if (newShip == null)
		{
			Debug.LogError("Unable to choose a ship '" + shipType + "'");
			return false;
		}

		// If the ship name is empty, the player is trying to select ship 0
		if (string.IsNullOrEmpty(shipType)) shipType = ships.children[0].name;
		
		// Player always has ship0
		if (shipType == "Ship0") Unlock(shipType);

		// Set the player's ship type (this will re-create the GameShip)
		GamePlayer.me.SetShip(shipType);
		GamePlayer.me.SafeRespawn();
		return true;
	}

	/// <summary>
	/// Attempt to pay to gain some resource or an item.
	/// Returns whether transaction was successful. 
	/// </summary>

	static public bool Buy (int price)
	{
		if (ModifyResource("gold", -price) < 0)
		{
			string priceText = GameTools.FormatGold(price, false, true);
			string goldText = GameTools.FormatGold(gold, false, true);
			UIStatusBar.Show(Localization.Format("Can't afford", priceText, goldText), 3f);
			NGUITools.PlaySound(GameAudio.instance.error);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Complete the quest on the player's ship.
	/// </summary>

	static public bool CompleteQuest<T> (bool success = true) where T : Quest
	{
		GameUnit go = myShip;

		if (go == null) return false;

		Quest q = go.GetComponent<T>();

		if (q != null)
		{
			// The target is cleared before completion, while q.targetUnit is still being compared.
			if (target == q.targetUnit) target = null;
			q.Complete(success);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Complete the quest on the player's ship.
	/// </summary>

	static public bool CompleteQuest<T> (string target, bool success = true) where T : Quest
	{
		GameUnit go = myShip;
		if (go == null) return false;
		bool retVal = false;
		Quest[] quests = go.GetComponents<T>();

		for (int i = 0, imax = quests.Length; i < imax; ++i)
		{
			Quest q = quests[i];

			if (q.target == target)
			{
				if (MyPlayer.target == q.targetUnit) MyPlayer.target = null;
				q.Complete(success);
				retVal = true;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Get a quest reference from the player's ship.
	/// </summary>

	static public T GetQuest<T> () where T : Quest
	{
		GameUnit go = myShip;
		if (go == null) return default(T);
		T q = go.GetComponent<T>();
		return (q && q.isValid) ? q : default(T);
	}

	/// <summary>
	/// Get a quest reference from the player's ship.
	/// </summary>

	static public T GetQuest<T> (string target) where T : Quest
	{
		GameUnit go = myShip;
		if (go == null) return default(T);
		T[] components = go.GetComponents<T>();

		for (int i = 0, imax = components.Length; i < imax; ++i)
		{
			T q = components[i];
			if (q && q.isValid && q.target == target) return q;
		}
		return default(T);
	}

	/// <summary>
	/// Get a quest reference from the player's ship.
	/// </summary>

	static public Quest GetQuest (PlayerItem item)
	{
		GameUnit go = myShip;
		if (go == null) return null;
		Quest[] quests = go.GetComponents<Quest>();

		for (int i = 0, imax = quests.Length; i < imax; ++i)
		{
			Quest q = quests[i];
			if (q && q.item == item) return q;
		}
		return null;
	}

	/// <summary>
	/// Whether the player can currently fast-travel to the specified world zone.
	/// </summary>

	static public bool CanFastTravelTo (int regionID)
	{
		if (myShip != null && myShip.isInCombat) return false;
		// Only regions from 0 to 10000 are considered for fast travel.
		if (regionID < 0 || regionID > 10000) return false;

		// Can't fast travel to unknown zones
		ZoneData zd = GameWorld.GetZone(regionID);
		if (zd == null) return false;

		int fac = savedFaction;
		// Fast travel requires a saved faction.
		if (fac == -1) return false;

		// Can't travel if the player doesn't have a high enough talent level
		if (!MeetsLevelRequirement(zd.challengeLevel, 0)) return false;
		DataNode faction = GameConfig.GetFaction(fac);
		if (faction == null) return false;

		// From channel 10000, only playable factions can fast-travel
		if (TNManager.channelID == 10000 && !faction.GetChild<bool>("playable")) return false;

		// Can always travel to your own territory
		if (zd.factions[fac] > 0) return true;

		// If everyone's at war, can't travel outside the zone
		if (GameConfig.alwaysAtWar) return false;

		// Zones with a dominant player faction are open only to invite-only factions
		int dom = zd.dominantPlayerFaction;
		// A zone without a dominant player faction is closed. Otherwise only invite-only factions
		// may enter.
		if (dom == 0) return false;
		return faction.GetChild<bool>("inviteOnly");
	}
}
