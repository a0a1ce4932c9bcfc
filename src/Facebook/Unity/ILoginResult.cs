namespace Facebook.Unity {
    /// <summary>
    /// The result of a Login call.
    /// </summary>
    public interface ILoginResult : IResult {
        /// <summary>
        /// Gets the access token.
        /// </summary>
        AccessToken AccessToken { get; }
    }
}
