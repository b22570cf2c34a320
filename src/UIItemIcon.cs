using UnityEngine;

/// <summary>
/// Icon of an item in an item slot (or in a dialog). A click picks the item up; the next click on a slot
/// drops it there, swapping it with what the slot holds. A right-click brings up the item's context menu.
/// </summary>

public class UIItemIcon : MonoBehaviour
{
	/// <summary>
	/// Icon that is currently being dragged, if any.
	/// </summary>

	static public UIItemIcon dragged;

	public UISprite icon;
	public UISprite border;

	/// <summary>
	/// Slot the icon belongs to (none in dialogs).
	/// </summary>

	[System.NonSerialized] public UIItemSlot slot;

	/// <summary>
	/// Whether the icon reacts to clicks.
	/// </summary>

	[System.NonSerialized] public bool interactable = true;

	PlayerItem mItem;
	int mDragFrame = -1;

	/// <summary>
	/// Item shown by the icon.
	/// </summary>

	public PlayerItem item { get { return mItem; } set { mItem = value; Refresh(); } }

	void OnDisable () { if (dragged == this) StopDragging(null); }

	/// <summary>
	/// Update the sprites to match the item.
	/// </summary>

	public void Refresh ()
	{
		if (icon == null) icon = GetComponentInChildren<UISprite>();
		if (icon != null) icon.spriteName = (mItem != null) ? mItem.icon : string.Empty;
		if (border != null && mItem != null) border.color = mItem.color;
	}

	/// <summary>
	/// Pick the item up, or show its context menu on a right-click.
	/// </summary>

	public void OnClick ()
	{
		if (!interactable || mItem == null || dragged != null) return;
		if (UICamera.currentTouchID == -2) ShowContextMenu();
		else StartDragging();
	}

	/// <summary>
	/// Start carrying the item.
	/// </summary>

	public void StartDragging ()
	{
		if (slot == null) return;
		dragged = this;
		mDragFrame = Time.frameCount;
		UICamera.onClick += OnGenericClick;
	}

	/// <summary>
	/// Drop the carried item onto the specified slot (null cancels).
	/// </summary>

	public void StopDragging (UIItemSlot target)
	{
		if (dragged == this) dragged = null;
		UICamera.onClick -= OnGenericClick;
		if (target != null && slot != null && target != slot && !target.Swap(slot)) NGUITools.PlaySound(GameAudio.instance.error);
	}

	void OnGenericClick (GameObject go)
	{
		if (Time.frameCount != mDragFrame) StopDragging((go != null) ? NGUITools.FindInParents<UIItemSlot>(go) : null);
	}

	/// <summary>
	/// Describe the item.
	/// </summary>

	public void OnTooltip (bool show)
	{
		if (!show || mItem == null) { UIGameTooltip.Hide(); return; }
		string info = mItem.info;

		if (mItem.stats != null)
			foreach (Resource r in mItem.stats)
				info += "\n" + Localization.Get(r.name) + ": " + r.value.revealed;

		UIGameTooltip.Show(mItem.icon, mItem.color, mItem.name, mItem.caption, info);
	}

	/// <summary>
	/// Right-click menu: equip the item, store it in the vault or discard it, or advance the quest it carries.
	/// </summary>

	public void ShowContextMenu ()
	{
		UIPopupList popup = UIGameWindow.popupList;
		if (popup == null || slot == null || mItem == null) return;

		UIItemSlot equip = (slot.category == UIItemSlot.Category.Inventory) ? UIItemSlot.Find(mItem.type) : null;
		UIItemSlot vault = (slot.category != UIItemSlot.Category.TownVault) ? UIItemSlot.GetEmptyVaultSlot() : null;
		Quest quest = MyPlayer.GetQuest(mItem);

		popup.Clear();
		if (equip != null) popup.AddItem(Localization.Get("Equip"), "Equip");
		if (vault != null) popup.AddItem(Localization.Get("Store"), "Store");
		if (slot.category == UIItemSlot.Category.Inventory) popup.AddItem(Localization.Get("Discard"), "Discard");
		if (quest != null && quest.canAdvance) popup.AddItem(Localization.Get("Advance"), "Advance");

		EventDelegate.Set(popup.onChange, delegate ()
		{
			string choice = UIPopupList.current.data as string;
			UIItemSlot target = (choice == "Equip") ? equip : (choice == "Store") ? vault : null;

			if (target != null)
			{
				if (!target.Swap(slot)) NGUITools.PlaySound(GameAudio.instance.error);
			}
			else if (choice == "Discard") { slot.item = null; MyPlayer.saveNeeded = true; }
			else if (choice == "Advance") quest.Advance();
			UICamera.selectedObject = null;
		});
		popup.Show();
	}
}
