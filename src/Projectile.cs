/*
 * Moves a fired physics projectile from launch to removal: OnEnable resets its per-flight state,
 * FixedUpdate restores collisions with its launcher and handles entry into the water, LateUpdate
 * ages it, and OnCollisionEnter resolves a hit. mArmed is the shared switch: while it is true the
 * projectile can deal damage, and Destroy clears it once, stops particle emission and removes the
 * object after 1.5 seconds. ApplyDirectDamage scales hull damage by target armor against source
 * piercing, scales sail damage for ships, and applies extra rules for each Type.
 */
using UnityEngine;
using System.Collections;
using Drararix;
using TNet;

public class Projectile : MonoBehaviour
{
    public enum Type : byte
    {
        Regular=0,
        Critical=1,
        Corrosive=2,
        Shredding=3,
        Explosive=4,
        IgnoreDefense=5,
        NoDirectDamage=6,
    }

	/// <summary>
	/// Runtime hit data; Destroy sets damage to zero so a disarmed projectile carries none.
	/// </summary>
	[System.NonSerialized] public Projectile.Type type;
	[System.NonSerialized] public GameUnit source;
	[System.NonSerialized] public int factionID;
	[System.NonSerialized] public float damage;
	[System.NonSerialized] public int hitCount = 0;

	public ParticleSystem[] particles;
	public Renderer mainRenderer;
	public float maxLifetime = 4f;

	[Range(0f, 1f)] public float armorEffect = 1f;
	[Range(0f, 1f)] public float piercingEffect = 1f;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Rigidbody mRb;
	[System.NonSerialized] protected float mDrag;
	[System.NonSerialized] protected float mLife = 0f;
	[System.NonSerialized] protected bool mArmed = true;
	[System.NonSerialized] protected bool mHasParticles = true;
	[System.NonSerialized] protected bool mSplash = true;
	[System.NonSerialized] protected float[] mStartingAlpha;
	[System.NonSerialized] protected FOWRenderers mFR;

	/// <summary>
	/// Time after which the ignored collisions are restored; OnEnable and IgnoreCollision set it
	/// one second ahead.
	/// </summary>
	[System.NonSerialized] protected float mResetTime = 0f;
	[System.NonSerialized] protected GameUnit mDirectHit;

	[HideInInspector] public Collider[] disabledCollisionColliders;
	[HideInInspector] public Collider myCollider;

	public Rigidbody cachedRB { get { return mRb; } }

	/// <summary>
	/// Counts as visible unless the fog-of-war renderers or the main renderer report hidden; a
	/// missing component does not hide it.
	/// </summary>
	protected bool isVisible
	{
		get
		{
			return (mFR == null || mFR.isVisible) &&
				(mainRenderer == null || mainRenderer.isVisible);
		}
	}

