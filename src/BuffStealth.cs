/// <summary>
/// Buff that enables the player to cloak themselves for a short period of time.
/// </summary>

public class BuffStealth : Buff
{
}
