using UnityEngine;
using TNet;

/// <summary>
/// Chain Shot skill: fires a volley from all cannons at once.
/// </summary>

public class SkillChainShot : TargetableSkill
{
	protected GunnerCrew mGuns;

	public override string skillIcon { get { return "Skill - Chain Shot"; } }
	/// <summary>
	/// At least one cannon is needed to be usable, although CanUse requires two able to fire.
	/// </summary>
	public override bool isUsable { get { return base.isUsable && mGuns.cannons.size != 0; } }
	public override SkillType type { get { return SkillType.Combat; } }
	public override GameTarget.Snapping snapping { get { return (GameTarget.Snapping.Unit | GameTarget.Snapping.Friendly); } }

	/// <summary>
	/// Account for the offensive 2 talent.
	/// </summary>

	public override float cooldown
	{
		// With Offense spec, the Off2 strength is a percent taken off the cooldown. Strength 20
		// gives 5s → 4s. Lerp clamps, so 100 or more gives 0.
		get
		{
			// Apply the offensive 2 talent reduction
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Offense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Off2"));

			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 5f; } }

	/// <summary>
	/// Minimum range.
	/// </summary>

	public override float minRange { get { return 3f; } }

	/// <summary>
	/// Max range is 65% of that of the cannons.
	/// </summary>

	public override float maxRange { get { return (mGuns != null) ? mGuns.maxRange * 0.65f : 0f; } }

	/// <summary>
	/// Allowed target height.
	/// </summary>

	public override float minHeight { get { return 0f; } }
	public override float maxHeight { get { return 5f; } }
	/// <summary>
	/// Targets are picked only on terrain or water.
	/// </summary>
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Water Target"; } }

	/// <summary>
	/// Name of the spec that applies to the ability.
	/// </summary>

	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	/// <summary>
	/// Chain shot is less accurate than regular cannon fire.
	/// </summary>

	public virtual float deviation { get { return mGuns.baseDeviation + 4f; } }

	/// <summary>
	/// Double the regular damage.
	/// </summary>

	public virtual float damage { get { return mGuns.baseDamage * 2f; } }

	/// <summary>
	/// Chain Shot balls are slower.
	/// </summary>

	public virtual float velocity { get { return mGuns.baseVelocity * 0.75f; } }

	/// <summary>
	/// Same critical hit stat as regular cannons.
	/// </summary>

	public virtual float crit { get { return mGuns.baseCrit; } }

	/// <summary>
	/// Automatically grab the guns component.
	/// </summary>

	protected override void Awake ()
	{
		mGuns = GetComponent<GunnerCrew>();
		// Without a GunnerCrew the skill disables itself and base.Awake is skipped.
		if (mGuns == null) enabled = false;
		else base.Awake();
	}

	/// <summary>
	/// Ensure that enough cannons are able to fire at the target.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		if (!CanUse(target.position))
		{
			target.color = Color.yellow;
			return "Target not in view";
		}
		return null;
	}

	/// <summary>
	/// Must have more than 1 gun able to fire for it to be feasible.
	/// </summary>

	public override bool CanUse (Vector3 pos)
	{
		int count = 0;

		for (int i = 0; i < mGuns.cannons.size; ++i)
			if (mGuns.cannons[i].CanFireAt(pos)) ++count;

		// A single cannon able to fire is not enough; two or more are required.
		return count > 1;
	}

	/// <summary>
	/// Tell the gun crew to fire on all cannons.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		// The pro tip is hidden only for the local player's own ship.
		if (mUnit == MyPlayer.myShip)
		{
			// This is an offensive skill so hide the pro tip
			UIProTip.Hide(9, true);
		}

		// Aim slightly above the target position
		pos += Vector3.up * 1.5f;

		// The multipliers stack. Base 10 doubled is 20, Volley 10 gives 22, and Sup2 20 gives
		// 26.4.
		float boost = damage;
		boost *= 1f + 0.01f * mUnit.GetTalentStrength("Volley");
		boost *= 1f + 0.01f * mUnit.GetTalentStrength("Sup2", (int)Specialization.Support);

		// Cannon configuration stats
		float dev = deviation;
		float vel = velocity;
		float cr = crit;

		// Fire each cannon
		for (int i = 0; i < mGuns.cannons.size; ++i)
		{
			Cannon c = mGuns.cannons[i];
			// Every cannon is fired, not only those that CanFireAt accepted.
			mGuns.Fire(c, pos, boost, dev, vel, cr, false, false, (byte)Projectile.Type.Shredding, true);
		}

		// Target.All includes the sender, so the volley sound is not also played locally.
		tno.Send("PlayCSSound", Target.All);
	}

	/// <summary>
	/// Play the volley sound.
	/// </summary>

	[RFC] void PlayCSSound ()
	{
		GameTools.PlaySound(GameAudio.instance.volleyFire, 1f, Random.Range(0.8f, 1.2f), mUnit.position, false, 128);
	}

	/// <summary>
	/// Compensate the aim target for velocity.
	/// </summary>

	protected override Vector3 GetAimTarget (GameUnit target)
	{
		// This uses the same 1.5 lift as OnUse.
		Vector3 pos = target.aimPosition + Vector3.up * 1.5f;
		GameShip ship = target as GameShip;
		// The lead is flat distance divided by shot velocity. At 20 units and velocity 15, the
		// target's movement over 1.33 s is added.
		if (ship) pos += ship.movementVelocity * (GameTools.GetFlatDistance(target.position, mUnit.position) / velocity);
		return pos;
	}
}
