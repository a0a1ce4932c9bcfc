/*
 * Pairs a request id with a list of friend ids; both are set once by the constructor and cannot be
 * changed from outside.
 */
namespace NorneRel.Social.Facebook
{
    public class FacebookRequestResult
    {
        public FacebookRequestResult(string requestId, string[] friendIds)
        {
            this.RequestId = requestId;
            this.FriendIds = friendIds;
        }

        public string RequestId { get; private set; }
        public string[] FriendIds { get; private set; }
    }
}
