/*
 * Records gameplay, purchase, heart and weekly-event analytics by building string-keyed parameter
 * dictionaries and passing them to AnalyticsCenter under fixed event names. Most events start from
 * getDefaultParameters, while store, IAP, front-screen, heart-menu and report events use bare
 * dictionaries. The single instance also accumulates per-level counters (power-ups used, start
 * power-ups bought, extra moves, friends invited) that LevelCompleted reports and then clears.
 * PersistentStorage keeps the state that must outlive a session, such as first-success flags,
 * per-level attempt counts and the timestamps that limit daily reports to one per day.
 * Weekly-event methods log nothing unless the user is currently in the event.
 */
using System;
using System.Collections.Generic;
using System.Text;

using NorneRel.AssetBundle;


public class AnalyticsHelper : Analytics {

    private static AnalyticsHelper _instance;

    public AnalyticsHelper() {
    }

    public enum BoardActionType
    {
		VerBombCreated,
		HorBombCreated,
		SurBombCreated,
		CrossBombCreated,
		SuperBombCreated
	}
	
	/// <summary>
	/// Logs the enum member name, so renaming a member changes the reported value.
	/// </summary>
	public void GameBoardAction( BoardActionType type ) {
		GameBoardAction( type.ToString() );
	}
	
	public struct FromScreen
	{
		public static string StarterPackPopup = "StarterPackPopup";
		public static string HeartPackPopup = "HeartPackPopup";
		public static string AdsPromotionPopup = "AdsPromotionPopup";
	}
	
	public enum ItemType {
		RefillHeart,
		AddMoves,
		MapPieces,
		RemoveObj,
		Shuffle,
		TimeStop,
		RemoveObjType,
		AddTime
	};

	public void SelectItem( ItemType type) {
		SelectItem(type.ToString());
	}

	/// <summary>
	/// When the user is in the weekly event, the same item also produces a WeeklyBoosterGet event
	/// with isPreBooster false.
	/// </summary>
	public void GetItem( ItemType type) {
		GetItem(type.ToString());

		if (isUserInWeeklyEvent()) {
			WeeklyBoosterGet(type.ToString(), false);
		}
	}

    /// <summary>
    /// Lazily creates the shared instance. On that first call only, it captures the current heart
    /// count for OutOfHearts and runs both daily reports; the nested getInstance calls return the
    /// instance just assigned rather than recursing further.
    /// </summary>
    public static AnalyticsHelper getInstance() {
        if (_instance == null) {
            _instance = new AnalyticsHelper();

            // set the starting heart count
            startingHearts = UserItemHandler.GetInstance().Controller.Hearts;

            // daily report
            getInstance().DailyReportOfGold();
            getInstance().DailyReportOfMaxLevel();
        }
        return _instance;
    }

	public void VisitPauseScreenAds(){
		Dictionary<string,string> parameters = getDefaultParameters();
		AnalyticsCenter.getInstance().logEventWithParameters("404_VisitPauseScreenAd",
			parameters);
		
	}
	
	public void VisitCrossPromoScreenAds(string url) {
        Dictionary<string, string> parameters = getDefaultParameters();
        parameters.Add("VisitingURL", url);
        AnalyticsCenter.getInstance().logEventWithParameters("405_VisitComingSoonAd",
            parameters);
    }

