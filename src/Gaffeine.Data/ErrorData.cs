using System;
using Gaffeine.Data.Models.Update;

namespace Gaffeine.Data
{
    /// <summary>
    /// An error raised by an updater; ErrorType is the error's name, Type its kind.
    /// </summary>
    public class ErrorData : EventArgs
    {
        public ErrorType Type { get; set; }

        public string ErrorType { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorDetailMsg { get; set; }

        public string ActivityId { get; set; }

        public string GameId { get; set; }

        public Exception ExceptionInfo { get; set; }

        public UpdateErrorData UpdateErrorData { get; set; }
    }
}
