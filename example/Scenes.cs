using System;
using System.Reflection;
using UnityEngine;
using TNet;

/// <summary>
/// What the scenes held: the builders of level 0 (the menu), "2. WorldGen" (the world map) and "3. Procedural"
/// (a zone), the windows the code opens, and the menu's part that no script holds (Host).
/// Objects are built under inactive roots, wired, then activated, so Awake sees the wired fields.
/// </summary>

static public class Scenes
{
	const uint configUID = 1;
	const uint zoneUID = 2;
	const uint teamUID = 3;
	const uint chatUID = 4;

	/// <summary>
	/// Register the scenes (index = order) and the prefabs.
	/// </summary>

	static public void Register ()
	{
		Engine.RegisterScene("0", BuildMenu);
		Engine.RegisterScene("2. WorldGen", BuildWorldGen);
		Engine.RegisterScene("3. Procedural", BuildProcedural);
		Engine.RegisterScene("Test Ship", BuildTestShip);
		Prefabs.Register();
	}

	/// <summary>
	/// The menu's part before any way of connecting (J3, J4): name the player and load the character.
	/// </summary>

	static public void Name (string playerName)
	{
		TNManager.playerName = playerName;
		GamePlayer.Load(null);
	}

	/// <summary>
	/// The menu's part: name the player, load the character, then host a local server and connect (J3).
	/// </summary>

	static public void Host (string playerName)
	{
		Name(playerName);
		GlobalManager.instance.StartServer(false);
	}

	/// <summary>
	/// Another player's game on this machine (J4): a server on the open port, as StartServer(true) starts it,
	/// that this player does not join; the menu's lobby lists it.
	/// </summary>

	static public void OpenServer ()
	{
		TNServerInstance.Start(5127, 0, GlobalManager.serverFilePath, true);
	}

	/// <summary>
	/// Level 0: GlobalManager before GameConfig (which needs the network client), GameAudio and the menu UI.
	/// </summary>

	static public void BuildMenu ()
	{
		GameObject global = Root("Global Manager");
		global.AddComponent<GlobalManager>();

		GameObject config = Root("Game Config");
		config.AddComponent<TNObject>().uid = configUID;
		config.AddComponent<GameConfig>();

		GameObject audio = Root("Game Audio");
		audio.AddComponent<AudioSource>();
		GameAudio ga = audio.AddComponent<GameAudio>();
		foreach (FieldInfo f in typeof(GameAudio).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.FieldType == typeof(AudioClip)) f.SetValue(ga, Clip(f.Name));
			else if (f.FieldType == typeof(AudioClip[])) f.SetValue(ga, new AudioClip[] { Clip(f.Name) });
		}

		GameObject ui = BuildUI();
		Label(ui, "Version", "").gameObject.AddComponent<UIVersion>();

		// Mods window (shown when mods exist), the main menu, and the auto-connect panel
		UIModList mods = Child(ui, "Mods", Vector3.zero).AddComponent<UIModList>();
		mods.modMenu = Panel(ui, "Mod Menu");
		mods.grid = Child(mods.modMenu.gameObject, "Grid", Vector3.zero).AddComponent<UIGrid>();
		mods.closeButton = Button(mods.modMenu.gameObject, "Done", "Done");
		mods.mainMenu = Panel(ui, "Main Menu");
		Label(mods.mainMenu.gameObject, "Title", "Main Menu");
		mods.autoConnect = Panel(ui, "Auto Connect");
		Label(mods.autoConnect.gameObject, "Title", "Connecting...");
		mods.enableWhenDone = new GameObject[0];
		mods.rowPrefab = Prefabs.modRow;
		BuildMainMenu(mods.mainMenu.gameObject);

