namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// What an update run does with an <see cref="UpdateFileInfo"/>.
    /// </summary>
    public enum UpdateFileType
    {
        /// <summary>
        /// A whole-file download, used for recovery.
        /// </summary>
        Null = 0,

        /// <summary>
        /// A whole-file download of a file that differs from the file map.
        /// </summary>
        Default,

        /// <summary>
        /// A whole-file download chosen by a sequential update.
        /// </summary>
        Direct,

        /// <summary>
        /// A delta file applied to the installed file.
        /// </summary>
        Changed,

        /// <summary>
        /// An installed file the new version no longer has; it is deleted.
        /// </summary>
        Removed,

        /// <summary>
        /// A delta that failed to give the expected file; the whole file is downloaded instead.
        /// </summary>
        CorruptedInRepeat
    }
}
