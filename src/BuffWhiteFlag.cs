using static Steamworks;

/// <summary>
/// Being in a contested zone while on a black flag raises it to "White" flag level, which is even above pirates.
/// </summary>

public class BuffWhiteFlag : Buff
{
	public override void OnActivate ()
	{
		// Update the ship's color
		GameShip ship = mUnit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
		if (MyPlayer.myShip == ship && GameZone.isContested) Steamworks.UnlockAchievement("White Flag", true);
	}

	public override void OnDeactivate ()
	{
		if (mUnit.player != null)
		{
			// Update the ship's color
			GameShip ship = mUnit as GameShip;
			if (ship != null) ship.UpdateFactionColors();
		}
	}
}
