namespace Facebook.Unity {
    /// <summary>
    /// Specifies how <see cref="Facebook.Unity.IFacebook.ShareLink"/> and
    /// <see cref="Facebook.Unity.IFacebook.FeedShare"/> interact with the Facebook application, which is useful
    // for <see href="http://developers.facebook.com/docs/appsonfacebook/tutorial/">Apps on Facebook</see>.
    /// </summary>
    public enum ShareDialogMode {
        /// <summary>
        /// Device default.
        /// </summary>
        AUTOMATIC,
        /// <summary>
        /// Native mode.
        /// </summary>
        NATIVE,
        /// <summary>
        /// Web mode.
        /// </summary>
        WEB,
        /// <summary>
        /// Feed dialog.
        /// </summary>
        FEED
    }

    /// <summary>
    /// Result of a Pay call.
    /// </summary>
    public interface IPayResult : IResult {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        long ErrorCode { get; }
    }
}
