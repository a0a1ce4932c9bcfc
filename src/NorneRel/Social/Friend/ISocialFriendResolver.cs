/*
 * Contract for retrieving friend and invitable-friend lists. The Completed events carry the
 * resulting arrays, the Failed events carry nothing, and invitations are sent with a message and a
 * title.
 */
using UnityEngine;

namespace NorneRel.Social.Friend
{
    public interface ISocialFriendResolver
    {
        event System.Action<ISocialFriendData[]> GetFriendsDataCompleted;
        event System.Action GetFriendsDataFailed;

        event System.Action<ISocialInvitableData[]> GetInvitiableFriendsDataCompleted;
        event System.Action GetInvitiableFriendsDataFailed;

        void GetFriendsData();
        void GetInvitableFriendsData();

        void InviteFriends(string message, string[] invitableFriends, string title);
    }
}
