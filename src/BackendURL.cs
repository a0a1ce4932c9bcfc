/// <summary>
/// Builds backend endpoint addresses by putting a once-set host name in front of fixed API paths;
/// many paths keep a {0} placeholder for an id to be formatted in later. SetHostName has to run
/// before any property is read, because each getter concatenates at read time and an unset host
/// yields a bare path. PurchaseVerify alone ignores the host and picks its receipt host from the
/// configured target server.
/// </summary>
public class BackendURL
{
    /// <summary>
    /// Empty means not yet set; SetHostName checks for this, so the first non-empty value stays for
    /// the rest of the process.
    /// </summary>
    private static string hostName = string.Empty;

    public static void SetHostName (string hostName)
    {
        // Once a host is stored, later calls are ignored; passing null or empty leaves it unset,
        // so a later call can still set it.
        if(string.IsNullOrEmpty(BackendURL.hostName))
        {
            BackendURL.hostName = hostName;    
        }
    }

    public static string CreateFullUrl (string methodUrl)
    {
        // Plain concatenation with no separator handling: host "h" and "/api/v2/login/facebook"
        // give "h/api/v2/login/facebook", and a host ending in a slash produces a doubled slash.
        return hostName + methodUrl;
    }

    public static string LoginDeviceUrl
    {
        get
        {
            return CreateFullUrl("/api/v2/login/mobile_device");
        }
    }

    public static string LoginFacebookUrl
    {
        get
        {
            return CreateFullUrl("/api/v2/login/facebook");
        }
    }

    public static string GameProgress
    {
        get
        {
            // The {0} is returned unformatted; the caller substitutes the value for the users/{0}
            // segment.
            return CreateFullUrl("/api/v2/users/{0}/game_progress");
        }
    }

    public static string FriendProgress
    {
        get
        {
            return CreateFullUrl("/api/v2/users/{0}/facebook_friends/level_progress");
        }
    }

    public static string FriendScore
    {
        get
        {
            return CreateFullUrl("/api/v2/users/{0}/facebook_friends/game_score");
        }
    }

    public static string Messages
    {
        get
        {
            return CreateFullUrl("/api/v2/users/{0}/messages");
        }
    }


    public static string MessageCount
    {
        get
        {
            return CreateFullUrl("/api/v2/users/{0}/message_count");
        }
    }
        
    public static string BuyItemsWithGold
    {
        get
        {
            // The user_items paths also carry a {0} that the caller fills in.
            return CreateFullUrl("/api/v2/user_items/{0}/buy");
        }
    }

    public static string AddFreeGold
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/gold");
        }
    }

    public static string RemoveGold
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/remove_gold");
        }
    }

    public static string PurchaseVerify
    {
        get
        {
            // Two placeholders: {0} takes the environment tag and {1} the store name; the host
            // name from SetHostName plays no part here.
            string format = "https://receipts-{0}.store.example/{1}";

            string env;
            // Every non-Production target maps to "test"; with Production the format is filled
            // with "prod" and "google".
            if (PPLSDKConfig.inst.TargetServer == PPLSDKConfigData.Environment.Production) {
                env = "prod";
            } else {
                env = "test";
            }

			string store = "google";

            return string.Format(format, env, store);
        }
    }

    public static string GetUserItems
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}");
        }
    }

    public static string RedeemRewards
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/redeem_rewards");
        }
    }

    public static string Rewards
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/rewards");
        }
    }

    public static string Gift
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/gifts");
        }
    }

    public static string AddDeviceToken
    {
        get
        {
            return CreateFullUrl("/api/v2/users/{0}/devices");
        }
    }

    public static string StartLevel
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/start_level");
        }
    }

    public static string AddTicket
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/ticket");
        }
    }

    public static string AdvertisingToken
    {
        get
        {
            return CreateFullUrl("/api/v2/user_items/{0}/advertising_tokens");
        }
    }

    //urls for facebook payments
    public static string IdentifyOrder
    {
        get
        {
            // No placeholder here, while FulfillOrder below appends a {0} segment to this same
            // path.
            return CreateFullUrl("/api/v2/stores/facebook/payments");
        }
    }

    public static string FulfillOrder
    {
        get
        {
            return CreateFullUrl("/api/v2/stores/facebook/payments/{0}");
        }
    }

    public static string PurchaseURL
    {
        get
        {
            return CreateFullUrl("/open_graph/product");
        }
    }
}
