using UnityEngine;

/// <summary>
/// Armor debuff reduces hull armor on a 1:1 basis.
/// </summary>

public class DebuffArmor : Buff
{
	[System.NonSerialized] int mVal = 0;

	protected override string notificationText { get { return null; } }

	public override void OnActivate () { mUnit.AdjustStat(GameTools.statArmor, -(mVal = Mathf.RoundToInt(strength))); }
	public override void OnDeactivate () { if (mVal != 0) mUnit.AdjustStat(GameTools.statArmor, mVal); mVal = 0; }
}
