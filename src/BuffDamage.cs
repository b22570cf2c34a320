/*
 * Adds the rounded strength to the unit's damage stat while active and subtracts the same amount
 * when deactivated.
 */
using UnityEngine;

/// <summary>
/// Simple Damage buff.
/// </summary>

public class BuffDamage : Buff
{
	protected override string notificationText { get { return Localization.Get(GameTools.statDamage); } }

	public override void OnActivate () { mUnit.AdjustStat(GameTools.statDamage, Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statDamage, -Mathf.RoundToInt(strength)); }
}
