// The host's scene builders: the scene files and prefabs are engine assets that are not in the repository, so each
// scene's root objects are made here with the game's real components and blank placeholders for art and prefabs.
// Components are named by class, as a scene file names its scripts: one that is not in the build is reported
// missing and left out, and the rest of the scene still loads.
using System;
using System.Linq;
using UnityEngine;
using USM = UnityEngine.SceneManagement.SceneManager;

namespace GameHost
{
	public static class Scenes
	{
		/// <summary>The most worlds a map scene is made for ("LevelSelect1".."LevelSelect9").</summary>
		public const int Worlds = 9;

		public static void Register(string[] args)
		{
			USM.RegisterBuilder("LoaderScene", LoaderScene);
			USM.RegisterBuilder("MainScene", MainScene);
			USM.RegisterBuilder("WelcomeScreen", WelcomeScreen);
			for (int w = 1; w <= Worlds; w++) { int world = w; USM.RegisterBuilder("LevelSelect" + w, () => MapScene.Build(world)); }
			USM.RegisterBuilder("GameScreen", GameScreen.Build);
			USM.RegisterBuilder("AssetBundleLoaderScene", AssetBundleLoaderScene);
			USM.RegisterBuilder("HalloweenAdvent", HalloweenAdvent);
			OldEngine.Register();
		}

		/// <summary>Starts the game's server stand-in and loads the first scene: LoaderScene, or with the argument
		/// "oldengine" [LEVEL] the older engine's standalone scene on that level with the virtual player.</summary>
		public static void LoadFirst(string[] args)
		{
			// The game's own platform: app files come from the package's assets (Assets/StreamingAssets here), user
			// files go to the persistent data folder.
			Application.platform = RuntimePlatform.Android;
			Server.Start();
			int old = Array.FindIndex(args, a => a.Equals("oldengine", StringComparison.OrdinalIgnoreCase));
			if (old >= 0) OldEngine.Start(old + 1 < args.Length ? args[old + 1] : null);
			else USM.LoadScene("LoaderScene");
		}

		/// <summary>A scene's root "Camera": a pixel-unit orthographic tk2d camera at the screen's bottom-left, tagged as
		/// the main camera, with the scene's BaseScene class.</summary>
		public static GameObject Camera(string sceneClass)
		{
			var go = P.Obj("Camera");
			go.tag = "MainCamera";
			var cam = go.AddComponent<Camera>();
			cam.orthographic = true;
			cam.nearClipPlane = -1000f; cam.farClipPlane = 1000f;
			go.AddComponent<tk2dCamera>();
			if (sceneClass != null) P.Add(go, sceneClass);
			return go;
		}

		/// <summary>A scene's PopupInSceneManager with its popup prefabs (the game screen's option popup differs).</summary>
		public static Component PopupManager(bool inGame)
		{
			var go = P.Obj("PopupInSceneManager");
			var pm = P.Add(go, "PopupInSceneManager");
			using (Engine.PrefabScope())
			{
				P.Set(pm, "popupShadowPrefab", Popups.Shadow());
				P.Set(pm, "popupPrefabs", Popups.For(inGame));
			}
			return pm;
		}

		// ---------------- LoaderScene: the first scene; shows the splash, then loads MainScene ----------------
		static void LoaderScene()
		{
			var cam = Camera("LoaderScene");
			var loader = cam.GetComponent(P.T("LoaderScene"));
			using (Engine.PrefabScope())
			{
				var splash = P.Obj("SplashScreen");
				splash.AddSprite();
				P.Add(splash, "ExpandBG");
				P.Animator(splash, new RuntimeAnimatorController { name = "Splash" }.AddTransition("Play", "Play"));
				var logo = P.Obj("LogoLoader");
				P.Add(logo, "ExpandBG");
				P.Obj("Hourglass", logo).AddSprite();
				P.Set(loader, "splashScreenImagePrefab", splash.transform);
				P.Set(loader, "miniLoaderPrefab", logo.transform);
			}
		}

