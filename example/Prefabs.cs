using System;
using UnityEngine;
using TNet;

/// <summary>
/// The prefabs the game loads by resource path, with placeholder art: what the project's prefab files held.
/// Each is built inactive (root first deactivated, then its components added) and registered with the engine.
/// </summary>

static public class Prefabs
{
	static readonly string[] mTownCultures = { "Nordic", "European", "Asian", "Tropical", "Middle Eastern" };
	static readonly string[] mPlain =
	{
		"Prefabs/Explosion - Water", "Prefabs/Explosion - Terrain", "Prefabs/Explosion - Medium Ship",
		"Prefabs/Explosion - Water Barrel", "Prefabs/Explosion - Water Barrel 2", "Prefabs/Splash - Medium",
		"Prefabs/Splash - Huge", "Prefabs/Sinking Ship", "Prefabs/Wake 13", "Prefabs/Ghost 13",
		"Prefabs/Fire Effect", "Prefabs/Landing Effect", "Prefabs/Takeoff Effect", "Prefabs/Marker",
	};

	/// <summary>
	/// Templates that scene objects reference (the code clones them): world map zone button, mod row,
	/// minimap icon, quest log row, floating loot.
	/// </summary>

	static public GameObject zoneButton, modRow, mapIcon, questRow, loot;

	/// <summary>
	/// Register every prefab: the player, the ships named in the config, towns, projectiles, effects, targets and loot.
	/// </summary>

