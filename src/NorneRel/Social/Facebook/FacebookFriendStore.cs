/*
 * Keeps the friend and invitable-friend arrays, seeds them from local storage and replaces them
 * whenever the resolver reports new data, writing each new array back to storage. Init must run
 * first: it sets storage, loads the cached arrays, subscribes to the resolver and calls Refresh.
 * Lookups read only the in-memory arrays.
 */
namespace NorneRel.Social.Facebook
{
    using NorneRel.Social.Friend;
    using System;

    public class FacebookFriendStore : ISocialFriendStore
    {
        private FacebookFriendData[] socialFriends;
        private FacebookFriendInviteData[] invitableFriends;
        private ISocialFriendResolver friendResolver;
        private ILocalStorage localStorage;

        public FacebookFriendStore() { }

        public void Init(ILocalStorage localStorage, ISocialFriendResolver resolver)
        {
            this.localStorage = localStorage;
            this.LoadLocally();
            resolver.GetFriendsDataCompleted += HandleGetFriendsDataCompleted;
            resolver.GetInvitiableFriendsDataCompleted += HandleGetInvitiableFriendsDataCompleted;

            // Set before Refresh because Refresh calls through this field; the handlers are hooked
            // first so a result raised from within Refresh still reaches the store.
            this.friendResolver = resolver;
            this.Refresh();
        }

        private void LoadLocally()
        {
            this.socialFriends = localStorage.LoadData<FacebookFriendData[]>(string.Empty);
            this.invitableFriends = localStorage.LoadData<FacebookFriendInviteData[]>(string.Empty);
        }

        private void SaveFriendsLocally()
        {
            localStorage.SaveUserData(this.socialFriends, string.Empty);
        }

        private void SaveInvitableLocally()
        {
            localStorage.SaveUserData(this.invitableFriends, string.Empty);
        }

        public void Refresh()
        {
            this.friendResolver.GetFriendsData();
            this.friendResolver.GetInvitableFriendsData();
        }

        private void HandleGetInvitiableFriendsDataCompleted(ISocialInvitableData[] obj)
        {
            // The cast succeeds only when the array's runtime type is FacebookFriendInviteData[]
            // or it is null; a plain ISocialInvitableData[] throws InvalidCastException.
            this.invitableFriends = (FacebookFriendInviteData[])obj;
            this.SaveInvitableLocally();
        }

        private void HandleGetFriendsDataCompleted(ISocialFriendData[] obj)
        {
            this.socialFriends = (FacebookFriendData[])obj;
            this.SaveFriendsLocally();
        }

        public ISocialFriendData GetFriendBySocialId(string socialId)
        {
            // Linear scan with ordinal string comparison that returns the first match, or null
            // when none matches; socialFriends must be non-null here.
            foreach (ISocialFriendData socialFriendData in this.socialFriends)
            {
                if (socialFriendData.SocialID.Equals(socialId))
                {
                    return socialFriendData;
                }
            }

            return null;
        }

        public ISocialFriendData[] GetFriendList()
        {
            return socialFriends;
        }

        public ISocialInvitableData[] GetInvitableList()
        {
            return invitableFriends;
        }
    }
}
