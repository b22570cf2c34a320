using UnityEngine;

/// <summary>
/// Engineer "Improve" high-level ability buffs this unit's damage and hull armor,
/// as well as increasing passive stats: range, accuracy and armor.
/// </summary>

public class BuffImprove : Buff
{
	float mNextRegen = 0f;
	int mDamage, mHull;

	public override void OnActivate ()
	{
		float factor = strength * 0.01f;
		mDamage = Mathf.RoundToInt(factor * mUnit.GetStat(GameTools.statDamage, false));
		mHull = Mathf.RoundToInt(factor * mUnit.GetStat(GameTools.statHull, false));
		mUnit.AdjustStat(GameTools.statDamage, mDamage);
		mUnit.AdjustStat(GameTools.statHull, mHull);

		int bonus = Mathf.RoundToInt(strength / 5f);
		mUnit.AdjustStat(GameTools.statRange, bonus);
		mUnit.AdjustStat(GameTools.statAccuracy, bonus);
		mUnit.AdjustStat(GameTools.statArmor, bonus);
	}

	protected override void OnUpdate ()
	{
		float time = Time.time;

		if (mNextRegen < time)
		{
			mNextRegen = time + 1f;

			if (mUnit.isActive && !mUnit.isInCombat && mUnit.tno.isMine)
			{
				// 4% per second, 40% per 10 seconds
				mUnit.AdjustHP(0.04f, 0f, null, 1f);
			}
		}
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statDamage, -mDamage);
		mUnit.AdjustStat(GameTools.statHull, -mHull);
		int bonus = Mathf.RoundToInt(strength / 5f);
		mUnit.AdjustStat(GameTools.statRange, -bonus);
		mUnit.AdjustStat(GameTools.statAccuracy, -bonus);
		mUnit.AdjustStat(GameTools.statArmor, -bonus);
	}
}
