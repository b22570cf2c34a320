/*
 * Builds a chain quest once, at stage -1: it picks a random town and resource, raises that town's
 * demand for the resource and aims the quest at the town. Advance succeeds only while docked at
 * that town, then gives the town production of the resource and completes.
 */
using UnityEngine;
using TNet;

public class QuestUncoverShipment : Quest
{
	/// <summary>
	/// OnInit indexes GameTown.list at random, so at least one town is required.
	/// </summary>
	public override bool canAdvance { get { return GameTown.list.size > 0; } }

	protected override void OnInit ()
	{
		if (stage == -1)
		{
			stage = 0;
			string climate = GameConfig.GetTownResources(GameWorld.regionalClimate);
			GameTown town = GameTown.list[GameConfig.random.Range(GameTown.list.size)];

			List<string> choices = new List<string>();

			// In low-challenge zones, or for towns below size 5, only indices marked 'x' in the
			// climate string qualify; for example, "x-x" offers Res0 or Res2.
			if (GameZone.challengeLevel < 5 || town.townSize < 5)
			{
				for(int i = 0, imax = climate.Length; i < imax; ++i)
				{
					if (climate[i] == 'x') choices.Add("Res" + i);
				}
			}
			else
			{
				for(int i = 0, imax = climate.Length; i < imax; ++i)
				{
					choices.Add("Res" + i);
				}
			}

			string res = choices[ GameConfig.random.Range(choices.size) ];
			Set("need", res);
			// Gold is a random value between 40 and 60, scaled by the zone multiplier.
			rewards.SetChild("gold", GameZone.rewardMultiplier * GameConfig.random.Range(40f, 60f));
			town.SetDemand(res, GameConfig.random.Range(3, 5));
			target = town.name;

			string need = Localization.Get(res);

			item.name = Localization.Format("QuestUncoverShipment", town.name, need);
			item.info = Localization.Format("QuestUncoverShipment Item Info", town.name, need);

			string msg = Localization.Format("QuestUncoverShipment 0", target, need);

			UIDialogWindow.Show(item.name, msg, rewards, null, null);

			NGUITools.PlaySound(GameAudio.instance.questComplete);

			if (MyPlayer.myShip == mUnit)
			{
				Steamworks.UnlockAchievement("Chain Quest");
			}
		}
	}

	public override bool Advance ()
	{
		GameTown town = GameTown.Find(target);

		// A missing target town also fails here, because dockedTown is non-null and differs from
		// it.
		if (MyPlayer.dockedTown == null || MyPlayer.dockedTown != town)
		{
			UIStatusBar.Show(Localization.Format("Town needed", target));
		}
		else
		{
			string res = Get<string>("need");
			string msg = Localization.Format("QuestUncoverShipment 1", target, Localization.Get(res));
			UIDialogWindow.Show(Localization.Get("QuestUncoverShipment"), msg);
			town.SetProduction(res, GameConfig.random.Range(3, 5));
			Complete(true);
			return true;
		}
		return false;
	}
}
