/*
 * Skill that toggles an airship between flying and landed, switching its icon, name and info text
 * on the current flight state.
 */
using UnityEngine;

public class SkillAirShip : GameSkill
{
    [System.NonSerialized] GameAirShip mAir;

    public override float baseCooldown { get { return 5f; } }

    public override string skillIcon { get { return (mAir != null && mAir.isFlying) ? "Skill - Float" : "Skill - Fly"; } }

    public override string skillName { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land" : "Fly"); } }

    public override string skillInfo { get { return Localization.Get((mAir != null && mAir.isFlying) ? "Land Info" : "Fly Info"); } }

    public override bool isUsable
    {
        get
        {
            if (mAir == null || !base.isUsable) return false;

            if (!mAir.isFlying)
            {
                // Taking off needs a zone challenge level above 7; landing only needs the ship to
                // report it can land.
                return GameZone.challengeLevel > 7;
            }
            else if (mAir.canLand)
            {
                return true;
            }
            return false;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Null when the unit is not a GameAirShip, which makes isUsable false.
        mAir = mUnit as GameAirShip;
    }

    protected override void OnActivate()
    {
        if (mAir != null) mAir.isFlying = !mAir.isFlying;
        // Only the local player's ship refreshes its icon, which depends on the just-flipped
        // state.
        if (mAir == MyPlayer.ship) UISkillIcon.RefreshIcon(this);
        Deactivate();
        ResetCooldown();
    }
}