	static public void Register ()
	{
		GameObject player = Scenes.Root("Player");
		player.AddComponent<TNObject>();
		player.AddComponent<GamePlayer>();
		Engine.RegisterPrefab("Prefabs/Player", player);

		// One prefab per ship of the config ("flying" ones are airships)
		TextAsset config = Resources.Load<TextAsset>("Config/Config");
		DataNode ships = (config != null) ? DataNode.Read(config.bytes).GetChild("Ships") : null;

		if (ships != null)
		{
			foreach (DataNode ship in ships.children)
				Engine.RegisterPrefab("Ships/" + ship.name, Ship(ship.name, ship.GetChild<bool>("flying")));
		}

		foreach (string culture in mTownCultures) Engine.RegisterPrefab("Towns/" + culture, Town(culture));

		// Projectiles: cannonballs of every damage type, barrels; as in the project's layer collision matrix, they pass through each other
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Projectile"), LayerMask.NameToLayer("Projectile"));
		foreach (string type in Enum.GetNames(typeof(PlayerItem.DamageType)))
		{
			Cannonball<Projectile>("Prefabs/Cannonball - " + type);
			Cannonball<ExplosiveProjectile>("Prefabs/Cannonball - Dragon " + type).effect = "DamageAOE";
			Cannonball<ExplosiveProjectile>("Prefabs/Barrel - " + type).effect = "DamageAOE";
		}
		Cannonball<Projectile>("Prefabs/Cannonball - Regular");
		Cannonball<Projectile>("Prefabs/Cannonball - Shredding");
		Cannonball<ExplosiveProjectile>("Prefabs/Cannonball - Explosive").effect = "DamageAOE";
		Cannonball<ExplosiveProjectile>("Prefabs/Cannonball - Dragon Fire").effect = "DamageAOE";
		Cannonball<ExplosiveBarrel>("Prefabs/Explosive Barrel");
		Cannonball<WaterBarrel>("Prefabs/Water Barrel");
		Cannonball<ExplosiveProjectile>("Prefabs/Poison Barrel").effect = "PoisonEffect";

		GameObject sand = Scenes.Root("Sand Barrel");
		sand.layer = LayerMask.NameToLayer("Projectile");
		sand.AddComponent<TNObject>();
		sand.AddComponent<Rigidbody>();
		sand.AddComponent<SphereCollider>().radius = 0.3f;
		sand.AddComponent<AudioSource>();
		sand.AddComponent<ExplodeSandBarrel>();
		Engine.RegisterPrefab("Prefabs/Sand Barrel", sand);

		GameObject clear = Scenes.Root("Clear Sand");
		clear.AddComponent<TNObject>();
		clear.AddComponent<TreeInvalidator>();
		Engine.RegisterPrefab("Prefabs/Clear Sand", clear);

		// Effects by type name (also without the "Effect" suffix: "Fog" is FogEffect)
		foreach (Type t in typeof(Effect).Assembly.GetTypes())
		{
			if (t.IsAbstract || !typeof(Effect).IsAssignableFrom(t)) continue;
			GameObject eff = Scenes.Root(t.Name);
			eff.AddComponent<TNObject>();
			SphereCollider col = eff.AddComponent<SphereCollider>();
			col.isTrigger = true;
			col.radius = 5f;
			eff.AddComponent(t);
			Engine.RegisterPrefab("Effects/" + t.Name, eff);
			if (t.Name.EndsWith("Effect")) Engine.RegisterPrefab("Effects/" + t.Name.Substring(0, t.Name.Length - 6), eff);
		}

		// Targets and highlights: a child renderer with its own material
		foreach (string name in new string[] { "Water Target", "Ground Target", "Ground Highlight", "Red HL", "Green HL" })
		{
			GameObject go = Scenes.Root(name);
			if (name.EndsWith("HL"))
			{
				// The event flags: a trigger that ships sail into
				go.AddComponent<TNObject>();
				go.AddComponent<Rigidbody>().isKinematic = true;
				SphereCollider trigger = go.AddComponent<SphereCollider>();
				trigger.isTrigger = true;
				trigger.radius = 2f;
			}
			Model(go);
			Engine.RegisterPrefab("Prefabs/" + name, go);
		}

		// Effects without scripts: a particle system
		foreach (string path in mPlain) Engine.RegisterPrefab(path, Particles(path.Substring(8)));
		foreach (string path in new string[] { "Prefabs/Landing Effect", "Prefabs/Takeoff Effect" }) Resources.Load<GameObject>(path).AddComponent<FollowTarget>();
		foreach (string type in Enum.GetNames(typeof(PlayerItem.DamageType)))
		{
			Engine.RegisterPrefab("Prefabs/Curse - " + type, Particles("Curse - " + type));
			Engine.RegisterPrefab("Prefabs/Curse End - " + type, Particles("Curse End - " + type));
		}

		// The ship's death: a blank clip (no motion) that outlasts the drops of lost cargo (8 s + 0.65 s a slot)
		AnimationClip death = new AnimationClip();
		death.name = "Ship Death";
		death.length = 12f;
		Engine.RegisterPrefab("Animations/Ship Death", death);

		Engine.RegisterPrefab("UI/Unit HUD", UnitHud());
		Engine.RegisterPrefab("UI/Clickable Target", ClickableTarget());
		GameObject font = Scenes.Root("Font - Qlassik22");
		font.AddComponent<UIFont>().defaultSize = 22;
		Engine.RegisterPrefab("UI/Font - Qlassik22", font);

		// Templates
		int ui = LayerMask.NameToLayer("UI");
		zoneButton = Template("Zone", ui);
		zoneButton.AddComponent<UISprite>();
		zoneButton.AddComponent<BoxCollider>();
		zoneButton.AddComponent<UIZoneInfo>();
		Scenes.Child(zoneButton, "Highlight", Vector3.zero).AddComponent<UISprite>();
		Scenes.Child(zoneButton, "Player", Vector3.zero).AddComponent<UISprite>();

		modRow = Template("Mod Row", ui);
		UIModItem item = modRow.AddComponent<UIModItem>();
		item.nameLabel = Scenes.Label(modRow, "Name", "");
		item.versionLabel = Scenes.Label(modRow, "Version", "");
		item.toggle = Scenes.Child(modRow, "Toggle", Vector3.zero).AddComponent<UIToggle>();
		item.toggle.gameObject.AddComponent<BoxCollider>();

		mapIcon = Template("Map Icon", ui);
		mapIcon.AddComponent<UISprite>();
		mapIcon.AddComponent<UIGameMapIcon>();

		questRow = Template("Quest Row", ui);
		UIQuestLogItem qi = questRow.AddComponent<UIQuestLogItem>();
		qi.nameLabel = Scenes.Label(questRow, "Name", "");
		qi.infoLabel = Scenes.Label(questRow, "Info", "");
		qi.checkmark = Scenes.Child(questRow, "Checkmark", Vector3.zero).AddComponent<UISprite>();

		loot = Template("Loot", LayerMask.NameToLayer("Loot"));
		loot.AddComponent<Rigidbody>().isKinematic = true;
		SphereCollider lc = loot.AddComponent<SphereCollider>();
		lc.isTrigger = true;
		lc.radius = 1f;
		Model(loot);
		// It floats: Buoyancy lifts the body at a point in its middle
		Buoyancy buoy = loot.AddComponent<Buoyancy>();
		buoy.points = new Transform[] { Scenes.Child(loot, "Float Point", Vector3.zero).transform };
		buoy.forceAmount = 40f;
		whoRow = WhoRow(ui);
		skillIcon = SkillIcon(ui);
		RegisterBuildings();
		if (ships != null) RegisterCombatParts(ships);
	}

