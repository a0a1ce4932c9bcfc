/// <summary>
/// Summary of a invitable friend data. Should be grouped into list and saved on player's database
/// </summary>
public class InvitableFriendData
{
    /// <summary>
    /// Facebook Id of a friend
    /// </summary>
    public string InvitationId;
    /// <summary>
    /// Name of a friend
    /// </summary>
    public string Name;
    /// <summary>
    /// Profile picture url
    /// </summary>
    public string ProfilePictureUrl;
}
