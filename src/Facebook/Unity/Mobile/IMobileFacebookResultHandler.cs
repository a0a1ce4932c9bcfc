/*
 * Same three completions as IMobileFacebookCallbackHandler, but each receives a ResultContainer
 * instead of a raw string message.
 */
namespace Facebook.Unity.Mobile {
    internal interface IMobileFacebookResultHandler : IFacebookResultHandler {
        void OnAppInviteComplete(ResultContainer resultContainer);

        void OnFetchDeferredAppLinkComplete(ResultContainer resultContainer);

        void OnRefreshCurrentAccessTokenComplete(ResultContainer resultContainer);
    }
}
