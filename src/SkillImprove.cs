/*
 * Puts an Improve buff, sized by the caster's talent data, on a unit picked between 1 and 8 units
 * away. The skill costs powder and stone. Its cooldown shrinks with the Sup2 talent under Support
 * specialization.
 */
using UnityEngine;

//=================================================================
// Applies an improvement buff to the targeted unit.
//=================================================================

public class SkillImprove : TargetableSkill
{
	NamedInt[] reqRes;

	public override NamedInt[] baseResources
	{
		get
		{
			// Both costs are scaled by the zone multiplier, rounded and cached on first read.
			if (reqRes == null) reqRes = new NamedInt[] {
				new NamedInt("powder", Mathf.RoundToInt(10 * GameZone.costMultiplier)),
				new NamedInt("stone", Mathf.RoundToInt(10 * GameZone.costMultiplier)) };
			return reqRes;
		}
	}

	public override float cooldown
	{
		get
		{
			if (mUnit.player != null && mUnit.player.Get<int>("spec") == (int)Specialization.Support)
				return Mathf.Lerp(base.cooldown, 0f, 0.01f * mUnit.GetTalentStrength("Sup2"));
			return base.cooldown;
		}
	}

	public override string skillIcon { get { return "Skill - Build"; } }
	/// <summary>
	/// The flags are OR-ed, so the target can snap to terrain, boulders or fish as well as the
	/// closest candidate.
	/// </summary>
	public override GameTarget.Snapping snapping { get { return GameTarget.Snapping.Closest | GameTarget.Snapping.Terrain | GameTarget.Snapping.Boulder | GameTarget.Snapping.Fish; } }
	public override float baseCooldown { get { return 12; } }
	public override float minRange { get { return 1f; } }
	public override float maxRange { get { return 8f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain", "Water" }; } }
	public override string highlightPrefabPath { get { return "Prefabs/Ground Target"; } }

	public override string cooldownReductionSpecName { get { return GameTools.specSupport; } }

	protected override string OnUpdateTarget(GameTarget target)
	{
		// Any selected unit is accepted; otherwise the marker turns red and the returned text is
		// shown as the reason.
		if (mTarget.unit != null) return null;
		target.color = Color.red;
		return "Invalid target";
	}

	protected override void OnUse(Vector3 pos)
	{
		// The aimed position is ignored. Nothing happens if no unit is targeted or the talent
		// lookup fails.
		if (mTarget.unit != null)
		{
			float duration, bonusAmount;

			if (mUnit.GetTalentData("Improve", out duration, out bonusAmount))
			{
				mTarget.unit.AddBuff("BuffImprove", duration, bonusAmount);
			}
		}
	}
}