		// ---------------- MainScene: loaded additively, never unloaded; the managers and the title ----------------
		static void MainScene()
		{
			var cam = Camera("BaseScene");
			Title(cam);

			var sm = P.Add(P.Obj("SceneManager"), "SceneManager");
			P.Set(sm, "currentScene", cam);
			using (Engine.PrefabScope())
			{
				P.Set(sm, "miniLoaderPrefab", MiniLoader("MiniLoader", "JungleMiniLoader"));
				var cloud = MiniLoader("MiniLoaderWorldTransition", "JungleMiniLoader_Cloud");
				var jc = cloud.GetComponent(P.T("JungleMiniLoader_Cloud"));
				if (jc != null)
				{
					P.Set(jc, "cloudTint", Enumerable.Range(0, Worlds + 1).Select(i => Color.white).ToArray());
					P.Set(jc, "tintDuration", 0.5f);
				}
				P.Set(sm, "miniLoaderWorldTransitionPerfab", cloud);
			}

			PopupManager(false);

			var audio = P.Add(P.Obj("AudioManager"), "AudioManager");
			var bgm = P.T("BGM");
			if (audio != null && bgm != null) P.Set(audio, "bgm", new AudioClip[Enum.GetValues(bgm).Cast<object>().Max(v => Convert.ToInt32(v)) + 1]);
			P.Fill(audio, 0);

			foreach (var manager in new[] { "SpriteManager", "BoosterManager", "SceneBundleManager", "Localization", "GoldStoreManager", "VideoAdsController", "TutorialManager" })
			{
				var holder = P.Obj(manager);
				// The video ads go through the Supersonic mediation, on the controller's object.
				if (manager == "VideoAdsController") P.Fill(P.Add(holder, "SupersonicManager"), 0);
				var c = P.Add(holder, manager);
				// The game's fonts are art: one blank font stands for all, at size 1.
				if (manager == "Localization") { P.Set(c, "fontList", new[] { new Font { name = "Default", material = new Material((Shader)null) { name = "Default" } } }); P.Set(c, "fontSizeMultipliers", new[] { 1f }); }
				if (manager == "TutorialManager") using (Engine.PrefabScope()) P.Set(c, "TutorialAnimationSpritePrefabs", Enum.GetNames(P.T("TutorialAnimSpriteType")).Select(TutorialPanel).ToArray());
				P.Fill(c, 0);
			}

			Effects();

			var hud = P.Obj("HUDFPS");
			hud.AddComponent<GUIText>();
			P.Add(hud, "HUDFPS");

			DebugCanvas();

			// Main is made last, so that the managers above have set their instances when its start-up runs.
			var main = P.Obj("Main");
			var ga = main.AddComponent<GoogleAnalyticsV3>();
			P.Set(P.Add(main, "Main"), "GoogleAnalytics", ga);
		}

		/// <summary>The development build's debug canvas (uGUI, screen pixels): its toggle in the top-right corner opens
		/// the panel, whose groups are shown by the scene they are named after: the map's (hearts, gold, level unlocks
		/// with the level's number typed into the input field) and the game screen's (win with one to three stars, lose).</summary>
		static void DebugCanvas()
		{
			var go = P.Obj("DebugCanvas");
			Func<Transform, string, float, float, float, float, GameObject> ui = (parent, name, x, y, w, h) =>
			{
				var e = new GameObject(name, typeof(RectTransform));
				e.transform.SetParent(parent, false);
				e.transform.localPosition = new Vector3(x, y, 0);
				((RectTransform)e.transform).sizeDelta = new Vector2(w, h);
				return e;
			};
			var dc = P.Add(go, "DebugCanvas");
			P.Set(dc, "toggleButton", ui(go.transform, "ToggleButton", 640, 1265, 160, 30).AddComponent<UnityEngine.UI.Button>());
			var panel = ui(go.transform, "DebugPanel", 360, 640, 720, 1280);
			P.Set(dc, "debugPanel", panel);
			var map = ui(panel.transform, "LevelSelect", 0, 0, 720, 1280).transform;
			var game = ui(panel.transform, "GameScreen", 0, 0, 720, 1280).transform;
			string[] mapButtons = { "clearCache", "loseHeart", "getHeart", "gold", "unlockAll", "unlock" }, gameButtons = { "win1", "win2", "win3", "lose" };
			for (int i = 0; i < mapButtons.Length; i++) P.Set(dc, mapButtons[i], ui(map, mapButtons[i], 0, 450 - 110 * i, 300, 90).AddComponent<UnityEngine.UI.Button>());
			P.Set(dc, "unlockInput", ui(map, "unlockInput", 0, 450 - 110 * mapButtons.Length, 300, 90).AddComponent<UnityEngine.UI.InputField>());
			for (int i = 0; i < gameButtons.Length; i++) P.Set(dc, gameButtons[i], ui(game, gameButtons[i], 0, 450 - 110 * i, 300, 90).AddComponent<UnityEngine.UI.Button>());
		}

