using System.Linq;
using UnityEngine;
using TNet;
using Xunit;

/// <summary>
/// Settings and HUD (J35-J42), through the example's scenes: key bindings, graphics, resolution, volumes,
/// map, name tags and panels, pro tips and banners, visuals, and the town production grid.
/// </summary>

public class SettingsTests
{
	/// <summary>
	/// Hold the key for one frame, then release it.
	/// </summary>

	static void Press (KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// Open the panel of that name (a window of the UI root) and return it.
	/// </summary>

	static GameObject Open (string name)
	{
		UIPanel p = Object.FindObjectsOfType<UIRoot>()[0].GetComponentsInChildren<UIPanel>(true).First(x => x.name == name);
		UIWindow.Show(p);
		Engine.Step();
		return p.gameObject;
	}

	// J35: defaults seeded, rebound from the right-click popup, cleared with Escape, saved and restored.
	[Fact]
	public void KeyBindingRebindClearSaveRestore ()
	{
		GameFixture.EnterZone();
		GameObject btn = GameObject.Find("Map Button");
		UIGameKeyBinding kb = btn.GetComponent<UIGameKeyBinding>();
		DataNode keys = TNManager.playerDataNode.GetChild("Keybindings");
		Assert.Equal("M", keys.GetChild<string>("Map"));
		Assert.Equal("R", keys.GetChild<string>("SkillRepair"));
		Assert.True(GameFixture.RunUntil(() => kb.keyCode == KeyCode.M, 1f));
		Press(KeyCode.M);
		Assert.NotNull(GameObject.Find("Map Window"));

		UICamera.Click(btn, true);
		UIGameWindow.popupList.value = UIGameWindow.popupList.items[0];
		Engine.Step();
		Press(KeyCode.N);
		Assert.Equal("N", TNManager.playerDataNode.GetChild("Keybindings").GetChild<string>("Map"));
		Assert.Equal("N", kb.caption.text);
		Assert.True(MyPlayer.saveNeeded);
		GameFixture.RunUntil(() => false, 0.2f);
		Press(KeyCode.N);
		Assert.Null(GameObject.Find("Map Window"));

		// Saved, then restored by loading the character again
		MyPlayer.Save(false);
		TNManager.playerDataNode.GetChild("Keybindings").SetChild("Map", "X");
		GamePlayer.Load(null);
		Assert.Equal("N", TNManager.playerDataNode.GetChild("Keybindings").GetChild<string>("Map"));

		kb.Rebind();
		Engine.Step();
		Press(KeyCode.Escape);
		Assert.Null(TNManager.playerDataNode.GetChild("Keybindings").GetChild("Map"));
		Assert.Equal(KeyCode.None, kb.keyCode);
		Assert.Equal("", kb.caption.text);
	}

	// J36: the slider and the popup set the level, saved, and the listeners follow; resolutions listed and saved.
	[Fact]
	public void GraphicsLevelAndResolution ()
	{
		GameFixture.EnterZone();
		PlayerPrefs.SetInt("Shadows", 1);
		GraphicsQuality.level = 0f;
		GameObject opt = Open("Options");
		UISlider slider = GameObject.Find("Graphics Level").GetComponent<UISlider>();
		Bloom bloom = Camera.main.GetComponent<Bloom>();
		Flock flock = Object.FindObjectOfType<Flock>();
		Assert.True(GameFixture.RunUntil(() => flock.transform.childCount == 20, 5f));
		flock.transform.position = MyPlayer.ship.position;

		slider.value = 1f;
		GameFixture.RunUntil(() => false, 0.5f);
		Assert.Equal(1f, PlayerPrefs.GetFloat("Graphics"));
		Assert.NotNull(GameObject.Find("High Detail"));
		Assert.True(bloom.enabled && Camera.main.hdr && Camera.main.GetComponent<FOWImageEffect>().enabled);
		Assert.Equal(20, flock.GetComponentsInChildren<FlockChild>().Count(c => c.renderer.enabled));
		Assert.Equal(LightShadows.Hard, Object.FindObjectOfType<GameSun>().GetComponent<Light>().shadows);

		UIPopupList popup = GameObject.Find("Graphics Quality").GetComponent<UIPopupList>();
		popup.value = "Graphics75";
		GameFixture.RunUntil(() => false, 0.5f);
		Assert.Equal(0.25f, GraphicsQuality.level);
		Assert.Null(GameObject.Find("High Detail"));
		Assert.False(bloom.enabled || Camera.main.hdr);
		Assert.Equal(5, flock.GetComponentsInChildren<FlockChild>().Count(c => c.renderer.enabled));

		// Resolutions of 1280x720 and more at the top rate; Apply saves and sets the chosen one
		UIResolutionSelection rs = opt.GetComponentInChildren<UIResolutionSelection>();
		Assert.Equal(new string[] { "1280 x 720", "1920 x 1080" }, rs.resolutionList.items.ToArray());
		rs.resolutionList.value = "1920 x 1080";
		rs.fullScreenToggle.value = true;
		UICamera.Click(GameObject.Find("Apply"));
		Assert.Equal(1080, Screen.height);
		Assert.Equal(1920, PlayerPrefs.GetInt("Screen Width"));
		Assert.Equal(1, PlayerPrefs.GetInt("FullScreen"));
		Screen.SetResolution(1280, 720, false);
	}

	// J37: the volume sliders set and save the music and sound volumes; the music follows normal, combat and special.
	[Fact]
	public void MusicAndSoundVolume ()
	{
		GameFixture.EnterZone();
		Open("Options");
		GameObject.Find("Music Volume").GetComponent<UISlider>().value = 0.8f;
		GameObject.Find("Sound Volume").GetComponent<UISlider>().value = 0.5f;
		Assert.Equal(0.8f, PlayerPrefs.GetFloat("Music"));
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("Sound"));
		Assert.Equal(0.5f, NGUITools.soundVolume);

		GameMusic music = Object.FindObjectOfType<GameMusic>();
		System.Func<string, bool> playing = (clip) => music.GetComponents<AudioSource>().Any(a => a.isPlaying && a.clip != null &&
			a.clip.name.StartsWith(clip) && Mathf.Abs(a.volume - 0.8f) < 0.01f);
		Assert.True(GameFixture.RunUntil(() => playing("Normal"), 5f));
		Assert.True(GameFixture.RunUntil(() => { MyPlayer.ship.enemiesNearby = true; return playing("Combat"); }, 5f));
		Assert.True(GameFixture.RunUntil(() => { MyPlayer.ship.enemiesNearby = false; return playing("Normal"); }, 10f));

		GameMusic.special = new AudioClip();
		GameMusic.special.name = "Special";
		bool special = GameFixture.RunUntil(() => playing("Special"), 5f);
		GameMusic.special = null;
		Assert.True(special);
	}

