namespace Facebook.Unity {
    /// <summary>
    /// All results that have a callback id should implement this so
    /// delegates can be invoked.
    /// </summary>
    internal interface IInternalResult : IResult {
        /// <summary>
        /// Gets the callback id.
        /// </summary>
        string CallbackId { get; }
    }
}
