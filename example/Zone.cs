// The zone scene "3. Procedural", as the scene would hold it.
using UnityEngine;
using TNet;

static public partial class Host
{
	/// <summary>
	/// The zone: the zone creator with a masked terrain for each climate (with wrecks on its sea floor) and the town
	/// placer, the pathfinding grid, the zone's shared data, the team manager, the player's creator, the sun, wind,
	/// water, music, sounds, fog of war and the camera, and the HUD.
	/// </summary>

	static void BuildZone ()
	{
		// The zone creator: a masked terrain for each climate (chosen by name), and the town placer beside it
		GameObject zc = Add(null, "Zone Creator");
		zc.AddComponent<TNObject>();
		zc.AddComponent<ZoneCreator>();
		zc.AddComponent<ProceduralTowns>();
		// Every climate shares these four masks.
		Texture2D[] masks = new Texture2D[4];
		for (int i = 0; i < masks.Length; ++i) masks[i] = IslandMask(i);
		GameObject wreck = Asset("Prefabs/Shipwreck", delegate () { return Add<Shipwreck>(null, "Shipwreck").gameObject; });

		// Nine climates from -4 to +4, named "-4" … "-1", "0", "+1" … "+4". ZoneCreator looks them
		// up by these names.
		for (int c = -4; c <= 4; ++c)
		{
			GameObject go = Add(zc.transform, (c > 0) ? "+" + c : c.ToString());
			CreateMaskedTerrain cmt = go.AddComponent<CreateMaskedTerrain>();
			cmt.islandMasks = masks;
			cmt.curve1 = AnimationCurve.Linear(0f, 0.35f, 1f, 1f);
			cmt.curve2 = AnimationCurve.Linear(0f, 0.3f, 1f, 1.1f);
			cmt.control = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			cmt.paintTerrain = go.AddComponent<PaintTerrain>();
			cmt.placeShipWrecks = go.AddComponent<PlaceShipWrecks>();
			cmt.placeShipWrecks.shipWrecks = new GameObject[] { wreck };
			// Inactive until the climate is chosen.
			go.SetActive(false);
		}

		// The pathfinding grid over the playable area (buildings on the default layer block it)
		Pathfinding pf = Add<Pathfinding>(null, "Pathfinding");
		pf.size = new Vector2(256f, 256f);
		pf.spacing = 2;
		pf.globalPathfinding = true;
		// Bit 0 only: the default layer.
		pf.layerMask = 1;

		// The zone's shared data, the teams, and the player's creator
		Add(null, "Game Zone").AddComponent<TNObject>().gameObject.AddComponent<GameZone>();
		Add(null, "Team Manager").AddComponent<TNObject>().gameObject.AddComponent<TeamManager>();
		Add(null, "Game Config").AddComponent<TNObject>().gameObject.AddComponent<GameConfig>();
		Add<CreatePlayer>(null, "Create Player");

		// The sun with its day animation, the wind, the water and the music
		GameObject sun = Add(null, "Sun");
		sun.AddComponent<Light>();
		sun.AddComponent<Animation>().AddClip(new AnimationClip(), "Day");
		sun.AddComponent<TNObject>();
		sun.AddComponent<GameSun>();
		Add<GameWind>(null, "Wind");
		GameObject water = Add(null, "Water");
		// Layer 4, Unity's built-in Water layer.
		water.layer = 4;
		water.AddComponent<MeshRenderer>();
		water.AddComponent<DrararixWater>();
		GameMusic music = Add<GameMusic>(null, "Music");
		// Resources.Load returns null for a missing clip, leaving a null entry in the array.
		music.normal = new AudioClip[] { Resources.Load<AudioClip>("Music/Normal 1"), Resources.Load<AudioClip>("Music/Normal 2") };
		music.combat = new AudioClip[] { Resources.Load<AudioClip>("Music/Combat 1"), Resources.Load<AudioClip>("Music/Combat 2") };

		// A cloud drifting with the wind (its shadow below it), a flock of birds and a school of fish
		GameCloud cloud = Add<GameCloud>(null, "Cloud");
		cloud.upper = Add<MeshRenderer>(cloud.transform, "Upper").transform;
		cloud.upper.localPosition = new Vector3(0f, 20f, 0f);
		cloud.lower = Add(cloud.transform, "Lower").transform;
		// A single child prefab shared by both flocks.
		GameObject child = Asset("Prefabs/Flock Child", delegate () { return Add<MeshRenderer>(null, "Flock Child").gameObject.AddComponent<FlockChild>().gameObject; });

		foreach (Flock.Type type in new Flock.Type[] { Flock.Type.Bird, Flock.Type.Fish })
		{
			Flock flock = Add<Flock>(null, type + " Flock");
			flock.type = type;
			flock._childPrefab = child;
			flock._childAmount = 3;
			flock._autoRandomPosition = true;
		}

		// Prefabs and materials the game's scripts take from the scene
		Drararix.GamePrefabs gp = Add<Drararix.GamePrefabs>(null, "Game Prefabs");
		// Every cannonball type and its B variant share the one registered prefab.
		gp.regularCannonball = gp.regularCannonballB = Prefab("Prefabs/Cannonball");
		gp.critCannonball = gp.critCannonballB = gp.regularCannonball;
		gp.corrosiveCannonball = gp.corrosiveCannonballB = gp.regularCannonball;
		gp.shreddingCannonball = gp.shreddingCannonballB = gp.regularCannonball;
		gp.explosiveCannonball = gp.explosiveCannonballB = gp.regularCannonball;
		gp.cannonballSplash = Prefab("Prefabs/Splash - Medium");
		gp.hullMat = new PhysicMaterial();
		gp.noFrictionMat = new PhysicMaterial();
		References refs = Add<References>(null, "References");
		refs.floatingLootPrefabs = new GameObject[] { Prefab("Prefabs/Floating Loot") };

		// The camera rides above the camera target (which follows the player's ship), looking down on it; the listener,
		// the sounds and the fog's image effect sit on it, the fog of war's grid stays centred on the zone
		Transform target = Add<FollowCameraTarget>(null, "Camera Target").transform;
		target.gameObject.AddComponent<GameObserver>();
		GameObject cam = Add(target, "Main Camera");
		// Pitched 60° down from 26 up and 15 back, the view's center line hits y 0 at the target's
		// origin. It meets the ground after about 30 units (26 / sin 60°), having moved forward 30
		// × cos 60° = 15.
		cam.transform.localPosition = new Vector3(0f, 26f, -15f);
		cam.transform.localRotation = Quaternion.Euler(60f, 0f, 0f);
		// The tag, and the name "Main Camera" that BuildHud looks up, both have to stay as they
		// are.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		GameAudio audio = cam.AddComponent<GameAudio>();
		audio.error = AudioClip.Create("Error", 22050, 1, 44100, false, false);
		audio.tap = AudioClip.Create("Tap", 4410, 1, 44100, false, false);
		GameObject fog = Add(null, "Fog of War");
		fog.AddComponent<FOWSystem>();
		fog.AddComponent<GameFOW>().effect = cam.AddComponent<FOWImageEffect>();

		// Must come after the camera exists. BuildHud finds "Main Camera" by name and reads the
		// GameAudio on it.
		BuildHud();
	}

