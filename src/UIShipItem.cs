using UnityEngine;
using TNet;

/// <summary>
/// Ship offered in a town's window: its name and its price ("gold" of the ship's config). Clicking it buys the ship
/// (once; it stays unlocked) and sails it from then on.
/// </summary>

public class UIShipItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel priceLabel;

	DataNode mShip;
	int mPrice = 0;

	bool isCurrent { get { return GamePlayer.me != null && mShip != null && GamePlayer.me.Get<string>("ship") == mShip.name; } }

	/// <summary>
	/// Set the ship to offer. Returns false if the town is too small for it ("townSize" of the ship's config).
	/// </summary>

	public bool Set (GameTown town, DataNode ship)
	{
		if (town == null || ship == null || ship.GetChild<int>("townSize", 1) > town.townSize) return false;
		mShip = ship;
		mPrice = ship.GetChild<int>("gold", 0);
		if (nameLabel != null) nameLabel.text = Localization.Get(ship.name);

		if (priceLabel != null)
		{
			if (isCurrent) priceLabel.text = Localization.Get("Current");
			else if (MyPlayer.IsUnlocked(ship.name)) priceLabel.text = Localization.Get("Owned");
			else priceLabel.text = GameTools.FormatGold(mPrice, true, true);
		}
		return true;
	}

	void OnClick ()
	{
		if (mShip == null || isCurrent) return;

		if (!MyPlayer.IsUnlocked(mShip.name))
		{
			if (!MyPlayer.Buy(mPrice)) return;
			MyPlayer.Unlock(mShip.name);
		}
		MyPlayer.ChooseShip(mShip.name);
	}
}
