namespace Facebook.Unity {
    /// <summary>
    /// Result of a group creation.
    /// </summary>
    public interface IGroupCreateResult : IResult {
        /// <summary>
        /// Gets the group ID.
        /// </summary>
        /// <value>The group ID</value>
        string GroupId { get; }
    }
}
