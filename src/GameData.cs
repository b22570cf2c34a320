/// <summary>
/// Fixed game data that the code refers to by name.
/// </summary>

static public class GameData
{
	/// <summary>
	/// Award items. The value is the quality of the random item that the award gives.
	/// </summary>

	public enum ItemType
	{
		ParticipationMedalion = 12,
		BronzeMedalion = 13,
		SilverMedalion = 14,
		GoldMedalion = 15,
	}
}
