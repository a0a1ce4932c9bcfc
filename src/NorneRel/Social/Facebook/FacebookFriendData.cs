/*
 * Holds a friend's id and name and starts loading their profile picture through the given network
 * when it is built. ProfilePic stays null until the loader's callback assigns it, and stays null
 * when no network is passed.
 */
namespace NorneRel.Social.Facebook
{
    using NorneRel.Social.Friend;
    using UnityEngine;

    public class FacebookFriendData : ISocialFriendData
    {
        public FacebookFriendData(FacebookSocialNetwork socialNetwork, string socialId, string socialName)
        {
            SocialID = socialId;
            SocialName = socialName;
            if (socialNetwork != null)
            {
                socialNetwork.GetAccountProfilePicture(socialId, delegate (Texture2D textureData) {
                    ProfilePic = textureData;
                });
            }
        }

        public string SocialID { get; set; }

        public string SocialName { get; set; }

        public Texture2D ProfilePic { get; set; }
    }
}
