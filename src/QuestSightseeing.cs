/*
 * Drives a sightseeing quest that sends the owner's ship from town to town, and grants a one-time
 * bonus item the first time a faction 0 unit is killed. On the owning client, a coroutine shows a
 * random drunk line over the unit every 10 to 20 seconds. When the ship reaches the target town's
 * trigger, that town is recorded as visited. The next target is drawn from towns that are not the
 * source, the current town or already visited. If no such town is left, or the arrival happens at
 * stage 3, the quest completes.
 */
using System.Collections;
using UnityEngine;
using TNet;

public class QuestSightseeing : Quest
{
	protected override void OnInit ()
	{
		StartCoroutine("DrunkJabber");
	}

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
		if (unit.factionID == 0 && tno.isMine)
		{
			if (!Get<bool>("bonus", false))
			{
				Set("bonus", true);
				rewardItem = GameConfig.GenerateRandomItem(GameZone.lootLevel, false, GameConfig.GetRandomQuality(4f), null);
				rewards.children.Clear();
				ShowObjectiveUpdatedMessage();
			}
		}
	}

	IEnumerator DrunkJabber()
	{
		for (;;)
		{
			yield return new WaitForSeconds(Random.Range(10f, 20f));
			if (tno.isMine) unit.AddHudText(GameConfig.GetRandomDrunkSay(), Color.white, 2f, false);
		}
	}

	void OnTriggerEnter (Collider col)
	{
		if (MyPlayer.myShip == mUnit)
		{
			GameTown town = col.GetComponentInParent<GameTown>();

			if (town != null && town.name == target)
			{
				if (stage < 3)
				{
					List<string> cities = new List<string>();
					List<string> visited = Get<List<string>>("visited");

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						string name = GameTown.list[i].name;

						if (name != source && name != town.name)
						{
							if (visited == null || !visited.Contains(name))
							{
								cities.Add(name);
							}
						}
					}

					if (cities.size == 0)
					{
						Complete(true);
					}
					else
					{
						if (visited == null) Set("visited", visited = new List<string>());
						visited.Add(town.name);

						// A stage below 1 becomes 1, then 2, then 3, so the third hop is the last
						// one. The next arrival takes the else branch and completes the quest.
						stage = Mathf.Max(1, stage + 1);
						target = cities[GameConfig.random.Range(cities.size)];

						if (item != null)
						{
							item.name = Localization.Get(GetType() + " Item Name");
							item.info = FormatDescription(GetType() + " Item", source, target, null);
						}

						Track();
					}
				}
				else
				{
					Complete(true);
				}
			}
		}
	}
}
