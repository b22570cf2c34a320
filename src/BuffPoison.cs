/*
 * Debuff that subtracts a fraction of the unit's armor, speed and mobility when activated and
 * returns the same stored amounts when deactivated, while ticking damage every half second on any
 * unit but a town. Damage is cut by faction rules, armor and a defense talent.
 */
using UnityEngine;

/// <summary>
/// Debuff that gradually reduces the unit's hull armor, speed, and maneuverability.
/// </summary>

public class BuffPoison : Buff
{
	const float interval = 0.5f;
	[System.NonSerialized] float mNextTick = 0f;

	[System.NonSerialized] int mArmor, mSpeed, mMobi;

	public override void OnActivate ()
	{
		// Strength is a fraction here: 0.2 on armor 50 removes 10.
		mArmor = Mathf.RoundToInt(mUnit.GetStat(GameTools.statArmor, false) * strength);
		mSpeed = Mathf.RoundToInt(mUnit.GetStat(GameTools.statSpeed, false) * strength);
		mMobi = Mathf.RoundToInt(mUnit.GetStat(GameTools.statMobility, false) * strength);
		mUnit.AdjustStat(GameTools.statArmor, -mArmor);
		mUnit.AdjustStat(GameTools.statSpeed, -mSpeed);
		mUnit.AdjustStat(GameTools.statMobility, -mMobi);

		if (source == MyPlayer.myShip && mUnit.factionID == MyPlayer.activeFaction)
		{
			UIProTip.Show(29);
		}
	}

	protected override void OnUpdate ()
	{
		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;

			if (mUnit as GameTown != null) return;
			PeriodicPoison();
		}
	}

	void PeriodicPoison ()
	{
		if (mUnit.isActive && mUnit.CanApplyDamage(source))
		{
			float max = mUnit.maxHealth;
			// The leading 1 adds a flat point before multipliers, so strength 0 still deals 1.
			float damage = 1f + Random.Range(0.85f, 1.15f) * strength * interval;
			float mult = GameConfig.AdjustDamage(1f, source, mUnit);

			// Apply physical deflection
			mult *= GameTools.GetDamageReduction(mUnit.GetStat(GameTools.statArmor, true) / 2);

			// Cooling reduces damage taken
			if (mUnit.player != null && mUnit.player.specialization == (int)Specialization.Defense)
				mult = Mathf.Lerp(mult, 0f, 0.01f * mUnit.GetTalentStrength("Def3"));

			// Apply the damage
			mUnit.AdjustHP(-damage / max * mult, 0f, source, 1f);
		}
	}

	public override void OnDeactivate ()
	{
		// Restores the amounts stored at activation rather than recalculating them, so the unit
		// gets back exactly what was taken.
		mUnit.AdjustStat(GameTools.statArmor, mArmor);
		mUnit.AdjustStat(GameTools.statSpeed, mSpeed);
		mUnit.AdjustStat(GameTools.statMobility, mMobi);
	}
}
