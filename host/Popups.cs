// The popup prefabs that PopupInSceneManager finds by name: a placeholder per name carrying its class, with the
// "Anim" animator its base class waits on, the children its code finds, and blank parts for its serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameHost
{
	public static class Popups
	{
		/// <summary>Prefab name, class, and the extra paths the class finds under its root.</summary>
		static readonly string[][] table =
		{
			new[] { "AdventIntroduction", "SnapCenterPopup" },
			new[] { "AdventIntroTextPopup", "SnapCenterPopup" },
			new[] { "AdventPopup", "AdventHaloweenRewardPopup" },
			new[] { "AssetBundleErrorPopup", "AssetBundleErrorPopup" },
			new[] { "AssetBundleWarningPopup", "AssetBundleWarningPopup" },
			new[] { "BonusTimeAnimation", "BonusMessagePopup" },
			new[] { "BoosterChestPopup", "BoosterChestPopup" },
			new[] { "BoosterInformationPopUp", "BoosterInformationPopup" },
			new[] { "BriefPopup", "BriefPopup", "MainBot" },
			new[] { "BuyFreeGoldPopup", "BuyFreeGoldPopup" },
			new[] { "BuyGoldReconnectPopup", "BuyGoldReconnectPopup", "Anim/Content/ConnectingStatus/Anim" },
			new[] { "BuyGoldRewardPopup", "BuyGoldRewardPopup" },
			new[] { "ComingSoonPopup", "ComingSoonPopup" },
			new[] { "DebriefMGSPopup", "DebriefMessagePopup", "TransformNode/Text" },
			new[] { "DebugPopup", "DebugPopup" },
			new[] { "EntryWeeklyChallengePopup", "EntryWeeklyChallengePopup" },
			new[] { "ErrorPopup", "ErrorPopup" },
			new[] { "FacebookLogOutPopup", "LogoutPopup" },
			new[] { "FailConfirmPopup", "FailConfirmPopup", "Anim/BgGrp", "Anim/ContentGrp/Booster", "Anim/ContentGrp/MineBoosterIcon", "ButtonAddMore/Anim/Sprite/Price", "@SandGlass" },
			new[] { "FailPopup", "SummaryFailPopup", "MainBot", "Anim/Sprite/icon", "Mask" },
			new[] { "FirstFacebookPromptPopup", "FirstFacebookPromptPopup", "Anim/Paper" },
			new[] { "FreeGoldPrizePopup", "FreeGoldPrizePopup" },
			new[] { "GenericMessagePopup", "GenericMessagePopup", "TransformNode" },
			new[] { "GiveupConfirmPopup", "GiveupConfirmPopup" },
			new[] { "GoldPackage", "StarterPackagePopup" },
			new[] { "GoldStorePopup", "GoldStorePopup" },
			new[] { "HeartOfferPackage", "HeartOfferPackPopup" },
			new[] { "HeartRefillPopup", "HeartRefillPopup" },
			new[] { "How2PlayPopup", "HowToPlayPopup" },
			new[] { "IntroFlyerPopup", "IntroFlyerPopup", "Glittering", "objSpriteTemplate/Anim/Glittering", "objSpriteTemplate/Anim/Sprite" },
			new[] { "LanguagePopup", "LanguagePopup", "TransformNode/ButtonClose", "TransformNode/Title" },
			new[] { "LastLevelPopUp", "CrossPromotePopup" },
			new[] { "LevelCompletePopup", "LevelCompletePopup" },
			new[] { "MessageCenterPopup", "MessageCenterPopup", "Anim/Paper/PaperGrp/Paper" },
			new[] { "NewChapterGatePopup", "ChapterGatePopup", "Anim/Key/key1", "ButtonBuy/Anim/Sprite/Price" },
			new[] { "NewbieShopIntro_Fail", "ShopIntroInFailPopup" },
			new[] { "NoTicketPopup", "SnapCenterPopup" },
			new[] { "ProgressBarPopup", "ProgressBarPopup" },
			new[] { "PromoPopupWithButton", "AdsPromotionPopup", "image" },
			new[] { "PromoPopupWithoutButton", "AdsPromotionPopup", "image" },
			new[] { "RateUsPopup", "RateUsPopup" },
			new[] { "ShopPopup", "ShopPopup" },
			new[] { "ShopSuccessPopup", "ShopConfirmPopup" },
			new[] { "SocialInterationPopup", "SocialReengagementPopup", "Anim/Paper/PaperGrp/Paper" },
			new[] { "WeekendRewardPopup", "WeekendRewardPopup" },
			new[] { "WinPopup", "SummaryWinPopup", "MainBot" },
			new[] { "WorldTransitionPopup", "WorldTransitionPopup", "ButtonSelectionGrp/Current", "ButtonSelectionGrp/Next", "ButtonSelectionGrp/Previous" },
		};

		/// <summary>The prefabs for one scene's PopupInSceneManager; made once, inside a prefab scope. The map's
		/// "OptionPopup" is OptionPopup; the game's is OptionInGamePopup.</summary>
		public static Transform[] For(bool inGame)
		{
			var list = new List<Transform>();
			foreach (var row in table)
			{
				var p = Make(row[0], row[1], row.Skip(2).ToArray());
				if (p != null) list.Add(p);
			}
			var option = inGame ? Make("OptionPopup", "OptionInGamePopup", "Bottom/Version", "MainAdsGrp/TransformNode/superAdvertisment")
				: Make("OptionPopup", "OptionPopup", "TransformNode/ButtonClose", "TransformNode/Title", "TransformNode/Version", "TransformNode/ButtonLanguage", "TransformNode/ButtonQuit");
			if (option != null)
			{
				// The panel's opening animation has ended at once: it stands in its "Open" state.
				if (inGame) P.Animator(option.Find("MainAdsGrp/TransformNode").gameObject, Controllers.OptionPanel).Play("Open");
				list.Add(option);
			}
			return list.ToArray();
		}

		/// <summary>The dimmed backdrop behind special popups.</summary>
		public static Transform Shadow()
		{
			var go = P.Obj("PopupShadow");
			go.AddSprite();
			return go.transform;
		}

		static Transform Make(string name, string cls, params string[] paths)
		{
			var type = P.T(cls);
			if (type == null) return null;
			var go = P.Obj(name);
			bool folding = IsA(type, "FoldingPopup");
			var anim = P.Anim(go, folding ? Controllers.FoldingPopup : Controllers.SnapPopup);
			// No code moves a folding popup's animator to its "Destroy" state: its fold animation has ended at once.
			if (folding) anim.GetComponent<Animator>().Play("Destroy");
			if (IsA(type, "SnapSidePopup")) { P.Path(go, "Anim/Top"); P.Path(go, "Anim/Bot"); }
			if (IsA(type, "SnapTopPopup")) P.Path(go, "Anim/Background");
			foreach (var entry in paths)
			{
				// "@" marks a part whose own Animator the code drives.
				var path = entry.TrimStart('@');
				var part = P.Path(go, path);
				if (entry.StartsWith("@")) P.Animator(part, Controllers.Element);
				if (path.EndsWith("Text") || path.EndsWith("Version") || path.EndsWith("Title") || path.EndsWith("Price") || path.EndsWith("Amount")) P.Text(part.transform.parent.gameObject, part.name);
				if (path.EndsWith("/Anim")) P.Anim(part);
				if (path.EndsWith("Button") || path.Contains("/Button")) { P.Add(part, "Button2D"); P.Box(part, 150, 90); }
			}
			foreach (var path in paths.Where(p => p.EndsWith("/Sprite"))) P.SwitchSprite(go.transform.Find(path).gameObject);
			if (name == "ShopPopup")
				for (int i = 0; i < 4; i++)
				{
					var panel = P.Add(P.Obj("PanelPermanantBooster" + (i + 1), P.Path(go, "Panels"), -240 + 160 * i, 0), "PanelPermanantBooster");
					P.Fill(panel, 1);
					// Each panel's info icon stands above its purchase icon, inside the panel's column.
					((Component)P.Get(panel, "TutorialIcon")).transform.localPosition = new Vector3(0, -170, -1);
				}
			if (name == "BriefPopup")
				for (int i = 0; i < 3; i++) P.Button(P.Path(go, "Boosters"), "ButtonBooster" + (i + 1), -160 + 160 * i, -120, "ButtonBooster", 120, 120);
			var popup = P.Add(go, type);
			// The heart refill's face sprite, the language popup's button prefab and close, the option switches.
			if (cls == "HeartRefillPopup") P.Path(go, "Cube").AddSprite();
			if (cls == "LanguagePopup") { P.Set(popup, "languageButtonPrefab", P.Button((GameObject)null, "LanguageButton", 0, 0)); go.transform.Find("TransformNode/ButtonClose").localPosition = new Vector3(0, -400, -1); }
			if (cls == "OptionInGamePopup") foreach (var n in new[] { "buttonMusic", "buttonSound" }) P.Set(popup, n, MapScene.Switch(go, n, n == "buttonMusic" ? 0 : 200, 90));
			// A field declared as Button2D that the code casts to the subclass.
			if (cls == "SummaryFailPopup") P.Set(popup, "PermanantBoosterShop", P.Button(go, "PermanantBoosterShop", 0, -450, "Button2DMultiIdle"));
			if (HasField(type, "friendPanelPrefab") && (name == "BriefPopup" || name == "WinPopup" || name == "FailPopup"))
				P.Set(popup, "friendPanelPrefab", FriendPanel());
			P.Fill(popup, 1);
			// The shop's close stands below its panels' buy buttons.
			if (cls == "ShopPopup") ((Component)P.Get(popup, "ButtonClose")).transform.localPosition = new Vector3(0, -450, -1);
			// A side popup's root sits at the screen's bottom-left (SnapSidePopup.UpdateLayout), not at its centre as the
			// others do: its buttons go up from the screen's lower middle, not around that corner.
			if (IsA(type, "SnapSidePopup"))
				foreach (Transform child in go.transform)
					if (child.GetComponent(P.T("Button2D")) != null) child.localPosition += new Vector3(Screen.width / 2, Screen.height / 2 - 240, 0);
			if (cls == "SummaryWinPopup") WinStars(popup);
			// A message row of the inbox or of the friends' re-engagement list: a checkbox button with the friend's name,
			// the message, its icon (by action and item) and the friend's picture.
			if (cls == "MessageCenterPopup" || cls == "SocialReengagementPopup")
			{
				var bar = P.Button((GameObject)null, "MessageBar", 0, 0, cls == "MessageCenterPopup" ? "Button2DMessageBar" : "Button2DReengageBar", 540, 120);
				P.Fill(bar, 0);
				P.SwitchSprite(((Component)P.Get(bar, "Icon")).gameObject, "MSG_SendMap", "MSG_SendHeart", "MSG_SendMove", "MSG_SendGotTime", "MSG_GotMap",
					"MSG_GotHeart", "MSG_GotMove", "MSG_GotGotTime", "Social_InviteFriend", "Social_SendHeart", "Social_SendMove", "Social_SendTime");
				P.Set(popup, "MessageBarPerfab", bar.transform);
				// The rows' list scrolls inside the content, which hangs from the screen's top (SnapSidePopup.UpdateLayout).
				((Component)P.Get(popup, "Slider")).transform.SetParent((Transform)P.Get(popup, "contentGrp"), false);
			}
			// The weekly progress panel's clips, one a step: a win from a level to the next, or a fail at one (1 s each).
			if (cls == "ProgressBarPopup")
			{
				var panel = P.Add(go, "WeeklyProgressPanel");
				P.Fill(panel, 0);
				var clips = (Animation)P.Get(panel, "progressAnim");
				foreach (var step in new[] { "1winto2", "2winto3", "3wintoX", "1fail", "2fail", "3fail" }) clips.AddClip(new AnimationClip { name = step, length = 1f }, step);
			}
			if (cls == "WorldTransitionPopup") P.Set(popup, "WorldTransitionSlot", WorldCard());
			// The bought booster's icon plays its purchase clip ("StartAnim"), which ends in "Finish", where the popup closes.
			if (cls == "ShopConfirmPopup")
				foreach (var icon in new[] { "Icon_PlusMaxHeart", "Icon_GoldIdol", "Icon_DiamondIdol", "Icon_FastHeartCoolDown" })
					P.Animator(((Component)P.Get(popup, icon)).gameObject, new RuntimeAnimatorController { name = "ShopIcon" }.AddTransition("StartAnim", "Finish"));
			// The weekend's reward boxes (each its idle clip, reward picture and amount), laid out side by side for one to
			// three rewards, and the popup's clip per count ("reward1".."reward3", a second each).
			if (cls == "WeekendRewardPopup")
			{
				P.Set(popup, "rewardPanel", Enumerable.Range(1, 3).Select(i =>
				{
					var anim = P.Path(go, "RewardBox" + i + "/Anim");
					anim.AddComponent<Animation>().AddClip(new AnimationClip { name = "rewardbox_idle" }, "rewardbox_idle");
					P.Path(anim, "Reward").AddSprite();
					P.Text(anim, "Amount");
					return anim.transform.parent;
				}).ToArray());
				P.Set(popup, "boosterPanelPos", Enumerable.Range(0, 4).Select(n => new PresetPosition
				{
					pos = Enumerable.Range(0, 3).Select(i => new Vector3((i - (n - 1) / 2f) * 200, 0, 0)).ToArray(),
					active = Enumerable.Range(0, 3).Select(i => i < n).ToArray(),
				}).ToArray());
				P.Set(popup, "rewardAnimSprites", Enumerable.Range(1, 3).Select(i => P.Obj("RewardSprite" + i, go).AddSprite()).ToArray());
				var clips = (Animation)P.Get(popup, "mainAnim");
				for (int n = 1; n <= 3; n++) clips.AddClip(new AnimationClip { name = "reward" + n, length = 1f }, "reward" + n);
			}
			// The gate's unlock animations (the search's result, the gold purchase) end in the helper's SeqFinish event.
			if (cls == "ChapterGatePopup")
			{
				var helper = ((Component)P.Get(popup, "animHelper")).gameObject;
				P.Animator(helper, new RuntimeAnimatorController { name = "ChapterGate" });
				ClipEvents.On(helper, "RollResult", "SeqFinish", 2f);
				ClipEvents.On(helper, "PlayGoldUnlock", "SeqFinish", 2f);
				// The search's key: a won search shows the first sprite, a lost one another.
				P.SwitchSprite(go.transform.Find("Anim/Key/key1").gameObject, "key0", "key1", "key2", "key3", "key4");
			}
			if (cls == "GoldStorePopup")
			{
				var slot = P.Obj("GoldStoreSlot");
				P.Fill(P.Add(slot, "GoldStoreSlot"), 1);
				P.Set(popup, "slotPrefab", slot.transform);
				// The offers' list starts near the popup's top and runs down (GoldStorePopup.AddOfferItem).
				((Transform)P.Get(popup, "contentGrp")).localPosition = new Vector3(0, 300, 0);
			}
			// The level-complete banner's animation has ended at once, in its last stage.
			if (cls == "LevelCompletePopup") anim.GetComponent<Animator>().Play("LevelComplete_Stage4");
			return go.transform;
		}

		/// <summary>The win popup's star and gold-reward animations call back into the popup when they end (clip events):
		/// each star's reveal ("isShow", half a second), then the gold reward ("Show", which goes to its "Finish" state,
		/// where the gold flies to the panel; the clip runs a second and a half).</summary>
		static void WinStars(Component popup)
		{
			var gold = (Animator)P.Get(popup, "GoldRewardSequenceAnimator");
			gold.runtimeAnimatorController = new RuntimeAnimatorController { name = "GoldReward" }.AddTransition("Show", "Finish");
			P.Add(((Transform)P.Get(popup, "GoldIcon")).gameObject, "Transition");
			var gauge = ((Component)P.Get(popup, "starGauge")).transform;
			foreach (var target in new[] { gauge.Find("Star1"), gauge.Find("Star2"), gauge.Find("Star3"), gold.transform })
			{
				var helper = P.Add(target.gameObject, "AnimationHelper_WinpopupReference");
				P.Set(helper, "popup", popup);
				P.Set(helper, "GoldReward", gold);
				if (target == gold.transform) ClipEvents.On(target.gameObject, "Show", "GoldRewardCallback", 1.5f);
				else ClipEvents.On(target.gameObject, "isShow", "ShowButtonCallback", 0.5f);
			}
		}

		/// <summary>A world's card in the world-transition popup: its name and picture per world.</summary>
		static Transform WorldCard()
		{
			var go = P.Obj("WorldTransitionSlot");
			P.Anim(go);
			var slot = P.Add(go, "WorldTransitionSlot");
			P.Set(slot, "MapName", Enumerable.Range(1, Scenes.Worlds + 1).Select(i => "World " + i).ToArray());
			P.Set(slot, "MapPicture", P.Sprites(Enumerable.Range(1, Scenes.Worlds + 1).Select(i => "World" + i).ToArray()));
			P.Fill(slot, 0);
			return go.transform;
		}

		static Transform friendPanel;
		/// <summary>The friends' strip under a level's popups: a FriendPanel with its login panel, connect button and
		/// the sliding list of friend slots.</summary>
		static Transform FriendPanel()
		{
			if (friendPanel != null) return friendPanel;
			var go = P.Obj("FriendPanel");
			P.Animator(go, Controllers.Element);
			var fp = P.Add(go, "FriendPanel");
			if (fp == null) return null;
			var login = P.Obj("LoginPanel", go);
			P.Anim(P.Path(login, "ConnectButton"));
			var connect = P.Button(go, "ButtonConnect", 0, -40);
			var moveMe = P.Obj("MoveMe", go);
			P.Anim(P.Path(moveMe, "HourGlass"));
			var mm = P.Add(moveMe, "MoveMe");
			var slot = P.Obj("FriendSlot");
			P.Box(slot, 120, 120);
			P.Fill(P.Add(slot, "FriendSlot"), 1);
			P.Set(mm, "FriendSlotPrefab", slot.transform);
			P.Set(mm, "SeparatorPerfab", P.Obj("Separator").transform);
			P.Set(mm, "LoginPanel", login.transform);
			P.Set(mm, "HourGlass", moveMe.transform.Find("HourGlass"));
			P.Fill(mm, 1);
			P.Set(fp, "LoginPanel", login.transform);
			P.Set(fp, "ButtonConnect", connect);
			P.Set(fp, "MoveMe", mm);
			P.Fill(fp, 1);
			return friendPanel = go.transform;
		}

		static bool IsA(Type t, string name) { for (; t != null; t = t.BaseType) if (t.Name == name) return true; return false; }
		static bool HasField(Type t, string f) { for (; t != null; t = t.BaseType) if (t.GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly) != null) return true; return false; }
	}
}
