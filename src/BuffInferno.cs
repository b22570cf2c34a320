/*
 * Burning debuff that, every half second, takes a randomized, zone-scaled slice of health (and
 * sail health on ships) from any unit but a town, after faction, armor and talent reductions. It
 * also vibrates the local player's controller while it lasts and shows a tip when the local player
 * burns a unit of the active faction.
 */
using UnityEngine;
using Drararix;

/// <summary>
/// Inferno debuff deals periodic damage to the unit.
/// </summary>

public class BuffInferno : Buff
{
	const float interval = 0.5f;
	[System.NonSerialized] float mNextTick = 0f;

	public override void OnActivate ()
	{
		if (source == MyPlayer.myShip && mUnit.factionID == MyPlayer.activeFaction)
		{
			UIProTip.Show(29);
		}
	}

	protected override void OnUpdate ()
	{
		if (MyPlayer.ship == mUnit)
			InputManager.Vibrate(0.15f);

		if (mNextTick < Time.time)
		{
			mNextTick = Time.time + interval;

			if (mUnit as GameTown != null)
				return;

			PeriodicInferno();
		}
	}

	void PeriodicInferno ()
	{
		if (!mUnit.isActive) return;
		bool asShip = mUnit as GameShip != null;

		if (mUnit.CanApplyDamage(source))
		{
			float max = mUnit.maxHealth;
			float damage = Random.Range(0.85f, 1.15f) * strength * interval;
			// Scales from 30% at challenge 0 to full damage at challenge 30 or more: strength 40
			// rolls about 20, which becomes 13 at challenge 15.
			damage = Mathf.Lerp(damage * 0.3f, damage, GameZone.challengeLevel / 30f);

			if (asShip)
			{
				GameShip ship = mUnit as GameShip;
				if (mUnit as GameAirShip != null) max *= 1.5f;
				float sailMax = ship.maxSailHealth;

				// Deal sails damage first
				float damageSails = Random.Range(0.85f, 1.15f) * 1.5f * strength * interval;
				float total = damage + damageSails;

				if (total > 1f)
				{
					float mult = GameConfig.AdjustDamage(1f, source, mUnit);
					float deflection = GameTools.GetDamageReduction(mUnit.GetStat(GameTools.statArmor, true) / 2);
					mult *= deflection;

					// Reduce the damage for regular units
					if (mUnit.player == null)
					{
						BuffUtility utility = mUnit.GetBuff<BuffUtility>(false);
						// NPCs holding a utility buff of strength 1 or more take 15% of the
						// damage; strength 0 leaves all of it.
						if (utility != null) mult *= 0.15f + 0.85f * Mathf.Clamp01(1f - utility.strength);
					}
					else if (mUnit.player.Get<int>("spec") == (int)Specialization.Defense)
					{
						mult = Mathf.Lerp(mult, 0f, 0.01f * mUnit.GetTalentStrength("Def3"));
					}

					// Apply the damage
					ship.AdjustHP(-damage / max * mult, -damageSails / sailMax * mult, source, 1f);
				}
			}
			else if (damage > 1f)
			{
				int physicalArmor = mUnit.GetStat(GameTools.statArmor, true);
				float mult = GameConfig.AdjustDamage(1f, source, mUnit);
				float deflection = GameTools.GetDamageReduction(physicalArmor / 2);

				// Apply the damage
				mUnit.AdjustHP(-damage / max * mult * deflection, 0f, source, 1f);
			}
		}
	}
}
