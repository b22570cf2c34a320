/*
 * Area effect that applies a BuffInferno to every unit inside it on each tick, with fire sound
 * volume and light intensity following the effect's alpha. When the source player has the Offense
 * specialization, the effect also applies a regeneration penalty.
 */
using UnityEngine;

/// <summary>
/// Inferno effect damages the player every few seconds and reduces their vision.
/// </summary>

public class InfernoEffect : AreaEffect
{
	public AudioSource fireEffect;
	public Light lightSource;
	float penalty;

	protected override void OnStart ()
	{
		base.OnStart();

		if (source != null && source.player != null && source.player.Get<int>("spec") == (int)Specialization.Offense)
		{
			// The penalty is 1% of the talent strength, so a strength of 20 gives 0.2. It stays 0
			// otherwise, which skips the penalty buff.
			penalty = 0.01f * source.GetTalentStrength("Off3");
		}
	}

	protected override void OnUpdate (bool alphaChanged)
	{
		base.OnUpdate(alphaChanged);
		if (fireEffect != null) fireEffect.volume = mAlpha * NGUITools.soundVolume;
		if (lightSource != null) lightSource.intensity = mAlpha;
	}

	protected override void TickEffect(GameUnit target)
	{
		if (target is GameAirShip)
		{
			GameAirShip air = target as GameAirShip;
			// An airship more than 2 units above the effect is not affected.
			if (air.offset.position.y - transform.position.y > 2f) return;
		}
		Buff buff = NGUITools.AddMissingComponent<BuffInferno>(target.gameObject);
		buff.source = source;
		buff.Refresh(strength, 2f);

		if (penalty != 0f)
		{
			buff = target.GetBuff<BuffRegenPenalty>(true);
			buff.Refresh(penalty, 10f);
		}
	}
}
