/*
 * Volley skill with a 7-second base cooldown, tighter spread and faster shots, its damage scaled
 * by its cooldown over the parent's.
 */
using UnityEngine;

public class SkillAimedVolley : SkillVolley
{
    public override string skillIcon { get { return "Skill - Aimed Volley"; } }
    public override float baseCooldown { get { return 7f; } }

    /// <summary>
    /// A base deviation of 5 gives (5 - 1) * 0.9 = 3.6, and the result is never below 1.
    /// </summary>
    protected override float deviation { get { return Mathf.Max(1f, (mGuns.baseDeviation - 1f) * 0.9f); } }
    protected override float damage { get { return base.damage * (baseCooldown / base.baseCooldown); } }
    protected override float velocity { get { return mGuns.baseVelocity + 1f; } }
}
