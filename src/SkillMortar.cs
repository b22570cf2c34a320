using UnityEngine;
using TNet;
using Drararix;

//=============================================================================
// Sends a mortar shell forward, with its direction adjusted by accuracy stat.
//=============================================================================

public class SkillMortar : TargetableSkill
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

	public override string skillIcon { get { return "Skill - Mortar"; } }
	public override SkillType type { get { return (mUnit.player != null ? SkillType.Combat : SkillType.Generic); } }

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Offense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 15; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 5f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }

	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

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

		// The damage this attack will cause
		float damage = GetDamage(Mathf.Lerp(mUnit.maxDamage, mUnit.maxSupport, 0.5f));
		// Support spec adds Sup2 as a percent. Sup2 10 gives 165, and a crit then doubles it to
		// 330.
		damage *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", (int)Specialization.Support);
		if (mUnit.doCrit) damage *= 2f;

		// Send the RFC
		tno.Send("OnMortar", Target.All, from, vel, ang, Random.Range(0.8f, 1.2f), damage);
	}

	/// <summary>
	/// Damage this attack should deal given the 'realistic' supportStat.
	/// </summary>

	static public float GetDamage (float damageStat)
	{
		// Must always be the same on client and server, therefore 'mUnit' should NEVER be used here
		return damageStat * 5f;
	}

	[RFC]
	protected void OnMortar (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);
		var go = DynamicRoot.Create("Prefabs/Explosive Barrel", pos, Quaternion.identity);
		var mb = go.rigidbody;
		mb.velocity = vel;
		mb.angularVelocity = angVel;

		// Who fired this projectile and from which cannon
		var proj = go.GetComponent<Projectile>();
		proj.factionID = mUnit.factionID;
		proj.source = mUnit;
		proj.damage = strength;
		// This shell's damage bypasses the target's defense.
		proj.type = Projectile.Type.IgnoreDefense;
		// Stops the shell from hitting the firing ship's own colliders.
		proj.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
