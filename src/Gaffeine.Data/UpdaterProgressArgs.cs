/*
 * Carries one fixed snapshot of an updater's status, sub-status and download counters to progress
 * listeners. The constructor sets all four values and nothing can change them afterwards.
 */
using System;

namespace Gaffeine.Data
{
    /// <summary>
    /// An updater's download progress at a given status.
    /// </summary>
    public class UpdaterProgressArgs : EventArgs
    {
        public UpdaterProgressArgs(UpdaterStatus status, UpdaterSubStatus subStatus, double currentDownloadSize, double downloadTotalSize)
        {
            Status = status;
            SubStatus = subStatus;
            CurrentDownloadSize = currentDownloadSize;
            DownloadTotalSize = downloadTotalSize;
        }

        public UpdaterStatus Status { get; }

        public UpdaterSubStatus SubStatus { get; }

        public double CurrentDownloadSize { get; }

        /// <summary>
        /// The values are passed on exactly as given; the listener works out the share, so a
        /// current size of 50 with a total of 200 means a quarter is done.
        /// </summary>
        public double DownloadTotalSize { get; }
    }
}
