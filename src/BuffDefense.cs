/*
 * Raises armor by the rounded strength on activation and removes the same amount on deactivation.
 */
using UnityEngine;

/// <summary>
/// Simple armor buff.
/// </summary>

public class BuffDefense : Buff
{
	public override void OnActivate () { mUnit.AdjustStat(GameTools.statArmor, Mathf.RoundToInt(strength)); }
	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statArmor, -Mathf.RoundToInt(strength)); }
}
