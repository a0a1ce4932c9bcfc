/*
 * Read-only view of a social friend: an ID, a display name and a profile picture texture.
 */
using UnityEngine;

namespace NorneRel.Social.Friend
{
    public interface ISocialFriendData
    {
        string SocialID
        {
            get;
        }

        string SocialName
        {
            get;
        }

        Texture2D ProfilePic
        {
            get;
        }
    }
}
