/// <summary>
/// Allows the player to see all nearby ships on the mini-map solely by using the spyglass.
/// </summary>

public class Spyglass : Buff
{
}
