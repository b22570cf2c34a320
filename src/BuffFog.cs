using UnityEngine;

/// <summary>
/// Fog occasionally surrounds ships, reducing their accuracy.
/// </summary>

public class BuffFog : Buff
{
	[System.NonSerialized] int mAccuracy;

	public override void OnActivate ()
	{
		mAccuracy = Mathf.RoundToInt(mUnit.GetStat(GameTools.statAccuracy, false) * strength);
		mUnit.AdjustStat(GameTools.statAccuracy, -mAccuracy);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statAccuracy, mAccuracy); }
}
