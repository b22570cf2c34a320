// "2. WorldGen", the world map, as the scene would hold it.
using UnityEngine;

static public partial class Host
{
	/// <summary>
	/// The world map scene: the world's keeper (GameWorld), the config's messages, the world map windows, the world
	/// options window (shown first: Accept loads the player and brings up the region window), the dialog window, the chat,
	/// the status bar and the loading screen.
	/// </summary>

	static void BuildWorldGen ()
	{
		// Each of these holders gets its TNObject before its behaviour.
		Add(null, "Game World").AddComponent<TNObject>().gameObject.AddComponent<GameWorld>();
		Add(null, "Game Config").AddComponent<TNObject>().gameObject.AddComponent<GameConfig>();

		UIRoot root = Root();
		root.gameObject.AddComponent<UIEnlargeUI>();
		Transform ui = root.transform;
		GameObject cam = ui.Find("Camera").gameObject;
		cam.AddComponent<AudioListener>();
		GameAudio audio = cam.AddComponent<GameAudio>();
		// Error lasts 0.5 s (22050 samples at 44100 Hz) and tap lasts 0.1 s (4410 samples).
		audio.error = AudioClip.Create("Error", 22050, 1, 44100, false, false);
		audio.tap = AudioClip.Create("Tap", 4410, 1, 44100, false, false);
		UIPanel region = WorldMapWindows(ui, audio);

		// The world options, the first window: Accept loads the player and shows the region window
		UIPanel options = Add<UIPanel>(ui, "World Options");
		Transform t = options.transform;
		UIWorldOptions wo = options.gameObject.AddComponent<UIWorldOptions>();
		wo.allowPlayerShips = OptionToggle(t, "Allow Player Ships");
		wo.capPlayerStats = OptionToggle(t, "Cap Player Stats");
		wo.pvp = OptionToggle(t, "PvP");
		wo.challengeSlider = OptionSlider(t, "Challenge");
		wo.challengeLabel = Label(wo.challengeSlider.transform, "Label");
		wo.damageSlider = OptionSlider(t, "Damage");
		wo.damageLabel = Label(wo.damageSlider.transform, "Label");
		wo.clickSound = audio.tap;
		wo.acceptButton = Button(t, "Accept");
		wo.waitingLabel = Label(t, "Waiting", "Waiting for the host");
		// Accept moves on to the region window that WorldMapWindows returned, hidden, above.
		wo.nextWindow = region;
		UIWindow.Show(options);		// the window the scene opens with

		DialogWindowObject(ui);

		// The chat (its messages travel through GameChat beside it)
		GameObject chat = Add(ui, "Chat");
		chat.AddComponent<TNObject>();
		chat.AddComponent<GameChat>();
		chat.AddComponent<UIGameChat>().input = Input(chat.transform, "Input");

		// The status bar
		UIStatusBar bar = Add<UIStatusBar>(ui, "Status Bar");
		bar.info = Label(bar.transform, "Info");
		bar.title = Label(bar.transform, "Title");
		bar.background = Add<UISprite>(bar.transform, "Background");

		// The loading screen (hidden until the zone loads)
		UILoadingScreen ls = Add<UIPanel>(ui, "Loading Screen").gameObject.AddComponent<UILoadingScreen>();
		ls.background = Add<UISprite>(ls.transform, "Background");
		// Only the background is hidden, so the UILoadingScreen object stays active.
		ls.background.gameObject.SetActive(false);
		ls.label = Label(ls.background.transform, "Label");
		ls.progress = Add<UIProgressBar>(ls.background.transform, "Progress");
	}

	/// <summary>
	/// The world map under the UI root: "World Map" (its zone entries made by UIWorldMap under "Zones", the region and
	/// faction labels), the "Region" window (hidden; returned) with Play, the host's Edit / Next / Done, Disconnect and
	/// the private instance button with its dialog.
	/// </summary>

