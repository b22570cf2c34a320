using UnityEngine;
using TNet;

/// <summary>
/// Town NPCs have special regeneration applied to keep their defense up.
/// </summary>

public class Regeneration : Attachable
{
	void Start ()
	{
		InvokeRepeating("PeriodicRegen", 1f, 2f);
	}

	void PeriodicRegen ()
	{
		if (mUnit.isActive && mUnit.tno.isMine)
		{
			float amount = 0.01f * GameConfig.damageMultiplier;
			mUnit.AdjustHP(amount, amount);
		}
	}
}
