namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// Result of reading or searching a <see cref="FileInfoMap"/> or <see cref="PatchInfoMap"/>.
    /// </summary>
    public enum FileInfoMapError
    {
        /// <summary>
        /// Read or found.
        /// </summary>
        None = 0,

        /// <summary>
        /// The map holds no entry for the name.
        /// </summary>
        NullValueError = 1,

        /// <summary>
        /// The file is missing, unreadable or not in the expected format.
        /// </summary>
        ParseError = 2
    }
}