	/// <summary>
	/// The dictionary is reused across events: Result is removed after the LevelPlayed event so the
	/// success event does not carry it, and because Dictionary.Add throws on duplicate keys, no key
	/// may be added twice. The several bomb counts and the drag distance are accepted but never
	/// logged.
	/// </summary>
	public void LevelSuccess(int score, int movesUsed, string moveConstraint, int playCount, int thirdStarScoreGoal, int verticalBombCreate, int horizontalBombCreate, int surroundBombCreate, int crossBombCreate, int superbombCreate, float medianDragDistance) {
		
		Dictionary<string, string> dict = getDefaultParameters();
		dict.Add("LevelNumber", padZeroes(_lastLevelStarted));
		dict.Add("Result", "Success");
		AnalyticsCenter.getInstance().logEventWithParameters("103_LevelPlayed", dict);

		dict.Remove("Result");
		dict.Add("LevelType", _lastLevelType);
		dict.Add("Score", "" + score);
		dict.Add("MovesUsed", "" + movesUsed);
		dict.Add("MoveConstraint", moveConstraint);
		dict.Add("3rdStarScoreGoal", "" + thirdStarScoreGoal);
		AnalyticsCenter.getInstance().logEventWithParameters("101_LevelSuccess", dict);

		// The first-success event is logged only when SetStringIfNotExist returns true, so each
		// level reports it once per stored data set.
		if (PersistentStorage.SetStringIfNotExist("LevelSuccessFirst_" + padZeroes(_lastLevelStarted), string.Empty) ) {
			Dictionary<string, string> dict2 = getDefaultParameters();
			dict2.Add("LevelNumber", padZeroes(_lastLevelStarted));
			dict2.Add("PlayCount", "" + playCount);
			AnalyticsCenter.getInstance().logEventWithParameters("105_LevelSuccessFirst", dict2);
		}
		
		// Sends the same fields as the success event under a name that includes the padded level
		// number.
		AnalyticsCenter.getInstance().logEventWithParameters("903_LevelSuccess_" + padZeroes(_lastLevelStarted), dict, false, true);
	}
	
	/// <summary>
	/// Follows the same reuse pattern as LevelSuccess; percentComplete is expected as a fraction
	/// and is scaled to a percentage, e.g. 0.42 becomes "42".
	/// </summary>
	public void LevelFailed(int score, float percentComplete, int verticalBombCreate, int horizontalBombCreate, int surroundBombCreate, int crossBombCreate, int superbombCreate, float medianDragDistance) {
		
		Dictionary<string, string> dict = getDefaultParameters();
		dict.Add("LevelNumber", padZeroes(_lastLevelStarted));
		dict.Add("Result", "Failure");
		AnalyticsCenter.getInstance().logEventWithParameters("103_LevelPlayed", dict);

		dict.Remove("Result");
		dict.Add("LevelType", _lastLevelType);
		dict.Add("Score", "" + score);
		dict.Add("PercentComplete", "" + percentComplete*100f);
		AnalyticsCenter.getInstance().logEventWithParameters("102_LevelFailed", dict);
		
		AnalyticsCenter.getInstance().logEventWithParameters("904_LevelFailed_" + padZeroes(_lastLevelStarted), dict, false, true);
	}
	
	public void SelectGold(string productId) {

        UnityEngine.Debug.LogWarning("AnalyticsHelper.SelectGold : " + productId);

		Dictionary<string,string> parameters = getDefaultParameters();
		
		// Dots become underscores, e.g. "gold.pack.1" becomes "gold_pack_1".
		productId = productId.Replace(".","_");
		
		
		parameters.Add("ProductID", productId);
		
		AnalyticsCenter.getInstance().logEventWithParameters("207_SelectGold",
			parameters);
	}
	
	public void GetGold(string productId, string fromScreen) {
		
        Dictionary<string, string> parameters = getDefaultParameters();
        // ProductID is added before the replacement, so this event keeps the dotted id; only the
        // IAP event from GetIAPGold receives the underscored form.
        parameters.Add("ProductID", productId);
		
		productId = productId.Replace(".","_");
		parameters.Add("FromScreen", fromScreen);
		
		GetIAPGold(productId);
		
        AnalyticsCenter.getInstance().logEventWithParameters("203_GetGold",
            parameters);

		// The first-purchase event reuses the same parameters and fires only when the flag key is
		// newly stored.
		if (PersistentStorage.SetStringIfNotExist("FirstGoldPurchaseDone", string.Empty)) {
			AnalyticsCenter.getInstance().logEventWithParameters("206_GetGoldFirst",
				parameters);
		}
	}

	public void VisitLink(string url) {
		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("VisitingURL", url);
		AnalyticsCenter.getInstance().logEventWithParameters("406_VisitExternalURL",
			parameters);
	}

	
	public void ViewAdvertisement(string adPoint) {
		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("AdPoint", adPoint);
		AnalyticsCenter.getInstance().logEventWithParameters("407_ViewAdvertisement",
			parameters);
	}

