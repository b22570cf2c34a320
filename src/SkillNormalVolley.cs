//========================================================
// Sends a horizontal wave of projectiles forward.
//========================================================

public class SkillNormalVolley : SkillVolley
{
}
