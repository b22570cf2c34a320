/*
 * Picks a guard tower prefab and cost tier from the zone's challenge level. It refuses placement
 * within 20 units of any existing guard tower, and shows a tip when the spot is near a town. The
 * cost array is built on first read and kept in mRequired, so later changes to the level or cost
 * multiplier leave it unchanged, while prefabPath reads the level each time. On use, a tower quest
 * close to the spot completes with success and an achievement; otherwise the first quest completes
 * with failure.
 */
using UnityEngine;

/// <summary>
/// Build specific structures.
/// </summary>

public class SkillBuildTower : SkillBuildStructure
{
	[System.NonSerialized] NamedInt[] mRequired;

	protected virtual int idealStrength
	{
		get
		{
			int level = GameZone.challengeLevel;
			// Levels 0–1 give strength 1, levels 2–4 give 2, and 5 or more give 3.
			if (level < 2) return 1;
			if (level < 5) return 2;
			return 3;
		}
	}

	public override string skillIcon
	{
		get
		{
			return "Skill - Tower";
		}
	}

	public override string prefabPath
	{
		get
		{
			// For example, challenge level 3 yields "Prefabs/Guard Tower S2".
			return "Prefabs/Guard Tower S" + idealStrength;
		}
	}

	public override NamedInt[] baseResources
	{
		get
		{
			if (mRequired == null)
			{
				int strength = idealStrength;

				if (strength == 1)
				{
					// With costMultiplier 1.5 this gives wood 60, stone 15 and powder 15.
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 40f)),
						new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 10f)),
						new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 10f))
					};
				}
				else if (strength == 2)
				{
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 10f)),
						new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 35f)),
						new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 12f))
					};
				}
				else if (strength == 3)
				{
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 15f)),
						new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 50f)),
						new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 15f))
					};
				}
				else
				{
					// Reached only if an override of idealStrength returns a value outside 1–3.
					mRequired = new NamedInt[]
					{
						new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 50f)),
						new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 100f)),
						new NamedInt("powder", Mathf.RoundToInt(GameZone.costMultiplier * 50f))
					};
				}
			}
			return mRequired;
		}
	}

	protected override string OnUpdateTarget(GameTarget target)
	{
		string error = base.OnUpdateTarget(target);
		if (!string.IsNullOrEmpty(error)) return error;

		Vector3 pos = target.position;

		// Squared distances are compared, so this stands for a 20-unit radius.
		float minSqrDist = 20f * 20f;

		for (int i = 0; i < GameBuilding.list.size; ++i)
		{
			GameBuilding b = GameBuilding.list[i];

			if (b is GuardTower && (pos - b.position).sqrMagnitude < minSqrDist)
			{
				target.color = Color.red;
				return "Too close 2";
			}
		}

		// Remind the player that creating a town will conflict with guard towers
		for (int i = 0; i < GameTown.list.size; ++i)
		{
			GameTown town = GameTown.list[i];
			if ((town.position - pos).sqrMagnitude < 10f*10f)
			{
				// The tip does not block placement, and the break shows it only once.
				UIProTip.Show(34);
				break;
			}
		}
		return null;
	}

	protected override void OnUse (Vector3 pos)
	{
		if (MyPlayer.myShip == null) return;
		base.OnUse(pos);

		// Complete the quest
		QuestTower[] quests = MyPlayer.myShip.GetComponents<QuestTower>();

		if (quests != null && quests.Length > 0)
		{
			for (int i = 0; i < quests.Length; ++i)
			{
				if (quests[i].IsClose(pos))
				{
					quests[i].Complete(true);
					Steamworks.UnlockAchievement("Guard Tower");
					return;
				}
			}
			// No quest was near the spot, so the first one completes as failed.
			quests[0].Complete(false);
		}
	}
}
