using System;

using Evnolio.SDK.DataTableAPI;

namespace Evnolio.Dynamo
{
    /// <summary>
    /// Struct to hold the result of a pull request.
    /// </summary>
    public struct PullResult
    {
        /// <summary>
        /// Default of the struct is null, so a default PullResult reads as no error; only a set
        /// value marks the pull as failed.
        /// </summary>
        public Exception Exception { get; set; }

        public CellInfo CellInfo { get; set; }

        /// <summary>
        /// Holds the pulled value's content as JSON text; null by default.
        /// </summary>
        public string Json { get; set; }
    }

    /// <summary>
    /// Struct to hold the result of a push request.
    /// </summary>
    public struct PushResult
    {
        public Exception Exception { get; set; }

        public CellInfo CellInfo { get; set; }
    }
}
