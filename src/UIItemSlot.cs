using UnityEngine;
using TNet;

public class UIItemSlot : UIDragDropContainer
{
	/// <summary>
	/// Fixed prefab used for item slots.
	/// </summary>

	public static GameObject prefab;

	/// <summary>
	/// Available slot categories.
	/// </summary>

	public enum Category : int
	{
		Equipment,			// Weapon, armor, etc. -- items that have an effect on the player.
		Inventory,			// A player's personal inventory.
		TownInventory,		// The town's store inventory.
		TownVault,			// The town's equipment vault.
	}

	/// <summary>
	/// Which category this slot belongs in.
	/// </summary>

	public Category category = Category.Inventory;

	/// <summary>
	/// Name of the slot, such as "HandL" or "0".
	/// </summary>

	public string slotName = "0";

	/// <summary>
	/// If not null, indicates which item types are allowed under this slot.
	/// </summary>

	public string typeRestriction;

	/// <summary>
	/// Item preview for slots with restrictions.
	/// </summary>

	public UIWidget preview;

	// Slot's created game object
	[System.NonSerialized] GameObject mGO;

	// Item associated with the slot
	[System.NonSerialized] UIItemIcon mIcon;

	// Whether the 'Start' function has been called yet
	[System.NonSerialized] bool mStarted = false;
	[System.NonSerialized] int mIndex = 0;

	/// <summary>
	/// List of all UI item slots.
	/// </summary>

	static public List<UIItemSlot> list = new List<UIItemSlot>();

	/// <summary>
	/// Whether vault slots are the ones that are currently visible.
	/// </summary>

