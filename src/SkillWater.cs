/*
 * Lobs a water barrel in a mortar arc at a chosen point, costing powder, with a strength taken
 * from the unit's maxSupport rather than from its guns. The owner picks the scattered landing
 * point, launch velocity, spin, sound pitch and strength in OnUse. It then sends them through
 * OnWater to all clients, so each client spawns a barrel with the same values.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Distant damage-dealing skill.
/// </summary>

public class SkillWater : TargetableSkill
{
	/// <summary>
	/// Built on first read and kept afterward.
	/// </summary>
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				// For example, a cost multiplier of 2 gives 6 powder.
				reqRes = new NamedInt[] { new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 3f)) };
			}
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			// Support specialists lerp toward zero by the talent percent: a talent strength of 50
			// with a base cooldown of 15 gives 7.5 seconds.
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Support)
			{
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));
			}
			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Water"; } }
	public override float baseCooldown { get { return 15f; } }
	public override bool isAffectedByFog { get { return false; } }
	public override float targetRadius { get { return 4f; } }
	public override float maxRange { get { return 14f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	public override bool isUsable
	{
		get
		{
			// Blocked when a player unit flying the white flag buff is in a contested zone.
			if (!base.isUsable ||
				((mUnit.player != null && mUnit.HasBuff<BuffWhiteFlag>()) &&
				GameZone.isContested))
				return false;

			return true;
		}
	}

	/// <summary>
	/// Attack the specified target.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		GameShip ship = target as GameShip;

		// Leads a moving ship by flat distance over 2: a target 10 away is led by 5 times its
		// velocity.
		if (ship) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / 2f);
		return pos;
	}

	/// <summary>
	/// Use the skill with the specified direction.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		float accuracy = mUnit.GetStat(GameTools.statAccuracy, true);
		// The scatter is 0.3 of the accuracy-based deviation angle, added straight to x and z as
		// world units.
		float devAngle = 0.3f * GameTools.GetDeviationAngle(accuracy);
		pos.x += Random.Range(-devAngle, devAngle);
		pos.z += Random.Range(-devAngle, devAngle);

		Vector3 spawn = mUnit.position + Vector3.up;
		Vector3 angVel = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		Vector3 vel = Cannon.CalculateMortarVelocity(spawn, pos, 2f);
		float strength = GetHealing(mUnit.maxSupport);

		// A critical hit doubles the strength.
		if (mUnit.doCrit) strength *= 2f;
		tno.Send("OnWater", Target.All, spawn, vel, angVel, Random.Range(0.8f, 1.2f), strength);
	}

	/// <summary>
	/// Calculate how much damage will this skill do, given this level of diplomacy.
	/// </summary>

	static public float GetHealing (float diploStat)
	{
		// For example, a maxSupport of 10 gives 70.
		return diploStat * 7f;
	}

	/// <summary>
	/// Fire a barrel of water.
	/// </summary>

	[RFC]
	protected void OnWater (Vector3 pos, Vector3 vel, Vector3 angVel, float pitch, float strength)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos);

		GameObject go = Drararix.DynamicRoot.Create("Prefabs/Water Barrel", pos, Quaternion.identity);
		Rigidbody rb = go.rigidbody;
		rb.velocity = vel;
		rb.angularVelocity = angVel;

		Projectile proj = go.GetComponent<Projectile>();
		proj.factionID = mUnit.factionID;
		proj.source = mUnit;
		proj.damage = strength;
		proj.type = Projectile.Type.IgnoreDefense;
		// The barrel ignores the launcher's own colliders so it cannot hit the ship that fired it.
		proj.IgnoreCollision(go.GetComponentInChildren<Collider>(), mUnit.colliders);
	}
}
