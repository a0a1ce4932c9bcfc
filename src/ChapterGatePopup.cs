/*
 * Shows a chapter gate, with map piece slots filled by friends and by bought pieces. It also
 * offers ways to get the missing pieces: buying with gold, asking friends, a timed search and a
 * rewarded video. initialize rebuilds the whole view from the user progress controller and its
 * lotto result, and runs again after each search result, purchase or video reward. Init must run
 * before Update, since Update reads lottoResult, which initialize assigns. Result animations set
 * isOnSequence to block input until animHelper calls back. Closing restores the previous scene
 * state and pushes a CloseCurrent message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ChapterGatePopup : SnapCenterPopup
{
  public Button2D ButtonAskFriends;
  public Button2D ButtonBuy;

  public Button2D ButtonSearch;
  public Button2D ButtonWatchVideo;

	public Button2D buttonClose;

	public Transform[] Slots;
	public Transform Stamp;

	public TextCtrl TitleText;
  public TextCtrl SearchingText;

	public Element TutorialContent;
  public Element Searching;

  public AnimationHelperChapterGateParticle animHelper;
  public Transform LockIcon;

  public static bool HasFreeGold = false;

  private int gateId;
  private int price;

  /// <summary>
  /// Pieces still missing to pass gateId, as reported by the controller; it drives the gold price
  /// and the unlock animation count.
  /// </summary>
  private int moreMapPieceNeeded;

  private UserProgressController userProgressCtrl;

	private bool isOnTutorial = false;
  /// <summary>
  /// True while a result or unlock animation plays; ProcessInput ignores all input meanwhile.
  /// </summary>
  private bool isOnSequence = false;

  private LottoResult lottoResult = null;
  /// <summary>
  /// Guards closeAndOpenFakeShop so it runs at most once.
  /// </summary>
  private bool isAlreadyClosed = false;

	public override void Start()
	{
    base.Start();
    // Registers this popup's scene state so that CheckSceneStateMessage receives messages
    // addressed to it.
    SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.ChapterGatePopup);
  }

  public override void Update()
  {
    base.Update();

    if (lottoResult.Status == LottoResult.LottoStatus.Pending)
    {
      // Remaining search time; 1 hour, 5 minutes and 3 seconds displays as 1:05:03.
      System.TimeSpan difference = lottoResult.EndTime - System.DateTime.UtcNow;
      if (difference.TotalSeconds > 0)
      {
        SearchingText.Text = difference.Hours.ToString("0") + ":" +
            difference.Minutes.ToString("00") + ":" +
            difference.Seconds.ToString("00");
      }
      else
      {
        // Once the end time has passed, rebuilds the view from the controller's current lotto
        // state.
        initialize();
      }
    }

    // Runs every frame so that close requests sent from other scenes are handled.
    CheckSceneStateMessage();
  }

  public override void Init(string param)
	{
    base.Init(param);
    // These two subscriptions are removed again in DespawnPopup.
    VideoAdsController.GetInstance().OnRecieveReward += OnReceivedVideoReward;
    VideoAdsController.GetInstance().OnHasVideoAdsEvent += SetVideoButtons;

		// The parameter must be the gate id as an integer string; Int32.Parse throws otherwise.
		gateId = System.Int32.Parse(param);
    initialize();
    toShow = true;
  }

  void initialize(bool giveFreeMapPiece = false)
  {
    userProgressCtrl = UserProgressHandler.GetInstance().Controller;
    lottoResult = userProgressCtrl.GetLottoResult();

    // A video reward turns the current result into a finished, successful search, so the Finished
    // branch below grants one piece.
    if (giveFreeMapPiece)
    {
      lottoResult.EndTime = System.DateTime.UtcNow;
      lottoResult.Status = LottoResult.LottoStatus.Finished;
      lottoResult.Result = true;
    }

    // A passable gate gets disabled action buttons and shows the stamp instead of the title.
    if (userProgressCtrl.CanPassGate(gateId))
    {
      ButtonSearch.gameObject.SetActive(true);

      ButtonAskFriends.EnableButton(false);
      ButtonSearch.EnableButton(false);
      ButtonBuy.EnableButton(false);

      Searching.gameObject.SetActive(false);
      LockIcon.gameObject.SetActive(false);

      if (Stamp != null)
        Stamp.gameObject.SetActive(true);
      TitleText.gameObject.SetActive(false);

      ButtonWatchVideo.gameObject.SetActive(false);
    }
    else
    {
      // Asking friends requires a logged-in user.
      ButtonAskFriends.EnableButton(PPLSDK.IsLoggedIn);

      if (lottoResult.Status == LottoResult.LottoStatus.NoLotto)
      {
          checkAndActivateTutorial(gateId);
          Searching.gameObject.SetActive(false);
          LockIcon.gameObject.SetActive(false);
          ButtonSearch.gameObject.SetActive(false);          
          ButtonWatchVideo.gameObject.SetActive(false);
          // May raise OnHasVideoAdsEvent, which SetVideoButtons answers by showing either the
          // search button or the watch video button.
          VideoAdsController.GetInstance().CheckVideoReward();
      }
      else if (lottoResult.Status == LottoResult.LottoStatus.Pending ||
          lottoResult.Status == LottoResult.LottoStatus.Finished)
      {
        ButtonSearch.gameObject.SetActive(false);
        
        // Placeholder text until Update writes the countdown.
        SearchingText.Text = "0:00:00";

        Searching.gameObject.SetActive(true);
        LockIcon.gameObject.SetActive(true);
        Searching.Initialize();
        
        ButtonWatchVideo.gameObject.SetActive(false);
      }
      if (Stamp != null)
      {
        Stamp.gameObject.SetActive(false);
      }
      TitleText.gameObject.SetActive(true);
    }

    UserGate userGate = userProgressCtrl.GetUserNode(gateId) as UserGate;
    int i = 0;
    int sloatTotal = Slots.Length;
    int inviteFirendProcessedCount = userGate.FriendMapPieceList.Count;
    // Friend pieces fill slots from the start, capped at the slot count; 7 friends with 5 slots
    // show 5 pictures and skip the loop below.
    inviteFirendProcessedCount = (inviteFirendProcessedCount >= sloatTotal) ? sloatTotal : inviteFirendProcessedCount;

    for (; i < inviteFirendProcessedCount; i++)
    {
      // Display Friend's profile image on the map piece spot
      PPLSDK.SocialHelper.LoadProfilePicture(userGate.FriendMapPieceList[i],
          Slots[i].Find("holder"));
    }

    int unlockSlotNo = 0;
    if (i < sloatTotal)
    {
      int mapPieceLeft = userGate.BoughtMapPieces;

      // The remaining slots show bought pieces in order. With 5 slots, 1 friend and 2 bought
      // pieces, indices 1 and 2 show pieces. Index 3 is the first empty slot, so unlockSlotNo
      // becomes 4, and indices 3 and 4 stay hidden. unlockSlotNo stays 0 if no empty slot is
      // reached.
      for (; i < sloatTotal; i++)
      {
        if (mapPieceLeft == 0)
        {
          unlockSlotNo = i + 1;
        }
        mapPieceLeft--;

        Transform puzzle = Slots[i].Find("Someprefab");
        SwitchSprite sprite = puzzle.Find("Cube").GetComponent<SwitchSprite>();
        // Picks sprite variant 1 to 5 from the gate and slot, so a given slot always looks the
        // same; gate 10001 at index 2 gives (10001 + 6) % 5 + 1 = 3.
        int randomPuzzle = (gateId + i * 3) % 5 + 1;
        sprite.ChangeSprite("paper_sheet_cube_random" + randomPuzzle);
            
        // A piece is shown only while the decremented count is still zero or more, which covers
        // the first BoughtMapPieces slots after the friend slots.
        puzzle.gameObject.SetActive(mapPieceLeft >= 0);
      }
    }

    moreMapPieceNeeded = userProgressCtrl.GetMapPieceNeededToPass(gateId);
    // Gold price for all the missing pieces, shown on the Buy button.
    price = GameConfig.inst.GetMapPiecePrice(moreMapPieceNeeded);

    TextCtrl priceText = ButtonBuy.transform.Find("Anim/Sprite/Price").GetComponent<TextCtrl>();
    priceText.Text = price.ToString();

    if (lottoResult.Status == LottoResult.LottoStatus.Finished)
    {
      ButtonSearch.gameObject.SetActive(false);

      Searching.gameObject.SetActive(true);
      LockIcon.gameObject.SetActive(true);

      ButtonWatchVideo.gameObject.SetActive(false);

      // A successful search grants one piece and tells the animation which empty slot it fills.
      if (lottoResult.Result)
      {
        animHelper.SetUnlockingSlotNo(unlockSlotNo);
        userProgressCtrl.BuyMapPiece(gateId, 1, true);
      }

      animHelper.SetSeqFinishCallback(searchingResultSeqFinish);

      Animator anim = animHelper.GetComponent<Animator>();
      SwitchSprite sprite = transform.Find("Anim/Key/key1").GetComponent<SwitchSprite>();
      if (lottoResult.Result)
      {
        sprite.ChangeSprite(0);
      }
      else
      {
        // A failed search shows one of sprite frames 1 to 4, since the integer Random.Range
        // excludes its upper bound.
        int i2 = UnityEngine.Random.Range(1, 5);
        sprite.ChangeSprite(i2);
      }
      anim.SetBool("IsSuccess", lottoResult.Result);
      anim.SetTrigger("RollResult");

      // Clearing the lotto and fetching it again keeps later initialize calls from replaying this
      // result.
      userProgressCtrl.ClearLotto();
      lottoResult = userProgressCtrl.GetLottoResult();

      // Stays true until the animation calls searchingResultSeqFinish.
      isOnSequence = true;
    }
  }

  private void SetVideoButtons(bool hasVideoAds)
  {
    // The event's argument is ignored. Readiness is checked again for this popup's placement and
    // gate, and exactly one of the search and watch video buttons is shown.
    bool IsVideoReady = VideoAdsController.GetInstance().IsVideoAdReady("NewChapterGatePopup", gateId.ToString());
    ButtonSearch.gameObject.SetActive(!IsVideoReady);
    ButtonWatchVideo.gameObject.SetActive(IsVideoReady);
  }

  void searchingResultSeqFinish()
  {
    // If the gate is still locked, a new search starts at once and input is re-enabled. If it is
    // unlocked, isOnSequence stays true, so nothing can be pressed before the popup closes a
    // second later.
    if (!userProgressCtrl.CanPassGate(gateId))
    {
      rollLotto();
      initialize();
      isOnSequence = false;
    }
    else
    {
      initialize();

      StartCoroutine(delayClosePopup(1));
    }
  }

  IEnumerator delayClosePopup(float dalayTime)
  {
    yield return new WaitForSeconds(dalayTime);
    closePopup();
  }

	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
    if (isOnSequence) return false;

		if (ButtonBuy != null && ButtonBuy.ProcessInput(pressed, hold, released, ray))
		{
      AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.MapPieces);
			// useGoldCallback receives whether the gold was spent.
			GoldBuyHelper.BuyUnlockGate(gateId, moreMapPieceNeeded, useGoldCallback, Analytics.ScreenType.GateUnlockScreen);
      return true;
		}
    
    if (ButtonAskFriends != null && ButtonAskFriends.ProcessInput(pressed, hold, released, ray))
		{
      // Sends the request with the gate id; any returned message ids are reported as a map piece
      // message event.
      PPLSDK.RequestCenter.AskFromFriend(NorneRel.Request.RequestData.ItemType.MapPiece, delegate(bool x, string[] messageidList)
        {
          if (messageidList != null)
          {
            StandardEventWrapper.GetInstance().SendMessage(messageidList, NorneRel.Request.RequestData.ItemType.MapPiece.ToString());
          }

          AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_310_RequestPassport);
        }, gateId);

      AppsFlyerAdsEventTracker tracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
      if(tracker != null)
      {
        tracker.TrackRequestGate();
      }
      else
      {
        Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
      }
    }

    if (ButtonSearch != null && ButtonSearch.ProcessInput(pressed, hold, released, ray))
    {
      rollLotto();
    }

    // Checking activeInHierarchy keeps a hidden button from responding.
    if (ButtonWatchVideo != null 
      && ButtonWatchVideo.gameObject.activeInHierarchy 
      && ButtonWatchVideo.ProcessInput(pressed, hold, released, ray))
    {
      bool hasVideoAds = VideoAdsController.GetInstance().TriggerVideoAds("NewChapterGatePopup", gateId.ToString());
    }

    // The ask friends, search and watch video branches do not return, so this close test still
    // runs in the same call after them.
    if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
		{
      closePopup();
			return true;
		}
		return false;
	}

  void OnReceivedVideoReward(string reward)
  {
    // Only a MapPiece reward grants a piece, but the video button is removed and the ad view
    // reported for any reward.
    if (reward == "MapPiece")
    {
      GiveFreeMapPiece();
    }

    if (ButtonWatchVideo != null && ButtonWatchVideo.gameObject.activeInHierarchy)
    {
      ButtonWatchVideo.Destroy();
    }

    StandardEventWrapper.GetInstance().MarketingAdsPresentComplete(AdvertisementMarketingPartner.supersonic.ToString());
    AnalyticsHelper.getInstance().ViewAdvertisement("ChapterGatePopup");
  }

  public override void DespawnPopup()
  {
    Debug.LogWarning("ChapterGatePopup:DespawnPopup");

    // Undoes the subscriptions made in Init before the base despawn runs.
    VideoAdsController.GetInstance().OnHasVideoAdsEvent -= SetVideoButtons;
    VideoAdsController.GetInstance().OnRecieveReward -= OnReceivedVideoReward;

    base.DespawnPopup();
  }

  void GiveFreeMapPiece()
  {
    Debug.Log("Give Free Map Piece");
    initialize(true);
  }

  void rollLotto()
  {
    // The generator is built from the gate id, and the controller stores the new lotto; Update
    // then counts down while it is Pending.
    TALRORALottoGenerator lottoGenerator = new TALRORALottoGenerator(gateId);
    lottoResult = userProgressCtrl.SetupLotto(lottoGenerator);

    ButtonSearch.gameObject.SetActive(false);

    Searching.gameObject.SetActive(true);
    LockIcon.gameObject.SetActive(true);

    Searching.Initialize();
  }

  void useGoldCallback(bool success)
  {
    if (success)
    {
      // On failure the popup stays unchanged.
      isOnSequence = true;
      animHelper.SetSeqFinishCallback(buyingSeqFinish);

      Animator anim = animHelper.GetComponent<Animator>();
      // The unlock animation is given the number of missing pieces; buyingSeqFinish runs when it
      // ends.
      anim.SetInteger("UnlockCount", this.moreMapPieceNeeded);
      anim.SetTrigger("PlayGoldUnlock");
    }
  }

  void buyingSeqFinish()
  {
    AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.MapPieces);

    // Pieces are granted only after the animation finishes; then the view is rebuilt and the popup
    // closes a second later.
    userProgressCtrl.BuyMapPiece(gateId, this.moreMapPieceNeeded);
		initialize();

    StartCoroutine(delayClosePopup(1));
  }

	void closePopup()
	{
    // Restores the previous scene state and tells the in-game scene, sent from the map parchment,
    // to close its current view.
    SceneStateManager.SwitchToPreviousScene();

    MessageData msg = new MessageData()
			{
				To = (int)SceneManager.SceneName.InsideGame,
				From = (int)SceneManager.SceneName.MapParchment,
				EventType = (int)SceneManager.SceneEvent.CloseCurrent
			};
      SceneManager.inst.PushMessageData(msg);

		// Tutorial content that is showing gets its hiding animation before the popup despawns.
		if (TutorialContent && TutorialContent.gameObject.activeSelf)
		{
			TutorialContent.transform.Find("Anim").GetComponent<Animator>().SetTrigger("ToHiding");
		}

		PopupInSceneManager.inst.DespawnPopup(this, false);
	}

	bool checkAndActivateTutorial(int gateId)
	{
		// Only gate 10001 shows the tutorial.
		bool isTutorialPassed = (gateId == 10001);
		if (isTutorialPassed)
		{
      if (TutorialContent)
      {
        TutorialContent.gameObject.SetActive(true);
        // Registered in the base class's ToShowList; the method returns true only in this case.
        ToShowList.Add(TutorialContent);
        return true;
      }
			return false;
		}
		return false;
	}

  IEnumerator closeAndOpenFakeShop()
  {
    // Runs at most once: it destroys the tutorial, waits a second, then replaces this popup with
    // FakeShopPopup.
    if (isAlreadyClosed) yield break;
    isAlreadyClosed = true;

    TutorialContent.Destroy();

    yield return new WaitForSeconds(1);

    PopupInSceneManager.inst.DespawnPopup(this, false);
    PopupInSceneManager.inst.SpawnPopup(PopupType.FakeShopPopup, string.Empty, null);
  }

  IEnumerator waitToCloseAndOpenFakeShop()
  {
    // Waits 4 seconds before starting closeAndOpenFakeShop.
    yield return new WaitForSeconds(4f);
    StartCoroutine(closeAndOpenFakeShop());
  }

  void CheckSceneStateMessage()
  {
    // Messages addressed to this popup's scene state. A Close event closes the popup, and all
    // messages are cleared after handling so none is seen twice.
    List<MessageData> msgList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.ChapterGatePopup);
    if (msgList != null && msgList.Count > 0)
    {
      Utils.LogWarning("ChapterGatePopup.CheckSceneStateMessage() MSG.Count: " + msgList.Count);
      foreach (MessageData msg in msgList)
      {        
        if(msg.EventType == (int)SceneStateManager.SceneEvent.Close)
        {
          Utils.LogWarning("ChapterGatePopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
          this.closePopup();
        }
      }
      SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.ChapterGatePopup);
    }
  }
}
