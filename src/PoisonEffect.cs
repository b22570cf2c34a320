/*
 * Area effect that refreshes poison and fog buffs on each unit inside it on every tick. A source
 * with the Offense specialization also adds a regeneration penalty.
 */
using UnityEngine;

/// <summary>
/// Poison effect damages health every few seconds.
/// </summary>

public class PoisonEffect : AreaEffect
{
	float penalty;

	protected override void OnStart ()
	{
		base.OnStart();

		// The penalty is 1% of the talent strength; it stays 0 otherwise, and the penalty buff is
		// then skipped.
		if (source != null && source.player != null && source.player.Get<int>("spec") == (int)Specialization.Offense)
		{
			penalty = 0.01f * source.GetTalentStrength("Off3");
		}
	}

	protected override void TickEffect(GameUnit target)
	{
		if (target is GameAirShip)
		{
			GameAirShip air = target as GameAirShip;
			// An airship more than 2 units above the effect is not affected.
			if (air.offset.position.y - transform.position.y > 2f) return;
		}
		Buff buff = target.GetBuff<BuffPoison>(true);
		buff.source = source;
		buff.Refresh(strength, 2f);

		buff = target.GetBuff<BuffFog>(true);
		buff.Refresh(strength, 2f);

		if (penalty != 0f)
		{
			buff = target.GetBuff<BuffRegenPenalty>(true);
			buff.Refresh(penalty, 10f);
		}
	}
}
