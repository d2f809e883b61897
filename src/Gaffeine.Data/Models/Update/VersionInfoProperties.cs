namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// Values to write to the game's VersionInfo_&lt;GameId&gt;.ini; an empty value is not written.
    /// </summary>
    public class VersionInfoProperties
    {
        /// <summary>
        /// The INI section the values are written to.
        /// </summary>
        public string VersionInfo => "VersionInfo";

        /// <summary>
        /// The installed global version.
        /// </summary>
        public string GlobalVersion { get; set; }

        /// <summary>
        /// The number of separate release packages installed.
        /// </summary>
        public string DownloadIndex { get; set; }

        /// <summary>
        /// The file level being downloaded.
        /// </summary>
        public string DownloadLevel { get; set; }

        /// <summary>
        /// The highest file level installed.
        /// </summary>
        public string LocalLevel { get; set; }

        /// <summary>
        /// The installed language package.
        /// </summary>
        public string LanguagePackage { get; set; }
    }
}
