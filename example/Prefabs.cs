// The prefabs that the game's scripts load by their Resources path, as the project would hold them.
using UnityEngine;

static public partial class Host
{
	const int layerDefault = 0;
	const int layerIgnoreRaycast = 2;
	const int layerHull = 9;

	/// <summary>
	/// Register every prefab that the sources load by path (Resources.Load, TNManager.Create, DynamicRoot.Create).
	/// Art is left to the engine's placeholders; only the components and values the scripts look up are set.
	/// </summary>

	static void RegisterPrefabs ()
	{
		// The project's physics settings: projectiles (kept out of the raycasts) fly through each other, and the UI's
		// colliders (layer 5) meet nothing of the world
		Physics.IgnoreLayerCollision(layerIgnoreRaycast, layerIgnoreRaycast);
		// Layer 5 is the UI's layer. Looping over all 32 layers, itself included, means its
		// colliders never collide with anything.
		for (int i = 0; i < 32; ++i) Physics.IgnoreLayerCollision(5, i);

		// The registrations below only build each prefab; the scripts look them up later by the
		// exact path string, so a renamed path is never found.
		Engine.RegisterPrefab("Prefabs/Player", delegate()
		{
			GameObject go = new GameObject("Player");
			go.AddComponent<TNObject>();
			go.AddComponent<GamePlayer>();
			return go;
		});

		// Ships 0 to 10 grow in size
		for (int i = 0; i <= 10; ++i)
		{
			// A `for` variable is one variable shared by every iteration. Without this copy every
			// delegate would see 11 when it runs. Sizes run from 1.0 (Ship0) to 2.0 (Ship10).
			int index = i;
			Engine.RegisterPrefab("Ships/Ship" + i, delegate() { return CreateShip("Ship" + index, 1f + index * 0.1f); });
		}

		// Town styles: a dock and a few houses each
		foreach (string style in new string[] { "Nordic", "European", "Asian", "Tropical", "Middle Eastern" })
		{
			// A per-iteration copy, so each delegate builds the style it was registered for.
			string name = style;
			Engine.RegisterPrefab("Towns/" + name, delegate() { return CreateTown(name); });
		}

		// Buildings: guard towers of four strengths and the lighthouse
		for (int i = 1; i <= 4; ++i)
		{
			// Same per-iteration copy as the ships: without it every tower would get strength 5.
			int strength = i;
			Engine.RegisterPrefab("Prefabs/Guard Tower S" + i, delegate()
			{
				GuardTower gt = CreateBuilding<GuardTower>("Guard Tower S" + strength);
				gt.strength = strength;
				// Two cannons per side: four in all, at z = -0.5 and +0.5 and x = ±0.5.
				Guns(gt.gameObject, 2, 0.5f, 0.5f);
				return gt.gameObject;
			});
		}

		Engine.RegisterPrefab("Prefabs/Lighthouse", delegate()
		{
			Lighthouse lh = CreateBuilding<Lighthouse>("Lighthouse");
			Add<Light>(lh.transform, "Light").gameObject.AddComponent<GameLightSource>();
			return lh.gameObject;
		});

		// Targets and highlights of the targeted skills: a marker the player can click (the skills add their GameTarget;
		// Build Town's spots are clickable targets), kept out of the raycasts and the skills' blocking checks
		foreach (string name in new string[] { "Ground Target", "Water Target", "Ground Highlight" })
		{
			string n = name;
			Engine.RegisterPrefab("Prefabs/" + n, delegate()
			{
				GameObject go = new GameObject(n);
				// Layer 2 keeps the marker out of the raycasts. Because layer 2 ignores itself, it
				// also never collides with projectiles.
				go.layer = layerIgnoreRaycast;
				go.AddComponent<MeshRenderer>();
				go.AddComponent<SphereCollider>().isTrigger = true;
				return go;
			});
		}

		// UI prefabs: the item icon and the clickable target above units
		Engine.RegisterPrefab("Prefabs/Item Icon", delegate()
		{
			GameObject go = new GameObject("Item Icon");
			go.AddComponent<BoxCollider>();
			UIItemIcon icon = go.AddComponent<UIItemIcon>();
			icon.icon = go.AddComponent<UISprite>();
			icon.border = Add<UISprite>(go.transform, "Border");
			return go;
		});

		Engine.RegisterPrefab("Prefabs/Clickable UI Target", delegate()
		{
			GameObject go = new GameObject("Clickable UI Target");
			go.AddComponent<BoxCollider>();
			UIClickableTarget ct = go.AddComponent<UIClickableTarget>();
			ct.icon = go.AddComponent<UISprite>();
			return go;
		});

		// Cannonballs and the loot they leave
		Engine.RegisterPrefab("Prefabs/Cannonball", delegate() { return Barrel<Projectile>("Cannonball").gameObject; });

		Engine.RegisterPrefab("Prefabs/Floating Loot", delegate()
		{
			GameObject go = new GameObject("Floating Loot");
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.useGravity = false;
			// With gravity off, freezing Y keeps the loot at the height it was spawned at while it
			// drifts (drag 1).
			rb.constraints = RigidbodyConstraints.FreezePositionY;
			rb.drag = 1f;
			SphereCollider col = go.AddComponent<SphereCollider>();
			col.isTrigger = true;
			col.radius = 1f;
			go.AddComponent<FloatingLoot>();
			return go;
		});

		// Barrels thrown by the skills: the mortar's and the water's, and those leaving an effect where they land
		Engine.RegisterPrefab("Prefabs/Explosive Barrel", delegate() { return Barrel<ExplosiveBarrel>("Explosive Barrel").gameObject; });
		Engine.RegisterPrefab("Prefabs/Water Barrel", delegate() { return Barrel<WaterBarrel>("Water Barrel").gameObject; });

		foreach (string name in new string[] { "Inferno", "Poison", "Fog" })
		{
			string n = name;
			Engine.RegisterPrefab("Prefabs/" + n + " Barrel", delegate()
			{
				ExplosiveProjectile ep = Barrel<ExplosiveProjectile>(n + " Barrel");
				// The effect name matches an "Effects/" registration below ("Inferno", "Poison",
				// "Fog"), so a new barrel name needs a matching effect.
				ep.effect = n;
				return ep.gameObject;
			});
		}

		Engine.RegisterPrefab("Prefabs/Explode Sand Barrel", delegate()
		{
			GameObject go = new GameObject("Explode Sand Barrel");
			go.AddComponent<TNObject>();
			go.AddComponent<Rigidbody>().mass = 0.2f;
			go.AddComponent<SphereCollider>().radius = 0.25f;
			go.AddComponent<ExplodeSandBarrel>();
			return go;
		});

		Engine.RegisterPrefab("Prefabs/Clear Sand", delegate()
		{
			GameObject go = new GameObject("Clear Sand");
			go.AddComponent<TNObject>();
			go.AddComponent<TreeInvalidator>();
			return go;
		});

		// Effects the barrels and items leave behind
		Engine.RegisterPrefab("Effects/Inferno", delegate()
		{
			InfernoEffect e = Area<InfernoEffect>("Inferno", 5f);
			e.lightSource = Add<Light>(e.transform, "Light");
			e.fireEffect = e.gameObject.AddComponent<AudioSource>();
			return e.gameObject;
		});
		Engine.RegisterPrefab("Effects/Poison", delegate() { return Area<PoisonEffect>("Poison", 5f).gameObject; });
		Engine.RegisterPrefab("Effects/Fog", delegate() { return Area<FogEffect>("Fog", 6f).gameObject; });
		Engine.RegisterPrefab("Effects/Lantern", delegate()
		{
			LanternEffect e = Unit<LanternEffect>("Lantern");
			e.lightSource = Add<Light>(e.transform, "Light");
			return e.gameObject;
		});

		// Effects without behaviour: plain objects
		foreach (string name in new string[] { "Splash - Medium", "Explosion - Water", "Explosion - Water Barrel",
			"Explosion - Terrain", "Landing Effect", "Takeoff Effect" })
		{
			string n = name;
			// Registered as "Prefabs/" plus the name, such as "Prefabs/Splash - Medium".
			Engine.RegisterPrefab("Prefabs/" + n, delegate() { return new GameObject(n); });
		}
	}

