/// <summary>
/// Spymaster buff gives the unit a permanent sight range boost.
/// </summary>

public class Spymaster : Buff
{
}
