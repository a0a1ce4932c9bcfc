// The level-select map of one world ("LevelSelect1".."LevelSelectN"): the camera with LevelSelect and its GUI, and
// the "Map" with a node per level of the world's chapters (from the adventure data), laid out bottom to top.
using System;
using System.Linq;
using UnityEngine;

namespace GameHost
{
	public static class MapScene
	{
		/// <summary>Map units are screen pixels (the frame is as wide as the screen); nodes climb 160 apart.</summary>
		public const float Width = 720, Step = 160, FirstY = 200;

		/// <summary>Where a level's node sits on the map: zig-zag from the bottom, in the order of the world's levels.</summary>
		public static Vector2 NodePosition(int index) { return new Vector2(index % 2 == 0 ? 250 : 470, FirstY + Step * index); }

		public static void Build(int world)
		{
			var cam = Scenes.Camera(null);
			var levelSelect = P.Add(cam, "LevelSelect");
			P.Add(cam, "SceneBundleLoader");

			var gui = Gui(cam);
			P.Set(levelSelect, "MapGUI", gui);
			P.Set(levelSelect, "IndicatorMovingTime", 0.5f);
			P.Set(levelSelect, "MoveFriction", 0.9f);
			using (Engine.PrefabScope())
			{
				P.Set(levelSelect, "UserIndPrefab", Indicator("UserIndicator"));
				P.Set(levelSelect, "FriendIndPrefab", Indicator("FriendIndicator"));
				P.Set(levelSelect, "Sunray", Blank("Sunray"));
				P.Set(levelSelect, "ButtonRevealParticle", Scenes.Fx("ButtonRevealParticle"));
				var chest = P.Obj("BoosterChest");
				P.Anim(chest);
				P.Obj("Chest", chest.transform.Find("Anim").gameObject).AddSprite();
				P.Set(levelSelect, "BoosterChestPrefab", chest.transform);
				var finger = P.Obj("Finger");
				P.Anim(finger);
				P.Set(levelSelect, "FingerPrefab", finger.transform);
			}

			var map = P.Obj("Map");
			int levels = 0;
			var adventure = LevelDataManager.adventureData;
			var chapters = adventure == null ? new ChapterData[0] : adventure.Where(c => c.WorldId == world).OrderBy(c => c.ChapterId).ToArray();
			foreach (var chapter in chapters)
			{
				var group = P.Obj("Chapter" + chapter.ChapterId, map);
				for (int id = chapter.FirstLevelId; id <= chapter.LastLevelId; id++) Node(group, id, NodePosition(levels++));
				if (chapter.GateId > 0) Node(group, chapter.GateId, NodePosition(levels++));
				var cloud = P.Path(P.Path(map, "Map Obj"), "Chapter" + chapter.ChapterId + " Cloud");
				P.Anim(cloud);
				// The unlock sequence focuses the camera on the chapter's "Focus".
				P.Path(cloud, "Anim/Focus");
			}
			float height = Mathf.Max(Screen.height, FirstY * 2 + Step * levels);
			var frame = P.Obj("MapFrame", map, Width / 2, height / 2);
			var mf = P.Add(frame, "MapFrame");
			P.Set(mf, "Width", Width); P.Set(mf, "Height", height);
			P.Set(mf, "MaxWidth", Width); P.Set(mf, "MaxHeight", height);
			P.Set(levelSelect, "MapFrame", mf);
			// The portals between worlds, on the map above its last node and below its first: the first world has no way
			// back, the last map no way forth.
			if (world < Scenes.Worlds) P.Set(levelSelect, "ButtonGoForth", Portal(map, "ButtonGoForth", Width / 2, height - FirstY + 40));
			if (world > 1) P.Set(levelSelect, "ButtonGoBack", Portal(map, "ButtonGoBack", Width / 2, FirstY - 120));
			P.Fill(levelSelect, 0, "ButtonGoForth", "ButtonGoBack");

			Scenes.PopupManager(false);
		}

