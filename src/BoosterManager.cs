/*
 * Keeps the game's booster definitions and per-booster UI state. Init loads the definitions from
 * the user XML file, or copies the bundled default when ForceCopy is on or the load yields
 * nothing. Start sets the static instance and the start-game booster list, so both Start and Init
 * must run before other calls. State changes flow from boosterStatusList to the registered GUI and
 * select/deselect callbacks; several methods invoke those callbacks unchecked, so they must be
 * registered first. Owned counts go through the gift manager keyed by BoosterData.BoosterDict, and
 * Update polls scene messages each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class BoosterManager : MonoBehaviour
{
	public delegate void UpdateBoosterGUI(List<BoosterStatus> boosterStatusList);

	public delegate void SelectActiveInGameBoosterCallBack(BoosterStatus selectBooster);

	public delegate void DeselectInGameBoosterCallBack();

	/// <summary>
	/// Definitions set by Init; every lookup searches its Boosters list, so calls before Init hit a
	/// null reference.
	/// </summary>
	private BoosterData boosterData;

	public const int FART_HEART_COOLDOWN_VALUE = 900;

	/// <summary>
	/// Start-game booster types chosen for the next level; AddStartBooster keeps it free of
	/// duplicates.
	/// </summary>
	private List<BoosterTypeDef> currentBooster;

	/// <summary>
	/// When true, Init replaces whatever the user file held with the bundled default.
	/// </summary>
	public bool ForceCopy = true;

	public static BoosterManager inst;

	public Transform DestroyObjectBoosterEffect;

	public Transform ShuffleBoardBoosterEffect;

	public Transform RemoveColorCubeBoosterEffect;

	public Transform NoTimeLimitationBoosterEffect;

	/// <summary>
	/// AddTemporaryGold keeps the balance within [minTmpGold, maxTmpGold]. Both are 0 until
	/// SetupTemporaryGoldAndResetMinMaxLimit runs, so before that only adds that bring the total to
	/// exactly 0 succeed.
	/// </summary>
	private int minTmpGold = 0;

	private int maxTmpGold = 0;

	private BoosterTypeDef latestUnlockInGameBoosterType;

	private BoosterStatus currentBoosterStatus;

	/// <summary>
	/// True between SelectInGameBooster and RemoveAllInGameBooster; it tells the latter whether the
	/// BoosterActive scene state was entered and must be left.
	/// </summary>
	private bool _isBoosterActive;

	private List<BoosterTypeDef> resultOfAvaliableBooster;

	/// <summary>
	/// Per-booster UI state, built by CreateBoosterStatusList and emptied by
	/// updateAllBoosterStatus.
	/// </summary>
	private List<BoosterStatus> boosterStatusList;

	private UpdateBoosterGUI updateBoosterGUIFunction;

	private SelectActiveInGameBoosterCallBack selectInGameBoosterCallBack;

	private DeselectInGameBoosterCallBack deSelectInGameBoosterCallBack;

	private Action<bool> tempCallback;

	private Booster tempBooster;

	public BoosterTypeDef LatestInGameBoosterUnlock
	{
		get
		{
			return latestUnlockInGameBoosterType;
		}
		set
		{
			latestUnlockInGameBoosterType = value;
		}
	}

	public int CurrentTemporaryGold { get; private set; }

	public BoosterStatus CurrentActiveIngameBooster
	{
		get
		{
			return currentBoosterStatus;
		}
		// Clearing the selection also resets the target to (-1, -1), so a cleared booster never
		// keeps a stale target; Init goes through here too.
		private set
		{
			currentBoosterStatus = value;
			if (value == null)
			{
				BoosterTargetBoardPosition = new Vector2(-1f, -1f);
			}
		}
	}

	public Vector2 BoosterTargetBoardPosition { get; private set; }

	private void Start()
	{
		inst = this;
		currentBooster = new List<BoosterTypeDef>();
	}

	/// <summary>
	/// The user file is tried first, and the default copy then overwrites it unless ForceCopy is
	/// off and the load succeeded.
	/// </summary>
	public void Init()
	{
		boosterData = Load();
		resultOfAvaliableBooster = new List<BoosterTypeDef>();
		if (ForceCopy || boosterData == null)
		{
			boosterData = CloneFromDefault();
		}
		CurrentActiveIngameBooster = null;
		boosterStatusList = new List<BoosterStatus>();
		latestUnlockInGameBoosterType = BoosterTypeDef.NoBooster;
	}

	public Booster GetBooster(BoosterTypeDef bt)
	{
		return boosterData.Boosters.Find((Booster m) => m.BoosterType == bt);
	}

	public int GetCostFromBoosterType(BoosterTypeDef type)
	{
		Booster booster = boosterData.Boosters.Find((Booster m) => m.BoosterType == type);
		return booster.Cost;
	}

	/// <summary>
	/// Matches an InGame booster whose AvailableAfterLevel is one below levelId; for example,
	/// levelId 5 matches AvailableAfterLevel 4. The match is also recorded in
	/// LatestInGameBoosterUnlock, and NoBooster is recorded when nothing matches.
	/// </summary>
	public BoosterTypeDef GetInGameBoosterUnlockAtCurrentLevelId(int levelId)
	{
		Booster booster = boosterData.Boosters.FirstOrDefault((Booster b) => b.UsageType == BoosterUsageTypeDef.InGame && b.AvailableAfterLevel == levelId - 1);
		if (booster != null)
		{
			latestUnlockInGameBoosterType = booster.BoosterType;
			return booster.BoosterType;
		}
		latestUnlockInGameBoosterType = BoosterTypeDef.NoBooster;
		return latestUnlockInGameBoosterType;
	}

	public void SetupBoosterGuiUpdater(UpdateBoosterGUI updateBooster)
	{
		updateBoosterGUIFunction = updateBooster;
	}

	public void SetupSelectedInGameBoosterCallBack(SelectActiveInGameBoosterCallBack selectCallBack, DeselectInGameBoosterCallBack deselectCallBack)
	{
		selectInGameBoosterCallBack = selectCallBack;
		deSelectInGameBoosterCallBack = deselectCallBack;
	}

	/// <summary>
	/// Sets the allowed range to [0, currentGold]. With 100, AddTemporaryGold(-30) gives 70 and
	/// returns true, but a following AddTemporaryGold(50) would give 120, so it returns false and
	/// the balance stays 70.
	/// </summary>
	public void SetupTemporaryGoldAndResetMinMaxLimit(int currentGold)
	{
		CurrentTemporaryGold = currentGold;
		minTmpGold = 0;
		maxTmpGold = currentGold;
	}

	/// <summary>
	/// Keeps the old limits, so the balance can fall outside them; after that, only adds that bring
	/// it back inside succeed.
	/// </summary>
	public void SetupTemporaryGoldOlny(int currentGold)
	{
		CurrentTemporaryGold = currentGold;
	}

	/// <summary>
	/// The add is applied whole or not at all.
	/// </summary>
	public bool AddTemporaryGold(int amount)
	{
		int curGold = CurrentTemporaryGold + amount;
		if (curGold <= maxTmpGold && curGold >= minTmpGold)
		{
			CurrentTemporaryGold += amount;
			return true;
		}
		return false;
	}

	public bool CheckBoosterAvailable(BoosterTypeDef bt)
	{
		return currentBooster.Contains(bt) ? true : false;
	}

	public void RemoveBooster(BoosterTypeDef bt)
	{
		currentBooster.Remove(bt);
	}

	public bool IsBoosterUnlocked(BoosterTypeDef bt)
	{
		return false;
	}

	public void SetTargetForInGameBooster(Vector2 targetpositionInBoard)
	{
		BoosterTargetBoardPosition = targetpositionInBoard;
	}

	/// <summary>
	/// Returns the live list, so changes made by the caller change the manager's selection.
	/// </summary>
	public List<BoosterTypeDef> GetStartGameBooster()
	{
		return currentBooster;
	}

	/// <summary>
	/// The usage check uses a flag test, so a booster marked for start-game plus other uses still
	/// qualifies. AvailableAfterLevel must be strictly below the last unlocked node id: with node
	/// 4, a booster at 3 passes and one at 4 does not.
	/// </summary>
	public bool AddStartBooster(BoosterTypeDef boosterType)
	{
		if (boosterData.Boosters.Find((Booster m) => (m.UsageType & BoosterUsageTypeDef.StartGame) > 0 && m.AvailableAfterLevel < UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(true) && m.BoosterType == boosterType) != null && !currentBooster.Contains(boosterType))
		{
			currentBooster.Add(boosterType);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the start list from every status in the Selected state, in boosterStatusList order.
	/// </summary>
	public void SaveCurrentStarGameBoosterStatueToList()
	{
		currentBooster.Clear();
		foreach (BoosterStatus boosterStatus in boosterStatusList)
		{
			if (boosterStatus.CurrentState == BoosterState.Selected)
			{
				currentBooster.Add(boosterStatus.BoosterType);
			}
		}
	}

	public void ClearCurrentStarGameBoosterStatueToList()
	{
		currentBooster.Clear();
	}

	/// <summary>
	/// Returns null when the list is empty or has no entry for the type.
	/// </summary>
	public BoosterStatus GetBoosterStatus(BoosterTypeDef type)
	{
		if (boosterStatusList.Count > 0)
		{
			return boosterStatusList.FirstOrDefault((BoosterStatus b) => b.BoosterType == type);
		}
		return null;
	}

	public void InitBoosterConfig()
	{
	}

	/// <summary>
	/// Calls updateAllBoosterStatus first, which clears boosterStatusList and the active selection.
	/// The Clear empties the list handed out by the previous call, because the field still refers
	/// to it. Usage must equal the given int exactly.
	/// </summary>
	public List<BoosterTypeDef> GetAvaliableBoosterByType(int boosterUsageType)
	{
		resultOfAvaliableBooster.Clear();
		updateAllBoosterStatus();
		resultOfAvaliableBooster = (from b in boosterData.Boosters
			where b.UsageType == boosterUsageType
			select b into bs
			select bs.BoosterType).ToList();
		return resultOfAvaliableBooster;
	}

	public void ReloadAllBoosterStatus()
	{
		updateAllBoosterStatus();
	}

	/// <summary>
	/// Creates one Enable status per type, in the given order; a repeated type gets two entries,
	/// and lookups only ever see the first.
	/// </summary>
	public void CreateBoosterStatusList(List<BoosterTypeDef> types)
	{
		boosterStatusList.Clear();
		foreach (BoosterTypeDef type in types)
		{
			List<BoosterStatus> list = boosterStatusList;
			BoosterStatus obj = new BoosterStatus();
			obj.BoosterType = type;
			obj.CurrentState = BoosterState.Enable;
			list.Add(obj);
		}
	}

	/// <summary>
	/// The active booster is cleared first, because SetActiveBoosterStatus can set it but never
	/// clears it.
	/// </summary>
	public void SetSelectedInGameBooster(BoosterTypeDef type)
	{
		CurrentActiveIngameBooster = null;
		SetActiveBoosterStatus(type, BoosterState.Selected);
	}

	/// <summary>
	/// Toggles the status: Enable becomes Selected, and any other state becomes Enable. Both
	/// callbacks then run unchecked, and the select callback receives the status even when it was
	/// just deselected. An unknown type does nothing at all.
	/// </summary>
	public void SetSelectedStartGameBooster(BoosterTypeDef type)
	{
		CurrentActiveIngameBooster = null;
		BoosterStatus boosterStatus = boosterStatusList.FirstOrDefault((BoosterStatus b) => b.BoosterType == type);
		if (boosterStatus != null)
		{
			if (boosterStatus.CurrentState == BoosterState.Enable)
			{
				boosterStatus.CurrentState = BoosterState.Selected;
				PlaySelectedBoosterSound(type);
			}
			else
			{
				boosterStatus.CurrentState = BoosterState.Enable;
				PlayDeselectedBoosterSound(type);
			}
			selectInGameBoosterCallBack(boosterStatus);
			updateBoosterGUIFunction(boosterStatusList);
		}
	}

	/// <summary>
	/// Same toggle, but with no sounds and no select callback.
	/// </summary>
	public void SetSelectedStartGameBoosterWithoutCallBack(BoosterTypeDef type)
	{
		CurrentActiveIngameBooster = null;
		BoosterStatus boosterStatus = boosterStatusList.FirstOrDefault((BoosterStatus b) => b.BoosterType == type);
		if (boosterStatus != null)
		{
			if (boosterStatus.CurrentState == BoosterState.Enable)
			{
				boosterStatus.CurrentState = BoosterState.Selected;
			}
			else
			{
				boosterStatus.CurrentState = BoosterState.Enable;
			}
			updateBoosterGUIFunction(boosterStatusList);
		}
	}

	/// <summary>
	/// Callbacks are null-checked here, so this can run before they are registered.
	/// </summary>
	public void EnableAllBooster()
	{
		CurrentActiveIngameBooster = null;
		foreach (BoosterStatus state in boosterStatusList)
		{
			state.CurrentState = BoosterState.Enable;
		}
		if (updateBoosterGUIFunction != null)
		{
			updateBoosterGUIFunction(boosterStatusList);
		}
		if (deSelectInGameBoosterCallBack != null)
		{
			deSelectInGameBoosterCallBack();
		}
	}

	/// <summary>
	/// Sets the named booster's state and derives one state for every other InGame booster. For
	/// example, with A, B and C all Enable, selecting A makes A Selected and the active booster,
	/// and B and C Disable; selecting A again returns all three to Enable. Execute disables the
	/// others and None sets them to None.
	/// </summary>
	public void SetActiveBoosterStatus(BoosterTypeDef type, BoosterState newState)
	{
		// State given to the other in-game boosters; each case below overwrites it.
		BoosterState boosterState = BoosterState.Enable;
		BoosterStatus boosterStatus = boosterStatusList.FirstOrDefault((BoosterStatus bb) => bb.BoosterType == type);
		if (boosterStatus != null)
		{
			if (boosterStatus.BoosterType == type)
			{
				switch (newState)
				{
				case BoosterState.Enable:
					boosterState = BoosterState.Enable;
					boosterStatus.CurrentState = newState;
					PlayDeselectedBoosterSound(type);
					break;
				case BoosterState.Disable:
					boosterState = BoosterState.Disable;
					boosterStatus.CurrentState = newState;
					break;
				case BoosterState.Selected:
					if (boosterStatus.CurrentState == BoosterState.Enable)
					{
						boosterState = BoosterState.Disable;
						boosterStatus.CurrentState = newState;
						CurrentActiveIngameBooster = boosterStatus;
						PlaySelectedBoosterSound(type);
					}
					else
					{
						boosterState = BoosterState.Enable;
						boosterStatus.CurrentState = BoosterState.Enable;
						PlayDeselectedBoosterSound(type);
					}
					break;
				case BoosterState.Execute:
					boosterState = BoosterState.Disable;
					boosterStatus.CurrentState = newState;
					break;
				case BoosterState.None:
					boosterStatus.CurrentState = newState;
					boosterState = BoosterState.None;
					break;
				}
			}
			// Only InGame-usage boosters take the derived state; other boosters keep their own.
			List<BoosterStatus> list = (from bb in boosterStatusList
				where bb.BoosterType != type
				select bb).ToList();
			foreach (BoosterStatus item in list)
			{
				if (GetBooster(item.BoosterType).UsageType == BoosterUsageTypeDef.InGame)
				{
					item.CurrentState = boosterState;
				}
			}
		}
		// This runs even when the type has no status, so the callbacks and the GUI still fire.
		if (CurrentActiveIngameBooster != null)
		{
			selectInGameBoosterCallBack(CurrentActiveIngameBooster);
		}
		else
		{
			deSelectInGameBoosterCallBack();
		}
		updateBoosterGUIFunction(boosterStatusList);
	}

	public List<BoosterTypeDef> GetAvailableBooster(TALRORALevelData.OBJECTIVE objective, TALRORALevelData.CONSTRAINT constraint, int usageType)
	{
		List<BoosterTypeDef> list = new List<BoosterTypeDef>();
		return list;
	}

	/// <summary>
	/// Types without a gift mapping are ignored.
	/// </summary>
	public void AddBooster(BoosterTypeDef boosterType)
	{
		if (BoosterData.BoosterDict.ContainsKey(boosterType))
		{
			PPLSDK.GiftManager.AddGift(BoosterData.BoosterDict[boosterType]);
		}
	}

	public int GetNumberBooster(BoosterTypeDef boosterType)
	{
		if (!BoosterData.BoosterDict.ContainsKey(boosterType))
		{
			return 0;
		}
		return PPLSDK.GiftManager.GetGiftCount(BoosterData.BoosterDict[boosterType]);
	}

	/// <summary>
	/// Spends an owned booster if the gift manager allows it: the callback gets true, then the GUI
	/// count is refreshed. Otherwise the callback goes to the gold purchase helper.
	/// </summary>
	public void UseBooster(BoosterTypeDef boosterType, Action<bool> callback, Analytics.ScreenType screenType)
	{
		if (PPLSDK.GiftManager.UseGift(BoosterData.BoosterDict[boosterType]))
		{
			callback(true);
			GUIManager.inst.UpdateBoosterAmount();
			return;
		}
		GoldBuyHelper.BuyInGameBooster(boosterType, callback, screenType);
	}

	public bool UseInGameBooster(BoosterTypeDef bt, Action<bool> callback)
	{
		return true;
	}

	/// <summary>
	/// If a booster was already held, the GUI unselects all boosters first. In both cases the
	/// booster is recorded and the BoosterActive scene state is entered, and the method returns
	/// true.
	/// </summary>
	public bool SelectInGameBooster(BoosterTypeDef bt)
	{
		if (tempBooster == null)
		{
			tempBooster = GetBooster(bt);
			_isBoosterActive = true;
			SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.BoosterActive);
			return true;
		}
		GUIManager.inst.UnSelectAllBooster();
		tempBooster = GetBooster(bt);
		_isBoosterActive = true;
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.BoosterActive);
		return true;
	}

	/// <summary>
	/// Repeated calls do not switch scenes again, because _isBoosterActive is false after the first
	/// call.
	/// </summary>
	public void RemoveAllInGameBooster()
	{
		tempBooster = null;
		tempCallback = null;
		if (_isBoosterActive)
		{
			SceneStateManager.SwitchToPreviousScene();
		}
		_isBoosterActive = false;
	}

	public bool IsAnyActiveInGameBooster()
	{
		if (tempBooster != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Acts only on "InGameBooster": it deducts tempBooster.Cost when gold covers it, reports the
	/// outcome, then clears the pending booster and callback. _isBoosterActive is left as it was.
	/// </summary>
	public void GetGoldCallback(string param)
	{
		if (param == "InGameBooster")
		{
			bool obj = false;
			if (UserItemHandler.GetInstance().Controller.Gold >= tempBooster.Cost)
			{
				UserItemHandler.GetInstance().Controller.Gold -= tempBooster.Cost;
				obj = true;
			}
			if (tempCallback != null)
			{
				tempCallback(obj);
			}
			tempCallback = null;
			tempBooster = null;
		}
	}

	/// <summary>
	/// Returns the same four types whatever the objective.
	/// </summary>
	public List<BoosterTypeDef> GetAvaliableBoosterTypeFromLevelType(TALRORALevelData.OBJECTIVE levelObjective)
	{
		List<BoosterTypeDef> list = new List<BoosterTypeDef>();
		list.Add(BoosterTypeDef.ShuffleBoard);
		list.Add(BoosterTypeDef.DestroyObject);
		list.Add(BoosterTypeDef.NoTimeLimitation);
		list.Add(BoosterTypeDef.RemoveColorCube);
		return list;
	}

	/// <summary>
	/// Unlisted types play no sound.
	/// </summary>
	public void PlaySelectedBoosterSound(BoosterTypeDef type)
	{
		switch (type)
		{
		case BoosterTypeDef.DestroyObject:
			AudioManager.inst.PlaySound(4001);
			break;
		case BoosterTypeDef.NoTimeLimitation:
			AudioManager.inst.PlaySound(4003);
			break;
		case BoosterTypeDef.RemoveColorCube:
			AudioManager.inst.PlaySound(4004);
			break;
		case BoosterTypeDef.ShuffleBoard:
			AudioManager.inst.PlaySound(4002);
			break;
		case BoosterTypeDef.StunBoss:
			AudioManager.inst.PlaySound(4005);
			break;
		case BoosterTypeDef.Random_Surround_Tilebombs:
			AudioManager.inst.PlaySound(4016);
			break;
		case BoosterTypeDef.Random_Color_Tilebombs:
			AudioManager.inst.PlaySound(4018);
			break;
		case BoosterTypeDef.Random_Line_Tilebombs:
			AudioManager.inst.PlaySound(4017);
			break;
		}
	}

	public void PlayDeselectedBoosterSound(BoosterTypeDef type)
	{
		switch (type)
		{
		case BoosterTypeDef.DestroyObject:
			AudioManager.inst.PlaySound(4006);
			break;
		case BoosterTypeDef.NoTimeLimitation:
			AudioManager.inst.PlaySound(4008);
			break;
		case BoosterTypeDef.RemoveColorCube:
			AudioManager.inst.PlaySound(4009);
			break;
		case BoosterTypeDef.ShuffleBoard:
			AudioManager.inst.PlaySound(4007);
			break;
		case BoosterTypeDef.StunBoss:
			AudioManager.inst.PlaySound(4010);
			break;
		case BoosterTypeDef.Random_Surround_Tilebombs:
			AudioManager.inst.PlaySound(4019);
			break;
		case BoosterTypeDef.Random_Color_Tilebombs:
			AudioManager.inst.PlaySound(4021);
			break;
		case BoosterTypeDef.Random_Line_Tilebombs:
			AudioManager.inst.PlaySound(4020);
			break;
		}
	}

	/// <summary>
	/// Non-empty bundled text is parsed and also written verbatim to the user file, so the next
	/// Load finds it; empty text yields null.
	/// </summary>
	private BoosterData CloneFromDefault()
	{
		string text = FileManager.LoadAppFile("BoosterData.xml");
		if (text != string.Empty)
		{
			BoosterData boosterData = XML.DeserializeObject<BoosterData>(text);
			FileManager.SaveUserFile("BoosterData.xml", text);
			return boosterData;
		}
		return null;
	}

	private BoosterData DebugGenerate()
	{
		BoosterData boosterData = new BoosterData();
		boosterData.Boosters = new List<Booster>();
		boosterData.Boosters.Add(new Booster());
		if (boosterData != null)
		{
			string data = XML.SerializeObject(boosterData);
			FileManager.SaveUserFile("BoosterData.xml", data);
			return boosterData;
		}
		return null;
	}

	/// <summary>
	/// An empty user file yields null, which makes Init fall back to the default.
	/// </summary>
	private BoosterData Load()
	{
		string data = FileManager.LoadUserFile("BoosterData.xml");
		if (data != string.Empty)
		{
			BoosterData result = XML.DeserializeObject<BoosterData>(data);
			return result;
		}
		return null;
	}

	/// <summary>
	/// A booster is unlocked when AvailableAfterLevel is strictly below the last unlocked node id;
	/// with node 5, level 4 unlocks and level 5 does not. The flags change only the in-memory data.
	/// </summary>
	private void updateAllBoosterStatus()
	{
		int lastUnlockedNodeId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(true);
		CurrentActiveIngameBooster = null;
		boosterStatusList.Clear();
		foreach (Booster booster in boosterData.Boosters)
		{
			if (booster.AvailableAfterLevel < lastUnlockedNodeId)
			{
				booster.UnlockBooster = true;
			}
			else
			{
				booster.UnlockBooster = false;
			}
		}
	}

	/// <summary>
	/// Exact match on AvailableAfterLevel with no usage filter and no offset, unlike
	/// GetInGameBoosterUnlockAtCurrentLevelId.
	/// </summary>
	public Booster GetBoosterAvailableAfterLevel(int levelId)
	{
		return boosterData.Boosters.Find((Booster b) => b.AvailableAfterLevel == levelId);
	}

	/// <summary>
	/// Reads messages for destination 30. For each message of event type 4, which the log labels a
	/// cancel, all boosters are unselected if the GUI aim is ready. The queue is then cleared so
	/// each message is handled once.
	/// </summary>
	private void CheckSceneStateMessage()
	{
		List<MessageData> messageDataListFromDestination = SceneStateManager.GetMessageDataListFromDestination(30);
		if (messageDataListFromDestination != null && messageDataListFromDestination.Count > 0)
		{
			Utils.LogWarning("BoosterManager.CheckSceneStateMessage() MSG.Count: " + messageDataListFromDestination.Count);
			foreach (MessageData item in messageDataListFromDestination)
			{
				if (item.EventType == 4 && GUIManager.inst.IsBoosterAimReady)
				{
					Utils.LogWarning("BoosterManager.CheckSceneStateMessage() msg.EventType: SceneEvent.Cancel");
					GUIManager.inst.UnSelectAllBooster();
				}
			}
			SceneStateManager.ClearMessageDataFromDestination(30);
		}
	}

	public void Update()
	{
		CheckSceneStateMessage();
	}
}