	/// <summary>
	/// The registered prefab at the path.
	/// </summary>

	static GameObject Prefab (string path) { return Resources.Load<GameObject>(path); }

	/// <summary>
	/// An island mask: blobs of land in one of the four channels (the terrain takes one channel of one mask).
	/// </summary>

	static Texture2D IslandMask (int index)
	{
		const int size = 64;
		Texture2D tex = new Texture2D(size, size);
		// All pixels start at zero, so anything outside the blobs is empty in every channel.
		Color[] px = new Color[size * size];
		// A fixed seed per mask (7919 for mask 0), so the masks come out the same on every run.
		System.Random rnd = new System.Random(7919 * (index + 1));

		for (int ch = 0; ch < 4; ++ch)
		{
			for (int b = 0; b < 7; ++b)
			{
				// Blob centers stay within 0.25 to 0.75 of the texture, and radii run from 0.04 to
				// 0.08.
				float cx = 0.25f + (float)rnd.NextDouble() * 0.5f;
				float cy = 0.25f + (float)rnd.NextDouble() * 0.5f;
				float r = 0.04f + (float)rnd.NextDouble() * 0.04f;

				for (int y = 0; y < size; ++y)
				{
					for (int x = 0; x < size; ++x)
					{
						float dx = (x + 0.5f) / size - cx, dy = (y + 0.5f) / size - cy;
						// Full land within 0.5 r of the center, fading to none at 1.5 r. For r =
						// 0.06 the blob is solid to 0.03, which is about 2 px on 64.
						float f = Mathf.Clamp01(1.5f - Mathf.Sqrt(dx * dx + dy * dy) / r);
						Color c = px[y * size + x];
						// Taking the max lets overlapping blobs merge without going above 1. Each
						// channel gets its own 7 blobs.
						c[ch] = Mathf.Max(c[ch], f);
						px[y * size + x] = c;
					}
				}
			}
		}
		tex.SetPixels(px);
		tex.Apply();
		return tex;
	}

