/*
 * Read-only view of an invitable friend: a display name, a profile picture texture and an
 * invitation ID.
 */
using UnityEngine;

namespace NorneRel.Social.Friend
{
    public interface ISocialInvitableData
    {
        string SocialName
        {
            get;
        }

        Texture2D ProfilePic
        {
            get;
        }

        string SocialInvitationID
        {
            get;
        }
    }
}