		/// <summary>A mini loader prefab: the class's Animator (IsReady, then layer 2 "Destroy" after IsFinishLoading)
		/// and its "Hourglass"; the cloud variant's sprites are named "Cloud" for tinting.</summary>
		static Transform MiniLoader(string name, string cls)
		{
			var go = P.Obj(name);
			P.Obj("Cloud1", go).AddSprite();
			P.Obj("Cloud2", go).AddSprite();
			P.Add(go, cls);
			P.Set(go.GetComponent(P.T("JungleMiniLoader")), "DelayTime", 0.3f);
			return go.transform;
		}

		/// <summary>The title: the Play, Login, Settings and Policy buttons and the sliding option buttons, under the
		/// scene camera so that they go when the first scene replaces it. Tap Play at (360, 400).</summary>
		static void Title(GameObject cam)
		{
			var go = P.Obj("TitleScreen", cam);
			P.Animator(go, new RuntimeAnimatorController { name = "Title" }.AddTransition("StartPlay", "Idle"));
			var right = P.Obj("RightGrp", go);
			var mid = P.Obj("MidGrp", go);
			P.Obj("Logo", go).AddSprite();
			var title = P.Add(go, "TitleScreen");
			if (title == null) return;
			P.Set(title, "PlayButton", P.Button(mid, "PlayButton", 0, 400, w: 300, h: 150));
			P.Set(title, "LoginButton", P.Button(mid, "LoginButton", 0, 200, w: 300, h: 120));
			P.Set(title, "SettingsButton", P.Button(right, "SettingsButton", -80, 80));
			P.Set(title, "PolicyButton", P.Button(mid, "PolicyButton", 0, 60, w: 200, h: 60));
			var options = new[] { "ButtonMusic", "ButtonSound", "ButtonLanguage" }.Select((n, i) => MapScene.Switch(right, n, -80, 200 + 120 * i)).ToArray();
			P.Set(title, "OptionButtons", options);
			var checker = P.Add(P.Obj("ConnectionChecker", go), "InternetChecker");
			P.Set(title, "ConnectionChecker", checker);
		}

		/// <summary>A tutorial panel: its animator, a text and the "ButtonNext" that ends an instruction.</summary>
		static Transform TutorialPanel(string name)
		{
			var go = P.Obj(name);
			P.Animator(go, Controllers.Element);
			P.Text(P.Obj("TransformNode", go), "Text").AddComponent<tk2dTextMesh>();
			P.Button(go, "ButtonNext", 0, -200);
			return go.transform;
		}

		/// <summary>The SFXManager with a blank effect prefab for every slot of its effect arrays.</summary>
		static void Effects()
		{
			var sfx = P.Add(P.Obj("SFXManager"), "SFXManager");
			if (sfx == null) return;
			using (Engine.PrefabScope())
			{
				foreach (var field in new[] { "particleFxPrefabs", "textFxPrefabs", "webFxPrefabs", "sandFxPrefabs", "streakFxPrefabs", "bombBlastFxPrefab", "blockerBreakPrefabs", "boosterFxPrefabs", "bossFxPrefabs" })
					P.Set(sfx, field, Enumerable.Range(0, 24).Select(i => Fx(field.Replace("Prefabs", "").Replace("Prefab", "") + i)).ToArray());
				foreach (var field in new[] { "blockBlastPrefab", "thunderPrefab", "TotalCombinationFXPrefab", "GhostFxPrefab" })
					P.Set(sfx, field, Fx(field.Replace("Prefab", "")));
				foreach (Transform fx in (Transform[])P.Get(sfx, "boosterFxPrefabs")) P.Animator(fx.Find("Anim").gameObject, Controllers.BoosterFx);
				// The ghost flies on a four-point spline (as the editor's Reset lays it out) in a quarter to half a second.
				var ghost = P.Add(((Transform)P.Get(sfx, "GhostFxPrefab")).gameObject, "GhostEffect");
				P.Fill(ghost);
				((Component)P.Get(ghost, "curve")).gameObject.SendMessage("Reset");
				P.Set(ghost, "moveDuration", new Vector2(0.25f, 0.5f));
				// The combo words, each placed by its collider's centre.
				var words = ((Transform)P.Get(sfx, "TotalCombinationFXPrefab")).Find("Anim");
				foreach (var word in new[] { "Shiny!", "Radiant!", "Dazzling!", "Brilliant!" }) P.Box(P.Obj(word, words), 300, 80);
			}
			P.Set(sfx, "SpriteSwitchMaterial", new Material((Shader)null) { name = "SpriteSwitch" });
			P.Set(sfx, "FontSwitchMaterial", new Material((Shader)null) { name = "FontSwitch" });
		}

