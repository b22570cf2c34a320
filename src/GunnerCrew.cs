using UnityEngine;
using TNet;

/// <summary>
/// This script should be placed next to ShipCrew and HelmCrew. It's responsible for aiming and firing the ship's cannons.
/// </summary>

[RequireComponent(typeof(GameUnit))]
public class GunnerCrew : TNBehaviour
{
	/// <summary>
	/// Cannon root transform contains a list of cannons.
	/// </summary>

	public Transform cannonRoot;

	/// <summary>
	/// Particle system containing the cannon effect.
	/// </summary>

	public ParticleSystem fireEffect;

	/// <summary>
	/// Ship's base cannon range. If this value is changed, the ship must be repositioned to fire.
	/// </summary>

	public float baseRange = 16f;

	/// <summary>
	/// Base rate of fire.
	/// </summary>

	public float baseRecharge = 1f;

	/// <summary>
	/// How much a cannon can turn when firing.
	/// </summary>

	public float maxYaw = 30f;

	/// <summary>
	/// Flag that can be used to disable firing for a brief period of time (such as when broadsides are being lowered).
	/// </summary>

	[System.NonSerialized] public bool canFire = true;

	/// <summary>
	/// List of cannons we can use for firing.
	/// </summary>

	[System.NonSerialized] public List<Cannon> cannons = new List<Cannon>();

	// Cached transform
	Transform mTrans;

	// Owner unit
	GameUnit mUnit;

	// Max range: used by mirror, disguise and skill bird's eye view
	float mCalculatedRange;

	// Last velocity: used to determine when to rebuild the list of cannons
	float mLastVelocity = 0f;

	/// <summary>
	/// Maximum range of the ship.
	/// </summary>

	public float maxRange
	{
		get
		{
			if (mCalculatedRange == 0f)
			{
				RebuildListOfCannons();
				// A zero range means "not computed". If the rebuild leaves it at 0, it is set to
				// 0.1 so that later reads skip the rebuild.
				if (mCalculatedRange == 0f) mCalculatedRange = 0.1f;
			}
			return mCalculatedRange;
		}
	}

	/// <summary>
	/// Damage the ship deals.
	/// </summary>

	public float baseDamage { get { return 2f * mUnit.maxDamage / cannons.size; } }

	/// <summary>
	/// Deviation amount applied to cannonballs. It's canon-specific and not ship-specific.
	/// </summary>

	public float baseDeviation
	{
		get
		{
			int acc = mUnit.GetStat(GameTools.statAccuracy, true);
			return GameTools.GetDeviationAngle(acc);
		}
	}

	/// <summary>
	/// Critical hit chance.
	/// </summary>

	public float baseCrit { get { return mUnit.critChance; } }

	/// <summary>
	/// Initial cannon velocity.
	/// </summary>

	public float baseVelocity
	{
		get
		{
			int range = mUnit.GetStat(GameTools.statRange, true);
			return baseRange * GameTools.GetRangeMultiplier(range);
		}
	}

	/// <summary>
	/// Rebuild the list of cannons based on what's currently attached to the ship.
	/// </summary>

	void RebuildListOfCannons ()
	{
		float vel = baseVelocity;
		// The list is rebuilt only when the velocity changes. mLastVelocity starts at 0, so a zero
		// velocity on the first call builds no cannons.
		if (vel == mLastVelocity) return;
		mLastVelocity = vel;

		cannons.Clear();
		mCalculatedRange = 0f;

		for (int b = 0, bc = cannonRoot.childCount; b < bc; ++b)
		{
			Transform t = cannonRoot.GetChild(b);
			Cannon cn = new Cannon();
			cn.unit = mUnit;
			cn.trans = t;
			cn.maxYaw = maxYaw;
			cannons.Add(cn);

			// Keep track of the maximum range
			float range = Cannon.CalculateMaxRange(vel, 45f, -t.position.y);
			if (mCalculatedRange < range) mCalculatedRange = range;
		}
	}

	/// <summary>
	/// Subscribe to events.
	/// </summary>

	protected override void OnEnable ()
	{
		base.OnEnable();
		// The handler is added here and removed in OnDisable, which keeps the subscription
		// balanced across enable cycles.
		TNManager.onPlayerSync += OnSync;
	}

	/// <summary>
	/// Unsubscribe from events.
	/// </summary>

	void OnDisable () { TNManager.onPlayerSync -= OnSync; }

	/// <summary>
	/// Callback triggered when a player's data is synchronized. Update cannons.
	/// </summary>

	void OnSync (TNet.Player p)
	{
		// This is still being called after the object is destroyed for some reason
		if (this == null) return;

		GamePlayer gp = GamePlayer.Find(p.id);

		if (gp != null && gp.ship == mUnit)
		{
			RebuildListOfCannons();
		}
	}

	/// <summary>
	/// Cache the transform and the unit.
	/// </summary>

	void Awake ()
	{
		mTrans = transform;
		mUnit = GetComponent<GameUnit>();
	}