		/// <summary>A level node "Level&lt;id&gt;": ButtonWithStar with its collider, its node sprites, number text and stars.</summary>
		static void Node(GameObject group, int id, Vector2 at)
		{
			var go = P.Obj("Level" + id, group, at.x, at.y, -1);
			var anim = P.Anim(go);
			P.SwitchSprite(P.Obj("Sprite", anim), "lightblue", "lightpink", "yellow", "green", "skull", "grey", "skulldisable", "cubecompass");
			P.Text(anim.transform.Find("Sprite").gameObject, "Text");
			P.SwitchSprite(P.Obj("bg", anim), "skullbg");
			P.SwitchSprite(P.Obj("frame", anim), "lastnodeframe", "skullframe");
			P.Obj("topframe", anim).AddSprite();
			P.Obj("Ribbon", anim).SetActive(false);
			var stars = P.Obj("Stars", anim);
			var button = P.Add(go, "ButtonWithStar");
			P.Box(go, 120, 120);
			for (int s = 1; s <= 3; s++)
			{
				var holder = P.Obj("Star" + s, stars, -40 + 40 * (s - 1), -60);
				// The holder's clip reveals its star.
				holder.AddComponent<Animation>().clip = new AnimationClip { name = "StarShow" }.EndsActive("star" + s, true);
				var star = P.Obj("star" + s, holder);
				star.AddSprite();
				star.SetActive(false);
				P.Set(button, "star" + s, star);
			}
		}

		/// <summary>A world portal: a ButtonMapPortal whose animator's fly-in ends back in its layer-1 "Idle".</summary>
		static Component Portal(GameObject map, string name, float x, float y)
		{
			var b = P.Button(map, name, x, y, "ButtonMapPortal", 150, 150);
			P.Anim(b.gameObject, new RuntimeAnimatorController { name = "MapPortal" }.AddTransition("FlyIn", "Idle", 1));
			return b;
		}

		/// <summary>The map's user or friend marker: a Transition to move it, "Anim/Sprite/holder" for the picture.</summary>
		static Transform Indicator(string name)
		{
			var go = P.Obj(name);
			var anim = P.Anim(go, new RuntimeAnimatorController { name = name }.AddTransition("jumpin", "Idle").AddTransition("jumpout", "Idle"));
			P.Path(anim, "Sprite/holder");
			anim.transform.Find("Sprite").gameObject.AddSprite();
			P.Obj("holder", go);
			P.Add(go, "Transition");
			return go.transform;
		}

		/// <summary>The sound and music buttons are switches of their setting; the others plain buttons.</summary>
		public static Component Switch(GameObject parent, string name, float x, float y)
		{
			string kind = name.EndsWith("Sound", StringComparison.OrdinalIgnoreCase) ? "Sound" : name.EndsWith("Music", StringComparison.OrdinalIgnoreCase) ? "Music" : null;
			var b = P.Button(parent, name, x, y, kind == null ? "Button2D" : "Button2DSwitch");
			if (kind != null) P.Set(b, "Kind", kind);
			return b;
		}

		static Transform Blank(string name) { var go = P.Obj(name); go.AddSprite(); return go.transform; }