	/// <summary>
	/// The zone's HUD under its UI root.
	/// </summary>

	static void BuildHud ()
	{
		UIRoot root = Root();
		Transform ui = root.transform;
		UIHudRoot hudRoot = root.gameObject.AddComponent<UIHudRoot>();
		// Relies on Root creating a child named "Camera".
		hudRoot.uiCamera = ui.Find("Camera").GetComponent<Camera>();
		// GameObject.Find sees only active objects, so BuildZone must have built the active "Main
		// Camera" first.
		hudRoot.gameCamera = GameObject.Find("Main Camera").GetComponent<Camera>();

		// The player's name, resources, XP and speed, and the stats window
		Transform hud = Add(ui, "HUD").transform;
		Add<UILabel>(hud, "Player Name").gameObject.AddComponent<UIPlayerName>();
		InstanceWindow(ui, hud);
		Button(hud, "Disconnect").gameObject.AddComponent<UIDisconnectButton>();
		foreach (string res in new string[] { "gold", "wood", "stone", "powder" })
			Add<UILabel>(hud, "Resource " + res).gameObject.AddComponent<UIPlayerResource>().resourceName = res;
		UIPlayerXP xp = Add<UILabel>(hud, "XP").gameObject.AddComponent<UIPlayerXP>();
		xp.slider = Add<UISlider>(xp.transform, "Bar");
		Add<UILabel>(hud, "Speed").gameObject.AddComponent<UIPlayerSpeed>();
		UIPlayerStats stats = Add<UIPlayerStats>(hud, "Stats");
		stats.statName = Label(stats.transform, "Names");
		stats.statName.gameObject.AddComponent<BoxCollider>();
		stats.fullStat = Label(stats.transform, "Full");
		stats.baseStat = Label(stats.transform, "Base");
		stats.bonusStat = Label(stats.transform, "Bonus");
		stats.lineBreak = Add(stats.transform, "Line Break");
		stats.percentToggle = Toggle(stats.transform, "Percent");

		// The skill bar: its grid under a panel, and the icon it makes for each skill
		UISkillBar bar = Add<UISkillBar>(Add<UIPanel>(hud, "Skill Panel").transform, "Skill Bar");
		bar.grid = bar.gameObject.AddComponent<UIGrid>();
		bar.controllerHelp = Add(bar.transform.parent, "Controller Help");
		bar.controllerHelp.SetActive(false);
		bar.skillIconPrefab = Asset("UI/Skill Icon", delegate ()
		{
			GameObject icon = Add(null, "Skill Icon");
			Clickable(icon);
			UISkillIcon si = icon.AddComponent<UISkillIcon>();
			si.icon = Add<UISprite>(icon.transform, "Icon");
			si.timer = Add<UISprite>(icon.transform, "Timer");
			si.highlight = Add<UISprite>(icon.transform, "Highlight");
			si.selection = Add<UISprite>(icon.transform, "Selection");
			si.caption = Label(icon.transform, "Caption");
			si.readyTween = si.highlight.gameObject.AddComponent<TweenAlpha>();
			si.readyTween.enabled = false;
			return icon;
		});

		// The chat: its text box is a child of it
		GameObject chatGo = Add(hud, "Chat");
		chatGo.AddComponent<TNObject>();
		chatGo.AddComponent<GameChat>();
		UIGameChat chat = chatGo.AddComponent<UIGameChat>();
		chat.input = Input(chat.transform, "Input");
		chat.labelPrefab = Asset("UI/Chat Line", delegate () { return Label(null, "Chat Line").gameObject; });

		// The observer's choice of whom to follow (shown in observer mode)
		UIObserver obs = Add<UIObserver>(hud, "Observer");
		obs.root = Add(obs.transform, "Panel");
		obs.popup = Popup(obs.root.transform, "Target");
		obs.label = Label(obs.root.transform, "Label");
		obs.envelop = obs.root.AddComponent<EnvelopContent>();
		obs.root.SetActive(false);

		// Zone control at the top of the screen: a bar for each faction, the contest button
		UIZoneControl zone = Add<UIZoneControl>(hud, "Zone Control");
		// Falls back to 8 faction bars when the config's factions are not loaded.
		int factions = (GameConfig.factions != null) ? GameConfig.factions.children.size : 8;
		zone.sprites = new UISprite[factions];
		for (int i = 0; i < factions; ++i) zone.sprites[i] = Add<UISprite>(zone.transform, "Faction " + i);
		zone.indicator = Add<UISprite>(zone.transform, "Indicator");
		zone.indicatorTween = zone.indicator.gameObject.AddComponent<TweenAlpha>();
		zone.indicatorTween.enabled = false;
		zone.contestButton = Button(zone.transform, "Contest");
		zone.contestLabel = zone.contestButton.GetComponentInChildren<UILabel>();
		zone.contestTween = zone.contestButton.gameObject.AddComponent<TweenAlpha>();
		zone.contestTween.enabled = false;
		zone.label = Label(zone.transform, "Label");
		// Screen.height is read once, here, when the HUD is built.
		zone.transform.localPosition = new Vector3(0f, Screen.height * 0.5f - 40f, 0f);

		// Pro tips, the status bar and the tooltip (always active; their windows hide)
		UIProTip tip = Add<UIProTip>(hud, "Pro Tip");
		tip.label = Label(tip.transform, "Label");
		tip.sprite = Add<UISprite>(tip.transform, "Sprite");
		tip.closeButton = Button(tip.transform, "Close");
		UIStatusBar status = Add<UIStatusBar>(ui, "Status Bar");
		status.info = Label(status.transform, "Info");
		status.title = Label(status.transform, "Title");
		status.background = Add<UISprite>(status.transform, "Background");
		UIGameTooltip tooltip = Add<UIGameTooltip>(ui, "Tooltip");
		tooltip.window = Add(tooltip.transform, "Window");
		tooltip.icon = Add<UISprite>(tooltip.window.transform, "Icon");
		tooltip.frame = Add<UISprite>(tooltip.window.transform, "Frame");
		tooltip.title = Label(tooltip.window.transform, "Title");
		tooltip.caption = Label(tooltip.window.transform, "Caption");
		tooltip.info = Label(tooltip.window.transform, "Info");
		tooltip.footer = Label(tooltip.window.transform, "Footer");

		// Windows: the town window, the create-town window, the game menu and the popup list
		UIGameWindow windows = Add<UIGameWindow>(ui, "Windows");
		windows.town = BuildTownWindow(windows.transform);
		windows.createTown = BuildCreateTown(windows.transform);
		windows.gameMenu = Add<UIPanel>(windows.transform, "Game Menu");
		Button(windows.gameMenu.transform, "Disconnect").gameObject.AddComponent<UIDisconnectButton>();
		windows.gameMenu.gameObject.SetActive(false);
		windows.popup = Popup(windows.transform, "Popup");
		windows.popup.gameObject.SetActive(false);

		// The talent window and the inventory, and the HUD buttons that open them (the inventory stays beside other windows)
		UIPanel talents = BuildTalentWindow(windows.transform);
		EventDelegate.Add(Button(hud, "Talents").onClick, delegate () { if (UIWindow.current == talents) UIWindow.Close(); else UIWindow.Show(talents); });
		GameObject inventory = BuildInventory(windows.transform);
		// Toggled directly rather than through UIWindow, so the inventory can stay open beside
		// another window.
		EventDelegate.Add(Button(hud, "Inventory").onClick, delegate () { NGUITools.SetActive(inventory, !inventory.activeSelf); });

		// The world map's window (hidden: the map sits in the region window) and the HUD button that opens it; its Play
		// fast-travels
		UIPanel region = WorldMapWindows(windows.transform, hudRoot.gameCamera.GetComponent<GameAudio>());
		// WorldMapWindows puts "World Map" under the windows. Moving it into the region window
		// makes it show and hide with that window.
		windows.transform.Find("World Map").parent = region.transform;
		EventDelegate.Add(Button(hud, "World Map").onClick, delegate () { if (UIWindow.current == region) UIWindow.Close(); else UIWindow.Show(region); });

		// The dialog window (always active; its panel hides)
		DialogWindowObject(ui);

		// The summary screen (always active; its panel hides) with its row
		UISummaryScreen summary = Add<UISummaryScreen>(ui, "Summary");
		summary.panel = Add<UIPanel>(summary.transform, "Panel");
		summary.container = Add<UIWidget>(summary.panel.transform, "Container");
		summary.grid = Add<UIGrid>(summary.container.transform, "Grid");
		summary.row = Asset("UI/Summary Row", delegate ()
		{
			UISummaryRow row = Add<UISummaryRow>(null, "Summary Row");
			row.lblName = Label(row.transform, "Name");
			row.lblDamage = Label(row.transform, "Damage");
			row.lblRepair = Label(row.transform, "Repair");
			row.lblCapture = Label(row.transform, "Capture");
			row.lblDefend = Label(row.transform, "Defend");
			row.lblKills = Label(row.transform, "Kills");
			row.lblDeaths = Label(row.transform, "Deaths");
			row.lblRep = Label(row.transform, "Rep");
			return row.gameObject;
		});
		summary.panel.gameObject.SetActive(false);

		// The loading screen: shown while the zone is generated
		UILoadingScreen loading = Add<UILoadingScreen>(ui, "Loading Screen");
		loading.gameObject.AddComponent<UIWidget>();
		loading.background = Add<UISprite>(loading.transform, "Background");
		loading.label = Label(loading.background.transform, "Label");
		loading.progress = Add<UIProgressBar>(loading.background.transform, "Progress");
	}

