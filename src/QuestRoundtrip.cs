/*
 * Runs a two-leg delivery for the local player's ship: reaching the target town turns the quest
 * back toward the source town, and arriving there completes it.
 */
using UnityEngine;
using TNet;

public class QuestRoundtrip : Quest
{
	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (stage == 1)
				{
					Complete(true);
				}
				else
				{
					// Stage 1 marks the return leg.
					stage = 1;
					target = source;

					if (item != null)
					{
						item.name = Localization.Get("QuestDelivery Item Name");
						item.info = FormatDescription(GetType().ToString(), source, target, "QuestDelivery Item Info");
						item.icon = "Item - Crates";
					}

					Track();
				}
			}
		}
	}
}
