/*
 * Slows the unit by removing three quarters of its mobility while it is active.
 */
using UnityEngine;

/// <summary>
/// Chain Shot debuff.
/// </summary>

public class BuffChainShot : Buff
{
	[System.NonSerialized] int mMobi;

	public override void OnActivate ()
	{
		// Integer math: a mobility of 10 gives 30 / 4 = 7 removed.
		mMobi = mUnit.GetStat(GameTools.statMobility, false) * 3 / 4;
		mUnit.AdjustStat(GameTools.statMobility, -mMobi);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statMobility, mMobi); }
}