	/// <summary>
	/// A networked object holding the behaviour.
	/// </summary>

	static T Unit<T> (string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TNObject>();
		return go.AddComponent<T>();
	}

	/// <summary>
	/// An area effect: its trigger sphere (as wide as the skill's target circle) finds the units inside.
	/// </summary>

	static T Area<T> (string name, float radius) where T : AreaEffect
	{
		T e = Unit<T>(name);
		// On layer 2 the trigger is skipped by raycasts, and it never reacts to projectiles, which
		// share the layer.
		e.gameObject.layer = layerIgnoreRaycast;
		SphereCollider col = e.gameObject.AddComponent<SphereCollider>();
		col.isTrigger = true;
		col.radius = radius;
		return e;
	}

	/// <summary>
	/// A projectile (a cannonball or a thrown barrel): its rigidbody (falling), its collider, its renderer and trail, and
	/// its behaviour.
	/// </summary>

	static T Barrel<T> (string name) where T : Projectile
	{
		GameObject go = new GameObject(name);
		// Layer 2 takes projectiles out of raycasts and, through the ignore set above, out of
		// collisions with each other.
		go.layer = layerIgnoreRaycast;
		go.AddComponent<Rigidbody>().mass = 0.2f;
		go.AddComponent<SphereCollider>().radius = 0.25f;
		T proj = go.AddComponent<T>();
		proj.mainRenderer = go.AddComponent<MeshRenderer>();
		proj.particles = new ParticleSystem[] { Add<ParticleSystem>(go.transform, "Trail") };
		return proj;
	}

