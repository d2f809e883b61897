using System;
using System.Collections.Generic;

namespace Gaffeine.Data
{
    /// <summary>
    /// An updater's status change, with the status before it and the update's values.
    /// </summary>
    public class StatusChangedArgs : EventArgs
    {
        public string ActivityId { get; set; }

        public string GameId { get; set; }

        public UpdaterStatus Status { get; set; }

        public UpdaterSubStatus SubStatus { get; set; }

        public UpdaterStatus PreviousStatus { get; set; }

        public UpdaterSubStatus PreviousSubStatus { get; set; }

        public IDictionary<string, string> Properties { get; set; }
    }
}
