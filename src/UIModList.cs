/*
 * Builds the mod selection menu once per run, with one row per available mod. With no mods, or on
 * any later instance, it goes straight to Done.
 */
using UnityEngine;

public class UIModList : MonoBehaviour
{
	public UIPanel modMenu;
	public UIPanel mainMenu;
	public UIPanel autoConnect;
	public GameObject rowPrefab;
	public UIGrid grid;
	public UIButton closeButton;
	public GameObject[] enableWhenDone;

	/// <summary>
	/// Static, so it stays set for later instances of this component.
	/// </summary>
	static bool mInitDone = false;

	public void Done ()
	{
		// A non-empty auto-connect string sends the player to the auto-connect panel instead of
		// the main menu.
		UIPanel panel = (string.IsNullOrEmpty(Steamworks.autoConnectString) ? mainMenu : autoConnect);
		UIWindow.Show(panel);
		GlobalManager.LoadEnabledMods();
		foreach (GameObject go in enableWhenDone) go.SetActive(true);
	}

	void Awake ()
	{
		// On later instances the menu is skipped entirely.
		if (mInitDone) Done();
	}

	void Start ()
	{
		if (!mInitDone)
		{
			mInitDone = true;
			EventDelegate.Set(closeButton.onClick, Done);
			NGUITools.DestroyChildren(grid.transform);

			if (GlobalManager.availableMods.size != 0)
			{
				for (int i = 0; i < GlobalManager.availableMods.size; ++i)
				{
					GlobalManager.Mod mod = GlobalManager.availableMods[i];
					GameObject row = NGUITools.AddChild(grid.gameObject, rowPrefab);
					UIModItem item = row.GetComponent<UIModItem>();
					item.SetMod(mod);
				}
				grid.Reposition();
				UIWindow.Show(modMenu);
			}
			else Done();
		}
	}
}
