// Level 0, the menu, as the scene would hold it.
using UnityEngine;

static public partial class Host
{
	/// <summary>
	/// The menu: the main menu's inputs, buttons, popup lists, labels and toggle; the global manager, Steam, the status bar,
	/// the mod list and the options.
	/// </summary>

	static void BuildMenu ()
	{
		Add<GlobalManager>(null, "Global Manager");
		Add<Steamworks>(null, "Steamworks");

		UIRoot root = Root();
		root.gameObject.AddComponent<UIEnlargeUI>();
		Transform ui = root.transform;

		// The main menu
		UIPanel panel = Add<UIPanel>(ui, "Menu");
		Transform t = panel.transform;
		panel.gameObject.SetActive(false);
		UIMainMenu menu = panel.gameObject.AddComponent<UIMainMenu>();
		menu.username = Input(t, "Player Name", "Username");
		menu.address = Input(t, "Address", "Address");
		menu.worldName = Input(t, "World Name", "World Name");
		menu.create = Button(t, "Create");
		menu.createLabel = menu.create.GetComponentInChildren<UILabel>(true);
		menu.connect = Button(t, "Connect");
		menu.servers = Button(t, "Servers");
		menu.playerLabel = Label(t, "Player Label");
		menu.worldList = Popup(t, "Worlds");
		menu.serverList = Popup(t, "Addresses");
		menu.playerList = Popup(t, "Players");
		menu.statusLabel = Label(t, "Status");
		Clickable(menu.statusLabel.gameObject);
		menu.openWorld = Toggle(t, "Open World");
		menu.background = Add<UISprite>(t, "Background").gameObject;
		EventDelegate.Add(menu.username.onChange, menu.UpdateState);
		EventDelegate.Add(menu.worldName.onChange, menu.UpdateState);
		menu.serverSelection = Add<UIPanel>(ui, "Server Selection");
		menu.serverSelection.gameObject.SetActive(false);

		// Mods: a row for each available mod, Done loads the enabled ones
		UIPanel mods = Add<UIPanel>(ui, "Mods");
		mods.gameObject.SetActive(false);
		UIModList modList = Add<UIModList>(ui, "Mod List");
		modList.modMenu = mods;
		modList.mainMenu = panel;
		modList.autoConnect = panel;
		modList.grid = Add<UIGrid>(mods.transform, "Grid");
		modList.closeButton = Button(mods.transform, "Done");
		modList.enableWhenDone = new GameObject[0];
		modList.rowPrefab = Asset("UI/Mod Row", delegate ()
		{
			UIModItem item = Add<UIModItem>(null, "Mod Row");
			item.label = Label(item.transform, "Label");
			item.toggle = Toggle(item.transform, "Toggle");
			return item.gameObject;
		});

		// The options
		Transform opt = Add(ui, "Options").transform;
		UIPopupList quality = Popup(opt, "Graphics");
		for (int i = 0; i <= 100; i += 25) quality.AddItem("Graphics" + i);
		quality.gameObject.AddComponent<UIGraphicsSelection>();
		Add<UISlider>(opt, "Music").gameObject.AddComponent<UIMusicVolume>();
		UIToggle enlarge = Toggle(opt, "Enlarge UI");
		enlarge.gameObject.AddComponent<UISavedOption>().keyName = "Enlarge UI";
		EventDelegate.Add(enlarge.onChange, root.GetComponent<UIEnlargeUI>().UpdateMaxSize);
		Add<MouseControl>(opt, "Mouse Control").toggle = Toggle(opt, "Mouse Toggle");

		// Links and the Steam indicator
		Popup(ui, "Useful Links").gameObject.AddComponent<UIUsefulLinks>();
		Label(ui, "Steam Info").gameObject.AddComponent<UISteamInfo>();

		// The status bar
		UIStatusBar bar = Add<UIStatusBar>(ui, "Status Bar");
		bar.info = Label(bar.transform, "Info");
		bar.title = Label(bar.transform, "Title");
		bar.background = Add<UISprite>(bar.transform, "Background");
	}
}
