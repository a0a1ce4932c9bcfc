using System.Collections.Generic;

namespace Facebook.Unity {
    /// <summary>
    /// Result of an app request.
    /// </summary>
    public interface IAppRequestResult : IResult {
        /// <summary>
        /// Gets the request ID.
        /// </summary>
        /// <value>Output only property</value>
        string RequestID { get; }

        /// <summary>
        /// Gets the IDs of the users to whom the request was sent.
        /// </summary>
        /// <value>Outbound only property</value>
        IEnumerable<string> To { get; }
    }

    /// <summary>
    /// Facebook's open graph action types
    /// </summary>
    public enum OGActionType {
        /// <summary>
        /// Members take values from their order, so SEND is 0; add new action types at the end, or
        /// stored values will shift.
        /// </summary>
        SEND,
        ASKFOR,
        TURN
    }
}
