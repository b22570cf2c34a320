/*
 * Defense-spec aura: once a second it grants a BuffHull, scaled by this unit's hull stat, to
 * itself and each active, non-hostile ship in its sight list, with a 3 second lifetime that each
 * tick renews.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Defense specialization for ships.
/// Each second, allies and enemies in the sight radius gain a hull armor boost.
/// </summary>

public class BuffDef1 : Buff
{
	protected override string notificationText { get { return null; } }

	public override void OnActivate ()
	{
		if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
		{
			strength = 0.01f * mUnit.GetTalentStrength("Def1");
			InvokeRepeating("Def1Update", 0.001f, 1f);
		}
	}

	public override void OnDeactivate () { CancelInvoke("Def1Update"); }

	void Def1Update ()
	{
		// Talent 10 gives strength 0.1; with hull 200 the granted bonus is 20.
		float str = strength * mUnit.GetStat(GameTools.statHull);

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
		if (target && target as GameShip != null && target.isActive &&
			GameConfig.GetReaction(target, mUnit) != GameConfig.Reaction.Hostile)
		{
			BuffHull buff = target.GetBuff<BuffHull>(true);
			// An active weaker bonus is replaced and reapplied; a stronger or equal one only has
			// its duration extended.
			buff.Refresh(strength, 3f);
		}
	}
}
