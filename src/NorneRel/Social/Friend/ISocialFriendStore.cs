/*
 * Friend store contract: refresh, look up a friend by social ID, or list friends and invitables.
 */
using UnityEngine;

namespace NorneRel.Social.Friend
{
    public interface ISocialFriendStore
    {
        void Refresh();

        ISocialFriendData GetFriendBySocialId(string socialId);

        ISocialFriendData[] GetFriendList();
        ISocialInvitableData[] GetInvitableList();
    }
}
