/// <summary>
/// Pro-tips shown by UIProTip. Each value is the tip's key: its text is localized as "ProTip" + key,
/// and once dismissed it's remembered in the player prefs under the same name.
/// </summary>

static public class GameProtips
{
	public enum AllTips
	{
		Repair = 2,
		CombatIntro = 4,
		FFAIntro = 5,
		Faction = 6,
		Experience = 11,
		Equipment = 12,
		Reputation = 17,
		Inventory = 18,
		CaptureVillage = 20,
		ConfigureFaction = 23,
		EndGameContent = 24,
		PirateHoldMessage = 27,
		Asteroid = 28,
		Lighthouse = 33,
	}
}
