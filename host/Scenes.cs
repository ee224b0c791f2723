// The scenes, done in code as Unity's editor would: each builder creates its controller and the
// objects its public fields name (a GameObject named after the field), and makes the links a
// scene makes in the inspector. Art is not files here: sprites and textures are blank.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A builder runs on each load of its scene through the callback that scene() registers: links is
/// cleared first, the builder adds its objects, and then every component still in unwired is wired.
/// Builders call wire early only where they must reach a filled field before the builder ends.
/// </summary>
public static class Scenes {
	/// <summary>
	/// The shared component for each type in the scene being built; sharing a second one of the
	/// same type replaces the first, and the map is emptied when the next scene starts building.
	/// </summary>
	static readonly Dictionary<Type, Component> links = new Dictionary<Type, Component>();
	/// <summary>
	/// Every component that add makes, oldest first; wire itself adds the engine parts it creates,
	/// so the drain in scene() keeps going until those new parts are wired too.
	/// </summary>
	static readonly List<Component> unwired = new List<Component>();
	/// <summary>
	/// One Font given to each Text that add makes, including the Texts that wire creates.
	/// </summary>
	static readonly Font font = new Font();

	/// <summary>
	/// Each builder is handed to Engine.RegisterScene under the name that SceneManager.LoadScene
	/// uses, such as splash in Program.start.
	/// </summary>
	public static void register() {
		scene("splash", splash);
		scene("intro", intro);
		scene("title", title);
		scene("game", game);
		scene("transition", () => {
			var controller = add<TransitionSceneController>("TransitionSceneController");
			// wire fills no array field except Sprite[], so arrays of parts, such as these two
			// images and the stars of rateApp, are filled by hand.
			controller.images = new[] { add<Image>("image0"), add<Image>("image1") };
		});
		scene("loading", () => add<LoadingSceneController>("LoadingSceneController"));
		scene("dialog", () => add<DialogSceneController>("DialogSceneController"));
		scene("gameMiss", () => {
			var controller = add<GameMissSceneController>("GameMissSceneController");
			// Set before wire, which then skips the non-null field; wire makes coinBalloon and the
			// two buttons, and only after that can inside move them.
			controller.replayView = replayView();
			wire(controller);
			inside(controller.coinBalloon.gameObject, controller.playAd_btn, controller.coinBalloonBG_btn);
		});
		scene("stageClear", () => {
			shared<SpriteHolder>("sprites");
			var controller = add<StageClearSceneController>("StageClearSceneController");
			controller.replayView = replayView();
			wire(controller);
			inside(controller.clearTime, controller.clearTime_txt, controller.medal_iv);
		});
		scene("medalAchieved", () => {
			shared<SpriteHolder>("sprites");
			add<MedalAchievedSceneController>("MedalAchievedSceneController");
		});
		scene("coinIncrease", () => add<CoinIncreaseSceneController>("CoinIncreaseSceneController"));
		scene("noLife", () => {
			var controller = add<NoLifeSceneController>("NoLifeSceneController");
			wire(controller);
			inside(controller.noLife_window, controller.header_txt, controller.useCoin_btn, controller.buyCoin_btn, controller.coin500Price_txt,
				controller.buyEternalLife_btn, controller.eternalLifePrice_txt, controller.playAd_btn, controller.howToGetCoin_btn, controller.close_btn);
			inside(controller.howToGetCoin_window, controller.giftCoin_btn, controller.nextGiftCoinAt_txt, controller.closeHowToGetCoinWindow_btn);
			inside(controller.lifeIndicator_window, controller.life_txt, controller.eternal_icon);
		});
		scene("playAd", () => add<PlayAdSceneController>("PlayAdSceneController"));
		scene("ad", () => add<AdSceneController>("AdSceneController"));
		scene("rateApp", () => {
			var controller = add<RateAppSceneController>("RateAppSceneController");
			wire(controller);
			inside(controller.window, controller.header_txt, controller.later_btn, controller.ok_btn, controller.never_btn);
			controller.stars = new Image[5];
			for (int i = 0; i < controller.stars.Length; i++) {
				controller.stars[i] = add<Image>("star" + i, controller.window.transform);
			}
		});
		scene("gamePause", () => add<GamePauseSceneController>("GamePauseSceneController"));
		scene("shareRetryCount", () => {
			var controller = add<ShareRetryCountController>("ShareRetryCountController");
			wire(controller);
			inside(controller.window, controller.stage_txt, controller.retryCount_txt, controller.share_btn, controller.cancel_btn);
		});
		scene("everyplayShareGuide", () => add<EveryplayShareGuideSceneController>("EveryplayShareGuideSceneController"));
	}

