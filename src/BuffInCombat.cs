/// <summary>
/// Any unit receives this as their state indicating they are currently in combat.
/// </summary>

public class BuffInCombat : Buff
{
	protected override string notificationText { get { return null; } }
}