	// J38: one icon per visible unit in faction colour, labels and "You"; a click sets the target (ring) or, ashore, the respawn town.
	[Fact]
	public void MapIconsLabelsAndClicks ()
	{
		GameFixture.EnterZone();
		GameShip ship = MyPlayer.ship;
		GameTown.Create("Towns/Nordic", ship.position + new Vector3(20f, 0f, 0f), 0f, new Vector3[0], ship.factionID, "Test Quay", 3, null);
		UIGameMap map = Open("Map Window").GetComponentInChildren<UIGameMap>();
		System.Func<UIGameMapIcon[]> icons = () => map.GetComponentsInChildren<UIGameMapIcon>();
		Assert.True(GameFixture.RunUntil(() => icons().Length > 1, 2f));
		Assert.Equal(GameUnit.list.size, icons().Length);
		UIGameMapIcon mine = icons().Single(x => x.unit == ship);
		Assert.Equal("You", mine.label.text);
		Assert.Equal(Color.Lerp(GameConfig.GetFactionColor(ship.factionID), Color.white, 0.5f), mine.sprite.color);
		UIGameMapIcon town = icons().First(x => x.unit is GameTown && MyPlayer.GetReaction(x.unit) != GameConfig.Reaction.Hostile);
		Assert.Equal(town.unit.name, town.label.text);
		Color tc = GameConfig.GetFactionColor(town.unit.factionID);
		Assert.Equal(new Color(tc.r * 0.65f, tc.g * 0.65f, tc.b * 0.65f, tc.a), town.sprite.color);

		// At sea: the popup sets the target, which gets the ring
		UICamera.Click(town.gameObject);
		UIGameWindow.popupList.value = Localization.Get("Set Target");
		Assert.Equal(town.unit, MyPlayer.target);
		Assert.True(GameFixture.RunUntil(() => town.transform.Find("Selection") != null, 1f));

		// Ashore (no active ship): the click chooses the respawn town
		ship.isActive = false;
		MyPlayer.respawnTown = null;
		UICamera.Click(town.gameObject);
		Assert.Equal(town.unit, MyPlayer.respawnTown);
		Assert.Null(MyPlayer.target);
	}

