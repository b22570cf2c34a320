using UnityEngine;

/// <summary>
/// "Deflect" buff gives a percentage bonus to hull armor.
/// </summary>

public class BuffDeflect : Buff
{
	[System.NonSerialized] int mHull;

	protected override string notificationText { get { return Localization.Get("BuffHull"); } }

	public override void OnActivate ()
	{
		mHull = Mathf.RoundToInt(mUnit.GetStat(GameTools.statHull, false) * 0.01f * strength);
		mUnit.AdjustStat(GameTools.statHull, mHull);
	}

	public override void OnDeactivate () { mUnit.AdjustStat(GameTools.statHull, -mHull); }
}
