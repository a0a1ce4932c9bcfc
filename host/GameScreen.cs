// The game screen: the camera with GameSceneManager, its "GUIManager" (HUD: score and star gauge, moves or time,
// objectives, pause and booster buttons) and "GameScreenElements" (the BoardManager with its layers), and the pools
// that the board spawns its tiles, cubes, lines and effects from.
using System;
using System.Linq;
using PathologicalGames;
using UnityEngine;

namespace GameHost
{
	public static class GameScreen
	{
		/// <summary>The pools the board looks up by name, each in the board layer its objects belong to (the board moves
		/// the tile, line and finger pools into their layers itself).</summary>
		static readonly string[][] pools = { new[] { "TilePool", "1_BoardTile" }, new[] { "CubePool", "3_Cubes" }, new[] { "BonusCubePool", "4_Bombs" },
			new[] { "LinePath", "05_LinePath" }, new[] { "ConsequencePool", "6_Consequence" }, new[] { "FingerPool", "7_FingerIndicator" } };

		public static void Build()
		{
			// The heart panel comes first: its Start finds its parts before GameSceneManager's Start hides it.
			var heartPanel = P.Obj("HeartPanel", (Transform)null, 0, 1200, -10);
			var heartAnim = P.Obj("Anim", heartPanel);
			heartAnim.AddComponent<Animation>();
			var cam = Scenes.Camera(null);
			heartPanel.transform.SetParent(cam.transform, false);
			var gsm = P.Add(cam, "GameScenes.GameSceneManager");
			P.Add(cam, "SceneBundleLoader");
			var bgContainer = P.Obj("BackgroundContainer", cam, 0, 0, 100);
			P.Add(bgContainer, "ExpandBG");
			P.Set(gsm, "BackgroundContainer", bgContainer.transform);
			using (Engine.PrefabScope())
			{
				P.Set(gsm, "BackgroundPrefab", Sprite("Background1"));
				P.Set(gsm, "WeeklyBackgroundPrefab", Sprite("WeeklyBackground"));
			}
			var panel = P.Add(heartPanel, "HeartMainPanel");
			P.Set(gsm, "HeartPanel", panel);
			foreach (var plus in new[] { "ButtonPlus", "ButtonPlusEx" })
			{
				var bar = P.Add(P.Obj(plus, heartAnim, 0, 0), "HeartBar");
				P.Set(bar, "HeartGroup", bar.transform.Find("HeartGroup"));
				P.Fill(bar, 1);
				P.Set(gsm, plus, bar);
				P.Set(panel, plus == "ButtonPlus" ? "NormalHeartBar" : "ExtraHeartBar", bar.transform);
			}

			Gui(cam);
			Board(cam);
			Scenes.PopupManager(true);
		}

		static Transform Sprite(string name)
		{
			var go = P.Obj(name);
			go.AddSprite();
			return go.transform;
		}

		/// <summary>The HUD. Pause is at the bottom-left (60, 60); the four booster buttons along the bottom.</summary>
		static void Gui(GameObject cam)
		{
			var go = P.Obj("GUIManager", cam, 0, 0, -10);
			var main = P.Obj("MainGUI", go);
			var anim = P.Anim(main);
			var gauge = P.Obj("StarGauge", anim, 560, 1200);
			P.Text(gauge, "Text");
			P.Add(P.Obj("StarGrp", gauge), "StarGauge");
			P.Obj("Bar", anim, 360, 1200);
			var objectives = Objectives(P.Obj("ObjectiveDisplay", anim, 160, 1200));

			var booster = P.Obj("BoosterGUI", go);
			var boosterAnim = P.Anim(booster);
			for (int i = 0; i < 4; i++) P.Button(boosterAnim, "ButtonBooster" + (i + 1), 200 + 130 * i, 80, "ButtonBooster", 110, 110);

			var hourglass = P.Obj("HourGlass", go, 80, 1100);
			P.Anim(hourglass);
			var time = P.Obj("TimeCountGauge", go, 360, 1120);
			var timeAnim = P.Anim(time);
			P.Text(timeAnim, "Text");
			var bar = P.Path(timeAnim, "Container/Bar");
			bar.AddSprite();
			P.Add(bar, "Transition");

			var gui = P.Add(go, "GUIManager");
			if (gui == null) return;
			P.Set(gui, "mainGUI", main.transform);
			P.Set(gui, "boosterGUI", booster.transform);
			P.Set(gui, "HourGlassObj", hourglass.transform);
			P.Set(gui, "TimeCountGauge", time.transform);
			P.Set(gui, "ButtonPause", P.Button(go, "ButtonPause", 60, 60, "Button2D", 100, 100));
			P.Set(gui, "objDisplayGrp", objectives);
			P.Set(gui, "BoosterLandscapeBg", P.Obj("BoosterLandscapeBg", go).transform);
			P.Set(gui, "GoldIdolIcon", P.Obj("GoldIdolIcon", go).transform);
			P.Set(gui, "DiamondIdolIcon", P.Obj("DiamondIdolIcon", go).transform);
			P.Set(gui, "BarLeftAnimCtrl", Controllers.Element);
			P.Set(gui, "BarTopAnimCtrl", Controllers.Element);
			P.Set(gui, "BarBottomAnimCtrl", Controllers.Element);
			foreach (Transform b in boosterAnim.transform) P.Fill(b.GetComponent(P.T("ButtonBooster")), 1);
		}

