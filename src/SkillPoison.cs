using UnityEngine;
using TNet;
using Drararix;

//=================================================================================
// Lobs a poison barrel at the targeted spot.
//=================================================================================

public class SkillPoison : TargetableSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 3)) };
			return reqRes;
		}
	}

	public override string skillIcon { get { return "Skill - Poison"; } }
	public override SkillType type { get { return (mUnit.player != null ? SkillType.Combat : SkillType.Generic); } }
	public override bool groundTargetOnly { get { return true; } }

	public override float cooldown
	{
		get
		{
			// Every player ship gets this reduction. The spec filter is passed into
			// GetTalentStrength rather than checked here.
			if (mUnit.player != null)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2", (int)Specialization.Offense));
			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 20; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }

	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	public override bool isUsable
	{
		get
		{
			// Don't do the move if enemies are contesting the siege point the ship is on
			if (!base.isUsable || (mUnit.player != null && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)) return false;
			return true;
		}
	}

	protected override void OnUse(Vector3 pos)
	{
		base.OnUse(pos);

		// Add some randomization to it
		float deviation = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy));
		pos.x += Random.Range(-deviation, deviation);
		pos.z += Random.Range(-deviation, deviation);

		// Determine the velocities based on where it's heading
		Vector3 from = mUnit.position + Vector3.up;
		Vector3 ang = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(from, pos, 2f);

		float duration, bonusAmount;

		// The out order is bonusAmount, then duration, as in Inferno.
		if (mUnit.GetTalentData("Poison", out bonusAmount, out duration))
		{
			var ship = mUnit as GameShip;

			// Apply a slight nerf to the poison duration if the ship belongs to a player
			if (ship != null && ship.player != null)
			{
				// The duration moves 10% toward duration x scaleSupport. Duration 10 with
				// scaleSupport 0.5 gives 9.5.
				duration = Mathf.Lerp(duration, duration * ship.scaleSupport, 0.1f);
			}

			bool cling = (mUnit.GetStat(GameTools.statSticky) > 0);
			// A crit doubles the duration and forces clinging.
			if (mUnit.doCrit) { duration *= 2f; cling = true; }
			// Unlike Inferno, strength is the talent percent alone and is not scaled by unit
			// stats, e.g. 30 gives 0.3.
			bonusAmount *= 0.01f;

			if (mUnit.player != null)
			{
				int spec = mUnit.player.specialization;

				if (spec == (int)Specialization.Offense)
				{
					// Offense spec overrides cling entirely, including a crit's or sticky stat's
					// cling.
					cling = mUnit.GetTalentStrength("Off3", (int)Specialization.Offense) > 0f;
				}
				else if (spec == (int)Specialization.Support)
				{
					bonusAmount *= (1f + 0.01f * mUnit.GetTalentStrength("Sup3", (int)Specialization.Support));
				}
			}

			// Unlike OnInferno, duration comes before strength here, so the argument order must
			// match OnPoison.
			tno.Send("OnPoison", Target.All, from, vel, ang, Random.Range(0.8f, 1.2f), duration, bonusAmount, cling);
		}
	}

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 aim = target.aimPosition;

		// If shooting at an NPC ship guesstimate the position it will be in
		GameShip ship = target as GameShip;

		if (ship)
		{
			// Estimated travel time is half the flat distance to the target
			float eta = GameTools.GetFlatDistance(target.position, mUnit.position) * 0.5f;
			// Propagate the aim position using the estimated time of travel
			aim += ship.movementVelocity * eta;
		}
		return aim;
	}

	[RFC]
	void OnPoison (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float duration, float strength, bool cling)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
		var go = DynamicRoot.Create("Prefabs/Poison Barrel", pos, Quaternion.identity);
		var mb = go.rigidbody;
		mb.velocity = vel;
		mb.angularVelocity = angVel;

		// Who fired this projectile and from which cannon
		var proj = go.GetComponent<ExplosiveProjectile>();
		proj.factionID = mUnit.factionID;
		proj.source = mUnit;
		proj.effectDuration = duration;
		proj.effectClings = cling;
		proj.damage = strength;
		proj.type = Projectile.Type.NoDirectDamage;
		var col = go.GetComponentInChildren<Collider>();

		// Physics.IgnoreCollision needs enabled colliders, so destroyed or disabled ones on either
		// side are skipped.
		if (col && col.enabled)
		{
			foreach (var unitCol in mUnit.colliders)
			{
				if (unitCol && unitCol.enabled)
				{
					Physics.IgnoreCollision(unitCol, col);
				}
			}
		}
	}
}
