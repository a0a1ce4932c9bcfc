using System.Collections.Generic;

namespace PLGame.Config
{
    /// <summary>The game's engine-wide keys.</summary>
    public class GameEngineConfiguration
    {
        public static readonly GameEngineConfiguration Instance = new GameEngineConfiguration();

        /// <summary>The AppsFlyer dev key the game starts AppsFlyer with.</summary>
        public string AppsFlyerKey { get { return global::Main.JNCS_APPFLERY_DEVKEY_IOS; } }
    }

    /// <summary>In-app purchase tracking.</summary>
    public static class IAP
    {
        /// <summary>
        /// The marketing ids sent with purchases (as in a purchase receipt's "marketing" block), keyed by name.
        /// Typed dynamic: callers read it both as a dictionary and "as string".
        /// </summary>
        public static dynamic GetPurchaseTrackingData()
        {
            var data = new Dictionary<string, object>();
            string advertisingId = UniqueIdentifiers.Inst.GetAdvertisingID();
            if (!string.IsNullOrEmpty(advertisingId)) data["advertising_id"] = advertisingId;
            return data;
        }
    }
}
