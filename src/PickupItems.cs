using UnityEngine;

/// <summary>
/// Looks for floating loot in the vicinity and suggests to pick it up.
/// </summary>

public class PickupItems : Attachable
{
	void Start ()
	{
		InvokeRepeating("PeriodicPickup", Random.Range(0f, 0.25f), 0.25f);
	}

	void PeriodicPickup ()
	{
		if (MyPlayer.myShip == mUnit && mUnit.isActive)
		{
			Vector3 p3 = MyPlayer.myShip.position;
			Vector2 pl = new Vector2(p3.x, p3.z);
			float r = 8f;
			r *= r;

			for (int i = 0; i < FloatingLoot.list.size; ++i)
			{
				FloatingLoot loot = FloatingLoot.list[i];
				if (!loot || !loot.canPickup) continue;
				float dist = Vector2.SqrMagnitude(loot.position - pl);

				if (dist < r)
				{
					loot.PickupLoot();
					break;
				}
			}
		}
	}
}
