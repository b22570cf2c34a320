/*
 * When the barrel is destroyed it detonates once. It stops its particles, unparents the detach
 * objects so they linger for 4 seconds, and spawns a water explosion effect at water level. It
 * then pushes and damages units whose rigidbodies lie within 5 units of a point 1 unit above that
 * effect. Ships take distance-scaled damage that buffs or talents can reduce, and other units use
 * a separate falloff.
 */
using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Explosive barrel that damages and pushes away nearby units when it goes off.
/// </summary>

public class ExplosiveBarrel : Projectile
{
	public GameObject[] detach;

	public override void Destroy()
	{
		// Clearing mArmed first makes any later call return here, so the explosion runs at most
		// once.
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
				// Moving each object under DynamicRoot lets it outlive the barrel until its own
				// 4-second destroy.
				obj.transform.parent = DynamicRoot.instance.transform;
				Destroy(obj, 4f);
			}
		}

		Vector3 pos = transform.position;
		if (pos.y < 0f) pos.y = 0f;

		GameObject splash = DynamicRoot.Create("Prefabs/Explosion - Water", pos, Quaternion.identity);
		Destroy(splash, 4f);

		pos.y += 1f;
		float radius = 5f;
		float force = 50000f;
		Collider[] cols = Physics.OverlapSphere(pos, radius);
		List<Rigidbody> rbs = new List<Rigidbody>();

		foreach (Collider col in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(col.gameObject);

			// The rbs list makes a rigidbody with several colliders take damage only once.
			if (rb != null && !rbs.Contains(rb))
			{
				rbs.Add(rb);
				if (mRb == rb) continue; // Shouldn't be colliding with itself

				GameUnit unit = rb.GetComponent<GameUnit>();
				if (unit == null || !unit.isActive || unit == mDirectHit) continue;

				GameShip ship = unit as GameShip;

				if (ship != null)
				{
					ship.AddExplosionForce(force, pos, radius);
					float dist = Vector3.Distance(ship.position, pos);
					float range = radius - ship.radius;
					// With radius 5, ship.radius 1 and dist 3, range is 4 and factor is 1 - 0.5 =
					// 0.5. The Lerp then gives 0.375. If the ship's radius is 5 or more, range is
					// not positive and damage is full.
					float factor = (range > 0f) ? 1f - Mathf.Clamp01((dist - ship.radius) / range) : 1f;
					factor = Mathf.Lerp(factor, factor * factor, 0.5f);

					float dmg = damage * factor;

					if (ship.player == null)
					{
						BuffUtility bu = ship.GetBuff<BuffUtility>(false);
						// A BuffUtility strength of 1 leaves 15% of the damage.
						if (bu != null) dmg *= (0.15f + 0.85f * Mathf.Clamp01(1f - bu.strength));
					}
					else
					{
						int spec = ship.player.Get<int>("spec");
						// The talent strength acts as a percentage, so 100 halves the damage.
						if (spec == (int)Specialization.Defense) dmg = Mathf.Lerp(dmg, dmg * 0.5f, 0.01f * ship.GetTalentStrength("Def3"));
					}

					ApplyDirectDamage(ship, dmg, 0f);
				}
				else
				{
					float dist = Vector3.Distance(unit.position, pos);
					// Damage is full within 2 units and falls to zero at 5; at 3.5 it is 0.5,
					// which the next line turns into 0.375.
					float factor = 1f - Mathf.Clamp01((dist - 2f) / (radius - 2f));
					factor = Mathf.Lerp(factor, factor * factor, 0.5f);
					ApplyDirectDamage(unit, damage * factor, 0f);
				}
			}
		}

		damage = 0f;
		if (detach == null || detach.Length == 0) DynamicRoot.Destroy(gameObject);
		else Destroy(gameObject);
	}

	/// <summary>
	/// Direct hits to sails deal reduced damage.
	/// </summary>

	protected override float GetSailDamage (float damage)
	{
		return damage * 0.25f;
	}
}
