using System.Collections.Generic;

namespace Facebook.Unity {
    /// <summary>
    /// The result of a GetAppLink call.
    /// </summary>
    public interface IAppLinkResult : IResult {
        /// <summary>
        /// Gets the URL.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Gets the target URL.
        /// </summary>
        string TargetUrl { get; }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        string Ref { get; }

        /// <summary>
        /// Gets the additional extras.
        /// </summary>
        IDictionary<string, object> Extras { get; }
    }
}
