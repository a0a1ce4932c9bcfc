namespace Facebook.Unity {
    /// <summary>
    /// The result of a refreshing an access token.
    /// </summary>
    public interface IAccessTokenRefreshResult : IResult {
        /// <summary>
        /// Gets the access token returned by refreshing.
        /// </summary>
        AccessToken AccessToken { get; }
    }
}
