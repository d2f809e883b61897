using System.ComponentModel;

namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// A game's region; the description is the lower-case region name the server sends.
    /// </summary>
    public enum GameRegionCode
    {
        None = 0,

        [Description("korea")]
        Korea,

        [Description("taiwan")]
        Taiwan,

        [Description("japan")]
        Japan,

        [Description("china")]
        China,

        [Description("northamerica")]
        NorthAmerica,

        [Description("europe")]
        Europe
    }
}
