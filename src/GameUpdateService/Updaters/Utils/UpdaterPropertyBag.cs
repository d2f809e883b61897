/*
 * Collects the current update's values by name in the underlying DynamicDictionary and hands them
 * out as a string map with each status change.
 */
using System.Collections.Generic;
using Gaffeine.Data.Models.Update;
using GameUpdateService.Utils;

namespace GameUpdateService.Updaters.Utils
{
    /// <summary>
    /// The values of the current update, reported with each status change.
    /// </summary>
    public class UpdaterPropertyBag : DynamicDictionary
    {
        /// <summary>
        /// Stored under the key "UpdateMode", taken from the property's own name through nameof, so
        /// renaming the property renames the key.
        /// </summary>
        public UpdateMode UpdateMode { set { this[nameof(UpdateMode)] = value; } }

        public int FromVersion { set { this[nameof(FromVersion)] = value; } }

        public int ToVersion { set { this[nameof(ToVersion)] = value; } }

        public long DownloadSize { set { this[nameof(DownloadSize)] = value; } }

        public IDictionary<string, string> ToDictionary()
        {
            return AsDictionary();
        }
    }
}
