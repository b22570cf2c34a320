using UnityEngine;

/// <summary>
/// Dive down below the water and salvage available shipwrecks.
/// </summary>

public class SkillDivingSuit : GameSkill
{
	[System.NonSerialized] NamedInt[] reqRes;
	[System.NonSerialized] bool mIsUsable = false;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				reqRes = new NamedInt[] { new NamedInt("stone", Mathf.RoundToInt(8f * GameZone.costMultiplier)) };
			}
			return reqRes;
		}
	}

	public override float baseCooldown { get { return 20f; } }
	public override string skillIcon { get { return "Skill - Diving Suit"; } }
	public override SkillType type { get { return SkillType.Peace; } }

	/// <summary>
	/// This skill is only usable if the ship is not flying and there is a shipwreck nearby that can be salvaged.
	/// </summary>

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable || !mIsUsable || MyPlayer.myShip == null) return false;
			GameAirShip air = MyPlayer.myShip as GameAirShip;
			return air == null || !air.isFlying;
		}
	}

	/// <summary>
	/// Automatically invoke PeriodicDS so that it starts working right away.
	/// </summary>

	protected override void Start ()
	{
		base.Start();
		InvokeRepeating("PeriodicDS", Random.Range(0f, 1f), 1f);
	}

	/// <summary>
	/// See if there is a shipwreck around. If so, this skill will be usable.
	/// </summary>

	void PeriodicDS ()
	{
		Shipwreck s = Shipwreck.GetClosest(8f);
		mIsUsable = (s != null && s.canBeSalvaged);
	}

	/// <summary>
	/// Salvage the shipwreck.
	/// </summary>

	override protected void OnActivate ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			Shipwreck s = Shipwreck.GetClosest(1000f);

			if (s != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive && s.canBeSalvaged)
			{
				if (MyPlayer.SubtractResources(requiredResources))
				{
					s.Salvage();
				}
				else NGUITools.PlaySound(GameAudio.instance.error);
			}
			else
			{
				mIsUsable = false;
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		Deactivate();
	}
}