	/// <summary>
	/// A ship: GameShip (GameAirShip when flying) with its body, hull collider on the "Hull" layer, gunners,
	/// the cannon points under "Cannons", the boss events (idle unless the ship is a boss), the camera target
	/// and the pathfinding obstacle.
	/// </summary>

	static GameObject Ship (string name, bool flying)
	{
		GameObject go = Scenes.Root(name);
		go.layer = LayerMask.NameToLayer("Hull");
		go.AddComponent<TNObject>();
		go.AddComponent<Rigidbody>().mass = 10f;
		GameShip gs = flying ? go.AddComponent<GameAirShip>() : go.AddComponent<GameShip>();

		BoxCollider hull = go.AddComponent<BoxCollider>();
		hull.center = new Vector3(0f, 0.5f, 0f);
		hull.size = new Vector3(1.6f, 1.2f, 4f);

		Model(go).name = "Renderers";
		gs.aimTarget = Scenes.Child(go, "Aim Target", new Vector3(0f, 1f, 0f)).transform;

		GunnerCrew crew = go.AddComponent<GunnerCrew>();
		GameObject cannons = Scenes.Child(go, "Cannons", Vector3.zero);
		crew.cannonRoot = cannons.transform;

		for (int i = 0; i < 4; ++i)
		{
			float side = (i < 2) ? -1f : 1f;
			GameObject c = Scenes.Child(cannons, "Cannon " + i, new Vector3(0.8f * side, 0.6f, (i % 2 == 0) ? -0.8f : 0.8f));
			c.transform.localRotation = Quaternion.Euler(0f, 90f * side, 0f);
		}

		go.AddComponent<AIBoss>();
		Scenes.Child(go, "Camera Target", Vector3.zero).AddComponent<ShipCameraTarget>();
		gs.obstacle = Scenes.Child(go, "Obstacle", Vector3.zero).AddComponent<PFObstacle>();

		if (flying)
		{
			((GameAirShip)gs).offset = Scenes.Child(go, "Offset", Vector3.zero).transform;
			gs.innateSkills = new string[] { "SkillAirShip" };
		}
		return go;
	}

	/// <summary>
	/// A town of the culture: GameTown (which makes its dock trigger) with its network object and its capture point.
	/// </summary>

	static GameObject Town (string culture)
	{
		GameObject go = Scenes.Root(culture + " Town");
		go.AddComponent<TNObject>();
		go.AddComponent<GameTown>();
		go.AddComponent<CapturableTown>();
		Model(go);
		return go;
	}

	/// <summary>
	/// A projectile on the "Projectile" layer: body, collider, the script and a placeholder model.
	/// </summary>

	static T Cannonball<T> (string path) where T : Projectile
	{
		GameObject go = Scenes.Root(path.Substring(8));
		go.layer = LayerMask.NameToLayer("Projectile");
		go.AddComponent<Rigidbody>();
		go.AddComponent<SphereCollider>().radius = 0.2f;
		T p = go.AddComponent<T>();
		p.mainRenderer = Model(go).GetComponent<Renderer>();
		Engine.RegisterPrefab(path, go);
		return p;
	}

	/// <summary>
	/// Placeholder art: a child with a renderer and its own material.
	/// </summary>

	static GameObject Model (GameObject parent)
	{
		GameObject go = Scenes.Child(parent, "Model", Vector3.zero);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		return go;
	}

	/// <summary>
	/// A visual effect: only a particle system.
	/// </summary>

