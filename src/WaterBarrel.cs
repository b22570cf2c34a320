/*
 * Turns a projectile into a healing barrel: a collision heals the unit it strikes, then Destroy
 * splashes the area around it. Destroy stops particles, hands detached children to the dynamic
 * root, spawns the water explosion, pushes ships within five units and heals them by distance, and
 * removes nearby owned fire, poison or fog effects. mIgnore, set on a direct hit, keeps that unit
 * from being healed again by the splash. Heal serves both paths.
 */
using UnityEngine;

/// <summary>
/// Slightly modified projectile that can be used for healing.
/// </summary>

public class WaterBarrel : Projectile
{
	[System.NonSerialized] GameUnit mIgnore;

	public GameObject[] detach;

	/// <summary>
	/// Returns whether the specified unit can be healed with this projectile.
	/// </summary>

	bool CanHeal (GameUnit unit)
	{
		if (unit && unit.isActive)
		{
			// Healing is only decided where the source's network object is owned locally; on other
			// clients CanHeal returns false.
			if (source != null && source.tno.isMine)
			{
				return GameConfig.GetReaction(unit, source) != GameConfig.Reaction.Hostile;
			}
		}
		return false;
	}

	/// <summary>
	/// Heal units that get hit by the water barrel.
	/// </summary>

	protected override void OnCollisionEnter (Collision col)
	{
		if (mArmed && source)
		{
			mArmed = false;
			UnityEngine.Rigidbody rb = col.rigidbody;

			if (rb != null)
			{
				GameUnit unit = rb.GetComponent<GameUnit>();

				if (unit != null && CanHeal(unit))
				{
					mArmed = false;
					mIgnore = unit;
					Heal(unit, GameConfig.AdjustDamage(damage, source, unit));
				}
			}
		}

		Destroy();
	}

	/// <summary>
	/// Destroy this projectile, spawning an explosion effect.
	/// </summary>

	public override void Destroy ()
	{
		if (mHasParticles)
		{
			mHasParticles = false;
			for (int i = 0; i < particles.Length; ++i) particles[i].enableEmission = false;
		}

		if (detach != null)
		{
			foreach (GameObject go in detach)
			{
				if (go == null) continue;
				// Reparenting lets these children outlive the barrel, which is destroyed below,
				// for four more seconds.
				go.transform.parent = Drararix.DynamicRoot.instance.transform;
				Destroy(go, 4f);
			}
		}

		Vector3 pos = mTrans.position;
		// The explosion is clamped to the water surface when the barrel has sunk below it.
		if (pos.y < 0f) pos.y = 0f;

		GameObject exp = Drararix.DynamicRoot.Create("Prefabs/Explosion - Water Barrel", pos, Quaternion.identity);
		Object.Destroy(exp, 4f);

		pos.y += 1f;
		float radius = 5f;
		float force = 25000f;
		
		// Push the units away
		Collider[] cols = Physics.OverlapSphere(pos, radius);
		TNet.List<Rigidbody> rbs = new TNet.List<Rigidbody>();

		foreach (Collider col in cols)
		{
			Rigidbody rb = NGUITools.FindInParents<Rigidbody>(col.gameObject);

			// Several colliders can share one rigidbody, so the list keeps a ship from being
			// pushed or healed twice; the barrel's own body is then skipped.
			if (rb != null && !rbs.Contains(rb))
			{
				rbs.Add(rb);
				if (mRb == rb) continue;

				GameUnit unit = rb.GetComponent<GameUnit>();
				GameShip ship = unit as GameShip;
				if (ship == null) continue;

				ship.AddExplosionForce(force, pos, radius);

				if (mIgnore != unit && CanHeal(unit))
				{
					float dist = Vector3.Distance(ship.position, pos);
					float maxRange = radius - ship.radius;
					float heal = (maxRange > 0f ? 1f - Mathf.Clamp01((dist - ship.radius) / maxRange) : 1f);
					heal = Mathf.Lerp(heal, heal * heal, 0.5f);
					heal *= GameConfig.AdjustDamage(damage, source, unit);
					Heal(ship, heal);
				}
			}
		}

		// Stop fire, poison and fog effects
		for (int i = 0; i < Effect.list.size; )
		{
			AreaEffect ef = Effect.list[i] as AreaEffect;

			if (ef && ef.tno.isMine)
			{
				if (ef is InfernoEffect || ef is PoisonEffect || ef is FogEffect)
				{
					// Strong support sources reach 5 flat units (25 squared) and clear every
					// match, since continue skips ++i after RemoveAt shifts the list; otherwise
					// reach is 4 units and only the first match goes.
					bool strong = source != null && source.player != null && source.player.talentPoints > 25 && source.player.specialization == (int)Specialization.Support;

					if (GameTools.GetFlatSqrDistance(ef.position, pos) < (strong ? 25f : 16f))
					{
						Effect.list.RemoveAt(i);
						ef.DestroySelf();
						if (strong) continue;
						break;
					}
				}
			}
			++i;
		}

		damage = 0f;

		if (detach == null || detach.Length == 0)
		{
			Drararix.DynamicRoot.Destroy(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Heal the specified unit by the specified amount.
	/// </summary>

	private void Heal (GameUnit unit, float heal)
	{
		float percent = heal / unit.maxHealth;

		// Heals under one percent of max health are dropped with no text or HP change.
		if (percent > 0.01f)
		{
			if (percent > 0.2f && unit.health < 0.6f && unit.player == null && source != unit && source is GameShip)
			{
				AIShip ai = unit.GetComponent<AIShip>();

				if (ai != null)
				{
					if (source.player != null || ai.PrepareToSpeak())
					{
						ai.SayRandomHealThanks(source as GameShip, 3f);
					}
				}
			}

			int h = Mathf.RoundToInt(heal);
			if (percent > 0.5f) unit.AddHudText("* +" + h + " *", Color.green, 1f);
			else unit.AddHudText("+" + h, Color.green, 0f);

			float duration = 0.6f;

			if (source != null)
			{
				if (source.player != null)
				{
					if (source.player != null && source.player.Get<int>("spec") == (int)Specialization.Support)
						duration += 0.01f * source.GetTalentStrength("Sup3");
				}
				else
				{
					// Integer math: challenge level 6 gives 6*4/2 = 12, adding 0.12; the cap of 30
					// limits it to 0.3, and level 1 gives -3, shortening it.
					float extra = 0.01f * Mathf.Min(30, 6 * (GameZone.challengeLevel - 2) / 2);
					duration += extra;
				}
			}

			unit.AdjustHP(heal / unit.maxHealth, 0f, source, duration);
		}
	}
}
