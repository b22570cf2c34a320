using UnityEngine;
using TNet;

public class QuestWreck : Quest
{
	protected override void OnInit ()
	{
		InvokeRepeating("PeriodicQW", Random.Range(0f, 0.5f), 0.5f);
	}

	void PeriodicQW ()
	{
		if (!isValid)
		{
			CancelInvoke("PeriodicQW");
			return;
		}

		// Search for the closest shipwreck within 1000 units
		Shipwreck wreck = Shipwreck.GetClosest(1000f);

		// See if that shipwreck is close enough
		if (wreck != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive)
		{
			Vector3 pos = MyPlayer.myShip.position;
			Vector2 playerFlatPos = new Vector2(pos.x, pos.z);

			if (Vector2.Distance(wreck.pos2d, playerFlatPos) < 5f)
			{
				Complete(true);
				CancelInvoke("PeriodicQW");
			}
		}
	}
}