	static GameObject Particles (string name)
	{
		GameObject go = Scenes.Root(name);
		go.AddComponent<ParticleSystem>();
		return go;
	}

	/// <summary>
	/// The unit's name tag and floating text, added under the HUD root.
	/// </summary>

	static GameObject UnitHud ()
	{
		GameObject go = Scenes.Root("Unit HUD");
		go.layer = LayerMask.NameToLayer("UI");
		go.AddComponent<UIWidget>();
		go.AddComponent<UIFollowTarget>();
		UIGameUnitHud hud = go.AddComponent<UIGameUnitHud>();
		hud.nameLabel = Scenes.Label(go, "Name", "");
		hud.healthLabel = Scenes.Label(go, "Health", "");
		hud.starLabel = Scenes.Label(go, "Stars", "");
		hud.country = Scenes.Child(go, "Country", Vector3.zero).AddComponent<UISprite>();
		hud.hudText = Scenes.Child(go, "HUD Text", Vector3.zero).AddComponent<HUDText>();
		return go;
	}

	/// <summary>
	/// The clickable HUD icon that follows a world object (UIClickableTarget): its sprite with a collider, on the UI layer.
	/// </summary>

	static GameObject ClickableTarget ()
	{
		GameObject go = Scenes.Root("Clickable Target");
		go.layer = LayerMask.NameToLayer("UI");
		UISprite icon = go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<UIFollowTarget>();
		go.AddComponent<UIClickableTarget>().icon = icon;
		return go;
	}

	/// <summary>
	/// The skill bar's icon template: the skill's sprite with a collider, its cooldown, and the key binding named
	/// after the skill (UISkillBar names both), with the key's caption.
	/// </summary>

	static public GameObject skillIcon;

	static GameObject SkillIcon (int layer)
	{
		GameObject go = Template("Skill Icon", layer);
		UISkillIcon si = go.AddComponent<UISkillIcon>();
		si.icon = go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>();
		si.cooldown = Scenes.Label(go, "Cooldown", "");
		go.AddComponent<UIGameKeyBinding>().caption = Scenes.Label(go, "Key", "");
		return go;
	}

	/// <summary>
	/// Make a scene-built object a template (registered under a private path, so it stays inactive as prefabs do).
	/// </summary>

	static public GameObject Template (GameObject go)
	{
		Engine.RegisterPrefab("Example/" + go.name, go);
		return go;
	}

	/// <summary>
	/// A template (registered under a private path so that it stays inactive, as prefabs do).
	/// </summary>

	static GameObject Template (string name, int layer)
	{
		GameObject go = Scenes.Root(name);
		go.layer = layer;
		Engine.RegisterPrefab("Example/" + name, go);
		return go;
	}

	/// <summary>
	/// The who list's row template (UIWhoListItem).
	/// </summary>

	static public GameObject whoRow;

	static GameObject WhoRow (int layer)
	{
		GameObject row = Template("Who Row", layer);
		UIWhoListItem item = row.AddComponent<UIWhoListItem>();
		item.index = Scenes.Label(row, "Index", "");
		item.playerName = Scenes.Label(row, "Name", "");
		item.playerName.gameObject.AddComponent<BoxCollider>();
		item.playerName.gameObject.AddComponent<UIPMonClick>().nameLabel = item.playerName;
		item.level = Scenes.Label(row, "Level", "");
		item.specialization = Scenes.Label(row, "Specialization", "");
		item.region = Scenes.Label(row, "Region", "");
		item.version = Scenes.Label(row, "Version", "");
		item.ping = Scenes.Label(row, "Ping", "");
		return row;
	}

	/// <summary>
	/// A guard tower of the strength: the building with its collider (an obstacle to paths), its gunners
	/// with a cannon on each side, the aim point and its capture point.
	/// </summary>

