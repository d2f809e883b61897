namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// How the game's installer is downloaded; the numbers are the server's codes.
    /// </summary>
    public enum InstallerDownloadType
    {
        /// <summary>
        /// Plain HTTP download of the setup files.
        /// </summary>
        SETUPFILE = 0,

        /// <summary>
        /// Download through the grid download service.
        /// </summary>
        KAMUSE = 1
    }
}
