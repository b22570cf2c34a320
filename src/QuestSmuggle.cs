/*
 * Keeps a static registry of active smuggling quests so IsActiveOn can tell whether a unit carries
 * one, and refreshes the ship's faction colors when a quest joins or leaves. Reaching the target
 * town completes it, but only outside combat.
 */
using UnityEngine;
using TNet;

public class QuestSmuggle : Quest
{
	static List<QuestSmuggle> mList = new List<QuestSmuggle>();

	static public bool IsActiveOn (GameUnit unit)
	{
		for (int i = 0; i < mList.size; ++i)
		{
			if (mList[i].unit == unit) return true;
		}
		return false;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		mList.Add(this);

		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		mList.Remove(this);

		GameShip ship = unit as GameShip;
		if (ship != null) ship.UpdateFactionColors();
	}

	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (unit.isInCombat)
				{
					UIStatusBar.ShowLocalized("Out of combat");
				}
				else Complete(true);
			}
		}
	}
}
