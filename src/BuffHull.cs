using UnityEngine;

/// <summary>
/// Just like the "Defense" buff, but applies a hull armor bonus.
/// </summary>

public class BuffHull : Buff
{
	int mBuff;
	protected override string notificationText { get { return Localization.Get(GameTools.statHull); } }

	public override void OnActivate ()
	{
		mBuff = Mathf.RoundToInt(strength);
		mUnit.AdjustStat(GameTools.statHull, mBuff);
		mUnit.AdjustStat(GameTools.statHull, mBuff / 8);
	}

	public override void OnDeactivate ()
	{
		mUnit.AdjustStat(GameTools.statHull, -mBuff);
		mUnit.AdjustStat(GameTools.statHull, -mBuff / 8);
	}
}
