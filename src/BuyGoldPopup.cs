/*
 * Shows the gold shop: the player's gold balance, one price label and buy button per currency
 * pack, and a set of gold animations played one at a time in random order. Prices and pack order
 * come from the store's pack list, filtered and sorted by amount, so button i buys the i-th
 * smallest pack. A buy press first opens the reconnect popup. Only its "connected" reply starts
 * the store purchase, and input stays blocked until the store's result callback clears the wait
 * flag. Store and gold events subscribed in Start are removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Soomla.Store;

public class BuyGoldPopup : SnapCenterPopup
{
	public Button2D buttonClose;
  public List<Button2D> IABButtons;

	public TextCtrl GoldText;
  public List<TextCtrl> PriceTexts;
  public Animation[] GoldAnimations;
  /// <summary>
  /// Packs with these item ids are dropped by manualSortVirtualPack, so they never get a button or
  /// a price label.
  /// </summary>
  private const string EXCLUDE_GOLD_PACKAGE = "gold_starter";
  private const string EXCLUDE_HEART_PACKAGE = "gold_heart";

  /// <summary>
  /// Index into GoldAnimations of the clip now playing, or -1 when none is.
  /// </summary>
  private int currentPlayRandomAnimationIndex = -1;
  private const float RANDOM_INTERVAL = 0.5f;


  /// <summary>
  /// Seconds counted since the last random animation finished; a new one starts once this reaches
  /// RANDOM_INTERVAL.
  /// </summary>
  private float randomAnimationCurrentCountTime = 0;
  private bool isCurrentlyPlayRandomAnim = false;
  /// <summary>
  /// Indices already played in the current round, cleared once it holds every index so a new round
  /// can start. It is null until Start runs, which updateTimeInterval checks for.
  /// </summary>
  private List<int> randomAnimationThatAlreadyPlayed;
  private List<string> animNameList;

  /// <summary>
  /// Packs in ascending CurrencyAmount order, indexed in step with IABButtons and PriceTexts.
  /// </summary>
  private List<VirtualCurrencyPack> productList;
  /// <summary>
  /// Set once a purchase is sent to the store and cleared in goldPurchaseSuccessful; while it is
  /// set, ProcessInput ignores all input.
  /// </summary>
  private bool isWaitForPurchaseCallBack = false;
  /// <summary>
  /// Init parameter naming the popup that opened this shop; it is compared with
  /// PopupType.BriefPopup on close.
  /// </summary>
  private string callFrom = string.Empty;

  public delegate void ReleaseMouse(bool isReleaseBecauseTimeUp);
  /// <summary>
  /// Static, so one callback set through SetupReleaseMouseCallBack is shared by every instance. It
  /// is invoked with true when the shop closes and was not opened from the brief popup.
  /// </summary>
  private static ReleaseMouse releaseDragMouse;

	public override void Start()
	{
		base.Start();
    toShow = true;
		// The store may finish initializing after this popup opens, so prices are refreshed again
		// when that event fires.
		StoreEvents.OnSoomlaStoreInitialized += updatePrices;
		StoreEvents.OnMarketPurchase += updateGold;
		PPLSDK.GoldStore.OnGoldChanged += updateGold;
		// Null arguments are fine because that overload ignores them; this call just fills the
		// gold label once.
		updateGold(null, null, null);
    updatePrices();

    randomAnimationCurrentCountTime = 0;
    isCurrentlyPlayRandomAnim = false;
    currentPlayRandomAnimationIndex = -1;
    randomAnimationThatAlreadyPlayed = new List<int>();
    animNameList = new List<string>();
    initAnimNameList();

    AdsEventCenter.GetInstance().ViewedScreen(Analytics.ScreenType.GoldScreen.ToString());
  }

  public override void Init(string param)
  {
    base.Init(param);
    callFrom = param;
  }

  public static void SetupReleaseMouseCallBack(ReleaseMouse callBack)
  {
    BuyGoldPopup.releaseDragMouse = callBack;
  }
	
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
    // Blocks both the close and buy buttons until the store answers, so a second purchase cannot
    // start on top of the first.
    if (isWaitForPurchaseCallBack) return false;
    
		if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
		{
			PopupInSceneManager.inst.DespawnPopup(this, false);
      // Boosters and the drag release are restored only when the shop was not opened from the
      // brief popup.
      if (callFrom != PopupType.BriefPopup)
      {
        BoosterManager.inst.EnableAllBooster();
        if(releaseDragMouse != null) releaseDragMouse(true);
      }

      AdsPromoManager.GetInstance().TriggerCloseGoldShop();
			return true;
    }


    for (int i = 0; i < IABButtons.Count; i++)
    {
      if (IABButtons[i] != null && IABButtons[i].ProcessInput(pressed, hold, released, ray))
      {        
        // The method returns right after spawning the popup, so the loop variable i captured by
        // the delegate still holds the pressed button's index when the reply arrives.
        PopupInSceneManager.inst.SpawnPopup
          (
            PopupType.BuyGoldReconnectPopup
            , string.Empty
            , delegate (string status) {
                // Any other reply, such as "cancelled" from the reconnect popup's close button,
                // leaves the shop idle without buying.
                if (status == "connected")
                {
                  isWaitForPurchaseCallBack = true;
                  tryPurchaseGold(i);
                }
              }
          );
        return true;
      }
    }
		return false;
	}

  private void tryPurchaseGold(int itemIndex)
  {
    // The pack at itemIndex is the same one whose price updatePrices showed in
    // PriceTexts[itemIndex].
    AnalyticsHelper.getInstance().SelectGold((productList[itemIndex].PurchaseType as PurchaseWithMarket).MarketItem.ProductId);
    AdsEventCenter.GetInstance().ViewedContent("Gold", productList[itemIndex].ItemId, 
      (float)(productList[itemIndex].PurchaseType as PurchaseWithMarket).MarketItem.Price);
    // The store reports the outcome to goldPurchaseSuccessful. It sends the verified amount,
    // product id, price and extra data to goldVerify.
    if (productList != null) PPLSDK.GoldStore.BuyItem(productList[itemIndex].ItemId, goldPurchaseSuccessful, goldVerify);
  }

  private void goldVerify(int amount, string productId, double price, Dictionary<string, string> extraData)
  {
    // Expects a "token" entry in extraData, which is used as the transaction id.
    string transcation = extraData["token"];
    Debug.Log("Gold Verify Amount: " + amount + " TransactionID : " + transcation);
    
    // Only purchases with a positive price are reported to the ads event center.
    if (price > 0f)
      AdsEventCenter.GetInstance().Purchase(transcation, productId, price);
  }

  private void goldPurchaseSuccessful(PurchaseResult result)
  {    
    if (result.status == PurchaseStatus.SUCCESS)
    {
      Debug.LogWarning("BuyGoldPopup:goldPurchaseSuccessful");
      AudioManager.inst.PlaySound(1010, 0);
      // The reward popup gets the bought amount as its text. When it closes, this shop closes too,
      // and its own callback receives the product id.
      PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, result.goldItem.CurrencyAmount.ToString(),
      delegate (string x)
      {
        PopupInSceneManager.inst.DespawnPopup(this, false);
        if(callback != null) callback(result.goldItem.ProductId);
      });

      MarketItem p = PPLSDK.GoldStore.GetMarketItemForProductId(result.goldItem.ProductId);

      StandardEventWrapper.GetInstance().PurchaseGold(result.goldItem.CurrencyAmount, result.goldItem.ProductId, p.MarketCurrencyCode, 
        result.goldItem.Price, result.goldItem.ExtraData);
    }
    else if (result.status == PurchaseStatus.CANCELED)
    {
      Debug.LogWarning("BuyGoldPopup:purchase cancel buy user");
    }
    else
    {
      Debug.LogWarning("BuyGoldPopup:market error");
    }

    // Reached on success, cancel and error alike, so input is unblocked once the store answers.
    isWaitForPurchaseCallBack = false;
  }

	/// <summary>
	/// These overloads match the signatures of OnMarketPurchase and OnGoldChanged; each ignores its
	/// arguments and rereads the balance.
	/// </summary>
	void updateGold(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
	{
		updateGold();
	}
	
	void updateGold(int gold)
	{
		updateGold();
	}
	
	void updateGold()
	{
		GoldText.Text = PPLSDK.GoldStore.GetGoldLeft().ToString();
	}

  void updatePrices()
  {    
    // Price label i reads pack i of the sorted list, so productList must hold at least as many
    // packs as PriceTexts has entries.
    productList = manualSortVirtualPack(PPLSDK.GoldStore.GetVirtualCurrencyPacks());
    for (int i = 0; i < PriceTexts.Count; i++)
    {
      string bundleProductID = (productList[i].PurchaseType as PurchaseWithMarket).MarketItem.ProductId;
      Debug.LogWarning("BuyGoldPopup:updatePrices bundleProductID: " + bundleProductID);
      MarketItem m = PPLSDK.GoldStore.GetMarketItemForProductId(bundleProductID);
      // A label whose market item is not found keeps its previous text.
      if (m != null)
      {
        PriceTexts[i].Text = m.MarketPriceAndCurrency;
      }
    }
  }

	void OnDestroy()
	{
		// Each handler added in Start is removed here, so the static store events stop calling
		// into this destroyed popup.
		StoreEvents.OnSoomlaStoreInitialized -= updatePrices;
		StoreEvents.OnMarketPurchase -= updateGold;
		PPLSDK.GoldStore.OnGoldChanged -= updateGold;
	}

  private void initAnimNameList()
  {
    // Builds the names Gold1_Animation to GoldN_Animation, so animNameList[k] is the clip name
    // checked on GoldAnimations[k].
    for(int i = 1; i <= GoldAnimations.Length; i++)
    {
      string animName = "Gold" + i + "_Animation";
      animNameList.Add(animName);
    }
  }

  private void updateTimeInterval()
  {
    if (randomAnimationThatAlreadyPlayed == null) return;
    randomAnimationCurrentCountTime += Time.deltaTime;
    // After a clip ends the counter restarts from 0, which gives a 0.5 second gap before the next
    // clip. While a clip plays, the counter keeps growing but nothing new starts.
    if (randomAnimationCurrentCountTime >= RANDOM_INTERVAL)
    {
      if(!isCurrentlyPlayRandomAnim)
      {
        if (GoldAnimations.Length > 0)
        {
          int randomIndex = Random.Range(0, GoldAnimations.Length);
          // Redraws until it finds an unplayed index. This ends because
          // checkIfRandomAnimationIsFinish clears the list once all indices are used. With three
          // clips and {0, 2} already played, only 1 is accepted.
          while (randomAnimationThatAlreadyPlayed.Contains(randomIndex))
          {
            randomIndex = Random.Range(0, GoldAnimations.Length);
          }
          randomAnimationThatAlreadyPlayed.Add(randomIndex);
          GoldAnimations[randomIndex].Play();
          isCurrentlyPlayRandomAnim = true;
          currentPlayRandomAnimationIndex = randomIndex;
        }
      }
    }
  }

  private void checkIfRandomAnimationIsFinish()
  {
    if (isCurrentlyPlayRandomAnim)
    {
      // The clip counts as finished once GoldAnimations[k] no longer plays the clip named
      // animNameList[k]. Resetting the index and timer lets updateTimeInterval pick the next clip.
      if(!GoldAnimations[currentPlayRandomAnimationIndex].IsPlaying(animNameList[currentPlayRandomAnimationIndex]))
      {
        isCurrentlyPlayRandomAnim = false;
        randomAnimationCurrentCountTime = 0;
        currentPlayRandomAnimationIndex = -1;
        // Once every index has played, the round restarts with an empty list.
        if(randomAnimationThatAlreadyPlayed.Count == GoldAnimations.Length)
        {
          randomAnimationThatAlreadyPlayed.Clear();
        }
      }
    }
  }

  private List<VirtualCurrencyPack> manualSortVirtualPack(List<VirtualCurrencyPack> data)
  {
    // Drops the two excluded pack ids, then bubble-sorts the rest by CurrencyAmount in ascending
    // order; amounts 500, 100, 250 become 100, 250, 500.
    List<VirtualCurrencyPack> result = data.Where(p => p.ItemId != EXCLUDE_GOLD_PACKAGE && p.ItemId != EXCLUDE_HEART_PACKAGE).ToList();

    List<int> temp = new List<int>();
    for(int i = 0; i < result.Count; i++)
    {
      for(int j = 0; j < result.Count - 1; j++)
      {
        // The strict comparison leaves packs with equal amounts in their original order.
        if(result[j].CurrencyAmount > result[j + 1].CurrencyAmount)
        {
          VirtualCurrencyPack current = result[j];
          VirtualCurrencyPack compareValue = result[j + 1];

          result[j] = null;
          result[j + 1] = null;

          result[j + 1] = current;
          result[j] = compareValue;
        }
      }
    }

    foreach (VirtualCurrencyPack item in result)
    {
      Debug.LogWarning("manualSortVirtualPack " + item.CurrencyAmount);
    }

    return result;
  }

  void Update()
  {
    base.Update();
    // Starting a new clip is tried before testing whether the current clip has finished.
    updateTimeInterval();
    checkIfRandomAnimationIsFinish();
  }
}
