using Drararix;
using TNet;
using UnityEngine;

/// <summary>
/// A networked sailing ship unit with wind-affected movement, combat, loot and NPC creation.
/// </summary>

public class GameShip : Ship
{
	/// <summary>
	/// Ships join in OnEnable and leave in OnDisable, so only enabled ships are listed. Several
	/// loops still test entries with Unity's implicit bool.
	/// </summary>
	static public List<GameShip> list = new List<GameShip>();
	/// <summary>
	/// -1 means the layer has not been looked up yet. OnCollisionEnter resolves it once, and until
	/// then OnCollisionExit skips the terrain check.
	/// </summary>
	static protected int terrainLayer = -1;

	/// <summary>
	/// Keys are the angle in degrees (0..180) between the sailing direction and the wind direction.
	/// The default gives full effect at 0°, half at 90° and none at 180°.
	/// </summary>
	public AnimationCurve windEffectCurve = new AnimationCurve(new Keyframe(0f, 1f),
		new Keyframe(90f, 0.5f), new Keyframe(180f, 0f));

	public float rammingSize = 1f;
	public float clearance = -0.5f;
	public virtual float effectiveClearance { get { return clearance; } }
	public float radius = 1.5f;
	public GameObject[] collidersToDisable;
	public Animation deathAnimation;
	public GameObject sinkingEffect;

	[System.NonSerialized, HideInInspector]
	public Color hullColor0	= new Color32(097, 067, 047, 255);

	[System.NonSerialized, HideInInspector]
	public Color hullColor1 = new Color32(255, 178, 107, 255);

	[System.NonSerialized, HideInInspector]
	public Color sailColor0 = Color.white;

	[System.NonSerialized, HideInInspector]
	public Color sailColor1 = new Color(0.5f, 0f, 0f);

	[System.NonSerialized, HideInInspector]
	public Color pennantColor0 = new Color(1f, 0f, 0f);

	[System.NonSerialized, HideInInspector]
	public Color pennantColor1 = new Color(0.35f, 0f, 0f);

	[System.NonSerialized, HideInInspector]
	public Color pennantColor2 = Color.white;

	[System.NonSerialized, HideInInspector]
	public string symbolTex = "Squares";

	[System.NonSerialized, HideInInspector]
	public string pennantTex = "Triangle";

	public float zoomBonus = 0f;			// Bonus zoom to apply
	/// <summary>
	/// This is reset in Awake and filled on first read of windCurveMin.
	/// </summary>
	protected float mWindCurveMin = -1f;	// Minimum wind value on the wind curve

	/// <summary>
	/// Obstacle for the pathfinder unit.
	/// </summary>

	public PFObstacle obstacle;

	// Whether the asynchronous death sequence has been started
	protected bool mIsPlayingAnim = false;

	// Cached faction data
	protected DataNode mFactionData;

	// Whether the player has collided with some reef or rock that they can't move away from immediately
	protected bool mReefed = false;

	// How many collisions have been detected -- this is so that when the player runs into another player or NPC,
	// physics can stop them from sliding past each other. At the same time, while colliding with another ship,
	// you should not get blocked on rocks. So a counter is used here.

	protected int mCollisions = 0;

	// Wood used for repairing -- repair comes at zero extra cost
	protected int mRepairWood = 0;

	// Whether the ship has been initialized
	protected bool mInitDone = false;

	// Cached values to reduce GC allocations
	[System.NonSerialized] float mNextStatUpdate = 0f;
	/// <summary>
	/// These caches are refreshed by UpdateStats at most every 0.25 s. Read them through the
	/// properties so a stale value triggers a refresh.
	/// </summary>
	[System.NonSerialized] float mHull		= 0f;
	[System.NonSerialized] float mSails		= 0f;
	[System.NonSerialized] float mDamage	= 0f;
	[System.NonSerialized] float mSupport	= 0f;
	[System.NonSerialized] float mSpeed		= 0f;
	[System.NonSerialized] float mMobi		= 0f;
	[System.NonSerialized] float mTurning	= 0f;
	[System.NonSerialized] int	mBossTier	= 0;
	[System.NonSerialized] float mReefedTime = 0f;
	/// <summary>
	/// This is a network player id; 0 means the ship is nobody's nemesis.
	/// </summary>
	[System.NonSerialized] int mAdversary	= 0;
	[System.NonSerialized] float mAggroFactor = 1f;

	// Cached AI to avoid GC allocations
	[System.NonSerialized] AIShip mAI;

	// Time when the ship was last known to be docked
	[System.NonSerialized] public float lastDockedTime = 0f;

	// Whether the ship may update its visuals when docked
	[System.NonSerialized] bool mDryPaint = false;

	// Whether the ship is currently traveling to another zone
	bool mIsTraveling = false;

	// Whether the ship is allowed to travel to another zone
	[System.NonSerialized] bool mCanTravel = true;

	// Where the ship last hit the terrain, and the direction away from it
	[System.NonSerialized] public Vector3 collisionPoint;
	/// <summary>
	/// A flat unit vector from the reef contact toward the ship. It is zero when the collision
	/// reported no contact points.
	/// </summary>
	[System.NonSerialized] public Vector3 collisionDirection;

	// Multiplier applied to turning while not moving
	[System.NonSerialized] internal float stationaryTurningMultiplier = 1f;

	// Stat scaling provided by the ship type
	[System.NonSerialized] public float scaleDefense = 1f;
	/// <summary>
	/// These are set from ship type data in SetStats. For players they are capped there by
	/// challenge level.
	/// </summary>
	[System.NonSerialized] public float scaleOffense = 1f;
	[System.NonSerialized] public float scaleSupport = 1f;
	[System.NonSerialized] public float scaleMobility = 1f;
	[System.NonSerialized] public float scaleSpeed = 1f;

	#region General Functions

	/// <summary>
	/// Player controlling this ship, either directly or through its AI.
	/// </summary>

	public GamePlayer controllingPlayer { get { return (mAI != null) ? mAI.control : player; } }

	/// <summary>
	/// Number of NPC ships currently following this ship.
	/// </summary>

	public int followerCount
	{
		get
		{
			int count = 0;

			for (int i = 0; i < list.size; ++i)
			{
				GameShip gs = list[i];
				// Ships with faction 0 or with a player are never counted.
				if (gs == this || gs.factionID == 0 || gs.player != null) continue;
				if (gs.mAI != null && gs.mAI.followTarget == this) ++count;
			}
			return count;
		}
	}

	/// <summary>
	/// First non-hostile NPC ship following this ship, if any.
	/// </summary>

	public GameShip firstFollower
	{
		get
		{
			for (int i = 0; i < list.size; ++i)
			{
				GameShip gs = list[i];
				if (gs == this || gs.factionID == 0 || gs.player != null) continue;

				if (gs.mAI != null && gs.mAI.followTarget == this &&
					GameConfig.GetReaction(factionID, gs.factionID) != GameConfig.Reaction.Hostile)
					return gs;
			}
			return null;
		}
	}

	/// <summary>
	/// Count the active ships belonging to the specified faction.
	/// </summary>

