// The zone scene "3. Procedural", as the scene would hold it.
using UnityEngine;

static public partial class Host
{
	/// <summary>
	/// The zone: the zone creator with a masked terrain for each climate and the town placer, the pathfinding grid, the
	/// zone's shared data, the team manager, the player's creator, the sun, wind, water, music, sounds, fog of war and
	/// the camera, and the HUD.
	/// </summary>

	static void BuildZone ()
	{
		// The zone creator: a masked terrain for each climate (chosen by name), and the town placer beside it
		GameObject zc = Add(null, "Zone Creator");
		zc.AddComponent<TNObject>();
		ZoneCreator creator = zc.AddComponent<ZoneCreator>();
		zc.AddComponent<ProceduralTowns>();
		Texture2D[] masks = new Texture2D[4];
		for (int i = 0; i < masks.Length; ++i) masks[i] = IslandMask(i);

		for (int c = -4; c <= 4; ++c)
		{
			GameObject go = Add(zc.transform, (c > 0) ? "+" + c : c.ToString());
			CreateMaskedTerrain cmt = go.AddComponent<CreateMaskedTerrain>();
			cmt.islandMasks = masks;
			cmt.curve1 = AnimationCurve.Linear(0f, 0.35f, 1f, 1f);
			cmt.curve2 = AnimationCurve.Linear(0f, 0.3f, 1f, 1.1f);
			cmt.control = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			cmt.paintTerrain = go.AddComponent<PaintTerrain>();
			go.SetActive(false);
		}

		// The pathfinding grid over the playable area (buildings on the default layer block it)
		Pathfinding pf = Add<Pathfinding>(null, "Pathfinding");
		pf.size = new Vector2(256f, 256f);
		pf.spacing = 2;
		pf.globalPathfinding = true;
		pf.layerMask = 1;

		// The zone's shared data, the teams, and the player's creator
		Add(null, "Game Zone").AddComponent<TNObject>().gameObject.AddComponent<GameZone>();
		Add(null, "Team Manager").AddComponent<TNObject>().gameObject.AddComponent<TeamManager>();
		Add(null, "Game Config").AddComponent<TNObject>().gameObject.AddComponent<GameConfig>();
		Add<CreatePlayer>(null, "Create Player");

		// The sun with its day animation, the wind, the water, the music and the sounds
		GameObject sun = Add(null, "Sun");
		sun.AddComponent<Light>();
		sun.AddComponent<Animation>().AddClip(new AnimationClip("Day", 1f), "Day");
		sun.AddComponent<TNObject>();
		sun.AddComponent<GameSun>();
		Add<GameWind>(null, "Wind");
		GameObject water = Add(null, "Water");
		water.layer = 4;
		water.AddComponent<MeshRenderer>();
		water.AddComponent<DrararixWater>();
		Add<GameMusic>(null, "Music");
		Add<GameAudio>(null, "Game Audio");

		// Prefabs and materials the game's scripts take from the scene
		Drararix.GamePrefabs gp = Add<Drararix.GamePrefabs>(null, "Game Prefabs");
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

		// The camera follows the player's ship; the fog of war sits on it
		GameObject cam = Add(null, "Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<FOWSystem>();
		GameFOW fow = cam.AddComponent<GameFOW>();
		fow.effect = cam.AddComponent<FOWImageEffect>();
		Add<FollowCameraTarget>(null, "Camera Target");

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
		Color[] px = new Color[size * size];
		System.Random rnd = new System.Random(7919 * (index + 1));

		for (int ch = 0; ch < 4; ++ch)
		{
			for (int b = 0; b < 7; ++b)
			{
				float cx = 0.25f + (float)rnd.NextDouble() * 0.5f;
				float cy = 0.25f + (float)rnd.NextDouble() * 0.5f;
				float r = 0.04f + (float)rnd.NextDouble() * 0.04f;

				for (int y = 0; y < size; ++y)
				{
					for (int x = 0; x < size; ++x)
					{
						float dx = (x + 0.5f) / size - cx, dy = (y + 0.5f) / size - cy;
						float f = Mathf.Clamp01(1.5f - Mathf.Sqrt(dx * dx + dy * dy) / r);
						Color c = px[y * size + x];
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
		hudRoot.uiCamera = ui.Find("Camera").GetComponent<Camera>();
		hudRoot.gameCamera = GameObject.Find("Main Camera").GetComponent<Camera>();

		// The player's name, resources, XP and speed
		Transform hud = Add(ui, "HUD").transform;
		Add<UILabel>(hud, "Player Name").gameObject.AddComponent<UIPlayerName>();
		foreach (string res in new string[] { "gold", "wood", "stone", "powder" })
			Add<UILabel>(hud, "Resource " + res).gameObject.AddComponent<UIPlayerResource>().resourceName = res;
		UIPlayerXP xp = Add<UIPlayerXP>(hud, "XP");
		xp.slider = xp.gameObject.AddComponent<UISlider>();
		Add<UILabel>(hud, "Speed").gameObject.AddComponent<UIPlayerSpeed>();
	}
}
