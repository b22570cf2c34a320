using UnityEngine;
using TNet;

/// <summary>
/// Build a structure out of stone, wood and gunpowder.
/// </summary>

public abstract class SkillBuildStructure : TargetableSkill
{
	public override GameSkill.SkillType type { get { return GameSkill.SkillType.Peace; } }
	public override float baseCooldown { get { return 20f; } }
	public override string[] eliminationLayers { get { return new string[] { "Default", "Hull" }; } }
	public override float minHeight { get { return 0f; } }

	/// <summary>
	/// Maximum allowed slope angle to build the structure on.
	/// </summary>

	public virtual float maxSlopeAngle { get { return 30f; } }

	/// <summary>
	/// Prefab for the structure that will be instantiated.
	/// </summary>

	public virtual string prefabPath { get { return null; } }

	/// <summary>
	/// Radius around the center that has to be free.
	/// </summary>

	public virtual float placeRadius { get { return 1.5f; } }

	/// <summary>
	/// Slightly larger range: 7.
	/// </summary>

	public override float maxRange { get { return 7f; } }

	/// <summary>
	/// This skill is only usable if the ship is not flying.
	/// </summary>

	public override bool isUsable
	{
		get
		{
			if (!base.isUsable) return false;
			GameAirShip air = mUnit as GameAirShip;
			return air == null || !air.isFlying;
		}
	}

	/// <summary>
	/// Ensure that the target is close to the terrain and that it's generally flat.
	/// </summary>

	protected override string OnUpdateTarget (GameTarget target)
	{
		// A null node means no valid node was found near the target, so the location is rejected
		// before any terrain sampling.
		PFNode node = GameTools.FindClosestValidNode(target.position, float.MinValue, 0f, 9f, true, true, true);

		// Mark as invalid unless we're next to the terrain or at least next to the swimmable water
		if (node == null) { target.color = Color.red; return "Invalid location"; }

		// Terrain check (water will be ignored)
		Terrain terrain = Terrain.activeTerrain;

		// The slope test is skipped when there is no active terrain or when maxSlopeAngle is 90 or
		// more, where the tangent no longer gives a usable height limit.
		if (terrain != null && maxSlopeAngle < 90f)
		{
			// Check the bounds
			if (Mathf.Abs(target.position.x) > 127f || Mathf.Abs(target.position.z) > 127f) { target.color = Color.red; return "Invalid location"; }

			// Max allowed height difference
			float maxDiff = Mathf.Tan(maxSlopeAngle * Mathf.Deg2Rad) * placeRadius;

			// Check the slope there using incremental samples
			int step = 45;
			// Samples lie on a circle of placeRadius around the target. With the defaults the
			// allowed height difference is tan(30°) * 1.5 ≈ 0.87 units.
			Vector3 dir = Vector3.forward * placeRadius;
			// The step must divide 360 evenly. At 45 degrees the loop takes 8 evenly spaced
			// samples.
			Quaternion offset = Quaternion.Euler(0f, step, 0f);
			// SampleHeight is relative to the terrain, so the terrain's world y is added to get a
			// world height.
			float baseHeight = terrain.transform.position.y;

			for (int i = 0; i < 360; i += step)
			{
				float terHeight = terrain.SampleHeight(target.position + dir);
				// Players with 200 or more talent points skip the minHeight test below.
				float height = baseHeight + terHeight;

				// Too high?
				if (height > maxHeight) { target.color = Color.red; return "Invalid location"; }
				
				// Too low?
				if (height < minHeight && MyPlayer.talentPoints < 200) { target.color = Color.red; return "Invalid location"; }

				// Too steep? (only checked above the water)
				if (height > 0f && Mathf.Abs(height - target.position.y) > maxDiff)
				{
					target.color = Color.red;
					return "Too steep";
				}

				// The direction is rotated after the checks, so the first sample points straight
				// forward.
				dir = offset * dir;
			}
		}
		// Null means the target is valid.
		return null;
	}

	/// <summary>
	/// Show a building effect at the target's location and spawn the structure.
	/// </summary>

	protected override void OnUse (Vector3 pos)
	{
		base.OnUse(pos);

		string prefab = prefabPath;
		if (!string.IsNullOrEmpty(prefab))
		{
			// Ensure that we have a variance in the build sound
			float pitch = Random.Range(0.8f, 1.2f);
			// The sound plays locally and is then sent to Target.Others with the same pitch.
			// Sending to All would play it twice here.
			PlayBuildSound(pos, pitch);
			tno.Send("PlayBuildSound", Target.Others, pos, pitch);
			// The structure gets a random yaw between 0 and 360 degrees.
			GameBuilding.Create(prefabPath, pos, Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
		}
	}

	/// <summary>
	/// This is invoked by name through tno.Send, so renaming it breaks the remote call.
	/// </summary>
	[RFC]
	protected void PlayBuildSound (Vector3 pos, float pitch)
	{
		GameTools.PlaySound(GameAudio.instance.build, 1f, pitch, pos, false, 128);
	}
}