		global.SetActive(true);
		config.SetActive(true);
		audio.SetActive(true);
		ui.SetActive(true);
	}

	/// <summary>
	/// "2. WorldGen": the world map with one button per zone, and the play button.
	/// </summary>

	static public void BuildWorldGen ()
	{
		GameObject ui = BuildUI();
		UIPanel panel = Panel(ui, "World Map");
		panel.gameObject.SetActive(true);

		WorldMap(panel).acceptButton.GetComponent<UIPlayButton>().transitionPanel = Panel(ui, "Transition");
		EditButtons(panel.gameObject);
		WorldOptions(panel.gameObject);
		ui.SetActive(true);
	}

	/// <summary>
	/// "3. Procedural": the zone (GameZone, terrain generation, towns, teams), the player's creation,
	/// the follow camera and the HUD.
	/// </summary>

	static public void BuildProcedural ()
	{
		GameObject zone = Root("Game Zone");
		zone.AddComponent<TNObject>().uid = zoneUID;
		zone.AddComponent<GameZone>();

		GameObject team = Root("Team Manager");
		team.AddComponent<TNObject>().uid = teamUID;
		team.AddComponent<TeamManager>();

		// Terrain: its corner sits below the sea so that heights straddle the water level
		GameObject creator = Root("Zone Creator");
		GameObject tgo = Child(creator, "Terrain", new Vector3(-128f, -12f, -128f));
		tgo.layer = LayerMask.NameToLayer("Terrain");
		Terrain terrain = tgo.AddComponent<Terrain>();
		terrain.terrainData = new TerrainData();
		terrain.terrainData.heightmapResolution = 129;
		terrain.terrainData.size = new Vector3(256f, 30f, 256f);
		tgo.AddComponent<TerrainCollider>();

		CreateMaskedTerrain gen = Child(creator, "Generator", Vector3.zero).AddComponent<CreateMaskedTerrain>();
		gen.terrain = terrain;
		gen.islandMasks = new Texture2D[] { IslandMask(1), IslandMask(2) };
		gen.curve1 = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		gen.curve2 = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(1f, 1f));
		gen.control = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		gen.paintTerrain = Child(gen.gameObject, "Paint", Vector3.zero).AddComponent<PaintTerrain>();
		gen.placeTrees = Child(gen.gameObject, "Trees", Vector3.zero).AddComponent<PlaceTrees>();
		gen.placeShipWrecks = Child(gen.gameObject, "Wrecks", Vector3.zero).AddComponent<PlaceShipWrecks>();
		gen.placeAmbiance = Child(gen.gameObject, "Ambiance", Vector3.zero).AddComponent<PlaceAmbiance>();
		gen.placeAmbiance.prefabs = new GameObject[0];

		ZoneCreator zc = creator.AddComponent<ZoneCreator>();
		zc.generator = gen;
		zc.towns = creator.AddComponent<ProceduralTowns>();

		GameObject misc = Root("Zone Objects");
		Child(misc, "Create Player", Vector3.zero).AddComponent<CreatePlayer>();
		Child(misc, "Player Path", Vector3.zero).AddComponent<PlayerPath>();

		Child(misc, "References", Vector3.zero).AddComponent<References>().floatingLootPrefabs = new GameObject[] { Prefabs.loot };

		Drararix.GamePrefabs gp = Child(misc, "Game Prefabs", Vector3.zero).AddComponent<Drararix.GamePrefabs>();
		gp.cannonballSplash = Resources.Load<GameObject>("Prefabs/Splash - Medium");
		gp.hullMat = new PhysicMaterial();
		gp.noFrictionMat = new PhysicMaterial();

		// The follow camera: target follower, ship camera with its offset/slide/tilt chain, main camera
		GameObject follow = Root("Follow Player Ship");
		Drararix.FollowCameraTarget fct = follow.AddComponent<Drararix.FollowCameraTarget>();
		ShipCamera sc = Child(follow, "Ship Camera", Vector3.zero).AddComponent<ShipCamera>();
		sc.tiltTransform = Child(sc.gameObject, "Tilt", Vector3.zero).transform;
		sc.slideTransform = Child(sc.tiltTransform.gameObject, "Slide", Vector3.zero).transform;
		sc.offsetTransform = Child(sc.slideTransform.gameObject, "Offset", new Vector3(0f, 0f, -10f)).transform;
		GameObject cam = Child(sc.offsetTransform.gameObject, "Main Camera", new Vector3(0f, 12f, 0f));
		cam.tag = "MainCamera";
		cam.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
		Camera mainCam = cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		GameCamera gc = follow.AddComponent<GameCamera>();
		gc.followTarget = fct;
		gc.shipCamera = sc;

		GameObject ui = BuildUI();
		GameObject hud = Child(ui, "HUD", Vector3.zero);
		UIHudRoot hr = hud.AddComponent<UIHudRoot>();
		hr.gameCamera = mainCam;
		hr.uiCamera = ui.GetComponentInChildren<Camera>();

		// Minimap
		GameObject mapCam = Child(misc, "Map Camera", new Vector3(0f, 100f, 0f));
		mapCam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		Camera mc = mapCam.AddComponent<Camera>();
		mc.orthographic = true;
		mc.enabled = false;
		GameObject mapGo = Child(ui, "Map", Vector3.zero);
		mapGo.AddComponent<UITexture>().width = 256;
		mapGo.GetComponent<UITexture>().height = 256;
		mapGo.AddComponent<BoxCollider>();
		UIGameMap gm = mapGo.AddComponent<UIGameMap>();
		gm.mapRenderer = mc;
		gm.iconPrefab = Prefabs.mapIcon;

		// Quest log
		UIQuestLog ql = Child(ui, "Quest Log", Vector3.zero).AddComponent<UIQuestLog>();
		ql.container = Child(ql.gameObject, "Container", Vector3.zero).AddComponent<UIWidget>();
		ql.grid = Child(ql.container.gameObject, "Grid", Vector3.zero).AddComponent<UIGrid>();
		ql.prefab = Prefabs.questRow;

		// Zone control bar and its contest button
		UIZoneControl zct = Child(ui, "Zone Control", Vector3.zero).AddComponent<UIZoneControl>();
		zct.spriteName = "Bar";
		zct.spriteParent = Child(zct.gameObject, "Bars", Vector3.zero);
		zct.indicator = Child(zct.gameObject, "Indicator", Vector3.zero).AddComponent<UIWidget>();
		zct.indicator.width = 200;
		zct.indicator.height = 10;
		zct.indicatorTween = zct.indicator.gameObject.AddComponent<TweenAlpha>();
		zct.contestButton = Button(zct.gameObject, "Contest", null);
		zct.contestLabel = Label(zct.contestButton.gameObject, "Label", "");
		zct.contestTween = zct.contestButton.gameObject.AddComponent<TweenScale>();
		zct.label = Label(zct.gameObject, "Label", "");

		// Stats and speed
		GameObject stats = Child(ui, "Stats", Vector3.zero);
		UIPlayerStats ps = stats.AddComponent<UIPlayerStats>();
		ps.statName = Label(stats, "Names", "");
		ps.fullStat = Label(stats, "Full", "");
		ps.baseStat = Label(stats, "Base", "");
		ps.bonusStat = Label(stats, "Bonus", "");
		ps.resists = Label(stats, "Resists", "");
		Label(ui, "Speed", "").gameObject.AddComponent<UIPlayerSpeed>();
		TownWindow(ui);

		// Mouse steering and its option toggle
		GameObject mouse = Child(ui, "Mouse Control", Vector3.zero);
		mouse.AddComponent<MouseControl>().toggle = Child(mouse, "Toggle", Vector3.zero).AddComponent<UIToggle>();
		BuildInstanceAndObserver(ui);
		FastTravelWindow(ui);
		InventoryWindow(ui);

		zone.SetActive(true);
		team.SetActive(true);
		creator.SetActive(true);
		misc.SetActive(true);
		follow.SetActive(true);
		ui.SetActive(true);
		BuildHud(ui, mainCam);
	}

	/// <summary>
	/// The UI root of every scene (left inactive): event camera, game window with the menu, chat, status bar,
	/// loading screen, dialog, tooltip and pro tips.
	/// </summary>

	static public GameObject BuildUI ()
	{
		GameObject ui = Root("UI Root");
		ui.layer = LayerMask.NameToLayer("UI");
		ui.AddComponent<UIRoot>();
		GameObject cam = Child(ui, "Camera", Vector3.zero);
		cam.AddComponent<Camera>().orthographic = true;
		cam.AddComponent<UICamera>();

		// Escape menu
		UIGameWindow gw = Child(ui, "Game Window", Vector3.zero).AddComponent<UIGameWindow>();
		gw.menu = Panel(ui, "Menu");
		Button(gw.menu.gameObject, "Resume", "Resume").gameObject.AddComponent<UIWindowButton>();
		Button(gw.menu.gameObject, "Quit", "Quit").gameObject.AddComponent<UIQuitButton>();
		gw.popup = Child(ui, "Popup", Vector3.zero).AddComponent<UIPopupList>();
		// Closing the menu saves the player when a save is pending
		gw.menu.gameObject.AddComponent<UISavePlayerWhenClosed>();

		// Chat: the network side, then the window, which shows on the first message
		GameObject net = Child(ui, "Game Chat", Vector3.zero);
		net.AddComponent<TNObject>().uid = chatUID;
		net.AddComponent<GameChat>();
		UIGameChat chat = Child(ui, "Chat", Vector3.zero).AddComponent<UIGameChat>();
		chat.window = Child(chat.gameObject, "Chat Window", Vector3.zero).AddComponent<UIWidget>();
		chat.window.gameObject.SetActive(false);
		chat.input = Child(chat.window.gameObject, "Chat Input", Vector3.zero).AddComponent<UIInput>();
		chat.input.label = Label(chat.input.gameObject, "Label", "");
		chat.input.gameObject.AddComponent<BoxCollider>();
		EventDelegate.Add(chat.input.onSubmit, chat.OnSubmit);
		UIKeyBinding enter = chat.input.gameObject.AddComponent<UIKeyBinding>();
		enter.keyCode = KeyCode.Return;
		enter.action = UIKeyBinding.Action.Select;
		GameObject tab = Child(chat.window.gameObject, "Tab 1", Vector3.zero);
		tab.AddComponent<UIToggle>();
		UIChatFilterTab ft = tab.AddComponent<UIChatFilterTab>();
		ft.highlight = Child(tab, "Highlight", Vector3.zero).AddComponent<UISprite>();
		ft.textList = Child(chat.window.gameObject, "Text List", Vector3.zero).AddComponent<UITextList>();
		ft.textList.textLabel = ft.textList.gameObject.AddComponent<UILabel>();
		ChatTab2(chat, ft);
		gw.who = WhoList(ui);
		// The who list button: bound to the "Players" key (Tab by default), it shows everyone online
		EventDelegate.Set(WindowKeyButton(ui, "Players Button", null, "Players").onClick, gw.who.ShowWhoAll);

		UIStatusBar sb = Child(ui, "Status Bar", Vector3.zero).AddComponent<UIStatusBar>();
		sb.label = Label(sb.gameObject, "Label", "");

		UILoadingScreen ls = Child(ui, "Loading Screen", Vector3.zero).AddComponent<UILoadingScreen>();
		ls.content = Child(ls.gameObject, "Content", Vector3.zero);
		ls.label = Label(ls.content, "Label", "");
		ls.progressBar = Child(ls.content, "Progress", Vector3.zero).AddComponent<UIProgressBar>();

		UIDialogWindow dw = Child(ui, "Dialog", Vector3.zero).AddComponent<UIDialogWindow>();
		dw.window = Panel(dw.gameObject, "Dialog Window");
		GameObject dwin = dw.window.gameObject;
		dw.title = Label(dwin, "Title", "");
		dw.text = Label(dwin, "Text", "");
		dw.rewards = Label(dwin, "Rewards", "");
		dw.item = Child(dwin, "Item", Vector3.zero);
		dw.itemIcon = Child(dw.item, "Icon", Vector3.zero).AddComponent<UISprite>();
		dw.itemName = Label(dw.item, "Name", "");
		dw.yesButton = Button(dwin, "Yes", "Yes");
		dw.noButton = Button(dwin, "No", "No");

		UIGameTooltip tt = Child(ui, "Tooltip", Vector3.zero).AddComponent<UIGameTooltip>();
		GameObject bg = Child(tt.gameObject, "Background", Vector3.zero);
		tt.rect = bg.AddComponent<UIWidget>();
		tt.iconSprite = Child(bg, "Icon", Vector3.zero).AddComponent<UISprite>();
		tt.iconBG = Child(bg, "Icon Background", Vector3.zero).AddComponent<UISprite>();
		tt.titleLabel = Label(bg, "Title", "");
		tt.captionLabel = Label(bg, "Caption", "");
		tt.contentLabel = Label(bg, "Content", "");
		tt.contentBG = Child(bg, "Content Background", Vector3.zero).AddComponent<EnvelopContent>();
		tt.comparisonLabel = Label(bg, "Comparison", "");
		tt.comparisonBG = Child(bg, "Comparison Background", Vector3.zero).AddComponent<EnvelopContent>();

		UIProTip pt = Child(ui, "Pro Tip", Vector3.zero).AddComponent<UIProTip>();
		pt.label = Label(pt.gameObject, "Label", "");
		pt.sprite = Child(pt.gameObject, "Sprite", Vector3.zero).AddComponent<UISprite>();
		pt.closeButton = Button(pt.gameObject, "Close Tip", null);
		BuildSettings(ui, gw.menu);
		return ui;
	}

	/// <summary>
	/// The chat's second tab ("Tab 2") with its own text list, in one toggle group with the first.
	/// </summary>

	static void ChatTab2 (UIGameChat chat, UIChatFilterTab first)
	{
		chat.messageSound = Clip("message");

		GameObject tab = Child(chat.window.gameObject, "Tab 2", Vector3.zero);
		tab.AddComponent<BoxCollider>();
		tab.AddComponent<UIToggle>().group = 1;
		first.GetComponent<UIToggle>().group = 1;
		first.gameObject.AddComponent<BoxCollider>();
		UIChatFilterTab ft = tab.AddComponent<UIChatFilterTab>();
		ft.highlight = Child(tab, "Highlight", Vector3.zero).AddComponent<UISprite>();
		ft.textList = Child(chat.window.gameObject, "Text List 2", Vector3.zero).AddComponent<UITextList>();
		ft.textList.textLabel = ft.textList.gameObject.AddComponent<UILabel>();
	}

	/// <summary>
	/// The who list window (J34): a panel with a scroll view and a grid of rows (Prefabs.whoRow).
	/// </summary>

	static UIWhoList WhoList (GameObject ui)
	{
		UIPanel panel = Panel(ui, "Who List");
		UIWhoList who = panel.gameObject.AddComponent<UIWhoList>();
		who.scrollview = Child(panel.gameObject, "Scroll View", Vector3.zero).AddComponent<UIScrollView>();
		who.grid = Child(who.scrollview.gameObject, "Grid", Vector3.zero).AddComponent<UIGrid>();
		who.rowPrefab = Prefabs.whoRow;
		return who;
	}

	/// <summary>
	/// An inactive root object (activated by the builder once wired).
	/// </summary>

	static public GameObject Root (string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A child at the local position, on its parent's layer.
	/// </summary>

	static public GameObject Child (GameObject parent, string name, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		go.layer = parent.layer;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = pos;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}

	/// <summary>
	/// A label with the text.
	/// </summary>

	static public UILabel Label (GameObject parent, string name, string text)
	{
		UILabel lbl = Child(parent, name, Vector3.zero).AddComponent<UILabel>();
		lbl.text = text;
		return lbl;
	}

	/// <summary>
	/// A clickable button (sprite, collider, UIButton), with a label when text is given.
	/// </summary>

	static public UIButton Button (GameObject parent, string name, string text)
	{
		GameObject go = Child(parent, name, Vector3.zero);
		go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>();
		UIButton btn = go.AddComponent<UIButton>();
		if (text != null) Label(go, "Label", text);
		return btn;
	}

	/// <summary>
	/// A window panel, hidden until UIWindow shows it.
	/// </summary>

	static public UIPanel Panel (GameObject parent, string name)
	{
		GameObject go = Child(parent, name, Vector3.zero);
		UIPanel p = go.AddComponent<UIPanel>();
		go.SetActive(false);
		return p;
	}

	/// <summary>
	/// A silent placeholder sound.
	/// </summary>

	static public AudioClip Clip (string name)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		return clip;
	}

	/// <summary>
	/// Placeholder island mask: a few round islands in each channel, clear of the map's edges.
	/// </summary>

	static Texture2D IslandMask (int seed)
	{
		const int size = 52;
		Texture2D tex = new Texture2D(size, size);
		Color[] cols = new Color[size * size];
		System.Random rand = new System.Random(seed);

		for (int c = 0; c < 4; ++c)
		{
			for (int n = 0; n < 2; ++n)
			{
				float cx = size * (0.3f + 0.4f * (float)rand.NextDouble());
				float cy = size * (0.3f + 0.4f * (float)rand.NextDouble());
				float r = size * (0.12f + 0.08f * (float)rand.NextDouble());

				for (int y = 0; y < size; ++y)
				{
					for (int x = 0; x < size; ++x)
					{
						float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
						float v = Mathf.Clamp01(1.5f - d / r);
						int i = y * size + x;
						cols[i][c] = Mathf.Max(cols[i][c], v);
					}
				}
			}
		}
		tex.SetPixels(cols);
		return tex;
	}

	/// <summary>
	/// Settings of every scene (J35-J37, J40): graphics quality, the options window opened from the menu
	/// (graphics slider and popup, resolution, music and sound), the key-bound map button and its window,
	/// and the screenshot tools (a root of their own, as hiding the UI root must not disable them).
	/// </summary>

	static public void BuildSettings (GameObject ui, UIPanel menu)
	{
		ui.AddComponent<GraphicsQuality>();

		UIPanel opt = Panel(ui, "Options");
		UIWindowButton ob = Button(menu.gameObject, "Options", "Options").gameObject.AddComponent<UIWindowButton>();
		ob.action = UIWindowButton.Action.Show;
		ob.window = opt;
		GameObject og = opt.gameObject;

		Label(og, "Graphics", "Graphics");
		Child(og, "Graphics Level", Vector3.zero).AddComponent<UISlider>().gameObject.AddComponent<UIGraphicsLevel>();
		Child(og, "Graphics Quality", Vector3.zero).AddComponent<UIPopupList>().gameObject.AddComponent<UIGraphicsSelection>();
		RequireGraphicsLevel rgl = Child(og, "Detail", Vector3.zero).AddComponent<RequireGraphicsLevel>();
		rgl.target = Label(rgl.gameObject, "High Detail", "High detail").gameObject;

		UIResolutionSelection rs = Child(og, "Resolution", Vector3.zero).AddComponent<UIResolutionSelection>();
		rs.resolutionList = Child(rs.gameObject, "Resolution List", Vector3.zero).AddComponent<UIPopupList>();
		rs.fullScreenToggle = Child(rs.gameObject, "Full Screen", Vector3.zero).AddComponent<UIToggle>();
		UILabel rl = Label(rs.resolutionList.gameObject, "Label", "");
		EventDelegate.Add(rs.resolutionList.onChange, delegate () { rl.text = UIPopupList.current.value; });
		EventDelegate.Add(Button(rs.gameObject, "Apply", "Apply").onClick, rs.Save);

		Label(og, "Music", "Music");
		Child(og, "Music Volume", Vector3.zero).AddComponent<UISlider>().gameObject.AddComponent<UIMusicVolume>();
		Label(og, "Sound", "Sound");
		UISlider snd = Child(og, "Sound Volume", Vector3.zero).AddComponent<UISlider>();
		snd.value = NGUITools.soundVolume;
		EventDelegate.Add(snd.onChange, delegate () { NGUITools.soundVolume = UIProgressBar.current.value; });

		// The map button: bound to the "Map" key (M by default), right-click to rebind
		UIPanel map = Panel(ui, "Map Window");
		Label(map.gameObject, "Title", "Map");
		WindowKeyButton(ui, "Map Button", map, "Map");

		GameObject tools = Root("Screenshot Tools");
		tools.AddComponent<UIScreenshotTools>();
		tools.SetActive(true);
	}

	/// <summary>
	/// The zone's HUD and visuals (J36-J41), added once the zone is active: the full map in the map window,
	/// XP, gold and reputation, the challenge-level banner, music, image effects on the main camera, the sun,
	/// a cloud, a flock of birds, wind haze and a wind trail.
	/// </summary>

	static public void BuildHud (GameObject ui, Camera mainCam)
	{
		GameObject hud = Child(ui, "Zone HUD", Vector3.zero);
		hud.SetActive(false);

		// Full map: labels, tooltips and clickable icons
		GameObject win = ui.transform.Find("Map Window").gameObject;
		GameObject fm = Child(win, "Full Map", Vector3.zero);
		UITexture tex = fm.AddComponent<UITexture>();
		tex.width = 512;
		tex.height = 512;
		fm.AddComponent<BoxCollider>();
		UIGameMap gm = fm.AddComponent<UIGameMap>();
		gm.mapRenderer = GameObject.Find("Map Camera").GetComponent<Camera>();
		gm.tooltips = true;
		gm.atlas = Child(fm, "Atlas", Vector3.zero).AddComponent<UIAtlas>();
		gm.labelFont = Child(fm, "Font", Vector3.zero).AddComponent<UIFont>();
		GameObject icon = Root("Full Map Icon");
		icon.layer = ui.layer;
		icon.AddComponent<UISprite>();
		icon.AddComponent<UIGameMapIcon>();
		gm.iconPrefab = Prefabs.Template(icon);

		// Player panels
		UIPlayerXP xp = Label(hud, "XP", "").gameObject.AddComponent<UIPlayerXP>();
		xp.slider = Child(hud, "XP Bar", Vector3.zero).AddComponent<UISlider>();
		Label(hud, "Gold", "").gameObject.AddComponent<UIPlayerResource>().resourceName = "gold";
		UIReputation rep = Child(hud, "Reputation", Vector3.zero).AddComponent<UIReputation>();
		rep.slider = Child(rep.gameObject, "Bar", Vector3.zero).AddComponent<UISlider>();
		rep.label = Label(rep.gameObject, "Label", "");

		// Challenge-level banner: one badge per range
		UIChallengeLevel cl = Child(hud, "Challenge Level", Vector3.zero).AddComponent<UIChallengeLevel>();
		cl.container = Child(cl.gameObject, "Container", Vector3.zero).AddComponent<UIWidget>();
		GameObject cg = cl.container.gameObject;
		cl.header = Label(cg, "Header", "");
		cl.ch0 = Badge(cg, "Easy");
		cl.ch1 = Badge(cg, "Normal");
		cl.ch3 = Badge(cg, "Hard");
		cl.ch9 = Badge(cg, "Heroic");
		cl.ch13 = Badge(cg, "Legendary");

		// Skill bar: an icon per skill of the player's ship, named after the skill, clicked or fired by its key
		UISkillBar bar = Child(hud, "Skill Bar", Vector3.zero).AddComponent<UISkillBar>();
		bar.grid = Child(bar.gameObject, "Grid", Vector3.zero).AddComponent<UIGrid>();
		bar.iconPrefab = Prefabs.skillIcon;
		hud.SetActive(true);

		GameObject music = Root("Music");
		GameMusic gmu = music.AddComponent<GameMusic>();
		gmu.normal = new AudioClip[] { Clip("Normal 1"), Clip("Normal 2") };
		gmu.combat = new AudioClip[] { Clip("Combat 1") };
		music.SetActive(true);

		mainCam.gameObject.AddComponent<Bloom>();
		mainCam.gameObject.AddComponent<FOWImageEffect>();
		mainCam.gameObject.AddComponent<GameBloom>();

		// Visuals: the sun's day animation and light, a cloud and its shadow, birds, wind haze and trail
		GameObject sun = Root("Sun");
		sun.AddComponent<TNObject>().uid = 41;
		AnimationClip day = new AnimationClip();
		day.name = "Day";
		day.length = 1f;
		sun.AddComponent<Animation>().AddClip(day, "Day");
		sun.AddComponent<Light>();
		sun.AddComponent<GameSun>();
		sun.SetActive(true);

		GameObject cloud = Root("Cloud");
		GameCloud gcl = cloud.AddComponent<GameCloud>();
		gcl.upper = Child(cloud, "Upper", new Vector3(0f, 20f, 0f)).transform;
		gcl.upper.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		gcl.lower = Child(cloud, "Lower", Vector3.zero).transform;
		cloud.SetActive(true);

		GameObject bird = Root("Bird");
		FlockChild fc = bird.AddComponent<FlockChild>();
		fc.animation = bird.AddComponent<Animation>();
		AnimationClip fly = new AnimationClip();
		fly.name = "Fly";
		fly.length = 1f;
		fc.animation.AddClip(fly, "Fly");
		fc.clips = new string[] { "Fly" };
		fc.renderer = bird.AddComponent<MeshRenderer>();
		GameObject birds = Root("Birds");
		Flock flock = birds.AddComponent<Flock>();
		flock.type = Flock.Type.Bird;
		flock._childPrefab = Prefabs.Template(bird);
		flock._childAmount = 20;
		birds.SetActive(true);

		GameObject haze = Root("Wind Haze");
		haze.AddComponent<ParticleSystem>();
		haze.AddComponent<WindHaze>();
		Child(haze, "Trail", Vector3.zero).AddComponent<WindTrail>();
		haze.SetActive(true);
	}

	/// <summary>
	/// An inactive challenge badge with its name.
	/// </summary>

	static GameObject Badge (GameObject parent, string name)
	{
		GameObject go = Child(parent, name, Vector3.zero);
		Label(go, "Label", name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The menu's part of joining a server (J4): name the player, load the character, then connect to the address.
	/// </summary>

	static public void Join (string playerName, string address)
	{
		Name(playerName);
		GlobalManager.instance.ConnectTo(address);
	}

	/// <summary>
	/// The main menu's buttons: host alone ("Host"), join the address typed into "Address", and the list of
	/// servers from the lobby (rows are UIServerListEntry), each as the player the menu named.
	/// </summary>

	static void BuildMainMenu (GameObject menu)
	{
		EventDelegate.Set(Button(menu, "Host", "Host").onClick, delegate () { Host(TNManager.playerName); });
		UIInput addr = Child(menu, "Address", Vector3.zero).AddComponent<UIInput>();
		addr.label = Label(addr.gameObject, "Label", "");
		addr.gameObject.AddComponent<BoxCollider>();
		// The input is emptied once submitted, so that it starts empty the next time
		EventDelegate.Set(addr.onSubmit, delegate () { string a = addr.value; addr.value = ""; Join(TNManager.playerName, a); });

		GameObject servers = Child(menu, "Servers", Vector3.zero);
		servers.SetActive(false);
		UIServerList list = servers.AddComponent<UIServerList>();
		list.client = servers.AddComponent<TNLobbyClient>();
		list.grid = Child(servers, "Grid", Vector3.zero).AddComponent<UIGrid>();
		list.noServersLabel = Label(servers, "No Servers", "");
		list.background = Child(servers, "Background", Vector3.zero);
		list.background.AddComponent<UIWidget>();

		GameObject row = Root("Server");
		row.layer = menu.layer;
		row.AddComponent<BoxCollider>();
		row.AddComponent<UIKeyNavigation>();
		UIServerListEntry ent = row.AddComponent<UIServerListEntry>();
		ent.players = Label(row, "Players", "");
		ent.serverName = Label(row, "Name", "");
		ent.country = Child(row, "Country", Vector3.zero).AddComponent<UISprite>();
		ent.tash = Child(row, "Tash", Vector3.zero).AddComponent<UISprite>();
		Engine.RegisterPrefab("Example/Server", row);
		list.prefab = row;
		servers.SetActive(true);
	}

	/// <summary>
	/// The town window the game window opens on docking (J26): trade rows, ship rows (UIShipItem)
	/// and quest rows (UIQuestListing); the rows are cloned from templates. Also the town founding window.
	/// </summary>

	static void TownWindow (GameObject ui)
	{
		UIPanel panel = Panel(ui, "Town");
		GameObject win = panel.gameObject;
		UITown town = win.AddComponent<UITown>();
		town.title = Label(win, "Town Name", "");
		town.info = Label(win, "Town Info", "");
		town.vaultCount = Label(win, "Vault Count", "");
		town.tradeGrid = Child(win, "Trade", Vector3.zero).AddComponent<UIGrid>();
		town.shipGrid = Child(win, "Ships", Vector3.zero).AddComponent<UIGrid>();
		town.questGrid = Child(win, "Quests", Vector3.zero).AddComponent<UIGrid>();

		GameObject trade = Root("Trade Row");
		trade.layer = ui.layer;
		Label(trade, "Good", "");
		Button(trade, "Trade", "");
		Engine.RegisterPrefab("Example/Trade Row", trade);
		town.tradePrefab = trade;

		GameObject ship = Root("Ship Row");
		ship.layer = ui.layer;
		UIShipItem si = ship.AddComponent<UIShipItem>();
		si.nameLabel = Label(ship, "Name", "");
		si.statsLabel0 = Label(ship, "Stat Values", "");
		si.statsLabel1 = Label(ship, "Stat Names", "");
		si.textLabel = Label(ship, "Text", "");
		si.infoLabel = Label(ship, "Info", "");
		si.priceLabel = Label(ship, "Price", "");
		si.cargoLabel = Label(ship, "Cargo", "");
		si.buyButton = Button(ship, "Buy", "Buy");
		si.chooseButton = Button(ship, "Choose", "Choose");
		Engine.RegisterPrefab("Example/Ship Row", ship);
		town.shipPrefab = ship;

		GameObject quest = Root("Quest Offer");
		quest.layer = ui.layer;
		quest.AddComponent<BoxCollider>();
		UIQuestListing ql = quest.AddComponent<UIQuestListing>();
		ql.summaryLabel = Label(quest, "Summary", "");
		ql.bonusLabel = Label(quest, "Bonus", "");
		ql.iconSprite = Child(quest, "Icon", Vector3.zero).AddComponent<UISprite>();
		Engine.RegisterPrefab("Example/Quest Offer", quest);
		town.questPrefab = quest;

		ui.GetComponentInChildren<UIGameWindow>(true).town = town;

		// The window that founds a town on the spot SkillBuildTown picked (J21): the town's name and the Build button
		UIPanel found = Panel(ui, "Create Town");
		UICreateTown ct = found.gameObject.AddComponent<UICreateTown>();
		ct.nameInput = Child(found.gameObject, "New Town Name", Vector3.zero).AddComponent<UIInput>();
		ct.nameInput.label = Label(ct.nameInput.gameObject, "Label", "");
		ct.nameInput.gameObject.AddComponent<BoxCollider>();
		ct.buildButton = Button(found.gameObject, "Build", "Build");
		ui.GetComponentInChildren<UIGameWindow>(true).createTown = ct;
	}

	/// <summary>
	/// The zone's private instance button and dialog (J11), and the observer panel shown while observing or dead.
	/// </summary>

	static void BuildInstanceAndObserver (GameObject ui)
	{
		UIInstanceButton ib = Button(ui, "Instance", "Instance").gameObject.AddComponent<UIInstanceButton>();
		ib.dialog = Panel(ui, "Instance Dialog");
		UIInstanceDialog id = ib.dialog.gameObject.AddComponent<UIInstanceDialog>();
		id.popup = Child(ib.dialog.gameObject, "Instance Type", Vector3.zero).AddComponent<UIPopupList>();
		id.text = Label(ib.dialog.gameObject, "Info", "");
		id.acceptButton = Button(ib.dialog.gameObject, "Accept", "Accept");

		UIObserver obs = Child(ui, "Observer", Vector3.zero).AddComponent<UIObserver>();
		obs.root = Child(obs.gameObject, "Observer Panel", Vector3.zero);
		obs.root.SetActive(false);
		obs.popup = Child(obs.root, "Observe", Vector3.zero).AddComponent<UIPopupList>();
		obs.label = Label(obs.root, "Watching", "");
		obs.envelop = obs.root.AddComponent<EnvelopContent>();
		obs.leaveButton = Button(obs.root, "Leave", "Leave");
	}

	/// <summary>
	/// The world map's edit buttons (J31): what a click on a zone does (UIEditWorldMap.stage).
	/// </summary>

	static void EditButtons (GameObject parent)
	{
		string[] names = { "Choose Zone", "Block Zones", "Place Factions" };
		for (int i = 0; i < names.Length; ++i)
			Button(parent, names[i], names[i]).gameObject.AddComponent<UIEditWorldMap>().value = i;
	}

	/// <summary>
	/// The zone's fast travel window (J6): the world map and its play button, toggled by its button or the
	/// "Fast Travel" key (T by default).
	/// </summary>

	static void FastTravelWindow (GameObject ui)
	{
		UIPanel panel = Panel(ui, "Fast Travel");
		WorldMap(panel);
		WindowKeyButton(ui, "Fast Travel Button", panel, "Fast Travel");
	}

	/// <summary>
	/// The zone's inventory window (J27), toggled by its button or the "Inventory" key (I by default): item slots
	/// (UIItemSlot) for the equipment types, the cargo holds of the largest ship, the inventory and the vault.
	/// </summary>

	static void InventoryWindow (GameObject ui)
	{
		UIPanel panel = Panel(ui, "Inventory Window");
		GameObject win = panel.gameObject;
		int cargo = 0;
		foreach (DataNode ship in GameConfig.ships.children) cargo = Mathf.Max(cargo, ship.GetChild<int>("cargo", 2));

		Slots(win, "Equipment", UIItemSlot.Container.Equipment, new string[] { "Hull", "Sails", "Cannons", "Ammo", "Crew",
			"Captain", "Specialist", "Special", "Tool", "Flag", "Symbol", "Paint0", "Paint1", "Dye0", "Dye1" });
		Slots(win, "Cargo", UIItemSlot.Container.Equipment, SlotNames("Cargo", cargo));
		Slots(win, "Inventory", UIItemSlot.Container.Inventory, SlotNames("", 25));
		Slots(win, "Vault", UIItemSlot.Container.Vault, SlotNames("", 120));

		ui.GetComponentInChildren<UIGameWindow>(true).inventory = win;
		WindowKeyButton(ui, "Inventory Button", panel, "Inventory");
	}

	/// <summary>
	/// A titled group of item slots of the container, each named after its slot, with an icon and the item's name.
	/// </summary>

	static void Slots (GameObject win, string title, UIItemSlot.Container container, string[] names)
	{
		GameObject group = Child(win, title, Vector3.zero);
		Label(group, "Title", title);

		foreach (string name in names)
		{
			GameObject go = Child(group, name, Vector3.zero);
			go.AddComponent<BoxCollider>();
			UIItemSlot slot = go.AddComponent<UIItemSlot>();
			slot.container = container;
			slot.slotName = name;
			slot.icon = Child(go, "Icon", Vector3.zero).AddComponent<UISprite>();
			slot.label = Label(go, "Name", "");
		}
	}

	/// <summary>
	/// Slot names as MyPlayer numbers them: the prefix and 0 to count - 1.
	/// </summary>

	static string[] SlotNames (string prefix, int count)
	{
		string[] names = new string[count];
		for (int i = 0; i < count; ++i) names[i] = prefix + i;
		return names;
	}

	/// <summary>
	/// The world map on the panel: its labels and sounds, the zone button it clones and the play button.
	/// </summary>

	static UIWorldMap WorldMap (UIPanel panel)
	{
		UIWorldMap map = panel.gameObject.AddComponent<UIWorldMap>();
		map.regionTitle = Label(panel.gameObject, "Region Title", "");
		map.regionInfo = Label(panel.gameObject, "Region Info", "");
		map.factionTitle = Label(panel.gameObject, "Faction Title", "");
		map.factionInfo = Label(panel.gameObject, "Faction Info", "");
		map.clickSound = Clip("click");
		map.errorSound = Clip("error");
		map.zonePrefab = Prefabs.zoneButton;
		map.acceptButton = Button(panel.gameObject, "Play", "Play").gameObject;
		map.acceptButton.AddComponent<UIPlayButton>();
		return map;
	}

	/// <summary>
	/// A button that opens and closes the window (none: its onClick acts), bound to the key binding of that name
	/// (right-click to rebind).
	/// </summary>

	static UIButton WindowKeyButton (GameObject ui, string name, UIPanel window, string binding)
	{
		UIButton b = Button(ui, name, null);
		UIWindowButton wb = b.gameObject.AddComponent<UIWindowButton>();
		wb.action = UIWindowButton.Action.Toggle;
		wb.window = window;
		UIGameKeyBinding kb = b.gameObject.AddComponent<UIGameKeyBinding>();
		kb.regularBinding = binding;
		kb.caption = Label(b.gameObject, "Key", "");
		return b;
	}

	/// <summary>
	/// The world options on the world map (J5), for the host or an admin: each control starts at the saved option
	/// and calls its GameConfig setter, which saves it and publishes the options (SyncOptions).
	/// </summary>

	static void WorldOptions (GameObject parent)
	{
		GameObject win = Child(parent, "World Options", Vector3.zero);
		OptionToggle(win, "Player Ships", Steam.GetInt("Player Ships", 1) == 1, delegate (bool v) { GameConfig.allowPlayerShips = v; });
		OptionToggle(win, "Cap Stats", GameConfig.capPlayerStats, delegate (bool v) { GameConfig.capPlayerStats = v; });
		OptionToggle(win, "Always at War", GameConfig.alwaysAtWar, delegate (bool v) { GameConfig.alwaysAtWar = v; });
		OptionSlider(win, "Challenge", GameConfig.challengeScale, delegate (float v) { GameConfig.challengeScale = v; });
		OptionSlider(win, "Damage", GameConfig.damageScale, delegate (float v) { GameConfig.damageScale = v; });
		OptionSlider(win, "Pirate Presence", GameConfig.piratePresence, delegate (float v) { GameConfig.piratePresence = v; });

		// Which side applies damage
		UIPopupList app = Child(win, "Damage Application", Vector3.zero).AddComponent<UIPopupList>();
		foreach (string s in Enum.GetNames(typeof(GameConfig.DamageApplication))) app.AddItem(s);
		app.value = GameConfig.damageApplication.ToString();
		Label(app.gameObject, "Label", "Damage Application");
		EventDelegate.Add(app.onChange, delegate () { GameConfig.damageApplication = (GameConfig.DamageApplication)Enum.Parse(typeof(GameConfig.DamageApplication), app.value); });
	}

	/// <summary>
	/// A labelled toggle of a world option, set to its value, that calls the setter when clicked.
	/// </summary>

	static void OptionToggle (GameObject parent, string name, bool value, Action<bool> setter)
	{
		UIToggle tg = Child(parent, name, Vector3.zero).AddComponent<UIToggle>();
		tg.gameObject.AddComponent<BoxCollider>();
		Label(tg.gameObject, "Label", name);
		tg.value = value;
		EventDelegate.Add(tg.onChange, delegate () { setter(tg.value); });
	}

	/// <summary>
	/// A labelled slider of a world option, set to its value, that calls the setter when dragged.
	/// </summary>

	static void OptionSlider (GameObject parent, string name, float value, Action<float> setter)
	{
		UISlider sl = Child(parent, name, Vector3.zero).AddComponent<UISlider>();
		Label(sl.gameObject, "Label", name);
		sl.value = value;
		EventDelegate.Add(sl.onChange, delegate () { setter(sl.value); });
	}

	/// <summary>
	/// "Test Ship": the offline scene TestShip was made for (J13, J14), built instead of hosting: one airship that
	/// TestShip drives from the movement keys (Space flies, F fires its fire breath skill), the camera's target, whose
	/// speed the label shows.
	/// </summary>

	static public void BuildTestShip ()
	{
		GameObject ship = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Ships/Zeppelin"), Vector3.zero, Quaternion.identity);
		ship.name = "Zeppelin";
		ship.AddComponent<TestShip>();
		ship.AddComponent<SkillFireBreath>();
		ship.SetActive(true);
		ShipCameraTarget.target = ship.GetComponent<GameShip>();

		GameObject ui = Root("UI Root");
		ui.layer = LayerMask.NameToLayer("UI");
		ui.AddComponent<UIRoot>();
		Label(ui, "Speed", "").gameObject.AddComponent<UIPlayerSpeed>();
		ui.SetActive(true);
	}
}
