/*
 * Loads the client shop and video ad configuration from a JSON app file, keeps it behind a static
 * singleton, and answers shop queries about offer timers, purchase limits and prices.
 * ShopConfigManager.Init must run before ShopConfig or VideoAdControlData is read: it creates the
 * nested ServerConfigManager, which deserializes the file and then replaces the video ad section
 * of its current copy with data built from in-code slot and setting tables. Offer start times and
 * purchase counts live in PersistentStorage under a key prefix plus the product id.
 */
using Soomla;
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Root object deserialized from the app config file; its public fields are filled by name from the
/// JSON.
/// </summary>
public class ClientConfigData
{
    public ShopConfigData ShopConfig;
    public VideoAdControllerData VideoAdControlData;
}

public class ShopConfigManager
{
    /// <summary>
    /// Set by the constructor, so the most recently constructed manager is the one GetInstance
    /// returns, and GetInstance returns null until one is constructed.
    /// </summary>
    private static ShopConfigManager instance;

    private ServerConfigManager serverConfigManager;

    public ShopConfigManager()
    {
        instance = this;
    }

    public ClientConfigData LoadedData { get; private set; }


    /// <summary>
    /// Reads through LoadedData, which is null until Init has run.
    /// </summary>
    public ShopConfigData ShopConfig
    {
        get
        {
            return LoadedData.ShopConfig;
        }
    }

    public VideoAdControllerData VideoAdControlData
    {
        get
        {
            return LoadedData.VideoAdControlData;
        }
    }

    public static ShopConfigManager GetInstance()
    {
        return instance;
    }

    public void Init()
    {
        // Verified purchases are counted per product for the offers' purchase limits.
        GoldStoreManager.Instance.OnVerifySuccess.AddListener(productId => PersistentStorage.SetInt(PurchaseCountKey + productId, PersistentStorage.GetInt(PurchaseCountKey + productId) + 1));
        serverConfigManager = new ServerConfigManager();

        serverConfigManager.Init();

        // LoadedData ends up as the server manager's CurrentConfig once UpdateConfigData runs
        // below, which is the copy that carries the built video ad data.
        if (LoadedData == null)
        {
            LoadedData = serverConfigManager.DefaultConfig;
        }
        UpdateConfigData();
    }

    /// <summary>
    /// Merges an incoming offer into the loaded offer with the same ProductId; if none matches,
    /// nothing changes and the offer is not added. Visual settings merge by Element: original {A:1,
    /// B:2} with incoming {B:5, C:7} gives {A:1, B:5, C:7}. Elements missing from the incoming
    /// offer are kept, and appended entries are the incoming objects themselves.
    /// </summary>
    public void ReplaceOfferSlot(ShopConfigData.OfferItem offerItem)
    {
        ShopConfigData.OfferItem originalOffer = ShopConfig.OfferItems.Find(i => i.ProductId == offerItem.ProductId);

        if (originalOffer != null)
        {
            originalOffer.PurchaseLimit = offerItem.PurchaseLimit;
            originalOffer.TimeLimit = offerItem.TimeLimit;

            foreach (var visual in offerItem.VisualSettings)
            {
                var oldElement = originalOffer.VisualSettings.Find(e => e.Element == visual.Element);
                if (oldElement != null)
                {
                    oldElement.Value = visual.Value;
                }
                else
                {
                    originalOffer.VisualSettings.Add(visual);
                }
            }
        }
    }
    
    private void UpdateConfigData()
    {
        // InitLoadingData is called only after LoadedData has been replaced.
        LoadedData = serverConfigManager.CurrentConfig;
        Debug.LogWarning("ShopConfigManager:UpdateConfigData");
        VideoAdsController.GetInstance().InitLoadingData();
    }

    /// <summary>
    /// Each key is the prefix followed by the product id, giving one storage entry per product.
    /// </summary>
    private const string PurchaseCountKey = "ShopOfferPurchases_", OfferStartKey = "ShopOfferStart_";