	// J39: the ship's name tag (name, 20-dot health bar) shows on hover and on damage; tooltip, stats, XP, gold, reputation.
	[Fact]
	public void NameTagTooltipAndPanels ()
	{
		GameFixture.EnterZone();
		GameShip ship = MyPlayer.ship;
		UIGameUnitHud hud = null;
		Assert.True(GameFixture.RunUntil(() => (hud = Object.FindObjectsOfType<UIGameUnitHud>().FirstOrDefault(h => h.unit == ship)) != null && hud.nameLabel.text == ship.name, 2f));
		GameFixture.RunUntil(() => false, 4f);
		UICamera.Hover(ship.gameObject);
		Assert.True(GameFixture.RunUntil(() => hud.nameLabel.alpha == 1f && hud.GetComponent<UIWidget>().alpha > 0.9f, 2f));
		UICamera.Hover(null);
		ship.health = 0.5f;
		Assert.True(GameFixture.RunUntil(() => hud.healthLabel.alpha == 1f, 3f));
		Assert.Equal("..........[333333]..........", hud.healthLabel.text.Substring(8));

		UICamera.Hover(GameObject.Find("Gold"));
		Assert.True(UIGameTooltip.isVisible);
		Assert.Equal(Localization.Get("gold"), Object.FindObjectOfType<UIGameTooltip>().titleLabel.text);
		Assert.StartsWith("(G) ", GameObject.Find("Gold").GetComponent<UILabel>().text);
		Assert.StartsWith("(XP) ", GameObject.Find("XP").GetComponent<UILabel>().text);
		Assert.NotEqual("", GameObject.Find("Stats").GetComponent<UIPlayerStats>().fullStat.text);

		GameTown.Create("Towns/Nordic", ship.position + new Vector3(20f, 0f, 0f), 0f, new Vector3[0], ship.factionID, "Test Quay", 3, null);
		Assert.True(GameFixture.RunUntil(() => (ship.dockedTown = GameTown.Find("Test Quay")) != null, 1f));
		GameObject rep = GameObject.Find("Reputation");
		rep.SetActive(false);
		rep.SetActive(true);
		Assert.Equal(Localization.Format("Rep with", Localization.Get("Fac" + ship.factionID), Localization.Get("Rep" + MyPlayer.GetReputationRank(ship.factionID)),
			MyPlayer.GetReputation(ship.factionID)), rep.GetComponent<UIReputation>().label.text);
	}

	// J40: pro tip shown until closed, challenge banner after loading, Left Alt + Z hides the UI, status bar, dialog.
	[Fact]
	public void ProTipBannerScreenshotStatusDialog ()
	{
		GameFixture.EnterZone();
		UIChallengeLevel banner = Object.FindObjectOfType<UIChallengeLevel>();
		Assert.True(GameFixture.RunUntil(() => banner.container.alpha == 1f, 4f));
		Assert.Equal(Localization.Format("Challenge Level", GameZone.challengeLevel * 3), banner.header.text);
		Assert.Single(new GameObject[] { banner.ch0, banner.ch1, banner.ch3, banner.ch9, banner.ch13 }, g => g.activeSelf);
		Assert.True(GameFixture.RunUntil(() => !banner.gameObject.activeSelf, 10f));

		// Tips show only up to challenge level 2, until closed once
		UIProTip tip = Object.FindObjectOfType<UIProTip>();
		GameZone.challengeLevel = 3;
		UIProTip.Show(40);
		GameFixture.RunUntil(() => false, 0.5f);
		Assert.Equal(0f, tip.label.alpha);
		GameZone.challengeLevel = 2;
		UIProTip.Show(40);
		Assert.True(GameFixture.RunUntil(() => tip.label.alpha == 1f, 1f));
		Assert.Equal(Localization.Get("ProTip40"), tip.label.text);
		UICamera.Click(GameObject.Find("Close Tip"));
		Assert.True(GameFixture.RunUntil(() => tip.label.alpha == 0f, 1f));
		Assert.Equal(1, PlayerPrefs.GetInt("ProTip40"));
		UIProTip.Show(40);
		GameFixture.RunUntil(() => false, 0.5f);
		Assert.Equal(0f, tip.label.alpha);

		GameObject root = UIRoot.list[0].gameObject;
		Engine.SetKey(KeyCode.LeftAlt, true);
		Press(KeyCode.Z);
		Assert.False(root.activeSelf);
		Press(KeyCode.Z);
		Engine.SetKey(KeyCode.LeftAlt, false);
		Assert.True(root.activeSelf);

		UIStatusBar.Show("Hello", 1f);
		Assert.Contains("Hello", UILabel.GetVisibleTexts());
		Assert.True(GameFixture.RunUntil(() => !UILabel.GetVisibleTexts().Contains("Hello"), 3f));

		int answer = 0;
		UIDialogWindow.Show("Title", "Sure?", delegate () { answer = 1; }, delegate () { answer = 2; });
		Assert.True(UIDialogWindow.isVisible);
		UICamera.Click(GameObject.Find("No"));
		Assert.Equal(2, answer);
		Assert.False(UIDialogWindow.isVisible);
	}

