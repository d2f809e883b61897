namespace Gaffeine.Data.Models
{
    /// <summary>
    /// The version the update server prepares next for a game.
    /// </summary>
    public class VersionInfoForward
    {
        public string GameId { get; set; }

        public uint ForwardVersion { get; set; }

        public string ForwardFileInfoHashValue { get; set; }

        public uint ForwardDirectUpdateThreshold { get; set; }

        public uint ForwardSequentialUpdateThreshold { get; set; }

        public uint ForwardMultiVersionUpdateMode { get; set; }

        public uint P2PEnableFlag { get; set; }

        public uint P2PPeerCount { get; set; }
    }
}
