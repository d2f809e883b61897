using System;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// An error raised by an update or installer download.
    /// </summary>
    public class UpdateErrorData
    {
        /// <summary>
        /// The error number: an <see cref="UpdateErrorCode"/> value or another updater error code.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// A short text telling where the error happened, usually a tag and a file name.
        /// </summary>
        public string DetailErrorMsg { get; set; }

        /// <summary>
        /// The exception behind the error, or null.
        /// </summary>
        public Exception ErrorException { get; set; }
    }
}