	protected virtual void Awake()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
		mFR = GetComponent<FOWRenderers>();
		if (particles != null && particles.Length > 0)
		{
			mStartingAlpha = new float[particles.Length];

			for (int i = 0, imax = particles.Length; i < imax; ++i)
			{
				var ps = particles[i];
				mStartingAlpha[i] = ps.startColor.a;
			}
		}
		// Awake requires a Rigidbody, and the drag is cached so OnEnable can undo the extra drag
		// added on entering the water.
		mDrag = mRb.drag;
	}

	protected void OnEnable ()
	{
		hitCount = 0;
		mLife = 0f;
		mHasParticles = true;
		mSplash = true;
		mArmed = true;
		mRb.drag = mDrag;
		mResetTime = Time.time + 1f;
		if (mainRenderer != null) mainRenderer.enabled = true;
		for (int i = 0; i < particles.Length; ++i) particles[i].enableEmission = true;
	}

	/// <summary>
	/// Any earlier ignore set is restored first, then collisions between myCollider and each listed
	/// collider are turned off until FixedUpdate restores them about a second later.
	/// </summary>
	public void IgnoreCollision (Collider myCollider, Collider[] otherColliders)
	{
		if (disabledCollisionColliders != null) DisableCollision();
		mResetTime = Time.time + 1f;
		this.myCollider = myCollider;
		disabledCollisionColliders = otherColliders;

		if (myCollider)
		{
			foreach (Collider col in otherColliders)
			{
				if (col)
				{
					Physics.IgnoreCollision(col, myCollider, true);
				}
			}
		}
	}

	/// <summary>
	/// Turns collisions back on, but only for colliders whose parent rigidbody is not kinematic and
	/// only while this rigidbody is not kinematic; otherwise the stored list stays in place.
	/// </summary>
	public void DisableCollision ()
	{
		if (this && mRb && !mRb.isKinematic && disabledCollisionColliders != null)
		{
			if (myCollider && myCollider.gameObject.activeInHierarchy)
			{
				foreach (Collider col in disabledCollisionColliders)
				{
					if (col && col.gameObject.activeInHierarchy)
					{
						var rb = col.GetComponentInParent<Rigidbody>();
						if (rb && !rb.isKinematic) Physics.IgnoreCollision(col, myCollider, false);
					}
				}
			}
			disabledCollisionColliders = null;
			myCollider = null;
		}
	}

	protected void FixedUpdate ()
	{
		if (disabledCollisionColliders != null && mResetTime < Time.time)
		{
			mResetTime = 0f;
			DisableCollision();
		}

		var pos = mTrans.position;
		// The water surface is treated as y = 0.
		bool underWater = pos.y < 0f;

		if (underWater)
		{
			// mSplash limits the splash to once per flight; drag 5 slows the sinking shot, and the
			// splash effect appears only when the projectile is visible and quality is above 0.5,
			// placed on the surface and removed after 2 seconds.
			if (mSplash)
			{
				mSplash = false;
				mRb.drag = 5f;

				if (isVisible)
				{
					if (mainRenderer != null) mainRenderer.enabled = false;

					if (GraphicsQuality.level > 0.5f)
					{
						pos.y = 0f;
						var go = DynamicRoot.Create(GamePrefabs.instance.cannonballSplash, pos, Quaternion.identity, false);
						DynamicRoot.Destroy(go, 2f);
					}
				}
			}

			if (mArmed) Destroy();
		}
	}

	protected void LateUpdate ()
	{
		// Lifetime only counts while the projectile is armed; once it passes maxLifetime, 4
		// seconds by default, the projectile destroys itself.
		if (mArmed)
		{
			mLife += Time.deltaTime;
			if (mLife > maxLifetime) Destroy();
		}
	}

	protected virtual void OnCollisionEnter (Collision col)
	{
		// A disarmed or sourceless projectile, or any hit while joining a channel, is ignored
		// entirely and does not call Destroy.
		if (!mArmed || source == null || TNManager.isJoiningChannel) return;
		++hitCount;

		var rb = col.rigidbody;

		if (rb != null)
		{
			var unit = rb.GetComponent<GameUnit>();
			mDirectHit = unit;

			if (unit != null && damage != 0f)
			{
				if (unit.hitEffect != null)
				{
					var ps = unit.hitEffect.transform;
					ps.position = mRb.position;

					var vel = -mRb.velocity;
					// The hit effect faces back along the incoming velocity; a velocity below
					// 0.001 squared uses no rotation.
					ps.rotation = (vel.sqrMagnitude > 0.001f) ? Quaternion.LookRotation(vel) : Quaternion.identity;

					if (GraphicsQuality.level > 0.25f)
					{
						unit.hitEffect.Emit(5);
					}
				}

				if (unit.isActive && unit.canBeAttacked)
				{
					// Damage applies only to hostile units unless friendly fire is on.
					if (GameZone.friendlyFire || GameConfig.GetReaction(factionID, unit.factionID) == GameConfig.Reaction.Hostile)
					{
						if (type != Type.NoDirectDamage)
							ApplyDirectDamage(unit, damage);

						// For an Offense source, the armor debuff is refreshed with the Off0
						// strength times one percent of the source's damage stat, so a strength of
						// 10 with a damage stat of 50 gives 5.
						if (unit.isActive && source != null && source.player != null && source.player.Get<int>("spec") == (int)Specialization.Offense)
						{
							float t = source.GetTalentStrength("Off0");

							if (t != 0f)
							{
								t *= 0.01f * source.GetStat(GameTools.statDamage, false);
								var armor = unit.GetBuff<DebuffArmor>(true);
								armor.Refresh(t, 3f);
							}
						}
					}
				}
			}
		}

		// Any collision disarms the projectile, including hits on terrain or on bodies that are
		// not units.
		Destroy();
	}

	/// <summary>
	/// Only Shredding turns the full primary damage into sail damage; subclasses can override this.
	/// </summary>
	protected virtual float GetSailDamage(float damage)
	{
		if (type == Type.Shredding)
			return damage;
		return 0f;
	}

	protected void ApplyDirectDamage(GameUnit target, float primary, float secondary = 0f)
	{
		// A secondary of 0 means the sail damage for ships comes from GetSailDamage.
		if (secondary == 0f && target is GameShip)
		{
			secondary = GetSailDamage(primary);
		}

		if (source != null && !source.CanApplyDamage(target))
			return;

		float max = target.maxHealth;

		if (max > 0f && target.isActive)
		{
			float reduction = 1f;
			float pierce = 1f;
			float inv = 1f;

			if (type != Type.IgnoreDefense)
			{
				reduction = GameTools.GetDamageReduction(target.GetStat(GameTools.statArmor, true));
				pierce = GameTools.GetDamageReduction(source.GetStat(GameTools.statPiercing, true));
				inv = (source != null) ? pierce : reduction;

				if (type == Type.Corrosive)
				{
					if (source != null)
					{
						if (target.player == null || source.player != null)
						{
							float val = 0.35f * source.GetStat(GameTools.statDiplomacy, false);
							var armor = target.GetBuff<DebuffArmor>(true);
							armor.Refresh(val, 3f);
						}
					}

					// A negative reduction is pulled halfway toward 1, so -0.4 becomes 0.3.
					if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.5f);
				}
				else if (type == Type.Explosive)
				{
					// Buildings take 35% more damage and have a negative reduction halved toward
					// 1; other targets move only a quarter of the way, so -0.4 becomes -0.05.
					if (target is GameBuilding)
					{
						primary *= 1.35f;
						if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.5f);
					}
					else if (reduction < 0f) reduction = Mathf.Lerp(reduction, 1f, 0.25f);
				}

				// Primary is scaled by reduction over pierce, so a reduction of 0.8 with a pierce
				// of 0.5 multiplies the damage by 1.6.
				primary *= (reduction / inv);
			}

			if (primary > 0f)
			{
				var tb = target as GameBuilding;
				var ts = target as GameShip;

				primary = GameConfig.AdjustDamage(primary, source, target);

				if (tb != null)
				{
					// A building takes damage only while its secondaryHealth is exactly 1, and the
					// amount is passed as a fraction of maxHealth.
					if (tb.secondaryHealth == 1f)
						tb.AdjustHP(-primary / max, 0f, source, 1f);
				}
				else if (ts != null)
				{
					if (type != Type.IgnoreDefense)
					{
						reduction = GameTools.GetDamageReduction(target.GetStat(GameTools.statSails, true));
						inv = (source != null) ? pierce : secondary;
						secondary *= (reduction / inv);
					}

					secondary = GameConfig.AdjustDamage(secondary, source, target);
					// Hull and sail losses are passed as fractions of maxHealth and maxSailHealth.
					ts.AdjustHP(-primary / max, -secondary / ts.maxSailHealth, source, 1f);

					// Pro tip 7 appears when the local player's ship takes hull damage.
					if (primary > 0f && ts == MyPlayer.myShip)
					{
						UIProTip.Show(7, null, 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// mArmed makes this run only once per flight; the main renderer is hidden only below quality
	/// 0.49, and otherwise it stays visible while the stopped particles fade during the delay.
	/// </summary>
	public virtual void Destroy ()
	{
		if (mArmed)
		{
			mArmed = false;
			damage = 0f;

			if (mHasParticles)
			{
				mHasParticles = false;
				for (int i = 0; i < particles.Length; ++i) particles[i].enableEmission = false;
			}

			if (mainRenderer != null && GraphicsQuality.level < 0.49f) mainRenderer.enabled = false;

			StartCoroutine(DelayedDestroy(1.5f));
		}
	}

	IEnumerator DelayedDestroy (float timer)
	{
		yield return new WaitForSeconds(timer);
		DynamicRoot.Destroy(gameObject);
	}
}
