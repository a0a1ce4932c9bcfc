/// <summary>
/// Stores a user's account and social login fields; GenerateDefaultData resets most of them to a
/// placeholder state with no access token.
/// </summary>
public class AccountData : IUserData
{
    public string AccountId;
    public string SocialUserId;
    public string AccessToken;
    public System.DateTime AccessTokenExpiredDate;
    public string SocialName;
    public string UserItemId;
    public bool IsSocialLogin;

    /// <summary>
    /// SocialUserId and UserItemId are left as they were.
    /// </summary>
    public void GenerateDefaultData()
    {
        AccountId = "NoId";
        AccessToken = string.Empty;
        SocialName = string.Empty;
        AccessTokenExpiredDate = System.DateTime.MinValue;
        IsSocialLogin = true;
    }
}