	/// <summary>
	/// A ship of the given size: the hull collider, the pathfinding obstacle, the cannons, the camera target, the sail with
	/// its trigger, the HUD, and a rigidbody held at the water's level that floats (its buoyancy holds it up once it is freed).
	/// </summary>

	static GameObject CreateShip (string name, float size)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TNObject>();
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		// Ship0 weighs 500 and Ship10 weighs 1000.
		rb.mass = 500f * size;		// the game's sailing forces scale with it; a barrel's blast (25000 to 50000) only rocks it

		// Ship10, the zeppelin of the ZPL quest, is the airship
		GameShip ship = (name == "Ship10") ? go.AddComponent<GameAirShip>() : go.AddComponent<GameShip>();
		ship.radius = 1.5f * size;
		if (ship is GameAirShip) (ship as GameAirShip).offset = Add(go.transform, "Offset").transform;

		GameObject hull = Add(go.transform, "Hull");
		hull.layer = layerHull;
		BoxCollider keel = hull.AddComponent<BoxCollider>();
		// The box spans y from clearance up to 0.75 × size. The center is the midpoint of those
		// two and the height is their difference. clearance must stay below 0.75 × size, or the
		// height turns negative.
		keel.size = new Vector3(1.2f * size, 0.75f * size - ship.clearance, 4f * size);
		keel.center = new Vector3(0f, (0.75f * size + ship.clearance) * 0.5f, 0f);
		ship.deathAnimation = go.AddComponent<Animation>();
		AnimationClip sink = new AnimationClip();
		// A straight line from local y 0 to -3 over 12 seconds.
		sink.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 12f, -3f));
		ship.deathAnimation.AddClip(sink, "Sink");
		// Without this the ship would start sinking as soon as it spawns.
		ship.deathAnimation.playAutomatically = false;
		ship.sinkingEffect = new GameObject("Sinking Effect");
		ship.obstacle = Add<PFObstacle>(go.transform, "Obstacle");
		ship.obstacle.radius = 2f * size;
		ship.aimTarget = Add(go.transform, "Aim Target").transform;
		ship.aimTarget.localPosition = new Vector3(0f, 0.5f, 0f);
		Add<ShipCameraTarget>(go.transform, "Camera Target");
		Buoyancy buoyancy = go.AddComponent<Buoyancy>();
		// Scales with mass: 100000 for Ship0, 200000 for Ship10.
		buoyancy.forceAmount = rb.mass * 200f;
		buoyancy.accountForWind = false;
		GameObject sail = Add(go.transform, "Sail");
		sail.AddComponent<SkinnedMeshRenderer>();
		sail.AddComponent<SkinnedCloth>();
		sail.AddComponent<ShipSail>();

		// The sails' trigger, from just above the deck up the masts: shots passing through it tear the sails
		sail.layer = layerHull;
		BoxCollider rigging = sail.AddComponent<BoxCollider>();
		rigging.isTrigger = true;
		rigging.size = new Vector3(1.2f * size, 3f * size, 3f * size);
		// The box spans y from 0.75 × size + 0.25 to 3.75 × size + 0.25, starting 0.25 above the
		// hull's top. For size 1 that is 1.0 to 4.0.
		rigging.center = new Vector3(0f, 2.25f * size + 0.25f, 0f);
		ship.collidersToDisable = new GameObject[] { hull, sail };
		// Three cannons per side at z = -1.5, 0 and +1.5 times size, and x = ±0.6 × size.
		Guns(go, 3, 1.5f * size, 0.6f * size);
		Hud(go.transform, 2.5f * size);
		return go;
	}

	/// <summary>
	/// The gun crew with cannons along both sides (or around, for buildings).
	/// </summary>

	static void Guns (GameObject go, int perSide, float halfLength, float halfWidth)
	{
		GunnerCrew crew = go.AddComponent<GunnerCrew>();
		crew.cannonRoot = Add(go.transform, "Cannons").transform;

		// Only -1 and +1 (port and starboard), so a crew gets 2 × perSide cannons. perSide 0 gives
		// none.
		for (int side = -1; side <= 1; side += 2)
		{
			for (int i = 0; i < perSide; ++i)
			{
				Transform t = Add(crew.cannonRoot, "Cannon").transform;
				// With a single cannon per side it sits at z = 0, which also avoids dividing by
				// zero. With 3 cannons and halfLength 1.5, z = -1.5, 0, 1.5.
				float z = (perSide > 1) ? Mathf.Lerp(-halfLength, halfLength, i / (perSide - 1f)) : 0f;
				t.localPosition = new Vector3(side * halfWidth, 0.5f, z);
				// A yaw of ±90° turns each cannon outward, toward its own side.
				t.localRotation = Quaternion.Euler(0f, side * 90f, 0f);
			}
		}
	}

	/// <summary>
	/// The unit's world-space HUD (floating text and name tag), above the unit.
	/// </summary>

	static void Hud (Transform unit, float height)
	{
		UIGameUnitHud hud = Add<UIGameUnitHud>(unit, "HUD");
		hud.nameTag = Label(hud.transform, "Name");
		hud.transform.localPosition = new Vector3(0f, height, 0f);
	}

	/// <summary>
	/// A building: its unit, its capture logic, its collider on the default layer (blocking the pathfinding) and its HUD.
	/// </summary>

	static T CreateBuilding<T> (string name) where T : GameBuilding
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TNObject>();
		T b = go.AddComponent<T>();
		go.AddComponent<CapturableBuilding>();
		GameObject body = Add(go.transform, "Body");
		// Default layer 0 is the only layer in the pathfinding's layerMask (1), which is why
		// buildings block paths and ships' hulls (layer 9) do not.
		body.layer = layerDefault;
		body.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
		// Raised by half the box's height so the body stands from y 0 to 4.
		body.transform.localPosition = new Vector3(0f, 2f, 0f);
		Hud(go.transform, 5f);
		return b;
	}

	/// <summary>
	/// A town of the given style: the town unit with its capture logic and HUD, its dock (pieces and respawn points by town
	/// size, the harbour's terrain modifier and the docking trigger) and its houses.
	/// </summary>

	static GameObject CreateTown (string style)
	{
		GameObject go = new GameObject(style);
		go.AddComponent<TNObject>();
		GameTown town = go.AddComponent<GameTown>();
		go.AddComponent<CapturableTown>();
		go.AddComponent<BoxCollider>().size = new Vector3(6f, 3f, 6f);
		Hud(go.transform, 6f);

		// The dock, facing the sea (+Z): its pieces and respawn points are named by the town size they need
		GameObject dock = new GameObject(style + " Dock");
		GameDock gd = dock.AddComponent<GameDock>();
		SphereCollider trigger = dock.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		// Covers z from 4 to 12, out over the water in front of the dock.
		trigger.center = new Vector3(0f, 0f, 8f);
		trigger.radius = 4f;
		gd.pieceRoot = Add(dock.transform, "Pieces").transform;
		gd.respawnRoot = Add(dock.transform, "Respawn").transform;
		gd.terrainModifier = Add(dock.transform, "Harbour").transform;
		gd.terrainModifier.localPosition = new Vector3(0f, 0f, 7f);

		for (int size = 1; size <= 5; ++size)
		{
			GameObject piece = Add(gd.pieceRoot, size.ToString());
			// The pieces are named "1" to "5" and sit at z 1.5, 2.0, … 3.5.
			piece.transform.localPosition = new Vector3(0f, 0f, 1f + size * 0.5f);
			piece.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
		}

		Transform spawn = Add(gd.respawnRoot, "0").transform;
		spawn.localPosition = new Vector3(0f, 0f, 9f);
		spawn.localRotation = Quaternion.Euler(0f, 90f, 0f);
		town.dockPrefabs = new GameObject[] { dock };

		// Houses
		town.buildingPrefabs = new GameObject[4];

		for (int i = 0; i < town.buildingPrefabs.Length; ++i)
		{
			// Houses are unparented and reached only through buildingPrefabs.
			GameObject house = new GameObject(style + " House " + i);
			house.AddComponent<BoxCollider>().size = new Vector3(1.5f, 2f, 1.5f);
			town.buildingPrefabs[i] = house;
		}
		return go;
	}
}
