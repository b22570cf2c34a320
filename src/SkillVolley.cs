using UnityEngine;

/// <summary>
/// Volley skill mechanics.
/// </summary>

public abstract class SkillVolley : TargetableSkill
{
	protected GunnerCrew mGuns;
	/// <summary>
	/// A unit with no cannons can never volley.
	/// </summary>
	public override bool isUsable { get { return base.isUsable && mGuns.cannons.size != 0; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.HostileUnit; } }
	public override string skillIcon { get { return "Skill - Volley"; } }

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Offense)
			{
				// Offense spec removes 1% of the cooldown per point of Off2. Base 6 with strength
				// 20 gives Lerp(6, 0, 0.2) = 4.8. Lerp clamps, so 100 or more gives 0.
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));
			}
			return base.cooldown;
		}
	}

	public override float minRange { get { return 3f; } }
	public override float maxRange { get { return (mGuns != null) ? mGuns.maxRange : 0f; } }
	public override float minHeight { get { return 0f; } }
	public override float maxHeight { get { return 5f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }
	public override float baseCooldown { get { return 6f; } }
	public override string cooldownReductionSpecName { get { return GameTools.specOffense; } }

	/// <summary>
	/// Projectile deviation angle. Kept virtual so that other skills like Barrage can reuse this one.
	/// </summary>

	protected virtual float deviation { get { return mGuns.baseDeviation; } }
	protected virtual float velocity { get { return mGuns.baseVelocity; } }
	protected virtual float crit { get { return mGuns.baseCrit; } }
	protected virtual float damage { get { return mGuns.baseDamage * 2.5f; } }

	/// <summary>
	/// Find the gun swarm.
	/// </summary>

	protected override void Awake ()
	{
		mGuns = GetComponent<GunnerCrew>();
		// Without a GunnerCrew the component disables itself and skips base.Awake, so no raycast
		// masks are built.
		if (mGuns == null) enabled = false;
		else base.Awake();
	}

	/// <summary>
	/// Update the target's destination.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		if (!CanUse(GetAimTarget(mTarget.unit)))
		{
			UIProTip.Show(10, null, 0); // Volley blocked by unit
			target.color = Color.yellow;
			return "Target not in view";  
		}
		return null;
	}

	/// <summary>
	/// Check whether more than one gun can be fired at the specified position.
	/// </summary>

	public override bool CanUse (Vector3 pos)
	{
		int fired = 0;

		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			if (mGuns.cannons[i].CanFireAt(pos))
				++fired;
		}
		// At least two cannons must have a line to the point; one is not enough.
		return fired > 1;
	}

	/// <summary>
	/// Attack the specified target.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		Vector3 pos = target.aimPosition;
		GameShip ship = target as GameShip;

		if (ship)
		{
			// Leads a moving ship by its flight time, which is flat distance over baseVelocity. At
			// distance 10, speed 20 and ship velocity 4, the aim moves 2 units ahead.
			pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / mGuns.baseVelocity);
		}
		return pos;
	}

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		if (mUnit == MyPlayer.ship)
		{
			UIProTip.Hide(8, true);	// Basic shots (skill in)
			UIProTip.Hide(10, true);// Volley blocked by unit
			UIProTip.Show(15, null, 0); // Volley close-ups (skill out)
		}

		float damage = this.damage;
		// Talent bonuses multiply: Volley 10 and Sup2 20 give 1.1 * 1.2 = 1.32 times the damage.
		damage *= 1f + 0.01f * mUnit.GetTalentStrength("Volley");
		damage *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", (int)Specialization.Support);
		float deviation = this.deviation;
		float velocity = this.velocity;
		float crit = this.crit;

		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			Cannon cannon = mGuns.cannons[i];
			mGuns.Fire(cannon, pos, damage, deviation, velocity, crit, false, false, (byte)Projectile.Type.Critical, true);
		}

		tno.Send("PlayVS", TNet.Target.All);
	}

	[TNet.RFC]
	protected void PlayVS ()
	{
		GameTools.PlaySound(GameAudio.instance.volleyFire, 1f, Random.Range(0.8f, 1.2f), mUnit.position);
	}
}