	// J41: the day follows the server clock; the cloud drifts with the wind; birds fly; haze and trail follow the wind.
	[Fact]
	public void DayCloudsFlocksAndWind ()
	{
		GameFixture.EnterZone();
		GraphicsQuality.level = 1f;
		Flock flock = Object.FindObjectOfType<Flock>();
		flock.transform.position = MyPlayer.ship.position;
		Assert.True(GameFixture.RunUntil(() => flock.transform.childCount == 20, 5f));
		GameFixture.RunUntil(() => false, 0.5f);
		Vector3 bird = flock.transform.GetChild(0).position;
		Transform cloud = Object.FindObjectOfType<GameCloud>().transform;
		// The cloud starts where the camera looks, so that it drifts without wrapping around the view
		cloud.position = new Vector3(MyPlayer.ship.position.x, cloud.position.y, MyPlayer.ship.position.z);
		Vector3 from = cloud.position;
		float day = GameSun.time;
		long start = TNManager.serverTime;

		GameFixture.RunUntil(() => false, 1f);
		float elapsed = (TNManager.serverTime - start) * 0.001f;
		Assert.Equal(day + elapsed / 120f, GameSun.time, 0.001);
		Assert.Equal(GameSun.time < 0.23f || GameSun.time > 0.93f, GameSun.isNightTime);
		Vector3 drift = cloud.position - from;
		Assert.Equal(0f, Vector3.Distance(drift, GameWind.direction * (GameWind.strength * 4f * elapsed)), 0.05);
		Assert.NotEqual(bird, flock.transform.GetChild(0).position);

		// A bird added at runtime with no clips starts too: Start rolls it by up to 25 degrees
		FlockChild extra = new GameObject("Extra Bird").AddComponent<FlockChild>();
		extra.flock = flock;
		extra.animation = extra.gameObject.AddComponent<Animation>();
		extra.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		Engine.Step();
		Assert.InRange(Mathf.DeltaAngle(0f, extra.transform.eulerAngles.z), -25f, 25f);

		Transform trail = GameObject.Find("Trail").transform;
		Assert.Equal(0f, Vector3.Angle(trail.forward, GameWind.direction), 0.05);
		ParticleSystem haze = GameObject.Find("Wind Haze").GetComponent<ParticleSystem>();
		haze.Emit(3);
		Vector3 p0 = haze.transform.position;
		Engine.Step();
		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[3];
		haze.GetParticles(parts);
		Assert.Equal(0f, Vector3.Distance(parts[0].position - p0, GameWind.direction * (GameWind.strength * 4f * Time.deltaTime)), 0.001);
		Assert.Equal(-GameWind.strength * 4f * haze.startLifetime * 0.5f, haze.transform.localPosition.z, 0.001);
	}

	// J42: the editor's resource grid read from the config's town production rows; a short row stops the read.
	[Fact]
	public void TownProductionGrid ()
	{
		GameFixture.Boot();
		DataNode grid = GameConfig.data.GetChild("Town Production");
		EditorOnly.GameResourceEditor editor = new GameObject("Editor").AddComponent<EditorOnly.GameResourceEditor>();
		EditorOnly.TownResources.Load(grid, ref editor.resources);
		Assert.Equal(grid.children.size, editor.resources.Length);
		EditorOnly.TownResources first = editor.resources[0];
		Assert.True(first.granite && first.lumber && first.gems && first.spices && first.leather);
		Assert.False(first.iron || first.snakeskins || first.fish);
		Assert.True(editor.resources[5].snakeskins);

		DataNode bad = new DataNode("Town Production");
		bad.AddChild("xx-----x----x----x-----");
		bad.AddChild("xx");
		bad.AddChild("-xx-----x----x----x----");
		EditorOnly.TownResources.Load(bad, ref editor.resources);
		Assert.Equal(3, editor.resources.Length);
		Assert.NotNull(editor.resources[0]);
		Assert.Null(editor.resources[2]);
	}