		/// <summary>The objective panel: "GenericObjective" with four objective slots, "TargetScore" (label and score), and the level label.</summary>
		static Component Objectives(GameObject go)
		{
			var generic = P.Obj("GenericObjective", go);
			P.Obj("bg", generic).AddSprite();
			for (int i = 1; i <= 4; i++)
			{
				var a = P.Anim(P.Obj("Objective" + i, generic, -120 + 80 * i, 0));
				P.SwitchSprite(P.Obj("Sprite", a));
				P.Text(a, "Text");
			}
			var target = P.Obj("TargetScore", go);
			P.Obj("bg", target).AddSprite();
			P.Text(target, "Text");
			P.Text(target, "Label");
			P.Text(target, "Score");
			var web = P.Obj("WebSpecificComponent", go);
			P.Text(web, "Text");
			var od = P.Add(go, "ObjectiveDisplay");
			P.Set(od, "GenericObjective", generic.transform);
			P.Set(od, "TargetScore", target.transform);
			P.Set(od, "WebSpecificComponent", web.transform);
			return od;
		}

		/// <summary>The board: BoardManager, CubeManager and BossManager on "GameScreenElements", its layers, and its
		/// tile, cube, portal, line and effect prefabs (a cube prefab per CubeType, in the enum's order).</summary>
		static void Board(GameObject cam)
		{
			var go = P.Obj("GameScreenElements", cam);
			go.AddComponent<Animation>();
			foreach (var pool in pools) P.Obj(pool[0], P.Obj(pool[1], go)).AddComponent<SpawnPool>().poolName = pool[0];
			var board = P.Add(go, "GameScenes.Utils.Board.BoardManager");
			var cubes = P.Add(go, "CubeManager");
			var bossManager = P.Add(go, "BossManager");
			using (Engine.PrefabScope())
			{
				var tiles = new[] { "Normal", "Objective", "BlackMask", "Blank" }.Select(Tile).ToArray();
				var cubeType = P.T("CubeType");
				var cubePrefabs = new Transform[0];
				if (cubeType != null)
				{
					int count = Enum.GetValues(cubeType).Cast<object>().Max(v => Convert.ToInt32(v)) + 1;
					cubePrefabs = Enumerable.Range(0, count).Select(i => Cube(Enum.GetName(cubeType, i) ?? "Cube" + i)).ToArray();
				}
				P.Set(board, "TilePrefab", tiles);
				P.Set(board, "TileMaskPrefab", tiles);
				P.Set(board, "CubePrefab", cubePrefabs);
				P.Set(board, "ObstaclePrefab", cubePrefabs);
				var portals = new[] { Tile("PortalIn"), Tile("PortalOut") };
				foreach (var portal in portals) P.Anim(portal.gameObject);
				P.Set(board, "PortalPrefab", portals);
				P.Set(board, "LinePrefab", Sprite("Line"));
				P.Set(board, "LineAnchorPrefab", Sprite("LineAnchor"));
				P.Set(board, "ConsequencePrefab", Scenes.Fx("Consequence"));
				var finger = Sprite("FingerIndicator");
				P.Anim(finger.gameObject);
				P.Set(board, "FingerIndicator", finger);
				var bonus = Sprite("BonusCube");
				bonus.gameObject.AddComponent<TextMesh>();
				P.Add(bonus.gameObject, "TextCtrl");
				P.Set(board, "BonusCubePrefab", bonus);
				P.Set(cubes, "CubePrefabs", cubePrefabs);
				P.Set(bossManager, "BossPrefabs", new[] { Boss(4) });
			}
			P.Fill(board, 0);
		}

		/// <summary>The boss of a level: its animator ("Anim"), its health bar ("Health Bar/HP Bar", nine sliced sprites)
		/// and percentage text; it attacks every third move, turning a cube into a blocker.</summary>
		static Transform Boss(int level)
		{
			var go = P.Obj("Boss" + level);
			P.Anim(go, Controllers.Boss);
			var bar = P.Path(go, "Health Bar/HP Bar");
			var slice = P.Add(bar, "Sprite9Slice");
			var sprite = P.Sprites("HPBar")[0];
			P.Set(slice, "sps", Enumerable.Repeat(sprite, 9).ToArray());
			P.Set(slice, "Sliceds", Enumerable.Range(0, 9).Select(i =>
			{
				var part = P.Obj("Sprite " + i, bar);
				part.AddSprite().sprite = sprite;
				return part.transform;
			}).ToArray());
			P.Text(go, "Health");
			var boss = P.Add(go, "BossBhv");
			P.Set(boss, "LevelId", level);
			P.Set(boss, "BossScale", 1f);
			P.Set(boss, "AttackFrequency", 3);
			P.Set(boss, "Obstacles", new[] { "StandardBlocker1" });
			return go.transform;
		}

		/// <summary>A board tile: sprite, and a box collider one tile across (128 image pixels, scaled to 80) for hit tests.</summary>
		static Transform Tile(string name)
		{
			var go = P.Obj("Tile" + name);
			go.AddSprite();
			go.AddComponent<BoxCollider>().size = new Vector3(128, 128, 128);
			return go.transform;
		}

		/// <summary>A cube of one type: "Anim" (animator, "Sprite" named by the type, the time-bomb counter) and the
		/// bonus-time label.</summary>
		static Transform Cube(string type)
		{
			var go = P.Obj(type);
			P.Add(go, "Transition");
			// The cube controller starts in its default state, "idle".
			var anim = P.Anim(go, new RuntimeAnimatorController { name = "Cube" }.AddTransition("Show", "Idle").AddTransition("Initialized", "Idle").AddEntryState("idle"));
			var sprite = P.Obj("Sprite", anim);
			var sr = sprite.AddSprite();
			sr.sprite = P.Sprites(type)[0];
			var bomb = P.Text(anim, "TimeBomb");
			bomb.SetActive(false);
			P.Text(go, "BonusTime").SetActive(false);
			return go.transform;
		}
	}
}
