//========================================================
// Sends a horizontal wave of projectiles forward.
//========================================================

public class SkillRecklessVolley : SkillVolley
{
	public override string skillIcon { get { return "Skill - Reckless Volley"; } }
	public override float baseCooldown { get { return 5f; } }

	// Higher deviation in exchange for less cooldown
	protected override float deviation { get { return (mGuns.baseDeviation + 1f) * 1.1f; } }
	/// <summary>
	/// Damage scales with the cooldown ratio. Against a 10s base volley, the 5s cooldown halves the
	/// damage.
	/// </summary>
	protected override float damage { get { return base.damage * (baseCooldown / base.baseCooldown); } }
	protected override float crit { get { return mGuns.baseCrit + 0.5f; } }
}