	// Key binding rules: a missing group is seeded again alone; a bad stored name reads as no key; the controller
	// scheme reads the controller entry; while listening, a left click is not bound.
	[Fact]
	public void KeyBindingRules ()
	{
		GameFixture.Boot();
		DataNode keys = TNManager.playerDataNode.GetChild("Keybindings");
		UIGameKeyBinding kb = GameObject.Find("Map Button").GetComponent<UIGameKeyBinding>();
		keys.SetChild("SkillRepair", "P");
		keys.RemoveChild("Map");
		keys.RemoveChild("Players");
		kb.UpdateKeyBindings();
		Engine.Step();
		Assert.Equal("M", keys.GetChild<string>("Map"));
		Assert.Equal("Tab", keys.GetChild<string>("Players"));
		Assert.Equal("P", keys.GetChild<string>("SkillRepair"));

		keys.SetChild("Map", "Nope");
		kb.UpdateKeyBindings();
		Engine.Step();
		Assert.Equal(KeyCode.None, kb.keyCode);
		Assert.Equal("", kb.caption.text);

		UIGameKeyBinding skill = new GameObject("Skill").AddComponent<UIGameKeyBinding>();
		skill.bindingName = "SkillRepair";
		UICamera.currentScheme = UICamera.ControlScheme.Controller;
		KeyCode pad = skill.savedKeyBinding;
		UICamera.currentScheme = UICamera.ControlScheme.Mouse;
		Assert.Equal(KeyCode.JoystickButton0, pad);
		Assert.Equal(KeyCode.P, skill.savedKeyBinding);

		kb.Rebind();
		Engine.Step();
		Press(KeyCode.Mouse0);
		Assert.Equal("Nope", keys.GetChild<string>("Map"));
		Press(KeyCode.K);
		Assert.Equal("K", keys.GetChild<string>("Map"));
	}

	// Graphics rules: the level is clamped; RequireGraphicsLevel toggles children, inverse or not, and wraps a childless object.
	[Fact]
	public void GraphicsRules ()
	{
		GameFixture.Boot();
		GraphicsQuality.level = 2f;
		Assert.Equal(1f, GraphicsQuality.level);

		GameObject parent = new GameObject("Props");
		GameObject low = new GameObject("Low");
		low.transform.parent = parent.transform;
		RequireGraphicsLevel inv = low.AddComponent<RequireGraphicsLevel>();
		inv.inverse = true;
		GameObject lowKid = new GameObject("Low Kid");
		lowKid.transform.parent = low.transform;
		GameObject lone = new GameObject("Lone");
		lone.transform.parent = parent.transform;
		lone.AddComponent<RequireGraphicsLevel>();
		GameFixture.RunUntil(() => false, 0.1f);
		Assert.NotEqual(parent.transform, lone.transform.parent);
		Assert.True(lone.activeSelf);
		Assert.False(lowKid.activeSelf);

		GraphicsQuality.level = 0.25f;
		Assert.False(lone.activeSelf);
		Assert.True(lowKid.activeSelf);
		Assert.True(low.activeSelf);
	}

	// Map and name tag rules: units off the map get no icon, a destroyed unit's icon goes; stars and kill marks.
	[Fact]
	public void MapAndNameTagRules ()
	{
		GameFixture.EnterZone();
		GameShip ship = MyPlayer.ship;
		GameTown.Create("Towns/Nordic", ship.position + new Vector3(20f, 0f, 0f), 0f, new Vector3[0], ship.factionID, "Near", 3, null);
		GameTown.Create("Towns/Nordic", new Vector3(5000f, 0f, 0f), 0f, new Vector3[0], ship.factionID, "Far", 3, null);
		UIGameMap map = Open("Map Window").GetComponentInChildren<UIGameMap>();
		System.Func<string, bool> has = (n) => map.GetComponentsInChildren<UIGameMapIcon>().Any(x => x.unit != null && x.unit.name == n);
		Assert.True(GameFixture.RunUntil(() => has("Near"), 2f));
		Assert.False(has("Far"));
		Object.Destroy(GameTown.Find("Near").gameObject);
		Assert.True(GameFixture.RunUntil(() => !has("Near"), 2f));

		UIGameUnitHud hud = Object.FindObjectsOfType<UIGameUnitHud>().First(h => h.unit == ship);
		ship.killCount = 3;
		Engine.Step();
		Assert.Equal("***", hud.starLabel.text);
		ship.killCount = 6;
		Engine.Step();
		Assert.Equal("(SK)", hud.starLabel.text);
	}
}
