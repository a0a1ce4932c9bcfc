using System.Collections.Generic;

namespace NorneRel.Analytics.Events.Api
{
    /// <summary>User properties sent to the analytics plugins, by name.</summary>
    public class UserData : Dictionary<string, object>
    {
    }

    /// <summary>One named analytics event with its parameters.</summary>
    public class CustomEventData
    {
        public string eventName;
        public Dictionary<string, object> eventPayload;
    }

    /// <summary>A real-money purchase of game currency, as the payment plugins report it.</summary>
    public class PurchaseEventData
    {
        public enum StoreType { GOOGLE }

        public StoreType storeType;
        public string productId;
        public string localCurrencyType;
        public double localCurrencyPrice;
        public string rewardType;
        public int rewardAmount;
        public Dictionary<string, object> extraData;
    }
}
