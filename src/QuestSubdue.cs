/*
 * Runs a subdue quest: the player fights a named pirate ship down below a health threshold, makes
 * it surrender, then escorts it back to the source town. Init fails the quest if the source town
 * is missing or hostile. Otherwise it reuses a ship with the target name, or spawns one near the
 * player through a pathfinding query. The MainLogicSD coroutine first waits for the pirate to
 * appear, then polls every half second. It moves subdueStage from 0 (fight) to 1 (escort) and
 * completes on arrival; if the pirate is killed or the town is lost, the quest fails.
 */
using System.Collections;
using UnityEngine;
using TNet;

public class QuestSubdue : Quest
{
	public int subdueStage = 0;
	[System.NonSerialized] GameTown mDefend;

	/// <summary>
	/// During stages -1 and 0 the quest points at the pirate; after the surrender it points at the
	/// town to defend.
	/// </summary>
	public override GameUnit destination { get { return subdueStage < 1 ? targetUnit : mDefend; } }

	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		if (mTargetUnit == unit && tno.isMine) Complete(false);
	}

	protected override void OnInit ()
	{
		mDefend = GameTown.Find(source);

		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
				return;
			}

			mTargetUnit = GameShip.Find(target);

			if (mTargetUnit == null && !QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
			{
				Complete(false);
				return;
			}
		}
		StartCoroutine("MainLogicSD");
	}

	void CreatePirate (PFQuery query)
	{
		// The spawn point is the node 26 steps before the path's end, flattened to y 0 and rotated
		// to face the query's end point.
		PFNode node = query.GetNode(query.nodeCount - 26);
		Vector3 pos = node.pos;
		pos.y = 0f;
		Vector3 dir = query.end - pos;
		dir.y = 0f;

		Pathfinding.instance.RecycleQuery(query);

		// Create a new unit and start fighting
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y, 0, 1.5f, 0.75f, 0);
	}

	IEnumerator MainLogicSD ()
	{
		// -1 means the pirate has not been found yet; the first loop polls every 0.1 seconds until
		// it appears.
		subdueStage = -1;
		AIShip pirateAI = null;

		for(;;)
		{
			yield return new WaitForSeconds(0.1f);
			mTargetUnit = QuestPirate.FindPirate(target);

			if (mTargetUnit)
			{
				pirateAI = mTargetUnit.GetComponent<AIShip>();

				// A pirate that already belongs to the player's active faction skips the fight and
				// resumes directly at the escort stage.
				if (mTargetUnit.factionID == MyPlayer.activeFaction)
				{
					subdueStage = 1;

					if (MyPlayer.myShip == mUnit)
					{
						pirateAI.FollowTarget(mUnit);
						if (MyPlayer.target == null) MyPlayer.target = mDefend;
					}
				}
				else
				{
					subdueStage = 0;

					if (MyPlayer.myShip == mUnit)
					{
						if (MyPlayer.target == null)
						{
							MyPlayer.target = mTargetUnit;
						}
					}
				}
				break;
			}
		}

		for (;;)
		{
			yield return new WaitForSeconds(0.5f);

			if (MyPlayer.myShip != mUnit) continue;

			if (!mTargetUnit || !mTargetUnit.isActive)
			{
				Complete(false);
				break;
			}

			if (mDefend == null || GameConfig.GetReaction(mDefend, mUnit) == GameConfig.Reaction.Hostile)
			{
				Complete(false);
				break;
			}

			if (subdueStage == 0)
			{
				if (mTargetUnit.health < 0.25f)
				{
					if (mTargetUnit.factionID != mUnit.factionID)
					{
						// XP is scaled by the pirate's remaining health, so a surrender at 0.2
						// awards a fifth of the player's experienceValue.
						mTargetUnit.AwardXPToEnemies(mUnit.experienceValue * mTargetUnit.health, 0);
						mTargetUnit.ChangeFaction(mUnit.factionID);
						mTargetUnit.hudText.AddLocalized("Surrender" + GameConfig.random.Range(3), Color.white, 2f);
					}

					if (pirateAI == null)
					{
						Complete(true);
						break;
					}

					MyPlayer.target = GameUnit.Find(source);

					if (MyPlayer.target == null)
					{
						Complete(true);
						break;
					}

					pirateAI.FollowTarget(mUnit);
					UIStatusBar.Show(Localization.Format("Escort to", mTargetUnit.name, source), 3f);
					subdueStage = 1;
				}
			}
			else if (subdueStage == 1)
			{
				float dist = GameTools.GetFlatSqrDistance(mTargetUnit.position, mDefend.respawnPos);

				// A squared flat distance below 100 means the pirate is within 10 units of the
				// town's respawn point.
				if (dist < 100f)
				{
					pirateAI.FollowTarget(null);
					Complete(true);
					break;
				}
			}
		}
	}

	protected override void OnComplete (bool success)
	{
		StopCoroutine("MainLogicSD");
		base.OnComplete(success);
	}
}
