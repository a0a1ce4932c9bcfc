using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity {

    /// <summary>
    /// The result and body of a call to the Facebook Graph API.
    /// </summary>
    public interface IGraphResult : IResult {
        /// <summary>
        /// Gets the result as a list <see cref="System.Object"/>
        /// </summary>
        IList<object> ResultList { get; }

        /// <summary>
        /// Gets the texture returned in the call.
        /// </summary>
        Texture2D Texture { get; }
    }
}