	/// <summary>
	/// The town window (hidden): the town's name, info, the counts, its goods, quests and ships, rumours and renaming.
	/// </summary>

	static UITown BuildTownWindow (Transform parent)
	{
		UIPanel panel = Add<UIPanel>(parent, "Town");
		Transform t = panel.transform;
		UITown town = panel.gameObject.AddComponent<UITown>();
		town.panel = panel;
		town.townNameLabel = Label(t, "Town Name");
		town.townInfoLabel = Label(t, "Town Info");
		town.noQuestsLabel = Label(t, "No Quests");
		town.piratesLabel = Label(t, "Pirates");
		town.cargoCount = Label(t, "Cargo Count");
		town.itemCount = Label(t, "Item Count");
		town.questCount = Label(t, "Quest Count");
		town.shipCount = Label(t, "Ship Count");
		town.rumorCount = Label(t, "Rumor Count");
		town.vaultCount = Label(t, "Vault Count");
		town.townInventory = Add<UIGrid>(t, "Inventory");
		town.townQuests = Add<UIGrid>(t, "Quests");
		town.townShips = Add<UIGrid>(t, "Ships");
		town.rumors = Label(t, "Rumors");
		town.input = Input(t, "Rename");
		town.editButton = Button(t, "Edit");
		town.editLabel = Label(t, "Edit Label");

		// The shop's item slots (the town sells and buys items through them)
		Transform shop = Add(t, "Shop").transform;
		// Shop slots are named "0" to "24".
		for (int i = 0; i < 25; ++i) ItemSlot(shop, UIItemSlot.Category.TownInventory, i.ToString());

		// Row prefabs (assets the window copies): production and demand, a quest, a ship
		town.productionItem = Asset("UI/Production Row", delegate() { return TownResourceRow("Production Row"); });
		town.demandItem = Asset("UI/Demand Row", delegate() { return TownResourceRow("Demand Row"); });
		town.questItem = Asset("UI/Quest Row", delegate()
		{
			GameObject quest = Add(null, "Quest Row");
			Clickable(quest);
			UIQuestListing ql = quest.AddComponent<UIQuestListing>();
			ql.summaryLabel = Label(quest.transform, "Summary");
			ql.symbolLabel = Label(quest.transform, "Symbol");
			return quest;
		});
		town.shipItem = Asset("UI/Ship Row", delegate()
		{
			GameObject ship = Add(null, "Ship Row");
			Clickable(ship);
			UIShipItem si = ship.AddComponent<UIShipItem>();
			si.nameLabel = Label(ship.transform, "Name");
			si.priceLabel = Label(ship.transform, "Price");
			return ship;
		});
		panel.gameObject.SetActive(false);
		return town;
	}

