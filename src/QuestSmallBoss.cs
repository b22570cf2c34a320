/*
 * Finds or spawns a named pirate for the local player's ship and completes the quest when that
 * pirate dies. OnInit fails the quest if the source town or a spawn point is missing, then polls
 * every 0.1 s until the pirate exists and can become the player's target. The kill handler is
 * registered only while the component is enabled.
 */
using UnityEngine;
using TNet;

public class QuestSmallBoss : Quest
{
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
		// Only the network instance this client owns reports completion.
		if (mTargetUnit == unit && tno.isMine) Complete(true);
	}

	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit && mTargetUnit == null)
		{
			if (GameTown.Find(source) == null)
			{
				Complete(false);
				return;
			}

			mTargetUnit = QuestPirate.FindPirate(target);

			if (mTargetUnit == null)
			{
				if (!QuestPirate.FindSuitableSpawn(mUnit.position, CreatePirate))
				{
					Complete(false);
					return;
				}
			}

			InvokeRepeating("MainLogicPB", Random.Range(0f, 0.1f), 0.1f);
		}
	}

	void MainLogicPB ()
	{
		mTargetUnit = QuestPirate.FindPirate(target);

		if (mTargetUnit != null)
		{
			if (MyPlayer.target == null)
			{
				MyPlayer.target = mTargetUnit;
			}

			CancelInvoke("MainLogicPB");
		}
	}

	void CreatePirate (PFQuery query)
	{
		// Uses the node 26 steps before the path's end, facing toward the end, flattened to y = 0.
		PFNode node = query.GetNode(query.nodeCount - 26);
		Vector3 pos = node.pos;
		pos.y = 0f;
		Vector3 dir = query.end - pos;
		dir.y = 0f;

		Pathfinding.instance.RecycleQuery(query);

		// With the defaults of 4 and 1.25, the boss gets 6 HP and 1.5 DPS.
		float captainHP = GameConfig.Get<float>("captainHP", 4f);
		float captainDPS = GameConfig.Get<float>("captainDPS", 1.25f);

		// Create a new unit and start fighting
		QuestPirate.CreatePirate(target, pos, Quaternion.LookRotation(dir).eulerAngles.y, 0, captainHP * 1.5f, captainDPS * 1.2f, 1);
	}

	protected override void OnComplete (bool success)
	{
		CancelInvoke("MainLogicPB");
		base.OnComplete(success);
	}
}
