/*
 * Describes a friend who can be invited, keyed by invitation id rather than social id, and fetches
 * the picture from the supplied URL at construction. ProfilePic remains null until that callback
 * runs, or for good when socialNetwork is null.
 */
namespace NorneRel.Social.Facebook
{
    using NorneRel.Social.Friend;
    using UnityEngine;

    public class FacebookFriendInviteData : ISocialInvitableData
    {
        public FacebookFriendInviteData(FacebookSocialNetwork socialNetwork, string invitationId, string name, string picUrl)
        {
            SocialInvitationID = invitationId;
            SocialName = name;
            if (socialNetwork != null)
            {
                socialNetwork.GetPictureFromUrl(picUrl, delegate (Texture2D textureData) {
                    ProfilePic = textureData;
                });
            }
        }

        public string SocialName { get; set; }

        public Texture2D ProfilePic { get; set; }

        public string SocialInvitationID { get; set; }
    }
}
