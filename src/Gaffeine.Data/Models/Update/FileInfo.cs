namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// One installed file as a file info map describes it.
    /// </summary>
    public class FileInfo
    {
        /// <summary>
        /// The path relative to the install folder, with backslashes, for example "Bin\Game.dll".
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// The size of the installed file in bytes.
        /// </summary>
        public long FileSize { get; internal set; }

        /// <summary>
        /// The SHA-1 of the installed file as hex digits.
        /// </summary>
        public string FileHash { get; internal set; }

        /// <summary>
        /// The file's download level; 0 counts as level 1.
        /// </summary>
        public int FileLevel { get; internal set; }
    }
}
