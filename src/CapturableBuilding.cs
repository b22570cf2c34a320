using UnityEngine;

/// <summary>
/// A capturable building -- if it gets captured by the enemy, calls upon OnCapture
/// </summary>

[RequireComponent(typeof(GameBuilding))]
public class CapturableBuilding : Capturable
{
	[System.NonSerialized] GameBuilding mBuilding;

	protected override void Start ()
	{
		mBuilding = GetComponent<GameBuilding>();
		base.Start();
	}

	public override bool canBeCaptured { get { return !mUnit.canBeAttacked || mBuilding.secondaryHealth < 1f; } }

	public override bool IsClose (GameUnit unit)
	{
		return unit != null && GameTools.GetFlatSqrDistance(mBuilding.position, unit.position) < 64f;
	}

	protected override int OnAboutToCapture (int factionID)
	{
		// Buildings near a town go to the town's faction, unless it is hostile to the capturer
		GameTown town = GameTown.FindClosest(mBuilding.position, 20f);

		if (town != null &&
			town.factionID != factionID &&
			GameConfig.GetReaction(factionID, town.factionID) != GameConfig.Reaction.Hostile)
		{
			return town.factionID;
		}
		return factionID;
	}

	protected void Update ()
	{
		if (TNManager.isJoiningChannel) return;

		GameShip ship = MyPlayer.ship;

		if (UIWindow.current == null &&
			GameSkill.activeSkill == null &&
			ship != null &&
			ship.InProximityTo(mBuilding) &&
			CanBeCapturedBy(MyPlayer.activeFaction))
		{
			if (mTarget == null)
			{
				string icon = GameConfig.GetFaction(MyPlayer.activeFaction).GetChild<string>("icon", "Skill - Red Flag");
				mTarget = UIClickableTarget.Create(transform, icon);
				mTarget.MakeNotInteractable();
			}
		}
		else if (mTarget != null)
		{
			mTarget.DestroySelf();
			mTarget = null;
		}
	}
}
