// The older board engine's standalone scene ("AdvScene1"): "Camera" and "SceneHolder" with GameScene in standalone
// mode on a shipped JSON level (BasicLevel unless the start names another), and the virtual player, which the host starts playing once the board is up.
// This file only names the old engine's classes as text, so the host builds whether or not they are in the build.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using USM = UnityEngine.SceneManagement.SceneManager;

namespace GameHost
{
	public static class OldEngine
	{
		public const string Scene = "AdvScene1", DefaultLevel = "BasicLevel";
		static string level = DefaultLevel;

		public static void Register() { USM.RegisterBuilder(Scene, Build); }

		/// <summary>Loads the scene on the named level of StreamingAssets/BoardData (BasicLevel when none is named).</summary>
		public static void Start(string name)
		{
			level = name ?? DefaultLevel;
			USM.LoadScene(Scene);
		}

		static void Build()
		{
			var camGo = P.Obj("Camera", (Transform)null, 0, 0, -10);
			camGo.tag = "MainCamera";
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 5f;
			cam.nearClipPlane = -100f;

			var holder = P.Obj("SceneHolder");
			var scene = P.Add(holder, "GameScene");
			if (scene == null) return;
			P.Set(scene, "MainCamera", cam);
			P.Set(scene, "StandAlone", true);
			P.Set(scene, "LevelName", level);
			// The scene is set up for its level: the board is as many tiles wide and high as the level's rows say.
			var load = P.T("GameBoardData").GetMethod("LoadFromJsonFile").MakeGenericMethod(P.T("GameScene+BasicLevelData"));
			var rows = (string[])P.Get(load.Invoke(null, new object[] { level }), "boardTilesData");
			P.Set(scene, "BoardHeight", rows.Length);
			P.Set(scene, "BoardWidth", rows[0].Split(',', System.StringSplitOptions.RemoveEmptyEntries).Length);
			using (Engine.PrefabScope())
			{
				var tile = P.Obj("Tile");
				tile.AddSprite();
				P.Add(tile, "Tile");
				P.Set(scene, "tilePrefabs", new[] { tile.transform });
				P.Set(scene, "cubePrefabs", Enumerable.Range(0, 4).Select(i =>
				{
					var cube = P.Obj("Cube" + i);
					var sr = cube.AddSprite();
					sr.sprite = P.Sprites("Cube" + i)[0];
					// The cube's state machine: a StateController with its Animator per layer (base, effect).
					for (int layer = 0; layer < 2; layer++)
					{
						var sc = P.Obj(layer == 0 ? "Anim" : "Effect", cube);
						P.Animator(sc, Controllers.Element);
						P.Set(P.Add(sc, "StateController"), "LayerIndex", layer);
					}
					P.Set(P.Add(cube, "Cube"), "Type", i);
					return cube.transform;
				}).ToArray());
				P.Set(scene, "obstaclePrefabs", new Transform[0]);
				P.Set(scene, "fxPrefabs", new Transform[0]);
			}
			// The scene file holds the level that the inspector's loader put in levelData: the shipped JSON level.
			scene.GetType().GetMethod("LoadLevel", System.Type.EmptyTypes).Invoke(scene, null);
			P.Fill(scene, 0, "horizontalWallPrefab", "verticalWallPrefab");

			var player = P.Add(holder, "VirtualPlayer.VPlayer");
			var director = P.Add(holder, "VirtualPlayer.VPlayerDirector");
			if (player == null || director == null) return;
			P.Set(director, "m_Player", player);
			var ruleType = P.T("VirtualPlayer.VPlayerDirector+PlayerRule");
			if (ruleType != null)
			{
				var rule = System.Activator.CreateInstance(ruleType);
				P.Set(rule, "m_BoardName", level);
				P.Set(rule, "m_Attempts", 3);
				P.Set(rule, "m_CollectForWins", true);
				P.Set(rule, "m_CollectForLoses", true);
				P.Set(rule, "m_Filters", System.Activator.CreateInstance(typeof(List<>).MakeGenericType(P.T("VirtualPlayer.VPlayerDirector+FilterRules"))));
				var rules = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(ruleType));
				rules.Add(rule);
				P.Set(director, "m_PlayerRules", rules);
			}
			P.Set(director, "m_SaveFolder", Application.persistentDataPath);
			holder.AddComponent<StartVirtualPlayer>();
		}
	}

	/// <summary>The host's hand on the virtual player's Play button: once the board is made and stable, it starts the
	/// director on its rules.</summary>
	public sealed class StartVirtualPlayer : MonoBehaviour
	{
		int frames;
		void Update()
		{
			if (++frames < 2) return;
			var scene = GetComponent(P.T("GameScene"));
			if (scene != null && !(bool)scene.GetType().GetMethod("CanMakeMove").Invoke(scene, null)) return;
			var director = GetComponent(P.T("VirtualPlayer.VPlayerDirector"));
			if (director != null) director.GetType().GetMethod("Play").Invoke(director, null);
			Destroy(this);
		}
	}
}
