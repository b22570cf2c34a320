using UnityEngine;
using TNet;

public abstract class GameUnit : TNBehaviour
{
	/// <summary>
	/// Save time as it's going to spam searches way too much.
	/// </summary>

	static public List<GameUnit> list = new List<GameUnit>();

	/// <summary>
	/// Find a game unit by its unique ID.
	/// </summary>

	static public GameUnit Find (int id)
	{
		// The int is reinterpreted as uint, the reverse of the cast in id.
		TNObject obj = TNObject.Find((uint)id);
		return (obj != null) ? obj.GetComponent<GameUnit>() : null;
	}

	/// <summary>
	/// Find a game unit by its unique ID.
	/// </summary>

	static public GameUnit Find (uint id)
	{
		TNObject obj = TNObject.Find(id);
		return (obj != null) ? obj.GetComponent<GameUnit>() : null;
	}

	static public GameUnit Find (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit u = list[i];
			if (u.name == name) return u;
		}
		return null;
	}

	public delegate void UnitCallback (GameUnit unit);

	/// <summary>
	/// How the unit is shown on the map.
	/// </summary>

	public enum Visibility
	{
		Never = 0,
		OnceVisited = 1,
		LineOfSight = 2,
		Landmark = 3,
	}

	/// <summary>
	/// Icon used to show this unit on the map.
	/// </summary>

	public abstract string mapIcon { get; }

	/// <summary>
	/// How the unit is shown on the map.
	/// </summary>

	public abstract Visibility mapVisibility { get; }

	/// <summary>
	/// Type of the unit.
	/// </summary>

	public abstract string unitType { get; }

	/// <summary>
	/// Same as tno.isMine.
	/// </summary>

	public virtual bool isMine { get { return tno.isMine; } }

	/// <summary>
	/// Same as tno.ownerID.
	/// </summary>

	public virtual int ownerID { get { return tno.ownerID; } }

	/// <summary>
	/// Whether the unit has been discovered by the player.
	/// </summary>

	public bool discoveredByPlayer
	{
		get
		{
			// Player-controlled units always count as discovered.
			if (player != null) return true;
			return mDiscovered;
		}
		set
		{
			if (value && !mDiscovered)
			{
				mDiscovered = true;
				// This only goes from false to true. SetDisc is saved for clients that join later.
				// DiscoveryXP is not saved, so OnDiscover runs once on each client present now.
				tno.Send("SetDisc", Target.OthersSaved, true);
				tno.Send("DiscoveryXP", Target.All);
			}
		}
	}

	[TNet.RFC] protected void SetDisc (bool val) { mDiscovered = val; }
	[TNet.RFC] protected void DiscoveryXP () { OnDiscover(); }

	protected virtual void OnDiscover () { }

	/// <summary>
	/// Critical hit chance.
	/// </summary>

	public float critChance { get { return GameTools.GetCritChance(GetStat(GameTools.statCrit) + Mathf.Min(10, killCount)); } }

	/// <summary>
	/// Roll the dice to determine whether this hit is critical or not.
	/// </summary>

	public bool doCrit { get { return Random.value < critChance; } }

	/// <summary>
	/// Whether the unit has the specified buff.
	/// </summary>

	public bool HasBuff<T> () where T : Buff
	{
		System.Type t = typeof(T);

		// The registered type list is checked first, so GetComponent runs only for registered
		// types. An inactive component counts as absent.
		for (int i = 0; i < mActiveBuffs.size; ++i)
		{
			if (mActiveBuffs[i] == t)
			{
				Buff b = GetComponent(t) as Buff;
				return (b != null && b.isActive);
			}
		}
		return false;
	}

	public T GetBuff<T> (bool createIfMissing = false) where T : Buff
	{
		System.Type t = typeof(T);

		for (int i = 0; i < mActiveBuffs.size; ++i)
		{
			if (mActiveBuffs[i] == t)
			{
				Buff b = GetComponent(t) as Buff;

				if (b != null)
				{
					// With createIfMissing, an inactive registered component is returned as it is.
					if (createIfMissing || b.isActive)
						return b as T;
				}
			}
		}

		if (createIfMissing) return gameObject.AddComponent<T>();
		return null;
	}

	/// <summary>
	/// Register a buff's type. This is used for detecting Has/Get queries.
	/// </summary>

	public void RegisterBuff (System.Type t)
	{
		// Each type is listed at most once.
		for (int i = 0; i < mActiveBuffs.size; ++i) if (mActiveBuffs[i] == t) return;
		mActiveBuffs.Add(t);
	}

	/// <summary>
	/// Unregister a specific buff type.
	/// </summary>

	public void UnregisterBuff (System.Type t)
	{
		mActiveBuffs.Remove(t);
	}

	/// <summary>
	/// Additional stats that tweak unit's performance.
	/// </summary>

	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> baseStats = new System.Collections.Generic.List<NamedInt>();
	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> buffStats = new System.Collections.Generic.List<NamedInt>();
	[System.NonSerialized] public System.Collections.Generic.List<NamedInt> finalStats = new System.Collections.Generic.List<NamedInt>();

	/// <summary>
	/// Unit's text label, such as player's name or NPC's current action.
	/// </summary>

	public HUDText hudText { get { return (hud != null) ? hud.hudText : null; } }

	/// <summary>
	/// Temporary unique ID. Will change when players join/leave.
	/// </summary>

	public int id { get { return (int)tno.uid; } }

	/// <summary>
	/// UI's world-space game unit HUD.
	/// </summary>

	[System.NonSerialized] public UIGameUnitHud hud;

	/// <summary>
	/// Whether the unit is a boss.
	/// </summary>

	public virtual bool isBoss { get { return false; } }

	/// <summary>
	/// Position of the unit.
	/// </summary>

	public Vector3 position { get { return transform.position; } }

	/// <summary>
	/// Optional transform used as the point to aim at.
	/// </summary>

	public Transform aimTarget;

	/// <summary>
	/// Effect used when the unit gets hit.
	/// </summary>

	public ParticleSystem hitEffect;

	/// <summary>
	/// Position of the unit used by TARGET and AIM commands.
	/// </summary>

	public Vector3 aimPosition { get { return (aimTarget != null) ? aimTarget.position : position; } }

	/// <summary>
	/// Location on the target unit under which its influence in the world is documented.
	/// This is used for proximity testing and such.
	/// </summary>

	public virtual Vector3 proximityCenter { get { return transform.position; } }

	/// <summary>
	/// Whether the unit is currently in operational state.
	/// </summary>

	public virtual bool isActive { get { return health > 0f; } }

	/// <summary>
	/// Whether the unit is valid for attacks.
	/// </summary>

	public virtual bool canBeAttacked { get { return true; } }

	/// <summary>
	/// Player controlling this unit, if any.
	/// </summary>

	public GamePlayer player;

	/// <summary>
	/// Faction ID this unit is currently associated with.
	/// Pirates have an ID of 0, Valiant 1, Consulate 2, Sojourn 3, and Exchange 4.
	/// </summary>

	public int factionID;

	/// <summary>
	/// Maximum health this unit can have.
	/// </summary>

	public virtual float maxHealth { get { return GameTools.HullToHealth(GetStat(GameTools.statHull, true)); } }

	/// <summary>
	/// Maximum support level supported.
	/// </summary>

	public virtual float maxSupport { get { return GetStat(GameTools.statDiplomacy, true); } }

	/// <summary>
	/// Damage output.
	/// </summary>

	public virtual float maxDamage { get { return GetStat(GameTools.statDamage, true); } }

	/// <summary>
	/// Normalized health of the unit. Should never set this value directly.
	/// </summary>

	[Range(0f, 1f)]
	public float health = 1f;

	/// <summary>
	/// If the current health is tied to something else, this is the value that it should be set to when the health bar is clicked.
	/// </summary>

	[Range(0f, 1f)]
	public float secondaryHealth = 1f;

	/// <summary>
	/// Whether the unit has been discovered.
	/// </summary>

	[System.NonSerialized] protected bool mDiscovered;

	/// <summary>
	/// Time of the next proximity update.
	/// </summary>

	[System.NonSerialized] protected float mProximityUpdate;

	/// <summary>
	/// Whether the unit is currently in combat.
	/// </summary>

	protected bool mIsInCombat = false;

	/// <summary>
	/// Whether friendly and enemies are nearby.
	/// </summary>

	protected bool mFriendsNearby = false;
	protected bool mEnemiesNearby = false;

	/// <summary>
	/// Kill count.
	/// </summary>

	protected int mKillCount = 0;

	/// <summary>
	/// Cached result of the quest unit check, refreshed once per second.
	/// </summary>

	bool mIsQuestUnit = false;
	float mNextQuestCheck = 0f;

	/// <summary>
	/// Copy of the health value, used to detect health being changed locally.
	/// </summary>

	[Range(0f, 1f)]
	float mBackup = 1f;

	/// <summary>
	/// List of all currently active buffs, arranged by type on the receiving end.
	/// </summary>

	[System.NonSerialized] List<System.Type> mActiveBuffs = new List<System.Type>();

	/// <summary>
	/// Global cooldown applied whenever a skill is used.
	/// </summary>

	protected float mGlobalCooldown = 0f;

	/// <summary>
	/// Cached collider array.
	/// </summary>

	protected Collider[] mCols = null;

	/// <summary>
	/// Units within weapon and sight range, sorted by distance.
	/// </summary>

	[System.NonSerialized] protected List<GameUnit> mWeaponRange = new List<GameUnit>();
	[System.NonSerialized] protected List<GameUnit> mSightRange = new List<GameUnit>();

	/// <summary>
	/// Whether a ship is close to this unit.
	/// </summary>

	[System.NonSerialized] public bool shipNearby;

	class CooldownEntry
	{
		public string skillName;
		public float cooldown;
		public float totalCooldown;
		public float progress;
	}

    List<CooldownEntry> mList = new List<CooldownEntry>();

	/// <summary>
	/// Quest unit checker.
	/// </summary>

	public bool isQuestUnit
	{
		get
		{
			// The quest scan runs at most once per second per unit. Between scans the cached
			// answer is returned.
			if (mNextQuestCheck < Time.time)
			{
				mIsQuestUnit = false;
				mNextQuestCheck = Time.time + 1f;

				for (int i = 0; i < Quest.list.size; ++i)
				{
					Quest q = Quest.list[i];
					if (q == null) continue;
					if (q.targetUnit == this)
					{
						mIsQuestUnit = true;
						break;
					}
				}

				if (!mIsQuestUnit && QuestRaid.Contains(this))
				{
					mIsQuestUnit = true;
				}
			}

			return mIsQuestUnit;
		}
	}

	/// <summary>
	/// Undiscovered quest unit checker.
	/// </summary>

	public bool isUndiscoveredQuestUnit { get { return !discoveredByPlayer && isQuestUnit; } }

	/// <summary>
	/// Whether the player is close to this unit.
	/// </summary>

	public bool isPlayerClose
	{
		get
		{
			if (player != null) return true;
			List<GameUnit> units = sightRangeList;

			for (int i = 0; i < units.size; ++i)
			{
				GameUnit gu = units[i];
				if (!gu) continue;
				if (gu.player != null) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether this is the currently active quest unit, and not just any quest unit.
	/// </summary>

	public bool isMyQuestUnit
	{
		get
		{
			for (int i = 0; i < Quest.list.size; ++i)
			{
				Quest q = Quest.list[i];
				if (q == null) continue;
				if (q.unit != MyPlayer.myShip) continue;
				if (q.targetUnit == this) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether the unit should be visible on the map.
	/// </summary>

	public bool isVisibleOnTheMap
	{
		get
		{
			// The forced-visible timer overrides every other rule, including Never.
			if (forceVisibleOnMap > Time.time) return true;

			Visibility vis = mapVisibility;
			if (vis == Visibility.Never) return false;
			if (vis == Visibility.Landmark) return true;

			if (MyPlayer.myShip != this)
			{
				// If this unit is not mine, and the unit has the stealth buff, or it's white flag and the zone is contested, it's not visible
				if (HasBuff<BuffStealth>()) return false;
				if (GameZone.isContested && HasBuff<BuffWhiteFlag>()) return false;
			}

			// Undiscovered quest targets are shown regardless of fog, unless they are ships.
			if (isUndiscoveredQuestUnit) return !(this is GameShip);

			Vector3 pos = position;
			if ((vis == Visibility.OnceVisited && FOWSystem.IsExplored(pos)) ||
				(vis == Visibility.LineOfSight && FOWSystem.IsVisible(pos))) return true;
			return false;
		}
	}

	/// <summary>
	/// Expiration time for when the object should be forced to show on the map.
	/// </summary>

    [System.NonSerialized] public float forceVisibleOnMap = 0f;

    float mLastKill = 0f;

	/// <summary>
	/// How far the unit can see.
	/// </summary>

	public virtual float sightRange
	{
		get
		{
			// 18 is the normal sight range at level 1
			float val = 18f;

			// Non-player units have a sight range that increases with the level
			if (player == null)
			{
				int x = GameZone.challengeLevel;
				// Worked values: level 0 gives 18 and level 5 gives 19.5. Level 10 gives 18 + 3 +
				// 2 = 23, which is capped to 22. Levels above 13 count as 13.
				if (x > 13) x = 13;
				val += x * 0.3f;
				if (x > 8) val += x - 8;
				if (val > 22f) val = 22f;
			}
			return val;
		}
	}

	/// <summary>
	/// Units will be aggressive when this value is higher.
	/// </summary>

	public virtual float aggroFactor { get { return 1f; } }

	/// <summary>
	/// Combat status of this unit.
	/// </summary>

	public bool isInCombat
	{
		get
		{
			if (!canBeAttacked) return false;
			if (mIsInCombat || HasBuff<BuffInCombat>()) return true;
			return false;
		}
		set
		{
			if (value && isActive && canBeAttacked)
			{
				// Setting true only ensures at least 2 s of combat. Setting false does nothing.
				BuffInCombat b = GetBuff<BuffInCombat>(true);
				if (b.duration < 2f) b.duration = 2f;
			}
		}
	}

	/// <summary>
	/// Whether there are any enemies nearby.
	/// </summary>

	public bool enemiesNearby { get { return mEnemiesNearby; } }

	/// <summary>
	/// Whether there are any friendlies nearby.
	/// </summary>

	public bool friendsNearby { get { return mFriendsNearby; } }

	/// <summary>
	/// Whether any unit of the specified faction is within sight range.
	/// </summary>

	public bool HasFactionNearby (int faction)
	{
		List<GameUnit> list = sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit unit = list[i];
			if (unit != null && unit.factionID == faction) return true;
		}
		return false;
	}

	/// <summary>
	/// Calculates how powerful this unit is on its own.
	/// </summary>

	public float soloBalanceOfPower
	{
		get
		{
			if (!isActive || !canBeAttacked) return 0f;
			// Power is health times (1 + kills), and guard towers start at 6.5 instead: a tower at
			// 0.5 health with 3 kills scores 4.75.
			if (this is GuardTower) return health * (6.5f + killCount);
			return health * (1f + killCount);
		}
	}

	/// <summary>
	/// Calculates how powerful this side is based on the units within range.
	/// </summary>

	public float alliedBalanceOfPower
	{
		get
		{
			// Friendly units add their power and hostile ones subtract it, while neutral ones are
			// ignored. Own power 2, a friend at 1 and an enemy at 1.5 give 1.5.
			float pow = soloBalanceOfPower;

			List<GameUnit> list = sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list[i];

				GameConfig.Reaction reaction = GameConfig.GetReaction(this, unit);

				if (reaction == GameConfig.Reaction.Friendly)
				{
					pow += unit.soloBalanceOfPower;
				}
				else if (reaction == GameConfig.Reaction.Hostile)
				{
					pow -= unit.soloBalanceOfPower;
				}
			}

			return pow;
		}
	}

	/// <summary>
	/// Global cooldown.
	/// </summary>

	public float globalCooldown { get { return mGlobalCooldown; } set { mGlobalCooldown = value; } }

	/// <summary>
	/// Array of colliders belonging to the unit.
	/// </summary>

	public Collider[] colliders
	{
		get
		{
			if (mCols == null) mCols = GetComponentsInChildren<Collider>();
			return mCols;
		}
	}

	/// <summary>
	/// List of all game units within sight range.
	/// </summary>

	public List<GameUnit> sightRangeList { get { float t = Time.time; if (mProximityUpdate < t) UpdateSight(t); return mSightRange; } }

	/// <summary>
	/// List of all game units within weapon range.
	/// </summary>

	public List<GameUnit> weaponsRangeList { get { float t = Time.time; if (mProximityUpdate < t) UpdateSight(t); return mWeaponRange; } }

	static List<float> mTempSightDistance = new List<float>();
	static List<float> mTempWeaponDistance = new List<float>();

	/// <summary>
	/// Callback for unit kills.
	/// </summary>

    static public UnitCallback onKill;

	/// <summary>
	/// Callback invoked when the unit's faction changes.
	/// </summary>

	static public UnitCallback onFactionChanged;

	/// <summary>
	/// Called when this unit is discovered.
	/// </summary>

	protected virtual void OnDiscovered () { }

	/// <summary>
	/// Whether the unit can repair itself.
	/// </summary>

	public bool canRepairSelf { get { return CanBeRepairedBy(this); } }

	/// <summary>
	/// True-sight ability gives units ability to see stealthed units.
	/// </summary>

	public bool hasTrueSight { get { return HasBuff<BuffSight>(); } }

	/// <summary>
	/// Amount of experience points this enemy is worth.
	/// </summary>

	public virtual float experienceValue
	{
		get
		{
			// Example: hull 200 and damage 50 give (200 + 50 - 100) × 0.15 = 22.5, and anything
			// under 15 becomes 15. Only faction 0 units apply the multiplier, and their result is
			// rounded.
			float exp = (GameTools.HealthToHull(maxHealth) + maxDamage - 100f);
			exp *= 0.15f;
			if (exp < 15f) exp = 15;

			if (factionID == 0)
			{
				exp = Mathf.RoundToInt(exp * GameConfig.experienceMultiplier);
			}
			return exp;
		}
	}

	/// <summary>
	/// Kill count is used to make the enemy stronger over time.
	/// </summary>

	public int killCount
	{
		get
		{
			return mKillCount;
		}
		set
		{
			if (mKillCount != value)
			{
				// While joining a channel the value is only stored locally. Otherwise it goes to
				// everyone, including this client, and is saved for late joiners, so mKillCount
				// changes only when OnKillCount runs.
				if (TNManager.isJoiningChannel)
				{
					mKillCount = value;
				}
				else tno.Send("OnKillCount", Target.AllSaved, value);
			}
		}
	}

	/// <summary>
	/// Determines whether the unit is in a position to apply damage.
	/// This is a test that should be called whenever damage is being delivered by this unit, to make sure that it's allowed to do so.
	/// </summary>

	public bool CanApplyDamage (GameUnit source)
	{
		if (!canBeAttacked) return false;

		// A non-hostile source owned by a different player can damage only units without a player,
		// and only when friendly fire is on.
		if (source != null && source.player != player && GameConfig.GetReaction(this, source) != GameConfig.Reaction.Hostile)
		{
			if (player != null) return false;
			if (!GameZone.friendlyFire) return false;
		}

		// The damage mode decides which client may apply damage. Anyone means the host. Source
		// means the source's owner, or the host when there is no source. Any other mode means this
		// unit's owner.
		GameConfig.DamageApplication app = GameConfig.damageApplication;

		if (app == GameConfig.DamageApplication.Anyone)
		{
			return TNManager.isHosting;
		}
		else if (app == GameConfig.DamageApplication.Source)
		{
			return (source != null) ? source.isMine : TNManager.isHosting;
		}
		return isMine;
	}

	/// <summary>
	/// Note that the specified unit has been killed by this one.
	/// </summary>

	public void IncreaseKillCount (GameUnit kill)
	{
		// Killing itself gives no credit.
		if (this == kill) return;

		if (kill != null)
		{
			// Determine whether the thing that we just killed is a player
			bool victimWasAPlayer = (kill.player != null && kill.player != player);

			if (victimWasAPlayer && player != null)
			{
				string sender = "[" + NGUIText.EncodeColor(GameConfig.GetFactionColor(factionID)) + "]" + player.name + "[-]";
				string victim = "[" + NGUIText.EncodeColor(GameConfig.GetFactionColor(kill.factionID)) + "]" + kill.player.name + "[-]";
				
				// Inform everyone of what just happened
				tno.Send("OnKillMsg", Target.All, sender, victim);
				if (!TNServerInstance.isActive)
					TNManager.Log(player.name + " defeated " + kill.player.name + "[" + kill.player.netPlayer.id + "]");
			}

			// Notify the unit that it has secured a kill
			if (isMine)
			{
				OnKill(victimWasAPlayer);
			}
			else
			{
				// Kill handling runs on the killer's owner. Other clients forward it there.
				tno.Send("OnKill", ownerID, victimWasAPlayer);
			}
		}
	}

	[RFC] protected void OnKillMsg (string victor, string victim) { UIStatusBar.Show(Localization.Format("PvP Kill", victim, victor)); }

	[RFC]
	protected void OnKill (bool victimWasAPlayer)
	{
		if (player != null)
		{
			++player.summaryKills;
		}

		if (MyPlayer.myShip == this)
		{
			int kills = Steamworks.IncrementStat("kills", false);
			if (kills > 4) Steamworks.UnlockAchievement("Pirate5", false);
			if (kills > 99) Steamworks.UnlockAchievement("Pirate100", false);
			else if (kills == 25 || kills == 50 || kills == 75) Steamworks.ShowAchievementProgress("Pirate100", kills, 100, false);

			Steamworks.SyncStatsAndAchievements();

			// Record the time of the kill so the next time we get a kill it can be compared against this one
			if (Time.time - mLastKill < 1f)
			{
				// A kill within 1 s of the recorded kill unlocks this. The recorded time is
				// updated only when the gap is 1 s or more.
				Steamworks.UnlockAchievement("Double Kill", true);
			}
			else mLastKill = Time.time;

			// If the victim played was a player, gank achievement unlocked
			if (victimWasAPlayer)
			{
				Steamworks.UnlockAchievement("Ganker", true);
			}

			// At full health, check the units that are still nearby
			if (health == 1f)
			{
				bool allEnemiesDefeated = true;
				List<GameUnit> list = sightRangeList;

				for (int i = 0; i < list.size; ++i)
				{
					GameUnit unit = list[i];
					if (!unit) continue;
					if (!unit.isActive || !unit.canBeAttacked) continue;
					if (GameConfig.GetReaction(unit, this) == GameConfig.Reaction.Hostile)
					{
						allEnemiesDefeated = false;
						break;
					}
				}
				if (allEnemiesDefeated) Steamworks.UnlockAchievement("Invincible", true);
			}
		}

		// The owner counts the kill itself and saves the new total for other clients.
		++mKillCount;
		tno.Send("OnKillCount", Target.OthersSaved, mKillCount);
		OnKillNotification();
		if (MyPlayer.myShip == this && mKillCount > 5) Steamworks.UnlockAchievement("Skull", true);
	}

	/// <summary>
	/// Show some sort of feedback telling the player that they have just killed something.
	/// </summary>

	protected virtual void OnKillNotification () { }

	/// <summary>
	/// Clear all the kills.
	/// </summary>

	public void ResetKillCount ()
	{
		if (isMine)
		{
			OnClearKills();
		}
		else
		{
			tno.Send("OnClearKills", TNManager.GetPlayer(ownerID));
		}
	}

	/// <summary>
	/// Clear kills.
	/// </summary>

	[RFC] protected void OnClearKills ()
	{
		if (mKillCount != 0)
		{
			mKillCount = 0;
			tno.Send("OnKillCount", Target.OthersSaved, 0);
		}
	}

	/// <summary>
	/// Keep track of the kill count.
	/// </summary>

	[RFC]
	protected void OnKillCount (int val)
	{
		mKillCount = val;
	}

	/// <summary>
	/// Test to see if this unit is in proximity to another unit.
	/// </summary>

	public bool InProximityTo (GameUnit unit)
	{
		if (unit != null)
		{
			List<GameUnit> list = sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				if (list[i] == unit) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the unit can currently be repaired by the specified unit.
	/// </summary>

	public virtual bool CanBeRepairedBy (GameUnit unit) { return false; }

	/// <summary>
	/// Repair the unit by the specified number of health points.
	/// </summary>

	public virtual void RepairTick (GameUnit source) { }

	/// <summary>
	/// Add a unit, sorted by distance.
	/// </summary>

	static void Insert (List<GameUnit> unitList, List<float> distList, GameUnit unit, float distance)
	{
		for (int i = 0; i < distList.size; ++i)
		{
			if (distList[i] > distance)
			{
				// The two lists stay parallel and sorted in ascending order. Equal distances go
				// after existing ones: inserting 5 into [2, 5, 9] gives [2, 5, 5, 9], with the new
				// unit third.
				unitList.Insert(i, unit);
				distList.Insert(i, distance);
				return;
			}
		}
		unitList.Add(unit);
		distList.Add(distance);
	}

	/// <summary>
	/// Update the list of enemies within sight range.
	/// </summary>

	void UpdateSight (float time)
	{
		shipNearby = false;
		mIsInCombat = false;
		mEnemiesNearby = false;
		mFriendsNearby = false;
		// The next refresh is 0.3 to 0.4 s away. The random part spreads refreshes of different
		// units across frames.
		mProximityUpdate = time + Random.Range(0.3f, 0.4f);
		mWeaponRange.Clear();
		mSightRange.Clear();
		mTempSightDistance.Clear();
		mTempWeaponDistance.Clear();

		// Every unit gets a position where proximity to other units is checked from
		Vector3 pos = proximityCenter;

		// If the unit has true-sight, it can see and target stealthed units
		bool canUseTrueSight = hasTrueSight;
		// Fog influence below 0.25 counts as clear enough to see cloaked units without true sight.
		bool canDetectCloakedUnits = canUseTrueSight || (FogEffect.GetInfluence(position) < 0.25f);
		float aggro = aggroFactor;
		float maxSight = sightRange;
		bool isOperational = canBeAttacked && isActive;

		if (maxSight > 0f)
		{
			var anyShipNearby = false;
			
			for (int i = 0; i < list.size; ++i)
			{
				GameUnit unit = list[i];
				if (unit == this) continue;
				
				// Ignore invisible units
				if (unit.HasBuff<BuffInvisibility>()) continue;
				
				float distance = GameTools.GetFlatSqrDistance(unit.proximityCenter, pos);

				// Distances here are squared and flat. 324 is 18 squared.
				if (distance < 324f && (unit is GameShip))
					shipNearby = true;

				if (distance < maxSight * maxSight)
				{
					// Players are able to see from further away
					if (!(unit is GameAirShip) && unit.player != null && unit.player.specialization == (int)Specialization.Defense)
					{
						// Defense-spec players are registered at half distance, so squared 100 (10
						// units) becomes 25 (5 units). This runs after the sight test, so it
						// changes sort order and the aggro test, not whether they are seen.
						distance = Mathf.Sqrt(distance);
						distance *= 0.5f;
						distance *= distance;
					}

					// This enemy is within visible distance of this unit. 
					Insert(mSightRange, mTempSightDistance, unit, distance);

					// Determine whether this unit counts towards player discovery
					bool isDiscoverable = (canUseTrueSight || (FogEffect.GetInfluence(unit.position) < 0.25f));

					// If not yet discovered, reveal it (quest units only when a player is close)
					if (isDiscoverable && TNManager.isHosting && !unit.discoveredByPlayer)
					{
						// Only the host decides discovery. Quest units are revealed only once a
						// player is near them. Only a player's unit, or a ship that is itself
						// discovered, can reveal anything.
						if (!unit.isQuestUnit || unit.isPlayerClose)
						{
							// If it's a player or ship's radar, the unit has been discovered
							if (player != null || (discoveredByPlayer && this is GameShip))
							{
								unit.discoveredByPlayer = true;
								unit.OnDiscovered();
							}
						}
					}

					GameConfig.Reaction reaction = GameConfig.GetReaction(this, unit);

					// Keep track of the number of nearby friendlies
					if (reaction == GameConfig.Reaction.Friendly && unit.isActive && unit.canBeAttacked)
					{
						mFriendsNearby = true;
						if (unit is GameShip) anyShipNearby = true;
					}

					// A unit can't see a stealthed unit unless it has a true-sight ability.
					if (isDiscoverable && canDetectCloakedUnits && unit.isActive)
					{
						// Aggro range is usually the sight range, unless one of the objects is a building, in which case the distance is lower.
						float min = Mathf.Max(maxSight, unit.sightRange);
						// min is the larger of the two sight ranges. With a town on either side it
						// is used as is. Otherwise it is scaled by the smaller aggro factor:
						// ranges 20 and 18 with factors 1 and 0.5 give 10.
						float aggroRange = (unit is GameTown || this is GameTown) ? min : (Mathf.Min(aggro, unit.aggroFactor) * min);

						// Inside aggro range, or anywhere in sight while BuffInferno is active,
						// the unit becomes a weapon target. Hostile pairs in sight but outside
						// aggro range only enter combat.
						if (distance < aggroRange * aggroRange || HasBuff<BuffInferno>())
						{
							// Make the units aggressive toward each other
							if (reaction == GameConfig.Reaction.Hostile && unit.isActive && unit.canBeAttacked)
							{
								mEnemiesNearby = true;

								// If both units can attack, both are now in combat
								if (isOperational)
								{
									// Both sides are flagged, so the other unit is in combat
									// before its own refresh. The combat buff is kept at 3 s or
									// more.
									mIsInCombat = true;
									unit.mIsInCombat = true;
									unit.mEnemiesNearby = true;

									// Put both units in combat
									Buff b = NGUITools.AddMissingComponent<BuffInCombat>(gameObject);
									b.duration = Mathf.Max(b.duration, 3f);

									b = NGUITools.AddMissingComponent<BuffInCombat>(unit.gameObject);
									b.duration = Mathf.Max(b.duration, 3f);
								}
							}

							// This enemy is within aggressive distance of this unit. Add it to the weapon target manifest.
							Insert(mWeaponRange, mTempWeaponDistance, unit, distance);
						}
						else if (isOperational && distance < min * min &&
							reaction == GameConfig.Reaction.Hostile && unit.isActive && unit.canBeAttacked)
						{
							// Mark both units as being in combat as they are within sight range of each other
							mIsInCombat = true;
							unit.mIsInCombat = true;

							// Put both units in combat
							Buff b = NGUITools.AddMissingComponent<BuffInCombat>(gameObject);
							b.duration = Mathf.Max(b.duration, 3f);

							b = NGUITools.AddMissingComponent<BuffInCombat>(unit.gameObject);
							b.duration = Mathf.Max(b.duration, 3f);
						}
					}
				}
			}

			// A friendly ship is nearby while out of combat: show the tip
			if (MyPlayer.myShip == this && GameZone.challengeLevel != 0 && anyShipNearby && !isInCombat)
			{
				UIProTip.Show((int)GameProtips.AllTips.PirateHoldMessage);
			}
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		// Every enabled unit is in list. Find(string) and UpdateSight scan it linearly.
		list.Add(this);
	}

	protected virtual void OnDisable () { list.Remove(this); }

	/// <summary>
	/// Periodic update function, called every frame.
	/// </summary>

	protected virtual void Update ()
	{
		float delta = Time.deltaTime;

		mGlobalCooldown = Mathf.Max(0f, mGlobalCooldown - delta);

		UpdateSkillCooldowns(delta);

		// Only the owning client checks, and only when no local server instance is running. Any
		// difference between health and mBackup above 0.00001 is reverted and reported.
		if (tno.isMine && !TNServerInstance.isActive)
		{
			// Ensure that changing the health on the client is detected and doesn't happen
			if (Mathf.Abs(mBackup - health) > 0.00001f)
			{
				health = mBackup;
				GamePlayer.me.IncreaseInfraction("HP cheat", false, false);
				if (MyPlayer.ship == this) MyPlayer.ship.Explode();
			}
		}
	}

	/// <summary>
	/// Change the faction of this unit.
	/// </summary>

	public void ChangeFaction (int id)
	{
		if (factionID != id)
		{
			factionID = id;
			// factionID is set here at once. The saved RFC also reaches late joiners, and
			// MarkAsCaptured is called after it is sent.
			tno.Send("OnFaction", Target.AllSaved, id);

			Capturable cap = GetComponent<Capturable>();
			if (cap != null) cap.MarkAsCaptured(id, true);
		}
	}

	[RFC]
	protected virtual void OnFaction (int id)
	{
		factionID = id;

		if (onFactionChanged != null) onFactionChanged(this);
		OnFactionChanged();

		Capturable cap = GetComponent<Capturable>();
		if (cap) cap.ResetCapture();
	}

	protected virtual void OnFactionChanged () { }

	/// <summary>
	/// Award experience points to enemies nearby.
	/// </summary>

	protected virtual void AwardXP ()
	{
		if (isMine)
		{
			AwardXPToEnemies(experienceValue, 1);
		}
	}

	/// <summary>
	/// Adjust the awarded XP by whatever constant should be applied. Default implementation leaves the XP unchanged.
	/// </summary>

	virtual protected float AdjustAwardedXP (GamePlayer receiver, float xp) { return xp; }

	/// <summary>
	/// Award experience points to enemies in proximity.
	/// </summary>

	public void AwardXPToEnemies (float experience, int rep = 0)
	{
		if (experience > 0f)
		{
			// Only award experience when players are within proximity
			if (isPlayerClose)
			{
				float regionMult = GameConfig.GetRewardMultiplier(GameZone.challengeLevel);

				if (GameConfig.sharedInstanceExperience && GameZone.regionType != GameZone.RegionType.World)
				{
					// Count the number of players hostile to this unit
					int count = 0;

					for (int i = 0; i < GamePlayer.list.size; ++i)
					{
						GamePlayer p = GamePlayer.list[i];
						if (!p || p.isAFK) continue;
						if (GameConfig.GetReaction(factionID, p.factionID) == GameConfig.Reaction.Hostile) ++count;
					}

					// Split the experience among all of them
					if (count > 0)
					{
						// Shared mode splits XP evenly among all non-AFK hostile players, wherever
						// they are: 90 XP and 3 players give 30 each. With no such players,
						// nothing is awarded.
						experience /= count;

						for (int i = 0; i < GamePlayer.list.size; ++i)
						{
							GamePlayer p = GamePlayer.list[i];
							if (!p || p.isAFK) continue;
							if (GameConfig.GetReaction(factionID, p.factionID) == GameConfig.Reaction.Hostile)
							{
								AwardXPToEnemy(p, experience, regionMult);
							}
						}
					}
				}
				else
				{
					experience = DiluteExp(experience, true);

					// Award experience to all nearby enemy players
					List<GameUnit> units = sightRangeList;
					for (int i = 0; i < units.size; ++i)
					{
						GameUnit unit = units[i];

						if (unit && unit != this && unit.player != null && !unit.player.isAFK && GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile)
						{
							AwardXPToEnemy(unit.player, experience, regionMult);
						}
					}
				}
			}
		}
	}

	// Finalized version of AwardXPToEnemies -- should not be overridden
	private void AwardXPToEnemy (GamePlayer player, float xp, float regionMult)
	{
		if (player.factionID == 1)
		{
			// Faction 1 gets a bonus of about 3 times the zone reward multiplier, applied before
			// AdjustAwardedXP.
			xp += 3 * GameZone.rewardMultiplier * GameConfig.random.Range(0.85f, 1.15f);
		}

		xp = AdjustAwardedXP(player, xp);

		// Give the players experience points based on the level of the region and the level of the player
		float playerMult = GameConfig.GetRewardMultiplier(player.level + 1);
		// Players below the region's reward level get a proportional cut: region multiplier 2 and
		// player multiplier 1 halve the XP. Players at or above that level are never raised.
		if (playerMult < regionMult) xp *= playerMult / regionMult;

		// Give the player experience
		player.AwardXP(xp);

		// Determine faction ID
		int fid = player.factionID;

		// If the battle was close to a neutral town, give them reputation in its name instead
		GameTown neutral = GameTown.FindClosestNeutral(position, fid);
		if (neutral != null) fid = neutral.factionID;

		// If the player belongs to a faction
		if (fid > 0)
		{
			// If this unit is a pirate, award reputation to the player's faction
			if (factionID == 0)
			{
				player.AdjustReputation(fid, 1);
			}
			else
			{
				// Reputation with this unit's faction is lost only when no entry in
				// GamePlayer.list belongs to it and alwaysAtWar is off.
				bool stillAtWar = false;

				for (int j = 0; j < GamePlayer.list.size; ++j)
				{
					GamePlayer c = GamePlayer.list[j];
					if (c.factionID == factionID)
					{
						stillAtWar = true;
						break;
					}
				}

				// If there are no players in that faction, the player loses reputation with it
				if (!stillAtWar && !GameConfig.alwaysAtWar) player.AdjustReputation(factionID, -1);
			}
		}
		// Otherwise award reputation to the player's faction
		else player.AdjustReputation(fid, 1);
	}

	/// <summary>
	/// Dilutes experience given the local mechanics, reducing the awarded amount by 20% for every enemy tower/ship nearby.
	/// </summary>

	public float DiluteExp (float experience, bool considerPlayers = true)
	{
		// Determine the diluted amount of exp from this encounter 
		bool first = true;
		List<GameUnit> list = sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit unit = list[i];

			// Ignore dying buildings
			if (unit is GameBuilding && !unit.isActive) continue;
			if (!considerPlayers && unit.player != null) continue;

			// If this is an enemy ship or tower, the battle is getting diluted
			if (GameConfig.GetReaction(this, unit) == GameConfig.Reaction.Hostile)
			{
				// First unit is free of penalty
				if (first) first = false;

				// If this isn't the first enemy we encounter, the exp gets diluted
				else if (unit is GameShip || unit is GuardTower)
				{
					// The first hostile unit of any kind takes the free slot. Each further hostile
					// ship or tower costs 20%, so three hostile ships turn 100 into 80 and then
					// 64.
					experience *= 0.8f;
				}
			}
		}
		return experience;
	}

	/// <summary>
	/// Adjust the unit's health. Healing is capped at the specified threshold.
	/// </summary>

	public virtual void AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		if (primary == 0f && secondary == 0f) return;

		// If healing, apply regeneration penalty, if any
		if (primary > 0f)
		{
			BuffRegenPenalty penalty = GetBuff<BuffRegenPenalty>();

			if (penalty != null)
			{
				// Penalty strength 0 leaves the amount unchanged and 1 removes it entirely. A
				// strength of 0.25 turns a 0.4 heal into 0.3. Secondary is scaled the same way.
				primary = Mathf.Lerp(primary, 0f, penalty.strength);
				secondary = Mathf.Lerp(secondary, 0f, penalty.strength);
				if (primary == 0f && secondary == 0f) return;
			}
		}

		// Count the damage caused
		if (source != null && source.player != null) source.player.RecordDamage(primary * maxHealth);

		if (isMine)
		{
			// The owner applies the change locally. Other clients forward it to the owner as RFC
			// 21 with the source's uid, where 0 means no source.
			AdjustRFC(primary, secondary, source != null ? source.tno.uid : 0, threshold);
		}
		else
		{
			// Prepare a reliable packet
			tno.Send(21, ownerID, primary, secondary, (source != null) ? source.tno.uid : 0, threshold);
		}
	}

	[RFC(21)]
	protected void AdjustRFC (float primary, float secondary, uint srcID, float threshold)
	{
		// Only the owner applies health changes. A call on any other client is ignored.
		if (!isMine) return;

		// Kill credit is granted here, before OnAdjustHP applies the change, using the health
		// value from before this hit. A hit that brings health to exactly 0 counts as a kill.
		if (srcID != 0 && primary < 0f && isActive && canBeAttacked && (health + primary <= 0f))
		{
			GameUnit source = Find(srcID);
			if (source != null) source.IncreaseKillCount(this);
		}

		if (primary > 0f)
		{
			// Healing stops at threshold: health 0.9, heal 0.3 and threshold 1 give 0.1. If health
			// is already at or over threshold the heal becomes 0, and only a secondary change is
			// still reported.
			if (health + primary > threshold)
				primary = Mathf.Max(0f, threshold - health);

			if (primary != 0f || secondary != 0f)
				OnAdjustHP(primary, secondary);
		}
		else if (primary != 0f || secondary != 0f) OnAdjustHP(primary, secondary);
	}

	/// <summary>
	/// Show damage taken by the unit.
	/// </summary>

	protected virtual void ShowDamage (float primary, float secondary)
	{
		if (hudText == null) return;

		float hpDelta = primary * maxHealth;

		if (hpDelta < 0)
		{
			// Hits of more than half of max health are shown rounded and between asterisks.
			if (primary < -0.5f)
			{
				hudText.Add("* " + Mathf.RoundToInt(hpDelta) + " *", Color.red, 1f);
			}
			else hudText.Add(hpDelta, Color.red, 0f);
		}
	}

	/// <summary>
	/// Called when the local unit gets its HP adjusted.
	/// </summary>

	protected virtual void OnAdjustHP (float primary, float secondary) { }

	/// <summary>
	/// Immediately update the local health value.
	/// </summary>

	[RFC(17)]
	protected void OnSetHP (float a, float b)
	{
		if (a < health || b < secondaryHealth)
		{
			PlaceInCombat();
		}
		// ShowDamage must run before health is overwritten, because it shows the difference from
		// the old values.
		ShowDamage(a - health, b - secondaryHealth);
		health = a;
		// mBackup moves together with health, so the check in Update does not fire on updates that
		// arrive through this RFC.
		mBackup = a;
		secondaryHealth = b;
	}

	/// <summary>
	/// Place the unit in combat.
	/// </summary>

	virtual protected void PlaceInCombat () { isInCombat = true; }

	#region Attachments
	/// <summary>
	/// Internal function to create a new attachable entry.
	/// </summary>

	Attachable Attach (System.Type type)
	{
		Component comp = gameObject.AddComponent(type);
		Attachable at = comp as Attachable;

		if (comp == null)
		{
			Debug.LogError("Unable to attach " + type);
			return null;
		}
		else if (at == null)
		{
			// A component that is not an Attachable is destroyed again, so only Attachables stay
			// on the object.
			Debug.LogError(type + " is not an Attachable!");
			Destroy(comp);
			return null;
		}
		return at;
	}

	/// <summary>
	/// Attach the specified class to the unit as part of its equipment configuration.
	/// </summary>

	public Attachable Attach (System.Type type, PlayerItem item)
	{
		bool dummy = false;
		return Attach(type, item, ref dummy);
	}

	/// <summary>
	/// Attach the specified class to the unit as part of its equipment configuration.
	/// </summary>

	public Attachable Attach (System.Type type, PlayerItem item, ref bool changed)
	{
		Component comp = GetComponent(type);
		Attachable at = null;

		// No component of that type -- add it
		if (comp == null)
		{
			// changed is set whenever a new component is attempted, even if adding it fails.
			changed = true;
			at = Attach(type);
			if (at != null) at.item = item;
			return at;
		}
		else
		{
			at = comp as Attachable;

			// If the component exists but it's not an attachment, it doesn't count
			if (at == null)
			{
				changed = true;
				at = Attach(type);
				if (at != null) at.item = item;
				return at;
			}
			else if (at.item == item)
			{
				return at;
			}
			else
			{
				// Component exists and is of the same type -- but is it what the exact same object?
				Component[] atts = GetComponents(type);

				// Find the exact attachment (as opposed to just one of a similar type)
				for (int i = 0; i < atts.Length; ++i)
				{
					// Several attachments of one type can coexist, so they are matched by item.
					at = atts[i] as Attachable;
					if (at != null && at.item == item) return at;
				}

				// There are components, but none of them match, so we have to add a new one
				changed = true;
				at = Attach(type);
				if (at != null) at.item = item;
				return at;
			}
		}
	}
	#endregion

	/// <summary>
	/// Get the closest unit within the specified angle from the specified direction.
	/// </summary>

	public GameUnit GetNearbyUnit (Vector3 dir, float maxAngle, float maxRange = 100f,
		GameTarget.Snapping snapping = GameTarget.Snapping.All)
	{
		// Best candidate so far
		GameUnit unit = null;

		dir.y = 0f;
		float val = 0f;
		Vector3 pos = proximityCenter;
		
		bool friendly = ((snapping & GameTarget.Snapping.Friendly) != 0);
		bool enemy = ((snapping & GameTarget.Snapping.Hostile) != 0);
		bool ships = ((snapping & GameTarget.Snapping.Ship) != 0);
		bool buildings = ((snapping & GameTarget.Snapping.Building) != 0);

		// Hostile snapping draws only from units in aggro range, and everything else from the full
		// sight list. When both Friendly and Hostile are set, the friendly test wins and only
		// non-hostile units pass.
		List<GameUnit> list = enemy ? weaponsRangeList : sightRangeList;

		for (int i = 0; i < list.size; ++i)
		{
			GameUnit target = list.buffer[i];
			if (!target || target is GameTown) continue;

			// If buildings aren't permitted, skip checks
			if (!buildings && target is GameBuilding) continue;

			// If ship state doesn't match, skip the testing
			GameShip ship = target as GameShip;

			if (ship != null && !ships) continue;

			// Faction checks
			if (friendly)
			{
				if (GameConfig.GetReaction(this, target) == GameConfig.Reaction.Hostile) continue;
			}
			else if (enemy)
			{
				if (!target.canBeAttacked) continue;
				if (GameConfig.GetReaction(this, target) != GameConfig.Reaction.Hostile) continue;
			}

			float evc = CalculateValue(target, pos, dir, maxRange, maxAngle);

			// The test is strictly greater, so on equal scores the earlier unit in the
			// distance-sorted list is kept.
			if (evc > val)
			{
				val = evc;
				unit = target;
			}
		}
		return unit;
	}

	/// <summary>
	/// Calculate the value of the unit given the distance to and from the unit.
	/// </summary>

	static float CalculateValue (GameUnit unit, Vector3 pos, Vector3 dir, float maxRange, float maxAngle)
	{
		if (!unit) return 0f;
		float evc = CalculateValue(unit.proximityCenter, pos, dir, maxRange, maxAngle);
		if (evc == 0f) return 0f;
		// The ship check comes first, so a ship with a priority tag still gets the ship multiplier
		// of 3.
		if (unit is GameShip) return evc * 3f;
		if (unit.CompareTag("Low Priority")) return evc * 0.25f;
		if (unit.CompareTag("High Priority")) return evc * 3f;
		return evc;
	}

	/// <summary>
	/// Calculate the value of the unit given the distance to and from the unit.
	/// </summary>

	static float CalculateValue (Vector3 targetPos, Vector3 pos, Vector3 dir, float maxRange, float maxAngle)
	{
		Vector3 delta = targetPos - pos;
		delta.y = 0f;

		float dist = delta.magnitude;
		// Targets closer than 0.01 score 0, so a target sitting on the origin point is never
		// picked.
		if (dist > maxRange || dist < 0.01f) return 0f;
		if (dist != 0f) delta *= 1f / dist;

		float angle = Vector3.Angle(dir, delta);
		if (angle > maxAngle) return 0f;
		// Score is a distance factor times an angle factor. maxRange 100, distance 25 and angle 15
		// give 0.75 × 0.75 = 0.5625. At 60 degrees or more the score is 0 or below and never beats
		// the caller's starting value of 0.
		return ((maxRange - dist) / maxRange) * (1f - angle / 60f);
	}

	#region Remote Text

	/// <summary>
	/// Add some text to the unit's HUD as seen by everyone.
	/// </summary>

	public void AddHudText (string message, Color color, float duration, bool localized = false)
	{
		tno.Send("OnHT", Target.All, message, color, duration, localized);
	}

	[RFC]
	protected void OnHT (string msg, Color col, float dur, bool loc)
	{
		if (hudText != null)
		{
			if (loc) hudText.AddLocalized(msg, col, dur);
			else hudText.Add(msg, col, dur);
		}
	}
	#endregion

	/// <summary>
	/// Convenience retrieval function for base stats, 0 if not present.
	/// </summary>

	public int GetBaseStat (string statName)
	{
		int val = 0;

		for (int i = 0, imax = baseStats.Count; i < imax; ++i)
		{
			NamedInt s = baseStats[i];

			if (s.name == statName)
			{
				val = s.value;
				break;
			}
		}
		return val;
	}

	/// <summary>
	/// Convenience retrieval function for stats, optionally including temporary adjustments.
	/// </summary>

	public int GetStat (string statName, bool includeAdjustments = true)
	{
		if (statName == null) return 0;
		int val = 0;

		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt s = finalStats[i];

			if (s.name == statName)
			{
				val = s.value;
				break;
			}
		}

		// The total is the final value plus the first matching buff adjustment: final 10 and buff
		// -3 give 7.
		if (includeAdjustments)
		{
			for (int i = 0, imax = buffStats.Count; i < imax; ++i)
			{
				NamedInt s = buffStats[i];

				if (s.name == statName)
				{
					val += s.value;
					break;
				}
			}
		}
		return val;
	}

	/// <summary>
	/// Change a stat in the final list.
	/// </summary>

	public void SetStat (string statName, int value)
	{
		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt s = finalStats[i];

			if (s.name == statName)
			{
				if (value == 0)
				{
					finalStats.RemoveAt(i);
				}
				else s.value = value;
				return;
			}
		}
		// A zero value is never stored. Setting 0 removes the entry.
		if (value != 0) finalStats.Add(new NamedInt(statName, value));
	}

	/// <summary>
	/// Adjust one of the buff statistics.
	/// </summary>

	public void AdjustStat (string statName, int value)
	{
		if (value == 0) return;

		for (int i = 0, imax = buffStats.Count; i < imax; ++i)
		{
			NamedInt s = buffStats[i];

			if (s.name == statName)
			{
				s.value += value;

				if (this == MyPlayer.myShip && UIPlayerStats.instance != null)
				{
					UIPlayerStats.instance.Refresh();
				}
				return;
			}
		}
		buffStats.Add(new NamedInt(statName, value));

		if (this == MyPlayer.myShip && UIPlayerStats.instance != null)
		{
			UIPlayerStats.instance.Refresh();
		}
	}

	/// <summary>
	/// Adjust a static stat.
	/// </summary>

	public void AdjustBaseStat (string statName, int value)
	{
		for (int i = 0, imax = finalStats.Count; i < imax; ++i)
		{
			NamedInt s = finalStats[i];

			if (s.name == statName)
			{
				s.value += value;
				return;
			}
		}
		finalStats.Add(new NamedInt(statName, value));
	}

	#region Talents

	/// <summary>
	/// Convenience function for fetching talent values.
	/// </summary>

	public float GetTalentValue (string talentName, string fieldName)
	{
		return GameConfig.GetTalentValue(talentName, fieldName, GetStat(talentName), 0f);
	}

	/// <summary>
	/// Convenience function for fetching talent strength.
	/// </summary>

	public float GetTalentStrength (string talentName)
	{
		return GameConfig.GetTalentStrength(talentName, GetStat(talentName));
	}

	/// <summary>
	/// Convenience function for fetching talent strength.
	/// Unlike GetTalentStrength(string), this function returns 0 if the unit is of wrong specialization.
	/// </summary>

	public float GetTalentStrength (string talentName, int spec)
	{
		if (player != null && player.specialization == spec)
		{
			return GetTalentStrength(talentName);
		}
		return 0f;
	}

	/// <summary>
	/// Fetch all information about a buff stored in the talent tree node.
	/// </summary>

	public bool GetTalentData (string talentName, out float strength, out float duration)
	{
		strength = 0f;
		duration = 0f;

		// Ignore skill until one point is spent on it
		int rank = GetStat(talentName);
		if (rank == 0) return false;

		// Skills are listed in the data. If one is selected, its stats are known.
		DataNode node = GameConfig.GetTalent(talentName);
		if (node == null) return false;

		int max = node.Get<int>();
		if (max < 1) return false;

		DataNode strNode = node.GetChild("strength");
		if (strNode == null) return false;

		DataNode durNode = node.GetChild("duration");
		if (durNode == null) return false;

		Vector2 str = strNode.Get<Vector2>();
		Vector2 dur = durNode.Get<Vector2>();

		if (max < 2)
		{
			strength = str.x;
			duration = dur.x;
		}
		else
		{
			// Rank 1 uses the x values and rank max uses the y values. With max 5, rank 3 gives
			// lerp 0.5.
			float lerp = (float)(rank - 1) / (max - 1);

			strength = Mathf.Lerp(str.x, str.y, lerp);
			duration = Mathf.Lerp(dur.x, dur.y, lerp);
		}
		return true;
	}
	#endregion

	#region Buffs
	/// <summary>
	/// Add a buff. Buffs are meant to be added remotely through this function, to handle authority-related issues.
	/// </summary>

	public void AddBuff (string buffName, float duration) { AddBuff(buffName, 0f, duration); }

	/// <summary>
	/// Add a buff. Buffs are meant to be added remotely through this function, to handle authority-related issues.
	/// </summary>

	public void AddBuff (string buffName, float strength, float duration)
	{
		if (isMine)
		{
			OnAddBuff(buffName, strength, duration);
		}
		else
		{
			TNet.Player p = TNManager.GetPlayer(ownerID);
			if (p != null) tno.Send(22, p, buffName, strength, duration);
		}
	}

	/// <summary>
	/// Runs on the owner only, either directly or through RFC 22 from AddBuff. A negative duration
	/// gives expiration -1 (permanent). Otherwise it is server time plus the duration in ms, so 2.5
	/// s gives serverTime + 2500.
	/// </summary>
	[RFC(22)]
	protected void OnAddBuff (string buffName, float strength, float duration)
	{
		// Server time in milliseconds when the buff should expire
		long time = (duration < 0f) ? -1 :
			TNManager.serverTime + Mathf.RoundToInt(duration * 1000);

		for (int i = 0; i < mSyncdBuffs.size; ++i)
		{
			BuffEntry b = mSyncdBuffs[i];

			if (b.buffName == buffName)
			{
				// An existing entry is merged rather than duplicated. A permanent request makes it
				// permanent, a later expiration extends it, and strength only ever goes up.
				if (time < 0) // New time is infinite
				{
					if (b.expiration > 0) // Buff wasn't permanent, but now it is
					{
						b.expiration = time;
					}

					// Update the strength to be whichever one is higher
					b.strength = Mathf.Max(b.strength, strength);
					SyncBuffs();
				}
				else if (b.expiration >= 0 && time > b.expiration)
				{
					// Only timed entries are extended here. A permanent entry (negative
					// expiration) is never turned back into a timed one.
					b.expiration = time;
					b.strength = Mathf.Max(b.strength, strength);
					SyncBuffs();
				}
				else if (strength > b.strength)
				{
					b.strength = strength;
					SyncBuffs();
				}
				// A buff with a lower strength and lower expiration -- don't do anything
				return;
			}
		}

		BuffEntry be = new BuffEntry();
		be.buffName = buffName;
		be.expiration = time;
		be.strength = strength;
		mSyncdBuffs.Add(be);

		SyncBuffs();
	}

	/// <summary>
	/// Directly remove or expire a buff. Affects the remote instance.
	/// </summary>

	public void RemoveBuff (string buffName)
	{
		if (isMine)
		{
			OnRemoveBuff(buffName);
		}
		else
		{
			TNet.Player p = TNManager.GetPlayer(ownerID);
			if (p != null) tno.Send("OnRemoveBuff", p, buffName);
		}
	}

	[RFC]
	protected void OnRemoveBuff (string buffName)
	{
		for (int i = 0; i < mSyncdBuffs.size; ++i)
		{
			BuffEntry e = mSyncdBuffs[i];

			if (e.buffName == buffName)
			{
				// Expiration 0 is always in the past, so the sync below removes the buff.
				e.expiration = 0;
				SyncBuffs();
				break;
			}
		}
	}

	/// <summary>
	/// Force a buff sync.
	/// </summary>

	void SyncBuffs ()
	{
		UpdateBuffs();
		SendBuffs();
	}

	/// <summary>
	/// Send a list of buffs to all clients. Useful for resend.
	/// </summary>

	protected void SendBuffs ()
	{
		// Buffs are not sent while joining a channel.
		if (!TNManager.isJoiningChannel)
			tno.Send(23, Target.OthersSaved, mSyncdBuffs);
	}

	/// <summary>
	/// Update the list of current buffs.
	/// </summary>

	[RFC(23)]
	protected void SetBuffs (List<BuffEntry> buffs) { mSyncdBuffs = buffs; UpdateBuffs(); }

	[System.NonSerialized] List<BuffEntry> mSyncdBuffs = new List<BuffEntry>();

	/// <summary>
	/// Update the local instance's buff list.
	/// </summary>

	void UpdateBuffs ()
	{
		// Server milliseconds
		long time = TNManager.serverTime;

		// Each pass either keeps entry i and advances, or removes entry i without advancing, so
		// the list shrinks in place. The counter caps a single call at 100 passes whatever the
		// list holds.
		for (int i = 0, counter = 0; i < mSyncdBuffs.size && counter < 100; ++counter)
		{
			// Expiration is in server milliseconds. A negative value means permanent, and 0 (set
			// by OnRemoveBuff) is always in the past, so that entry is removed on this pass.
			// Remaining time becomes seconds: 2500 ms left gives 2.5.
			BuffEntry b = mSyncdBuffs[i];

			// Check to see if the buff hasn't expired
			if (b.expiration < 0 || b.expiration > time)
			{
				// Buff is still active -- try to find it
				Buff bf = GetComponent(b.buffName) as Buff;

				// Convert remaining time to seconds
				float remaining = (b.expiration < 0) ? -1f : 0.001f * (b.expiration - time);

				if (bf != null)
				{
					// An existing component keeps the larger of its own and the synced strength
					// and duration, so a resync never shortens or weakens a running buff.
					bf.Refresh(Mathf.Max(bf.strength, b.strength), Mathf.Max(bf.duration, remaining));
				}
				else
				{
					// The buff name doubles as the component type name. Only names that resolve to
					// a Buff subclass get a component added.
					System.Type t = System.Type.GetType(b.buffName);

					if (t != null && t != System.Type.Missing && t.IsSubclassOf(typeof(Buff)))
					{
						bf = gameObject.AddComponent(t) as Buff;
						if (bf != null)
						{
							bf.strength = b.strength;
							bf.duration = remaining;
							GameTools.PlaySound(GameAudio.instance.buff, 1f, Random.Range(0.8f, 1.2f), position);

							// Only increase the iterator if the buff is still valid
							++i;
							continue;
						}
					}
				}
				// Entries whose component could not be found or created still advance, so they
				// stay listed and are tried again on the next update.
				++i;
			}
			else
			{
				// Try to find and remove the buff
				System.Type t = System.Type.GetType(b.buffName);

				if (t != null && t != System.Type.Missing)
				{
					Buff bf = GetComponent(t) as Buff;
					if (bf)
					{
						bf.Deactivate();
						Destroy(bf);
					}
				}
				else if (isMine)
				{
					// Try to resend a list of buffs on continuous failed removal
					Invoke("SendBuffs", 3f);
				}

				// Remove the buff
				mSyncdBuffs.RemoveAt(i);
			}
		}
	}

	public void RemoveAllBuffs ()
	{
		if (isMine)
		{
			OnRMB1();
		}
		else
		{
			TNet.Player p = TNManager.GetPlayer(ownerID);
			if (p != null) tno.Send("OnRMB1", p);
		}
	}

	[RFC]
	protected void OnRMB1 ()
	{
		// Nothing is sent when the list is already empty. The empty list is saved for late
		// joiners, and then Buff components are destroyed on the other clients and here.
		if (mSyncdBuffs.size > 0)
		{
			mSyncdBuffs.Clear();
			tno.Send(23, Target.OthersSaved, mSyncdBuffs);

			tno.Send("OnRMB2", Target.Others);
			OnRMB2();
		}
	}

	[RFC]
	protected void OnRMB2 ()
	{
		Buff[] buffs = GetComponents<Buff>();
		foreach (Buff b in buffs) Destroy(b);
	}
	#endregion

	[ContextMenu("Set to Pirate")]
	protected void SetFac0 () { ChangeFaction(0); }

	[ContextMenu("Set to Valiant")]
	protected void SetFac1 () { ChangeFaction(1); }

	[ContextMenu("Set to Consulate")]
	protected void SetFac2 () { ChangeFaction(2); }

	[ContextMenu("Set to Sojourn")]
	protected void SetFac3 () { ChangeFaction(3); }

	[ContextMenu("Set to Exchange")]
	protected void SetFac4 () { ChangeFaction(4); }

	/// <summary>
	/// Call this function to set cooldown on the specified skill, propagating it to all clients.
	/// </summary>

	public void SetSkillCooldown (string skillName, float cooldown)
	{
		// Skills must have at least one second of cooldown. This prevents skill spam.
		cooldown = Mathf.Max(1f, cooldown);
		// Applied here first, then on the other clients. Each client rolls its own group spread.
		OnSetCD(skillName, cooldown);
		tno.Send("OnSetCD", Target.Others, skillName, cooldown);
	}

	/// <summary>
	/// Immediately update the cool down on all targets.
	/// </summary>

	[RFC]
	protected void OnSetCD (string skillName, float cooldown)
	{
		// Skips units that Unity has destroyed and units that are not active.
		if (this != null && isActive)
		{
			// Find the skills
			if (mSkillNode == null) mSkillNode = GameConfig.data.GetChild("Skills", true);

			// Global cool down always applies
			globalCooldown = Mathf.Max(globalCooldown, 1f);

			// Apply cool down to the specific skill
			SetCooldown(skillName, cooldown);

			// Find the skill to check its group
			DataNode skill = mSkillNode.GetChild(skillName);

			if (skill != null)
			{
				// Every skill in the same non-zero group gets its own random copy of the cooldown:
				// 0.9 to 1.1 times, or 0.35 to 0.45 times for SkillWater on a Support player. The
				// skill itself is in that group too, but SetCooldown keeps the longer of the two.
				int group = skill.GetChild<int>("group", 0);

				// Ungrouped skills don't affect others
				if (group != 0)
				{
					// Iterate through all the skills
					for (int i = 0; i < mSkillNode.children.size; ++i)
					{
						DataNode node = mSkillNode.children[i];
						int val = node.GetChild<int>("group");

						if (val == group)
						{
							// Water skills cool down faster for players of specialization 2
							if (player != null && node.name == "SkillWater" && player.specialization == (int)Specialization.Support)
							{
								SetCooldown(node.name, Random.Range(0.35f, 0.45f) * cooldown);
							}
							else
							{
								SetCooldown(node.name, Random.Range(0.9f, 1.1f) * cooldown);
							}
						}
					}
				}
			}
		}
	}

	void SetCooldown (string skillName, float cooldown)
	{
		// Locate an existing entry with a shorter cooldown
		for (int i = 0; i < mList.size; ++i)
		{
			CooldownEntry e = mList[i];

			// An existing entry is only ever lengthened. A shorter or equal cooldown for a listed
			// skill is ignored.
			if (e.skillName == skillName && e.cooldown < cooldown)
			{
				e.cooldown = cooldown;
				e.totalCooldown = cooldown;
				e.progress = 1f;
				return;
			}
			if (e.skillName == skillName) return;
		}

		// No entry -- add one
		CooldownEntry ent = new CooldownEntry();
		ent.skillName = skillName;
		ent.cooldown = cooldown;
		ent.totalCooldown = cooldown;
		ent.progress = 1f;
		mList.Add(ent);
	}

	/// <summary>
	/// Get the Cooldown on the specified skill, if active.
	/// </summary>

	public float GetSkillCooldown (string skillName)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			CooldownEntry e = mList[i];

			if (e.skillName == skillName)
			{
				return e.progress;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Update the skill cooldowns.
	/// </summary>

	void UpdateSkillCooldowns (float delta)
	{
		for (int i = 0; i < mList.size; )
		{
			CooldownEntry e = mList[i];
			e.cooldown -= delta;

			if (e.cooldown > 0f)
			{
				// progress falls from 1 to 0 as the cooldown runs out. GetSkillCooldown returns
				// this fraction, not seconds, and returns 0 once the entry is dropped.
				e.progress = e.cooldown / e.totalCooldown;
				++i;
			}
			else mList.RemoveAt(i);
		}
	}

	// Skill node
	[System.NonSerialized] DataNode mSkillNode = null;
}