	public void GetJungleStoreItem(string itemName)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"Product", itemName}
		};
		
		AnalyticsCenter.getInstance().logEventWithParameters("JungleStorePurchases", param);
	}

	public void GetIAPGold(string productID)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"Product", productID}
		};
		
		AnalyticsCenter.getInstance().logEventWithParameters("IAP", param);
	}

	public void FrontScreenButtonClicked(string buttonName)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"ButtonName", buttonName}
		};
		
        AnalyticsCenter.getInstance().logEventWithParameters("FrontScreenUI_Button_Clicked", param);
	}

	public enum HeartMenuOption
	{
		AskFriends,
		RefillGold,
		WatchAd
	}
	
	/// <summary>
	/// Selected and Completed both log FillUpHeartsMenu and differ only in the key, OptionSelected
	/// or PayoutMade; the OutOfHearts pair below works the same way.
	/// </summary>
	public void FillUpHeartsSelected(HeartMenuOption option)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"OptionSelected", option.ToString()}
		};
		
        AnalyticsCenter.getInstance().logEventWithParameters("FillUpHeartsMenu", param);
	}

	public void FillUpHeartsCompleted(HeartMenuOption option)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"PayoutMade", option.ToString()}
		};
		
        AnalyticsCenter.getInstance().logEventWithParameters("FillUpHeartsMenu", param);
	}

	public void OutOfHeartsSelected(HeartMenuOption option)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"OptionSelected", option.ToString()}
		};
		
        AnalyticsCenter.getInstance().logEventWithParameters("OutOfHeartsMenu", param);
	}
	
	public void OutOfHeartsCompleted(HeartMenuOption option)
	{
		Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{"PayoutMade", option.ToString()}
		};
		
        AnalyticsCenter.getInstance().logEventWithParameters("OutOfHeartsMenu", param);
	}

	//Level Completed event triggers

	//powerups
	private static int numberOfTimesHeartsRanOut = 0;
	/// <summary>
	/// Set once, when the singleton is first created.
	/// </summary>
	private static int startingHearts;
	/// <summary>
	/// Per-level counters keyed by power-up name; they grow between LevelCompleted calls, which
	/// resets them.
	/// </summary>
	private Dictionary<string, int> powerUpsUsed = new Dictionary<string, int>();
	private Dictionary<string, int> startPowerUpsBought = new Dictionary<string, int>();
	private int extraMovesBought = 0;
	private int friendsInvited = 0;

	//record any powerups used
	public void AddPowerUpUsed(string powerUpName)
	{
		if (powerUpsUsed.ContainsKey(powerUpName))
		{
			// Increments the stored count by one; the pre-increment result is then assigned back
			// to the same key.
			powerUpsUsed[powerUpName] = ++powerUpsUsed[powerUpName];
		}
		else
		{
			powerUpsUsed[powerUpName] = 1;
		}
	}

	//record any start powerups bought
	public void AddStartPowerUpBought(string powerUpName)
	{
		if (startPowerUpsBought.ContainsKey(powerUpName))
		{
			startPowerUpsBought[powerUpName] = ++startPowerUpsBought[powerUpName];
		}
		else
		{
			startPowerUpsBought[powerUpName] = 1;
		}
	}

	//record any extra moves bought
	public void AddExtraMovesBought()
	{
		extraMovesBought += 1;
	}

	//reset friends invited
	public void ResetFriendsInvited()
	{
		friendsInvited = 0;
	}
	//record friends invited
	public void AddFriendsInvited(int friendsInvited)
	{
		// Adds to the running total rather than replacing it, so repeated invites accumulate until
		// the next reset or LevelCompleted.
		this.friendsInvited += friendsInvited;
	}

	//Stats

	public void LevelCompleted(bool completed, int score, List<int> scoreTargets)
	{
		string levelIndex = padZeroes(_lastLevelStarted);
		// This key is written by LevelSuccess, so LevelCompleted must run before LevelSuccess for
		// the same level; otherwise FirstCompletion reports false.
		bool isFirstTime = completed && !PersistentStorage.Exists("LevelSuccessFirst_" + levelIndex);

		int tryCount = 0;

		// The attempt count is kept per level in storage and rises on every call, whether or not
		// the level was completed.
		if (PersistentStorage.Exists("NumberOfAttempts" + levelIndex))
		{
			tryCount = PersistentStorage.GetInt("NumberOfAttempts" + levelIndex);
		}

		tryCount++;

		//count stars
		int starsAchieved = 0;

		// Counting stops at the first target the score misses, so the targets are expected in
		// ascending order; e.g. score 1500 with targets 1000, 2000, 3000 gives 1 star.
		foreach (int scoreTarget in scoreTargets)
		{
			if (score >= scoreTarget)
			{
				starsAchieved++;
			}
			else
			{
				break;
			}
		}

		//get busters used
		string usedPowerUps = string.Empty;
		string usedStartPowerUps = string.Empty;
		
		if (!object.ReferenceEquals(powerUpsUsed, null))
		{
			foreach (KeyValuePair<string, int> powerUp in powerUpsUsed)
			{
				//format example : key1-10,key2-1,key3-11,
				usedPowerUps += powerUp.Key + "-" + powerUp.Value + ",";
			}
		}

		if (!object.ReferenceEquals(startPowerUpsBought, null))
		{
			foreach (KeyValuePair<string, int> powerUp in startPowerUpsBought)
			{
				usedStartPowerUps += powerUp.Key + "-" + powerUp.Value + ",";
			}
		}
		
        Dictionary<string, string> param = new Dictionary<string, string>()
        {
			{"Completed", "" + completed},
			{"LevelIndex", levelIndex},
			{"ExtraMovesBought", "" + extraMovesBought}, 
			{"PowerUpsUsed", usedPowerUps},
			{"StartPowerUpsBought", usedStartPowerUps},
			{"NumberOfAttempts", "" + tryCount}, 
			{"StarsAchieved", "" + starsAchieved},
			{"FriendsInvited", "" + friendsInvited},
			{"FirstCompletion", "" + isFirstTime}
        };

        AnalyticsCenter.getInstance().logEventWithParameters("LevelCompleted", param);

		//reset data back
		extraMovesBought = 0;
		friendsInvited = 0;
		startPowerUpsBought.Clear();
		powerUpsUsed.Clear();

		// The attempt count is stored after logging, so the event already carries the updated
		// count.
		PersistentStorage.SetInt("NumberOfAttempts" + levelIndex, tryCount);
	}

	//daily report analytics variables
	public void DailyReportOfGold()
	{
		// With no stored date, the report is sent immediately.
		if (PersistentStorage.Exists("DailyReportGoldDate"))
		{
			DateTime priorTime;
			if (!DateTime.TryParse(PersistentStorage.GetString("DailyReportGoldDate"), out priorTime))
			{
				// An unparseable stored date counts as long ago, so the report fires and rewrites
				// the date.
				priorTime = DateTime.MinValue;
			}
			TimeSpan timespan = DateTime.Now - priorTime;

			//have we passed 1 day?
			if (timespan.TotalDays < 1)
			{
				return;
			}
		}

		Dictionary<string, string> param = new Dictionary<string, string>
		{
			{"GoldOwned", "" + PPLSDK.GoldStore.GetGoldLeft()}
		};

		AnalyticsCenter.getInstance().logEventWithParameters("DailyReportOfGold", param);

		// Stored with the current culture's format, which TryParse also reads.
		PersistentStorage.SetString("DailyReportGoldDate", DateTime.Now.ToString());
	}

	/// <summary>
	/// Uses the same once-per-day gate as DailyReportOfGold, but with its own storage key.
	/// </summary>
	public void DailyReportOfMaxLevel()
	{
		if (PersistentStorage.Exists("DailyReportMaxLevel"))
		{
			DateTime priorTime;
			if (!DateTime.TryParse(PersistentStorage.GetString("DailyReportMaxLevel"), out priorTime))
			{
				priorTime = DateTime.MinValue;
			}
			TimeSpan timespan = DateTime.Now - priorTime;
			
			//have we passed 1 day?
			if (timespan.TotalDays < 1)
			{
				return;
			}
		}
		
		Dictionary<string, string> param = new Dictionary<string, string>
		{
			{"MaxLevelAchieved", getFurthestLevel()}
		};
		
		AnalyticsCenter.getInstance().logEventWithParameters("DailyReportOfMaxLevel", param);
		
		PersistentStorage.SetString("DailyReportMaxLevel", DateTime.Now.ToString());
	}

	//when you run out of hearts
	public void OutOfHearts()
	{
		//eta time before next heart when ran out of hearts
		int totalMinutes;
		TimeSpan timeBeforeNextHeart = UserItemHandler.GetInstance().Controller.GetTimeToNextHeartFulfilment();
		// The cast truncates, so 4 minutes 59 seconds reports 4.
		totalMinutes = (int)timeBeforeNextHeart.TotalMinutes; 

		//heart spots
		int heartSlots = UserItemHandler.GetInstance().Controller.GetHeartSlotCount();
		
		Dictionary<string, string> param = new Dictionary<string, string>
		{
			{"TimesOutOfHearts", "" + numberOfTimesHeartsRanOut},
			{"TimeBeforeNewHeart", "" + totalMinutes},
			{"HeartSpots", "" + heartSlots},
			{"StartingHearts", "" + startingHearts}
		};

		AnalyticsCenter.getInstance().logEventWithParameters("OutOfHearts", param);

		// Incremented after logging, so the first run-out in a session reports 0.
		numberOfTimesHeartsRanOut++;
	}

	//weekly event
	public void WeeklyLevelStart(string levelName, string levelType)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		// True only the first time this level name is stored, giving a per-level first-play flag.
		bool isFirstTime = PersistentStorage.SetStringIfNotExist("001_PlayLevel" + levelName, string.Empty);

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("IsFirstTime", "" + isFirstTime);

		_lastLevelType = levelType;
		// Resetting the level number means later level events for this run use the level-0 keys
		// for first success and attempts.
		_lastLevelStarted = 0;

		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyLevelStart", parameters);
	}

	public void WeeklyLevelSuccess(string levelName, int score, int constraintUsed)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("Score", "" + score);
		parameters.Add("ConstraintUsed", "" + constraintUsed);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyLevelSuccess", parameters);
	}

	public void WeeklyLevelFailed(string levelName, int score, float percentComplete)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("Score", "" + score);
		// Sent unscaled, unlike LevelFailed, which multiplies by 100.
		parameters.Add("PercentComplete", "" + percentComplete);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyLevelFailed", parameters);
	}

	public void WeeklyBoosterSelect(string itemID, bool isPreBooster)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		// Both booster methods read the currently selected level's name rather than taking it as a
		// parameter.
		string levelName = LevelDataManager.GetSelectedLevelData().name;

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("ItemID", itemID);
		parameters.Add("IsPreBooster", "" + isPreBooster);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyBoosterSelect", parameters);
	}

	public void WeeklyBoosterGet(string itemID, bool isPreBooster)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		string levelName = LevelDataManager.GetSelectedLevelData().name;

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("ItemID", itemID);
		parameters.Add("IsPreBooster", "" + isPreBooster);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyBoosterGet", parameters);
	}

	public void WeeklyBoosterUse(string itemID)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		string levelName = LevelDataManager.GetSelectedLevelData().name;
		bool isPreBooster = false;

		// Parsing ignores case; an itemID that matches no BoosterTypeDef member throws.
		BoosterTypeDef boosterType = (BoosterTypeDef)Enum.Parse(typeof(BoosterTypeDef), itemID, true);
		switch (boosterType)
		{
			case BoosterTypeDef.DestroyObject:
			case BoosterTypeDef.ShuffleBoard:
			case BoosterTypeDef.NoTimeLimitation:
			case BoosterTypeDef.RemoveColorCube:
				isPreBooster = false;
				break;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("WeeklyLevelID", levelName);
		parameters.Add("ItemID", itemID);
		parameters.Add("IsPreBooster", "" + isPreBooster);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyBoosterUse", parameters);
	}

	public void WeeklyRewards()
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyRewards", parameters);
	}

	public void WeeklyUnlockCDSelect(string fromScreen)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("FromScreen", fromScreen);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyUnlockCDSelect", parameters);
	}

	public void WeeklyUnlockCDGet(string fromScreen)
	{
		if (!isUserInWeeklyEvent())
		{
			return;
		}

		Dictionary<string, string> parameters = getDefaultParameters();
		parameters.Add("FromScreen", fromScreen);
		AnalyticsCenter.getInstance().logEventWithParameters("WeeklyUnlockCDGet", parameters);
	}

	/// <summary>
	/// Checks for a null manager first, so the methods above log nothing when no manager exists.
	/// </summary>
	private bool isUserInWeeklyEvent()
	{
		return WeekendEventManager.GetInstance() != null && WeekendEventManager.GetInstance().IsUserInEvent;
	}
}
