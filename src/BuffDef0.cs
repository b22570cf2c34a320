using UnityEngine;

/// <summary>
/// Defense specialization for ships.
/// Short-lived buff that gives bonus defense depending on how much HP the ship is missing.
/// </summary>

public class BuffDef0 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
		{
			strength = 0.01f * mUnit.GetTalentStrength("Def0");
			// Only Defense-spec players get ticks; for anyone else strength stays as set elsewhere
			// and no armor bonus is ever applied.
			InvokeRepeating("Def0Update", 0.001f, 0.5f);
		}
	}

	int mBonus = 0;

	public override void OnDeactivate ()
	{
		CancelInvoke("Def0Update");

		if (mBonus != 0)
		{
			mUnit.AdjustStat(GameTools.statArmor, -mBonus);
			mBonus = 0;
		}
	}

	void Def0Update ()
	{
		int arm = mUnit.GetStat(GameTools.statArmor);
		float factor = 1f - mUnit.health;
		// Averages the missing fraction with its square, e.g. at half health (0.5 + 0.25) / 2 =
		// 0.375 of the full bonus.
		factor = Mathf.Lerp(factor, factor * factor, 0.5f);
		arm = Mathf.RoundToInt(Mathf.Lerp(0f, arm * strength, factor));

		if (mBonus != arm)
		{
			// Take the old bonus off before adding the new one, so the stat never carries more
			// than one bonus from this buff.
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statArmor, -mBonus);
			mBonus = arm;
			if (mBonus != 0) mUnit.AdjustStat(GameTools.statArmor, mBonus);
		}
	}
}
