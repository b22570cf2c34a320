/*
 * Shows a docked town's panel: name and growth, the cargo it produces and wants, buyable ships,
 * quests and trade rumors, plus a paid rename. Show opens or closes the window. While a town is
 * set, Update closes the window once the player is no longer docked there. Otherwise Update
 * rebuilds everything through Refresh whenever a town-change event has raised the refresh flag.
 * Rumors come from a generator seeded by the server minute and the town's uid. The static helpers
 * pair a resource with a partner town, either at random or by best margin, and skip resources
 * already used in the same refresh through two shared static exclusion lists.
 */
using UnityEngine;
using System.Text;
using TNet;

/// <summary>
/// User interface displayed when the player's ship gets near something.
/// </summary>

public class UITown : MonoBehaviour
{
	/// <summary>
	/// Set while the component is enabled and cleared when it is disabled, so isVisible reports
	/// whether a panel instance is active.
	/// </summary>
	static UITown mInst = null;

	public UIPanel panel;
	public UILabel townNameLabel;
	public UILabel townInfoLabel;
	public UILabel noQuestsLabel;
	public UILabel piratesLabel;
	public UILabel cargoCount;
	public UILabel itemCount;
	public UILabel questCount;
	public UILabel shipCount;
	public UILabel rumorCount;
	public UILabel vaultCount;
	public UIGrid townInventory;
	public UIGrid townQuests;
	public UIGrid townShips;
	public UILabel rumors;
	public UIInput input;
	public UIButton editButton;
	public UILabel editLabel;
	public GameObject productionItem;
	public GameObject demandItem;
	public GameObject questItem;
	public GameObject shipItem;

	/// <summary>
	/// Town being shown; null means the panel has been closed, and Update then does nothing.
	/// </summary>
	GameTown mTown;
	/// <summary>
	/// Raised on enable and on every town change event. Update clears it and rebuilds once, so
	/// several changes in one frame cost a single Refresh.
	/// </summary>
	bool mRefresh = true;

	/// <summary>
	/// Resource names already used by rumors in the current Refresh, one list per direction. The
	/// static profit helpers skip them, so one refresh doesn't repeat a resource. Refresh clears
	/// both before each rumor pass.
	/// </summary>
	static System.Collections.Generic.List<string> mExcludeProduction = new System.Collections.Generic.List<string>();
	static System.Collections.Generic.List<string> mExcludeDemand = new System.Collections.Generic.List<string>();

	/// <summary>
	/// Whether the UI is currently visible.
	/// </summary>

	static public bool isVisible { get { return mInst != null; } }

	/// <summary>
	/// Rename price is challenge level times 200 plus town size times 100, so level 3 and size 2
	/// cost 800 gold. It is read when the edit box opens and again on submit, so the charge uses
	/// the values at submit time.
	/// </summary>
	int costToRename { get { return GameZone.challengeLevel * 200 + mTown.townSize * 100; } }

	void Start ()
	{
		// Setup the buttons
		EventDelegate.Set(editButton.onClick, delegate()
		{
			// In the world region, renaming needs elevated privileges; without them only an error
			// sound and status message appear and the edit box stays hidden.
			if (GameZone.regionType == GameZone.RegionType.World && !GameConfig.elevatedPrivileges)
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				UIStatusBar.ShowLocalized("Admin lock");
			}
			else
			{
				// Swaps the name label and edit button for the input field, prefilled with the
				// current name and focused, and shows the rename cost.
				townNameLabel.gameObject.SetActive(false);
				editButton.gameObject.SetActive(false);
				input.gameObject.SetActive(true);
				input.value = mTown.name;
				input.isSelected = true;
				editLabel.text = Localization.Format("Cost to rename", GameTools.FormatGold(costToRename, false, true));
			}
		});

		// Losing focus, whether or not a name was submitted, brings back the name label and edit
		// button.
		UIEventListener.Get(input.gameObject).onSelect = delegate (GameObject go, bool isSelected)
		{
			if (!isSelected) RestoreTownName();
		};