    /// <summary>
    /// Seconds left of a timed offer: its TimeLimit (seconds) runs from the first time the offer is looked at, and 0
    /// means it has run out.
    /// </summary>
    public int GetSecondsUntilOfferExpired(string productId)
    {
        // productId must name an offer in ShopConfig.OfferItems, because offer is used without a
        // null check.
        ShopConfigData.OfferItem offer = ShopConfig.OfferItems.Find(o => o.ProductId == productId);
        // Writes the start time only on the first call, as UTC ticks in text form, so later calls
        // measure from that first look.
        PersistentStorage.SetStringIfNotExist(OfferStartKey + productId, DateTime.UtcNow.Ticks.ToString());
        TimeSpan elapsed = DateTime.UtcNow - new DateTime(long.Parse(PersistentStorage.GetString(OfferStartKey + productId)), DateTimeKind.Utc);
        // The cast drops fractional seconds. With TimeLimit 3600, 600 s elapsed gives 3000, while
        // 4000 s elapsed gives -400, clamped to 0.
        return Math.Max(0, offer.TimeLimit - (int)elapsed.TotalSeconds);
    }

    /// <summary>Purchases left of a limited offer: its PurchaseLimit less the verified purchases of the product.</summary>
    public int GetRemainingPurchaseLimit(string productId)
    {
        ShopConfigData.OfferItem offer = ShopConfig.OfferItems.Find(o => o.ProductId == productId);
        // With PurchaseLimit 3, one verified purchase leaves 2, and five leave 0 rather than -2.
        return Math.Max(0, offer.PurchaseLimit - PersistentStorage.GetInt(PurchaseCountKey + productId));
    }

    public string GetPriceText(string productId)
    {
        var item = PPLSDK.GoldStore.GetMarketItemForProductId(productId);
        // No market item for this id yields the fixed placeholder text instead of a price.
        if (item == null)
        {
            return "EDITOR PRICE";
        }

        // The store's formatted price and currency is preferred; otherwise the bare number is
        // formatted with the current culture.
        if (item.MarketPriceAndCurrency == null)
        {
            return item.Price.ToString();
        }
        return item.MarketPriceAndCurrency;
       
    }

    public double GetPrice(string productId)
    {
        var item = PPLSDK.GoldStore.GetMarketItemForProductId(productId);
        if (item == null)
        {
            // Returned when the store has no item for the id, so callers always get a number.
            return 0.99;
        }
        return item.Price;
    }

    /// <summary>
    /// Holds two separately deserialized copies of the config file: DefaultConfig stays as read,
    /// while CurrentConfig has its video ad section rebuilt.
    /// </summary>
    public class ServerConfigManager
    {
        public ClientConfigData DefaultConfig { get; private set; }
        public ClientConfigData CurrentConfig { get; private set; }

        public UnityEngine.Events.UnityEvent OnReceivedNewData = new UnityEngine.Events.UnityEvent();

        private const string DEFAULT_CONFIG_FILE = "ClientConfigData.json";

        //
        // Public Functions
        //
        public void Init()
        {
            DefaultConfig = LoadDefaultConfig();

            // Loaded a second time rather than copied from DefaultConfig, so edits to
            // CurrentConfig leave DefaultConfig untouched.
            CurrentConfig = LoadDefaultConfig();

            //mock video ad control data 
            ProcessVideoAdControlData();         
        }




        //
        //  Private Functions
        //

        private void OnResourceUpdate()
        {
            Debug.LogWarning("ServerConfigManager:OnResourceUpdate"); 
            CurrentConfig = LoadDefaultConfig();

            ProcessVideoAdControlData();

            OnReceivedNewData.Invoke();
        }


        private void ProcessVideoAdControlData()
        {
            var adData = createMockDataForVideoAdControl();
            var dataSetting = createMockVideoSetting();


            var controlData = new VideoAdControllerData();

            // SlotCount "4" makes the loop read Slot1 to Slot4, each naming a settings table, so
            // the list holds four entries in slot order. A missing key throws
            // KeyNotFoundException, and a non-numeric value throws FormatException from int.Parse.
            var count = int.Parse(adData["SlotCount"]);
            controlData.TotalTriggerAmountPerday = int.Parse(adData["TotalTriggerAmountPerday"]);

            controlData.VideoAdDataList = new List<VideoAdData>();
            for (int i = 1; i <= count; i++)
            {
                var data = new VideoAdData();
               var name = adData[string.Format("Slot{0}", i)];
               var singleSetting = dataSetting[name];
                data = convertVideoSettingToVideoData(singleSetting);

                controlData.VideoAdDataList.Add(data);
            }
            // Replaces whatever video ad data the JSON file supplied in CurrentConfig.
            CurrentConfig.VideoAdControlData = controlData;
        }


