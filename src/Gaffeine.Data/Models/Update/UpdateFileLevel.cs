namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The kind of a <see cref="PatchInfo"/> entry, given in the patch file info's UpdateType field.
    /// </summary>
    public enum UpdateFileLevel
    {
        /// <summary>
        /// Not acted on by itself: a file unchanged in this version, or a delta entry
        /// ("&lt;name&gt;.dlt") reached through its file's <see cref="HalfOfGarlic"/> entry.
        /// </summary>
        None = 0,

        /// <summary>
        /// Changed in this version; a sequential update downloads the whole file.
        /// </summary>
        Plain = 1,

        /// <summary>
        /// Changed in this version; a delta is given under the name "&lt;name&gt;.dlt".
        /// </summary>
        HalfOfGarlic = 2,

        /// <summary>
        /// A core package of a separate release.
        /// </summary>
        Core = 3,

        /// <summary>
        /// A further package of a separate release.
        /// </summary>
        Separate = 4
    }
}