	/// <summary>
	/// Prepare the cannon line.
	/// </summary>

	void Start ()
	{
		if (fireEffect != null)
		{
			// Make sure the particle system can fire the amount of particles it needs to fire
			fireEffect.maxParticles = 1000;
			fireEffect.enableEmission = false;
			fireEffect.gameObject.SetActive(true);
		}

		RebuildListOfCannons();

		// No cannons? The script shouldn't be attached in the first place. Disable it.
		if (cannons.Count == 0)
		{
			Debug.LogError("No cannons available to work with!", this);
			enabled = false;
		}
		else
		{
			// The random 0.1–0.2s start spreads out the firing ticks of different ships. After
			// that, each ship runs one tick every 0.15s.
			InvokeRepeating("FireCoroutine", Random.Range(0.1f, 0.2f), 0.15f);
		}
	}

	/// <summary>
	/// Start firing indefinitely.
	/// </summary>

	void FireCoroutine ()
	{
		// Only the owning client aims and fires. Other clients only receive the results through
		// OnFire.
		if (mUnit == null || !tno.isMine || !mUnit.isInCombat || !mUnit.isActive) return;

		// Allow cannons to aim without firing if firing has been disabled.
		if (!canFire)
		{
			for (int i = 0, imax = cannons.Count; i < imax; ++i)
			{
				Cannon c = cannons[i];
				if (c.canFire) c.Reset();
			}
			return;
		}

		bool firedCannon = false;

		// Parameters for the cannons to use
		float damage = 0f;
		float deviation = 0f;

		for (int i = 0, imax = cannons.Count; i < imax; ++i)
		{
			Cannon c = cannons[i];

			if (c.canFire)
			{
				if (!firedCannon)
				{
					// Damage and deviation are read once per tick, and only when a cannon is
					// ready. Damage is 2 × maxDamage / cannon count, so a maxDamage of 10 with 4
					// cannons gives 5. Zero damage ends the loop, and the remaining cannons skip
					// aiming this tick.
					damage = baseDamage;
					deviation = baseDeviation;
					if (damage == 0f) break;
				}

				// Try to fire
				if (Fire(c, damage, deviation))
				{
					firedCannon = true;
				}
				else
				{
					c.Aim(Random.value * 0.2f);
				}
			}
			else if (c.canAim)
			{
				c.Aim(Random.value * 0.2f);
			}
		}
	}

	/// <summary>
	/// Try to fire the cannon by finding a nearby enemy.
	/// </summary>

	bool Fire (Cannon c, float damage, float deviation)
	{
		// Can't fire with a damage-less attack
		if (damage == 0f) return false;

		// Find the nearby unit this cannon should aim at
		Vector3 dir = c.trans.rotation * Vector3.forward;
		GameUnit unit = mUnit.GetNearbyUnit(dir, maxYaw, maxRange, GameTarget.Snapping.HostileUnit);
		if (unit == null) return false;

		Vector3 pos = unit.aimTarget != null ?
			unit.aimTarget.position : unit.position + new Vector3(0f, 0.25f, 0f);

		// Ships need to be fired at in the right place
		GameShip ship = unit as GameShip;

		Vector3 self = mTrans.position;
		Vector2 tp = new Vector2(pos.x, pos.z);
		Vector2 sp = new Vector2(self.x, self.z);
		Vector2 diff = tp - sp;
		float mag = diff.magnitude;

		// Normalized only when the distance is not negligible. Otherwise diff stays near zero, and
		// the wind has no effect.
		if (mag > 0.001f) diff *= (1f / mag);

		// Adjust the cannonball velocity by the wind blowing along the firing direction
		Vector3 windVel;
		float windPow;
		GameWind.GetAt(mUnit.position, out windVel, out windPow);
		Vector2 wind2 = new Vector2(windVel.x, windVel.z);
		// Wind along the firing line adds up to 10% per unit of dot × power. For example, a base
		// of 16 with a unit tailwind at power 1 gives 17.6, and a headwind gives 14.4.
		float vel = baseVelocity * (1f + 0.1f * Vector2.Dot(diff, wind2) * windPow);

		if (ship != null)
		{
			// This leads a moving ship. A target 8 away at velocity 16 takes 0.5s, so the aim
			// moves by half of its movement velocity.
			float time = mag / vel;
			pos += ship.movementVelocity * time;
		}

		return Fire(c, pos, damage, deviation, vel, baseCrit);
	}

	/// <summary>
	/// Fire at a specific position.
	/// </summary>

