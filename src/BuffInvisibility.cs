/// <summary>
/// Invisibility buff grants the ability to make one invisible for some time.
/// Can only be applied to and used by the player.
/// </summary>

public class BuffInvisibility : Buff
{
}