	/// <summary>
	/// A row of the town's goods; its button buys (production) or sells (demand) a shipment.
	/// </summary>

	static GameObject TownResourceRow (string name)
	{
		GameObject go = Add(null, name);
		Clickable(go);
		UITownResource tr = go.AddComponent<UITownResource>();
		tr.resName = Label(go.transform, "Name");
		tr.modifier = Label(go.transform, "Modifier");
		tr.price = Label(go.transform, "Price");
		UIButton btn = Button(go.transform, "Buy Sell");
		// The handler is bound by method name, so renaming ButtonClick breaks the binding with no
		// compile error.
		btn.onClick.Add(new EventDelegate(tr, "ButtonClick"));
		tr.buySell = btn.gameObject;
		return go;
	}

	/// <summary>
	/// An item slot of the category under the parent, named as the slot.
	/// </summary>

	static UIItemSlot ItemSlot (Transform parent, UIItemSlot.Category category, string slotName)
	{
		GameObject go = Add(parent, slotName);
		Clickable(go);
		go.AddComponent<UIWidget>();
		UIItemSlot slot = go.AddComponent<UIItemSlot>();
		slot.category = category;
		slot.slotName = slotName;
		return slot;
	}

	/// <summary>
	/// The create-town window (hidden): the town's name, the survey report and the create button.
	/// </summary>