	static public bool isVaultVisible
	{
		get
		{
			for (int i = 0; i < list.size; i++)
			{
				UIItemSlot slot = list[i];
				if (slot.category == Category.TownVault) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Sort by the index -- the item with the lower index will move left or up.
	/// </summary>

	static int Compare (UIItemSlot a, UIItemSlot b)
	{
		// Orders by category first, then by sibling index, so GetEmptyVaultSlot returns the first
		// vault slot in hierarchy order.
		int val = a.category.CompareTo(b.category);
		if (val != 0) return val;
		return a.mIndex.CompareTo(b.mIndex);
	}

	/// <summary>
	/// Find a vault slot that's empty, if any.
	/// </summary>

	static public UIItemSlot GetEmptyVaultSlot ()
	{
		// Sorts the shared list in place. Find and UpdateSlot return the first match, so after
		// this they see the lower-category, lower-index slot first.
		list.Sort(Compare);

		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot slot = list[i];
			if (slot.category == Category.TownVault && slot.item == null) return slot;
		}
		return null;
	}

	/// <summary>
	/// Update a single slot with the specified name.
	/// </summary>

	static public void UpdateSlot (string name)
	{
		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot slot = list[i];
			// Slot names can repeat across categories ("0" in Inventory and in TownVault), and
			// only the first match in list order is refreshed.
			if (slot.slotName == name)
			{
				slot.Refresh();
				break;
			}
		}
	}

	/// <summary>
	/// Find the slot with the specified name, if any.
	/// </summary>

	static public UIItemSlot Find (string name)
	{
		for (int i = 0; i < list.size; ++i)
		{
			UIItemSlot slot = list[i];
			if (slot.slotName == name) return slot;
		}
		return null;
	}

	/// <summary>
	/// Item associated with the slot.
	/// </summary>

	public PlayerItem item
	{
		get
		{
			if (category == Category.TownInventory)
			{
				int index = 0;
				// A name that does not parse leaves the index at 0, so the slot shows the town's
				// first item.
				int.TryParse(slotName, out index);

				GameTown town = MyPlayer.dockedTown;

				if (town == null)
					return null;

				List<PlayerItem> items = town.inventory;
				// An index past the end of the town's stock reads as an empty slot.
				return (index < items.size ? items[index] : null);
			}
			else if (category == Category.TownVault)
			{
				return MyPlayer.vault.GetChild<PlayerItem>(slotName);
			}

			DataNode cat = TNManager.playerDataNode.GetChild(category.ToString());
			return (cat != null ? cat.GetChild<PlayerItem>(slotName) : null);
		}

		set
		{
			if (category == Category.TownInventory)
			{
				int index = 0;
				int.TryParse(slotName, out index);

				GameTown town = MyPlayer.dockedTown;

				// The slot index is ignored: the item is sold to the town, not placed here.
				// Refresh is skipped when undocked or when the town already has the item.
				if (town == null || town.inventory.Contains(value))
					return;

				town.Sell(value);
			}
			else if (category == Category.TownVault)
			{
				// The vault drops the child rather than storing null, so an emptied slot
				// disappears from the vault data.
				if (value == null) MyPlayer.vault.RemoveChild(slotName);
				else MyPlayer.vault.SetChild(slotName, value);
			}
			else
			{
				// The getter never creates the category node and returns null without it. The
				// setter creates it, so the first write into a new category works.
				DataNode cat = TNManager.playerDataNode.GetChild(category.ToString(), true);
				cat.SetChild(slotName, value);

				// The server is unable to do the flag cooldown process because it has no way of knowing what flag the player switched to.
				if (value != null && category == Category.Equipment && slotName == "Flag")
					MyPlayer.ResetFlagCooldown();
			}
			Refresh();
		}
	}

	protected override void Start ()
	{
		// The sibling index is read once. Reordering the hierarchy later does not change the sort
		// order, and slots that have not started all compare as index 0.
		mIndex = transform.GetSiblingIndex();
		mStarted = true;
		if (category == Category.Inventory) name = slotName;
		base.Start();
		Refresh();
	}

	void OnEnable ()
	{
		list.Add(this);
		// Start does the first Refresh itself, so enabling only refreshes after Start has run.
		if (mStarted) Refresh();
		MyPlayer.onSync += Refresh;
		GameTown.onChange += OnTownRefresh;
	}

	void OnDisable ()
	{
		list.Remove(this);
		MyPlayer.onSync -= Refresh;
		GameTown.onChange -= OnTownRefresh;
	}

	void OnTownRefresh (GameTown t)
	{
		if (t == MyPlayer.dockedTown)
		{
			if (category == Category.TownInventory) Refresh();
		}
	}

	/// <summary>
	/// Refresh the icon.
	/// </summary>

	public void Refresh ()
	{
		PlayerItem i = item;

		// Slot check (these slots start with 'Cargo', as in 'Cargo0')
		if (category != Category.TownInventory && category != Category.TownVault &&
			slotName.StartsWith("Cargo") && slotName.Length > 5)
		{
			int count = MyPlayer.cargoSlots;
			// Reads only the one character after "Cargo", so "Cargo3" is slot 3 and "Cargo12" is
			// read as slot 1. With cargoSlots at 2, "Cargo3" gets alpha 0: it is hidden, but it
			// stays in the list and still holds its item.
			int slot = slotName[5] - '0';
			GetComponent<UIRect>().alpha = (slot < count) ? 1f : 0f;
		}

		// Item found
		if (i != null)
		{
			// No icon associated with the slot, so create one
			if (mGO == null)
			{
				// Automatically fill in the item icon prefab if it's missing
				if (UIItemSlot.prefab == null)
				{
					UIItemSlot.prefab = Resources.Load<GameObject>("Prefabs/Item Icon");
					if (UIItemSlot.prefab == null) { Debug.LogError("Unable to load 'Prefabs/Item Icon'", this); return; }
				}
				mGO = NGUITools.AddChild(gameObject, prefab);
				mIcon = NGUITools.AddMissingComponent<UIItemIcon>(mGO);
			}

			// Update the item this icon represents
			mIcon.item = i;
			mIcon.slot = this;
			mIcon.Refresh();
		}
		else
		{
			// Delete the item icon if the player no longer has an item in this slot
			if (mGO != null)
			{
				// mIcon is cleared before the object is destroyed, so Update and the input
				// handlers see the slot as empty.
				mIcon = null;
				NGUITools.Destroy(mGO);
				mGO = null;
			}
		}
	}

	/// <summary>
	/// Check to see if the specified item can be added to this slot.
	/// </summary>

	public bool CanEquip (PlayerItem item)
	{
		// The flag cooldown is checked before the null test, so while it runs even emptying the
		// flag slot is refused.
		if (category == Category.Equipment && typeRestriction == "Flag" &&
			 MyPlayer.flagCooldown > 0)
		{
			UIStatusBar.Show(Localization.Format("Flag Switch", MyPlayer.flagCooldown));
			return false;
		}

		// An empty hand always fits, so during combat an equipment slot can still be cleared,
		// though it cannot be filled.
		if (item == null)
			return true;
		
		// Shipments go only to "Cargo"-restricted slots, whatever the category, and skip every
		// rule below.
		if (item.type == "Shipment")
			return typeRestriction == "Cargo";

		if (category == Category.TownInventory)
		{
			if (MyPlayer.dockedTown == null) return false;
			return MyPlayer.dockedTown.GetTownBuyPrice(item.gold) > 0;
		}
		
		if (category == Category.TownVault)
		{
			if (MyPlayer.dockedTown == null) return false;
			if (item.type == "Cargo") return false;
			return true;
		}

		if (category == Category.Equipment && MyPlayer.myShip != null &&
			MyPlayer.myShip.isInCombat)
		{
			UIStatusBar.ShowLocalized("Not combat skill", 2f);
			return false;
		}

		if (category == Category.Equipment && !item.meetsLevelRequirement)
			return false;

		if (string.IsNullOrEmpty(typeRestriction)) return true;
		else return typeRestriction == item.type;
	}

	/// <summary>
	/// Equip a new item, returning the old one.
	/// </summary>

	public PlayerItem Equip (PlayerItem newItem)
	{
		// A refused item is handed back, so the caller keeps it.
		if (!CanEquip(newItem)) return newItem;

		PlayerItem oldItem = item;

		if (category == Category.TownInventory)
		{
			// Selling to the town returns null, meaning nothing comes back to the caller. A failed
			// sale returns the item.
			if (MyPlayer.dockedTown.Sell(newItem) > 0)
			{
				MyPlayer.saveNeeded = true;
				return null;
			}
			else return newItem;
		}

		item = newItem;

		if (category == Category.Equipment)
		{
			MyPlayer.Sync();

			// Quick test to see if there is a special item effect
			Effect.CreatePlayerEffects();
		}

		MyPlayer.saveNeeded = true;
		return oldItem;
	}

	void Update ()
	{
		if (preview != null)
			preview.alpha = (mIcon == null || UIItemIcon.dragged == mIcon) ? 0.4f : 0f;
	}

	/// <summary>
	/// Swap the item in this slot with something else.
	/// </summary>

	public bool Swap (UIItemSlot other)
	{
		PlayerItem myItem = item;
		PlayerItem theirItem = other.item;

		// Destination slot is a town store
		if (category == Category.TownInventory)
		{
			if (theirItem != null)
			{
				// Destination slot is a town store -- can't swap there
				if (other.category == Category.TownInventory)
					return false;

				GameTown town = MyPlayer.dockedTown;

				if (town == null)
					return false;

				// An item worth no gold is removed from the other slot without being sold.
				if (theirItem.gold == 0)
				{
					other.item = null;
				}
				else if (town.Sell(theirItem) > 0)
				{
					other.item = null;
				}
				else
				{
					// The item stays where it was, but the drop still counts as handled.
					UIStatusBar.ShowLocalized("Too expensive", 5f);
					NGUITools.PlaySound(GameAudio.instance.error);
				}

				MyPlayer.saveNeeded = true;
				return true;
			}
			return false;
		}

		if (other.category == Category.TownInventory)
		{
			// Buying from the town needs this slot to be empty.
			if (myItem == null && theirItem != null && CanEquip(theirItem))
			{
				// Destination slot is a town store
				if (MyPlayer.dockedTown != null && MyPlayer.dockedTown.Buy(theirItem) > 0)
				{
					item = theirItem;
					MyPlayer.saveNeeded = true;

					if (category == Category.Equipment)
					{
						MyPlayer.Sync();

						// Quick test to see if there is a special item effect
						Effect.CreatePlayerEffects();
					}
					return true;
				}
				return false;
			}
			return false;
		}

		// Both directions must fit, or nothing moves.
		if (CanEquip(theirItem) && other.CanEquip(myItem))
		{
			item = theirItem;
			other.item = myItem;

			if (category == Category.Equipment || other.category == Category.Equipment)
			{
				// Achievements are only checked for the item that lands in an equipment slot. If
				// both slots are equipment, only this slot's item is checked.
				if (category == Category.Equipment) MyPlayer.UnlockEquipmentAchievements(item);
				else if (other.category == Category.Equipment) MyPlayer.UnlockEquipmentAchievements(other.item);

				MyPlayer.saveNeeded = true;
				MyPlayer.Sync();

				// Quick test to see if there is a special item effect
				Effect.CreatePlayerEffects();
			}

			MyPlayer.saveNeeded = true;
			return true;
		}
		return false;
	}

	void OnClick ()
	{
		if (mIcon != null)
			mIcon.OnClick();
	}

	void OnTooltip (bool show)
	{
		if (mIcon != null)
			mIcon.OnTooltip(show);
	}

	void OnHover (bool isOver)
	{
		if (mIcon != null)
		{
			UIButton btn = mIcon.GetComponent<UIButton>();
			if (btn != null) btn.SetState(isOver ? UIButtonColor.State.Hover : UIButtonColor.State.Normal, false);
		}
	}

	public void ShowContextMenu ()
	{
		if (mIcon != null) mIcon.ShowContextMenu();
	}

	public void StartDragging ()
	{
		if (mIcon != null)
		{
			// A second press while another icon is being dragged ends that drag instead of
			// starting a new one.
			if (UIItemIcon.dragged != null)
			{
				UIItemIcon.dragged.StopDragging(null);
			}
			else
			{
				mIcon.StartDragging();
			}
		}
	}
}
