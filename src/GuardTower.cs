using UnityEngine;

/// <summary>
/// Static defensive structure.
/// </summary>

public class GuardTower : GameBuilding
{
	UIClickableTarget mTarget;

	/// <summary>
	/// Strength of the tower compared to other towers of its range.
	/// </summary>

	public float strength = 1f;

	/// <summary>
	/// Tower awards only a portion of its normal XP.
	/// </summary>

	public override float experienceValue { get { return base.experienceValue * 0.35f; } }

	/// <summary>
	/// Map icon is painfully simple as this is a pretty small building.
	/// </summary>

	public override string mapIcon { get { return "Map Icon - Tower"; } }

	/// <summary>
	/// Show a clickable repair target while the player's repair skill can be used on this tower.
	/// </summary>

	protected override void Update ()
	{
		base.Update();

		// Repair skill support
		if (GameSkill.activeSkill == null && MyPlayer.ship != null && secondaryHealth < 1f)
		{
			SkillRepair repair = MyPlayer.ship.GetComponent<SkillRepair>();

			if (repair != null && repair.isUsable && repair.CanUse(position))
			{
				if (mTarget == null)
				{
					mTarget = UIClickableTarget.Create(transform, repair.skillIcon);

					mTarget.onClick = delegate()
					{
						repair.Use(this);
						mTarget.DestroySelf();
						mTarget = null;
					};
				}
				return;
			}
		}

		if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}

	/// <summary>
	/// Set base stats.
	/// </summary>

	protected override void SetInitialStats ()
	{
		int level = GameZone.challengeLevel;
		int stat = Mathf.RoundToInt(GameConfig.GetNPCStatMultiplier(level));

		float hp = strength * GameConfig.Get<float>("towerHP", 15f);
		float dps = strength * GameConfig.Get<float>("towerDPS", 1.5f);

		hp *= Mathf.Lerp(0.3f, 1f, level * 0.1f);
		dps *= Mathf.Lerp(0.5f, 1.5f, level * 0.1f);

		// Towers built by the player get stat bouses based on their level
		if (factionID == 0)
		{
			float mul = GameConfig.challengeMultiplier;
			hp *= Mathf.Lerp(1f, mul, 0.7f);
			dps *= Mathf.Lerp(1f, mul, 0.3f);
		}

		AdjustBaseStat(GameTools.statHull, Mathf.RoundToInt((100 + stat) * hp));
		AdjustBaseStat(GameTools.statDamage, Mathf.RoundToInt((100 + stat) * 8f * dps));

		// Stat must be lerped as it's used for all of the stats below
		stat = 100 + Mathf.RoundToInt(stat * Mathf.Lerp(0, strength, 0.5f));

		AdjustBaseStat(GameTools.statAccuracy, stat);
		AdjustBaseStat(GameTools.statArmor, stat);
		AdjustBaseStat(GameTools.statRange, stat * 12 / 10);
		AdjustBaseStat(GameTools.statCrit, stat);
		AdjustBaseStat(GameTools.statPiercing, stat);

		if (strength >= 1f && level > 3)
		{
			if (level < 8)
			{
				AdjustBaseStat(GameTools.statShredding, 1);
			}
			else
			{
				AdjustBaseStat(GameTools.statCorrosive, 1);
			}
		}
	}
}