	static UICreateTown BuildCreateTown (Transform parent)
	{
		UIPanel panel = Add<UIPanel>(parent, "Create Town");
		UICreateTown ct = panel.gameObject.AddComponent<UICreateTown>();
		ct.panel = panel;
		ct.townName = Input(panel.transform, "Town Name");
		ct.surveyReport = Label(panel.transform, "Survey");
		ct.createButton = Button(panel.transform, "Create");
		panel.gameObject.SetActive(false);
		return ct;
	}

	/// <summary>
	/// The talent window (hidden): a talent for each one the config names, and the respec button.
	/// </summary>

	static UIPanel BuildTalentWindow (Transform parent)
	{
		UIPanel panel = Add<UIPanel>(parent, "Talents");
		Transform t = panel.transform;
		UITalentWindow tw = panel.gameObject.AddComponent<UITalentWindow>();
		tw.label = Label(t, "Label");
		tw.respecButton = Button(t, "Respec");
		tw.respecLabel = tw.respecButton.GetComponentInChildren<UILabel>();
		// Loads the local data if none is loaded yet. If it is still null, the window has no
		// talents.
		if (GameConfig.data == null) GameConfig.LoadLocalData();
		DataNode talents = (GameConfig.data != null) ? GameConfig.data.GetChild("Talents") : null;

		if (talents != null)
		{
			for (int i = 0; i < talents.children.size; ++i)
			{
				GameObject go = Add(t, talents.children[i].name);
				go.AddComponent<BoxCollider>();
				UITalent ut = go.AddComponent<UITalent>();
				ut.icon = Add<UISprite>(go.transform, "Icon");
				ut.number = Label(go.transform, "Number");
				ut.border = Add<UISprite>(go.transform, "Border");
				ut.background = Add<UISprite>(go.transform, "Background");
				ut.activeIndicator = Add<UISprite>(go.transform, "Active");
			}
		}
		panel.gameObject.SetActive(false);
		return panel;
	}

	/// <summary>
	/// The inventory (hidden): the equipment slots (each takes its type of item), the 25 inventory slots, and the 30 vault
	/// slots on their tab.
	/// </summary>

	static GameObject BuildInventory (Transform parent)
	{
		GameObject go = Add(parent, "Inventory");
		go.AddComponent<UIWidget>();
		Transform eq = Add(go.transform, "Equipment").transform;
		foreach (string s in new string[] { "Hull", "Sails", "Cannons", "Ammo", "Captain", "Crew", "Specialist", "Flag",
			"Symbol", "Paint0", "Paint1", "Dye0", "Dye1", "Cargo0", "Cargo1", "Cargo2", "Cargo3" })
			ItemSlot(eq, UIItemSlot.Category.Equipment, s).typeRestriction = s.TrimEnd('0', '1', '2', '3');
		Transform items = Add(go.transform, "Items").transform;
		for (int i = 0; i < 25; ++i) ItemSlot(items, UIItemSlot.Category.Inventory, i.ToString());
		UIWidget vault = Add<UIWidget>(go.transform, "Vault");
		// The tab shows and hides the vault's 30 slots.
		Toggle(go.transform, "Vault Tab").gameObject.AddComponent<UIInventoryTab>().tabContent = vault.gameObject;
		for (int i = 0; i < 30; ++i) ItemSlot(vault.transform, UIItemSlot.Category.TownVault, i.ToString());
		go.SetActive(false);
		return go;
	}
}
