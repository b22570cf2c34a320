/// <summary>
/// Talent specialization a player can choose. Saved as the player's "spec" value.
/// </summary>

public enum Specialization
{
	Defense = 0,
	Offense = 1,
	Support = 2,
}