	public bool Fire (Cannon c, Vector3 pos, float damage, float deviation, float velocity, float crit,
		bool playSound = true, bool resetCooldown = true, byte type = 0, bool forceType = false)
	{
		if (!c.CanFireAt(pos)) return false;

		// Since all cannons from the unit point at them same target,
		// we need to add a small random variance so all cannon balls aren't identical.
		if (mUnit is GameShip)
		{
			Vector3 forward = mUnit.transform.forward;
			// Jitters the aim by up to ±0.75 along the firer's forward axis, and only for ships.
			pos += forward * Random.Range(-0.75f, 0.75f);
		}

		Vector3 vel = c.Fire(pos, velocity, deviation, baseRecharge, resetCooldown);

		// Critical hits
		bool isCrit = Random.value < crit;
		// A crit doubles the damage. Random.value is never negative, so a negative crit chance
		// never crits and instead scales damage down: -0.25 gives 0.75×.
		if (isCrit) damage *= 2f;
		else if (crit < 0f) damage *= (1f + crit);

		// Damage needs to be fuzzed a bit to make battles more lively
		if (damage > 0f)
		{
			// Damage is fuzzed by ±15%. Zero or negative damage spawns nothing and returns false.
			damage *= Random.Range(0.85f, 1.15f);

			// Figure out the cannonball type if it hasn't been set yet
			if (!forceType)
			{
				// Unless forceType is set, a non-crit shot is always Regular. A crit on a Regular
				// or Critical type is upgraded with this priority: corrosive, then explosive, then
				// shredding.
				if (!isCrit)
				{
					type = (byte)Projectile.Type.Regular;
				}
				else if (type == (byte)Projectile.Type.Regular || type == (byte)Projectile.Type.Critical)
				{
					if (mUnit.GetStat(GameTools.statCorrosive, true) > 0)
					{
						type = (byte)Projectile.Type.Corrosive;
					}
					else if (mUnit.GetStat(GameTools.statExplosive, true) > 0)
					{
						type = (byte)Projectile.Type.Explosive;
					}
					else if (mUnit.GetStat(GameTools.statShredding, true) > 0)
					{
						type = (byte)Projectile.Type.Shredding;
					}
					else type = (byte)Projectile.Type.Critical;
				}
			}

			// Spawned locally first. It is sent only to others, so the sender doesn't spawn it
			// twice. The RFC id 20 must match OnFire.
			OnFire(c.trans.position, vel, damage, type, playSound);

			// Send a network notification if connected to a TNet server
			if (TNManager.isConnected)
			{
				tno.Send(20, Target.Others, c.trans.position, vel, damage, type, playSound);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Receive a "fire!" notification.
	/// </summary>

	[TNet.RFC(20)]
	void OnFire (Vector3 pos, Vector3 vel, float damage, byte type, bool playSound)
	{
		if (fireEffect != null)
		{
			// The sound plays only when fireEffect is set.
			if (playSound)
			{
				GameTools.PlaySound(GameAudio.instance.cannonFire, 1f, Random.Range(0.8f, 1.2f), pos, false);
			}

			Transform t = fireEffect.transform;
			t.position = pos;
			t.rotation = Quaternion.LookRotation(vel);
			fireEffect.Emit(10);
		}

		// Types without a case below fall back to the regular cannonball prefab.
		GameObject go = Drararix.GamePrefabs.instance.regularCannonball;
		Projectile.Type pt = (Projectile.Type)type;

		if (GameConfig.useBetaFeatures)
		{
			switch (pt)
			{
				case Projectile.Type.Critical: go = Drararix.GamePrefabs.instance.critCannonballB; break;
				case Projectile.Type.Corrosive: go = Drararix.GamePrefabs.instance.corrosiveCannonballB; break;
				case Projectile.Type.Shredding: go = Drararix.GamePrefabs.instance.shreddingCannonballB; break;
				case Projectile.Type.Explosive: go = Drararix.GamePrefabs.instance.explosiveCannonballB; break;
			}
		}
		else
		{
			switch (pt)
			{
				case Projectile.Type.Critical: go = Drararix.GamePrefabs.instance.critCannonball; break;
				case Projectile.Type.Corrosive: go = Drararix.GamePrefabs.instance.corrosiveCannonball; break;
				case Projectile.Type.Shredding: go = Drararix.GamePrefabs.instance.shreddingCannonball; break;
				case Projectile.Type.Explosive: go = Drararix.GamePrefabs.instance.explosiveCannonball; break;
			}
		}

		go = Drararix.DynamicRoot.Create(go, pos, Quaternion.identity, false);
		go.rigidbody.velocity = vel;

		Projectile pr = go.GetComponent<Projectile>();
		pr.damage = damage;
		pr.source = mUnit;
		pr.factionID = mUnit.factionID;
		pr.type = (Projectile.Type)type;

		// Pre-emptive collision exemption, required if projectiles are being created at high frequency (such as torpedoes)
		Collider c = go.GetComponentInChildren<Collider>();
		
		// Turning off collisions with the owner's colliders stops a ball spawned inside its own
		// hull from hitting it.
		if (c && c.enabled)
		{
			Collider[] cols = mUnit.colliders;
			
			foreach (Collider cb in cols)
			{
				if (cb && cb.enabled) Physics.IgnoreCollision(cb, c, true);
			}
		}
	}
}