	static GameObject GuardTower (int strength)
	{
		GameObject go = Scenes.Root("Guard Tower S" + strength);
		go.AddComponent<TNObject>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		BoxCollider col = go.AddComponent<BoxCollider>();
		col.center = new Vector3(0f, 1.5f, 0f);
		col.size = new Vector3(2f, 3f, 2f);
		GuardTower gt = go.AddComponent<GuardTower>();
		gt.strength = strength;
		Model(go);
		gt.aimTarget = Scenes.Child(go, "Aim Target", new Vector3(0f, 2f, 0f)).transform;

		GunnerCrew crew = go.AddComponent<GunnerCrew>();
		GameObject cannons = Scenes.Child(go, "Cannons", Vector3.zero);
		crew.cannonRoot = cannons.transform;

		for (int i = 0; i < 4; ++i)
		{
			GameObject c = Scenes.Child(cannons, "Cannon " + i, new Vector3(0f, 2.5f, 0f));
			c.transform.localRotation = Quaternion.Euler(0f, 90f * i, 0f);
		}
		go.AddComponent<CapturableBuilding>();
		return go;
	}

	/// <summary>
	/// Structures the build skills create: guard towers of each strength (with gunners) and the lighthouse.
	/// </summary>

	static void RegisterBuildings ()
	{
		for (int i = 1; i <= 4; ++i) Engine.RegisterPrefab("Prefabs/Guard Tower S" + i, GuardTower(i));

		GameObject lh = Building("Lighthouse");
		lh.AddComponent<Lighthouse>();
		Engine.RegisterPrefab("Prefabs/Lighthouse", lh);
	}

	/// <summary>
	/// A building's body: network object, solid collider on the "Default" layer and a placeholder model.
	/// </summary>

	static GameObject Building (string name)
	{
		GameObject go = Scenes.Root(name);
		go.AddComponent<TNObject>();
		BoxCollider col = go.AddComponent<BoxCollider>();
		col.center = new Vector3(0f, 1f, 0f);
		col.size = new Vector3(2f, 2f, 2f);
		Model(go);
		return go;
	}

	/// <summary>
	/// Combat parts the code looks for: on each ship a turret (SkillStrike) and a fire breath at the bow
	/// (SkillFireBreath); the lantern effect's light; the explosive mine and the target dummy.
	/// </summary>

	static void RegisterCombatParts (DataNode ships)
	{
		foreach (DataNode ship in ships.children)
		{
			GameObject go = Resources.Load<GameObject>("Ships/" + ship.name);
			Turret turret = Scenes.Child(go, "Turret", new Vector3(0f, 1.2f, 1f)).AddComponent<Turret>();
			turret.gunBarrel = Scenes.Child(turret.gameObject, "Barrel", Vector3.zero).transform;
			turret.firingPoint = Scenes.Child(turret.gunBarrel.gameObject, "Firing Point", new Vector3(0f, 0f, 1f)).transform;

			ShipFireBreath breath = Scenes.Child(go, "Fire Breath", new Vector3(0f, 0.5f, 2f)).AddComponent<ShipFireBreath>();
			breath.particle = Scenes.Child(breath.gameObject, "Flames", Vector3.zero).AddComponent<ParticleSystem>();
			breath.fireCenter = Scenes.Child(breath.gameObject, "Fire Center", new Vector3(0f, 0f, 2f)).transform;
			breath.fireRadius = 2f;
			breath.mask = 1 | (1 << LayerMask.NameToLayer("Hull"));
		}

		GameObject lantern = Resources.Load<GameObject>("Effects/LanternEffect");
		lantern.GetComponent<LanternEffect>().lightSource = Scenes.Child(lantern, "Light", Vector3.zero).AddComponent<Light>();

		GameObject mine = Scenes.Root("Explosive Mine");
		mine.AddComponent<TNObject>();
		mine.AddComponent<Rigidbody>().isKinematic = true;
		SphereCollider trigger = mine.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 1f;
		mine.AddComponent<MeshRenderer>();
		mine.AddComponent<ExplosiveMine>().explosionPrefab = Resources.Load<GameObject>("Prefabs/Explosion - Medium Ship");
		Engine.RegisterPrefab("Prefabs/Explosive Mine", mine);

		GameObject dummy = Building("Target Dummy");
		dummy.AddComponent<Rigidbody>().isKinematic = true;
		dummy.AddComponent<TargetDummy>().aimTarget = Scenes.Child(dummy, "Aim Target", new Vector3(0f, 1f, 0f)).transform;
		Engine.RegisterPrefab("Prefabs/Target Dummy", dummy);
	}
}
