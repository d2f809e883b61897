using Gaffeine.Data.Enums;

namespace Gaffeine.Data.Models
{
    /// <summary>
    /// A region a game is served in, with its argument format.
    /// </summary>
    public class GameRegion
    {
        public GameRegionCode Code { get; set; }

        public string ClassicRegionCode { get; set; }

        public string GameAppId { get; set; }

        public string GameArgumentFormat { get; set; }
    }
}
