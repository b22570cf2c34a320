/// <summary>
/// This unit increases its sight range, replacing "Scout" ability for ships.
/// </summary>

public class BuffSight : Buff
{
}
