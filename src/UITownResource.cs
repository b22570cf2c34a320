/*
 * One row of the town inventory grid. Set stores the town, resource and signed amount, computes
 * the price and fills the labels. A positive amount is a surplus the player can buy, a negative
 * one a demand the player can sell into, and zero is balanced. ButtonClick later buys or sells
 * using that stored price and amount. OnTooltip builds hover text from the same fields.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Script showing the resource and how much more the player has/needs.
/// </summary>

public class UITownResource : MonoBehaviour
{
	public UILabel resName;
	public UILabel modifier;
	public UILabel price;
	public GameObject buySell;

	GameTown mTown;
	/// <summary>
	/// Placeholder defaults until Set runs; ButtonClick returns early while mTown is still unset.
	/// </summary>
	int mPrice = 350;
	int mProduction = 1;
	string mResName = "Res0";
	string mTownName = "Some Town";
	string mResText = "Some Resource";

	string localizedResource { get { return Localization.Get(mResName); } }

	string surplusDemandText
	{
		get
		{
			if (mProduction > 0) return Localization.Get("Surplus Res");
			if (mProduction < 0) return Localization.Get("Demand Res");
			return Localization.Get("Balanced Res");
		}
	}

	string diplomacyText
	{
		get
		{
			// Without a ship the modifier counts as 1 and no line is added. A multiplier of 1.1
			// reads as 10 percent worse and 0.9 as 10 percent better, followed by the faction
			// name.
			float mult = (MyPlayer.myShip != null) ? MyPlayer.GetPriceModifier(mTown.factionID) : 1f;
			if (mult == 1f) return null;

			if (mult > 1f)
			{
				string adj = Localization.Get("worse");
				return Localization.Format("Price Adjustment", Mathf.RoundToInt(100f * (mult - 1f)), "[c][990000]" + adj + "[-][/c]", Localization.Get("Fac" + mTown.factionID));
			}
			else
			{
				string adj = Localization.Get("better");
				return Localization.Format("Price Adjustment", Mathf.RoundToInt(100f * (1f - mult)), "[c][006600]" + adj + "[-][/c]", Localization.Get("Fac" + mTown.factionID));
			}
		}
	}

	public void Set (GameTown town, string resource, int amount, bool ignoreQuest = false)
	{
		mTown = town;
		mTownName = town.name;
		mResName = resource;
		mProduction = amount;

		PlayerItem item = null;
		float priceMult = GameZone.rewardMultiplier;

		if (amount < 0)
		{
			// Find a shipment without a resource we need
			item = MyPlayer.FindShipmentItem(resource);

			if (item != null)
			{
				int itemLevel = item.GetStat("Level", -1);
				if (itemLevel != -1) priceMult = GameConfig.GetRewardMultiplier(itemLevel);
			}
		}

		if (amount < 0) mPrice = town.GetFinalDemandOffer(resource, priceMult);
		else if (amount > 0)
		{
			mPrice = town.GetFinalProductionOffer(resource, priceMult);

			// An active trade quest for this resource cuts the buy price by 15 percent, rounded,
			// so 400 becomes 340. UITown passes false here, so its production rows get the
			// discount.
			if (!ignoreQuest && MyPlayer.GetQuest<QuestTrade>(mResName) != null)
				mPrice = Mathf.RoundToInt(mPrice * 0.85f);
		}
		else mPrice = 0;

		mResText = localizedResource;
		resName.text = mResText;

		if (amount < 0) modifier.text = "[c][990000]" + amount;
		else if (amount > 0) modifier.text = "[c][006600]" + amount;
		else modifier.text = "(x)";

		if (amount == 0) price.text = " " + Localization.Get("Balanced");
		else if (item != null)
		{
			// With a matching shipment, the price turns red when below what was paid for it
			// (item.gold) and green otherwise.
			if (mPrice < item.gold) price.text = "[c][990000]- " + GameTools.FormatGold(mPrice, false, false) + " -";
			else price.text = "[c][006600]+ " + GameTools.FormatGold(mPrice, false, false) + " +";
		}
		else price.text = GameTools.FormatGold(mPrice, false, true);

		// Buy and sell buttons
		UIButton[] btns = buySell.GetComponents<UIButton>();
		// Balanced rows disable every button on buySell.
		foreach (UIButton btn in btns) btn.isEnabled = (amount == 0) ? false : true;
	}

	/// <summary>
	/// Event function triggered when the button is clicked.
	/// </summary>

	public void ButtonClick ()
	{
		if (mTown == null) return;

		if (mProduction < 0)
		{
			// Sell the resource
			DataNode node = MyPlayer.FindShipmentByResource(mResName);

			if (node != null)
			{
				PlayerItem itm = node.Get<PlayerItem>();

				// A result above 0 counts as sold. A shipment bought for 200 and sold for 250
				// gives diff 50 and change 25, reported as profit; below the paid price it is
				// reported as a loss.
				int newPrice = mTown.Sell(itm);

				if (newPrice > 0)
				{
					int diff = (newPrice - itm.gold);
					float change = ((float)diff / itm.gold * 100f);

					// The shipment is removed only after a successful sale, then the player is
					// synced and its slot redrawn.
					MyPlayer.equipment.RemoveChild(node.name);
					MyPlayer.Sync();
					UIItemSlot.UpdateSlot(node.name);

					if (diff < 0)
					{
						string s = Localization.Format("Sold Loss", itm.name, GameTools.FormatGold(-diff, true, true), (-change).ToString("N0"));
						UIStatusBar.Show(s);
					}
					else
					{
						string s = Localization.Format("Sold Profit", itm.name, GameTools.FormatGold(diff, true, true), change.ToString("N0"));
						UIStatusBar.Show(s);
					}
				}
				else
				{
					UIStatusBar.Show(Localization.Format("Shipment not needed", mTown.name, Localization.Get(mResName)));
					NGUITools.PlaySound(GameAudio.instance.error);
				}
			}
			else
			{
				UIStatusBar.Show(Localization.Format("Shipment not found", Localization.Get(mResName)));
				NGUITools.PlaySound(GameAudio.instance.error);
			}
		}
		else if (mProduction > 0)
		{
			int finalPrice = mPrice;
			DataNode node = MyPlayer.FindEmptyCargoSlot();

			// Currently active trade quest
			QuestTrade quest = MyPlayer.GetQuest<QuestTrade>(mResName);

			// Buying needs a free cargo slot or an active trade quest for this resource; with a
			// quest, the slot is searched again after the quest completes.
			if (node == null && quest == null)
			{
				UIStatusBar.ShowLocalized("No cargo space", 3f);
				NGUITools.PlaySound(GameAudio.instance.error);
			}
			else
			{
				// Buy charges finalPrice. If no slot turns up after completing the quest, the gold
				// is handed back and nothing is loaded.
				if (MyPlayer.Buy(finalPrice))
				{
					// If there is a trade quest, replace the cargo
					if (quest != null)
					{
						quest.Complete(true);
						node = MyPlayer.FindEmptyCargoSlot();

						// This should NEVER happen
						if (node == null)
						{
							MyPlayer.ModifyResource("gold", finalPrice, false);
							NGUITools.PlaySound(GameAudio.instance.error);
							return;
						}
					}

					// Remove the resource from stock
					mTown.ReduceProduction(mResName);

					// The shipment stores its paid price, origin town, the resource as a stat and
					// the zone's challenge level. Set later reads that Level when pricing the
					// shipment for sale.
					PlayerItem item = new PlayerItem();
					item.name = Localization.Format("Shipment of", Localization.Get(mResName));
					item.info = Localization.Format("Loaded in", mTownName);
					item.gold = finalPrice;
					item.type = "Shipment";
					item.SetStat(mResName, 1);
					item.SetStat("Level", GameZone.challengeLevel);

					UIStatusBar.Show(Localization.Format("Bought Item", item.name, GameTools.FormatGold(finalPrice, true, true)));
					if (GameAudio.instance != null) NGUITools.PlaySound(GameAudio.instance.buy);

					node.value = item;
					UIItemSlot.UpdateSlot(node.name);
					MyPlayer.saveNeeded = true;
					MyPlayer.Sync();
				}
			}
		}
		else NGUITools.PlaySound(GameAudio.instance.error);
	}

	/// <summary>
	/// Tooltip support.
	/// </summary>

	void OnTooltip (bool show)
	{
		// Surplus tips add the diplomacy line, the quest discount note and, if discovered, the
		// nearest buying town with its flat distance scaled by 0.1 (235 shows 23.5). Demand tips
		// name the nearest discovered source or, if no town produces the resource, the climates it
		// is found in.
		if (show)
		{
			string lr = localizedResource;

			if (mProduction > 0)
			{
				string tip = Localization.Format("Surplus Info", mTownName, lr);

				string diplomacy = diplomacyText;
				if (!string.IsNullOrEmpty(diplomacy)) tip += "\n\n" + diplomacy;

				// Export quest bonus if active
				if (MyPlayer.GetQuest<QuestTrade>(mResName) != null)
					tip += "\n\n" + Localization.Get("Discount15");

				// Figure out a potential target town, and use it for the clue
				GameTown closest = GameTown.FindClosestDemand(mResName, mTown.dockPos);

				if (closest != null && closest.discoveredByPlayer)
				{
					string s = (GameTools.GetFlatDistance(mTown.dockPos, closest.dockPos) * 0.1f).ToString("N1");
					tip += "\n\n" + Localization.Format("X Exported to", localizedResource, closest.name, s);
				}
				UIGameTooltip.Show("Item - Crates", Color.Lerp(Color.green, Color.white, 0.5f), lr, surplusDemandText, tip);
			}
			else if (mProduction < 0)
			{
				string tip = Localization.Format("Demand Info", mTownName, lr);

				string diplomacy = diplomacyText;
				if (!string.IsNullOrEmpty(diplomacy)) tip += "\n\n" + diplomacy;

				// Figure out a potential target town, and use it for the clue
				GameTown closest = GameTown.FindClosestProduction(mResName, mTown.dockPos);

				if (closest == null)
				{
					string climates = GameConfig.GetResourceClimates(mResName);
					if (!string.IsNullOrEmpty(climates)) tip += "\n\n" + Localization.Format("Found in", localizedResource) + climates;
				}
				else if (closest.discoveredByPlayer)
				{
					string s = (GameTools.GetFlatDistance(mTown.dockPos, closest.dockPos) * 0.1f).ToString("N1");
					tip += "\n\n" + Localization.Format("X Imported from", localizedResource, closest.name, s);
				}
				UIGameTooltip.Show("Item - Crates", Color.Lerp(Color.red, Color.white, 0.5f), lr, surplusDemandText, tip);
			}
			else
			{
				string tip = Localization.Format("Balanced Info", mTownName, lr);
				UIGameTooltip.Show("Item - Crates", Color.white, lr, surplusDemandText, tip);
			}
		}
		else UIGameTooltip.Hide();
	}
}
