/// <summary>
/// Invulnerable buff grants the ability to not take any damage during a very short time period.
/// Can only be applied to and used by the player.
/// </summary>

public class BuffInvulnerable : Buff
{
}
