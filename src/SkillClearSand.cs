using UnityEngine;
using TNet;

/// <summary>
/// Clears sand using an explosive barrel.
/// </summary>

public class SkillClearSand : TargetableSkill
{
	[System.NonSerialized] NamedInt[] reqRes;
	[System.NonSerialized] int mMask = 0;

	public override NamedInt[] baseResources
	{
		get
		{
			if (reqRes == null)
			{
				if (GameZone.regionType == GameZone.RegionType.World)
				{
					reqRes = new NamedInt[]
					{
						new NamedInt("wood", Mathf.RoundToInt(5f * GameZone.costMultiplier)),
						new NamedInt("powder", Mathf.RoundToInt(45f * GameZone.costMultiplier))
					};
				}
				else
				{
					reqRes = new NamedInt[]
					{
						new NamedInt("wood", 1),
						new NamedInt("powder", 1)
					};
				}
			}
			return reqRes;
		}
	}
	public override SkillType type { get { return SkillType.Peace; } }
	public override string skillIcon { get { return "Skill - Explosive Barrel"; } }
	public override GameTarget.Snapping snapping { get { return (GameTarget.Snapping.Terrain | GameTarget.Snapping.Node); } }
	public override float baseCooldown { get { return (GameZone.regionType == GameZone.RegionType.Combat) ? 5f : 20f; } }
	public override float targetRadius { get { return 6f; } }
	public override float maxRange { get { return 12f; } }
	public override float minHeight { get { return -0.5f; } }
	public override string[] raycastLayers { get { return new string[] { "Terrain" }; } }

	/// <summary>
	/// Usable if there is a target, or if there aren't too many trees around.
	/// </summary>

	public override bool CanUse (Vector3 pos)
	{
		if (base.CanUse(pos))
		{
			// If there is a target, or if there aren't too many trees, it's usable
			if ((GameTarget.instance != null && GameTarget.instance.unit != null) ||
				TreeInvalidator.list.size < 20) return true;
		}
		return false;
	}

	/// <summary>
	/// Spawn a networked barrel and fire it towards the target.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		Vector3 start = mUnit.position + Vector3.up;

		// Play the mortar sound for everyone
		tno.Send("PlayMortarSound", Target.All, start, Random.Range(0.8f, 1.2f));

		// Calculate random rotation
		Quaternion rot = Quaternion.Euler(Random.value * 360f, 0f, Random.value * 360f);
		Vector3 ang = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);

		// Fire towards the target
		Vector3 vel = Cannon.CalculateMortarVelocity(start, pos, 2f);
		TNManager.Create("Prefabs/Explode Sand Barrel", start, rot, vel, ang);
	}

	/// <summary>
	/// Change the icon's color as the target updates.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		if (target.unit != null && target.unit is GameBuilding)
		{
			GameBuilding b = target.unit as GameBuilding;

			// Can't hit active buildings not belonging to the player, nor any during combat
			if (b.isActive)
			{
				if (b.factionID != MyPlayer.activeFaction)
				{
					target.color = Color.red;
					return "Must be destroyed";
				}
				else if (GameZone.isInCombat)
				{
					target.color = Color.yellow;
					return "Pirates about";
				}
			}
			else if (b.factionID != 0 && GameZone.isInCombat)
			{
				target.color = Color.yellow;
				return "Pirates about";
			}
			return null;
		}

		if (mMask == 0) mMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Hull"));

		if (Physics.CheckSphere(target.position, 5f, mMask))
		{
			target.color = Color.red;
			return "Target blocked";
		}
		return null;
	}

	// Used to propagate sounds for other players
	[RFC] protected void PlayMortarSound (Vector3 pos, float pitch)
	{
		GameTools.PlaySound(GameAudio.instance.mortarFire, 1f, pitch, pos, false, 128);
	}
}