		/// <summary>A blank board effect that every effect group can drive: animators (its own and an "Anim" child's)
		/// that play to "Finish", a particle system, a text-effect "TextMesh" child, and falling "web"/"Top" children.</summary>
		public static Transform Fx(string name)
		{
			var go = P.Obj(name);
			P.Animator(go, Controllers.Fx);
			P.Animator(P.Obj("Anim", go), Controllers.Fx);
			var ps = go.AddComponent<ParticleSystem>();
			var particles = P.Add(go, "ParticleResize");
			if (particles != null)
			{
				// Textures and colours per cube type, indexed by the type's number.
				int types = P.T("CubeType") is Type ct ? Enum.GetValues(ct).Cast<object>().Max(v => Convert.ToInt32(v)) + 1 : 64;
				P.Set(particles, "ParticleTextures", Enumerable.Range(0, types).Select(i => new Texture2D(1, 1, TextureFormat.RGBA32, false)).ToArray());
				P.Set(particles, "CubeExplodeColors", Enumerable.Repeat(Color.white, types).ToArray());
				P.Set(particles, "CubeCollectedColors", Enumerable.Repeat(Color.white, types).ToArray());
				P.Set(particles, "mainPs", ps);
				P.Set(particles, "subPs", P.Obj("Sub", go).AddComponent<ParticleSystem>());
				P.Fill(particles, 0);
			}
			var text = P.Obj("TextMesh", go);
			text.AddComponent<tk2dTextMesh>();
			text.AddComponent<Animation>();
			P.Add(P.Obj("web", go), "Falling");
			P.Obj("Top", go);
			go.AddSprite();
			return go.transform;
		}

		// ---------------- WelcomeScreen: back to the title from the map or the options ----------------
		static void WelcomeScreen()
		{
			var cam = Camera("BaseScene");
			Title(cam);
			PopupManager(false);
		}

		// ---------------- AssetBundleLoaderScene: loads the worlds' bundles while a mini game runs ----------------
		static void AssetBundleLoaderScene()
		{
			var cam = Camera("AssetBundleLoader");
			var loader = cam.GetComponent(P.T("AssetBundleLoader"));
			var bar = P.Obj("LoaderBar", cam, 360, 200);
			var barBhv = P.Add(bar, "LoaderBarBhv");
			P.Fill(barBhv, 1);
			var bg = P.Obj("Background", cam);
			var expand = P.Add(bg, "ExpandBG");
			P.Set(loader, "loaderBar", barBhv);
			P.Set(loader, "autoLayoutObjects", new[] { expand });

			var game = P.Add(cam, "LoaderGameManager");
			if (game != null)
			{
				var pool = P.Obj("CubePool");
				pool.AddComponent<PathologicalGames.SpawnPool>().poolName = "CubePool";
				using (Engine.PrefabScope())
				{
					P.Set(game, "CubePrefab", Enumerable.Range(0, 4).Select(i =>
					{
						var cube = P.Obj("LoaderCube" + i);
						cube.AddSprite();
						P.Box(cube, 80, 80);
						P.Add(cube, "Transition");
						return cube.transform;
					}).ToArray());
					P.Set(game, "ExplodeEffect", Fx("ExplodeEffect"));
				}
				P.Set(game, "StartPoint", P.Obj("StartPoint", cam, 360, 1100).transform);
				P.Set(game, "FinishPoint", P.Obj("FinishPoint", cam, 360, 300).transform);
				P.Set(game, "barAnim", P.Animator(P.Obj("Bar", cam), Controllers.Element));
			}
			PopupManager(false);
		}

