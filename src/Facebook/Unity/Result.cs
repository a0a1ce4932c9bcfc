using System;
using System.Collections.Generic;

namespace Facebook.Unity {
    /// <summary>
    /// Delegate for Init.
    /// </summary>
    public delegate void InitDelegate();

    /// <summary>
    /// A result container.
    /// </summary>
    public interface IResult {
        /// <summary>
        /// Gets an error message. May be <see langword="null"/>.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Gets a dictionary of all properties in the JSON wire
        /// result. May be <see langword="null"/>.
        /// </summary>
        IDictionary<string, object> ResultDictionary { get; }

        /// <summary>
        /// Gets the raw JSON wire result. May be <see langword="null"/>.
        /// </summary>
        string RawResult { get; }

        /// <summary>
        /// Gets a value indicating whether the result is cancelled. If the result
        /// is cancelled, it is neither successful nor in error.
        /// </summary>
        bool Cancelled { get; }
    }
}