	static void scene(string name, Action build) {
		Engine.RegisterScene(name, () => {
			links.Clear();
			build();
			// Links are made once every object of the scene is there, as a loaded scene has them.
			while (unwired.Count > 0) {
				var component = unwired[0];
				unwired.RemoveAt(0);
				wire(component);
			}
		});
	}

	static void splash() {
		add<SplashScreenController>("SplashScreenController");
		// The as cast gives null when the asset is missing or is not a TextAsset.
		add<LocalizedString>("LocalizedString").textData = Resources.Load("LocalizedStrings") as TextAsset;
		add<TimeAttackIndex>("TimeAttackIndex").textData = Resources.Load("TimeAttackIndex") as TextAsset;
	}

	static void intro() {
		var controller = add<IntroController>("IntroController");
		// Wired now rather than by the final pass, because label reads the buttons and the balloon
		// and would fail on a null field.
		wire(controller);
		label(controller.login_btn, "LOGIN_WITH_FACEBOOK");
		label(controller.notYet_btn, "NOT_YET");
		label(controller.balloon, "INTRO_MESSAGE");
	}

	static void title() {
		shared<SpriteHolder>("sprites");
		shared<MusicController>("musicController");
		var selector = shared<TitleStageSelector>("stageSelector");
		// Nine slots, slot1 to slot9, each holding stage_btn1 to stage_btn9 with a friend badge
		// that holds the count text, so hiding the badge hides the number.
		selector.buttonContainers = new TitleStageButtonContainer[9];
		for (int i = 0; i < 9; i++) {
			var container = selector.buttonContainers[i] = add<TitleStageButtonContainer>("slot" + (i + 1), selector.transform);
			container.button = add<TitleStageButton>("stage_btn" + (i + 1), container.transform);
			var button = container.button;
			// Put on the button's own object; wire, where it fills an engine-type field, would put
			// the component on a new child named after the field instead.
			button.button = button.gameObject.AddComponent<Button>();
			button.friendBadge = child(button.transform, "friendBadge");
			button.friendCount_txt = add<Text>("friendCount_txt", button.friendBadge.transform);
		}
		wire(selector);
		selector.comingSoon_txt.text = LocalizedString.getString("COMING_SOON");
		shared<SettingsCanvas>("settingsCanvas");
		var controller = add<TitleController>("TitleController");
		wire(controller);
		label(controller.settings_btn, "SETTINGS");
		// wire(controller) linked this to the SettingsCanvas shared just above; the explicit wire
		// that follows lets its slider, toggles and ok button be filled before they are labelled.
		var settings = controller.settingsCanvas;
		wire(settings);
		// A Slider's range starts as 0 to 1, so this cap lets the latency slider, which Program's
		// set command can move, reach 300.
		settings.latency_slider.maxValue = 300;
		label(settings.latency_slider, "SETTINGS_LATENCY");
		label(settings.jumpSound_toggle, "SETTINGS_JUMP_SOUND");
		label(settings.recordReplay_toggle, "SETTINGS_RECORD");
		label(settings.ok_btn, "OK");
	}

