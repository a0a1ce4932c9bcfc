/// <summary>
/// Summary of a friend data. Should be grouped into list and saved on player's database
/// </summary>
public class FriendData
{
    /// <summary>
    /// Facebook Id of a friend
    /// </summary>
    public string SocialId;
    /// <summary>
    /// Name of a friend
    /// </summary>
    public string Name;
}
