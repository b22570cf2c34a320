/*
 * Defines a one-shot combat skill: the local player's ship pays its resource cost, qualifying
 * hostile units in the caster's sight list each lose HP, then the component destroys itself and
 * clears the owner's flag so isUsable reports false afterward.
 */
using UnityEngine;

//=================================================================================
// Hurts all non-boss enemy units within sight range. Can only be used once.
//=================================================================================

public class SkillIWIN : GameSkill
{
	[System.NonSerialized]
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Built once and cached, so later changes to costMultiplier do not change the cost; a
			// multiplier of 2 gives 40 wood, 100 stone, 300 powder.
			if (reqRes == null) reqRes = new NamedInt[] {
				new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 20)),
				new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 50)),
				new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 150)) };
			return reqRes;
		}
	}

	public override float baseCooldown { get { return 10; } }
	public override string skillIcon { get { return "Skill - Die"; } }
	public override SkillType type { get { return SkillType.Combat; } }

	public override bool isUsable { get { return base.isUsable && mUnit.player != null && mUnit.player.shouldHaveIWIN; } }

	protected override void OnActivate()
	{
		// Only the local player's ship is charged; if it cannot pay, the skill ends with no
		// effect.
		if (MyPlayer.myShip == mUnit && !MyPlayer.SubtractResources(requiredResources))
		{
			Deactivate();
			return;
		}

		mUnit.AddHudText("Die", Color.yellow, 3f);

		var units = mUnit.sightRangeList;

		for (int b = 0; b < units.size; ++b)
		{
			var unit = units[b];

			// Player-owned, quest and inactive units are skipped, as are units with a Boss stat of
			// 2 or more or any nonzero Adversary stat.
			if (unit && unit.isActive && unit.canBeAttacked && !unit.isQuestUnit && unit.player == null &&
				GameConfig.GetReaction(unit, mUnit) == GameConfig.Reaction.Hostile &&
				unit.GetStat("Boss") < 2 &&
				unit.GetStat("Adversary") == 0)
			{
				unit.AdjustHP(-1, 0, mUnit, 1f);
			}
		}

		// Deactivate the skill
		Deactivate();
		// Removing the component makes the skill single use.
		Destroy(this);

		if (mUnit.player != null)
		{
			mUnit.player.shouldHaveIWIN = false;
		}

		// Listeners are told the skill list changed.
		if (MyPlayer.ship == mUnit && MyPlayer.onSkillsChanged != null)
		{
			MyPlayer.onSkillsChanged();
		}
	}
}
