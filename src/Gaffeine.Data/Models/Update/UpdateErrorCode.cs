namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// Error codes reported through <see cref="UpdateErrorData.ErrorCode"/>. The numbers are shown
    /// to the user, so they must not change.
    /// </summary>
    public enum UpdateErrorCode
    {
        /// <summary>
        /// Patch information missing for a file, or no disk space left.
        /// </summary>
        Patch_OutOfDiskCapacity = 11,

        /// <summary>
        /// A local file could not be read or checked.
        /// </summary>
        Patch_DamagedLocalFile = 12,

        /// <summary>
        /// A file from the server could not be read.
        /// </summary>
        Patch_DamagedServerFile = 13,

        /// <summary>
        /// A download of the game's files failed.
        /// </summary>
        Patch_FailedDownloadGameUpdatePatch = 14,

        /// <summary>
        /// There is nothing to download for the installer.
        /// </summary>
        Setup_NoDownloadList = 30,

        /// <summary>
        /// The installer download failed.
        /// </summary>
        Setup_FC = 31
    }
}