	static public UIPanel WorldMapWindows (Transform ui, GameAudio audio)
	{
		Transform t = Add<UIPanel>(ui, "World Map").transform;
		UIWorldMap map = Add<UIWorldMap>(t, "Zones");
		// Layer 5, the UI layer that collides with nothing in the world.
		map.gameObject.layer = 5;
		map.regionTitle = Label(t, "Region Title");
		map.regionInfo = Label(t, "Region Info");
		map.factionTitle = Label(t, "Faction Title");
		map.factionInfo = Label(t, "Faction Info");
		map.clickSound = audio.tap;
		map.errorSound = audio.error;

		UIPanel region = Add<UIPanel>(ui, "Region");
		// Hidden until a window shows it (the world options' Accept here, the HUD's World Map
		// button in the zone).
		region.gameObject.SetActive(false);
		t = region.transform;
		Button(t, "Play").gameObject.AddComponent<UIPlayButton>();
		UIButton edit = Button(t, "Edit");
		// This relies on Button giving the button a child named "Label". Without one, Find returns
		// null and this line throws.
		edit.gameObject.AddComponent<UIEditWorldMap>().label = edit.transform.Find("Label").GetComponent<UILabel>();
		Button(t, "Disconnect").gameObject.AddComponent<UIDisconnectButton>();

		InstanceWindow(ui, t);
		return region;
	}

	/// <summary>
	/// The private instance button under the parent and the "Instance Dialog" window it opens (hidden; Create makes the
	/// chosen instance, Back returns to the window before).
	/// </summary>

	static public UIInstanceButton InstanceWindow (Transform ui, Transform buttonParent)
	{
		UIPanel instance = Add<UIPanel>(ui, "Instance Dialog");
		instance.gameObject.SetActive(false);
		UIInstanceDialog dlg = instance.gameObject.AddComponent<UIInstanceDialog>();
		dlg.popup = Popup(instance.transform, "Type");
		dlg.text = Label(instance.transform, "Info");
		dlg.acceptButton = Button(instance.transform, "Create");
		EventDelegate.Add(Button(instance.transform, "Back").onClick, delegate () { UIWindow.GoBack(true); });
		UIInstanceButton btn = Button(buttonParent, "Instance").gameObject.AddComponent<UIInstanceButton>();
		btn.dialog = instance;
		return btn;
	}

	/// <summary>
	/// The dialog window: "Dialog" (always active, so UIDialogWindow finds it) with its hidden "Window" panel, whose
	/// Accept, Cancel and OK buttons answer it.
	/// </summary>

	static public UIDialogWindow DialogWindowObject (Transform ui)
	{
		// The "Dialog" object itself stays active. Only its "Window" panel is hidden.
		UIDialogWindow dw = Add<UIDialogWindow>(ui, "Dialog");
		dw.panel = Add<UIPanel>(dw.transform, "Window");
		dw.panel.gameObject.SetActive(false);
		Transform t = dw.panel.transform;
		dw.titleLabel = Label(t, "Title");
		dw.textLabel = Label(t, "Text");
		dw.textLabelReward = Label(t, "Reward Text");
		dw.rewardLabel = Label(t, "Rewards");
		UIButton accept = Button(t, "Accept");
		UIButton cancel = Button(t, "Cancel");
		UIButton ok = Button(t, "OK");
		EventDelegate.Add(accept.onClick, dw.Accept);
		EventDelegate.Add(cancel.onClick, dw.Decline);
		// OK answers exactly as Accept does.
		EventDelegate.Add(ok.onClick, dw.Accept);
		dw.acceptButton = accept.gameObject;
		dw.cancelButton = cancel.gameObject;
		dw.okButton = ok.gameObject;
		dw.itemIcon = Add<UIItemIcon>(t, "Item Icon");
		dw.itemIcon.icon = Add<UISprite>(dw.itemIcon.transform, "Icon");
		dw.itemIcon.border = Add<UISprite>(dw.itemIcon.transform, "Border");
		return dw;
	}

	/// <summary>
	/// A world option's checkbox: a toggle that is also a button (the options window enables it as one).
	/// </summary>

	static UIToggle OptionToggle (Transform parent, string name)
	{
		UIToggle tog = Toggle(parent, name);
		tog.gameObject.AddComponent<UIButton>();
		Label(tog.transform, "Label", name);
		return tog;
	}

	/// <summary>
	/// A world option's slider (with its collider).
	/// </summary>

	static UISlider OptionSlider (Transform parent, string name)
	{
		UISlider slider = Add<UISlider>(parent, name);
		Clickable(slider.gameObject);
		return slider;
	}
}
