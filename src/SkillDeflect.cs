using UnityEngine;

/// <summary>
/// Deflect skill: grants a damage resistance buff.
/// </summary>

public class SkillDeflect : GameSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Built on first access, so costMultiplier is read only once. A multiplier of 1.5
			// gives 6 wood and 6 stone.
			if (reqRes == null)
				reqRes = new NamedInt[]
				{
					new NamedInt("wood", Mathf.RoundToInt(4f * GameZone.costMultiplier)),
					new NamedInt("stone", Mathf.RoundToInt(4f * GameZone.costMultiplier))
				};

			return reqRes;
		}
	}

	/// <summary>
	/// Apply the defensive 2 talent reduction.
	/// </summary>

	public override float cooldown
	{
		// With Defense spec, the Def2 strength is a percent taken off the cooldown. At 50 it gives
		// 18s → 9s.
		get
		{
			// Apply the defensive 2 talent reduction
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Def2"));

			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Deflect"; } }
	public override SkillType type { get { return SkillType.Combat; } }
	/// <summary>
	/// This does not consult base.isUsable; it depends only on health being below 0.85.
	/// </summary>
	public override bool isUsable { get { return (unit.health < 0.85f); } }
	public override float baseCooldown { get { return 18f; } }

	/// <summary>
	/// Name of the spec that applies to the ability.
	/// </summary>

	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	/// <summary>
	/// Apply the Deflect buff.
	/// </summary>

	protected override void OnActivate ()
	{
		// The player's own ship has to pay for the skill
		if (MyPlayer.myShip != mUnit || MyPlayer.SubtractResources(requiredResources))
		{
			float duration, resistance;
			// Resources are already spent when the talent is missing, and then no buff is added.
			bool hasTalent = mUnit.GetTalentData("Deflect", out duration, out resistance);

			// Double the effect for critical successes
			if (mUnit.doCrit) resistance *= 2f;

			if (hasTalent)
				mUnit.AddBuff("BuffDeflect", duration, resistance);
		}
		// The skill always deactivates, including when payment fails.
		Deactivate();
	}
}
