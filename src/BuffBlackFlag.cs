using static Steamworks;

/// <summary>
/// "Black Flag" buff lowers the unit's faction down to Pirates.
/// </summary>

public class BuffBlackFlag : Buff
{
	bool canBeActive
	{
		get
		{
			// Can only have black flag effect in open world on any difficulty
			if (GameZone.regionType != GameZone.RegionType.World) return false;

			// If the area is not challenging, black flag should not have any effect
			int level = GameZone.challengeLevel;
			if (level <= 1) return false;

			// If the area's difficulty level reaches the player's level, then black flag has no effect
			if (mUnit.player == null || level >= mUnit.player.level) return false;

			return true;
		}
	}

	public override void OnActivate ()
	{
		// Human players can lower their faction status
		if (mUnit.player != null && canBeActive)
		{
			mUnit.factionID = 0;

			// Update the ship's color
			GameShip ship = mUnit as GameShip;
			if (ship != null) ship.UpdateFactionColors();

			// Unlock the achievement
			if (MyPlayer.myShip == mUnit) Steamworks.UnlockAchievement("Black Flag", true);
		}
	}

	public override void OnDeactivate ()
	{
		if (mUnit.player != null && mUnit.factionID == 0) mUnit.factionID = mUnit.player.factionID;

		// Update the ship's color
		GameShip ship = mUnit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}
}
