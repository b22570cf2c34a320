/*
 * Adjusts whichever stat statName names by the rounded strength, and remembers the stat and amount
 * so deactivation reverses exactly that.
 */
using UnityEngine;

/// <summary>
/// Simple buff applied to units.
/// </summary>

public class BuffStat : Buff
{
	public string statName;

	string mStat;
	int mVal;

	protected override string notificationText { get { return Localization.Get(mStat); } }

	public override void OnActivate ()
	{
		if (!string.IsNullOrEmpty(statName))
		{
			mStat = statName;
			mVal = Mathf.RoundToInt(strength);
			mUnit.AdjustStat(mStat, mVal);
		}
	}

	public override void OnDeactivate ()
	{
		if (!string.IsNullOrEmpty(mStat) && mVal != 0)
		{
			mUnit.AdjustStat(mStat, -mVal);
			// Zeroing stops a second deactivation from subtracting again.
			mVal = 0;
		}
	}
}
