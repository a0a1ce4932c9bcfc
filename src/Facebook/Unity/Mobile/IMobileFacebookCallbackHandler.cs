/*
 * Adds three mobile-only completions to the base callback handler, each receiving the finished
 * operation's result as a raw string message.
 */
namespace Facebook.Unity.Mobile {
    internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler {
        void OnAppInviteComplete(string message);

        void OnFetchDeferredAppLinkComplete(string message);

        void OnRefreshCurrentAccessTokenComplete(string message);
    }
}
