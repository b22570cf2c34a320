using TNet;
using UnityEngine;

/// <summary>
/// Gives the unit a random chance of applying a combat buff, depending on their specialization.
/// </summary>

public class CombatSpecialist : Attachable
{
	void Start ()
	{
		InvokeRepeating("PeriodicCS", Random.Range(0f, 1f), 1f);
	}

	void PeriodicCS ()
	{
		if (mUnit == null || !mUnit.isActive || !tno.isMine) return;

		if (mUnit.isInCombat && GameConfig.random.value < 0.025f)
		{
            TNet.DataNode cfg = mUnit.player.equipment;
            if (cfg == null) return;
            PlayerItem item = cfg.GetChild<PlayerItem>("Specialist");
            if (item == null) return;
            string stat = item.highestStat;
            if (string.IsNullOrEmpty(stat)) return;

            // Specialization reward is +20% of the best stat
            float amount = 0.2f * mUnit.GetStat(stat);

            tno.Send("OnSpcBuff", TNet.Target.All, stat, amount, mUnit.doCrit ? 20f : 10f);
		}
	}

	[TNet.RFC]
	void OnSpcBuff (string statName, float strength, float duration)
	{
		BuffStat stat = mUnit.GetComponent<BuffStat>();

		if (stat != null)
		{
			stat.Refresh(strength, duration);
		}
		else
		{
			stat = mUnit.gameObject.AddComponent<BuffStat>();
			stat.statName = statName;
			stat.duration = duration;
			stat.strength = strength;
		}
	}
}