	static void game() {
		var camera = new GameObject("mainCamera");
		// The camera object has no parent and is not in unwired; the Camera is added outside add
		// and shared, so fields of type Camera link to it.
		shared<GameMainCamera>(camera).myCamera = share(camera.AddComponent<Camera>());
		shared<MusicController>("musicController");
		var player = shared<Player>("player");
		player.ball = add<Ball>("ball", player.transform);
		// Made outside add and child, so it sits at the root and neither it nor its SpriteRenderer
		// is wired.
		player.spotlight_gfx = new GameObject("spotlight_gfx");
		player.spotlight_gfx.AddComponent<SpriteRenderer>();
		player.spotlight_gfx.SetActive(false);

		var stage = shared<Stage>("stage");
		stage.brick_prefab = brick("brick_prefab").gameObject;
		Engine.MakePrefab(stage.brick_prefab);
		stage.line0 = line(stage, 0);
		stage.line1 = line(stage, 1);
		stage.line2 = line(stage, 2);
		stage.spectrumLine = add<SpectrumLine>("spectrumLine", stage.transform);
		stage.spectrumLine.gameObject.SetActive(false);

		var canvas = shared<GameCanvas>("gameCanvas");
		canvas.tutorial_img = add<Image>("tutorial_img", canvas.transform);
		canvas.tutorial_txt = add<Text>("tutorial_txt", canvas.tutorial_img.transform);
		canvas.tutorial_img.gameObject.SetActive(false);
		add<ProgressCanvas>("progressCanvas");
		var background = add<BackgroundCanvas>("backgroundCanvas");
		background.dark_image = add<RawImage>("dark_image", background.transform);
		background.dark_image.gameObject.SetActive(false);
		shared<SpriteHolder>("sprites");
		var opening = add<GameOpeningCanvas>("gameOpeningCanvas");
		opening.clearRatioView = add<ClearRatioView>("clearRatioView", opening.transform);

		var controller = shared<GameController>("GameController");
		controller.timeIndicator = add<GameTimeIndicator>("timeIndicator").gameObject;
		controller.timeBoard = add<TimeBoard>("timeBoard").gameObject;
		controller.brickForPreload = brick("brickForPreload");
		controller.coinCanvas = shared<CoinCanvas>("coinCanvas");
		controller.coinCanvas.gameObject.AddComponent<CanvasGroup>();
		wire(controller);
		// jump_btn is the GameObject that wire(controller) made; its listeners run in the order
		// added, so a tap reaches the controller, then the player, then the canvas.
		var jump = controller.jump_btn.AddComponent<Button>();
		jump.onClick.AddListener(controller.onScreenTap);
		jump.onClick.AddListener(player.jump);
		jump.onClick.AddListener(canvas.onTap);
		// The develop build's reload buttons; the second one sits in the first so they hide together.
		controller.reloadStageData_btn.onClick.AddListener(controller.reloadStage);
		add<Button>("reloadTkmStageData_btn", controller.reloadStageData_btn.transform).onClick.AddListener(controller.reloadTkmStage);
	}

	static Brick brick(string name) {
		var brick = add<Brick>(name);
		brick.barContainer = new GameObject("barContainer");
		brick.barContainer.transform.SetParent(brick.transform);
		brick.bar = new GameObject("bar");
		brick.bar.transform.SetParent(brick.barContainer.transform);
		brick.barRenderer = brick.bar.AddComponent<MeshRenderer>();
		brick.optionsContainer = new GameObject("optionsContainer");
		brick.optionsContainer.transform.SetParent(brick.transform);
		// A new balloon prefab at the root on each call, so brick_prefab and brickForPreload each
		// get their own.
		var balloon = add<StageFriendBalloon>("friendBalloon_prefab");
		wire(balloon);
		Engine.MakePrefab(balloon.gameObject);
		brick.friendBalloon_prefab = balloon.gameObject;
		brick.goal_particle = add<ParticleSystem>("goal_particle", brick.optionsContainer.transform);
		brick.stepParticle = add<SpriteSheetPlayer>("stepParticle", brick.optionsContainer.transform);
		brick.sideJumpArrow = child(brick.optionsContainer.transform, "sideJumpArrow");
		brick.bestScoreFlag = child(brick.optionsContainer.transform, "bestScoreFlag");
		brick.missPoint = child(brick.optionsContainer.transform, "missPoint");
		brick.coin = child(brick.optionsContainer.transform, "coin");
		// The parts that the brick switches on when it needs them.
		brick.goal_particle.gameObject.SetActive(false);
		brick.stepParticle.gameObject.SetActive(false);
		brick.sideJumpArrow.SetActive(false);
		brick.bestScoreFlag.SetActive(false);
		brick.missPoint.SetActive(false);
		brick.coin.SetActive(false);
		return brick;
	}

