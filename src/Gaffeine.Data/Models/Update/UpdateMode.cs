namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The way an update run brings the installed files to the server's version.
    /// </summary>
    public enum UpdateMode
    {
        /// <summary>
        /// Downloads by file level, lowest level first.
        /// </summary>
        Level,

        /// <summary>
        /// Downloads every file that differs from the newest file map.
        /// </summary>
        Direct,

        /// <summary>
        /// Steps through each global version in turn, using delta files where given.
        /// </summary>
        Sequential,

        /// <summary>
        /// Downloads the separately released packages up to the server's download index.
        /// </summary>
        Separate,

        /// <summary>
        /// Checks the installed files and downloads the damaged ones.
        /// </summary>
        FileCheck,

        /// <summary>
        /// Downloads the files of the chosen language package.
        /// </summary>
        LanguageUpdate,

        /// <summary>
        /// The mode before one has been chosen.
        /// </summary>
        US4,

        /// <summary>
        /// Nothing to update.
        /// </summary>
        Skip
    }
}
