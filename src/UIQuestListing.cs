using UnityEngine;
using TNet;

/// <summary>
/// Script attached to a button in the Find Commission table.
/// </summary>

public class UIQuestListing : MonoBehaviour
{
	public UILabel summaryLabel;
	public UILabel symbolLabel;

	string mQuestTitle;
	string mQuestInfo;
	string mQuestItemName;
	string mQuestItemInfo;
	GameTown mTown;
	GameTown.QuestEntry mQuest;
	string mSymbol;

	/// <summary>
	/// Set the quest this entry is supposed to represent.
	/// </summary>

	public void Set (GameTown town, GameTown.QuestEntry quest)
	{
		mTown = town;
		mQuest = quest;

		string type = quest.data.name;
		string target = string.IsNullOrEmpty(quest.target) ? "???" : quest.target;

		mQuestTitle = Quest.FormatObjective(type, town.name, target);
		mQuestInfo = Quest.FormatDescription(type, town.name, target);

		if (mQuestInfo.Length < mQuestTitle.Length)
		{
			string temp = mQuestTitle;
			mQuestTitle = mQuestInfo;
			mQuestInfo = temp;
		}

		mQuestItemName = Quest.FormatObjective(type + " Item Name", town.name, target);
		mQuestItemInfo = Quest.FormatDescription(type, town.name, target, type + " Item Info");

		summaryLabel.text = mQuestTitle;

		DataNode resources = GameConfig.data.GetChild("Loot Resources");
		DataNode rewards = mQuest.rewards;
		mSymbol = null;

		int maxAmount = 0;

		for (int i = 0, imax = rewards.children.size; i < imax; ++i)
		{
			DataNode dn = rewards.children[i];
			int rr = dn.Get<int>();
			if (rr == 0) continue;

			int amount = rr / resources.GetChild<int>(dn.name, 1);

			if (maxAmount < amount)
			{
				maxAmount = amount;
				mSymbol = GameTools.GetResourceSymbol(dn.name);
			}
		}

		if (mQuest.rewardItem != null)
		{
			symbolLabel.text = "(TP)";
		}
		else symbolLabel.text = string.IsNullOrEmpty(mSymbol) ? "(XP)" : mSymbol;
	}

	/// <summary>
	/// When clicked, open the commission offer dialog.
	/// </summary>

	void OnClick ()
	{
		if (mQuest != null)
		{
			UIDialogWindow.Show(Localization.Get("Commission Offer"),
				mQuestInfo,
				string.IsNullOrEmpty(mSymbol) ? null : mQuest.rewards,
				mQuest.rewardItem,
				OnAccept, null);
		}
	}

	/// <summary>
	/// Called when the player accepts the quest.
	/// </summary>

	void OnAccept ()
	{
		bool found = false;

		// First make sure that this is still a valid quest
		List<GameTown.QuestEntry> quests = mTown.quests;

		for (int i = 0; i < quests.size; ++i)
		{
			GameTown.QuestEntry quest = quests[i];

			if (quest.data.name == mQuest.data.name)
			{
				found = true;
				break;
			}
		}

		if (!found)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("Quest gone");
			return;
		}

		if (MyPlayer.FindEmptyCargoSlot() == null)
		{
			NGUITools.PlaySound(GameAudio.instance.error);
			UIStatusBar.ShowLocalized("No cargo space");
			return;
		}

		// Create a new item and give it to the player as a shipment
		PlayerItem item = new PlayerItem();
		item.name = mQuestItemName;
		item.info = mQuestItemInfo;
		item.icon = mQuest.data.GetChild<string>("icon");
		item.attachables = mQuest.data.GetChild<string[]>("Attach");
		item.quality = 10;
		item.type = "Shipment";
		item.quest = new DataNode("Quest", mQuest.data.name);
		item.quest.SetChild("source", mTown.name);

		if (!string.IsNullOrEmpty(mQuest.target))
			item.quest.SetChild("target", mQuest.target);

		if (mQuest.hasResourceRewards)
		{
			item.quest.children.Add(mQuest.rewards.Clone());
		}

		if (mQuest.rewardItem != null)
			item.quest.SetChild("Reward Item", mQuest.rewardItem);

		if (MyPlayer.EquipItem(item, null, true) == item)
		{
			Debug.LogError("Failed to equip the quest item");
			NGUITools.PlaySound(GameAudio.instance.error);
		}
		else
		{
			NGUITools.PlaySound(GameAudio.instance.acceptQuest);
			MyPlayer.Sync();
			mTown.CooldownQuest(mQuest);

			// Show the tip that follows accepting a commission
			UIProTip.Show(16);
		}
	}
}
