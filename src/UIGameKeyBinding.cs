using UnityEngine;
using TNet;

/// <summary>
/// Key binding of a button, kept in the player's data under "Keybindings". Pressing the bound key clicks the button.
/// Rebinding waits for the next key press (Escape cancels).
/// </summary>

public class UIGameKeyBinding : MonoBehaviour
{
	public delegate void OnChange ();

	/// <summary>
	/// Binding that is waiting for a key press, if any.
	/// </summary>

	static public UIGameKeyBinding rebind;

	/// <summary>
	/// Frame in which the last rebinding ended: its key press clicks no button.
	/// </summary>

	static int mRebindEnd = -1;

	public string bindingName;
	public string visibleName;
	public UILabel caption;
	public OnChange onChange;

	KeyCode mKey = (KeyCode)0;
	bool mLoaded = false;
	int mRebindFrame = -1;

	/// <summary>
	/// Key bound to this button (0 if none).
	/// </summary>

	public KeyCode savedKeyBinding
	{
		get
		{
			// Loaded on first read; later reads use the cached key until UpdateKeyBindings runs
			// again.
			if (!mLoaded) UpdateKeyBindings();
			return mKey;
		}
		set
		{
			mKey = value;
			mLoaded = true;
			DataNode node = TNManager.playerDataNode.GetChild("Keybindings", true);
			// Binding 0 removes the entry, so a later load finds no value and reads 0.
			if (value == 0) node.RemoveChild(bindingName);
			else node.SetChild(bindingName, value.ToString());
			MyPlayer.syncNeeded = true;
			MyPlayer.saveNeeded = true;
			if (onChange != null) onChange();
		}
	}

	/// <summary>
	/// Read the binding from the player's data again.
	/// </summary>

	public void UpdateKeyBindings ()
	{
		mLoaded = true;
		mKey = (KeyCode)0;
		DataNode node = TNManager.playerDataNode.GetChild("Keybindings");
		string val = (node != null) ? node.GetChild<string>(bindingName) : null;
		object key;
		// A missing node, a null or an unknown name fails the parse and leaves 0 (unbound).
		if (System.Enum.TryParse(typeof(KeyCode), val, out key)) mKey = (KeyCode)key;
	}

	/// <summary>
	/// Wait for the key to bind.
	/// </summary>

	public void Rebind ()
	{
		rebind = this;
		mRebindFrame = Time.frameCount;
		UIStatusBar.Show(Localization.Format("Press a key", visibleName));
	}

	/// <summary>
	/// Clears the pending rebind so that other bindings, which only fire while rebind is null, keep
	/// working.
	/// </summary>
	void OnDisable () { if (rebind == this) rebind = null; }

	void Update ()
	{
		if (rebind == this)
		{
			// The click that asked for the rebinding is no key press
			if (Time.frameCount == mRebindFrame) return;

			// Recording the frame stops bindings updated later in this frame from clicking on the
			// same key press.
			if (UICamera.GetKeyDown(KeyCode.Escape)) { rebind = null; mRebindEnd = Time.frameCount; return; }

			foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
			{
				// The first pressed key in enum order wins; 0 is skipped because it means unbound.
				if (key == 0 || !UICamera.GetKeyDown(key)) continue;
				rebind = null;
				mRebindEnd = Time.frameCount;
				savedKeyBinding = key;
				break;
			}
		}
		else if (rebind == null && Time.frameCount != mRebindEnd && !UICamera.inputHasFocus && savedKeyBinding != 0 && UICamera.GetKeyDown(savedKeyBinding))
		{
			SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