	static StageLine line(Stage stage, int number) {
		var line = add<StageLine>("line" + number, stage.transform);
		line.lineNumber = number;
		// The middle stage line (number 1) sits at z 0, number 0 one spacing ahead and number 2
		// one behind: for 2, (1 - 2) × baseSpacing gives -baseSpacing.
		line.transform.localPosition = new Vector3(0, 0, (1 - number) * Stage.baseSpacing);
		return line;
	}

	static ReplayView replayView() {
		var view = add<ReplayView>("replayView");
		view.crossFaderView = add<TextureCrossFader>("crossFaderView", view.transform);
		return view;
	}

	// A label inside a button or window, with its text from the localized strings.
	static void label(Component parent, string key) {
		label(parent.gameObject, key);
	}

	static void label(GameObject parent, string key) {
		// The child's name is the key in lower case, so LOGIN_WITH_FACEBOOK becomes
		// login_with_facebook, the name that Program's show prints.
		add<Text>(key.ToLower(), parent.transform).text = LocalizedString.getString(key);
	}

	// Moves parts into the window or balloon that holds them, so they hide with it as in the scene.
	static void inside(GameObject window, params Component[] parts) {
		foreach (var part in parts) {
			// SetParent keeps each part's world position, so a part stays where it was while
			// moving under the window.
			part.transform.SetParent(window.transform);
		}
	}

	/// <summary>
	/// A bare object that is not in unwired, so nothing wires it.
	/// </summary>
	static GameObject child(Transform parent, string name) {
		var obj = new GameObject(name);
		obj.transform.SetParent(parent);
		return obj;
	}

	/// <summary>
	/// A new object holding T; its fields are wired when the scene is complete.
	/// </summary>
	static T add<T>(string name, Transform parent = null) where T : Component {
		var obj = new GameObject(name);
		if (parent != null) {
			obj.transform.SetParent(parent);
		}
		return add<T>(obj);
	}

	static T add<T>(GameObject obj) where T : Component {
		return (T)add(obj, typeof(T));
	}

	static Component add(GameObject obj, Type type) {
		var component = obj.AddComponent(type);
		// Every Text, including those wire creates, gets the shared font before any text is set.
		if (component is Text text) {
			text.font = font;
		}
		unwired.Add(component);
		return component;
	}

	static Sprite blank() {
		// A 1×1 texture and rectangle with the pivot at the bottom-left corner.
		return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
	}

	/// <summary>
	/// Like add, and every field of type T in this scene links to this one.
	/// </summary>
	static T shared<T>(string name, Transform parent = null) where T : Component {
		return share(add<T>(name, parent));
	}

	static T shared<T>(GameObject obj) where T : Component {
		return share(add<T>(obj));
	}

	static T share<T>(T component) where T : Component {
		// Keyed by the static type T, not the runtime type, so a field whose declared type is a
		// base class of T is not linked.
		links[typeof(T)] = component;
		return component;
	}

	/// <summary>
	/// Fills each empty public field the inspector would show: a GameObject or an engine part gets
	/// a new child named after the field, a game type links to the scene's shared one, a sprite or
	/// texture gets a blank placeholder.
	/// </summary>
	static void wire(Component component) {
		foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			// Readonly fields (such as events made in their initializer), HideInInspector fields
			// and any field already set are skipped; a value-type field such as an int or float is
			// never null once boxed, so it is always skipped.
			if (field.IsInitOnly || field.IsDefined(typeof(HideInInspector)) || field.GetValue(component) != null) {
				continue;
			}
			var type = field.FieldType;
			object value = null;
			if (type == typeof(GameObject)) {
				value = child(component.transform, field.Name);
			} else if (type == typeof(Sprite)) {
				value = blank();
			} else if (type == typeof(Sprite[])) {
				value = new[] { blank(), blank(), blank(), blank() };
			} else if (links.TryGetValue(type, out var linked)) {
				value = linked;
			} else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly) {
				value = add(child(component.transform, field.Name), type);
			}
			if (value != null) {
				field.SetValue(component, value);
			}
		}
	}
}
