namespace Facebook.Unity {
    /// <summary>
    /// Result of a share operation.
    /// </summary>
    public interface IShareResult : IResult {
        /// <summary>
        /// Gets the post ID (available only if <see cref="Facebook.Unity.ShareDialogMode"/> is WEB).
        /// </summary>
        /// <value>post ID.</value>
        string PostId { get; }
    }
}
