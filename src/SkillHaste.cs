/*
 * Puts a timed attack-speed buff on the unit, sized by its Haste talent data and doubled on a
 * crit. Wood is charged only when the unit is the local player's ship. The skill deactivates after
 * every activation, whether or not the buff was applied.
 */
using UnityEngine;

//================================================
// Increases the attack speed of the ship.
//================================================

public class SkillHaste : GameSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Built once and cached, so a later change to the cost multiplier isn't picked up; a
			// multiplier of 1.3 gives 10.4, rounded to 10 wood.
			if (reqRes == null) reqRes = new NamedInt[] { new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 8)) };
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			// Lerp clamps its factor, so Def2 strength 25 cuts a base of 30 to 22.5, and 100 or
			// more reaches zero.
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Def2"));
			return base.cooldown;
		}
	}

	public override float baseCooldown { get { return 30; } }
	public override string skillIcon { get { return "Skill - Haste"; } }
	public override SkillType type { get { return SkillType.Combat; } }

	public override bool isUsable { get { return (mUnit.health < 0.7f || mUnit.secondaryHealth < 0.7f) && !mUnit.isQuestUnit; } }
	public override string cooldownReductionSpecName { get { return GameTools.specDefense; } }

	// Increase the ship's attack speed
	protected override void OnActivate ()
	{
		// Other units skip payment, while the local ship goes on only if the resources were
		// actually subtracted.
		if (MyPlayer.myShip != mUnit || MyPlayer.SubtractResources(requiredResources))
		{
			float duration, bonusAmount;

			if (mUnit.GetTalentData("Haste", out duration, out bonusAmount))
			{
				if (mUnit.doCrit) bonusAmount *= 2f;
				mUnit.AddBuff("BuffHaste", duration, bonusAmount);
			}
		}

		Deactivate();
	}
}