		// ---------------- HalloweenAdvent: the advent-calendar campaign scene ----------------
		static void HalloweenAdvent()
		{
			Camera("BaseScene");
			PopupManager(false);
		}
	}

	/// <summary>The game's server stand-in, on a free port; the game's server settings (the PPLSDKConfig and
	/// ServicesConfig assets in Assets/Resources/) are pointed at it, keeping each endpoint's path.</summary>
	public static class Server
	{
		public static global::GameServer running;

		public static void Start()
		{
			// One server per process, as the game's services, once started, keep its address.
			if (running == null)
			{
				running = global::GameServer.Start();
				running.Price = Price;
				var rewards = FileManager.LoadJson<RewardDetailList>("RewardDetailList");
				running.Reward = id => rewards.ContentList.FirstOrDefault(r => r.RewardId == id)?.GoldAmount;
				// The device reaches this machine only: the process's web proxy is the stand-in, which answers the
				// connectivity checks' plain-HTTP site (InternetChecker, the backend handlers) and no other outside host.
				running.ProbeSites.Add("www.google.com");
				System.Net.Http.HttpClient.DefaultProxy = System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(running.ProxyUrl, true);
				// Its state is kept with the saves, so a second start finds the account, its gold and progress there.
				running.KeepStateIn(System.IO.Path.Combine(Application.persistentDataPath, "GameServer.json"));
			}
			Debug.Log("host: game server stand-in at " + running.BaseUrl);
			foreach (var asset in new[] { "PPLSDKConfig", "NorneRel.ServicesConfig" })
			{
				var type = P.T(asset);
				if (type == null) continue;
				var config = Resources.Load(type.Name, type);
				if (!(P.Get(config, "Endpoints") is System.Collections.IList endpoints)) { Debug.LogWarning("host: no endpoints in " + asset); continue; }
				for (int i = 0; i < endpoints.Count; i++)
				{
					object endpoint = endpoints[i];
					var address = new Uri((string)P.Get(endpoint, "address"));
					P.Set(endpoint, "address", running.BaseUrl + address.PathAndQuery.TrimEnd('/'));
					endpoints[i] = endpoint;
				}
				// The addresses it had already looked up (an earlier start in this process) are looked up again.
				P.Set(config, "cachedEndpoints", null);
				Resources.Register(type.Name, config);
			}
		}

		/// <summary>The server's catalogue is the game's own: boosters and charms at the game's booster data cost,
		/// hearts at its config's cost per heart, a gate's unlock at its config's price for the map pieces the gate
		/// still needs (its adventure data's count less the pieces the server has for the buyer); anything else is unknown.</summary>
		static int? Price(string type, Newtonsoft.Json.Linq.JToken item, global::GameServer.User user)
		{
			if (type == "unlock_chapter")
			{
				var chapter = LevelDataManager.adventureData?.Find(c => c.GateId == (int)item);
				if (chapter == null || GameConfig.inst == null) return null;
				user.Chapters.TryGetValue((int)item, out var had);
				return GameConfig.inst.GetMapPiecePrice(chapter.NumberOfPassportRequired - (had == null ? 0 : had.BoughtMapPieces + had.Friends.Count));
			}
			if (type == "ticket_slot") return item.Type == Newtonsoft.Json.Linq.JTokenType.Integer && GameConfig.inst != null ? (int)item * GameConfig.inst.CostPerHeartRefill : (int?)null;
			var names = type == "ingame_booster" ? BoosterData.BoosterDict : type == "charm" ? BoosterData.PermanentBoosterDict : null;
			if (names == null || BoosterManager.inst == null) return null;
			foreach (var n in names) if (n.Value == (string)item) return BoosterManager.inst.GetCostFromBoosterType(n.Key);
			return null;
		}
	}
}
