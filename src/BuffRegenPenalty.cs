/// <summary>
/// Some abilities penalize regeneration for a short period of time, such as a long sniper blast.
/// </summary>

public class BuffRegenPenalty : Buff
{
	protected override string notificationText { get { return null; } }
}
