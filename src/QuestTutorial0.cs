/*
 * Sets up the first tutorial capture quest for the local player's ship, failing it when the target
 * town is missing, and saves a tutorial flag on success.
 */
using UnityEngine;
using TNet;

public class QuestTutorial0 : QuestCapture
{
	protected override void OnInit ()
	{
		if (MyPlayer.myShip == mUnit)
		{
			string city = target;

			if (string.IsNullOrEmpty(city))
			{
				Complete(false);
				return;
			}

			GameUnit town = GameTown.Find(city);

			if (town == null)
			{
				Complete(false);
				return;
			}

			RandomGenerator rand = new RandomGenerator();
			// Seeding from the player-name hash gives the same name the same seed, and so the same
			// reward item roll.
			rand.SetSeed((uint)(RandomGenerator.Hash(TNManager.playerName) + 52787));

			rewardItem = GameConfig.GenerateRandomItem(0, false, 11, rand);
			rewards.SetChild("gold", 250f);

			string title = Localization.Format("QuestTutorial0", city);
			string text = Localization.Get("QuestTutorial0 Info");

			UIDialogWindow.Show(title, text, rewards, rewardItem, null, null);
		}
	}

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);

		if (success && MyPlayer.myShip == mUnit)
		{
			MyPlayer.Set("tutorial0", true);
			MyPlayer.saveNeeded = true;
		}
	}
}