		EventDelegate.Add(input.onSubmit, delegate()
		{
			string t = input.value;
			// Empty input or an unchanged name is ignored and costs nothing.
			if (string.IsNullOrEmpty(t) || t == mTown.name) return;

			// A name already used by another town makes the submit return silently, so no two
			// towns share a name through this path.
			for (int i = 0; i < GameTown.list.size; ++i)
			{
				GameTown gt = GameTown.list[i];
				if (gt == mTown) continue;
				if (gt.name == t) return;
			}

			// The cost is deducted through ModifyResource; a negative result is treated as
			// unaffordable and shows a message. Rename runs only on success.
			if (MyPlayer.ModifyResource("gold", -costToRename, true) < 0)
			{
				UIStatusBar.Show(Localization.Format("Can't afford", costToRename, MyPlayer.gold));
			}
			else mTown.Rename(t);
		});
	}

	void RestoreTownName ()
	{
		input.gameObject.SetActive(false);
		editButton.gameObject.SetActive(true);
		townNameLabel.gameObject.SetActive(true);
	}

	void OnEnable ()
	{
		// Registering here and undoing it in OnDisable keeps the town event from reaching a hidden
		// panel; the forced refresh brings a reopened panel up to date.
		mInst = this;
		GameTown.onChange += OnTownChange;

		mRefresh = true;
		RestoreTownName();
	}

	void OnDisable ()
	{
		mInst = null;
		GameTown.onChange -= OnTownChange;
	}

	/// <summary>
	/// Any town's change raises the flag; Refresh returns early unless the shown town is still the
	/// docked one.
	/// </summary>
	void OnTownChange (GameTown town) { mRefresh = true; }

	/// <summary>
	/// Null, or a town while the ship is missing or inactive, closes the window and hides pro tip
	/// 26. With an active ship, failing MeetsLevelRequirement(1) only plays an error sound and
	/// leaves the window as it was, though mTown has already been replaced.
	/// </summary>
	public void Show (GameTown town)
	{
		mTown = town;

		if (mTown != null && MyPlayer.myShip != null && MyPlayer.myShip.isActive)
		{
			if (!MyPlayer.MeetsLevelRequirement(1))
			{
				NGUITools.PlaySound(GameAudio.instance.error);
				return;
			}

			UIWindow.Show(panel);

			// The tip appears for towns larger than size 1 while the player holds more than 2000
			// gold and has not unlocked Ship1.
			if (mTown.townSize > 1 && MyPlayer.gold > 2000 && !MyPlayer.IsUnlocked("Ship1"))
				UIProTip.Show(26);
		}
		else
		{
			UIWindow.Close(panel);
			UIProTip.Hide(26);
		}
	}

	void Update ()
	{
		if (mTown != null)
		{
			// Leaving the dock goes through Show(null), which also clears mTown, so later frames
			// skip this check.
			if (MyPlayer.dockedTown != mTown)
			{
				Show(null);
			}
			else if (mRefresh)
			{
				mRefresh = false;
				Refresh();
			}
		}
	}

	void Refresh ()
	{
		// Each grid is emptied with DestroyChildren before it is refilled, so entries never pile
		// up across refreshes.
		if (mTown == null || MyPlayer.dockedTown != mTown) return;

		// Town name
		townNameLabel.text = mTown.name;

		int townSize = mTown.townSize;
		int maxSize = mTown.maxSize;

		// A fully grown town shows its faction and size; otherwise the text shows size, maximum
		// size and the tasks still needed to grow.
		townInfoLabel.text = (townSize == maxSize) ?
			string.Format(Localization.Get("Town Info"), Localization.Get("Fac" + mTown.factionID), townSize) :
			string.Format(Localization.Get("Town Info 2"), townSize, maxSize, mTown.tasksNeeded);

		// Cargo Goods
		int cargoGoods = 0;
		GameObject go = townInventory.gameObject;
		Transform t = townInventory.transform;
		NGUITools.DestroyChildren(t);

		// Pirates won't be unlocked until needed
		if (GameZone.piratesDefeated)
		{
			// Until pirates are defeated, this label shows instead, the inventory grid stays empty
			// and cargoGoods stays 0.
			piratesLabel.enabled = false;

			// Add the items to the list
			foreach (TownResource tr in mTown.production)
			{
				GameObject resGo = NGUITools.AddChild(go, productionItem);
				resGo.name = tr.name;
				UITownResource comp = resGo.GetComponent<UITownResource>();

				// In faction 0 towns, production is passed with count 0. The entry then reads as
				// balanced, its buttons are disabled and it is left out of the cargo goods count.
				int rcount = (mTown.factionID == 0) ? 0 : tr.count;
				comp.Set(mTown, tr.name, rcount, false);

				if (rcount > 0) ++cargoGoods;
			}

			foreach (TownResource tr in mTown.demand)
			{
				GameObject resGo = NGUITools.AddChild(go, demandItem);
				resGo.name = tr.name;
				UITownResource comp = resGo.GetComponent<UITownResource>();
				// Demand entries pass a negative count, which UITownResource treats as a row where
				// the player sells.
				comp.Set(mTown, tr.name, -tr.count);
			}
			townInventory.Reposition();
		}
		else piratesLabel.enabled = true;

		// Ships
		go = townShips.gameObject;
		t = townShips.transform;
		NGUITools.DestroyChildren(t);

		int ships = 0;
		DataNode shipData = GameConfig.ships;

		for (int i = 0; i < shipData.children.size; ++i)
		{
			DataNode node = shipData.children[i];
			// Ships flagged unlockable appear only once the player has unlocked them by name; an
			// entry whose Set returns false is destroyed and not counted.
			if (node.GetChild("unlockable", false) && !MyPlayer.IsUnlocked(node.name)) continue;

			GameObject shipGo = NGUITools.AddChild(go, shipItem);
			shipGo.name = node.name;
			UIShipItem comp = shipGo.GetComponent<UIShipItem>();

			if (comp.Set(mTown, node)) ++ships;
			else NGUITools.Destroy(shipGo);
		}

		townShips.hideInactive = false;
		townShips.Reposition();
		shipCount.text = ships.ToString();

		// Available quests
		go = townQuests.gameObject;
		t = townQuests.transform;
		NGUITools.DestroyChildren(t);

		int quests = 0;
		var qs = mTown.quests;
		int reputation = MyPlayer.GetReputation(mTown.factionID);

		for (int i = 0; i < qs.size; ++i)
		{
			GameTown.QuestEntry q = qs[i];
			// Only valid quests whose available value is 0 are listed, and only when the player's
			// faction reputation reaches the quest's reputation setting (default 0).
			if (!q.isValid || q.available != 0) continue;

			// Not enough reputation
			if (reputation < q.data.GetChild<int>("reputation", 0)) continue;

			// Filter
			if (mTown.factionID == 0 &&
				q.data.GetChild<int>("available", 1) > 0) continue;
			// The quest's own available setting (default 1) splits quests by town: faction 0 towns
			// list only values of 0 or below, other towns only 0 or above.
			if (mTown.factionID != 0 &&
				q.data.GetChild<int>("available", 1) < 0) continue;

			GameObject qgo = NGUITools.AddChild(go, questItem);
			qgo.name = q.data.name;

			UIQuestListing comp = qgo.GetComponent<UIQuestListing>();
			comp.Set(mTown, q);
			++quests;
		}

		// Rumors
		uint r = (uint)(TNManager.serverTime / 1000 / 60 + mTown.tno.uid);
		// Seed is the server time divided by 60000 plus the town's uid. Within one minute, each
		// refresh redraws the same rumors, and different towns get different ones.
		RandomGenerator rg = new RandomGenerator(r);

		int rCount = 0;
		int repRank = MyPlayer.GetReputationRank(mTown.factionID);

		// A reputation rank below 0 produces no rumors, so the rumor count shows 0.
		if (repRank > -1)
		{
			StringBuilder sb = new StringBuilder();
			// Rank r gives 1 + min(r, 4) attempts and a 0.2 r chance per pick of using the
			// best-margin search. Rank 2 means 3 attempts with a 40 percent chance of a best pick;
			// rank 5 reaches a chance of 1.0.
			int rTotal = 1 + Mathf.Min(repRank, 4);
			float useBestChance = (repRank * 0.2f);

			// Cleared so each refresh may use any resource again, while within this loop a chosen
			// resource is not offered twice.
			mExcludeProduction.Clear();
			mExcludeDemand.Clear();

			for (int i = 0; i < rTotal; ++i)
			{
				string resName;
				GameTown start;
				GameTown demand;
				int profit;

				// Half the time an export from this town is tried first, with an import into it as
				// fallback; otherwise the order is reversed. When both fail the attempt is
				// skipped, so fewer than rTotal rumors can appear.
				if (rg.value < 0.5f)
				{
					// The resource is available here
					start = mTown;

					if (rg.value < useBestChance ? GetBestProductionProfit(mTown, out resName, out demand, out profit) :
						GetRandomProductionProfit(rg, mTown, out resName, out demand, out profit))
					{
						mExcludeProduction.Add(resName);
					}
					else
					{
						// The resource is in demand here, so search for an exporting town
						demand = mTown;

						if (rg.value < useBestChance ? GetBestDemandProfit(mTown, out resName, out start, out profit) :
							GetRandomDemandProfit(rg, mTown, out resName, out start, out profit))
						{
							mExcludeDemand.Add(resName);
						}
						else continue;
					}
				}
				else
				{
					demand = mTown;

					if (rg.value < useBestChance ? GetBestDemandProfit(mTown, out resName, out start, out profit) :
						GetRandomDemandProfit(rg, mTown, out resName, out start, out profit))
					{
						mExcludeDemand.Add(resName);
					}
					else
					{
						start = mTown;

						if (rg.value < useBestChance ? GetBestProductionProfit(mTown, out resName, out demand, out profit) :
							GetRandomProductionProfit(rg, mTown, out resName, out demand, out profit))
						{
							mExcludeProduction.Add(resName);
						}
						else continue;
					}
				}

				string rumor;

				// Higher rank shifts the template toward 3 + rg.Range(3) instead of rg.Range(3).
				// Ranks 0 and 1 never use it, rank 2 has a 30 percent chance, rank 3 has 70
				// percent, and rank 4 and above always use it.
				if (repRank < 2) rumor = Localization.Get("Rumor Cargo " + rg.Range(3));
				else if (repRank == 2)
				{
					if (rg.value < 0.3f) rumor = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));
					else rumor = Localization.Get("Rumor Cargo " + rg.Range(3));
				}
				else if (repRank == 3)
				{
					if (rg.value < 0.7f) rumor = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));
					else rumor = Localization.Get("Rumor Cargo " + rg.Range(3));
				}
				else rumor = Localization.Get("Rumor Cargo " + (3 + rg.Range(3)));

				// Every template gets the same four placeholders: localized resource, source town,
				// target town and the formatted margin.
				rumor = rumor.Replace("%RES%", Localization.Get(resName));
				rumor = rumor.Replace("%SOURCE%", start.name);
				rumor = rumor.Replace("%TARGET%", demand.name);
				rumor = rumor.Replace("%PROFIT%", GameTools.FormatGold(profit, false, true));

				if (sb.Length != 0) sb.Append("\n\n");
				sb.Append("* ");
				sb.Append(rumor);
				++rCount;
			}

			if (sb.Length == 0) rumors.text = Localization.Get("None available");
			else rumors.text = sb.ToString();
		}

		// Update statistics
		cargoCount.text = cargoGoods.ToString();
		// Item and vault counts come straight from the town inventory and the player's vault,
		// independent of the grids built above.
		itemCount.text = mTown.inventory.size.ToString();
		vaultCount.text = MyPlayer.vault.children.size.ToString();
		questCount.text = quests.ToString();
		rumorCount.text = rCount.ToString();
		// The empty-quests label shows only when no quest passed the filters.
		noQuestsLabel.enabled = (quests == 0);

		// Reposition the quest grid
		townQuests.Reposition();
	}

	/// <summary>
	/// Picks a random stocked, priced, not yet excluded product of the town, then a random buyer.
	/// It reports the buyer's demand offer minus the local production offer. With a local offer of
	/// 300 and a buyer paying 450, the profit is 150 and the result is true. With a buyer paying
	/// 250, the profit is -100 and the result is false, while resName and demandTown stay filled
	/// in.
	/// </summary>
	static bool GetRandomProductionProfit (RandomGenerator rg, GameTown town,
		out string resName, out GameTown demandTown, out int profit)
	{
		profit = 0;
		resName = null;
		demandTown = null;
		float mult = GameZone.rewardMultiplier;

		// Build a production list
		List<TownResource> prod = new List<TownResource>();

		for (int i = 0; i < town.production.size; ++i)
		{
			TownResource pr = town.production[i];
			if (mExcludeProduction.Contains(pr.name)) continue;
			if (pr == null || pr.count < 1) continue;

			// An offer of 0 is treated as not for sale here, so the resource is never picked.
			int offer = town.GetFinalProductionOffer(pr.name, mult);
			if (offer == 0) continue;

			prod.Add(pr);
		}
		if (prod.size == 0) return false;

		// Grab a random resource from the list
		TownResource res = prod[rg.Range(prod.size)];

		// Get the production final price
		int gain = town.GetFinalProductionOffer(res.name, mult);
		if (gain == 0) return false;

		// Get a random demanding town
		demandTown = GetRandomDemand(rg, res.name, mult);
		if (demandTown == null) return false;

		// Resource to share
		resName = res.name;

		// Calculate the lowest profit
		profit = demandTown.GetFinalDemandOffer(res.name, mult) - gain;
		return profit > 0;
	}

	/// <summary>
	/// Every town with a positive demand offer, this one included, is a candidate; returns null
	/// when there is none.
	/// </summary>
	static GameTown GetRandomDemand (RandomGenerator rg, string resName, float mult)
	{
		List<GameTown> towns = new List<GameTown>();

		for (int i = 0, imax = GameTown.list.size; i < imax; ++i)
		{
			GameTown town = GameTown.list[i];
			int amount = town.GetFinalDemandOffer(resName, mult);
			if (amount > 0) towns.Add(town);
		}
		return (towns.size == 0) ? null : towns[rg.Range(towns.size)];
	}

	/// <summary>
	/// Mirror of the production case. Picks a random wanted resource of the town and a random
	/// producer, and returns this town's demand offer minus that producer's offer.
	/// </summary>
	static bool GetRandomDemandProfit (RandomGenerator rg, GameTown town,
		out string resName, out GameTown productionTown, out int profit)
	{
		profit = 0;
		resName = null;
		productionTown = null;
		float mult = GameZone.rewardMultiplier;

		// Build a demand list
		List<TownResource> prod = new List<TownResource>();

		for (int i = 0; i < town.demand.size; ++i)
		{
			TownResource pr = town.demand[i];
			if (mExcludeDemand.Contains(pr.name)) continue;
			if (pr == null || pr.count < 1) continue;

			int offer = town.GetFinalDemandOffer(pr.name, mult);
			if (offer == 0) continue;

			prod.Add(pr);
		}
		if (prod.size == 0) return false;

		// Grab a random resource from the list
		TownResource res = prod[rg.Range(prod.size)];

		// Get the demand final price
		int demand = town.GetFinalDemandOffer(res.name, mult);
		if (demand == 0) return false;

		// Get a random producing town
		productionTown = GetRandomProduction(rg, res.name, mult);
		if (productionTown == null) return false;

		// Resource to share
		resName = res.name;

		// Calculate the potential profit
		profit = demand - productionTown.GetFinalProductionOffer(res.name, mult);
		return profit > 0;
	}

	/// <summary>
	/// Every town with a positive production offer is a candidate; returns null when there is none.
	/// </summary>
	static GameTown GetRandomProduction (RandomGenerator rg, string resName, float mult)
	{
		List<GameTown> towns = new List<GameTown>();

		for (int i = 0, imax = GameTown.list.size; i < imax; ++i)
		{
			GameTown town = GameTown.list[i];
			int amount = town.GetFinalProductionOffer(resName, mult);
			if (amount > 0) towns.Add(town);
		}
		return (towns.size == 0) ? null : towns[rg.Range(towns.size)];
	}

	/// <summary>
	/// Tries each product and pairs it with the highest-paying buyer anywhere, keeping the largest
	/// positive margin; on a tie the earlier product stays. Wood bought at 100 with a best buyer
	/// paying 250 gives 150. Ore bought at 200 selling for 300 gives 100. Wood is chosen.
	/// </summary>
	static bool GetBestProductionProfit (GameTown town, out string resName, out GameTown demandTown, out int bestProfit)
	{
		bestProfit = 0;
		resName = null;
		demandTown = null;
		float mult = GameZone.rewardMultiplier;

		for (int i = 0; i < town.production.size; ++i)
		{
			TownResource pr = town.production[i];
			if (mExcludeProduction.Contains(pr.name)) continue;
			if (pr == null || pr.count < 1) continue;

			int gain = town.GetFinalProductionOffer(pr.name, mult);
			if (gain == 0) continue;

			GameTown dt;
			int demand = GetBestDemand(pr.name, out dt, mult);
			if (demand == 0 || dt == null) continue;

			int profit = demand - gain;

			if (bestProfit < profit)
			{
				resName = pr.name;
				demandTown = dt;
				bestProfit = profit;
			}
		}
		return (demandTown != null && bestProfit > 0);
	}

	/// <summary>
	/// Returns the highest positive demand offer among all towns along with its town, or 0 and null
	/// when no town pays anything.
	/// </summary>
	static int GetBestDemand (string resName, out GameTown bestTown, float mult)
	{
		bestTown = null;
		int bestPrice = 0;

		for (int i = 0, imax = GameTown.list.size; i < imax; ++i)
		{
			GameTown town = GameTown.list[i];
			int price = town.GetFinalDemandOffer(resName, mult);
			if (price == 0) continue;

			if (price > bestPrice)
			{
				bestTown = town;
				bestPrice = price;
			}
		}
		return (bestTown != null) ? bestPrice : 0;
	}

	/// <summary>
	/// Mirror of GetBestProductionProfit. For each wanted resource it finds the cheapest producer
	/// and keeps the largest positive demand-minus-cost margin.
	/// </summary>
	static bool GetBestDemandProfit (GameTown town, out string resName, out GameTown productionTown, out int bestProfit)
	{
		bestProfit = 0;
		resName = null;
		productionTown = null;
		float mult = GameZone.rewardMultiplier;

		for (int i = 0; i < town.demand.size; ++i)
		{
			TownResource pr = town.demand[i];
			if (mExcludeDemand.Contains(pr.name)) continue;
			if (pr == null || pr.count < 1) continue;

			int demand = town.GetFinalDemandOffer(pr.name, mult);
			if (demand == 0) continue;

			GameTown pt;
			int gain = GetBestProduction(pr.name, out pt, mult);
			if (gain == 0 || pt == null) continue;

			int profit = demand - gain;

			if (bestProfit < profit)
			{
				resName = pr.name;
				productionTown = pt;
				bestProfit = profit;
			}
		}
		return (productionTown != null && bestProfit > 0);
	}

	static int GetBestProduction (string resName, out GameTown bestTown, float mult)
	{
		bestTown = null;
		// Starts at int.MaxValue so that the first nonzero offer wins. Returns 0 when no town
		// produces the resource, and callers treat that as no source.
		int bestPrice = int.MaxValue;

		for (int i = 0, imax = GameTown.list.size; i < imax; ++i)
		{
			GameTown town = GameTown.list[i];
			int price = town.GetFinalProductionOffer(resName, mult);
			if (price == 0) continue;

			if (price < bestPrice)
			{
				bestTown = town;
				bestPrice = price;
			}
		}
		return (bestTown != null) ? bestPrice : 0;
	}
}
