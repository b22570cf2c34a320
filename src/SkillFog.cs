using UnityEngine;
using TNet;

/// <summary>
/// Fog skill. Deploy a mortar that will release a bunch of fog upon impact, obscuring visibility.
/// </summary>

public class SkillFog : TargetableSkill
{
	private NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Built once on first access, so later costMultiplier changes are not picked up.
			if (reqRes == null)
				reqRes = new NamedInt[]
				{
					new NamedInt("powder", Mathf.RoundToInt(3f * GameZone.costMultiplier))
				};

			return reqRes;
		}
	}

	/// <summary>
	/// Account for the support-2 skill.
	/// </summary>

	public override float cooldown
	{
		// Requires Support spec and more than 25 talent points. The 0.7 factor stacks on Sup2: 15s
		// with strength 20 becomes 12s, then 8.4s.
		get
		{
			// Apply the support 2 talent reduction
			if (mUnit.player != null && mUnit.player.talentPoints > 25 && mUnit.player.Get<int>("spec") == (int)Specialization.Support)
				return 0.7f * Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));

			return base.cooldown;
		}
	}

	/// <summary>
	/// Disable if white flag is active and a pirate faction is here.
	/// </summary>

	public override bool isUsable
	{
		get
		{
			// Blocked only for player-owned units flying the white flag in a contested zone.
			if (!base.isUsable || (mUnit.player != null && mUnit.HasBuff<BuffWhiteFlag>() && GameZone.isContested)) return false;
			return true;
		}
	}

	public override string skillIcon { get { return "Skill - Fog"; } }
	public override SkillType type { get { return SkillType.Generic; } }

	public override bool groundTargetOnly { get { return true; } }
	public override float baseCooldown { get { return 15f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 6f; } }
	public override float maxRange { get { return 12f; } }
	public override float minHeight { get { return -0.5f; } }
	/// <summary>
	/// Only water within ±0.5 height is a valid target.
	/// </summary>
	public override float maxHeight { get { return 0.5f; } }
	public override string[] raycastLayers { get { return new string[] { "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }

	/// <summary>
	/// Name of the spec that applies to the ability.
	/// </summary>

	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// Fire a fog barrel for all players.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// The target position is also affected by accuracy (only at 30%)
		float deviation = 0.3f * GameTools.GetDeviationAngle(mUnit.GetStat(GameTools.statAccuracy));
		// Each axis is offset independently, so the impact lands in a square up to deviation from
		// the target.
		pos.x += UnityEngine.Random.Range(-deviation, deviation);
		pos.z += UnityEngine.Random.Range(-deviation, deviation);

		Vector3 start = mUnit.position + Vector3.up;

		// Calculate random angular velocity
		Vector3 ang = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);

		// Fire towards the target
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos, 2f);

		// Get the talent
		float effect, duration;

		// Without Fog talent data no barrel is sent.
		if (mUnit.GetTalentData("Fog", out effect, out duration))
		{
			GameShip ship = mUnit as GameShip;

			// Support boat talents are less effective
			if (ship != null && ship.player != null)
				duration = Mathf.Lerp(duration, duration * ship.scaleSupport, 0.1f);

			bool stick = (mUnit.GetStat(GameTools.statSticky) > 0);

			// A critical success doubles the duration and always makes the fog stick.
			if (mUnit.doCrit)
			{
				duration *= 2f;
				stick = true;
			}

			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Support)
			{
				float sup3 = mUnit.GetTalentStrength("Sup3");

				// A Sup3 strength of 30 lengthens the duration by 30 percent and forces sticking.
				if (sup3 > 0f)
				{
					duration *= 1f + 0.01f * sup3;
					stick = true;
				}
			}

			// Fire the fog barrel for everyone
			tno.Send("OnFogBarrel", Target.All, start, vel, ang, UnityEngine.Random.Range(0.8f, 1.2f), 0.01f * effect, duration, stick);
		}
	}

	/// <summary>
	/// Compensate the aim target for velocity.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		GameShip ship = target as GameShip;
		// This uses the same 2f that OnUse passes to CalculateMortarVelocity. Changing only one of
		// them shifts the lead.
		if (ship) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / 2f);
		return pos;
	}

	// Used to propagate the fog barrels for other players.
	[RFC] void OnFogBarrel(Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength, float duration, bool cling)
	{
		// This runs on every client, including the sender, because the send targets All.
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos, false, 128);

		GameObject obj = Drararix.DynamicRoot.Create("Prefabs/Fog Barrel", pos, Quaternion.identity);
		Rigidbody rb = obj.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		ExplosiveProjectile ep = obj.GetComponent<ExplosiveProjectile>();
		ep.factionID = mUnit.factionID;
		ep.source = mUnit;
		ep.effectDuration = duration;
		ep.effectClings = cling;
		// strength arrives as effect / 100.
		ep.damage = strength;
		// The barrel ignores collisions with the firing unit's own colliders.
		ep.IgnoreCollision(obj.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