		/// <summary>The map's GUI under the camera: the three panels, the heart bars, the side-bar buttons and the gold
		/// and mail counters. The option button is at the top-left, the heart bar at the top. Its object is named
		/// "LevelSelectGUI": the shop opened from it is told that name, which its purchases check.</summary>
		static Component Gui(GameObject cam)
		{
			var go = P.Obj("LevelSelectGUI", cam, 0, 0, -10);
			var topPanel = P.Obj("TopPanel", go);
			var top = P.Obj("Anim", topPanel);
			// "BARtop-In" slides the bar down into its place.
			top.AddComponent<Animation>().AddClip(new AnimationClip { name = "BARtop-In" }.EndsAt("", Vector3.zero), "BARtop-In");
			var right = P.Obj("RightPanel", go);
			var left = P.Obj("LeftPanel", go);
			// The slots for started bundles' and promotions' icons, a column beside the side bar.
			for (int i = 1; i <= 4; i++) P.Obj("Package_" + i, P.Path(left, "Anim"), 220, -200 - 130 * (i - 1));
			var heart = P.Obj("NormalHeartBar", top, 0, -60);
			var heartBar = P.Add(heart, "HeartBar");
			var extra = P.Obj("ExtraHearBar", top, 0, -60);
			var heartExtra = P.Add(extra, "HeartBarExtra");
			extra.SetActive(false);
			var gui = P.Add(go, "LevelSelectGUI");
			if (gui == null) return null;
			P.Set(gui, "TopPanel", topPanel.transform);
			P.Set(gui, "RightPanel", right.transform);
			P.Set(gui, "LeftPanel", left.transform);
			P.Set(gui, "NormalHeartBar", heart.transform);
			P.Set(gui, "ExtraHearBar", extra.transform);
			P.Set(gui, "HeartBarUI", heartBar);
			P.Set(gui, "HeartBarExtraUI", heartExtra);
			// The bundle and promotion icon prefabs: a button with its time-left text.
			using (Engine.PrefabScope())
				foreach (var icon in new[] { "StarterBundleIcon", "HeartBucketBundleIcon", "FirstTimeBuyBundleIcon", "PromoPackageIcon" })
					P.Set(gui, icon, P.Button((GameObject)null, icon, 0, 0, w: 120, h: 120).transform);
			P.Set(gui, "BtnOption", P.Button(left, "BtnOption", 80, -80));
			P.Set(gui, "BtnShop", P.Button(left, "BtnShop", 80, -200, "Button2DMultiIdle"));
			P.Set(gui, "BtnGold", P.Button(right, "BtnGold", -80, -80));
			P.Set(gui, "BtnMail", P.Button(right, "BtnMail", -80, -200));
			P.Set(gui, "BtnWeekend", P.Button(right, "BtnWeekend", -80, -320));
			P.Set(gui, "BtnFacebook", P.Button(left, "BtnFacebook", 80, -320, "Button2DSwitch"));
			var side = new[] { "BtnSound", "BtnMusic", "BtnTrophy", "BtnHow", "BtnMailToSupport", "BtnGPAchievement", "BtnGooglePlaySignout" }
				.Select((n, i) => { var b = Switch(left, n, 80, -440 - 110 * i); P.Set(gui, n, b); return b; }).ToArray();
			P.Obj("icon", P.Path(side[5].gameObject, "Anim/Sprite")).AddSprite();
			P.Set(gui, "sideBarBtns", side.Take(5).ToArray());
			var more = P.Button(go, "ChartBoostMoreAppButton", 0, 0);
			P.Obj("IconSprite", P.Path(more.gameObject, "Anim/Sprite/Icon")).AddSprite();
			P.Set(gui, "ChartBoostMoreAppButton", more);
			P.Set(gui, "TxtGoldCount", P.Text(right, "TxtGoldCount", "", -160, -80).GetComponent(P.T("TextCtrl")));
			P.Set(gui, "TxtMessageCount", P.Text(right, "TxtMessageCount", "", -160, -200).GetComponent(P.T("TextCtrl")));
			P.Set(gui, "TxtWeekendTimeCount", P.Text(right, "TxtWeekendTimeCount", "", -160, -320).GetComponent(P.T("TextCtrl")));
			P.Set(heartBar, "HeartGroup", heart.transform.Find("HeartGroup"));
			P.Set(heartExtra, "HeartGroup", extra.transform.Find("HeartGroup"));
			P.Fill(heartBar, 1);
			P.Fill(heartExtra, 1);
			P.Fill(gui, 1);
			return gui;
		}
	}
}
