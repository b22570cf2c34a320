/*
 * Destroy runs at most once per armed projectile. It stops particle emission, moves the detach
 * objects out so they linger for 4 seconds, and lifts the impact point to the ground, or to zero
 * height if the ground is lower. It then spawns the effect, either locally with its target set or
 * through Effect.Create on the owning client only, and removes the projectile.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Simple projectile script used by Ginormous and Big Berthas.
/// </summary>

public class ExplosiveProjectile : Projectile
{
	public string effect;
	public bool localEffect = false;
	public bool effectClings = false;
	public float effectDuration = 5f;
	public GameObject[] detach;

	TNObject mTno;

	protected override void Awake ()
	{
		base.Awake();
		mTno = GetComponent<TNObject>();
	}

	public override void Destroy()
	{
		// Clearing mArmed makes any later call return at once.
		if (!mArmed) return;
		mArmed = false;

		if (mHasParticles)
		{
			mHasParticles = false;
			for (int i = 0; i < particles.Length; ++i) particles[i].enableEmission = false;
		}

		if (detach != null)
		{
			foreach (GameObject obj in detach)
			{
				if (obj == null) continue;
				// Reparenting lets these objects outlive the projectile until their own 4-second
				// destroy.
				obj.transform.parent = DynamicRoot.instance.transform;
				Destroy(obj, 4f);
			}
		}

		Vector3 pos = mTrans.position;
		float height = Mathf.Max(0f, GameTools.SampleHeight(pos));

		if (pos.y < height) pos.y = height;
		if (mDirectHit) effectClings = true;

		if (localEffect)
		{
			GameObject fx = DynamicRoot.Create(effect, pos, Quaternion.identity);
			Effect eff = fx.GetComponent<Effect>();

			if (eff != null)
			{
				eff.factionID = factionID;
				eff.source = source;
				eff.duration = effectDuration;
				eff.strength = damage;

				if (mDirectHit)
				{
					eff.targetID = mDirectHit.id;
				}
				else if (effectClings && eff.source != null)
				{
					GameShip ship = eff.source as GameShip;

					if (ship != null)
					{
						// With no direct hit, the effect attaches to the nearest hostile ship
						// within 4 units of the impact.
						GameShip closest = ship.FindClosest(pos, 4f, GameConfig.Reaction.Hostile);
						if (closest != null) eff.targetID = closest.id;
					}
				}
			}
		}
		else if ((mTno != null && mTno.isMine) || (mTno == null && source != null && source.tno.isMine))
		{
			// Only the owner calls Effect.Create, so the effect is not spawned once per client.
			Effect.Create(effect, pos, damage, effectDuration, source, effectClings);
		}

		damage = 0f;

		if (mTno != null)
		{
			if (mTno.isMine) mTno.DestroySelf();
		}
		else if (detach == null || detach.Length == 0) DynamicRoot.Destroy(gameObject);
		else Destroy(gameObject);
	}
}
