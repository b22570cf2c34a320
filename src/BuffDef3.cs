/*
 * Defense-spec talent that rewards a stationary ship with bonus damage equal to a share of its
 * hull stat and faster turning in place; a one-second repeating check sets the damage, while
 * OnUpdate sets the turning multiplier each frame.
 */
using UnityEngine;

/// <summary>
/// Defense specialization for ships.
/// Armor buffs based on ship's strength versus ship's durability.
/// </summary>

public class BuffDef3 : Buff
{
	protected override string notificationText { get { return null; } }

    protected bool stationaryBuff
    {
        get
        {
            // Stationary means rounded engine power of zero or less and relative speed under 0.25.
            return mShip != null && 
                   Mathf.RoundToInt(mShip.baseEnginePower) < 0.1f && 
                   Mathf.Abs(mShip.relativeMovementSpeed) < 0.25f;
        }
    }

	public override void OnActivate ()
	{
		if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
		{
			strength = 0.01f * mUnit.GetTalentStrength("Def3");
            InvokeRepeating("Def3Update", 0.001f, 1f);
		}
	}

    int mBonus = 0;

	public override void OnDeactivate ()
    {
        CancelInvoke("Def3Update");
        if (mShip != null) mShip.stationaryTurningMultiplier = 1f;

        if (mBonus != 0)
        {
            mUnit.AdjustStat(GameTools.statDamage, -mBonus);
            mBonus = 0;
        }
    }

    protected override void OnUpdate ()
    {
        if (mShip)
        {
            mShip.stationaryTurningMultiplier = stationaryBuff ? 1f + (strength * 2f) : 1f;
        }
    }

    void Def3Update ()
    {
        // Non-ship units always qualify; a moving ship uses 0, which clears the bonus.
        int hull = (mShip == null || stationaryBuff) ? mUnit.GetStat(GameTools.statHull) : 0;
        hull = Mathf.RoundToInt(strength * hull);

        // The previous bonus is removed before the new one is added, so repeated ticks never
        // accumulate; strength 0.1 and hull 150 give +15.
        if (mBonus != hull)
        {
            if (mBonus != 0) mUnit.AdjustStat(GameTools.statDamage, -mBonus);
            mBonus = hull;
            if (mBonus != 0) mUnit.AdjustStat(GameTools.statDamage, mBonus);
        }
    }
}
