using UnityEngine;
using TNet;

/// <summary>
/// Support specialization for ships.
/// Each second, allies and enemies in the sight radius gain hull armor and hull health regeneration.
/// </summary>

public class BuffSup1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Support)
		{
			strength = 0.01f * mUnit.GetTalentStrength("Sup1");
			InvokeRepeating("Sup1Update", 0.001f, 1f);
		}
	}

	public override void OnDeactivate () { CancelInvoke("Sup1Update"); }

	void Sup1Update ()
	{
		// The bonus scales with this ship's diplomacy stat. A zero or negative result skips the
		// tick entirely.
		float str = strength * mUnit.GetStat(GameTools.statDiplomacy);

		if (str > 0f)
		{
			ApplyBuff(mUnit, str);
			List<GameUnit> list = mUnit.sightRangeList;

			for (int i = 0; i < list.size; ++i)
			{
				ApplyBuff(list[i], str);
			}
		}
	}

	void ApplyBuff (GameUnit target, float strength)
	{
		// The caster is included. Only active ships that are not hostile to the caster are
		// affected.
		if (target && target as GameShip != null && target.isActive &&
			GameConfig.GetReaction(target, mUnit) != GameConfig.Reaction.Hostile)
		{
			BuffUtility buff = target.GetBuff<BuffUtility>(true);
			// BuffUtility strength also reduces Inferno damage on non-player units. The 3-second
			// duration outlasts the 1-second tick.
			buff.Refresh(strength, 3f);
		}
	}
}
