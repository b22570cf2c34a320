/*
 * Adds rounded strength to diplomacy and, for units without a player, also to hull, damage and
 * armor; while active it also heals the unit once a second through a repeating invoke.
 */
using UnityEngine;

/// <summary>
/// This unit provides a diplomacy and repair bonus to nearby units, replacing the "utility" ability for ships.
/// </summary>

public class BuffUtility : Buff
{
	int mHull;
	int mDmg;
	int mDef;
	int mDip;

	protected override string notificationText { get { return Localization.Get("BuffRegen"); } }

	public override void OnActivate ()
	{
		mDip = Mathf.RoundToInt(strength);
		if (mDip != 0) mUnit.AdjustStat(GameTools.statDiplomacy, mDip);

		if (mUnit.player == null)
		{
			mHull = mDip;
			mDmg = mHull;
			mDef = mHull;
			if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, mHull);
			if (mDmg != 0) mUnit.AdjustStat(GameTools.statDamage, mDmg);
			if (mDef != 0) mUnit.AdjustStat(GameTools.statArmor, mDef);
		}

		// OnDeactivate cancels this by name, so both strings must match the method name.
		InvokeRepeating("BuffUtilityRegen", 0.001f, 1f);
	}

	public override void OnDeactivate ()
	{
		CancelInvoke("BuffUtilityRegen");
		if (mHull != 0) mUnit.AdjustStat(GameTools.statHull, -mHull);
		if (mDmg != 0) mUnit.AdjustStat(GameTools.statDamage, -mDmg);
		if (mDef != 0) mUnit.AdjustStat(GameTools.statArmor, -mDef);
		if (mDip != 0) mUnit.AdjustStat(GameTools.statDiplomacy, -mDip);
		// Clearing the stored amounts stops a later deactivation from reversing bonuses twice.
		mHull = 0;
		mDmg = 0;
		mDef = 0;
		mDip = 0;
	}

	void BuffUtilityRegen ()
	{
		if (mUnit.isActive && mUnit.tno.isMine)
		{
			// The heal scales with strength times the damage multiplier, divided by the unit's max
			// health.
			float amount = strength * GameConfig.damageMultiplier / mUnit.maxHealth;
			mUnit.AdjustHP(amount, amount);
		}
	}
}