        public ClientConfigData LoadDefaultConfig()
        {
            string s =FileManager.LoadAppFile(DEFAULT_CONFIG_FILE);          
            // Whitespace is trimmed before JsonFx parses the text; each call returns a new object.
            var reader = new JsonReader(s.Trim());
            ClientConfigData result = reader.Deserialize<ClientConfigData>();
            return result;
        }
        /// <summary>
        /// Slot table: the count of slots, each slot's settings table name, and the daily total,
        /// all as strings parsed later.
        /// </summary>
        private Dictionary<string, string> createMockDataForVideoAdControl()
        {
            var data = new Dictionary<string, string>();
            //視訊廣告槽位數量
            data.Add("SlotCount", "4");
            //各槽位所用的視訊廣告數值設定表名稱
            data.Add("Slot1", "VideoAdsData_Slot_1_V1");
            data.Add("Slot2", "VideoAdsData_Slot_2_V1");
            data.Add("Slot3", "VideoAdsData_Slot_3_V1");
            data.Add("Slot4", "VideoAdsData_Slot_4_V1");
            //每天最多能夠看幾次廣告
            data.Add("TotalTriggerAmountPerday", "5");

            return data;

        }

        /// <summary>
        /// Four settings tables, keyed by the names the slot table refers to; a name missing here
        /// fails the lookup in ProcessVideoAdControlData.
        /// </summary>
        private Dictionary<string, Dictionary<string,string>> createMockVideoSetting()
        {
           
            var data = new Dictionary<string, Dictionary<string, string>>();

            //Key = VideoAdsData_Slot_X_V1
            //value = 參數設定

            var setting = new Dictionary<string, string>();
            //冷卻時間
            setting.Add("CooldownTime", "6");
            //回報需要彈出的獎勵
            setting.Add("Reward", "1Heart");
            //是否能夠重複看該廣告
            setting.Add("IsRepeatable", "true");
            //一天最多觸發幾次該廣告
            setting.Add("ShowAmountPerday", "2");
            //回報該廣告名稱
            setting.Add("Name", "HeartRefill");
            //回報該廣告觸發點
            setting.Add("TriggerPoint", "HeartRefillPopup");    


            data.Add("VideoAdsData_Slot_1_V1", setting);


            // A new dictionary for each table, so the stored tables do not share one instance.
            setting = new Dictionary<string, string>();
            setting.Add("CooldownTime", "2");
            setting.Add("Reward", "FiveMoreMove");
            setting.Add("IsRepeatable", "true");
            setting.Add("ShowAmountPerday", "4");
            setting.Add("Name", "FailPopup");
            setting.Add("TriggerPoint", "FailConfirmPopup");
            data.Add("VideoAdsData_Slot_2_V1", setting);




            setting = new Dictionary<string, string>();
            setting.Add("CooldownTime", "0");
            setting.Add("Reward", "MapPiece");
            setting.Add("IsRepeatable", "false");
            setting.Add("ShowAmountPerday", "1");
            setting.Add("Name", "ChapterGate");
            setting.Add("TriggerPoint", "NewChapterGatePopup");

            data.Add("VideoAdsData_Slot_3_V1", setting);


            setting = new Dictionary<string, string>();
            setting.Add("CooldownTime", "1");
            setting.Add("Reward", "CompensationPack");
            setting.Add("IsRepeatable", "true");
            setting.Add("ShowAmountPerday", "5");
            setting.Add("Name", "SummaryFailPopup");
            setting.Add("TriggerPoint", "FailPopup");

            data.Add("VideoAdsData_Slot_4_V1", setting);


            return data;
        }

        private VideoAdData convertVideoSettingToVideoData(Dictionary<string, string> data)
        {
            var mockData = new VideoAdData();

            mockData.Name = data["Name"];
            mockData.CooldownTime = int.Parse(data["CooldownTime"]);
            mockData.Reward = data["Reward"];
            bool isRepeatable;
            // bool.TryParse accepts "true" or "false" in any case; any other text leaves
            // IsRepeatable at the value a new VideoAdData has.
            if (bool.TryParse(data["IsRepeatable"], out isRepeatable))
            {
                mockData.IsRepeatable = isRepeatable;
            }

            // The numeric fields use int.Parse, so a malformed value throws instead of being
            // skipped.
            mockData.ShowAmountPerday = int.Parse(data["ShowAmountPerday"]);
            mockData.TriggerPoint = data["TriggerPoint"];

            return mockData;
        }
    }
}