	static public int CountFaction (int fid)
	{
		int count = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];
			if (gs && gs.factionID == fid && gs.isActive) ++count;
		}
		return count;
	}

	protected override float AdjustAwardedXP (GamePlayer receiver, float xp)
	{
		// The nemesis's own player earns tenfold XP: 40 becomes 400.
		if (receiver != null && receiver.netPlayer.id == mAdversary)
		{
			return xp * 10f;
		}
		return xp;
	}

	/// <summary>
	/// Update ship stats. This function is expensive so should not be called 
	/// too often, and certainly not on every frame.
	/// </summary>

	void UpdateStats ()
	{
		// The next refresh is scheduled 0.25 s ahead. Every stat getter below refreshes once that
		// time passes.
		mNextStatUpdate = Time.time + 0.25f;

		mHull		= GameTools.HullToHealth(GetStat(GameTools.statHull, true) * scaleDefense);
		mSails		= GameTools.HullToHealth(GetStat(GameTools.statSails, true) * scaleDefense);
		mDamage		= GetStat(GameTools.statDamage, true) * scaleOffense;
		mMobi		= GameTools.GetMobilityFactor(GetStat(GameTools.statMobility, true)) * scaleMobility;
		// Turning is capped at 30. Mobility 1 gives 22, and mobility 1.5 would give 33, which is
		// capped.
		mTurning	= Mathf.Min(30f, 22f * mMobi);
		mSpeed		= GameTools.GetMovementSpeed(GetStat(GameTools.statSpeed, true)) * scaleSpeed;

		if (HasBuff<BuffChainShot>())
		{
			// Chain shot leaves 65% of the speed.
			mSpeed *= 0.65f;
		}

		mSupport	= GetStat(GameTools.statDiplomacy, true) * scaleSupport;

		if (player != null)
		{
			if (player != null && player.Get<int>("spec") == (int)Specialization.Support)
			{
				// Strength is read as a percentage: 10 gives +10% support.
				float amt = (0.01f * GetTalentStrength("Sup3"));
				mSupport *= 1f + amt;
			}
		}
		else
		{
			// Integer math: challenge 7 gives 6×5/2 = 15, so support ×1.3. From challenge 12 the
			// value is 30, giving ×1.6. Challenge 0 gives -6, so ×0.88.
			float amt = (0.01f * Mathf.Min(30, 6 * (GameZone.challengeLevel - 2) / 2));
			mSupport *= 1f + amt * 2f;
		}

		// Update boss and adversary tiers
		mBossTier = GetStat("Boss", true);
		mAdversary = GetStat("Adversary", false);

		// Support skill
		if (player != null &&  player.Get<int>("spec") == (int)Specialization.Support)
		{
			float val = GetTalentStrength("Sup0");

			if (val != 0f)
			{
				float vis = sightRange;
				float fact = 0.0008f * val * GetStat(GameTools.statDiplomacy, true);
				// Sight range shrinks but stays at 10 or more. Range 40, strength 5 and diplomacy
				// 2000 give 8 off, so 32/40 = 0.8.
				mAggroFactor = Mathf.Max(vis - fact, 10f) / vis;
			}
			else
			{
				mAggroFactor = 1f;
			}
		}
		else
		{
			mAggroFactor = 1f;
		}
	}

	/// <summary>
	/// Get the minimum wind value (for cached double faster performance).
	/// </summary>

	float windCurveMin
	{
		get
		{
			// -1 marks "not computed yet". The scan starts at 1, so the cached minimum never
			// exceeds 1. A curve whose lowest key is exactly -1 is rescanned on every read.
			if (mWindCurveMin == -1f)
			{
				mWindCurveMin = 1f;

				for (int i = 0, imax = windEffectCurve.keys.Length; i < imax; ++i)
				{
					float val = windEffectCurve.keys[i].value;
					if (val < mWindCurveMin) mWindCurveMin = val;
				}
			}
			return mWindCurveMin;
		}
	}

	#endregion
	#region Inherited Properties

	public override string unitType { get { return "Ship"; } }
	public override string mapIcon { get { return "Blip"; } }
	public override Visibility mapVisibility { get { return Visibility.LineOfSight; } }
	public bool isReefed { get { return mReefed; } }
	public float lastReefedTime { get { return mReefedTime; } }
	public float angle { get { return Quaternion.LookRotation(flatForward).eulerAngles.y; } }
	public override bool playerControlled { get { return player != null || (mAI != null && mAI.control != null); } }
	public bool isCameraTarget { get { return ShipCameraTarget.target == this; } }

	protected override float activeBrakeTorque
	{
		get
		{
			float spd = Mathf.Abs(relativeMovementSpeed);
			// Braking, or docking out of combat, uses full brake torque; otherwise 40%.
			float d = (brake || (dockedTown != null && !isInCombat)) ? brakeTorque : brakeTorque * 0.4f;
			// The torque scales from 25% at rest to full at 0.25 relative speed. At 0.1 the scale
			// is 0.55.
			d *= 0.25f + 0.75f * Mathf.Clamp01(spd * 4f);
			return d;
		}
	}

	/// <summary>
	/// Maximum health on this ship.
	/// </summary>

	public override float maxHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mHull;
		}
	}

	/// <summary>
	/// Maximum sail health on this ship.
	/// </summary>

	public float maxSailHealth
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSails;
		}
	}

	/// <summary>
	/// Maximum damage on this ship.
	/// </summary>

	public override float maxDamage
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mDamage;
		}
	}

	/// <summary>
	/// How much support this ship provides.
	/// </summary>

	public override float maxSupport
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSupport;
		}
	}

	/// <summary>
	/// Maximum speed of this ship in units per second.
	/// </summary>

	public override float maximumSpeed
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mSpeed;
		}
	}

	/// <summary>
	/// Turning turn.
	/// </summary>

	public override float steeringWheelAngle
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mTurning;
		}
	}

	/// <summary>
	/// Turning multiplier for when this ship is turning when not moving.
	/// </summary>

	public override float stationaryTurning
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			// When docked, the stationary turning multiplier is ignored.
			return dockedTown != null ? mMobi : mMobi * stationaryTurningMultiplier;
		}
	}

	/// <summary>
	/// Ship's built-in mobility.
	/// </summary>

	public float mobility
	{
		get
		{
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mMobi;
		}
	}

	protected override bool freezeWheelRotationInReverse { get { return true; } }
	protected override bool flipTurningInReverse { get { return false; } }
	public override bool isBoss { get { return bossTier > 0; } }
	public int bossTier { get { if (mNextStatUpdate < Time.time) UpdateStats(); return mBossTier; } }
	public int adversary { get { if (mNextStatUpdate < Time.time) UpdateStats(); return mAdversary; } }

	public override float aggroFactor
	{
		get
		{
			// Ships without a player use the base value and skip the stat refresh.
			if (player == null) return base.aggroFactor;
			if (mNextStatUpdate < Time.time) UpdateStats();
			return mAggroFactor;
		}
	}

	/// <summary>
	/// Engine power is 25% at zero sails and full at full sails. Half sails give 62.5%.
	/// </summary>
	public override float effectiveEnginePower { get { return base.effectiveEnginePower * (0.25f + secondaryHealth * 0.75f); } }
	/// <summary>
	/// Steering is 50% at zero hull and full at full hull.
	/// </summary>
	public override float effectiveSteerPower { get { return base.effectiveSteerPower * (0.5f + this.health * 0.5f); } }

	/// <summary>
	/// Maximum speed of this ship taking the wind direction into consideration.
	/// </summary>

	public float maximumEffectiveSpeed
	{
		get
		{
			Vector3 windDir;
			float windSpeed;

			GameWind.GetAt(transform.position, out windDir, out windSpeed);

			// A small negative speed still counts as forward, so drift does not flip the wind
			// side.
			bool reverse = (relativeMovementSpeed < -0.1f);

			Vector3 dir = (reverse ? -flatForward : flatForward);
			float minCurveValue = windCurveMin;
			float val = Vector3.Angle(dir, windDir);
			float curveVal = windEffectCurve.Evaluate(val);

			// This rescales the curve value so the curve minimum maps to 0 and 1 maps to 1. With
			// the default curve the minimum is 0, so range equals the curve value.
			float range = (curveVal - minCurveValue) / (1f - minCurveValue);
			// Lerp clamps its t, so a wind speed times range above 1 gives maxSpeed. Beam wind
			// (90° → 0.5) at wind speed 1 gives the midpoint between minSpeed and maxSpeed.
			float speedMult = Mathf.Lerp(GameConfig.minSpeed, GameConfig.maxSpeed, windSpeed * range);

			if (mNextStatUpdate < Time.time) UpdateStats();
			// Going backwards gives 35% of the wind-adjusted speed.
			if (reverse) speedMult *= 0.35f;
			return maximumSpeed * speedMult;
		}
	}

	/// <summary>
	/// Current speed in velocity.
	/// </summary>

	protected override float relativeSpeed
	{
		get
		{
			float mySpeed = currentSpeed;
			// The +0.05 keeps a standing ship's value above zero, and the 0.9 means 1 is reached
			// only near 1.1× effective max. With max 10 and speed 5: (5.05 × 0.9) / 10 = 0.4545,
			// cubed gives 0.094. The sign follows the current speed.
			float spd = Mathf.Clamp01((Mathf.Abs(mySpeed) + 0.05f) * 0.9f / maximumEffectiveSpeed);
			spd = spd * spd * spd;
			return (mySpeed < 0f) ? -spd : spd;
		}
	}

	/// <summary>
	/// Whether the ship is currently active.
	/// </summary>

	public override bool isActive { get { return health > 0f && base.isActive; } }

	/// <summary>
	/// Returns the ship's associated AI unit, if any.
	/// </summary>

    public AIShip ai { get { return mAI; } }

	/// <summary>
	/// Control the AI if it's a bot.
	/// </summary>

	public override bool isMine { get { return (mAI == null) ? tno.isMine : mAI.isMine; } }

	/// <summary>
	/// Owner of the ship.
	/// </summary>

	public override int ownerID { get { return (mAI == null) ? tno.ownerID : mAI.ownerID; } }

	/// <summary>
	/// Experience value to be awarded by this unit.
	/// </summary>

	public override float experienceValue
	{
		get
		{
			float xp = base.experienceValue;
			// AI ships steered by a player are worth 1.5× XP.
			if (player == null && ai != null && ai.control != null) xp *= 1.5f;
			return xp;
		}
	}

	#endregion
	#region Initialization

	/// <summary>
	/// Find the specified game ship.
	/// </summary>

	static public GameShip Find (string name)
	{
		// The first enabled ship with a matching name wins.
		if (string.IsNullOrEmpty(name)) return null;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip u = list[i];
			if (u.name == name) return u;
		}
		return null;
	}

	/// <summary>
	/// Find the game ship associated with the specified player.
	/// </summary>

	static public GameShip Find (GamePlayer p)
	{
		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];
			// Passing null returns the first ship that has no player.
			if (gs.player == p) return gs;
			if (gs.ai != null && gs.ai.control == p) return gs;
		}
		return null;
	}

	/// <summary>
	/// Ensure we have a reference to the animation.
	/// </summary>

	protected override void Awake ()
	{
		base.Awake();
		// The wind minimum is rescanned on first use.
		mWindCurveMin = -1f;

		if (deathAnimation == null) deathAnimation = gameObject.GetComponentInChildren<Animation>();
		// Cloth is also removed when the network object is destroyed.
		tno.onDestroy += RemoveCloth;

		// A ship that arrives already inactive is removed by the host. On other clients it stays.
		if (!isActive && TNManager.isHosting)
		{
			DestroySelf();
		}
		else
		{
			DataNode factions = GameConfig.factions;
			
			if (factions == null || factions.children.size < 1)
			{
				Debug.LogError("No faction data available");
				DestroySelf();
				return;
			}

			// The first check starts at a random offset of up to 0.5 s, so ships spread their
			// checks out; it then repeats every 0.5 s.
			InvokeRepeating("DockedCheck", Random.Range(0f, 0.5f), 0.5f);
		}
	}

	/// <summary>
	/// Track when the ship was last docked, and apply purchased paints and dyes some time after leaving port.
	/// </summary>

	void DockedCheck ()
	{
		if (dockedTown != null)
		{
			// lastDockedTime is refreshed every 0.5 s while docked, so the 30 s wait below counts
			// from leaving port.
			lastDockedTime = Time.time;
			mDryPaint = true;
		}
		else if (MyPlayer.myShip != this) return;

		if (mDryPaint && lastDockedTime + 30f < Time.time)
		{
			mDryPaint = false;

			bool customized = false;
			DataNode nd = MyPlayer.equipment;

			// Check to see if we have a paint 0
			PlayerItem item = nd.GetChild<PlayerItem>("Paint0");

			if (item != null)
			{
				// Each purchase is written into the player's Custom node and removed from
				// equipment, so it persists after being used once.
				player.data.GetChild("Custom", true).SetChild("hull0", GetHullColor0(item.info));
				nd.RemoveChild("Paint0");
				customized = true;
			}

			// Check to see if we have a paint 1
			item = nd.GetChild<PlayerItem>("Paint1");

			if (item != null)
			{
				player.data.GetChild("Custom", true).SetChild("hull1", GetHullColor1(item.info));
				nd.RemoveChild("Paint1");
				customized = true;
			}

			// Check to see if we have a dye 0
			item = nd.GetChild<PlayerItem>("Dye0");

			if (item != null)
			{
				player.data.GetChild("Custom", true).SetChild("sail0", GetSailColor0(item.info));
				nd.RemoveChild("Dye0");
				customized = true;
			}

			// Check to see if we have a dye 1
			item = nd.GetChild<PlayerItem>("Dye1");

			if (item != null)
			{
				player.data.GetChild("Custom", true).SetChild("sail1", GetSailColor1(item.info));
				nd.RemoveChild("Dye1");
				customized = true;
			}

			// Check to see if we have a symbol
			item = nd.GetChild<PlayerItem>("Symbol");

			if (item != null)
			{
				player.data.GetChild("Custom", true).SetChild("symbol", item.info);
				nd.RemoveChild("Symbol");
				customized = true;
			}

			if (customized)
			{
				UpdateCustomColors();
				MyPlayer.saveNeeded = true;
				if (MyPlayer.onSync != null) MyPlayer.onSync();
			}
		}
	}

	/// <summary>
	/// Keep track of enabled instances for quick access.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		list.Add(this);
	}

	/// <summary>
	/// Remove this instance from the list.
	/// </summary>

	protected override void OnDisable ()
	{
		list.Remove(this);
		base.OnDisable();
	}

	/// <summary>
	/// Create the ship.
	/// </summary>

	protected override void OnStart ()
	{
		base.OnStart();
		// OnCreateShip may already have run Init, and the flag prevents a second run.
		if (!mInitDone) Init();

		if (MyPlayer.myShip == this)
		{
			if (MyPlayer.isObserver)
			{
				DestroySelf();
				return;
			}

			killCount = MyPlayer.carryOverKillPoints;
			// With a black flag in a zone below the player's level, captures count for faction 0.
			int attFaction = (GameZone.challengeLevel < MyPlayer.level && GetComponent<BuffBlackFlag>() != null) ? 0 : factionID;

			if (!GameZone.CanCaptureToOwn(attFaction))
			{
				UIStatusBar.Show(Localization.Format("Can't capture", Localization.Get("Fac" + attFaction)), 10f);
			}

			// High reputation provides backup
			int rank = MyPlayer.GetReputationRank(factionID);
			if (rank > 5) MyPlayer.carryOverFollowers = 2;

			// Faction 6 always gets backup
			bool isPirate = (MyPlayer.factionID == 6);
			if (isPirate) MyPlayer.carryOverFollowers = 2;

			// Dispense help unless the white flag is up
			if (MyPlayer.carryOverFollowers > 0 && GetComponent<BuffWhiteFlag>() == null && !GameZone.isContested)
			{
				// Only the host spawns the helpers.
				if (isPirate || MyPlayer.hasNearbyRegionUnderControl) tno.Send("OnSpawnHelp", Target.Host, attFaction, (byte)MyPlayer.carryOverFollowers);
			}

			// The carry-overs are reset so they apply to one spawn only.
			MyPlayer.carryOverFollowers = 0;
			MyPlayer.carryOverKillPoints = 0;

			UIProTip.Show(0);

			if (GameWorld.region != null && GameWorld.region.dominantPlayerFaction < 1)
			{
				UIProTip.Show(30);
			}

			if (!MyPlayer.Get<bool>("dec15"))
			{
				// Starter pack
				MyPlayer.Set("dec15", true);

				EquipStarterItem( GameConfig.GenerateRandomHull(0, 10) );
				EquipStarterItem( GameConfig.GenerateRandomSails(0, 10) );
				EquipStarterItem( GameConfig.GenerateRandomCannons(0, 10) );
				EquipStarterItem( GameConfig.GenerateRandomAmmo(0, 10) );
				EquipStarterItem( GameConfig.GenerateRandomCaptain(0, 10) );
				EquipStarterItem( GameConfig.GenerateRandomCrew(0, 10) );

				if (factionID == 3) EquipStarterItem(new PlayerItem()
				{
					icon = "Item - Diving Suit",
					name = Localization.Get("Diving Suit"),
					info = Localization.Get("Diving Suit Info"),
					quality = 10,
					type = "Tool",
					attachables = new string[] { "SkillDivingSuit" },
				});
				else if (factionID == 2) EquipStarterItem(new PlayerItem()
				{
					icon = "Item - Hook",
					name = Localization.Get("Grappling Hook"),
					info = Localization.Get("Grappling Hook Info"),
					quality = 10,
					type = "Tool",
					attachables = new string[] { "PickupItems" },
				});

				if (!GameConfig.alwaysAtWar)
				{
					PlayerItem itemWhiteFlag = new PlayerItem();
					itemWhiteFlag.name = Localization.Get("White Flag");
					itemWhiteFlag.type = "Flag";
					itemWhiteFlag.info = Localization.Get("White Flag Info");
					itemWhiteFlag.gold = 0;
					itemWhiteFlag.icon = "Item - White Flag";
					itemWhiteFlag.quality = 10;
					itemWhiteFlag.attachables = new string[] { "BuffWhiteFlag" };
					EquipStarterItem(itemWhiteFlag);
				}

				// Save the most recent changes
				MyPlayer.Sync();
				MyPlayer.Save(false);
			}
		}

		StartCoroutine(NemesisCheck());
	}

	/// <summary>
	/// Remove a nemesis ship that is no longer registered or whose player is gone.
	/// </summary>

	protected System.Collections.IEnumerator NemesisCheck ()
	{
		yield return new WaitForSeconds(5f);

		if (mAdversary != 0 && isMine)
		{
			// If for some reason this NPC isn't registered globally, disappear into thin air
			if (GameUnit.Find(name) != this)
			{
				// A primary of -1 is a full hull's worth as a fraction, so health clamps to 0 and
				// the ship dies.
				AdjustHP(-1f, 0f, null);
			}
			else
			{
				GamePlayer pl = GamePlayer.Find(mAdversary);

				// If the owner left, make the adversary disappear
				if (pl == null)
				{
					AdjustHP(-1f, 0f, null);
					yield break;
				}
			}
		}
	}

	/// <summary>
	/// Starter pack equipping function
	/// </summary>

	static void EquipStarterItem (PlayerItem item)
	{
		// Starter items carry no gold value.
		item.gold = 0;
		MyPlayer.EquipItem(item, null, true, false);
	}

	/// <summary>
	/// Spawn friendly ships to help the player.
	/// </summary>

	[TNet.RFC]
	protected void OnSpawnHelp (int factionID, byte count)
	{
		// Only player ships call for help. Every non-hostile listed ship, including this one,
		// counts toward the limit of 4.
		if (player == null) return;
		int existing = 0;

		for (int i = 0; i < list.size; ++i)
		{
			GameShip gs = list[i];

			if (gs != null && GameConfig.GetReaction(factionID, gs.factionID) != GameConfig.Reaction.Hostile)
			{
				++existing;
			}
		}

		if (existing < 4)
		{
			// With 2 existing ships both helpers spawn. With 3 only the first one spawns.
			++existing;
			Vector3 pos = mTrans.position;
			// Helpers appear 3.5 units to the right and to the left.
			Vector3 offset = mTrans.right * 3.5f;
			float angle = this.angle;

			int challenge = GameZone.challengeLevel;
			string shipType = ChooseRandomShip(challenge);
			Create(GameConfig.GenerateRandomName(null), shipType, factionID, pos + offset, angle, challenge, 1.25f,1f);
			
			if (existing < 4 && count > 1)
			{
				shipType = ChooseRandomShip(GameZone.challengeLevel);
				Create(GameConfig.GenerateRandomName(null), shipType, factionID, pos - offset, angle, challenge, 1.25f,1f);
			}
		}
	}

	/// <summary>
	/// Initialize the ship.
	/// </summary>

	public void Init ()
	{
		// The flag is set first, so OnStart will not run Init again.
		mInitDone = true;
		UpdateFactionColors();

		if (player != null)
		{
			player.AttachScripts();
			UpdateCustomColors();
		}
		else
		{
			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);

			hullColor0 = mFactionData.GetChild<Color>("hull0", GameConfig.defaultHull0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", GameConfig.defaultHull1);

			symbolTex = mFactionData.GetChild<string>("symbol", "Pirate");

			if (factionID == 0)
			{
				RandomGenerator rand = new RandomGenerator();
				// Seeding from the name means every client derives the same colors for the same
				// NPC, with no extra network data.
				rand.SetSeed((uint)RandomGenerator.Hash(name));

				// Each channel lies in 0.2..0.4.
				Color native = new Color(rand.value * 0.2f + 0.2f, rand.value * 0.2f + 0.2f, rand.value * 0.2f + 0.2f);

				if (rand.value < 0.5f)
				{
					hullColor0 = native;
					if (rand.value < 0.5f) hullColor1 *= rand.Range(0.75f, 1f);
				}
				else
				{
					hullColor0 = hullColor1;
					hullColor1 = native;
					if (rand.value < 0.5f) hullColor0 *= rand.Range(1.2f, 1f);
				}

				sailColor0 = native * 0.5f;

				// Only nemesis ships or bosses above tier 1 get a random symbol.
				bool hasFlag = (mAdversary != 0 || bossTier > 1);
				
				if (hasFlag)
				{
					string[] a = GameConfig.data.GetChild<string[]>("symbols");
					symbolTex = a[rand.Range(a.Length)];
				}
			}
		}

		UpdateStatsAndTalents();

		if (MyPlayer.myShip == this)
		{
			Effect.CreatePlayerEffects();
			if (MyPlayer.onSync != null) MyPlayer.onSync();
			if (MyPlayer.onStatsChanged != null) MyPlayer.onStatsChanged();
			if (MyPlayer.onSkillsChanged != null) MyPlayer.onSkillsChanged();
		}
	}

	/// <summary>
	/// Has to be called separately after factionID has been changed.
	/// </summary>

	public void UpdateFactionColors ()
	{
		DataNode factions = GameConfig.factions;
		int fID;

		// Quest may force the ship to always be a certain faction
		if (QuestSmuggle.IsActiveOn(this)) fID = 0;
		else fID = factionID;

		// A faction id out of range gives a gray and white pennant.
		mFactionData = (fID > -1 && fID < factions.children.size) ? factions.children[fID] : null;

		if (mFactionData == null || (!GameConfig.alwaysAtWar && this.HasBuff<BuffWhiteFlag>()))
		{
			pennantColor0 = Color.gray;
			pennantColor1 = Color.white;
			pennantColor2 = Color.white;
		}
		else
		{
			pennantColor0 = mFactionData.GetChild<Color>("pennant0", Color.white);
			pennantColor1 = mFactionData.GetChild<Color>("pennant1", Color.white);
			pennantColor2 = mFactionData.GetChild<Color>("pennant2", Color.white);
		}
	}

	/// <summary>
	/// Custom colors are stored on the player's data node
	/// </summary>

	public void UpdateCustomColors ()
	{
		// Later layers win: defaults, then faction, then the Custom node, then equipped items.
		if (player == null) return;

		hullColor0 = GameConfig.defaultHull0;
		hullColor1 = GameConfig.defaultHull1;

		DataNode factions = GameConfig.factions;
		mFactionData = (factionID > -1 && factionID < factions.children.size) ? factions.children[factionID] : null;

		if (mFactionData != null)
		{
			hullColor0 = mFactionData.GetChild<Color>("hull0", hullColor0);
			hullColor1 = mFactionData.GetChild<Color>("hull1", hullColor1);

			sailColor0 = mFactionData.GetChild<Color>("sail0", Color.white);
			sailColor1 = mFactionData.GetChild<Color>("sail1", Color.black);

			symbolTex = mFactionData.GetChild<string>("symbol", "Pirate");
		}

		// Colors stored on the player's custom data
		DataNode colorNode = player.data.GetChild("Custom", false);

		if (colorNode != null)
		{
			hullColor0 = colorNode.GetChild<Color>("hull0", hullColor0);
			hullColor1 = colorNode.GetChild<Color>("hull1", hullColor1);
			sailColor0 = colorNode.GetChild<Color>("sail0", sailColor0);
			sailColor1 = colorNode.GetChild<Color>("sail1", sailColor1);
			pennantTex = colorNode.GetChild<string>("pennant", pennantTex);
			symbolTex = colorNode.GetChild<string>("symbol", symbolTex);
		}

		// Colors from equipped items
		DataNode invNode = player.equipment;

		if (invNode != null)
		{
			PlayerItem item = invNode.GetChild<PlayerItem>("Paint0");
			if (item != null) hullColor0 = GetHullColor0(item.info);

			item = invNode.GetChild<PlayerItem>("Paint1");
			if (item != null) hullColor1 = GetHullColor1(item.info);

			item = invNode.GetChild<PlayerItem>("Dye0");
			if (item != null) sailColor0 = GetSailColor0(item.info);

			item = invNode.GetChild<PlayerItem>("Dye1");
			if (item != null) sailColor1 = GetSailColor1(item.info);

			item = invNode.GetChild<PlayerItem>("Symbol");
			if (item != null) symbolTex = item.info;
		}
	}

	static Color GetHullColor0 (string text)
	{
		Color c = NGUIText.ParseColor(text);
		// Channels map into 0.1..0.4, so white gives 0.4 and black gives 0.1.
		c.r = 0.1f + c.r * 0.3f;
		c.g = 0.1f + c.g * 0.3f;
		c.b = 0.1f + c.b * 0.3f;
		return c;
	}

	static Color GetHullColor1 (string text)
	{
		Color c = NGUIText.ParseColor(text);

		// Channels map into 0.3..1.0.
		c.r = 0.3f + c.r * 0.7f;
		c.g = 0.3f + c.g * 0.7f;
		c.b = 0.3f + c.b * 0.7f;
		return c;
	}

	static Color GetSailColor0 (string text)
	{
		return NGUIText.ParseColor(text);
	}

	static Color GetSailColor1 (string text)
	{
		return NGUIText.ParseColor(text);
	}

	/// <summary>
	/// Notification sent when the ship's faction is changed.
	/// </summary>

	protected override void OnFactionChanged ()
	{
		UpdateFactionColors();
	}

	/// <summary>
	/// Whether this unit can be repaired.
	/// </summary>

	public override bool CanBeRepairedBy (GameUnit unit)
	{
		// The implicit bool also rejects destroyed Unity objects.
		if (!this || !unit) return false;
		if (enemiesNearby || isInCombat) return false;

		if (unit == this)
		{
			// Bosses above tier 1 and nemesis ships never self-repair.
			if (bossTier > 1 || adversary != 0) return false;
			if (secondaryHealth < 1f) return true;

			if (health < 1f)
			{
				// NPCs can always repair
				if (player == null) return true;

				// Repairs are allowed while docked in a non-hostile town
				if (dockedTown != null && GameConfig.GetReaction(dockedTown, this) != GameConfig.Reaction.Hostile) return true;

				if (MyPlayer.myShip == this)
				{
					int woodNeeded = 1;
					PlayerItem hull = MyPlayer.equipment.GetChild<PlayerItem>("Hull");
					// Hull gold 30000 needs 16 wood. Anything from 118000 gold upward needs the
					// cap of 60.
					if (hull != null) woodNeeded = Mathf.Min(60, 1 + hull.gold / 2000);

					if (mRepairWood > 0 || MyPlayer.GetResource("wood") >= woodNeeded)
					{
						// Self-repair
						return true;
					}
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Ship is undergoing repairs.
	/// </summary>

	public override void RepairTick (GameUnit source)
	{
		float max = maxHealth;

		// Repair amount per tick, relative to the maximum health
		float repair = Mathf.Lerp(16f, 0.08f * max, 0.5f) / max;

		if (dockedTown != null && GameConfig.GetReaction(this, dockedTown) != GameConfig.Reaction.Hostile)
		{
			// Free repairs while in the non-hostile town
			AdjustHP(repair, 0.08f);
			return;
		}

		if (health < 1f)
		{
			// At sea self-repair is slower if sailing in deeper water
			float depth = GameTools.SampleHeight(position);
			// Deeper water slows self-repair. Depth -1.5 or shallower keeps the full rate, depth
			// -3 gives 75%, and depth -4.5 or deeper gives 50%, because Lerp clamps its t to 0..1.
			repair = Mathf.Lerp(repair, repair * 0.5f, ( -(depth + 1.5f) / 3f));

			if (source != this || player == null)
			{
				// No resource requirements when not done by the player
				AdjustHP(repair, 0.08f);
				return;
			}
			else if (MyPlayer.myShip == this)
			{
				SkillRepair sr = GetComponent<SkillRepair>();
				int val = (sr == null) ? 0 : sr.requiredResources[0].value;

				if (mRepairWood > 0 || val == 0 || MyPlayer.ModifyResource("wood", -val) >= 0)
				{
					AdjustHP(repair, 0.08f, source);
					if (HasBuff<BuffFog>()) Steamworks.UnlockAchievement("Fog Repair");

					// Wood is paid only on a tick that finds no credit, and that tick leaves one
					// credit behind. The next tick spends the credit for free, so self-repair
					// charges wood every second tick.
					if (mRepairWood > 0) --mRepairWood;
					else mRepairWood = 1;
					return;
				}
				else
				{
					source.hudText.Add(Localization.Format("Need resource", GameTools.GetResourceSymbol("wood")), Color.yellow, 0f);
				}
			}
		}
		// Sails still recover 8% on any tick that reaches here.
		AdjustHP(0f, 0.08f, source);
	}

	/// <summary>
	/// Stop the forward movement input and hold the brake for a moment.
	/// </summary>

	public override void ForceBrake ()
	{
		mMove.y = 0f;
		mBrakeRelease = Time.time + 1f;
	}

	#endregion
	#region Input and Sounds

	/// <summary>
	/// Update the move axes depending on the movement mode.
	/// </summary>

	protected override void UpdateMoveAxes ()
	{
		if (!MouseControl.isActive && !UILoadingScreen.isVisible && MyPlayer.ship == this)
		{
			Vector3 axes = Drararix.InputManager.moveAxis;

			mMove.x = axes.x;
			brake = Drararix.InputManager.brake;

			if (brake) UIProTip.Hide(1, true);

			bool stop = brake;
			if (stop) axes.y = 0f;
			bool movingForward = (Mathf.Abs(axes.y) > 0.1f);

			// Slow down if docked
			if (!movingForward && dockedTown != null && !isInCombat) stop = true;

			if (movingForward)
			{
				// Unscaled time keeps throttle response independent of Time.timeScale.
				mMove.y = Mathf.Clamp(mMove.y + axes.y * Time.unscaledDeltaTime, -1f, 1f);
			}
			else if (mMove.y < 0f)
			{
				// Reverse throttle decays to zero when there is no input.
				stop = true;
			}

			// Don't steer while interacting with UI
			if (UIWindow.current == null && Drararix.InputManager.leftThumb.magnitude > 0.1f)
			{
				Vector3 pt = position;
				// The steering target is 10 units from the ship in the stick's direction on the
				// world XZ plane.
				pt.x += Drararix.InputManager.leftThumb.x * 10f;
				pt.z += Drararix.InputManager.leftThumb.y * 10f;
				SteerTowards(pt);
			}

			if (stop)
			{
				// Throttle moves toward zero at 1 per second and stops at zero.
				if (mMove.y < 0f) mMove.y = Mathf.Min(mMove.y + Time.unscaledDeltaTime, 0f);
				else mMove.y = Mathf.Max(mMove.y - Time.unscaledDeltaTime, 0f);
			}
		}
	}

	/// <summary>
	/// Update wheel emitters.
	/// </summary>

	protected override void UpdateWheelEmitters ()
	{
		float speed = 1f - Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed * 2f));
		speed *= speed; // Y = X^2
		// This eases out: relative speed 0.25 gives x 0.5 and a result of 0.75.
		speed = 1f - speed;

		mAlpha = Mathf.Lerp(mAlpha, speed, Time.deltaTime * 3);

		// Update all effect emitters
		UpdateEmitters(isActive, mAlpha);

		// Update all wheel emitters
		if (mWheels != null)
		{
			for (int i = 0; i < mWheels.Length; ++i)
			{
				// Wheels get the raw value, not the smoothed alpha.
				mWheels[i].UpdateEmitter(speed, isActive);
			}
		}
	}

	/// <summary>
	/// Update emitters.
	/// </summary>

	protected override void UpdateEmitters (bool enable, float alpha)
	{
		if (dustEmitters != null)
		{
			for (int i = 0; i < dustEmitters.Length; ++i)
			{
				ParticleSystem ps = dustEmitters[i];

				if (enable)
				{
					Color c = mEmitterColors[i];
					c.a *= alpha;
					ps.startColor = c;
					ps.enableEmission = isActive;
				}
				else
				{
					ps.enableEmission = false;
				}
			}
		}
	}

	/// <summary>
	/// Sound that the ship will play when moving.
	/// </summary>

	protected override void UpdateEngineSound ()
	{
		if (engineSound != null)
		{
			float delta = Time.deltaTime * 3f;
			float x = Mathf.Abs(relativeMovementSpeed);
			// Volume eases toward relative speed times the max volume, and to silence when
			// inactive.
			engineSound.volume = Mathf.Lerp(engineSound.volume, isActive ? (x * mMaxVolume) : 0f, delta);

			if (!engineSound.isPlaying)
			{
				engineSound.Play();
				engineSound.loop = true;
			}
		}
	}

	#endregion
	#region Physics

	/// <summary>
	/// Process physics on the ship.
	/// </summary>

	protected override void OnFixedUpdate ()
	{
		base.OnFixedUpdate();

		// If the ship has sunk below the surface or flipped over, level it out and blow it up
		if (!mIsTraveling && isActive && isMine)
		{
			// A ship below -0.5 height, or tilted past 90° so its up vector points down, is
			// levelled and then exploded.
			if (mTrans.position.y < -0.5f || Vector3.Dot(Vector3.up, mTrans.rotation * Vector3.up) < 0f)
			{
				// The ship is placed upright at the surface before Explode, so the death sequence
				// starts from a level pose.
				Vector3 pos = mTrans.position;
				pos.y = 0f;
				mTrans.position = pos;

				Vector3 fw = (mTrans.rotation * Vector3.forward);
				fw.y = 0f;
				fw.Normalize();
				mTrans.rotation = Quaternion.LookRotation(fw);

				// Destroy the ship with explosions and a lengthy death animation
				Explode();
			}
			else
			{
				// Zone travel is checked only while the ship is afloat and upright.
				TravelCheck();
			}
		}

		// Drag curve based on flat speed
		float f = Mathf.Clamp(relativeMovementSpeed, -1f, 1f);
		// The curve is sampled at 0 at full forward, 0.5 at rest and 1 at full reverse.
		f = velocityDragCurve.Evaluate(1f - (f * 0.5f + 0.5f));

		// Additional drag to slow down destroyed units
		if (!isActive) f += destroyedVelDrag;
		mRb.drag = Mathf.Max(0.05f, f);
		mRb.angularDrag = isActive ? 0.05f : Mathf.Max(0.05f, destroyedAngDrag);
	}

	/// <summary>
	/// Check to see if we should be traveling into a new zone.
	/// </summary>

	protected void TravelCheck ()
	{
		if (!mCanTravel) return;

		Vector3 myPos = mTrans.position;

		// Out of bounds check
		if (myPos.x < -128.5f || myPos.x > 128.5f ||
			myPos.z < -128.5f || myPos.z > 128.5f)
		{
			// Get the current zone
			ZoneData me = GameWorld.region;
			if (me == null) return;

			if (MyPlayer.ship == this)
			{
				UIStatusBar.ShowLocalized("Leaving area", 0.25f);
			}

			// Leaving through the +X edge
			if (myPos.x > 135f)
			{
				// Only players can go between zones
				if (player == null)
				{
					// NPC ships that sail past the edge lose their whole hull instead of crossing.
					AdjustHP(-1f, 0f, null);
					return;
				}

				ZoneData next = GameWorld.GetZone(me.x + 1, me.y);
				// && binds tighter than ||. A missing zone, or a blocked zone without a town,
				// stops the crossing and the ship stays where it is.
				if (next == null || next.isBlocked && next.townCount == 0) return;

				mIsTraveling = true;
				// Arrival at ±127 lies inside the ±128.5 warning band, so the new zone does not
				// start another crossing at once.
				myPos.x = -127f;
				// Only one travel request is made per ship instance, and nothing in this class
				// sets this flag back to true.
				mCanTravel = false;
				// The last argument is 0 for +X, 3 for +Z, 2 for -X and 1 for -Z.
				MyPlayer.TravelTo(next.id, myPos, angle, 0);
			}
			// Leaving through the +Z edge
			else if (myPos.z > 135f)
			{
				// Only players can go between zones
				if (player == null)
				{
					AdjustHP(-1f, 0f, null);
					return;
				}

				ZoneData next = GameWorld.GetZone(me.x, me.y + 1);
				if (next == null || next.isBlocked && next.townCount == 0) return;

				mIsTraveling = true;
				myPos.z = -127f;
				mCanTravel = false;
				MyPlayer.TravelTo(next.id, myPos, angle, 3);
			}
			// Leaving through the -X edge
			else if (myPos.x < -135f)
			{
				// Only players can go between zones
				if (player == null)
				{
					AdjustHP(-1f, 0f, null);
					return;
				}

				ZoneData next = GameWorld.GetZone(me.x - 1, me.y);
				if (next == null || next.isBlocked && next.townCount == 0) return;

				mIsTraveling = true;
				myPos.x = 127f;
				mCanTravel = false;
				MyPlayer.TravelTo(next.id, myPos, angle, 2);
			}
			// Leaving through the -Z edge
			else if (myPos.z < -135f)
			{
				// Only players can go between zones
				if (player == null)
				{
					AdjustHP(-1f, 0f, null);
					return;
				}

				ZoneData next = GameWorld.GetZone(me.x, me.y - 1);
				if (next == null || next.isBlocked && next.townCount == 0) return;

				mIsTraveling = true;
				myPos.z = 127f;
				mCanTravel = false;
				MyPlayer.TravelTo(next.id, myPos, angle, 1);
			}
		}
	}

	/// <summary>
	/// Ship is synchronized at a fixed frequency in its FixedUpdate.
	/// </summary>

	protected override void SyncNow ()
	{
		if (isActive)
		{
			Vector3 pos = mTrans.position;
			Vector3 vel = mRb.velocity;
			float yaw = mTrans.rotation.eulerAngles.y;
			// Only X, Z and yaw are sent. Height, pitch and roll stay with each client's own
			// physics.
			tno.Send(16, Target.OthersSaved, pos.x, pos.z, yaw, vel, brake);
		}
	}

	/// <summary>
	/// Apply the synchronized position, rotation and velocity.
	/// </summary>

	[TNet.RFC(16)]
	protected void OnSyncShip (float x, float z, float angle, Vector3 vel, bool br)
	{
		Vector3 pos = new Vector3(x, mTrans.position.y, z);
		Vector3 euler = mTrans.rotation.eulerAngles;
		euler.y = angle;
		brake = br;
		MoveLocal(pos, Quaternion.Euler(euler), vel);
		// Pennant colors are recomputed on every received sync, so a remote ship's white flag or
		// faction shows without a separate message.
		UpdateFactionColors();
	}

	/// <summary>
	/// Ship has been hit by a projectile.
	/// </summary>

	protected void OnTriggerEnter (Collider col)
	{
		Projectile proj = col.GetComponent<Projectile>();

		// hitCount 0 means the projectile has not struck sails yet. It is bumped below, so one
		// projectile damages sails only once. Zero-damage projectiles are ignored.
		if (proj != null && proj.hitCount == 0 && proj.damage != 0f)
		{
			GameConfig.Reaction reac = (proj.source != null) ? GameConfig.GetReaction(proj.source, this) : GameConfig.GetReaction(proj.factionID, factionID);

			if (reac == GameConfig.Reaction.Hostile)
			{
				float max = maxSailHealth;

				if (isMine && max > 0f)
				{
					float dmg = proj.damage;

					// Shredding shots may slow the ship down with a chain shot effect
					if (proj.type == Projectile.Type.Shredding)
					{
						if (Random.value < 0.15f) GetBuff<BuffChainShot>(true).Refresh(1f, 6f);
					}
					else
					{
						dmg *= 0.35f;
					}

					AdjustHP(0f, -dmg / max);
                }

				// Sails soak up the projectile before it reaches the hull. Full sails leave the
				// projectile no damage, and half sails let 50% through. The drag floor below also
				// grows with sail health, up to 4 at full sails.
				proj.damage *= (1f - secondaryHealth);

				float dragThreshold = secondaryHealth * 4f;
				if (proj.cachedRB.drag < dragThreshold) proj.cachedRB.drag = dragThreshold;
				++proj.hitCount;
			}
		}
	}

	/// <summary>
	/// Ship has been hit by something.
	/// </summary>

	protected virtual void OnCollisionEnter (Collision col)
	{
		if (isActive)
		{
			Rigidbody attachedRigidbody = col.rigidbody;
            Projectile proj = (attachedRigidbody != null) ? attachedRigidbody.GetComponent<Projectile>() : null;

			// Projectiles are handled by the trigger
			if (proj != null) return;

			// This velocity will be the object's velocity before collision
			Vector3 vel = col.relativeVelocity;
            vel.y = 0f;
            float mag = vel.magnitude;

            if (MyPlayer.ship == this) InputManager.Vibrate(mag * 0.15f);
			int layer = col.gameObject.layer;

			// Track whether the terrain is being collided with so that it can be avoided
			if (terrainLayer == -1) terrainLayer = LayerMask.NameToLayer("Terrain");

			if (layer == terrainLayer)
			{
				mReefed = true;
				mReefedTime = Time.time;

				if (col.contacts.Length > 0)
				{
					collisionPoint = col.contacts[0].point;
					collisionDirection = (mTrans.position - collisionPoint);
					collisionDirection.y = 0f;
					collisionDirection.Normalize();
				}
				else
				{
					collisionDirection = Vector3.zero;
				}
			}
			else
			{
				GameShip gs = col.gameObject.GetComponentInParent<GameShip>();

				if (gs != null)
				{
					// Track ship to ship collisions. They are handled differently:
					// Ship to ship -- if you can't slide past the target, you have to stop. This is so that ships don't get stuck in each other.
					if (++mCollisions == 1)
					{
						mRb.constraints |= RigidbodyConstraints.FreezePositionY;
					}

					// If any of them is a player's ship, and there is an actual force to the collision, then register it
					if (isMine && (player != null || gs.player != null))
					{
						if (GameAudio.instance != null)
						{
							GameTools.PlaySound(GameAudio.instance.hitShip, 1f, 1f, transform.position);
						}

						if (gs.isActive && GameConfig.GetReaction(this, gs) == GameConfig.Reaction.Hostile)
						{
							// In a contested zone, a white flag on either ship cancels ram damage.
							if (!GameZone.isContested || (!HasBuff<BuffWhiteFlag>() && !gs.HasBuff<BuffWhiteFlag>()))
							{
								// Ram damage scales with the relative ramming size
								float relative = gs.rammingSize / rammingSize;
								// Speed 5 at relative size 2 gives 0.35 (the cap). Speed 2 at
								// equal size gives 0.07, which is below the 0.1 threshold, so
								// equal ships need more than about 2.86 units/s to hurt each
								// other.
								float damage = (vel.magnitude * 0.035f * relative);
								float max = 0.35f;
								if (damage > max) damage = max;

								if (damage > 0.1f)
								{
									if (player == null && isBoss) damage *= 0.75f;
									else if (player != null && player.Get<int>("spec") == (int)Specialization.Defense) damage = Mathf.Lerp(damage, 0f, 0.03f * GetTalentStrength("Def2"));
									if (damage != 0f) AdjustHP(-damage, 0f);
								}
							}
						}
					}
					// Ship contacts return here and never reach the reef damage below.
					return;
				}
			}

			// If this object is the ship that we control, compare the velocity values and if large enough, apply damage
			if (isMine)
			{
				// Damage is only applied when the impact is strong enough
				float damage = (vel.magnitude * 0.05f);
				float max = 0.35f;
				if (damage > max) damage = max;

				if (damage > 0.1f)
				{
					ForceBrake();
					Sync();
					GameTools.PlaySound(GameAudio.instance.hitReef, 1f, 1f, transform.position);

					// Only ships with a player, or AI ships steered by a player, take reef damage.
					if (player != null || mAI.control != null)
					{
						AdjustHP(-damage, 0f);
					}
				}
				else if (MyPlayer.ship == this)
				{
					UIProTip.Show(1);
				}
			}
		}
		else mReefed = false;
	}

	/// <summary>
	/// This function helps decrement collisions so that the ship is not stuck unable to move.
	/// </summary>

	protected void OnCollisionExit (Collision col)
	{
		if (col.gameObject.GetComponentInParent<GameShip>() != null)
		{
			// Disable movement restriction
			if (--mCollisions < 1)
			{
				mCollisions = 0;
				mRb.constraints &= ~(RigidbodyConstraints.FreezePositionY);
				if (!mRb.isKinematic)
				{
					mRb.angularVelocity = Vector3.zero;
					LimitVelocity();
				}
				return;
			}
		}

		// Ship contacts return above, so this line only sees non-ship exits.
		if (terrainLayer != -1 && col.gameObject.layer == terrainLayer) mReefed = false;
	}

	/// <summary>
	/// Limit the sideways velocity so that colliding ships don't slide past each other,
	/// and remove any vertical velocity.
	/// </summary>

	void LimitVelocity ()
	{
		if (!mRb.isKinematic)
		{
			Vector3 fw = mTrans.forward;
			fw.y = 0f;
			Quaternion rot = Quaternion.LookRotation(fw);
			// The ship's flat heading gives the local frame. Sideways speed is clamped to ±0.5 and
			// vertical speed removed, so local (2, 1, 6) becomes (0.5, 0, 6).
			Vector3 vel = Quaternion.Inverse(rot) * mRb.velocity;
			vel.x = Mathf.Clamp(vel.x, -0.5f, 0.5f);
            vel.y = 0f;
            mRb.velocity = (rot * vel);
		}
	}

	/// <summary>
	/// Apply the wind tilt, reef push-back and stopping drag, then run the physics update and sync.
	/// </summary>

	protected override void FixedUpdate ()
	{
		bool active = isActive;

		Vector3 wind;
		float windSpeed;
		GameWind.GetAt(mTrans.position, out wind, out windSpeed);

		if (active)
		{
			AdvanceTime(Time.deltaTime);

			if (isReefed)
			{
				// ForceMode.Force scaled by mass gives an 8 units/s² push along the direction from
				// the reef contact to the ship.
				mRb.AddForce(collisionDirection * mRb.mass * 8f, ForceMode.Force);
			}
			else
			{
				Vector3 c = mCenter + new Vector3(windTiltStrength * 0.015f * Mathf.Sin(mTime0), 0f,
					windTiltStrength * 0.1f * Mathf.Sin(mTime1));

				c += mTrans.InverseTransformDirection(wind) * (windSpeed * windTiltStrength * 0.03f);

				centerOfMass.localPosition = c;
				mRb.centerOfMass = c;

				// To make boats come to a more natural stop, boats coming to a full stop should slow down toward the end
				// Only do this when not giving any forward input -- the player might be turning the boat
				if (Mathf.Abs(mMove.y) < 0.15f)
				{
					float spd = Mathf.Abs(relativeMovementSpeed);

					if (spd < 0.25f)
					{
						Vector3 v = mRb.velocity;
						// Below 25% relative speed with no throttle, XZ velocity is scaled each
						// fixed step by 0.95 at rest up to 1. At 0.1 the factor is 0.97.
						spd = Mathf.Lerp(0.95f, 1f, spd / 0.25f);
						v.x *= spd;
						v.z *= spd;
						mRb.velocity = v;
					}
				}
			}
		}

		if (!mRb.isKinematic)
		{
			// If the ship is colliding with something, it should not be able to slide past.
			if (mCollisions > 0) LimitVelocity();

			// Set the ship's physics parameters
			OnFixedUpdate();
		}

		// Sync now if not synchronized recently
		if (active && mNextSync < Time.time) Sync();
	}

	#endregion
	#region HP Management

	/// <summary>
	/// Adjust the unit's damage value.
	/// </summary>

	public override void AdjustHP (float primary, float secondary = 0f, GameUnit source = null, float threshold = 1f)
	{
		if (primary < 0f || secondary < 0f)
		{
			// Undiscovered quest units of non-pirate factions can't be damaged unless enemies are nearby
			if (factionID != 0 && !enemiesNearby && isUndiscoveredQuestUnit) return;
		}

		// Secondary is relative because it's health percentage, while primary is in absolute HP
		float dmg = (primary * maxHealth) + (secondary * maxSailHealth);

		// Nothing to change
		if (dmg == 0f) return;

		// Heals pass through here as well, so the recorded value can be positive.
		if (source != null && source.player != null) source.player.RecordDamage(dmg);

		if (isMine)
		{
			// Only the owner changes health. Other clients forward the change over RFC 21, and if
			// the owner is no longer found the change is dropped.
			AdjustRFC(primary, secondary, (source != null) ? source.tno.uid : 0, threshold);
		}
		else
		{
			TNet.Player ply = TNManager.GetPlayer(ownerID);
			if (ply != null) tno.Send(21, ply, primary, secondary, (source != null) ? source.tno.uid : 0, threshold);
		}
	}

	/// <summary>
	/// Show the damage helper text above the unit.
	/// </summary>

	protected override void ShowDamage (float primary, float secondary)
	{
		if (hudText == null) return;
		
		// Show the damage above the ship
		float dmg = (primary * maxHealth) + (secondary * maxSailHealth);

		if (dmg < 0f)
		{
			if (primary < -0.5f)
				hudText.Add("* " + Mathf.RoundToInt(dmg) + " *", Color.red, 1f);
			else hudText.Add(dmg, Color.red, 0f);
		}
	}

	/// <summary>
	/// Helper function that places the unit in combat.
	/// </summary>

	protected override void PlaceInCombat () { if (!isReefed || enemiesNearby) isInCombat = true; }

	/// <summary>
	/// Whether this unit can currently be attacked (by player or by AI).
	/// </summary>

	public override bool canBeAttacked
	{
		get
		{
			if (!this) return false;

			if (player != null)
			{
				if (HasBuff<BuffInvulnerable>()) return false;
				if (HasBuff<BuffWhiteFlag>() && GameZone.isContested) return false;
				return true;
			}

			if (mAdversary != 0)
			{
				// Adversaries can only be attacked once discovered by the player
				return discoveredByPlayer;
			}

			return (!isUndiscoveredQuestUnit || isPlayerClose);
		}
	}

	/// <summary>
	/// Actual code for changing the health.
	/// </summary>

	protected override void OnAdjustHP (float primary, float secondary)
	{
		// Ignore attempts to damage the unit when it's not attackable currently
		if (!canBeAttacked)
		{
			// Damage is not allowed
			if (primary < 0f) primary = 0f;
			// Only damage is zeroed on an unattackable ship; heals still apply.
			if (secondary < 0f) secondary = 0f;
		}

		// Don't do anything if it's already dead
		if (health > 0f)
		{
			// How much health and sail health we did have
			float curHealth = this.health;
			float curSails = this.secondaryHealth;

			// Calculate the new HP values
			float newHealth = Mathf.Clamp01(curHealth + primary);
			// Both values stay within 0..1, so overkill and overheal are clipped.
			float newSails = Mathf.Clamp01(curSails + secondary);

			// Apply the damage
			if ((curHealth != newHealth) || (curSails != newSails))
			{
				OnSetHP(newHealth, newSails);

				// Sync the values
				tno.Send(17, Target.OthersSaved, health, secondaryHealth);

				if (newHealth < 0.25f && MyPlayer.myShip == this)
				{
					// Under 25% HP
					UIProTip.Show(25);
				}

				// Announce its death
				if (health == 0f)
				{
					if (factionID == 0 &&
						isPlayerClose &&
						player == null &&
						GameZone.challengeLevel > 12 &&
						isBoss)
					{
						Steamworks.UnlockAchievement("Ch13");
					}

					AwardXP();
					if (onKill != null) onKill(this);
					Explode();
				}
			}
		}
	}

	/// <summary>
	/// Notification sent to the killer.
	/// </summary>

	protected override void OnKillNotification ()
	{
		// The killer might not necessarily be a player -- the AI should still be notified in this case
		if (player == null && mAI != null) mAI.OnKill();
	}

	void RemoveCloth ()
	{
		// Clean up any applicable cloth objects
		ShipSail[] sails = GetComponentsInChildren<ShipSail>();
		foreach (ShipSail ss in sails) ss.DestroyCloth();
	}

	/// <summary>
	/// Called when the ship is destroyed.
	/// </summary>

	protected override void OnDeath (Vehicle v)
	{
		// Nemesis adversary - increase death count
		if (mAdversary != 0 && MyPlayer.id == mAdversary) Steamworks.IncrementStat("Adv");

		// Pirate captain check
		if (isBoss &&
			MyPlayer.ship != null &&
			sightRangeList.Contains(MyPlayer.ship))
		{
			Steamworks.UnlockAchievement("Pirate Captain");
		}

		// Ensure that the health and sail health are guaranteed to be set to zero, no matter what happens
		health = 0f;
		secondaryHealth = 0f;

		// If this is a player's ship, increment the death count for the player
		if (player != null) ++player.summaryDeaths;

		// Clean up any applicable cloth objects
		RemoveCloth();

		// If this happens to be the local player, handle the lost cargo and choose where to respawn
		if (MyPlayer.myShip == this && isMine)
		{
			MyPlayer.carryOverKillPoints = 0;
			MyPlayer.carryOverFollowers = 0;

			Steamworks.IncrementStat("deaths");
			DataNode invNode = MyPlayer.equipment;

			// Go through all cargo items
			for (int i = 0; i < 5; ++i)
			{
				// Child node of the cargo slot
				DataNode childNode = invNode.GetChild("Cargo" + i);
				if (childNode == null) continue;

				// Item itself
				PlayerItem item = childNode.Get<PlayerItem>();
				if (item == null) continue;
				if (item.type != "Shipment") continue;

				// Find the quest associated with the shipment
				Quest q = MyPlayer.GetQuest(item);

				if (q != null && !q.lostOnDeath)
				{
					// This shipment is not able to be lost in death - keep it
					continue;
				}

				// Destroy the cargo
				childNode.value = null;
				MyPlayer.syncNeeded = true;
				MyPlayer.saveNeeded = true;

				UIStatusBar.Show(Localization.Format("Something lost", item.name));
				UIProTip.Show(13);

				// Shipments not tied to a quest are dropped into the water
				if (item.quest == null) StartCoroutine(DelayedDrop(item, 8f + i * 0.65f));
			}

			MyPlayer.respawnTown = GameTown.FindClosestRespawn(transform.position, factionID);
		}

		bool eligibleForItems = true;

		// Clear out the player's current ship, if it was associated with this unit
		if (player != null && player.ship == this)
		{
			// A player's wreck yields item loot only after more than 3 kills and below challenge
			// 13. Ships without a player stay eligible.
			eligibleForItems = (killCount > 3 && GameZone.challengeLevel < 13);
			player.ship = null;
		}

		// The player is cleared here, so the death animation and loot coroutines started below see
		// this ship with no player.
		player = null;

		// Asynchronous death sequence: The parent geometry must be left alive until all animations have completed
		if (!mIsPlayingAnim)
		{
			mIsPlayingAnim = true;
			PlayDeathAnimation(eligibleForItems);
		}

		// Notify the zone that a pirate ship is gone
		if (factionID == 0 && TNManager.isHosting) GameZone.AwardPirateXP();
	}

	/// <summary>
	/// Asynchronously destroy itself.
	/// </summary>

	protected virtual void PlayDeathAnimation (bool eligibleForItems)
	{
		if (deathAnimation != null) deathAnimation.Play();

		StartCoroutine(DelayedSplash());
		StartCoroutine(DelayedDisable());

		// Loot is dispensed only if the ship was discovered, and for an active, non-observing player
		if (discoveredByPlayer && !MyPlayer.isObserver && GamePlayer.me != null && !GamePlayer.me.isAFK)
		{
			// These checks use the local player's state on each client.
			StartCoroutine(DelayedLoot(eligibleForItems));
		}
		StartCoroutine(DelayedDestroy());
	}

	/// <summary>
	/// Drop a floating item.
	/// </summary>

	protected System.Collections.IEnumerator DelayedDrop (PlayerItem item, float delay)
	{
		yield return new WaitForSeconds(delay);

		Vector3 pos = position;
		// The drop lands up to 0.2 units from the wreck, just below the surface.
		pos.x += Random.Range(-0.2f, 0.2f);
		pos.y = -0.1f;
		pos.z += Random.Range(-0.2f, 0.2f);
		FloatingLoot.Create(pos, item);
	}

	protected override void OnCreateExplosion ()
	{
		DamageNearbyShips(position);
		DisableObjectsOnExplosion();
		GameObject go = DynamicRoot.Create(explosionPrefab, mTrans.position, Quaternion.LookRotation(flatForward));
		Destroy(go, 4f);
	}

	const float explosionRadius = 5f;

	protected void DamageNearbyShips (Vector3 myPos)
	{
		int mask = 1 << LayerMask.NameToLayer("Hull");
		Collider[] cols = Physics.OverlapSphere(myPos, explosionRadius, mask);
		List<GameUnit> units = new List<GameUnit>();

		for (int i = 0, imax = cols.Length; i < imax; ++i)
		{
			Collider col = cols[i];
			GameUnit gu = col.GetComponentInParent<GameUnit>();

			// Each client damages only ships it owns. The units list stops a ship with several
			// hull colliders from being hit twice.
			if (gu != null && gu is GameShip && gu.isActive && gu.isMine && !units.Contains(gu))
			{
				units.Add(gu);
				// Within 2 units of the blast the damage is full, and at 7 units it is none. At
				// 4.5 units: 1 - 0.5 = 0.5, blended with 0.25 gives 0.375, so hull -0.094 and
				// sails -0.131.
				float dist = (Vector3.Distance(myPos, gu.position) - 2f) / explosionRadius;
				dist = 1f - Mathf.Clamp01(dist);
				dist = Mathf.Lerp(dist, dist * dist, 0.5f);
				if (dist > 0.01f) gu.AdjustHP(-0.25f * dist, -0.35f * dist);
			}
		}
	}

	protected void DisableObjectsOnExplosion ()
	{
		if (disableOnExplosion != null)
		{
			for (int i = 0, imax = disableOnExplosion.Length; i < imax; ++i)
			{
				GameObject go = disableOnExplosion[i];
				if (go != null) go.SetActive(false);
			}
		}
	}

	protected System.Collections.IEnumerator DelayedSplash ()
	{
		yield return new WaitForSeconds(2.25f);

		if (sinkingEffect != null)
		{
			Vector3 pos = mTrans.position;
			pos.y = 0f;

			Vector3 lookDir = mTrans.forward;
			lookDir.y = 0f;

			GameObject go = DynamicRoot.Create(sinkingEffect, pos, Quaternion.LookRotation(lookDir.normalized));
			Destroy(go, 12f);
		}
	}

	protected System.Collections.IEnumerator DelayedDisable ()
	{
		yield return new WaitForSeconds(7f);

		// Colliders stay enabled if the wreck has already sunk below -0.5.
		if (mTrans.position.y > -0.5f)
		{
			for (int i = 0; i < collidersToDisable.Length;) 
			{
				NGUITools.SetActive(collidersToDisable[i], false);
				++i;
			}
		}
	}

	/// <summary>
	/// Ship loot!
	/// </summary>

	protected System.Collections.IEnumerator DelayedLoot (bool eligibleForItems)
	{
		yield return new WaitForSeconds(7.5f);

		// Heroic region and this ship is pirate
		bool heroicLoot = (GameZone.regionType == GameZone.RegionType.Heroic
			&& (factionID == 0)
			&& !GameZone.piratesDefeated
			&& (bossTier > 1 || GameConfig.random.value < 0.25f));

		if (factionID == 0 || !heroicLoot)
		{
			Vector3 pos = position;
			pos.y = -0.1f;

			int tier = bossTier;
			int level = GameZone.challengeLevel;

			// Whether to award better-than-normal loot
			bool nonHeroicLoot = (!heroicLoot && tier > 0 && mAI != null);

			// At high levels, the chance of special loot depends on how many bosses remain
			if (nonHeroicLoot && tier < 2 && eligibleForItems && level > 12)
			{
				if (!GameZone.piratesDefeated || TeamManager.pirateRaidInProgress)
				{
					nonHeroicLoot = (Random.value < 0.125f);
				}
				else
				{
					// count starts at 1 and adds every listed ship with a boss tier. A result of 1
					// leaves special loot guaranteed, 2 gives 25%, 3 gives 20%, and 4 or more
					// gives 12.5%.
					int count = 1;

					for (int i = 0; i < list.size; ++i)
					{
						GameShip ship = list[i];

						if (ship != null && ship && ship.bossTier > 0)
						{
							++count;
						}
					}

					if (count > 3)
					{
						nonHeroicLoot = (Random.value < 0.125f);
					}
					else if (count > 2)
					{
						nonHeroicLoot = (Random.value < 0.2f);
					}
					else if (count > 1)
					{
						nonHeroicLoot = (Random.value < 0.25f);
					}
				}
			}

			bool isAdversary = (adversary != 0);

			if (isAdversary)
			{
				// Adversaries always drop special loot
				nonHeroicLoot = true;
			}

			if (nonHeroicLoot && eligibleForItems)
			{
				// The roll bands are: below 0.1, construction supplies. From 0.1 to 0.2, a black
				// flag, but only at levels 7–9. Below 0.6 (or 0.25 from level 13), a special item.
				// Anything above that gives a customization. Outside levels 7–9 the 0.1–0.2 band
				// falls through to the special item.
				float rv = GameConfig.random.value;

				if (rv < 0.1f)
				{
					PlayerItem item = new PlayerItem();
					item.type = "Cargo";

					if (GameZone.challengeLevel > 12)
					{
						item.name = Localization.Get("Advanced Construction Supplies");
						item.info = Localization.Get("Advanced Construction Supplies Info");
						item.attachables = new string[] { "SkillBuildSiege", "SkillBuildLighthouse", "SkillClearSand" };
					}
					else
					{
						item.name = Localization.Get("Construction Supplies");
						item.info = Localization.Get("Construction Supplies Info");
						item.attachables = new string[] { "SkillBuildTower", "SkillBuildLighthouse", "SkillClearSand" };
					}

					item.icon = "Item - Crates";
					item.quality = 10;
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
				else if (rv < 0.2f && level > 6 && level < 10)
				{
					PlayerItem item = new PlayerItem();
					item.name = Localization.Get("Black Flag");
					item.type = "Flag";
					item.info = Localization.Get("Black Flag Info");
					item.icon = "Item - Black Flag";
					item.quality = 10;
					item.attachables = new string[] { "BuffBlackFlag" };
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
				else if (rv < ((level < 13) ? 0.6f : 0.25f))
				{
					PlayerItem item = GameConfig.GenerateRandomSpecial(GameZone.lootLevel);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
				else
				{
					PlayerItem item = GameConfig.GenerateRandomCustomization();
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.35f);
				}
			}

			float multiplier = 1f;

			// Luck skill
			if (MyPlayer.myShip != null && !heroicLoot) multiplier += 0.01f * MyPlayer.myShip.GetTalentStrength("Luck");
			
			if (heroicLoot)
			{
				// Heroic loot has a better quality roll
				int quality = GameConfig.GetRandomQuality(0.67f, 3);

				// Generate raid rewards
				PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, quality);

				FloatingLoot.Create(pos, item);
				yield return new WaitForSeconds(0.5f);
			}
			else if (eligibleForItems && (nonHeroicLoot || GameConfig.random.value < 0.125f))
			{
				// Nemesis ships drop two items.
				int count = isAdversary ? 2 : 1;

				for (int i = 0; i < count; ++i)
				{
					int quality = GameConfig.GetRandomQuality(multiplier);

					// Special loot is better, with a chance of a further improvement, and more for higher tiers
					if (nonHeroicLoot)
					{
						// Special loot adds 1 quality, and a result of exactly 11 always adds
						// another. Tier 3 (nemesis ships count as tier 3) adds 1 more. A roll of
						// 10 becomes 11, then 12, then 13 at tier 3. The cap below keeps it at 15
						// or less.
						quality += 1;

						if (quality == 11 || Random.value < 0.1f * multiplier)
						{
							quality += 1;
						}

						int lvl = isAdversary ? 3 : bossTier;

						if (lvl > 2)
						{
							quality += (lvl - 2);
						}
					}

					// Cap the quality
					if (quality > 15)
					{
						quality = 15;
					}

					PlayerItem item = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, quality);
					FloatingLoot.Create(pos, item);
					yield return new WaitForSeconds(0.5f);
				}
			}
			else if (GameConfig.random.value < 0.15f)
			{
				FloatingLoot.Create(pos, GameConfig.GenerateRandomCustomization());
			}
			else if (GameConfig.random.value < 0.1f)
			{
				if (GameConfig.random.value < 0.1f)
				{
					// 10% of those are flags
					if (GameConfig.random.value < 0.5f)
					{
						PlayerItem item = new PlayerItem();
						item.name = Localization.Get("White Flag");
						item.type = "Flag";
						item.info = Localization.Get("White Flag Info");
						item.gold = 0;
						item.icon = "Item - White Flag";
						item.quality = 10;
						item.attachables = new string[] { "BuffWhiteFlag" };
						FloatingLoot.Create(pos, item);
					}
					else if (factionID == 0 && level > 8)
					{
						PlayerItem item = new PlayerItem();
						item.name = Localization.Get("Black Flag");
						item.type = "Flag";
						item.info = Localization.Get("Black Flag Info");
						item.gold = 0;
						item.icon = "Item - Black Flag";
						item.quality = 10;
						item.attachables = new string[] { "BuffBlackFlag" };
						FloatingLoot.Create(pos, item);
					}
				}
				else
				{
					// The rest are chests
					PlayerItem item = new PlayerItem();
					item.name = Localization.Get("Chest" + GameConfig.random.Range(3));
					item.info = Localization.Get("Chest Info");
					item.icon = "Item - Crates";
					level = GameZone.lootLevel;

					if (GameConfig.random.value < 0.1f)
					{
						item.quality = 12;
						// At loot level 5 a normal chest holds 165–275 gold, scaled by luck.
						item.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(130 + level * 40, 200 + level * 70));
					}
					else
					{
						item.quality = 11;
						item.gold = Mathf.RoundToInt(multiplier * GameConfig.random.Range(65 + level * 20, 100 + level * 35));
					}

					float val = GameConfig.random.value;
					DataNode data = GameConfig.data.GetChild("Loot Resources", true);

					if (val < 0.25f)
					{
						item.salvage = new Resource[] { new Resource("gold", item.gold), new Resource("wood", GameConfig.random.Range(10, 15)) };
					}
					else
					{
						int gold = data.GetChild<int>("gold", 15);

						if (val < 0.5f)
						{
							int wood = data.GetChild<int>("wood", 8);
							// The wood-to-gold ratio defaults to 8/15, so 200 gold adds 107 wood
							// on top of the 10–15 roll.
							float diff = (float)wood / gold;
							item.salvage = new Resource[] { new Resource("wood", GameConfig.random.Range(10, 15) + Mathf.RoundToInt(diff * item.gold)) };
						}
						else if (val < 0.75f)
						{
							int stone = data.GetChild<int>("stone", 6);
							float diff = (float)stone / gold;
							item.salvage = new Resource[] { new Resource("stone", Mathf.RoundToInt(diff * item.gold)), new Resource("wood", GameConfig.random.Range(10, 15)) };
						}
						else
						{
							int powder = data.GetChild<int>("powder", 4);
							float diff = (float)powder / gold;
							item.salvage = new Resource[] { new Resource("powder", Mathf.RoundToInt(diff * item.gold)), new Resource("wood", GameConfig.random.Range(10, 15)) };
						}
					}

					FloatingLoot.Create(pos, item);
				}
			}
			else
			{
				// Some resources dropped
				NamedInt[] reward = GameTools.GenerateRandomReward(GameZone.rewardMultiplier);
				FloatingLoot.Create(pos, reward);
			}
		}
	}

	/// <summary>
	/// Delayed destruction
	/// </summary>

	protected System.Collections.IEnumerator DelayedDestroy ()
	{
		Vector3 fw = flatForward;

		if (aimTarget != null)
			mRb.centerOfMass = mTrans.InverseTransformPoint(aimTarget.position);

		// Physics is frozen and the heading levelled, so the death animation alone drives the
		// wreck.
		mRb.isKinematic = true;
		mTrans.rotation = Quaternion.LookRotation(fw);

		// The wait matches the clip length, or 12 s when there is no clip.
		yield return new WaitForSeconds((deathAnimation != null && deathAnimation.clip != null) ?
			deathAnimation.clip.length : 12f);

		// Only the owner should actually destroy this object. Everyone else will wait until owner's Destroy call gets synchronized.
		if (isMine) DestroySelf();
	}

	private void OnDestroy ()
	{
		if (player && player.ship == this)
		{
			player.ship = null;
		}
		player = null;
	}

	/// <summary>
	/// Ships are never respawned.
	/// </summary>

	protected override void OnRespawn (Vehicle v)
	{
		Debug.LogError("This should never be called!");
	}

	#endregion
	#region TNManager Functions w/ Wrappers

	/// <summary>
	/// Create the specified player's ship.
	/// </summary>

	static public void Create (GamePlayer player, Vector3 pos, float angle)
	{
		string prefabName = player.shipPrefab;

		if (string.IsNullOrEmpty(prefabName))
		{
			Debug.LogError("Player's ship has no prefab associated with it", player);
			return;
		}

		// The arguments after the prefab must match OnCreateShip (RCC 22).
		TNManager.CreateEx(22, false, "Ships/" + prefabName, pos, angle, player.factionID);
	}

	[TNet.RCC(12)]
	static protected GameObject OnCreateShipOld (GameObject go, Vector3 pos, float angle)
	{
		// The older RCC 12 call has no faction, so the owner's current faction is used.
		return OnCreateShip(go, pos, angle, GamePlayer.Find(TNManager.objectOwnerID).factionID);
	}

	[TNet.RCC(22)]
	static protected GameObject OnCreateShip (GameObject go, Vector3 pos, float angle, int factionID)
	{
		GameObject ship = Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f)) as GameObject;
		GameShip gs = ship.GetComponent<GameShip>();

		if (gs != null)
		{
			GamePlayer pl = gs.player = GamePlayer.Find(TNManager.objectOwnerID);

			if (pl == null)
			{
				Debug.LogError("Can't find the player with ID of " + TNManager.objectOwnerID);
				return null;
			}

			gs.name = pl.name;
			gs.factionID = factionID;

			// Make the player's new ship the active ship
			pl.SetShip(gs);

			// Add temporary invulnerability to the ship
			Buff buff = gs.gameObject.AddComponent<BuffInvulnerable>();
			// New player ships are invulnerable for 10 s.
			buff.duration = 10f;
			buff.strength = 1f;

			if (TNManager.playerID == TNManager.objectOwnerID)
			{
				// Creating a new local ship destroys the one held before it.
				if (MyPlayer.myShip) MyPlayer.myShip.DestroySelf();
				GamePlayer.me.isReadyToRespawn = false;
				MyPlayer.myShip = gs;
			}
			gs.Init();
		}
		else
		{
			Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", ship);
		}
		return ship;
	}

	/// <summary>
	/// Randomly choose one of the ship prefabs for the specified challenge level.
	/// </summary>

	static public string ChooseRandomShip (int level, RandomGenerator rg = null)
	{
		int ship = 0;
		float dice;

		// Levels above 12 use the flagship table. A negative level matches none of the earlier
		// rows and falls into the 10–12 row.
		if (level == 0) ship = 0;
		else
		{
			if (rg == null) rg = GameConfig.random;
			dice = rg.value;

			if      (level == 1)
				ship = (dice < 0.5f) ? 0 : 1;
			else if (level == 2)
				ship = (dice < 0.25f) ? 0 : (dice < 0.75f) ? 1 : 2;
			else if (level == 3)
				ship = (dice < 0.25f) ? 1 : (dice < 0.75f) ? 2 : 3;
			else if (level == 4)
				ship = (dice < 0.15f) ? 1 : (dice < 0.35f) ? 2 : (dice < 0.85f) ?  3 : 4;
			else if (level == 5)
				ship = (dice < 0.15f) ? 2 : (dice < 0.5f) ? 3 : (dice < 0.85f) ? 4 : 5;
			else if (level == 6)
				ship = (dice < 0.25f) ? 3 : (dice < 0.65f) ? 4 : (dice < 0.85f) ? 5 : 6;
			else if (level == 7)
				ship = (dice < 0.2f) ? 3 : (dice < 0.4f) ? 4 : (dice < 0.6f) ? 5 : (dice < 0.85f) ? 6 : 7;
			else if (level == 8)
				ship = (dice < 0.2f) ? 4 : (dice < 0.4f) ? 5 : (dice < 0.6f) ? 6 : (dice < 0.8f) ? 7 : 8;
			else if (level == 9)
				ship = (dice < 0.2f) ? 5 : (dice < 0.5f) ? 6 : (dice < 0.8f) ? 7 : 8;
			else if (level < 13)
				ship = (dice < 0.35f) ? 6 : (dice < 0.65f) ? 7 : 8;
			else
			{
				// Levels 13 onward introduce the new flagship
				float val = rg.value;
				
				if (val < 0.1f)			ship = 9; // 10% chance at flagship
				else if (val < 0.45f)	ship = 6; // 35% chance at frigate
				else if (val < 0.6f)	ship = 7; // 15% chance at man of war
				else					ship = 8; // 40% chance at bombard

				// Above level 15 the player may occasionally encounter another ship type
				if (level > 15) return (dice < 0.9f) ? "Ship" + ship : "Ship10";
			}
		}
		return "Ship" + ship;
	}

	/// <summary>
	/// Create a random ship of the specified faction.
	/// </summary>

	static public string CreateRandom (Vector3 pos, float angle, int faction, int size, int challenge)
	{
		string shipName = GameConfig.GenerateRandomName(null);

		float hp = 1f, damage = 1f;
		int boss = 0;

		if (size == 1)
		{
			if (faction == 0)
			{
				// Size 1 gives 4× hp, size 2 gives 24× hp and 1.875× damage, and size 3 gives 48×
				// hp and 2.5× damage, using the config defaults. Other sizes spawn a plain ship.
				shipName = Localization.Format("Captain X", shipName);
			}
			else shipName = Localization.Get("Rep3") + " " + shipName;

			hp	  = GameConfig.Get("captainHP", 4f);
			damage = GameConfig.Get("captainDPS", 1.25f);
			boss = 1;
		}
		else if (size == 2)
		{
			if (faction == 0)
			{
				shipName = Localization.Format("Pirate Lord", shipName);
			}
			else shipName = Localization.Get("Rep4") + " " + shipName;
			hp = GameConfig.Get("captainHP", 4f) * 6f;
			damage = GameConfig.Get("captainDPS", 1.25f) * 1.5f;
			boss = 2;
		}
		else if (size == 3)
		{
			if (faction == 0)
			{
				shipName = Localization.Format("Dread Lord", shipName);
			}
			else shipName = Localization.Get("Rep6") + " " + shipName;
			hp = GameConfig.Get("captainHP", 4f) * 12f;
			damage = GameConfig.Get("captainDPS", 1.25f) * 2f;
			boss = 3;
		}

		CreateRandom(shipName, pos, angle, faction, challenge, hp, damage, boss);
		return shipName;
	}

	/// <summary>
	/// Create a ship of a type chosen randomly (seeded by its name) for the current challenge level.
	/// </summary>

	static public void CreateRandom (string shipName, Vector3 pos, float angle, int faction = 0, int extraChallenge = 0, float hp = 1f, float damage = 1f, int boss = 0)
	{
		pos.y = 0f;

		int level = GameZone.challengeLevel;

		// Challenge 0 lowers the level by 2 and challenge 1 by 1. minLevel is then floored at 0.
		if (level == 0) extraChallenge -= 2;
		else if (level == 1) extraChallenge -= 1;

		int minLevel = level + extraChallenge;
		if (minLevel < 0) minLevel = 0;

		RandomGenerator rand = new RandomGenerator();
		// The same name at the same level always gives the same ship type.
		rand.SetSeed((uint)RandomGenerator.Hash(shipName));

		string shipType = ChooseRandomShip(minLevel, rand);
		DataNode ship = GameConfig.GetShipData(shipType);

		if (ship == null)
		{
			Debug.LogError("Ship " + shipType + " was not found in the configuration");
			return;
		}

		// The level passed on keeps the level 0/1 reduction but not the clamp applied to minLevel.
		// At challenge 0 with no extra challenge, the ship type is picked for level 0 but spawned
		// at level -2.
		level += extraChallenge;
		Create(shipName, ship, faction, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// Instantiate a prefab for the specified ship by type.
	/// </summary>

	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		DataNode ship = GameConfig.GetShipData(shipType);

		if (ship == null)
		{
			Debug.LogError("Unable to load ship " + shipName);
			return;
		}
		Create(shipName, ship, factionID, pos, angle, level, hp, damage, boss);
	}

	/// <summary>
	/// Create a ship with the specified stat configuration.
	/// </summary>

	static public void Create (string shipName, DataNode ship, int factionID, Vector3 pos, float angle, int level, float hp = 1f, float damage = 1f, int boss = 0)
	{
		System.Collections.Generic.List<NamedInt> list = new System.Collections.Generic.List<NamedInt>();

		// chance = (level - 7) × 0.1. At level 10 the odds are 30% corrosive and 30% explosive.
		// From level 12 every roll gives one of the two.
		if (level > 8)
		{
			float dice = Random.value;
			float chance = (level - 7) * 0.1f;

			if (dice < chance)
			{
				GameTools.AddStat(list, GameTools.statCorrosive, 1);
			}
			else if (dice < chance * 2f)
			{
				GameTools.AddStat(list, GameTools.statExplosive, 1);
			}
		}

		// A negative boss value carries a nemesis player id. -7 stores Adversary 7.
		if (boss > 0)
		{
			// Increment boss stat, only used to maintain zone boss persistence
			GameTools.AddStat(list, "Boss", boss);
		}
		else if (boss < 0)
		{
			// Can be "adversary" - make this unit a nemesis of a particular player
			GameTools.SetStat(list, "Adversary", -boss);
		}
		Create(shipName, ship, factionID, pos, angle, level, list, hp, damage);
	}

	/// <summary>
	/// Instantiate a prefab for the specified ship by type.
	/// </summary>

	static public void Create (string shipName, string shipType, int factionID, Vector3 pos, float angle, int level, System.Collections.Generic.List<NamedInt> stats, float hp = 1f, float damage = 1f)
	{
		DataNode ship = GameConfig.GetShipData(shipType);

		if (ship == null)
		{
			Debug.LogError("Unable to load ship " + shipName);
			return;
		}
		Create(shipName, ship, factionID, pos, angle, level, stats, hp, damage);
	}

	/// <summary>
	/// Instantiate a prefab for the specified ship by type.
	/// </summary>

	static public void Create (string shipName,
		DataNode ship,
		int factionID,
		Vector3 pos,
		float angle,
		int level,
		System.Collections.Generic.List<NamedInt> stats,
		float hp = 1f,
		float damage = 1f)
	{
		string prefabName = ship.GetChild<string>("prefab");

        if (string.IsNullOrEmpty(prefabName))
        {
			Debug.LogError("The ship type '" + ship.name + "' has no prefab associated with it");
        }
        else
        {
			// The argument order must match OnCreateNPC (RCC 29).
			TNManager.CreateEx(29, true, "Ships/" + prefabName, shipName, factionID, pos, angle, stats, level, hp,damage);
        }
	}

	/// <summary>
	/// Time to create NPC ships.
	/// </summary>

	[TNet.RCC(9)]
	static GameObject OnCreateOldNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level)
	{
		return OnCreateNPC(go, name, factionID, pos, angle, stats, level, 1f, 1f);
	}

	/// <summary>
	/// Add up to three randomized skills (inferno, poison, mortar) to the specified ship, in random order.
	/// </summary>

	static void AddRandomizedSkills (GameShip ship, RandomGenerator rg, int max)
	{
		GameObject go = ship.gameObject;
		List<int> list = new List<int>();
		// max 1 or less adds only inferno. The loop count is fixed at the starting size while
		// entries are removed.
		list.Add(0);
		if (max > 1) list.Add(1);
		if (max > 2) list.Add(2);

		for (int i = 0, imax = list.size; i < imax; ++i)
		{
			int rand = rg.Range(list.size);
			int val = list[rand];
			list.RemoveAt(rand);

			if (val == 0)
			{
				go.AddComponent<SkillInferno>();
				ship.AdjustBaseStat("Inferno", 3);
			}
			else if (val == 1)
			{
				go.AddComponent<SkillPoison>();
				ship.AdjustBaseStat("Poison", 3);
			}
			else
			{
				go.AddComponent<SkillMortar>();
			}
		}
	}

	/// <summary>
	/// Create an AI-controlled ship.
	/// </summary>

	[TNet.RCC(29)]
	static GameObject OnCreateNPC (GameObject go, string name, int factionID, Vector3 pos, float angle, System.Collections.Generic.List<NamedInt> stats, int level, float hp, float damage)
	{
		DataNode stat = GameConfig.GetShipStats(go);

		if (stat == null)
		{
			Debug.LogError("The ship type '" + go.name + "' has no data associated with it", go);
			return null;
		}

		// Every client runs this creator. Seeding from the name keeps the skills and kill count
		// rolled below the same everywhere for a ship of a given name.
		RandomGenerator rand = new RandomGenerator((uint)RandomGenerator.Hash(name));

		GameObject ship = Instantiate(go, pos, Quaternion.Euler(0f, angle, 0f)) as GameObject;
		GameShip gs = ship.GetComponent<GameShip>();

		if (gs != null)
		{
			gs.name = name;
			gs.factionID = factionID;
			gs.SetStats(stat, stats, level);
			ship.AddComponent<SkillRepair>();
			gs.mAI = ship.AddComponent<AIShip>();

			// The hp and damage multipliers act on finalStats after SetStats. Hull 200 at 4×
			// becomes 800.
			if (hp != 1f)
			{
				int val = GameTools.GetStat(gs.finalStats, GameTools.statHull);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(gs.finalStats, GameTools.statHull, val);
				
				val = GameTools.GetStat(gs.finalStats, GameTools.statSails);
				val = Mathf.RoundToInt(val * hp);
				GameTools.SetStat(gs.finalStats, GameTools.statSails, val);
			}

			if (damage != 1f)
			{
				int val = GameTools.GetStat(gs.finalStats, GameTools.statDamage);
				val = Mathf.RoundToInt(val * damage);
				GameTools.SetStat(gs.finalStats, GameTools.statDamage, val);
			}

			// A level of -100 means that the challenge level is picked automatically.
			if (level == -100)
			{
				// SetStats has already seen -100 above and used the bonus stats as they are; only
				// the skill rules below get the zone level.
				level = GameZone.challengeLevel;
			}

			// Multiplier 1.5 gives +2 levels, 0.5 gives -2, and from 2 upward the change stops at
			// +4.
			float cm = GameConfig.challengeMultiplier;
			float lower = Mathf.Clamp01(cm - 1f);
			float higher = Mathf.Clamp01(1f - cm);

			// Adjust the challenge level based on the challenge multiplier
			level += (cm < 1f) ? -Mathf.RoundToInt(higher * 4f) : Mathf.RoundToInt(lower * 4f);

			// Air ships get their own skill
			if (ship.GetComponent<GameAirShip>() != null) ship.AddComponent<SkillAirShip>();

			gs.AdjustBaseStat("Volley", level);
			
			// The order in which the skills are added is random
			if (rand.value < 0.5f)
			{
				if (level > 2) ship.AddComponent<SkillChainShot>();

				// Higher levels get a reckless or an aimed volley
				if (level > 4)
				{
					if (rand.value < 0.5f)
					{
						ship.AddComponent<SkillRecklessVolley>();
					}
					else
					{
						ship.AddComponent<SkillAimedVolley>();
					}
				}
				else
				{
					ship.AddComponent<SkillNormalVolley>();
				}
			}
			else
			{
				if (level > 4)
				{
					if (rand.value < 0.5f)
					{
						ship.AddComponent<SkillRecklessVolley>();
					}
					else
					{
						ship.AddComponent<SkillAimedVolley>();
					}
				}
				else
				{
					ship.AddComponent<SkillNormalVolley>();
				}

				if (level > 2) ship.AddComponent<SkillChainShot>();
			}

			gs.mAdversary = GameTools.GetStat(stats, "Adversary");

			// With a challenge multiplier of 1 or below, lower is 0, so only nemesis ships start
			// at 10 kills. At 1.1 the chance is 40%.
			if (gs.mAdversary != 0 || rand.value * 0.25f < lower)
			{
				gs.mKillCount = 10;
			}
			else
			{
				gs.mKillCount = rand.Range(0, 7);
			}
			
			// Support skill
			float support = stat.GetChild<float>("Support");

			gs.mAI.useWater = false;

			if (level > 4)
			{
				ship.AddComponent<SkillWater>();

				if (support > 2f && (factionID != 0 || GameZone.regionType == GameZone.RegionType.Heroic || rand.value < lower))
				{
					if (support > 3.1f || rand.value < 0.5f)
					{
						gs.mAI.useWater = true;
					}
				}
			}

			if (gs.bossTier != 0)
			{
				if (level > 4)
				{
					// Integer division: level 5 gives 1 skill and level 8 gives 3. Values above 3
					// still add only three.
					AddRandomizedSkills(gs, rand, 1 + Mathf.Max(0, (level - 4) / 2));
				}
			}
			// Higher levels get randomized skills
			else if (level > 8)
			{
				AddRandomizedSkills(gs, rand, (!gs.mAI.useWater && level > 12) ? 3 : 2);
			}
			else if (level > 4)
			{
				ship.AddComponent<SkillPoison>();
				gs.AdjustBaseStat("Poison", level - 4);
			}

			// Regular ships get deflect and haste as their level rises
			if (gs.adversary == 0 && gs.bossTier == 0)
			{
				if (level > 7)
				{
					// Create both haste and deflector. Order of these is based on the RNG
					if (rand.value < 0.5f)
					{
						ship.AddComponent<SkillHaste>();
						// Haste grows with level but stays at 3 or below.
						gs.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
						ship.AddComponent<SkillDeflect>();
						gs.AdjustBaseStat("Deflect", 3);
					}
					else
					{
						ship.AddComponent<SkillDeflect>();
						gs.AdjustBaseStat("Deflect", 3);
						ship.AddComponent<SkillHaste>();
						gs.AdjustBaseStat("Haste", Mathf.Min(3, level - 7));
					}
				}
				else if (level > 4)
				{
					ship.AddComponent<SkillDeflect>();
					gs.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
				}
			}
			// Boss and adversarial ships may get deflect depending on the challenge multiplier
			else if (level > 4 && rand.value < lower)
			{
				ship.AddComponent<SkillDeflect>();
				gs.AdjustBaseStat("Deflect", Mathf.Min(3, level - 4));
			}
		}
		else
		{
			Debug.LogError("Ship creation function called, but the prefab has no ship script attached!", ship);
		}
		return ship;
	}

	#endregion
	#region Stats

	public void UpdateStatsAndTalents ()
	{
		if (player != null && player.netPlayer != null)
		{
			DataNode nd = player.shipItem;

			// If the player's ship prefab doesn't match the ship item, scrap the item
			if (nd != null && nd.name != player.Get<string>("ship"))
			{
				nd = null;
				player.shipItem = null;
			}

			SetStats(nd, null, player.level);
		}
	}

    /// <summary>
    /// If the faction multiplies this stat by some amount, factor that amount in. Default is 1f.
    /// </summary>

    void SetBaseStat (string statName, DataNode factionMultipliers)
    {
        // Base stats start at 100 and use a faction multiplier when present. 1.2 gives 120.
        int statValue = 100;

        //Stat modifications by factions
        if (factionMultipliers != null)
        {
            DataNode fac = factionMultipliers.GetChild(statName);

            if (fac != null)
            {
                float stat = fac.Get<float>(1f);
                statValue = Mathf.RoundToInt(stat * statValue);
            }
        }

        GameTools.SetStat(finalStats, statName, statValue);
        GameTools.SetStat(baseStats, statName, statValue);
    }

    /// <summary>
    /// Update ship stats according to the specified node.
    /// </summary>
    
	public void SetStats (DataNode ship, System.Collections.Generic.List<NamedInt> bonusStats = null, int level = 0)
    {
		// Deactivate active buffs while the stats are recalculated
		List<Buff> tempBuffs = new List<Buff>();
		// Active buffs are switched off before the stat lists are cleared and switched on again at
		// the end, so they act on the new values.
		Buff[] buffs = GetComponents<Buff>();

		foreach (Buff b in buffs)
		{
			if (b && b.isActive)
			{
				tempBuffs.Add(b);
				b.OnDeactivate();
			}
		}

        finalStats.Clear();
        baseStats.Clear();
		buffStats.Clear();

        DataNode factionMultipliers = null;

        // Faction multipliers apply outside of duels
        if (GameZone.regionType != GameZone.RegionType.Duel)
        {
            int fID = factionID;

            if (fID < GameConfig.factions.children.size)
            {
                factionMultipliers = GameConfig.factions.children[fID].GetChild("Multipliers");
            }
        }

		// Increase stats of pirate ships if the zone gets harder
		float multHull = 1f;
		float multDamage = 1f;

		if (factionID == 0)
		{
			float multiplier = GameConfig.challengeMultiplier;
			// Pirate scaling: a multiplier of 2 gives 1.7× hull and sails and 1.3× damage. It is
			// applied only in the NPC random branch below.
			multHull = Mathf.Lerp(1f, multiplier, 0.7f);
			multDamage = Mathf.Lerp(1f, multiplier, 0.3f);
		}

        // Set base stats
        SetBaseStat (GameTools.statHull		, factionMultipliers);
        SetBaseStat (GameTools.statSails	, factionMultipliers);
        SetBaseStat (GameTools.statDamage	, factionMultipliers);
        SetBaseStat (GameTools.statDiplomacy, factionMultipliers);
        SetBaseStat (GameTools.statMobility	, factionMultipliers);
        SetBaseStat (GameTools.statSpeed	, factionMultipliers);
        SetBaseStat (GameTools.statAccuracy	, factionMultipliers);
        SetBaseStat (GameTools.statCrit		, factionMultipliers);
        SetBaseStat (GameTools.statRange	, factionMultipliers);
        SetBaseStat (GameTools.statArmor	, factionMultipliers);
        SetBaseStat (GameTools.statPiercing	, factionMultipliers);

        //calculate scale stats
        if (ship != null)
        {
            scaleDefense	= ship.GetChild<float>(GameTools.specDefense   , 1f);
            scaleOffense	= ship.GetChild<float>(GameTools.specOffense   , 1f);
            scaleSupport	= ship.GetChild<float>(GameTools.specSupport   , 1f);
            scaleMobility	= ship.GetChild<float>(GameTools.statMobility  , 1f);
            scaleSpeed		= ship.GetChild<float>(GameTools.statSpeed     , 1f);
        }

        // If this is a player-controlled ship
        if (player != null)
        {
            // Skill points can be applied to equipment
            int perItem = player.talentPoints / 3;

            // Equipment stats
            DataNode equip = player.equipment;

            if (equip != null)
            {
			    for (int i = 0; i < equip.children.size; ++i)
			    {
				    PlayerItem it = equip.children[i].Get<PlayerItem>();
				    if (it != null) it.AddStats(finalStats, perItem);
			    }
            }

            // Talent stats
            DataNode tale = player.data.GetChild("Talents");

            if (tale != null)
            {
                for (int i = 0; i < tale.children.size; ++i)
                {
                    DataNode t = tale.children[i];
                    int val = t.Get<int>();

                    if (val > 0)
                    {
                        DataNode talent = GameConfig.GetTalent(t.name);
						if (talent == null) continue;

                        if (talent.GetChild<bool>("stat", false))
                        {
                            // Stat talents multiply. A strength of 15 gives ×1.15 on both the
                            // final and base lists.
                            float mult = 1f + 0.01f * GameConfig.GetTalentStrength(t.name, val);
                            GameTools.MultiplyStat(finalStats, t.name, mult);
                            GameTools.MultiplyStat(baseStats, t.name, mult);
                        }
                        else
                        {
                            GameTools.SetStat(finalStats, t.name, val);
                        }
                    }
                }
            }

            // If enabled, the scaling stats of the ship type are capped by the zone's challenge level.
            if (GameConfig.forceScaleStats || GameConfig.capPlayerStats)
            {
                int cl = GameZone.challengeLevel;
                // Challenge 2 caps the scales at 1.5, challenge 6 at 2.8, and challenge 10 at 4.5.
                float mult = 1f + cl * (cl < 4 ? 0.25f : cl < 9 ? 0.3f : 0.35f);

                if (scaleDefense > mult) scaleDefense = mult;
                if (scaleOffense > mult) scaleOffense = mult;
                if (scaleSupport > mult) scaleSupport = mult;
                if (scaleMobility > mult) scaleMobility = mult;
                if (scaleSpeed > mult) scaleSpeed = mult;
            }
        }
		// A level of -100 uses the bonus stats as they are
		else if (level == -100 && bonusStats != null)
		{
			for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
			{
				NamedInt entry = bonusStats[i];
				GameTools.AddStat(finalStats, entry.name, entry.value);
			}
		}
        else
        {
			// Randomized stat spread based on the level
			int mult = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(level));
			
			if (mult > 0)
			{
				// The seed is the name hash plus an offset, so these stat rolls do not follow the
				// same sequence as the name-seeded rolls in the creator and in Init.
				RandomGenerator rand = new RandomGenerator((uint)(RandomGenerator.Hash(name) + 47157));
				float spec1Damage	= rand.Range(0.8f, 1.2f);
				float spec2Enchant	= rand.Range(0.8f, 1.2f);

				// Each pair adds up to twice the multiplier. A roll of 1.1 with multiplier 50
				// gives 55 and 45.
				int spec1 = Mathf.RoundToInt(spec1Damage * mult);
				int spec2 = Mathf.RoundToInt((2f - spec1Damage) * mult);

				int spec3 = Mathf.RoundToInt(spec2Enchant * mult);
				int spec4 = Mathf.RoundToInt((2f - spec2Enchant) * mult);

				GameTools.AddStat(finalStats, GameTools.statHull, spec1);
				GameTools.AddStat(finalStats, GameTools.statSails, spec1);
				GameTools.AddStat(finalStats, GameTools.statArmor, spec1);

				GameTools.AddStat(finalStats, GameTools.statDamage, spec2);
				GameTools.AddStat(finalStats, GameTools.statAccuracy, spec2);
				GameTools.AddStat(finalStats, GameTools.statRange, spec2);

				GameTools.AddStat(finalStats, GameTools.statSpeed, spec3);
				GameTools.AddStat(finalStats, GameTools.statMobility, spec3);
				GameTools.AddStat(finalStats, GameTools.statDiplomacy, spec3);

				GameTools.AddStat(finalStats, GameTools.statPiercing, spec4);
				GameTools.AddStat(finalStats, GameTools.statCrit, spec4);
			}

			if (bonusStats != null)
			{
				for (int i = 0, imax = bonusStats.Count; i < imax; ++i)
				{
					NamedInt entry = bonusStats[i];
					GameTools.AddStat(finalStats, entry.name, entry.value);
				}
			}

			if (factionID == 0 && multHull != 1f)
			{
				GameTools.MultiplyStat(finalStats, GameTools.statHull, multHull);
				GameTools.MultiplyStat(finalStats, GameTools.statSails, multHull);
				GameTools.MultiplyStat(finalStats, GameTools.statDamage, multDamage);
				GameTools.MultiplyStat(baseStats, GameTools.statHull, multHull);
				GameTools.MultiplyStat(baseStats, GameTools.statSails, multHull);
				GameTools.MultiplyStat(baseStats, GameTools.statDamage, multDamage);
			}
        }

		// Readjust temp buffs
		for (int i = 0; i < tempBuffs.size; ++i) tempBuffs[i].OnActivate();
    }

    /// <summary>
    /// Make the ship turn towards the specified point.
    /// </summary>
    
    public float SteerTowards (Vector3 target)
    {
        Vector3 dir = target - position;
		dir.y = 0f;
		dir.Normalize();

        Vector3 fwd = forward;
        float angle = Vector3.Angle(fwd, dir);
        float matching = Vector3.Dot(fwd, dir);

        // Figure out whether the ship should be turning left or right
        Vector3 cross = Vector3.Cross(fwd, Vector3.up);

        // In Unity's left-handed axes this cross product points to the ship's left, so a target on
        // the left gives a negative angle.
        if (Vector3.Dot(cross, dir) > 0f)
        {
            angle = -angle;
        }

        // Steering saturates at 45° either way. The return value is the facing dot: 1 for straight
        // ahead, -1 for directly behind.
        baseSteerPower = Mathf.Clamp(angle / 45f, -1f, 1f);
        return matching;
    }

	/// <summary>
	/// Steer towards the target and move while at it.
	/// Returns the distance.
	/// </summary>

	public float SteerAndMoveTowards (Vector3 target, bool stopIfClose = false)
	{
		float dot = SteerTowards(target);
		float dist = GameTools.GetFlatDistance(target, position);

		if (dot < 0f)
		{
			// A ship counts as reefed during contact and for 3 s after it.
			bool reefed = (isReefed || lastReefedTime + 3f > Time.time);
			bool toggleBack = (reefed && Vector3.Dot(flatForward, collisionDirection) > 0f);

			// If facing the wrong way, just reverse to the best of our abilities
			if (reefed || GameTools.SampleHeight(position) > -1f)
			{
				// When the bow points away from the last reef contact the ship goes full reverse;
				// otherwise it crawls at 0.3.
				baseEnginePower = toggleBack ? -1f : 0.3f;
			}
			else if (stopIfClose)
			{
				baseEnginePower = Mathf.Min(baseEnginePower, 0.3f);
			}
			else
			{
				baseEnginePower = 0.3f;
			}
			brake = false;
		}
		else
		{
			// Move faster the better the ship is facing the target
			dot = 1f - dot;
			dot *= dot;
			dot *= dot;
			dot = 1f - dot;

			if (stopIfClose)
			{
				if (dist < 4f)
				{
					baseEnginePower = 0f;
					brake = true;
				}
				else
				{
					dist -= 4f;
					// Power ramps from 0 at 4 units to full at about 10.7 units.
					baseEnginePower = dot * Mathf.Clamp01(dist * 0.15f);
					brake = false;
				}
			}
			else
			{
				// Power never drops below 0.3 and gets full throttle about 6.7 units out.
				baseEnginePower = 0.3f + (0.7f * dot) * Mathf.Clamp01(dist * 0.15f);
				brake = false;
			}
		}
		return dist;
	}

    /// <summary>
    /// Helper function used to add stats to an existing list of stats.
    /// </summary>

    static void Merge (System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
    {
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == statName)
			{
				list[i].value += statValue;
				return;
			}
		}

        list.Add(new NamedInt(statName, statValue));
    }

	/// <summary>
	/// Apply external force to the ship.
	/// </summary>

	public override void AddExplosionForce (float force, Vector3 pos, float forceRadius)
	{
		if (isActive)
		{
			if (MyPlayer.ship == this)
			{
				InputManager.Vibrate(force / 50000f);
			}

			mRb.AddExplosionForce(force, pos, forceRadius);
		}
	}

    #endregion
    #region For Observers / Questing
    
	/// <summary>
	/// Handle the ship being selected.
	/// </summary>

	void OnClick ()
	{
		// Event is handled elsewhere
		if (GameSkill.clickFrame == Time.frameCount) return;

		// Left mouse button clicks are ignored
		if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.currentTouchID == -1) return;

		NGUITools.PlaySound(GameAudio.instance.tap);

		// Only active AI ships that have no player and are not quest units offer a menu.
		if (player != null || !isActive || isQuestUnit || mAI == null) return;

		// Observer
		if (MyPlayer.myShip == null && MyPlayer.isObserver)
		{
			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();

			if (GameObserver.ship != this)
			{
				popup.AddItem(Localization.Get("Observe"), "Observe");
			}
			else
			{
				popup.AddItem(Localization.Get("Stop observing"), "Stop");
			}

			if (ai.control == GamePlayer.me)
			{
				popup.AddItem(Localization.Get("Release"), "Release");
			}
			else if (ai.control == null)
			{
				popup.AddItem(Localization.Get("Control"), "Control");
			}

			EventDelegate.Set(popup.onChange, delegate() {
				
				string s = popup.data as string;

				if (s == "Observe") GameObserver.ship = this;
				else if (s == "Stop") GameObserver.ship = null;
				else if (s == "Control") ai.control = GamePlayer.me;
				else if (s == "Release") ai.control = null;

				NGUITools.PlaySound(GameAudio.instance.tap);
			});

			popup.Show();
			return;
		}

		// Potential hire
		int playerFaction = MyPlayer.activeFaction;

		// Players whose active faction is 0 cannot hire or bribe.
		if (playerFaction == 0) return;

		if (ai.followTarget == MyPlayer.myShip)
		{
			UIPopupList popup = UIGameWindow.popupList;
			popup.Clear();
			popup.AddItem(Localization.Get("Dismiss"), "Dismiss");

			EventDelegate.Set(popup.onChange, delegate() {

				ai.followTarget = null;
			});

			popup.Show();
		}
		else if (ai.followTarget == null)
		{
			int fCount = MyPlayer.myShip.followerCount;

			// Two followers already block a third hire.
			if (fCount > 1)
			{
				UIStatusBar.Show(Localization.Format("Max followers", fCount));
				return;
			}

			// Whether the region is at war
			bool war = (GameConfig.alwaysAtWar ||
				   (GameWorld.region != null && GameWorld.region.isAtWar));

			if (factionID == 0)
			{
				// Pirates can be bribed to change sides
				int diplo = MyPlayer.myShip.GetStat(GameTools.statDiplomacy, true);

				if (playerFaction == 2) diplo = Mathf.RoundToInt(diplo * 1.5f);
				else if (playerFaction == 4) diplo = Mathf.RoundToInt(diplo * 1.25f);

				// Prevent mischief by disallowing people to hire adversarial and boss pirates
				if (adversary != 0 || isBoss) return;

				// Bribe cost scales with the challenge
				float cl = GameConfig.challengeScale;
				// The bribe at challenge scale 0.5 is 6× the XP value after the diplomacy
				// reduction. At 1 it is 10× that, and at 0 it is a quarter. XP 100 at scale 0.75
				// gives a lerp from 600 to 6000 at 0.5, which is 3300.
				float gld = experienceValue * 6f * GameTools.GetPriceReduction(diplo);

				if (cl > 0.5f)	gld = Mathf.Lerp(gld, gld * 10f, (cl - 0.5f) * 2f);
				else if (cl < 0.5f)	gld = Mathf.Lerp(gld * 0.25f, gld, cl * 2f);
				int gold = Mathf.RoundToInt(gld);
				
				string goldText = GameTools.FormatGold(gold);
				
				UIPopupList popup = UIGameWindow.popupList;
				popup.Clear();
				popup.AddItem(Localization.Format("Bribe for", goldText), "Hire");

				EventDelegate.Set(popup.onChange, delegate() {
					// Count the allied ships
					int shipCount = 0;
					
					for (int i = 0; i < list.size; ++i)
					{
						GameShip ship = list[i];
						
						// At war only ships of the player's faction count. More than 6 counted
						// ships blocks the bribe.
						if (ship == null || ship.factionID == 0 || !ship.isActive) continue;
						
						if (!war || ship.factionID == playerFaction)
						{
							++shipCount;
						}
					}
					
					// Limit the number of ships
					if (shipCount > 6)
					{
						UIStatusBar.Show(Localization.Format("Max ships", shipCount));
						return;
					}
					
					if (MyPlayer.Buy(gold))
					{
						ChangeFaction(playerFaction);
						UIProTip.Hide(21, true);
						UIProTip.Show(22);
						NGUITools.PlaySound(GameAudio.instance.buy);
						hudText.AddLocalized("Following" + GameConfig.random.Range(3), Color.white, 3f);
						ai.followTarget = MyPlayer.myShip;
						Steamworks.UnlockAchievement("Hire");
					}
				});
				
				popup.Show();
			}
			else if (!war || (playerFaction == factionID))
			{
				// Prevent mischief by disallowing people to hire aggroed followers
				if (!isInCombat)
				{
					int gold = 0;
					// Faction 6 hires for free
					if (MyPlayer.factionID != 6)
					{
						int rank = MyPlayer.GetReputationRank(factionID);
						
						// Can't hire without a reputation rank in the faction
						if (rank < 0) return;

						// Hiring costs gold only in some cases
						gold = (rank < 6 &&
							MyPlayer.myShip.killCount < 6 &&
							GamePlayer.me.talentPoints > 25 &&
							GamePlayer.me.specialization != (int)Specialization.Support) ?
							Mathf.RoundToInt(MyPlayer.GetPriceModifier(factionID) * experienceValue) : 0;
					}

					string goldText = GameTools.FormatGold(gold);
					UIPopupList popup = UIGameWindow.popupList;
					popup.Clear();
					popup.AddItem(Localization.Format("Hire for", goldText), "Hire");

					EventDelegate.Set(popup.onChange, delegate() {
						
						if (MyPlayer.Buy(gold))
						{
							UIProTip.Hide(21, true);
							UIProTip.Show(22);
							NGUITools.PlaySound(GameAudio.instance.buy);
							AddHudText("Following" + GameConfig.random.Range(3), Color.white, 3f);
							ai.followTarget = MyPlayer.myShip;
							Steamworks.UnlockAchievement("Hire");
						}
					});
					
					popup.Show();
				}
			}
		}
	}

	/// <summary>
	/// Find the closest other ship to this ship.
	/// </summary>

	public GameShip FindClosest (float maxDistance = 100f)
    {
        Vector3 pos = position;
		pos.y = 0f;

        // Squared distances avoid a square root. A ship exactly at maxDistance is not returned.
        float mag = maxDistance * maxDistance;
        GameShip closest = null;

        for (int i = 0; i < list.size; ++i)
        {
            GameShip ship = list[i];

            if (ship && ship != this)
            {
                Vector3 v = ship.position;
                v.y = 0f;
                float dist = Vector3.SqrMagnitude(v - pos);

                if (dist < mag)
                {
                    mag = dist;
                    closest = ship;
                }
            }
        }
        return closest;
    }

    /// <summary>
    /// Find closest ship with a specified reaction from the viewer's perspective.
    /// </summary>

	public GameShip FindClosest (Vector3 pos, float maxDistance, GameConfig.Reaction reaction)
    {
		pos.y = 0f;
        float mag = maxDistance * maxDistance;
        GameShip closest = null;

        for (int i = 0; i < list.size; ++i)
        {
            GameShip ship = list[i];

            if (ship)
            {
                Vector3 v = ship.position;
                v.y = 0f;
                float dist = Vector3.SqrMagnitude(v - pos);

                // The reaction is judged from this ship, even when pos is elsewhere.
                if (dist < mag && ship != this && GameConfig.GetReaction(this, ship) == reaction)
				{
					mag = dist;
					closest = ship;
				}
            }
        }
        return closest;
    }
    #endregion

	protected override void TurnInPlace (float turn)
	{
		float mobility = stationaryTurning;

		if (dockedTown != null && !isInCombat)
		{
			// Docked and out of combat, in-place turning is four times stronger, but still subject
			// to the cap below.
			mobility *= 4f;
		}

		float maxMobility = Mathf.Max(1.5f, 1.2f * scaleMobility);
		
		if (mobility > maxMobility)
		{
			mobility = maxMobility;
		}

		// Torque fades as the spin rate reaches the mobility and is gone at or above it. Mobility
		// 1 with a spin of 0.5 gives 10 × turn × mass, and a relative speed of 0.2 cuts that to 8.
		float factor = Mathf.Abs(mRb.angularVelocity.y / mobility);
		mRb.AddRelativeTorque(0f, turn * (1f - Mathf.Abs(relativeSpeed)) * Mathf.Lerp(20f, 0f, factor) * mRb.mass, 0f);
	}
}
